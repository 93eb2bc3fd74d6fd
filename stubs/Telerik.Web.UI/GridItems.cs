// Stand-in for the grid library's rows (Telerik.Web.UI): each row is a naming container that turns a
// command of one of its buttons into a grid command. Only the members that the web part calls.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridItem : TableRow, INamingContainer
    {
        internal GridItem() { }

        public object DataItem { get; internal set; }
        public GridTableView OwnerTableView { get; internal set; }
        internal DataRowView Row { get; set; }

        internal TableCell AddCell(int columnSpan)
        {
            TableCell cell = new TableCell();
            if (columnSpan > 1)
            {
                cell.ColumnSpan = columnSpan;
            }
            Cells.Add(cell);
            return cell;
        }

        protected override bool OnBubbleEvent(object source, System.EventArgs args)
        {
            CommandEventArgs command = args as CommandEventArgs;
            if (command == null || command is GridCommandEventArgs)
            {
                return false;
            }
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, command));
            return true;
        }
    }

    public class GridCommandItem : GridItem
    {
        internal GridCommandItem() { }
    }

    public class GridEditableItem : GridItem
    {
        internal GridEditableItem() { }

        internal Dictionary<GridEditableColumn, TableCell> Editors { get; } = new Dictionary<GridEditableColumn, TableCell>();

        /// <summary>The key's value read from the row's data item by data binding; null when the item has none.</summary>
        public object GetDataKeyValue(string keyName)
        {
            return DataItem == null ? null : DataBinder.Eval(DataItem, keyName);
        }

        /// <summary>Puts each editor's value under its data field.</summary>
        public void ExtractValues(Hashtable newValues)
        {
            foreach (KeyValuePair<GridEditableColumn, TableCell> editor in Editors)
            {
                editor.Key.ExtractValues(editor.Value, newValues);
            }
        }
    }

    public class GridDataItem : GridEditableItem
    {
        internal GridDataItem() { }

        internal new Dictionary<string, TableCell> Cells { get; } = new Dictionary<string, TableCell>();

        public TableCell this[string columnUniqueName] => Cells[columnUniqueName];
    }

    public class GridEditFormItem : GridEditableItem
    {
        internal GridEditFormItem(bool isInsert)
        {
            IsInsert = isInsert;
        }

        internal bool IsInsert { get; }
    }
}
