/*
 * Edit-form template for choice columns. InstantiateIn builds a combo with ID rcbControl, filled
 * with the field's choices when it is a Choice field, and its DataBinding handler preselects the
 * row's current value. ExtractValues later reads the first combo in the container and returns its
 * selected value keyed by the field's internal name, which is how the grid gets the edited value
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using Telerik.Web.UI;
using Microsoft.SharePoint.WebControls;
namespace Telerik.Sharepoint
{
    class ComboEditItemTemplate : IBindableTemplate
    {
        FieldData _spField;
        public ComboEditItemTemplate(FieldData spField)
        {
            _spField = spField;
        }
        public void InstantiateIn(Control container)
        {
            RadComboBox combo = new RadComboBox();
            combo.ID="rcbControl";
            combo.DataBinding+=combo_DataBinding;
            if (_spField.FieldType == FieldType.Choice)
            {
                var fieldAsChoice = (FieldDataChoice)_spField;
                foreach (var choice in fieldAsChoice.Choices)
                {
                    combo.Items.Add(new RadComboBoxItem(choice, choice));
                }
            }
            container.Controls.Add(combo);
        }
        protected void combo_DataBinding(object sender, EventArgs e)
        {
            var combo = (sender as RadComboBox);
            var item = (GridEditFormItem)combo.NamingContainer;
            var dataItem = (item.DataItem as SPDataSourceViewResultItem);
            // When the form's data item is not an SPDataSourceViewResultItem, or is null, nothing
            // is preselected.
            if (dataItem != null)
            {
                var spValue = _spField.GetFieldValue(dataItem);
                if (spValue != null)
                {

                    // Matching is on the value's string form, which must equal a choice text,
                    // since each item uses its choice as both text and value.
                    combo.SelectedValue = spValue.ToString();
                }
            }
        }
        /// <summary>
        /// Reads from the combo that InstantiateIn put in the given container.
        /// </summary>
        public IOrderedDictionary ExtractValues(Control container)
        {
            OrderedDictionary values = new OrderedDictionary();
            // First() throws if the container holds no RadComboBox.
            values[_spField.InternalName] = container.Controls.OfType<RadComboBox>().First().SelectedValue;
            return values;
        }
    }
}
