/*
 * Checks what the grid shows for the Tasks list and how the page finds its list and view. The list
 * and view come from ListID and ViewID in the query, or from a list view page's own URL. When a
 * stored ID points at nothing, the page falls back to another list or view. Each test starts its
 * own host, and the first one rewrites the site data to put markup into a title.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    public class ShowListTests
    {
        [Fact]
        public void ShowsEveryTaskThroughTheDefaultView()
        {
            // A title with markup shows as written.
            Browser browser = new Browser(PageHost.Start(s => s.Replace("Write the plan", "Write the &lt;plan&gt;")), "Default.aspx", "ListID=" + PageHost.TasksID);
            // All eight tasks show through the default view.
            Assert.Equal(8, browser.Rows().Count);
            // Rows strips tags before decoding, so raw "<plan>" markup would vanish; seeing the
            // text proves the title was HTML-encoded on output.
            Assert.Equal(new[] { "", "", "Write the <plan>", "Closed", "01/12/2026", "3", "", "Jane Doe", "300", "Agreed by all", "" }, browser.Rows()[0]);
            Assert.Equal(new[] { "", "Attachments", "Title", "Status", "Due Date", "Estimate", "Done", "Assigned To", "Cost", "Notes", "" }, Headers(browser));
            // Assigned To links to the user display page by user id.
            Assert.Contains("href=\"http://127.0.0.1:8080/_layouts/userdisp.aspx?id=7\"", browser.Html);
            Assert.Equal(2, Regex.Matches(browser.Html, "attach1.gif").Count);
        }

        /// <summary>
        /// Reads the header cells' text, tags stripped, from the first row whose id ends in
        /// "_Header".
        /// </summary>
        private static string[] Headers(Browser browser) =>
            Regex.Matches(Regex.Match(browser.Html, "_Header\".*?</tr>", RegexOptions.Singleline).Value, "<th[^>]*>(.*?)</th>").Cast<Match>()
                .Select(m => Regex.Replace(m.Groups[1].Value, "<[^>]*>", "")).ToArray();

        [Fact]
        public void FindsTheListAndViewFromTheirIDsOrThePageUrl()
        {
            PageHost host = PageHost.Start();
            Browser dueSoon = new Browser(host, "Default.aspx", "ListID=" + PageHost.TasksID + "&ViewID=0b1c2d3e-0000-4000-8000-000000000003");
            // The Due Soon view shows the ID column, which the default view hides.
            Assert.Equal(new[] { "", "ID", "Title", "Due Date", "Estimate", "" }, Headers(dueSoon));
            Browser listPage = new Browser(host, "Lists/Tasks/AllItems.aspx", "");
            Assert.Equal(8, listPage.Rows().Count);
            Assert.Equal("Status", Headers(listPage)[3]);
            // A stored list or view that is gone: the page's list and view, else the list's default view.
            string goneView = "&ViewID=0b1c2d3e-0000-4000-8000-000000000099";
            // An unknown list and a missing view on the By Status page fall back to that page's
            // own list and view, hence three groups.
            Assert.Equal(3, new Browser(host, "Lists/Tasks/ByStatus.aspx", "ListID=" + Guid.NewGuid() + goneView).Rows("_Group").Count);
            // A known list with a missing view falls back to the default view, which shows all
            // eight rows.
            Assert.Equal(8, new Browser(host, "Default.aspx", "ListID=" + PageHost.TasksID + goneView).Rows().Count);
            Browser noList = new Browser(host, "Default.aspx", "");
            Assert.Contains("RadGrid_Default", noList.Html);
            // With no list, the grid still renders in its default skin but shows no rows.
            Assert.Empty(noList.Rows());
        }
    }
}
