// Stand-in for the grid library's grid (Telerik.Web.UI), which can't be had here: a plain server-side
// table. On every request it asks for its data, turns it into a DataTable through its two hooks,
// sorts, groups, pages and totals it, and builds its rows; commands from the rows bubble up to it.
// No skins, client scripts or ajax. Only the members that the web part calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public class GridItemEventArgs : EventArgs
    {
        internal GridItemEventArgs(GridItem item)
        {
            Item = item;
        }

        public GridItem Item { get; }
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        internal GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs command) : base(command)
        {
            Item = item;
            CommandSource = commandSource;
        }

        public GridItem Item { get; }
        public object CommandSource { get; }
    }

    public class GridNeedDataSourceEventArgs : EventArgs { }

    public class RadGrid : WebControl, INamingContainer
    {
        private const string RowIndexColumn = "__RowIndex";

        public RadGrid()
        {
            MasterTableView = new GridTableView(this);
        }

        /// <summary>
        /// Neither AutoGenerateColumns nor EnableLinqExpressions is read here: rows show only the
        /// columns in Columns, even where Telerik's grid would generate columns from the data.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        public bool EnableLinqExpressions { get; set; }
        public GridTableView MasterTableView { get; }
        public GridColumnCollection Columns => MasterTableView.Columns;
        public object DataSource { get; set; }
        public int PageSize { get; set; } = 10;
        public bool AllowPaging { get; set; }
        public bool AllowSorting { get; set; }
        /// <summary>
        /// AllowFilteringByColumn, ShowGroupPanel and both header context menu settings are kept
        /// but never read, so no filter row, group panel or header menu renders as it would in
        /// Telerik's grid.
        /// </summary>
        public bool AllowFilteringByColumn { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool EnableHeaderContextMenu { get; set; }
        public bool EnableHeaderContextFilterMenu { get; set; }
        public string Skin { get; set; } = "Default";
        public GridClientSettings ClientSettings { get; } = new GridClientSettings();

        public event GridItemEventHandler ItemDataBound;
        public event GridCommandEventHandler ItemCommand;
        public event GridNeedDataSourceEventHandler NeedDataSource;

        /// <summary>The data columns for the rows, given the first data object (null with no data).</summary>
        protected virtual List<DataColumn> ParseSPViewFieldsIntoDataColumns<T>(T firstItem)
        {
            return new List<DataColumn>();
        }

        /// <summary>A data object's value for one data column.</summary>
        protected virtual object GetSPViewFieldValue<T>(T item, string fieldName)
        {
            return null;
        }

        private int EditIndex
        {
            get { return (int?)ViewState["EditIndex"] ?? -1; }
            set { ViewState["EditIndex"] = value; }
        }

        private bool InsertMode
        {
            get { return (bool?)ViewState["InsertMode"] ?? false; }
            set { ViewState["InsertMode"] = value; }
        }

        private int CurrentPageIndex
        {
            get { return (int?)ViewState["PageIndex"] ?? 0; }
            set { ViewState["PageIndex"] = value; }
        }

        /// <summary>A sort chosen in a header, which replaces the table view's sort expressions.</summary>
        private GridSortExpression HeaderSort
        {
            get
            {
                string sortField = (string)ViewState["SortField"];
                return sortField == null ? null : new GridSortExpression { FieldName = sortField, SortOrder = (GridSortOrder)ViewState["SortOrder"] };
            }
            set
            {
                ViewState["SortField"] = value.FieldName;
                ViewState["SortOrder"] = value.SortOrder;
            }
        }

        private IEnumerable<GridSortExpression> SortExpressions => HeaderSort == null ? MasterTableView.SortExpressions : new[] { HeaderSort };

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Div;

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadGrid RadGrid_" + Skin);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgMasterTable");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            RenderChildren(writer);
            writer.RenderEndTag();
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
            List<object> items = (DataSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            DataTable table = new DataTable();
            foreach (DataColumn column in ParseSPViewFieldsIntoDataColumns(items.FirstOrDefault()))
            {
                table.Columns.Add(column);
            }
            table.Columns.Add(RowIndexColumn, typeof(int));
            for (int i = 0; i < items.Count; i++)
            {
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    row[column] = column.ColumnName == RowIndexColumn ? i : GetSPViewFieldValue(items[i], column.ColumnName) ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }

            IEnumerable<string> order = MasterTableView.GroupByExpressions.SelectMany(g => g.GroupByFields)
                .Select(f => new GridSortExpression { FieldName = f.FieldName, SortOrder = f.SortOrder })
                .Concat(SortExpressions)
                .Where(s => table.Columns.Contains(s.FieldName))
                .Select(s => "[" + s.FieldName + "]" + (s.SortOrder == GridSortOrder.Descending ? " DESC" : " ASC"));
            List<DataRowView> rows = new DataView(table) { Sort = string.Join(", ", order) }.Cast<DataRowView>().ToList();

            if (MasterTableView.CommandItemDisplay == GridCommandItemDisplay.Top)
            {
                GridCommandItem commandItem = new GridCommandItem();
                AddItem(commandItem, "CommandItem", null, null);
                TableCell cell = commandItem.AddCell(Columns.Count);
                cell.Controls.Add(new LinkButton { ID = "InitInsertButton", Text = "Add new record", CommandName = "InitInsert" });
                cell.Controls.Add(new Button { ID = "AddNewRecordButton", Text = "+", CommandName = "InitInsert" });
                Bind(commandItem);
            }
            AddHeader();
            if (InsertMode)
            {
                AddEditForm(new GridEditFormItem(true), "InsertForm", null, null);
            }

            int pageCount = 1;
            IEnumerable<DataRowView> pageRows = rows;
            if (AllowPaging && PageSize > 0)
            {
                pageCount = Math.Max(1, (rows.Count + PageSize - 1) / PageSize);
                CurrentPageIndex = Math.Min(CurrentPageIndex, pageCount - 1);
                pageRows = rows.Skip(CurrentPageIndex * PageSize).Take(PageSize);
            }
            object[] groupValues = null;
            foreach (DataRowView row in pageRows)
            {
                int index = (int)row[RowIndexColumn];
                groupValues = AddGroupHeaders(row, groupValues);
                // There are no expand or collapse buttons, so with GroupsDefaultExpanded false
                // every data row under a group is skipped for good, where Telerik's grid lets a
                // user expand each group.
                if (MasterTableView.GroupByExpressions.Count > 0 && !MasterTableView.GroupsDefaultExpanded)
                {
                    continue;
                }
                if (index == EditIndex)
                {
                    AddEditForm(new GridEditFormItem(false), "EditForm" + index, items[index], row);
                    continue;
                }
                GridDataItem dataItem = new GridDataItem();
                AddItem(dataItem, "Item" + index, items[index], row);
                foreach (GridColumn column in Columns)
                {
                    TableCell cell = dataItem.AddCell(1);
                    dataItem.Cells[column.UniqueName ?? ""] = cell;
                    column.InitializeCell(cell, row);
                }
                Bind(dataItem);
            }
            AddFooter(table);
            // Gives numbered page links only, without the previous and next buttons of Telerik's
            // default pager.
            if (pageCount > 1)
            {
                GridItem pager = new GridItem();
                AddItem(pager, "Pager", null, null);
                TableCell cell = pager.AddCell(Columns.Count);
                for (int page = 1; page <= pageCount; page++)
                {
                    string number = page.ToString(CultureInfo.InvariantCulture);
                    cell.Controls.Add(new LinkButton { ID = "Page" + number, Text = number, CommandName = "Page", CommandArgument = number, Enabled = page != CurrentPageIndex + 1 });
                }
            }
        }

        private void AddItem(GridItem item, string id, object dataItem, DataRowView row)
        {
            item.ID = id;
            item.EnableViewState = false;
            item.OwnerTableView = MasterTableView;
            item.DataItem = dataItem;
            item.Row = row;
            Controls.Add(item);
        }

        private void Bind(GridItem item)
        {
            item.DataBind();
            ItemDataBound?.Invoke(this, new GridItemEventArgs(item));
        }

        private void AddHeader()
        {
            GridItem header = new GridItem();
            AddItem(header, "Header", null, null);
            for (int i = 0; i < Columns.Count; i++)
            {
                TableHeaderCell cell = new TableHeaderCell();
                cell.ApplyStyle(Columns[i].HeaderStyle);
                header.Cells.Add(cell);
                string field = Columns[i].SortField;
                if (AllowSorting && field != null)
                {
                    GridSortExpression current = SortExpressions.FirstOrDefault();
                    bool ascending = current != null && current.FieldName == field && current.SortOrder != GridSortOrder.Descending;
                    // A click only toggles between ascending and descending, where Telerik's
                    // natural sort also returns the column to unsorted on a third click.
                    cell.Controls.Add(new LinkButton { ID = "Sort" + i, Text = Columns[i].HeaderText, CommandName = "Sort", CommandArgument = field + (ascending ? " DESC" : " ASC") });
                }
                else
                {
                    cell.Text = Columns[i].HeaderText;
                }
            }
        }

        /// <summary>Adds a header row for each group level whose value changes at this row.</summary>
        private object[] AddGroupHeaders(DataRowView row, object[] previous)
        {
            // Uses only each expression's first group-by field and first select field, and drops
            // an expression whose field is not a data column, where Telerik groups by every field
            // of an expression.
            List<GridGroupByExpression> groups = MasterTableView.GroupByExpressions.Where(g => row.Row.Table.Columns.Contains(g.GroupByFields[0].FieldName)).ToList();
            object[] values = groups.Select(g => row[g.GroupByFields[0].FieldName]).ToArray();
            int changed = 0;
            while (previous != null && changed < values.Length && Equals(values[changed], previous[changed]))
            {
                changed++;
            }
            for (int level = changed; level < values.Length; level++)
            {
                GridGroupByField select = groups[level].SelectFields.FirstOrDefault();
                GridItem groupHeader = new GridItem { CssClass = "rgGroupHeader" };
                AddItem(groupHeader, "Group" + Controls.Count, null, null);
                groupHeader.AddCell(Columns.Count).Text = (select?.HeaderText ?? select?.FieldName) + ": " + values[level];
            }
            return values;
        }

        private void AddEditForm(GridEditFormItem form, string id, object dataItem, DataRowView row)
        {
            AddItem(form, id, dataItem, row);
            Table editors = new Table();
            form.AddCell(Columns.Count).Controls.Add(editors);
            foreach (GridEditableColumn column in Columns.OfType<GridEditableColumn>().Where(c => !c.ReadOnly))
            {
                TableRow editorRow = new TableRow();
                editorRow.Cells.Add(new TableCell { Text = column.HeaderText });
                TableCell cell = new TableCell();
                editorRow.Cells.Add(cell);
                if (column.InitializeEditor(cell, row))
                {
                    editors.Rows.Add(editorRow);
                    form.Editors.Add(column, cell);
                }
            }
            TableCell buttons = new TableCell();
            buttons.Controls.Add(form.IsInsert
                ? new Button { ID = "PerformInsertButton", Text = "Insert", CommandName = "PerformInsert" }
                : new Button { ID = "UpdateButton", Text = "Update", CommandName = "Update" });
            buttons.Controls.Add(new Button { ID = "CancelButton", Text = "Cancel", CommandName = "Cancel", CausesValidation = false });
            editors.Rows.Add(new TableRow { Cells = { new TableCell(), buttons } });
            Bind(form);
        }

        private void AddFooter(DataTable table)
        {
            List<GridEditableColumn> totalled = Columns.OfType<GridEditableColumn>().Where(c => c.Aggregate != GridAggregateFunction.None && table.Columns.Contains(c.DataField)).ToList();
            // The footer appears whenever a column has an aggregate, where Telerik's grid shows
            // footer totals only when ShowFooter is set.
            if (totalled.Count == 0)
            {
                return;
            }
            GridItem footer = new GridItem { CssClass = "rgFooter" };
            AddItem(footer, "Footer", null, null);
            foreach (GridColumn column in Columns)
            {
                GridEditableColumn total = column as GridEditableColumn;
                footer.AddCell(1).Text = totalled.Contains(total)
                    ? total.Aggregate + ": " + Convert.ToString(table.Compute(total.Aggregate + "([" + total.DataField + "])", ""), CultureInfo.InvariantCulture)
                    : "&nbsp;";
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            GridCommandEventArgs e = args as GridCommandEventArgs;
            if (e == null)
            {
                return false;
            }
            ItemCommand?.Invoke(this, e);
            // Runs after the ItemCommand handlers, which cannot stop it as Telerik's Canceled flag
            // would, and raises none of Telerik's UpdateCommand, InsertCommand or DeleteCommand
            // events; any command but Edit, InitInsert, Page and Sort closes the edit and insert
            // forms, custom commands included.
            switch (e.CommandName)
            {
                case "Edit":
                    EditIndex = (int)e.Item.Row[RowIndexColumn];
                    break;
                case "InitInsert":
                    InsertMode = true;
                    break;
                case "Page":
                    CurrentPageIndex = int.Parse((string)e.CommandArgument, CultureInfo.InvariantCulture) - 1;
                    break;
                case "Sort":
                    string[] sort = ((string)e.CommandArgument).Split(' ');
                    HeaderSort = new GridSortExpression { FieldName = sort[0], SortOrder = sort[1] == "DESC" ? GridSortOrder.Descending : GridSortOrder.Ascending };
                    break;
                default:
                    EditIndex = -1;
                    InsertMode = false;
                    break;
            }
            CreateChildControls();
            return true;
        }
    }
}
