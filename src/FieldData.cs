/*
 * Describes one list field for the grid and reads its value from a result row. The base class
 * returns the raw stored value; FieldDataUser turns a stored user value into its display text or
 * user ID, FieldDataCalculated converts a formula result to a typed value, and FieldDataChoice
 * holds the choices offered by the combo editor. Each reader finds the field by internal name and
 * then indexes the item by that field's title.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
namespace Telerik.Sharepoint
{
    class FieldData
    {
        bool _display = true;
        public string InternalName { get; set; }
        public string[] References { get; set; }
        public Type DataType { get; set; }
        public string Title { get; set; }
        public bool ReadOnly { get; set; }
        public bool Filterable { get; set; }
        public bool Hidden { get; set; }
        public bool Sortable { get; set; }
        public FieldType FieldType { get; set; }
        /// <summary>
        /// Hidden overrides Display: a hidden field never displays, whatever value was assigned.
        /// </summary>
        public bool Display { get { if (Hidden) return false; return _display; } set { this._display = value; } }
        public virtual object GetFieldValue(SPDataSourceViewResultItem item)
        {
            return GetRawFieldValue(item);
        }
        /// <summary>
        /// Returns null when the item is null or the list has no field with this internal name.
        /// </summary>
        public object GetRawFieldValue(SPDataSourceViewResultItem item)
        {
            object value = null;
            if (item != null)
            {
                var field = item.ResultItem.Fields.GetFieldByInternalName(this.InternalName);
                if (field != null)
                {
                    value = item.ResultItem[field.Title];
                }
            }
            return value;
        }
    }
    class FieldDataChoice : FieldData
    {
        List<string> _choices;
        /// <summary>
        /// Created on first read, so Choices is never null and callers add to it directly.
        /// </summary>
        public List<string> Choices
        {
            get
            {
                if (_choices == null)
                {
                    _choices = new List<string>();

                }
                return _choices;
            }
        }

    }
    class FieldDataUser : FieldData
    {
        SPField _mappedField;
        public FieldDataUser(SPField spField)
        {
            _mappedField = spField;
        }
        public int GetUserID(SPDataSourceViewResultItem item)
        {
            // The item must hold a value for this field, since ToString is called on the raw
            // value; a value that does not yield a user returns -1.
            SPFieldUserValue userValue = _mappedField.GetFieldValue(GetRawFieldValue(item).ToString()) as SPFieldUserValue;
            var userID = -1;
            if (userValue != null)
            {
                userID = userValue.User.ID;
            }
            return userID;
        }
        public override object GetFieldValue(SPDataSourceViewResultItem item)
        {
            object result = null;
            if (item != null)
            {
                var field = item.ResultItem.Fields.GetFieldByInternalName(this.InternalName) as SPFieldUser;
                if (field != null)
                {
                    result = item.ResultItem[field.Title];
                    if (result != null)
                    {
                        #region
                        // A stored user value of the form id;#name is reduced to its lookup text;
                        // if it does not parse as a user, the raw value is returned.
                        SPFieldUserValue userValue = field.GetFieldValue(result.ToString()) as SPFieldUserValue;
                        if (userValue != null)
                        {
                            result = userValue.LookupValue;
                        }
                        #endregion
                    }
                }
            }
            return result;
        }
    }
    class FieldDataCalculated : FieldData
    {
        public override object GetFieldValue(SPDataSourceViewResultItem item)
        {
            object result = null;
            if (item != null)
            {
                // Null is returned when the field is not a calculated field.
                var field = item.ResultItem.Fields.GetFieldByInternalName(this.InternalName) as SPFieldCalculated;
                if (field != null)
                {
                    SPFieldCalculatedValue spFieldValue = new SPFieldCalculatedValue(field, item.ResultItem);
                    result = spFieldValue.GetValue();
                }
            }
            return result;
        }

    }
}
