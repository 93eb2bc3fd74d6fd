/*
 * Supplies the grid cell template for the attachments column: every cell gets the same icon, and
 * when binding is enabled the row's Attachments value decides whether that icon is shown.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
namespace Telerik.Sharepoint
{
    internal class AttachmentsItemTemplate : ITemplate
    {
        string _imageUrl;
        bool _shouldBind;
        public AttachmentsItemTemplate(string imageUrl, bool shouldBind)
        {
            _imageUrl = imageUrl;
            _shouldBind = shouldBind;
        }

        public void InstantiateIn(Control container)
        {
            Image img = new Image();
            if (_shouldBind)
            {
                // Without this handler the icon is visible on every row, whatever the item holds.
                img.DataBinding += imgAttachments_DataBinding;
            }
            img.ImageUrl = _imageUrl;
            container.Controls.Add(img);
        }

        protected void imgAttachments_DataBinding(object sender, EventArgs e)
        {
            var image = (Image)sender;
            var item = ((GridDataItem)image.NamingContainer).DataItem;
            // A null value leaves Visible as it was; a value that is not a Boolean string, such as
            // "1", fails TryParse, leaves hasAttach false and hides the icon.
            var spValue = SPListHelperMethods.GetSPDataSourceViewResultItemValue<object>(item, "Attachments");
            if (spValue != null)
            {
                bool hasAttach;
                Boolean.TryParse(spValue.ToString(), out hasAttach);
                if (hasAttach == true)
                {
                    image.Visible = true;
                }
                else
                {
                    image.Visible = false;
                }
            }
        }

    }
}
