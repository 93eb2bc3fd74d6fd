/*
 * Grid cell template for a user field: each cell gets a hyperlink that, on data binding, shows the
 * field's value for the row and points to the user display form for that user.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace Telerik.Sharepoint
{
    internal class SPUserItemTemplate : ITemplate
    {
        FieldDataUser _spField;

        public SPUserItemTemplate(FieldDataUser spField)
        {
            _spField = spField;
        }

        public void InstantiateIn(Control container)
        {
            HyperLink link = new HyperLink();
            link.ID = "hlSPUserControl";
            // The link stays empty until binding, when the row's data item is available.
            link.DataBinding += new EventHandler(link_DataBinding);
            container.Controls.Add(link);
        }

        protected void link_DataBinding(object sender, EventArgs e)
        {
            HyperLink link = sender as HyperLink;
            Telerik.Web.UI.GridDataItem item = link.NamingContainer as Telerik.Web.UI.GridDataItem;
            SPDataSourceViewResultItem resultItem = item.DataItem as SPDataSourceViewResultItem;

            // When the row is not a view result item or the user value is null, the link is left
            // without text or URL.
            if (resultItem != null)
            {
                object userObject = _spField.GetFieldValue(resultItem);
                if (userObject != null)
                {
                    link.Text = userObject.ToString();
                    link.Target = "_self";
                    string url = ((SPRadGrid)item.OwnerTableView.OwnerGrid).GetFormUrlPrefix(UrlType.UserDispForm) + _spField.GetUserID(resultItem);
                    link.NavigateUrl = url;
                }
            }
        }
    }
}
