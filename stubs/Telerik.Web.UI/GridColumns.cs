// Stand-in for the grid library's columns (Telerik.Web.UI): each column fills its cell in a data row
// and, when editable, its editor in an edit or insert form. Only the members that the web part calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridColumnCollection : List<GridColumn> { }

    public abstract class GridColumn
    {
        private string uniqueName;

        public string UniqueName
        {
            get { return uniqueName ?? (this as GridEditableColumn)?.DataField; }
            set { uniqueName = value; }
        }

        public string HeaderText { get; set; }
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();

        /// <summary>The field that the header's sort link sorts by; null for none.</summary>
        internal virtual string SortField => null;

        internal abstract void InitializeCell(TableCell cell, DataRowView row);
    }

    public abstract class GridEditableColumn : GridColumn
    {
        public Type DataType { get; set; }
        public bool ReadOnly { get; set; }
        public string DataField { get; set; }
        public bool AllowFiltering { get; set; } = true;
        public bool AllowSorting { get; set; } = true;
        public GridAggregateFunction Aggregate { get; set; }

        internal override string SortField => AllowSorting ? DataField : null;

        internal object ValueOf(DataRowView row)
        {
            return row == null || DataField == null || !row.Row.Table.Columns.Contains(DataField) || row[DataField] is DBNull ? null : row[DataField];
        }

        /// <summary>Adds this column's editor to the cell; false when the column has none.</summary>
        internal abstract bool InitializeEditor(TableCell cell, DataRowView row);

        internal abstract void ExtractValues(TableCell cell, IDictionary values);
    }

    public class GridBoundColumn : GridEditableColumn
    {
        public string DataFormatString { get; set; } = "{0}";

        internal override void InitializeCell(TableCell cell, DataRowView row)
        {
            object value = ValueOf(row);
            cell.Text = value == null ? "&nbsp;" : string.Format(CultureInfo.InvariantCulture, DataFormatString, value);
        }

        internal override bool InitializeEditor(TableCell cell, DataRowView row)
        {
            object value = ValueOf(row);
            string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value, CultureInfo.InvariantCulture);
            cell.Controls.Add(new TextBox { ID = "Edit" + UniqueName, Text = text });
            return true;
        }

        internal override void ExtractValues(TableCell cell, IDictionary values)
        {
            values[DataField] = ((TextBox)cell.Controls[0]).Text;
        }
    }

    /// <summary>
    /// Edits through the bound column's plain text box and stores the typed text under its field,
    /// where Telerik's numeric column edits through a numeric text box.
    /// </summary>
    public class GridNumericColumn : GridBoundColumn { }

    /// <summary>
    /// Shows and edits like a bound column, its editor holding the date as yyyy-MM-dd text, where
    /// Telerik's date-time column edits through a date picker.
    /// </summary>
    public class GridDateTimeColumn : GridBoundColumn { }

    /// <summary>
    /// Edits in a plain text box, where Telerik's HTML editor column edits through its rich text
    /// editor.
    /// </summary>
    public class GridHTMLEditorColumn : GridBoundColumn { }

    public class GridCheckBoxColumn : GridEditableColumn
    {
        internal override void InitializeCell(TableCell cell, DataRowView row)
        {
            cell.Controls.Add(new CheckBox { Enabled = false, Checked = true.Equals(ValueOf(row)) });
        }

        internal override bool InitializeEditor(TableCell cell, DataRowView row)
        {
            cell.Controls.Add(new CheckBox { ID = "Edit" + UniqueName, Checked = true.Equals(ValueOf(row)) });
            return true;
        }

        internal override void ExtractValues(TableCell cell, IDictionary values)
        {
            values[DataField] = ((CheckBox)cell.Controls[0]).Checked;
        }
    }

    public class GridTemplateColumn : GridEditableColumn
    {
        public ITemplate ItemTemplate { get; set; }
        public ITemplate EditItemTemplate { get; set; }
        public string GroupByExpression { get; set; }

        internal override void InitializeCell(TableCell cell, DataRowView row)
        {
            ItemTemplate?.InstantiateIn(cell);
        }

        internal override bool InitializeEditor(TableCell cell, DataRowView row)
        {
            EditItemTemplate?.InstantiateIn(cell);
            return EditItemTemplate != null;
        }

        internal override void ExtractValues(TableCell cell, IDictionary values)
        {
            IBindableTemplate template = EditItemTemplate as IBindableTemplate;
            if (template != null)
            {
                foreach (DictionaryEntry entry in template.ExtractValues(cell))
                {
                    values[entry.Key] = entry.Value;
                }
            }
        }
    }

    public class GridButtonColumn : GridColumn
    {
        public GridButtonColumnType ButtonType { get; set; }
        public string CommandName { get; set; }
        public GridConfirmDialogType ConfirmDialogType { get; set; }
        public string ConfirmText { get; set; }

        /// <summary>
        /// ButtonType and ConfirmDialogType are not read: this gives an image button with no image,
        /// confirmed by the browser's own confirm box, where Telerik's RadWindow setting shows its
        /// own dialog window.
        /// </summary>
        internal override void InitializeCell(TableCell cell, DataRowView row)
        {
            ImageButton button = new ImageButton { ID = UniqueName + "Button", CommandName = CommandName, AlternateText = CommandName };
            if (!string.IsNullOrEmpty(ConfirmText))
            {
                button.OnClientClick = "if(!confirm('" + HttpUtility.JavaScriptStringEncode(ConfirmText) + "'))return false;";
            }
            cell.Controls.Add(button);
        }
    }

    public class GridEditCommandColumn : GridColumn
    {
        public GridButtonColumnType ButtonType { get; set; }

        internal override void InitializeCell(TableCell cell, DataRowView row)
        {
            cell.Controls.Add(new ImageButton { ID = UniqueName + "Button", CommandName = "Edit", AlternateText = "Edit" });
        }
    }
}
