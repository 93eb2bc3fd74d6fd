/*
 * Drives the grid's in-place editing the way a user would, by posting the rendered form back
 * through Browser. Each test starts its own PageHost, so an edit, insert or delete in one test
 * never shows in another. The Tasks list is opened with internal editing on. Where a change must
 * have been stored, the test checks the returned page and then a fresh GET of the same host.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    /// <summary>
    /// Update, add and delete list items inside the grid, by postbacks as a user clicks, through the
    /// default Tasks view, which does not show the ID column.
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// UseInternalEditing=true keeps editing inside the grid, by postbacks; ListFormsTests
        /// shows the same buttons opening the list's own forms when it is off.
        /// </summary>
        private static Browser Open(PageHost host, string listID = PageHost.TasksID) =>
            new Browser(host, "Default.aspx", "ListID=" + listID + "&UseInternalEditing=true");

        /// <summary>
        /// Finds a text box by the value it holds, because its generated name does not say which
        /// field it edits; with no such box the empty group value comes back.
        /// </summary>
        private static string TextBoxHolding(Browser browser, string value) =>
            Regex.Match(browser.Html, "<input type=\"text\" value=\"" + value + "\" name=\"([^\"]*)\"").Groups[1].Value;

        [Fact]
        public void UpdateWritesTheEditedValuesIntoTheItem()
        {
            PageHost host = PageHost.Start();
            Browser browser = Open(host).ClickImage("Item1$EditCommandColumnButton");
            Assert.Contains("<option value=\"In Progress\" selected", browser.Html);
            Assert.DoesNotContain(browser.Rows("_EditForm").Single()[0], char.IsDigit); // Attachments and Cost have no editor
            browser.Submit(f =>
            {
                f[TextBoxHolding(browser, "Order parts")] = "Order more parts";
                f[browser.Name("$rcbControl")] = "Closed";
                f[browser.Name("$EditEstimate")] = "6.5";
                f[browser.Name("$EditDone")] = "on";
                f[browser.Name("$UpdateButton")] = "Update";
            });
            string[] expected = { "", "", "Order more parts", "Closed", "20/12/2026", "6.5", "", "John Roe", "150", "", "" };
            Assert.Equal(expected, browser.Rows()[1]);
            Assert.Contains("checked", Regex.Match(browser.Html, "Item1_ctl01\"[^>]*>").Value);
            // A fresh GET on the same host shows the same row, so the update was stored and not
            // only rendered in the postback's response.
            Assert.Equal(expected, Open(host).Rows()[1]);
        }

        [Fact]
        public void CancelLeavesTheItemAsItWas()
        {
            PageHost host = PageHost.Start();
            Browser browser = Open(host).ClickImage("Item1$EditCommandColumnButton");
            browser.Submit(f =>
            {
                f[TextBoxHolding(browser, "Order parts")] = "Changed";
                f[browser.Name("$CancelButton")] = "Cancel";
            });
            // The title is unchanged and no edit form stays open, so Cancel discards the typed
            // value.
            Assert.Equal("Order parts", browser.Rows()[1][2]);
            Assert.Empty(browser.Rows("_EditForm"));
        }

        [Fact]
        public void InsertAddsAnItemWithTheNextID()
        {
            PageHost host = PageHost.Start();
            // A row in edit mode as well: the insert takes the insert form's own values.
            Browser browser = Open(host).PostBack("$InitInsertButton").ClickImage("Item1$EditCommandColumnButton");
            browser.Submit(f =>
            {
                f[Regex.Match(browser.Html, "name=\"([^\"]*InsertForm\\$ctl\\d+)\"").Groups[1].Value] = "Ship it";
                f[browser.Name("InsertForm$EditEstimate")] = "2";
                f[browser.Name("$PerformInsertButton")] = "Insert";
            });
            // The new item is the ninth row, and Status shows "Open" although only Title and
            // Estimate were posted; nothing comes over from the row left in edit mode.
            Assert.Equal(new[] { "", "", "Ship it", "Open", "", "2", "", "", "", "", "" }, browser.Rows()[8]);
            // The new item's display link carries id 9, one past the eight items the list starts
            // with.
            Assert.Contains("DispForm.aspx?id=9&#39;", browser.Html);
        }

        [Fact]
        public void DeleteRemovesTheItem()
        {
            PageHost host = PageHost.Start();
            Browser browser = Open(host);
            Assert.Contains("confirm(&#39;Are you sure you want to delete the current item?&#39;)", browser.Html);
            // The confirm runs only in a real browser; the posted image click reaches the server
            // directly.
            browser.ClickImage("Item2$DeleteCommandColumnButton");
            // Seven of the eight titles remain, in their old order.
            Assert.Equal(new[] { "Write the plan", "Order parts", "Paint", "Check wiring", "Test run", "Clean up", "Hand over" }, browser.Rows().Select(r => r[2]));
        }

        [Fact]
        public void AListWithoutRightsOffersNoButtonsAndTakesNoCommand()
        {
            PageHost host = PageHost.Start();
            Browser tasks = Open(host);
            Browser contacts = Open(host, PageHost.ContactsID);
            Assert.DoesNotContain("CommandColumnButton", contacts.Html);
            Assert.DoesNotContain("InitInsertButton", contacts.Html);
            // A delete posted to the grid of a list without the right deletes nothing.
            contacts.Submit(f => f[tasks.Name("Item0$DeleteCommandColumnButton") + ".x"] = "1");
            // Both contacts remain, so the missing right is enforced on the server, not only by
            // hiding buttons.
            Assert.Equal(new[] { "Baker", "Carter" }, contacts.Rows().Select(r => r[0]));
        }
    }
}
