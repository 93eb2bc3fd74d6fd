/*
 * Drives the tool pane opened by ToolPaneView=2. Choosing a list posts back and refills the view
 * combo. Apply saves the chosen list, view and grid settings, and later postbacks, such as sorting
 * or paging, keep them. Options returns each option's value with " selected" added to the chosen
 * one, so both order and selection are checked in one array.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    /// <summary>The tool pane: what Apply sets is saved (the page shows again with it) and later postbacks keep it.</summary>
    public class ToolPaneTests
    {
        /// <summary>
        /// The Tasks view ID that ShowListTests passes as ViewID to get the Due Soon columns.
        /// </summary>
        private const string DueSoon = "0b1c2d3e-0000-4000-8000-000000000003";

        /// <summary>
        /// The lazy match runs from the named select to its closing tag, so only that combo's
        /// options are read.
        /// </summary>
        private static string[] Options(Browser browser, string combo) =>
            Regex.Matches(Regex.Match(browser.Html, "name=\"[^\"]*" + combo + "\".*?</select>", RegexOptions.Singleline).Value, "<option value=\"([^\"]*)\"( selected)?")
                .Cast<Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value).ToArray();

        [Fact]
        public void PicksAnotherListAndViewAndAppliesThem()
        {
            Browser browser = new Browser(PageHost.Start(), "Default.aspx", "ListID=" + PageHost.TasksID + "&ToolPaneView=2");
            Assert.Equal(new[] { "List Settings", "Grid Settings", "Web Part" }, Regex.Matches(browser.Html, "<h3>\\s*(.*?)\\s*</h3>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value));
            // Contacts is listed before Tasks, and Tasks, the page's current list, is selected.
            Assert.Equal(new[] { PageHost.ContactsID, PageHost.TasksID + " selected" }, Options(browser, "_rcbListName1"));
            Assert.Equal(3, Options(browser, "_rcbListView1").Length);

            browser.Submit(f =>
            {
                f[browser.Name("_rcbListName1")] = PageHost.ContactsID;
                // Setting __EVENTTARGET to the combo acts as its automatic postback, which reloads
                // the views without Apply.
                f["__EVENTTARGET"] = browser.Name("_rcbListName1");
            });
            string phoneList = "0b1c2d3e-0000-4000-8000-000000000012";
            // After the switch, Contacts' two views are offered, with the first selected.
            Assert.Equal(new[] { "0b1c2d3e-0000-4000-8000-000000000011 selected", phoneList }, Options(browser, "_rcbListView1"));

            browser.Submit(f =>
            {
                f[browser.Name("_rcbListView1")] = phoneList;
                f[browser.Name("ApplyButton")] = "Apply";
            });
            string[][] phones = { new[] { "1", "Ada", "555-0101" }, new[] { "2", "Ben", "555-0102" }, new[] { "3", "Cleo", "555-0103" } };
            Assert.Equal(phones, browser.Rows());
            // A sort postback after Apply still shows the Phone List columns and rows, so the
            // applied list and view are kept.
            Assert.Equal(phones, browser.PostBack("$Header$Sort0").Rows());
        }

        [Fact]
        public void AppliesAListWhoseViewsAreAllHiddenWithItsDefaultView()
        {
            // Both Contacts views are marked hidden, so the combo has nothing to offer.
            PageHost host = PageHost.Start(s => s.Replace("DisplayName=\"All Contacts\"", "Hidden=\"TRUE\" DisplayName=\"All Contacts\"").Replace("DisplayName=\"Phone List\"", "Hidden=\"TRUE\" DisplayName=\"Phone List\""));
            Browser browser = new Browser(host, "Default.aspx", "ListID=" + PageHost.TasksID + "&ToolPaneView=2");
            browser.Submit(f =>
            {
                f[browser.Name("_rcbListName1")] = PageHost.ContactsID;
                f["__EVENTTARGET"] = browser.Name("_rcbListName1");
            });
            Assert.Empty(Options(browser, "_rcbListView1"));
            browser.Click("ApplyButton");
            // Apply with no view chosen still shows Contacts, through its default view.
            Assert.Equal(new[] { "Baker", "Carter" }, browser.Rows().Select(r => r[0]));
        }

        [Fact]
        public void OnAListsOwnPageAppliesAViewAloneAndTheGridSettings()
        {
            // Tasks is not the site's first list.
            Browser browser = new Browser(PageHost.Start(), "Lists/Tasks/AllItems.aspx", "ToolPaneView=2");
            // Tasks is selected although it is not first, so the selection follows the list of the
            // page's own URL.
            Assert.Equal(new[] { PageHost.ContactsID, PageHost.TasksID + " selected" }, Options(browser, "_rcbListName1"));
            Assert.Contains("<input id=\"ToolPane_ToolPart1_EnableSorting\" type=\"checkbox\" name=\"ToolPane$ToolPart1$EnableSorting\" checked=\"checked\" />", browser.Html);

            browser.Submit(f =>
            {
                f[browser.Name("_rcbListView1")] = DueSoon;
                // An unchecked box posts nothing, so its field is removed rather than set to an
                // empty value.
                f.Remove(browser.Name("$EnableSorting"));
                f[browser.Name("$Skin")] = "Windows7";
                f[browser.Name("ApplyButton")] = "Apply";
            });
            // The Due Soon view's first page shows items 8, 6 and 4.
            Assert.Equal(new[] { "8", "6", "4" }, browser.Rows().Select(r => r[1]));
            Assert.Contains("RadGrid RadGrid_Windows7", browser.Html);
            Assert.DoesNotContain("$Header$Sort", browser.Html);
            Assert.DoesNotContain("name=\"ToolPane$ToolPart1$EnableSorting\" checked", browser.Html);

            browser.PostBack("$Pager$Page2");
            // Page two continues the same view's order, and the Windows7 skin is still in place.
            Assert.Equal(new[] { "3", "2", "5" }, browser.Rows().Select(r => r[1]));
            Assert.Contains("RadGrid RadGrid_Windows7", browser.Html);
        }
    }
}
