/*
 * Display-only cell template: InstantiateIn adds a Label, and on data binding the label shows the
 * named field's value from the row's data item as text.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
namespace Telerik.Sharepoint
{
    class ComboItemTemplate : ITemplate
    {
        Label _label;
        string _dataField;
        public ComboItemTemplate(string dataField)
        {
            _dataField = dataField;
        }
        public void InstantiateIn(Control container)
        {
            _label = new Label();
            _label.ID = "lControl";
            _label.DataBinding += _label_DataBinding;
            container.Controls.Add(_label);
        }

        protected void _label_DataBinding(object sender, EventArgs e)
        {
            var label = (Label)sender;
            var item = (GridDataItem)label.NamingContainer;
            var spValue = SPListHelperMethods.GetSPDataSourceViewResultItemValue<object>(item.DataItem, _dataField);
            // A null value leaves the label empty.
            if (spValue != null)
            {
                label.Text = spValue.ToString();
            }
        }
    }
}
