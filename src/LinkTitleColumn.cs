using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;

namespace Telerik.Sharepoint
{
    #region Supporting Template Classes 

    /// <summary>
    /// Supporting ITemplate class used when overriding the ItemTemplate of the TemplateField which should 
    /// contain the SharePoint "Title"
    /// </summary>
    /// <remarks>
    /// Note: normally a TemplateField's InstantiateIn method will take care to attach any declarative
    /// events specified in the markup. Since we're using the ItemTemplate by handcrafting this template,
    /// we must take care of attaching events as well - namely DataBind
    /// </remarks>
    internal class LinkTitleColumnItemTemplate : ITemplate
    {
        /// <summary>
        /// The associated SPField
        /// </summary>
        private FieldData _spField;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LinkTitleColumnItemTemplate"/> class.
        /// </summary>
        /// <param name="spField">The associated SPField</param>
        public LinkTitleColumnItemTemplate(FieldData spField)
        {
            _spField = spField;
        }

        /// <summary>
        /// Instantiates a HyperLink for the SPField
        /// </summary>
        /// <param name="container">The container in which the HyperLink will be located</param>
        public void InstantiateIn(Control container)
        {
            HyperLink hlControl = new HyperLink();
            hlControl.ID = "hlControl";
            // The handler is attached by hand because a template built in code gets no declarative
            // DataBinding wiring.
            hlControl.DataBinding += new EventHandler(link_DataBinding);
            container.Controls.Add(hlControl);
        }

        /// <summary>
        /// Handles the DataBinding event of the HyperLink control
        /// </summary>
        /// <param name="sender">The HyperLink being databound</param>
        /// <param name="e">The event data - not used</param>
        protected void link_DataBinding(object sender, EventArgs e)
        {
            // Get the HyperLink being bound and its grid item
            HyperLink hlControl = sender as HyperLink;
            GridDataItem item = hlControl.NamingContainer as GridDataItem;

            SPDataSourceViewResultItem viewResultItem = item.DataItem as SPDataSourceViewResultItem;
            if (viewResultItem != null)
            {
                object value = _spField.GetFieldValue(viewResultItem);
                if (value != null)
                {
                    string title = value.ToString();
                    hlControl.Text = HttpUtility.HtmlEncode(title);
                    hlControl.Target = "_self";
                    string id = viewResultItem.ResultItem.ID.ToString();
                    string url = (item.OwnerTableView.OwnerGrid as SPRadGrid).GetFormUrlPrefix(UrlType.ComputedField);
                    // NavigateUrl is set to "#" so the onclick handler opens the form and the page
                    // does not navigate away.
                    hlControl.NavigateUrl = "#";
                    // For example, item 12 gives showDisplayForm(event,'<display form
                    // URL>?id=12').
                    hlControl.Attributes["onclick"] = string.Format("javascript:showDisplayForm(event,'{0}');", url + id);
                }
            }
        }
    }

    /// <summary>
    /// Supporting ITemplate class used when overriding the EditItemTemplate of the TemplateField which should 
    /// contain the SharePoint "LinkTitle"
    /// </summary>
    /// <remarks>
    /// Note: normally a TemplateField's InstantiateIn method will take care to attach any declarative
    /// events specified in the markup. Since we're using the EditItemTemplate by handcrafting this template,
    /// we must take care of attaching events as well - namely DataBind
    /// </remarks>
    internal class LinkTitleColumnEditItemTemplate : IBindableTemplate
    {
        /// <summary>
        /// The associated SPField
        /// </summary>
        private FieldData _spField;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkTitleColumnEditItemTemplate"/> class.
        /// </summary>
        /// <param name="field">The SPField</param>
        public LinkTitleColumnEditItemTemplate(FieldData field)
        {
            _spField = field;
        }

        /// <summary>
        /// Instantiates the control .
        /// </summary>
        /// <param name="container">The container.</param>
        public void InstantiateIn(Control container)
        {
            TextBox txtTitleLink = new TextBox();
            txtTitleLink.DataBinding += new EventHandler(txtTitleLink_DataBinding);
            container.Controls.Add(txtTitleLink);
        }

        /// <summary>
        /// Handles the DataBinding event of the TextBox control
        /// </summary>
        /// <param name="sender">The TextBox being databound</param>
        /// <param name="e">The event data - not used</param>
        protected void txtTitleLink_DataBinding(object sender, EventArgs e)
        {
            // Get the edit form item of the TextBox being bound
            GridEditFormItem item = (GridEditFormItem)(sender as TextBox).NamingContainer;
            SPDataSourceViewResultItem viewResultItem = item.DataItem as SPDataSourceViewResultItem;
            if (viewResultItem != null)
            {
                object value = _spField.GetFieldValue(viewResultItem);
                if (value != null)
                {
                    ((TextBox)sender).Text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Extracts the values .
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns>An OrderedDictionary with column names(keys) and extracted values</returns>
        public System.Collections.Specialized.IOrderedDictionary ExtractValues(Control container)
        {
            System.Collections.Specialized.OrderedDictionary column = new System.Collections.Specialized.OrderedDictionary();
            // The key is the field's internal name, which is the name OnGridItemCommand writes
            // back through the item indexer.
            column[_spField.InternalName] = container.Controls.OfType<TextBox>().First().Text;
            return column;
        }
    }

    #endregion
}
