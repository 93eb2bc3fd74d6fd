using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    public class ToolPaneTests
    {
        private static string[] Options(Browser browser, string combo) =>
            Regex.Matches(Regex.Match(browser.Html, "name=\"[^\"]*" + combo + "\".*?</select>", RegexOptions.Singleline).Value, "<option value=\"([^\"]*)\"( selected)?")
                .Cast<Match>().Select(m => m.Groups[1].Value + m.Groups[2].Value).ToArray();

        [Fact]
        public void PicksAnotherListAndViewAndAppliesThem()
        {
            Browser browser = new Browser(PageHost.Start(), "Default.aspx", "ListID=" + PageHost.TasksID + "&ToolPaneView=2");
            Assert.Equal(new[] { "List Settings", "Grid Settings", "Web Part" }, Regex.Matches(browser.Html, "<h3>\\s*(.*?)\\s*</h3>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Groups[1].Value));
            Assert.Equal(new[] { PageHost.TasksID + " selected", PageHost.ContactsID }, Options(browser, "_rcbListName1"));
            Assert.Equal(3, Options(browser, "_rcbListView1").Length);

            browser.Submit(f =>
            {
                f[browser.Name("_rcbListName1")] = PageHost.ContactsID;
                f["__EVENTTARGET"] = browser.Name("_rcbListName1");
            });
            string phoneList = "0b1c2d3e-0000-4000-8000-000000000012";
            Assert.Equal(new[] { "0b1c2d3e-0000-4000-8000-000000000011 selected", phoneList }, Options(browser, "_rcbListView1"));

            browser.Submit(f =>
            {
                f[browser.Name("_rcbListView1")] = phoneList;
                f[browser.Name("ApplyButton")] = "Apply";
            });
            Assert.Equal(new[] { new[] { "1", "Ada", "555-0101" }, new[] { "2", "Ben", "555-0102" }, new[] { "3", "Cleo", "555-0103" } }, browser.Rows());
        }
    }
}
