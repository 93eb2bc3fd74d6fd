/*
 * Unit tests pin down how SPViewDataProvider turns a list view's CAML into grid settings: sort and
 * group expressions, default group expansion, item count and per-field aggregate functions. They
 * also check how SPRadGrid applies a view. Each test builds a view through TestList.Make and
 * asserts on the provider's or the grid's output.
 */
using System.Linq;
using Microsoft.SharePoint;
using Telerik.Web.UI;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    public class ViewDataProviderTests
    {
        /// <summary>
        /// Places the query fragment inside Query, with ViewFields fixed to Title, Status, Due and
        /// Secret. The optional rest goes after ViewFields, so row limits and aggregations are
        /// passed through it.
        /// </summary>
        private static SPViewDataProvider Provider(string query, string rest = "") =>
            new SPViewDataProvider(TestList.Make("<View Name='{0b1c2d3e-0000-4000-8000-000000000001}' DisplayName='V'><Query>" + query +
                "</Query><ViewFields><FieldRef Name='Title' /><FieldRef Name='Status' /><FieldRef Name='Due' /><FieldRef Name='Secret' /></ViewFields>" + rest + "</View>").Views[0]);

        [Fact]
        public void OrderByGivesOneSortExpressionPerFieldInOrder()
        {
            SPViewDataProvider provider = Provider("<OrderBy><FieldRef Name='Due' Ascending='FALSE' /><FieldRef Name='Title' /><FieldRef Name='Status' Ascending='TRUE' /></OrderBy>");
            // A FieldRef without an Ascending attribute reads as ascending. The sort order follows
            // the OrderBy sequence, not the order of ViewFields.
            Assert.Equal(new[] { "Due Descending", "Title Ascending", "Status Ascending" }, provider.SortExpressions.Select(s => s.FieldName + " " + s.SortOrder));
        }

        [Fact]
        public void GroupByKeepsOnlyFieldsTheListHoldsAndTheViewShows()
        {
            // Gone, Notes and Secret are expected to be dropped. The remaining fields keep their
            // GroupBy order, and Due's expected header text differs from its field name.
            SPViewDataProvider provider = Provider("<GroupBy><FieldRef Name='Gone' /><FieldRef Name='Due' Ascending='FALSE' /><FieldRef Name='Notes' />" +
                "<FieldRef Name='Secret' /><FieldRef Name='Status' /><FieldRef Name='Title' Ascending='TRUE' /></GroupBy>");
            Assert.Equal(new[] { "Due Due_Date Descending", "Status Status Ascending", "Title Title Ascending" }, provider.GroupByExpressions.Select(g =>
                g.GroupByFields.Single().FieldName + " " + g.SelectFields.Single().HeaderText + " " + g.GroupByFields.Single().SortOrder));
        }

        [Fact]
        public void TheGridGroupsAndSortsOnceByTheViewSetBeforeItsList()
        {
            SPView view = TestList.Make("<View Name='{0b1c2d3e-0000-4000-8000-000000000001}' DisplayName='V'><Query><GroupBy><FieldRef Name='Status' /></GroupBy>" +
                "<OrderBy><FieldRef Name='Title' /></OrderBy></Query><ViewFields><FieldRef Name='Title' /><FieldRef Name='Status' /></ViewFields></View>").Views[0];
            // CurrentView is assigned before List in the initializer. The test expects this pair
            // of assignments to add the view's group and sort only once each.
            SPRadGrid grid = new SPRadGrid { CurrentView = view, List = view.ParentList };
            Assert.Single(grid.MasterTableView.GroupByExpressions);
            Assert.Single(grid.MasterTableView.SortExpressions);
        }

        /// <summary>
        /// With collapsed groups the item count is GroupLimit, 5 here. With expanded groups it
        /// falls back to the RowLimit of 30. An empty query and no row limit yield expanded groups
        /// and -1.
        /// </summary>
        [Theory]
        [InlineData("<GroupBy Collapse='TRUE' GroupLimit='5'><FieldRef Name='Status' /></GroupBy>", "<RowLimit Paged='TRUE'>30</RowLimit>", false, 5)]
        [InlineData("<GroupBy Collapse='FALSE' GroupLimit='5'><FieldRef Name='Status' /></GroupBy>", "<RowLimit Paged='TRUE'>30</RowLimit>", true, 30)]
        [InlineData("", "", true, -1)]
        public void ItemsCountIsTheGroupLimitOnlyWhenGroupsStartCollapsed(string query, string rowLimit, bool expanded, int count)
        {
            SPViewDataProvider provider = Provider(query, rowLimit);
            Assert.Equal(expanded, provider.GroupsDefaultExpanded);
            Assert.Equal(count, provider.ItemsCount);
        }

        [Fact]
        public void AggregationsParseTheirTypeAndMatchByNameOrTitle()
        {
            SPViewDataProvider provider = Provider("", "<Aggregations Value='On'><FieldRef Name='Title' Type='SUM' /><FieldRef Name='Status' Type='STDEV' />" +
                "<FieldRef Name='Estimate' /><FieldRef Name='DueDate' Type='max' /></Aggregations>");
            // Type is expected to map to Sum here, while STDEV on Status is expected to map to
            // Count.
            Assert.Equal(GridAggregateFunction.Sum, provider.GetAggregateFunction(new FieldData { InternalName = "Title", Title = "Title" }));
            Assert.Equal(GridAggregateFunction.Count, provider.GetAggregateFunction(new FieldData { InternalName = "Status", Title = "Status" }));
            // A FieldRef without a Type attribute gives None.
            Assert.Equal(GridAggregateFunction.None, provider.GetAggregateFunction(new FieldData { InternalName = "Estimate", Title = "Estimate" }));
            // The aggregation names DueDate while this field's internal name is Due, so the
            // lowercase 'max' must be read, and the field matched, through its title.
            Assert.Equal(GridAggregateFunction.Max, provider.GetAggregateFunction(new FieldData { InternalName = "Due", Title = "Due Date" }));
            // Done has no FieldRef in Aggregations, so it gets None.
            Assert.Equal(GridAggregateFunction.None, provider.GetAggregateFunction(new FieldData { InternalName = "Done", Title = "Done" }));
        }
    }
}
