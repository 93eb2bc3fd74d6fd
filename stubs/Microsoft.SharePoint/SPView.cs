// Stand-in for SharePoint's views (Microsoft.SharePoint): every property is read from the view's
// schema XML. Only the members that the web part calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPView
    {
        private readonly XElement schema;

        internal SPView(XElement schema, SPList list)
        {
            this.schema = schema;
            ParentList = list;
            ViewFields = new SPViewFieldCollection(schema.Element("ViewFields"));
        }

        public Guid ID => new Guid((string)schema.Attribute("Name"));
        public string Title => (string)schema.Attribute("DisplayName");
        public bool Hidden => SPField.IsTrue(schema.Attribute("Hidden"));
        public string Url => (string)schema.Attribute("Url");
        public bool DefaultView => SPField.IsTrue(schema.Attribute("DefaultView"));
        public bool Paged => SPField.IsTrue(schema.Element("RowLimit")?.Attribute("Paged"));
        public string ToolbarTemplateName => (string)schema.Attribute("ToolbarTemplate");
        public string Query => string.Concat(schema.Element("Query")?.Nodes() ?? Enumerable.Empty<XNode>());
        public string SchemaXml => schema.ToString(SaveOptions.DisableFormatting);
        public SPViewFieldCollection ViewFields { get; }
        public SPList ParentList { get; }
    }

    public class SPViewFieldCollection
    {
        private readonly List<XElement> fieldRefs;

        internal SPViewFieldCollection(XElement viewFields)
        {
            fieldRefs = viewFields?.Elements("FieldRef").ToList() ?? new List<XElement>();
        }

        public string SchemaXml => string.Concat(fieldRefs.Select(f => f.ToString(SaveOptions.DisableFormatting)));

        public bool Exists(string name)
        {
            return fieldRefs.Any(f => (string)f.Attribute("Name") == name);
        }
    }

    public class SPViewCollection : IEnumerable
    {
        private readonly List<SPView> views;

        internal SPViewCollection(IEnumerable<SPView> views)
        {
            this.views = views.ToList();
        }

        public int Count => views.Count;
        public SPView this[int index] => views[index];
        public SPView this[Guid id] => views.FirstOrDefault(v => v.ID == id);
        internal SPView FirstOrDefault(Func<SPView, bool> match) => views.FirstOrDefault(match);
        public IEnumerator GetEnumerator() => views.GetEnumerator();
    }
}
