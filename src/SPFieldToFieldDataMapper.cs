/*
 * Converts SharePoint fields into FieldData records for the grid. MapSPFieldToSPFieldData picks
 * the FieldData subclass from the field's runtime type, then copies names, flags and types, and
 * for choice fields copies the choice list. FieldType comes from matching the field's type name
 * against the FieldType enum names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
namespace Telerik.Sharepoint
{
    class SPFieldToFieldDataMapper
    {
        static Dictionary<string, FieldType> _fieldTypeMap;
        public SPFieldToFieldDataMapper()
        {
            // The shared static map is rebuilt on every construction; keys are exact enum names,
            // so lookup is case-sensitive.
            _fieldTypeMap = Enum.GetValues(typeof(FieldType)).Cast<FieldType>().ToDictionary(ft => ft.ToString());
        }

        private FieldType LookUpFieldType(string key)
        {
           if(_fieldTypeMap.ContainsKey(key)){
               return _fieldTypeMap[key];
           }
           // A type name with no matching enum member maps to Invalid, which leaves column
           // creation to its DataType checks.
           return FieldType.Invalid;
        }

        /// <summary>
        /// Builds the FieldData that the grid reads for one list field. A calculated field takes
        /// the .NET type of its formula's result type.
        /// </summary>
        public FieldData MapSPFieldToSPFieldData(SPField field)
        {
            FieldData fieldData = MakeFieldDataFromSPField(field);
            fieldData.InternalName = field.InternalName;
            fieldData.Title = field.Title;
            fieldData.References = field.FieldReferences;
            fieldData.FieldType = LookUpFieldType(field.TypeAsString);
            // A calculated field reports its formula's result type here, so a numeric formula gets
            // a numeric DataType.
            fieldData.DataType = SPListHelperMethods.MapSPFieldTypeToDotNetType(
                field is SPFieldCalculated ? new SPFieldCalculatedValue(field).GetFieldResultType() : field.Type);
            fieldData.ReadOnly = field.ReadOnlyField;
            fieldData.Filterable = field.Filterable;
            fieldData.Sortable = field.Sortable;
            fieldData.Hidden = field.Hidden;
            // Display is assigned after Hidden, but the Display getter still returns false for
            // hidden fields.
            fieldData.Display = SPListHelperMethods.ShouldDisplayField(field);
            if (fieldData is FieldDataChoice)
            {
                // FieldDataChoice is created only for SPFieldChoice fields, so this cast matches
                // the object built above.
                foreach (string choice in ((SPFieldChoice)field).Choices)
                {
                    ((FieldDataChoice)fieldData).Choices.Add(choice);
                }
            }
            return fieldData;
        }

        private FieldData MakeFieldDataFromSPField(SPField field)
        {
            FieldData fieldData;
            if (field is SPFieldChoice)
            {
                fieldData = new FieldDataChoice();
            }
            else if (field is SPFieldUser)
            {
                fieldData = new FieldDataUser(field);
            }
            else if (field is SPFieldCalculated)
            {
                fieldData = new FieldDataCalculated();
            }
            else
            {
                fieldData = new FieldData();
            }
            return fieldData;
        }
        protected bool ContainsLinkReferences(SPField field)
        {
            int count = 0;
            // True when a computed field references at least one of the title-link or edit-menu
            // fields.
            if (field is SPFieldComputed && field.FieldReferences != null)
            {
                count = field.FieldReferences.Where(r => r == "LinkTitleNoMenu" || r == "_EditMenuTableStart" || r == "_EditMenuTableEnd").Count();
            }
            return count > 0;
        }
    }
}
