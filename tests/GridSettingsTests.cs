/*
 * Checks that query settings reach the grid, its ajax manager and the list toolbar. Settings that
 * show in markup are checked on the rendered HTML. For the others, host.Inspect runs the page
 * again in-process, and a helper reads properties off the live controls. The helper joins them
 * into one comma-separated string, so several flags are compared in a single assertion.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using Telerik.Web.UI;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    /// <summary>Grid settings, the ajax manager and the list toolbar.</summary>
    public class GridSettingsTests
    {
        /// <summary>
        /// Extra settings are appended as raw query text, so each must start with "&amp;".
        /// </summary>
        private static string Tasks(string more = "") => "ListID=" + PageHost.TasksID + more;

        /// <summary>
        /// Flag order: filtering by column, filter item expanded, header context menu, group panel,
        /// scrolling, row select and column reorder. The expected strings below follow this order.
        /// </summary>
        private static string GridSettings(Page page)
        {
            RadGrid grid = (RadGrid)page.FindControl("GridWebPart$TelerikSPRadGrid1");
            return string.Join(",", grid.AllowFilteringByColumn, grid.MasterTableView.IsFilterItemExpanded, grid.EnableHeaderContextMenu,
                grid.ShowGroupPanel, grid.ClientSettings.Scrolling.AllowScroll, grid.ClientSettings.Selecting.AllowRowSelect, grid.ClientSettings.AllowColumnsReorder);
        }

        [Fact]
        public void SettingsReachTheGrid()
        {
            PageHost host = PageHost.Start();
            Browser plain = new Browser(host, "Default.aspx", Tasks());
            Assert.Contains("RadGrid RadGrid_Default", plain.Html);
            // Sortable headers render postback links named "$Header$Sort" plus a column number;
            // with EnableSorting=false none are rendered.
            Assert.Contains("$Header$Sort2", plain.Html);
            Browser changed = new Browser(host, "Default.aspx", Tasks("&EnableSorting=false&Skin=Windows7"));
            Assert.Contains("RadGrid RadGrid_Windows7", changed.Html);
            Assert.DoesNotContain("$Header$Sort", changed.Html);

            Assert.Equal("True,True,True,True,True,True,True", host.Inspect("Default.aspx", Tasks(), GridSettings));
            // With EnableFiltering=false, filtering by column stays allowed while the header
            // context menu is on; only the filter item collapses.
            Assert.Equal("True,False,True,False,False,False,False", host.Inspect("Default.aspx",
                Tasks("&EnableFiltering=false&EnableGrouping=false&EnableScrolling=false&EnableRowSelectionOnClient=false&EnableColumnReorder=false"), GridSettings));
            // With the header context menu off as well, filtering by column is turned off too.
            Assert.Equal("False,False,False,True,True,True,True", host.Inspect("Default.aspx", Tasks("&EnableFiltering=false&EnableHeaderContextMenu=false"), GridSettings));
        }

        private static string AjaxManager(Page page)
        {
            RadAjaxManager manager = RadAjaxManager.GetCurrent(page);
            AjaxSetting setting = manager.AjaxSettings.Single();
            AjaxUpdatedControl updated = setting.UpdatedControls.Single();
            // Comparing Form.Controls[0] with the manager checks that the manager is the form's
            // first control.
            return string.Join(",", page.Form.Controls[0] == manager, manager.EnableAJAX, setting.AjaxControlID, updated.ControlID, updated.LoadingPanelID);
        }

        [Fact]
        public void TheAjaxManagerComesFirstInTheFormAndUpdatesTheGrid()
        {
            PageHost host = PageHost.Start();
            // The grid is both the control that triggers ajax and the one updated, shown with the
            // web part's loading panel.
            Assert.Equal("True,True,TelerikSPRadGrid1,TelerikSPRadGrid1,_WebPartAjaxLoadingPanel1", host.Inspect("Default.aspx", Tasks(), AjaxManager));
            // With EnableAjax=false the manager is still added first; only its EnableAJAX is
            // false.
            Assert.StartsWith("True,False,", host.Inspect("Default.aspx", Tasks("&EnableAjax=false"), AjaxManager));
        }

        [Fact]
        public void TheToolbarShowsTheViewChooserOnlyOnTheListsOwnViewPage()
        {
            PageHost host = PageHost.Start();
            // The lazy match stops at the first "</div>" after RightRptControls, so only the
            // chooser's own links are read.
            string chooser = Regex.Match(new Browser(host, "Lists/Tasks/AllItems.aspx", "").Html, "RightRptControls.*?</div>", RegexOptions.Singleline).Value;
            // The href is captured without its leading slash, so it can be passed straight to
            // Browser as a page.
            MatchCollection links = Regex.Matches(chooser, "href=\"/([^\"]+)\">([^<]+)</a>");
            Assert.Equal(new[] { "All Tasks", "By Status", "Due Soon" }, links.Cast<Match>().Select(m => m.Groups[2].Value));
            // Each link leads to that view's own page, where the grid shows that view with the chooser.
            Browser byStatus = new Browser(host, links[1].Groups[1].Value, "");
            // The By Status view groups the eight tasks into three status groups, listed in
            // ascending order.
            Assert.Equal(new[] { "Status: Closed", "Status: In Progress", "Status: Open" }, byStatus.Rows("_Group").Select(r => r.Single()));
            Browser dueSoon = new Browser(host, links[2].Groups[1].Value, "");
            // Only the first row of Due Soon is compared.
            Assert.Equal(new[] { new[] { "", "8", "Hand over", "15/02/2027", "1", "" } }, dueSoon.Rows().Take(1));
            Assert.All(new[] { byStatus, dueSoon }, b => Assert.Contains("RightRptControls", b.Html));
            string plain = new Browser(host, "Default.aspx", Tasks()).Html;
            Assert.Contains("toolBarTbl", plain);
            Assert.DoesNotContain("RightRptControls", plain);
            // ShowToolbar=false drops the whole toolbar.
            Assert.DoesNotContain("toolBarTbl", new Browser(host, "Default.aspx", Tasks("&ShowToolbar=false")).Html);
        }
    }
}
