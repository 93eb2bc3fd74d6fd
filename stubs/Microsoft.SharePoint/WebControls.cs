// Stand-in for SharePoint's web controls (Microsoft.SharePoint.WebControls): the context web, a data
// source over a list's items and a list view toolbar whose view chooser links to each visible view.
// Only the members that the web part calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebControls
{
    public static class SPControl
    {
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPWeb.Current;
        }
    }

    public enum SPDataSourceMode
    {
        List
    }

    public class SPDataSourceViewResultItem
    {
        internal SPDataSourceViewResultItem(SPListItem item)
        {
            ResultItem = item;
        }

        public SPListItem ResultItem { get; }

        /// <summary>As SharePoint's result items do, the item's ID is there for data binding whatever the view shows.</summary>
        public int ID => ResultItem.ID;
    }

    /// <summary>
    /// Gives every item of List in the order of the OrderBy field refs of the CAML query in SelectCommand,
    /// else in the list's order. The query's Where is not evaluated.
    /// </summary>
    public class SPDataSource : DataSourceControl
    {
        public SPList List { get; set; }
        public SPDataSourceMode DataSourceMode { get; set; }
        public string SelectCommand { get; set; }

        public SPDataSourceView GetView()
        {
            return new SPDataSourceView(this);
        }

        protected override DataSourceView GetView(string viewName)
        {
            return GetView();
        }

        public class SPDataSourceView : DataSourceView
        {
            private readonly SPDataSource owner;

            internal SPDataSourceView(SPDataSource owner) : base(owner, "")
            {
                this.owner = owner;
            }

            public IEnumerable Select(DataSourceSelectArguments arguments)
            {
                return ExecuteSelect(arguments);
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                if (owner.List == null)
                {
                    return new SPDataSourceViewResultItem[0];
                }
                // CAML's rule: Ascending="FALSE" sorts descending, anything else ascending; an empty value comes first.
                IOrderedEnumerable<SPListItem> items = owner.List.Items.All.OrderBy(i => 0);
                XElement query = string.IsNullOrEmpty(owner.SelectCommand) ? new XElement("Query") : XElement.Parse(owner.SelectCommand);
                foreach (XElement fieldRef in query.Elements("OrderBy").Elements("FieldRef"))
                {
                    string name = (string)fieldRef.Attribute("Name");
                    items = "FALSE".Equals((string)fieldRef.Attribute("Ascending"), StringComparison.OrdinalIgnoreCase)
                        ? items.ThenByDescending(i => i[name], Comparer<object>.Default)
                        : items.ThenBy(i => i[name], Comparer<object>.Default);
                }
                return items.Select(i => new SPDataSourceViewResultItem(i)).ToArray();
            }
        }
    }

    public class ViewToolBar : WebControl, INamingContainer
    {
        public SPContext RenderContext { get; set; }
        public string TemplateName { get; set; }
        public Control TemplateContainer { get; private set; }

        protected override void CreateChildControls()
        {
            TemplateContainer = new TemplateContainerControl();
            Controls.Add(TemplateContainer);
            Table table = new Table { ID = "toolBarTbl", CssClass = "ms-menutoolbar" };
            TemplateContainer.Controls.Add(table);
            TableRow row = new TableRow();
            table.Rows.Add(row);
            TableCell chooserCell = new TableCell();
            row.Cells.Add(chooserCell);
            Panel chooser = new Panel { ID = "RightRptControls", CssClass = "ViewChooser" };
            chooserCell.Controls.Add(chooser);
            foreach (SPView view in RenderContext.List.Views)
            {
                if (!view.Hidden)
                {
                    chooser.Controls.Add(new HyperLink { Text = view.Title, NavigateUrl = "/" + view.Url });
                }
            }
        }

        private class TemplateContainerControl : Control, INamingContainer { }
    }
}
