/*
 * Checks that the settings of the chosen list view shape the rendered grid. Each test starts its
 * own host with fresh site data, opens Default.aspx for a list and view given in the query string,
 * and reads rows, footer, pager links and group headers off the HTML.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    /// <summary>The view's own settings shape the grid: paging, order, groups and totals.</summary>
    public class ViewSettingsTests
    {
        /// <summary>
        /// The given text becomes the last character of the Tasks view ID, so View("3") picks the
        /// view whose ID ends in 3.
        /// </summary>
        private static string View(string id) => "ListID=" + PageHost.TasksID + "&ViewID=0b1c2d3e-0000-4000-8000-00000000000" + id;

        [Fact]
        public void APagedSortedTotalledViewShowsItsPagesInOrderWithTotals()
        {
            PageHost host = PageHost.Start();
            Browser browser = new Browser(host, "Default.aspx", View("3"));
            // Rows() gives each item row's cell texts, and the second cell is compared.
            Assert.Equal(new[] { "8", "6", "4" }, browser.Rows().Select(r => r[1]));
            Assert.Equal(new[] { "", "Count: 8", "", "", "Sum: 22", "" }, browser.Rows("_Footer").Single());
            Assert.Equal(new[] { "1", "2", "3" }, Regex.Matches(browser.Html, "_Pager_Page\\d+\"[^>]*>(\\d+)<").Cast<Match>().Select(m => m.Groups[1].Value));
            // Posting the page 2 link as __EVENTTARGET keeps the query, so the same view shows its
            // second page.
            browser.PostBack("$Pager$Page2");
            Assert.Equal(new[] { "3", "2", "5" }, browser.Rows().Select(r => r[1]));
            // A view whose row limit is not paged shows every row.
            Assert.Equal(8, new Browser(host, "Default.aspx", View("4")).Rows().Count);
        }

        [Fact]
        public void AViewOrderedByAFieldThatItDoesNotShowListsItsRowsInThatOrder()
        {
            // All Contacts orders by Title and shows it only through LinkTitle, two rows a page.
            Browser browser = new Browser(PageHost.Start(), "Default.aspx", "ListID=" + PageHost.ContactsID);
            Assert.Equal(new[] { "Baker", "Carter" }, browser.Rows().Select(r => r[0]));
            Assert.Equal(new[] { "Miller" }, browser.PostBack("$Pager$Page2").Rows().Select(r => r[0]));
        }

        [Fact]
        public void ACollapsedGroupedViewShowsGroupHeadersOnly()
        {
            Browser browser = new Browser(PageHost.Start(), "Default.aspx", View("2"));
            // Each group header row has one cell, so Single() fails if a header gains cells.
            Assert.Equal(new[] { "Status: Closed", "Status: In Progress", "Status: Open" }, browser.Rows("_Group").Select(r => r.Single()));
            Assert.Empty(browser.Rows());
        }
    }
}
