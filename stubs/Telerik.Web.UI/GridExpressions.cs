// Stand-in for the grid library (Telerik.Web.UI), which can't be had here: the grid's enums,
// settings and sort and group expressions. Only the members that the web part calls.
using System.Collections.Generic;

namespace Telerik.Web.UI
{
    public enum GridSortOrder { None, Ascending, Descending }

    public enum GridAggregateFunction { None, Sum, Count, Avg, Min, Max }

    /// <summary>
    /// Holds only two of Telerik's values; its Bottom and TopAndBottom settings are absent here.
    /// </summary>
    public enum GridCommandItemDisplay { None, Top }

    public enum GridButtonColumnType { ImageButton }

    public enum GridConfirmDialogType { RadWindow }

    public class GridSortExpression
    {
        public string FieldName { get; set; }
        public GridSortOrder SortOrder { get; set; }
    }

    public class GridSortExpressionCollection : List<GridSortExpression> { }

    public class GridGroupByField
    {
        public string FieldName { get; set; }
        public string HeaderText { get; set; }
        public GridSortOrder SortOrder { get; set; }
    }

    public class GridGroupByExpression
    {
        public List<GridGroupByField> SelectFields { get; } = new List<GridGroupByField>();
        public List<GridGroupByField> GroupByFields { get; } = new List<GridGroupByField>();
    }

    public class GridGroupByExpressionCollection : List<GridGroupByExpression> { }

    /// <summary>
    /// These settings are kept but nothing reads them, so drag-to-group, column reordering,
    /// scrolling and row selection do nothing, unlike in Telerik's grid.
    /// </summary>
    public class GridClientSettings
    {
        public bool AllowDragToGroup { get; set; }
        public bool AllowColumnsReorder { get; set; }
        public bool ReorderColumnsOnClient { get; set; }
        public GridScrollingSettings Scrolling { get; } = new GridScrollingSettings();
        public GridSelectingSettings Selecting { get; } = new GridSelectingSettings();
    }

    public class GridScrollingSettings
    {
        public bool AllowScroll { get; set; }
    }

    public class GridSelectingSettings
    {
        public bool AllowRowSelect { get; set; }
    }

    /// <summary>The grid's settings for its rows; the grid keeps the columns here.</summary>
    public class GridTableView
    {
        internal GridTableView(RadGrid owner)
        {
            OwnerGrid = owner;
        }

        public RadGrid OwnerGrid { get; }
        public string[] DataKeyNames { get; set; }
        public bool OverrideDataSourceControlSorting { get; set; }
        public GridGroupByExpressionCollection GroupByExpressions { get; } = new GridGroupByExpressionCollection();
        public GridSortExpressionCollection SortExpressions { get; } = new GridSortExpressionCollection();
        public bool GroupsDefaultExpanded { get; set; } = true;
        public GridCommandItemDisplay CommandItemDisplay { get; set; }
        public bool IsFilterItemExpanded { get; set; }
        internal GridColumnCollection Columns { get; } = new GridColumnCollection();
    }
}
