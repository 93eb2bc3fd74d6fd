// Stand-in for SharePoint's web controls (Microsoft.SharePoint.WebControls): the context web, a data
// source over a list's items and a list view toolbar whose view chooser links to each visible view.
// Only the members that the web part calls.
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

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
    }

    /// <summary>Gives every item of List in the list's order; the CAML in SelectCommand is not evaluated.</summary>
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
                return owner.List == null
                    ? new SPDataSourceViewResultItem[0]
                    : owner.List.Items.All.Select(i => new SPDataSourceViewResultItem(i)).ToArray();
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
