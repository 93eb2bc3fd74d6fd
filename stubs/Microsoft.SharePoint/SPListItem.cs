// Stand-in for SharePoint's list items (Microsoft.SharePoint): values are kept in memory, typed by
// their field's type, and saved into the list by Update. Only the members that the web part calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPListItemCollection
    {
        private readonly SPList list;
        private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        internal SPListItemCollection(SPList list)
        {
            this.list = list;
        }

        /// <summary>Copies of the saved items, in the list's order.</summary>
        internal IEnumerable<SPListItem> All => rows.Select(r => new SPListItem(list, new Dictionary<string, object>(r))).ToList();

        public SPListItem Add()
        {
            return new SPListItem(list, new Dictionary<string, object>());
        }

        public SPListItem GetItemById(int id)
        {
            Dictionary<string, object> row = Find(id);
            if (row == null)
            {
                throw new ArgumentException("Item does not exist: " + id);
            }
            return new SPListItem(list, new Dictionary<string, object>(row));
        }

        public void DeleteItemById(int id)
        {
            rows.Remove(Find(id));
        }

        private Dictionary<string, object> Find(int id)
        {
            return rows.FirstOrDefault(r => (int)r["ID"] == id);
        }

        internal void Save(SPListItem item, Dictionary<string, object> values)
        {
            if (item.ID == 0)
            {
                // Takes one more than the highest ID now in the list, so deleting the last item
                // lets its ID come back; SharePoint never reuses an item ID.
                values["ID"] = rows.Count == 0 ? 1 : rows.Max(r => (int)r["ID"]) + 1;
            }
            Dictionary<string, object> row = Find(item.ID);
            if (row == null)
            {
                rows.Add(new Dictionary<string, object>(values));
            }
            else
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    row[value.Key] = value.Value;
                }
            }
        }
    }

    public class SPListItem
    {
        private readonly SPList list;
        private readonly Dictionary<string, object> values;

        internal SPListItem(SPList list, Dictionary<string, object> values)
        {
            this.list = list;
            this.values = values;
        }

        public int ID => values.ContainsKey("ID") ? (int)values["ID"] : 0;
        public SPFieldCollection Fields => list.Fields;

        /// <summary>
        /// By internal name first, else by display name. A computed field has no value of its own:
        /// it stands for the first field it refers to.
        /// </summary>
        public object this[string name]
        {
            get
            {
                // An unknown name gives null here, where SharePoint throws an ArgumentException.
                SPField field = Resolve(name);
                object value;
                return field != null && values.TryGetValue(field.InternalName, out value) ? value : null;
            }
            set
            {
                SPField field = Resolve(name);
                if (field == null)
                {
                    throw new ArgumentException("Field not found: " + name);
                }
                values[field.InternalName] = ToFieldType(field.Type, value);
            }
        }

        public void Update()
        {
            // Keeps the values only in this application's memory, unlike SharePoint, which writes
            // them to its content database; they are gone once the site is loaded from its file
            // again.
            list.Items.Save(this, values);
        }

        private SPField Resolve(string name)
        {
            SPField field = list.Fields.Find(name);
            if (field is SPFieldComputed && field.FieldReferences != null)
            {
                field = list.Fields.GetFieldByInternalName(field.FieldReferences[0]);
            }
            return field;
        }

        private static object ToFieldType(SPFieldType type, object value)
        {
            string text = value as string;
            if (value == null || (text != null && text.Trim() == ""))
            {
                return null;
            }
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case SPFieldType.Counter:
                case SPFieldType.Integer:
                    return Convert.ToInt32(value, invariant);
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return Convert.ToDouble(value, invariant);
                case SPFieldType.DateTime:
                    return Convert.ToDateTime(value, invariant);
                case SPFieldType.Boolean:
                case SPFieldType.Attachments:
                    return text == null ? Convert.ToBoolean(value, invariant) : text == "1" || text.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                default:
                    return Convert.ToString(value, invariant);
            }
        }
    }
}
