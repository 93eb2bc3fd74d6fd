// Stand-in for SharePoint's fields (Microsoft.SharePoint): each field keeps its schema XML and reads
// its properties from it. Only the members that the web part calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        private readonly XElement schema;

        internal SPField(XElement schema, SPList list)
        {
            this.schema = schema;
            ParentList = list;
            TypeAsString = (string)schema.Attribute("Type");
            SPFieldType type;
            Type = Enum.TryParse(TypeAsString, out type) ? type : SPFieldType.Invalid;
        }

        /// <summary>
        /// Only Computed, Calculated, Choice and User get their own class here; SharePoint also has
        /// classes for types such as number, boolean and lookup, which this stub makes plain
        /// SPField.
        /// </summary>
        internal static SPField Create(XElement schema, SPList list)
        {
            switch ((string)schema.Attribute("Type"))
            {
                case "Computed": return new SPFieldComputed(schema, list);
                case "Calculated": return new SPFieldCalculated(schema, list);
                case "Choice": return new SPFieldChoice(schema, list);
                case "User": return new SPFieldUser(schema, list);
                default: return new SPField(schema, list);
            }
        }

        internal static bool IsTrue(XAttribute attribute)
        {
            return attribute != null && attribute.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }

        private bool Flag(string name, bool byDefault)
        {
            return schema.Attribute(name) == null ? byDefault : IsTrue(schema.Attribute(name));
        }

        public string InternalName => (string)schema.Attribute("Name");
        public string Title => (string)schema.Attribute("DisplayName") ?? InternalName;
        public SPFieldType Type { get; }
        public string TypeAsString { get; }
        public bool Hidden => Flag("Hidden", false);
        public bool ReadOnlyField => Flag("ReadOnly", false);
        public bool Filterable => Flag("Filterable", true);
        public bool Sortable => Flag("Sortable", true);
        public string[] FieldReferences => schema.Element("FieldRefs")?.Elements("FieldRef").Select(r => (string)r.Attribute("Name")).ToArray();
        public SPList ParentList { get; }
        public string SchemaXml => schema.ToString(SaveOptions.DisableFormatting);

        public virtual object GetFieldValue(string value)
        {
            return value;
        }
    }

    public class SPFieldComputed : SPField
    {
        internal SPFieldComputed(XElement schema, SPList list) : base(schema, list) { }
    }

    public class SPFieldCalculated : SPField
    {
        internal SPFieldCalculated(XElement schema, SPList list) : base(schema, list) { }
    }

    public class SPFieldChoice : SPField
    {
        internal SPFieldChoice(XElement schema, SPList list) : base(schema, list)
        {
            Choices = new StringCollection();
            Choices.AddRange(schema.Descendants("CHOICE").Select(c => c.Value).ToArray());
        }

        public StringCollection Choices { get; }
    }

    /// <summary>
    /// In SharePoint this class derives from SPFieldLookup; here it derives straight from SPField.
    /// </summary>
    public class SPFieldUser : SPField
    {
        internal SPFieldUser(XElement schema, SPList list) : base(schema, list) { }

        /// <summary>"7;#Jane Doe" gives user 7 named Jane Doe; null for a value that does not parse.</summary>
        public override object GetFieldValue(string value)
        {
            int separator = value == null ? -1 : value.IndexOf(";#", StringComparison.Ordinal);
            int id;
            if (separator < 0 || !int.TryParse(value.Substring(0, separator), out id))
            {
                return null;
            }
            return new SPFieldUserValue { LookupValue = value.Substring(separator + 2), User = new SPUser { ID = id } };
        }
    }

    public class SPFieldUserValue
    {
        public string LookupValue { get; internal set; }
        public SPUser User { get; internal set; }
    }

    public class SPUser
    {
        public int ID { get; internal set; }
    }

    public class SPFieldCollection
    {
        private readonly List<SPField> fields;

        internal SPFieldCollection(IEnumerable<SPField> fields)
        {
            this.fields = fields.ToList();
        }

        public bool ContainsField(string name)
        {
            return fields.Any(f => f.InternalName == name || f.Title == name);
        }

        /// <summary>
        /// Gives null for an unknown name, where SharePoint throws an ArgumentException.
        /// </summary>
        public SPField GetFieldByInternalName(string name)
        {
            return fields.FirstOrDefault(f => f.InternalName == name);
        }

        /// <summary>An internal name first, else a display name.</summary>
        internal SPField Find(string name)
        {
            return GetFieldByInternalName(name) ?? fields.FirstOrDefault(f => f.Title == name);
        }
    }
}
