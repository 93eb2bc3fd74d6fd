/*
 * Checks how SharePoint fields map to FieldData objects, which fields the grid displays, and how
 * calculated values are read. TestList.Make parses an XML web that holds one list with one field
 * of each kind, plus optional views and rows. Each test builds its own list, so nothing is shared
 * between cases. The culture test changes the thread's culture and restores it before any later
 * assertion runs.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace Telerik.Sharepoint.Tests
{
    /// <summary>A small list of every field kind, read by the SharePoint stand-in.</summary>
    internal static class TestList
    {
        /// <summary>
        /// Broken refers to Gone, which is not a field of the list, so it tests a computed field
        /// whose reference points at nothing. Estimate turns filtering and sorting off, and Secret
        /// is hidden; every other field keeps the defaults for its kind.
        /// </summary>
        public const string Fields =
            "<Field Type='Counter' Name='ID' DisplayName='ID' ReadOnly='TRUE' /><Field Type='Text' Name='Title' DisplayName='Title' />" +
            "<Field Type='Computed' Name='LinkTitle' DisplayName='Title'><FieldRefs><FieldRef Name='Title' /><FieldRef Name='LinkTitleNoMenu' /></FieldRefs></Field>" +
            "<Field Type='Computed' Name='Select' DisplayName='Select'><FieldRefs><FieldRef Name='ID' /></FieldRefs></Field>" +
            "<Field Type='Computed' Name='Broken' DisplayName='Broken'><FieldRefs><FieldRef Name='Gone' /><FieldRef Name='LinkTitleNoMenu' /></FieldRefs></Field>" +
            "<Field Type='Choice' Name='Status' DisplayName='Status'><CHOICES><CHOICE>Open</CHOICE><CHOICE>Closed</CHOICE></CHOICES></Field>" +
            "<Field Type='DateTime' Name='Due' DisplayName='Due Date' /><Field Type='Number' Name='Estimate' Filterable='FALSE' Sortable='FALSE' />" +
            "<Field Type='Boolean' Name='Done' /><Field Type='User' Name='AssignedTo' /><Field Type='Calculated' Name='Cost' ResultType='Currency' />" +
            "<Field Type='Calculated' Name='Label' ResultType='Text' /><Field Type='Calculated' Name='Late' ResultType='Boolean' /><Field Type='Attachments' Name='Attachments' /><Field Type='Note' Name='Notes' />" +
            "<Field Type='Text' Name='Secret' Hidden='TRUE' />";

        /// <summary>
        /// views and rows are spliced in as raw XML, so callers must pass well-formed fragments.
        /// With the empty defaults, the list has no views and no items.
        /// </summary>
        public static SPList Make(string views = "", string rows = "") =>
            SPWeb.Load(XElement.Parse("<Web Url='http://site'><List ID='{11111111-2222-3333-4444-555555555555}' Title='T' RootFolder='Lists/T'><Fields>" +
                Fields + "</Fields><Views>" + views + "</Views><Rows>" + rows + "</Rows></List></Web>")).Lists[0];
    }

    public class FieldRulesTests
    {
        /// <summary>
        /// Each case gives the FieldData subclass expected, its FieldType, the .NET type of its
        /// values and whether the grid shows it. A calculated field's data type follows its
        /// ResultType: Currency gives double and Text gives string. Select, computed from ID alone,
        /// and the hidden Secret are the only fields not displayed.
        /// </summary>
        [Theory]
        [InlineData("ID", "FieldData", FieldType.Counter, typeof(int), true)]
        [InlineData("LinkTitle", "FieldData", FieldType.Computed, typeof(string), true)]
        [InlineData("Select", "FieldData", FieldType.Computed, typeof(string), false)]
        [InlineData("Status", "FieldDataChoice", FieldType.Choice, typeof(string), true)]
        [InlineData("Due", "FieldData", FieldType.DateTime, typeof(DateTime), true)]
        [InlineData("Estimate", "FieldData", FieldType.Number, typeof(double), true)]
        [InlineData("Done", "FieldData", FieldType.Boolean, typeof(bool), true)]
        [InlineData("AssignedTo", "FieldDataUser", FieldType.User, typeof(string), true)]
        [InlineData("Cost", "FieldDataCalculated", FieldType.Calculated, typeof(double), true)]
        [InlineData("Label", "FieldDataCalculated", FieldType.Calculated, typeof(string), true)]
        [InlineData("Attachments", "FieldData", FieldType.Attachments, typeof(bool), true)]
        [InlineData("Notes", "FieldData", FieldType.Note, typeof(string), true)]
        [InlineData("Secret", "FieldData", FieldType.Text, typeof(string), false)]
        internal void MapsEachFieldKind(string name, string kind, FieldType fieldType, Type dataType, bool display)
        {
            FieldData data = new SPFieldToFieldDataMapper().MapSPFieldToSPFieldData(TestList.Make().Fields.GetFieldByInternalName(name));
            Assert.Equal(kind, data.GetType().Name);
            Assert.Equal(fieldType, data.FieldType);
            Assert.Equal(dataType, data.DataType);
            Assert.Equal(display, data.Display);
        }

        [Fact]
        public void MapsTheFieldsSettings()
        {
            SPFieldToFieldDataMapper mapper = new SPFieldToFieldDataMapper();
            SPList list = TestList.Make();
            FieldData id = mapper.MapSPFieldToSPFieldData(list.Fields.GetFieldByInternalName("ID"));
            FieldData estimate = mapper.MapSPFieldToSPFieldData(list.Fields.GetFieldByInternalName("Estimate"));
            FieldData due = mapper.MapSPFieldToSPFieldData(list.Fields.GetFieldByInternalName("Due"));
            FieldData link = mapper.MapSPFieldToSPFieldData(list.Fields.GetFieldByInternalName("LinkTitle"));
            // ID is read-only and Estimate is not. Estimate's two FALSE attributes turn off both
            // filtering and sorting, while Due, which sets neither, keeps both on.
            Assert.Equal(new[] { true, false, false, true, true }, new[] { id.ReadOnly, estimate.ReadOnly, estimate.Filterable || estimate.Sortable, due.Filterable, due.Sortable });
            Assert.Equal("Due Date", due.Title);
            // References keeps the FieldRef names in the order the XML gives them.
            Assert.Equal(new[] { "Title", "LinkTitleNoMenu" }, link.References);
            Assert.Equal(new[] { "Open", "Closed" }, ((FieldDataChoice)mapper.MapSPFieldToSPFieldData(list.Fields.GetFieldByInternalName("Status"))).Choices);
        }

        /// <summary>
        /// Title shows as a plain visible field, and LinkTitle shows through its references. Broken
        /// has the same LinkTitleNoMenu reference as LinkTitle but also refers to the missing Gone,
        /// and it is not shown. A name with no field at all also gives false.
        /// </summary>
        [Theory]
        [InlineData("Title", true)]
        [InlineData("Secret", false)]
        [InlineData("LinkTitle", true)]
        [InlineData("Select", false)]
        [InlineData("Broken", false)]
        [InlineData("NoSuchField", false)]
        public void ShouldDisplayFieldShowsVisibleFieldsAndComputedFieldsThatLinkToTheItem(string name, bool display)
        {
            Assert.Equal(display, SPListHelperMethods.ShouldDisplayField(TestList.Make().Fields.GetFieldByInternalName(name)));
        }

        [Fact]
        public void ACalculatedValueGivesItsResultInTheResultType()
        {
            // Item 1 stores calculated values with a type prefix before ";#". Item 2 stores Cost
            // as a bare number and has no Label at all.
            SPListItem item = TestList.Make(rows: "<Row ID='1' Cost='float;#300' Label='string;#abc' Estimate='2' Late='boolean;#1' /><Row ID='2' Cost='12.5' />").Items.GetItemById(1);
            SPField cost = item.Fields.GetFieldByInternalName("Cost");
            // The result type comes from the field alone, so the constructor without an item is
            // enough.
            Assert.Equal(SPFieldType.Currency, new SPFieldCalculatedValue(cost).GetFieldResultType());
            // "float;#300" reads as the double 300, with its prefix dropped.
            Assert.Equal(300.0, new SPFieldCalculatedValue(cost, item).GetValue());
            Assert.Equal("abc", new SPFieldCalculatedValue(item.Fields.GetFieldByInternalName("Label"), item).GetValue());
            // Item 2 is reached through the field's parent list, the same list that item 1 belongs
            // to.
            SPListItem second = item.Fields.GetFieldByInternalName("ID").ParentList.Items.GetItemById(2);
            // "boolean;#1" reads as true.
            Assert.Equal(true, new SPFieldCalculatedValue(item.Fields.GetFieldByInternalName("Late"), item).GetValue());
            // Stored values read the same on a site whose decimal separator is a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE the bare stored "12.5" must still read as twelve and a half, so the
            // value is parsed without regard to the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(12.5, new SPFieldCalculatedValue(cost, second).GetValue());
            }
            finally
            {
                // The culture is restored in finally, so a failing assertion cannot leave it set
                // for the tests that follow, which never run in parallel.
                CultureInfo.CurrentCulture = culture;
            }
            // Row 2 has no Label attribute, so the calculated value is null rather than an empty
            // string.
            Assert.Null(new SPFieldCalculatedValue(item.Fields.GetFieldByInternalName("Label"), second).GetValue());
        }
    }
}
