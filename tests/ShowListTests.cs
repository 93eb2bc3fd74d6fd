using System.Linq;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    public class ShowListTests
    {
        [Fact]
        public void ShowsEveryTaskThroughTheDefaultView()
        {
            Browser browser = new Browser(PageHost.Start(), "Default.aspx", "ListID=" + PageHost.TasksID);
            Assert.Equal(8, browser.Rows().Count);
            Assert.Equal(new[] { "", "", "1", "Write the plan", "Closed", "01/12/2026", "3", "", "Jane Doe", "300", "Agreed by all", "" }, browser.Rows()[0]);
        }
    }
}
