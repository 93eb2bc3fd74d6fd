/*
 * Reads a SharePoint view's schema XML once, in the constructor, and caches its grouping, sorting,
 * aggregation, collapse state and row or group limit as Telerik grid objects. Later lookups by
 * field answer from those caches without reparsing. Field-based lookups try the field's internal
 * name first and fall back to its display title. SearchViewSchema depends on _view being set
 * first, and computes the collapse flag before the items count because GetItemsCount reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Telerik.Web.UI;
using System.Xml;
using System.Xml.Linq;

namespace Telerik.Sharepoint
{
    public partial class SPViewDataProvider : IGridSPViewParser
    {
        #region Fields
        /// <summary>
        /// Keyed by the Name attribute of each Aggregations FieldRef exactly as written; lookups
        /// remove spaces from the name they test.
        /// </summary>
        private Dictionary<string, GridAggregateFunction> _aggregateInfo;
        private GridSortExpressionCollection _sortExpressions;
        private GridGroupByExpressionCollection _groupByExpressions;
        private bool _groupsDefaultExpanded;
        /// <summary>
        /// Stays -1 when the schema gives neither a usable group limit nor a RowLimit.
        /// </summary>
        private int _itemsCount;
        private SPView _view;
        #endregion

        public SPViewDataProvider(SPView view)
        {
            // Must be assigned before parsing, since ExtractGroupByExpressions checks fields
            // against this view's list and view fields.
            _view = view;
            SearchViewSchema(view.SchemaXml);
        }

        public List<string> GetViewFieldsFromView(SPView view)
        {
            // The view fields schema is wrapped in one root element so a run of sibling FieldRef
            // elements parses as a single document; the result lists their Name attributes in
            // schema order. Works on the passed view, not the cached one.
            XDocument doc = XDocument.Parse("<r>" + (view.ViewFields.SchemaXml) + "</r>");
            IEnumerable<XElement> elements = doc.Root.Elements();
            return (from element in elements
                    where element.Name == "FieldRef"
                    select element.Attribute("Name").Value).ToList();
        }

        protected void SearchViewSchema(string viewSchema)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the schema are not fetched while
            // loading.
            doc.XmlResolver = null;
            doc.InnerXml = viewSchema;

            _groupByExpressions = ExtractGroupByExpressions(doc);
            _sortExpressions = ExtractSortExpressions(doc);
            _aggregateInfo = ExtractAggregateInfo(doc);
            // Must run before GetItemsCount, which reads GroupsDefaultExpanded to decide whether
            // GroupLimit applies.
            _groupsDefaultExpanded = GetGroupsDefaultExpanded(doc);
            _itemsCount = GetItemsCount(doc);
        }

        private GridAggregateFunction ParseAggregateFunction(string str)
        {
            // Parsing is case-insensitive, so "sum" matches Sum; any name the enum rejects leaves
            // this Count default in place.
            GridAggregateFunction result = GridAggregateFunction.Count;
            try
            {
                result = (GridAggregateFunction)Enum.Parse(typeof(GridAggregateFunction), str, true);
            }
            catch (Exception) { }
            return result;
        }

        private bool GetGroupsDefaultExpanded(XmlDocument viewSchema)
        {
            // Groups count as expanded unless GroupBy carries Collapse; Collapse="TRUE" gives
            // false. The value must parse as a boolean.
            bool groupsDefaultExpanded = true;
            XmlElement groupByElement = (XmlElement)viewSchema.SelectSingleNode("//GroupBy");
            if (groupByElement != null && (groupByElement.Attributes["Collapse"]) != null)
            {
                groupsDefaultExpanded = !(bool.Parse(groupByElement.Attributes["Collapse"].Value));
            }

            return groupsDefaultExpanded;
        }

        private int GetItemsCount(XmlDocument viewSchema)
        {
            int itemsCount = -1;
            XmlElement groupByElement = (XmlElement)viewSchema.SelectSingleNode("//GroupBy");
            // GroupLimit wins only when groups start collapsed. Example: Collapse="TRUE"
            // GroupLimit="30" returns 30; with Collapse="FALSE" and RowLimit 100 it returns 100
            // instead.
            if (groupByElement != null && (groupByElement.Attributes["GroupLimit"]) != null && !GroupsDefaultExpanded)
            {
                return int.Parse(groupByElement.Attributes["GroupLimit"].Value);
            }

            XmlElement rowLimitElement = (XmlElement)viewSchema.SelectSingleNode("//RowLimit");
            if (rowLimitElement != null)
            {
                itemsCount = int.Parse(rowLimitElement.InnerText);
            }
            return itemsCount;
        }

        public GridSortOrder GetGroupSortOrder(SPField spField)
        {
            // Two passes make an internal-name match in any expression win over a title match
            // found earlier; with neither, None is returned.
            foreach (GridGroupByExpression expression in _groupByExpressions)
            {
                foreach (GridGroupByField groupByField in expression.GroupByFields)
                {
                    if (groupByField.FieldName == spField.InternalName)
                    {
                        return groupByField.SortOrder;
                    }
                }
            }

            foreach (GridGroupByExpression expression in _groupByExpressions)
            {
                foreach (GridGroupByField groupByField in expression.GroupByFields)
                {
                    if (groupByField.FieldName == spField.Title)
                    {
                        return groupByField.SortOrder;
                    }
                }
            }

            return GridSortOrder.None;
        }

        public GridSortOrder GetSortOrder(SPField spField)
        {
            // As with grouping, every internal-name match is checked before any title match.
            foreach (GridSortExpression sortExpression in _sortExpressions)
            {
                if (sortExpression.FieldName == spField.InternalName)
                    return sortExpression.SortOrder;
            }

            foreach (GridSortExpression sortExpression in _sortExpressions)
            {
                if (sortExpression.FieldName == spField.Title)
                    return sortExpression.SortOrder;
            }
            return GridSortOrder.None;
        }

        internal GridAggregateFunction GetAggregateFunction(FieldData spField)
        {
            // Both names are compacted by dropping spaces, so a title such as "Due Date" is looked
            // up as "DueDate".
            if (_aggregateInfo.ContainsKey(CompactFieldName(spField.InternalName)))
            {
                return _aggregateInfo[CompactFieldName(spField.InternalName)];
            }
            else if (_aggregateInfo.ContainsKey(CompactFieldName(spField.Title)))
            {
                return _aggregateInfo[CompactFieldName(spField.Title)];
            }

            return GridAggregateFunction.None;
        }

        public bool IsGroupedBy(string fieldName)
        {
            // Compares the given name exactly, with no space removal or title fallback.
            foreach (GridGroupByExpression expression in _groupByExpressions)
            {
                foreach (GridGroupByField groupByField in expression.GroupByFields)
                {
                    if (groupByField.FieldName == fieldName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsSortedOn(string fieldName)
        {
            foreach (GridSortExpression sortExpression in _sortExpressions)
            {
                if (sortExpression.FieldName == fieldName)
                    return true;
            }
            return false;
        }

        public bool HasAggregate(string fieldName)
        {
            // Unlike IsGroupedBy and IsSortedOn, the name is compacted before the lookup.
            return _aggregateInfo.ContainsKey(CompactFieldName(fieldName));
        }

        private string CompactFieldName(string fieldName)
        {
            // Only plain spaces are removed; other whitespace and letter case are kept.
            return fieldName.Replace(" ", "");
        }

        public GridGroupByExpressionCollection ExtractGroupByExpressions(XmlDocument viewSchema)
        {
            GridGroupByExpressionCollection groupByExpressions = new GridGroupByExpressionCollection();
            // The format call yields the XPath //GroupBy/FieldRef, so each grouping field in
            // schema order becomes one expression.
            XmlNodeList nodeList = viewSchema.SelectNodes(string.Format("//{0}/FieldRef", "GroupBy"));

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode groupByNode = nodeList[i];

                string fieldName = groupByNode.Attributes["Name"].Value;
                SPField spField = _view.ParentList.Fields.ContainsField(fieldName) ? _view.ParentList.Fields.GetFieldByInternalName(fieldName) : null;
                // Fields missing from the list, absent from the view's fields, or not meant for
                // display are skipped, so the result can be shorter than the schema's group list.
                if (spField != null &&
                    _view.ViewFields.Exists(fieldName) &&
                    SPListHelperMethods.ShouldDisplayField(spField))
                {

                    // Same rule as sorting: only Ascending="FALSE" means descending.
                    GridSortOrder sortOrder = BuildSortExpression(groupByNode.Attributes["Ascending"], fieldName).SortOrder;

                    GridGroupByExpression groupByExpression = new GridGroupByExpression();
                    GridGroupByField selectField = new GridGroupByField();
                    selectField.FieldName = fieldName;
                    // Spaces in the header text become underscores; the select and group-by parts
                    // both use the internal name.
                    selectField.HeaderText = spField.Title.Replace(" ", "_");
                    groupByExpression.SelectFields.Add(selectField);

                    GridGroupByField fieldGroupBy = new GridGroupByField();
                    fieldGroupBy.SortOrder = sortOrder;
                    fieldGroupBy.FieldName = fieldName;
                    groupByExpression.GroupByFields.Add(fieldGroupBy);

                    groupByExpressions.Add(groupByExpression);
                }
            }

            return groupByExpressions;
        }
        
        public GridSortExpressionCollection ExtractSortExpressions(XmlDocument viewSchema)
        {
            GridSortExpressionCollection sortExpressions = new GridSortExpressionCollection();
            // Unlike grouping, every OrderBy field is kept, with no check against the list or
            // view.
            foreach (XmlNode orderByNode in viewSchema.SelectNodes("//OrderBy/FieldRef"))
            {
                sortExpressions.Add(BuildSortExpression(orderByNode.Attributes["Ascending"], orderByNode.Attributes["Name"].Value));
            }
            return sortExpressions;
        }

        private GridSortExpression BuildSortExpression(XmlAttribute sortOrder, string fieldName)
        {
            // Ascending="FALSE" means descending; without it, or with TRUE, the order is ascending.
            GridSortOrder actualSortOrder = string.Equals(sortOrder?.Value, "FALSE", StringComparison.OrdinalIgnoreCase) ? GridSortOrder.Descending : GridSortOrder.Ascending;

            return new GridSortExpression() { FieldName = fieldName, SortOrder = actualSortOrder };
        }

        public Dictionary<string, GridAggregateFunction> ExtractAggregateInfo(XmlDocument viewSchema)
        {
            Dictionary<string, GridAggregateFunction> aggregates = new Dictionary<string, GridAggregateFunction>();
            XmlNodeList nodeList = viewSchema.SelectNodes(string.Format("//{0}/FieldRef", "Aggregations"));
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                // A FieldRef without Type maps to None; an unparsable Type maps to Count through
                // ParseAggregateFunction. Adding a repeated Name throws.
                GridAggregateFunction aggregateFunction = node.Attributes["Type"] == null ? GridAggregateFunction.None : ParseAggregateFunction(node.Attributes["Type"].Value);
                aggregates.Add(node.Attributes["Name"].Value, aggregateFunction);
            }
            return aggregates;
        }

        #region Properties
        public GridGroupByExpressionCollection GroupByExpressions
        {
            get { return _groupByExpressions; }
            // Replacing the collection changes what GetGroupSortOrder and IsGroupedBy report
            // afterwards.
            set { _groupByExpressions = value; }
        }

        public GridSortExpressionCollection SortExpressions
        {
            get { return _sortExpressions; }
            // Setting this changes GetSortOrder and IsSortedOn results without touching the parsed
            // schema.
            set { _sortExpressions = value; }
        }

        public bool GroupsDefaultExpanded
        {
            // Read-only; fixed when the schema is parsed in the constructor.
            get { return _groupsDefaultExpanded; }
        }

        public int ItemsCount
        {
            // Also fixed at construction; -1 when no limit was found.
            get { return _itemsCount; }
        }
        #endregion
    }
}
