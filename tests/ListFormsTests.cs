/*
 * Checks that, without internal editing, the edit, insert and title links open the list's own
 * forms. The edit and new links pass the current page as Source, and the helper script they call
 * is included exactly once.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    public class ListFormsTests
    {
        [Fact]
        public void ButtonsAndTitleLinksOpenTheListsOwnForms()
        {
            // The apostrophe in From shows that the whole query, quote included, is URL-encoded
            // into Source as "%27".
            string query = "ListID=" + PageHost.TasksID + "&From=O'Neil";
            string html = new Browser(PageHost.Start(), "Default.aspx", query).Html;
            // The page's URL, its query and all, is the one Source value.
            string source = "&amp;IsDlg=1&amp;Source=http%3a%2f%2f127.0.0.1%2fDefault.aspx%3fListID%3d" + PageHost.TasksID + "%26From%3dO%27Neil";
            // Grid row Item1 edits the item with id 2.
            Assert.Contains("Item1_EditCommandColumnButton\" src=\"\" alt=\"Edit\" onclick=\"javascript:showEditInsertForm(event, &#39;/Lists/Tasks/EditForm.aspx?id=2" + source + "&#39;);\"", html);
            Assert.Contains("onclick=\"javascript:showEditInsertForm(event, &#39;/Lists/Tasks/NewForm.aspx?RootFolder=/Lists/Tasks" + source + "&#39;);\" href=\"javascript:__doPostBack(&#39;GridWebPart$TelerikSPRadGrid1$CommandItem$InitInsertButton", html);
            // The "+" button opens the same new-item form as the insert link.
            Assert.Contains("value=\"+\" onclick=\"javascript:showEditInsertForm(event, &#39;/Lists/Tasks/NewForm.aspx", html);
            // The title link opens the display form and carries no Source.
            Assert.Contains("onclick=\"javascript:showDisplayForm(event,&#39;/Lists/Tasks/DispForm.aspx?id=2&#39;);\" href=\"#\"", html);
            // Assert.Single fails if the script tag is rendered twice, for example once for each
            // link kind.
            Assert.Single(Regex.Matches(html, "<script language=\"javascript\" src=\"/_wpresources/Telerik.Sharepoint/GridResources/HelperScripts.js\">"));
        }
    }
}
