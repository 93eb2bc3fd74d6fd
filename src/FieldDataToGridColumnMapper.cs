/*
 * Turns a FieldData into a grid column in two steps: CreateTableViewColumn picks the column kind
 * from the field's type, attaching template classes for attachments, choice, user and computed
 * fields, and InitializeGridColumn then copies data field, filtering, sorting, aggregate and
 * header settings onto it. The checks in CreateTableViewColumn run in order and the first match
 * wins, so a Computed field whose DataType is Boolean gets the link-title templates rather than a
 * checkbox column.
 */
using System;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
using Microsoft.SharePoint.WebPartPages;
namespace Telerik.Sharepoint
{
    class FieldDataToGridColumnMapper
    {
        SPViewDataProvider _viewParser;
        public FieldDataToGridColumnMapper(SPViewDataProvider viewParser)
        {
            _viewParser = viewParser;
        }

        protected internal string GetAttachmentsImageUrl()
        {
            // The path is built under the class resource folder of the web part type in the
            // current web, so a current SharePoint context is required.
            return SPWebPartManager.GetClassResourcePath(SPContext.Current.Web, typeof(TelerikSPRadGridWebPart)) + "/GridResources/Images/attach1.gif";
        }

        public GridEditableColumn CreateTableViewColumn(FieldData field)
        {
            GridEditableColumn column;
            if (field.FieldType == FieldType.Attachments)
            {
                // Fixed at 30 pixels and built with binding on, so the icon appears only on rows
                // that have attachments.
                column = new GridTemplateColumn();
                ((GridTemplateColumn)column).ItemTemplate = new AttachmentsItemTemplate(GetAttachmentsImageUrl(),true);
                column.HeaderStyle.Width = Unit.Pixel(30);
            }
            else if (field.FieldType == FieldType.Choice)
            {
                column = new GridTemplateColumn();
                ((GridTemplateColumn)column).ItemTemplate = new ComboItemTemplate(field.InternalName);
                ((GridTemplateColumn)column).EditItemTemplate = new ComboEditItemTemplate(field);
            }
            else if (field.FieldType == FieldType.User)
            {
                // Only an item template is set, so user fields get no custom edit template.
                column = new GridTemplateColumn();
                ((GridTemplateColumn)column).ItemTemplate = new SPUserItemTemplate((FieldDataUser)field);

            }
            else if (field.DataType == typeof(Int32) || field.DataType == typeof(Double))
            {
                // Integer and double fields get numeric columns; this test runs before the Note
                // and DateTime checks.
                column = new GridNumericColumn();
            }
            else if (field.FieldType == FieldType.Note)
            {
                column = new GridHTMLEditorColumn();
            }
            else if (field.FieldType == FieldType.DateTime)
            {
                // Dates are formatted day/month/year.
                column = new GridDateTimeColumn();
                ((GridDateTimeColumn)column).DataFormatString = "{0:dd/MM/yyyy}";
            }
            else if (field.FieldType == FieldType.Computed)
            {
                // Computed fields render through the link-title templates for both display and
                // editing.
                column = new GridTemplateColumn();
                ((GridTemplateColumn)column).ItemTemplate = new LinkTitleColumnItemTemplate(field);
                ((GridTemplateColumn)column).EditItemTemplate = new LinkTitleColumnEditItemTemplate(field);
            }
            else if (field.DataType == typeof(Boolean))
            {
                column = new GridCheckBoxColumn();
            }
            else
            {
                column = new GridBoundColumn();
            }
            return column;
        }
        public void InitializeGridColumn(GridEditableColumn column, FieldData field)
        {
            // Subclasses of GridBoundColumn take this first branch. For template columns the
            // group-by expression aliases the field by its title without spaces: InternalName
            // Status with Title "Order Status" gives "Status OrderStatus Group By Status".
            if (column is GridBoundColumn)
            {
                ((GridBoundColumn)column).DataField = field.InternalName;
                ((GridBoundColumn)column).AllowFiltering = field.Filterable;
                ((GridBoundColumn)column).AllowSorting = field.Sortable;
                ((GridBoundColumn)column).Aggregate = _viewParser.GetAggregateFunction(field);

            }
            else if (column is GridCheckBoxColumn)
            {
                ((GridCheckBoxColumn)column).DataField = field.InternalName;
                ((GridCheckBoxColumn)column).AllowFiltering = field.Filterable;
                ((GridCheckBoxColumn)column).AllowSorting = field.Sortable;
            }
            else if (column is GridTemplateColumn)
            {
                ((GridTemplateColumn)column).DataField = field.InternalName;
                ((GridTemplateColumn)column).AllowFiltering = field.Filterable;
                ((GridTemplateColumn)column).Aggregate = _viewParser.GetAggregateFunction(field);
                ((GridTemplateColumn)column).GroupByExpression=field.InternalName + " " + field.Title.Replace(" ", "") + " Group By " + field.InternalName;
            }
            column.DataType = field.DataType;
            column.HeaderText = field.Title;
            // Attachments and ID are forced read-only regardless of the field's own flag; ReadOnly
            // is never set back to false here.
            if (field.ReadOnly == true || field.InternalName == "Attachments" || field.InternalName == "ID")
            {
                column.ReadOnly = true;
            }
        }
    }
}
