/*
 * Reads a calculated field's value from a list item and converts it to the .NET type of the
 * formula's result type. GetValue needs the two-argument constructor; the one-argument form leaves
 * the item unset and serves only result-type lookups.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using System.Xml.Linq;

namespace Telerik.Sharepoint
{
    class SPFieldCalculatedValue
    {
        SPField _spField;
        SPListItem _listItem;
        public SPFieldCalculatedValue(SPField field)
        {
            _spField = field;
        }
        public SPFieldCalculatedValue(SPField field, SPListItem item)
        {
            _spField = field;
            _listItem = item;
        }
        public SPFieldType GetFieldResultType()
        {
            // Wrapping the schema in an r root makes the Field element a child of the root; First
            // throws if there is none, and Value throws if ResultType is absent.
            var elements = XDocument.Parse("<r>" + _spField.SchemaXml + "</r>").Root.Elements();
            string resultType = elements
                 .Where(el => el.Name == "Field").Select(el => el.Attribute("ResultType").Value).First();
            return (SPFieldType)Enum.Parse(typeof(SPFieldType), resultType);

        }
        public object GetValue()
        {
            var rawValue = _listItem[_spField.Title];
            // Text after the first ";#" is kept, so a stored "float;#3.5" becomes "3.5" before
            // conversion.
            string value = rawValue != null ? ParseLookupValue(rawValue.ToString()) : null;
            object result = value;
            if (value != null)
            {
                var dataType = SPListHelperMethods.MapSPFieldTypeToDotNetType(GetFieldResultType());
                // Yes/no results are stored as 1 or 0, numbers and dates in the invariant culture.
                result = dataType == typeof(bool) && (value == "1" || value == "0") ? (object)(value == "1") : Convert.ChangeType(result, dataType, CultureInfo.InvariantCulture);
            }
            return result;
        }
        protected string ParseLookupValue(string value)
        {
            int index = value.IndexOf(";#");
            if (index >= 0)
            {
                return value.Substring(index + 2);
            }
            return value;
        }
    }
}
