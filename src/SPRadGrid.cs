/*
 * Shows the items of a SharePoint list through one of its views and writes edits back to the list.
 * Giving List or CurrentView an object with a different ID clears the columns, groups and sorts
 * and rebuilds them from CurrentView, which refills the shared _fields list; column creation,
 * data-column typing and per-cell value lookup all read that list. SetUpForSPListBinding must run
 * first to wire the grid events: NeedDataSource pulls rows from SPDataSourceControl, ItemCommand
 * applies delete, update and insert to the list, and ItemDataBound points the edit and add buttons
 * at the list's own forms. Every write and every special column is gated by the current user's
 * permissions on List.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Telerik.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using System;

namespace Telerik.Sharepoint
{
    public class SPRadGrid : RadGrid
    {
        /// <summary>
        /// List to show items from
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SPList List
        {
            get
            {
                return list;
            }
            set
            {
                // A rebuild happens only for a first list or one with a different ID; assigning a
                // list with the same ID just swaps the reference. The rebuild uses CurrentView, so
                // while no view is set the columns are cleared and nothing is added.
                if ((list != null && list.ID != value.ID) || (list == null))
                {
                    list = value;
                    OnDataSourceChanged();
                }
                else
                {
                    list = value;
                }
            }
        }

        /// <summary>
        /// View to apply to the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SPView CurrentView
        {
            get
            {
                return currentView;
            }
            set
            {
                // Same rule as List: a first view or a different view ID triggers a rebuild; the
                // same ID only replaces the stored object.
                if ((currentView != null && currentView.ID != value.ID) || (currentView == null))
                {
                    currentView = value;
                    OnDataSourceChanged();
                }
                else
                {
                    currentView = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the SPDataSource control.
        /// </summary>
        /// <value>The SPData source control.</value>
        public SPDataSource SPDataSourceControl { get; set; }

        #region Private Member Variables and Constants

        /// <summary>
        /// The current web
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public SPWeb Web { get; set; }

        /// <summary>
        /// the list
        /// </summary>
        private SPList list;

        /// <summary>
        /// the current view
        /// </summary>
        private SPView currentView;

        /// <summary>
        /// The list of SPFields used by the grid
        /// </summary>
        private List<FieldData> _fields;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SPRadGrid"/> class.
        /// </summary>
        public SPRadGrid()
            : base()
        {
            // Starts empty, so value lookups and data-column parsing before any view is applied
            // find no fields and return null or an empty list.
            _fields = new List<FieldData>();
        }
        #endregion

        /// <summary>
        /// Setups for SP list binding.
        /// </summary>
        public void SetUpForSPListBinding()
        {
            // Columns come only from the view fields, so automatic generation is turned off.
            AutoGenerateColumns = false;
            EnableLinqExpressions = false;
            this.Width = Unit.Percentage(100);
            // The "ID" data key is what GetListItemID reads back when a row is deleted or updated.
            MasterTableView.DataKeyNames = new string[] { "ID" };
            MasterTableView.OverrideDataSourceControlSorting = true;
            // UseInternalEditing is read at call time, so it must be set before this method;
            // otherwise the ItemDataBound handler is not attached at all.
            if (!this.UseInternalEditing)
            {
                ItemDataBound += new GridItemEventHandler(OnGridItemDatabound);
            }
            ItemCommand += new GridCommandEventHandler(OnGridItemCommand);
            NeedDataSource += new GridNeedDataSourceEventHandler(OnGridNeedDataSource);
        }

        private int GetListItemID(GridEditableItem item)
        {
            // Returns -1 only when the row has no ID key. A key that does not parse, such as
            // "abc", leaves TryParse's result at 0 and returns 0; "12" returns 12.
            object itemID = item.GetDataKeyValue("ID");
            if (itemID != null)
            {
                int result;
                int.TryParse(itemID.ToString(), out result);
                return result;
            }
            return -1;
        }

        /// <summary>
        /// Handles the ItemCommand event.
        /// </summary>
        /// <param name="source">The source of the event</param>
        /// <param name="e">The <see cref="GridCommandEventArgs"/> instance containing the event data</param>
        protected void OnGridItemCommand(object source, GridCommandEventArgs e)
        {
            if (List != null)
            {
                // Each command is honoured only if the matching permission holds at the moment of
                // the command, not when the columns were built.
                if (e.CommandName == "Delete" && IsDeleteItemAllowed)
                {
                    int itemId = GetListItemID((GridEditableItem)e.Item);
                    if (itemId != -1)
                    {
                        List.Items.DeleteItemById(itemId);
                    }
                }
                else if (e.CommandName == "Update" && IsEditItemAllowed)
                {
                    GridEditableItem item = e.Item as GridEditableItem;
                    int itemId = GetListItemID(item);
                    if (itemId != -1)
                    {
                        Hashtable columnFields = new Hashtable();
                        // ExtractValues fills the table with column name keys and edited values,
                        // e.g. {"ID": 5, "Title": "Plan"}.
                        item.ExtractValues(columnFields);
                        SPListItem listItem = List.Items.GetItemById(itemId);
                        foreach (object key in columnFields.Keys)
                        {
                            // ID and Attachments are skipped, so in that example only Title is
                            // assigned on the list item.
                            if (key.ToString() != "ID" && key.ToString() != "Attachments")
                            {
                                listItem[key.ToString()] = columnFields[key];
                            }
                        }
                        // Nothing is saved until this single Update, after all fields are
                        // assigned.
                        listItem.Update();
                    }
                }
                else if (e.CommandName == "PerformInsert" && IsNewItemAllowed)
                {
                    GridEditableItem item = e.Item as GridEditableItem;
                    Hashtable columnFields = new Hashtable();
                    item.ExtractValues(columnFields);
                    // Add only creates the item in memory; it is stored by the Update below with
                    // the extracted values.
                    SPListItem listItem = List.Items.Add();
                    foreach (object key in columnFields.Keys)
                    {
                        if (key.ToString() != "ID" && key.ToString() != "Attachments")
                        {
                            listItem[key.ToString()] = columnFields[key];
                        }
                    }
                    listItem.Update();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use internal editing] .
        /// </summary>
        /// <value><c>true</c> if [use internal editing]; otherwise, <c>false</c>.</value>
        [System.ComponentModel.Browsable(true)]
        public bool UseInternalEditing { get; set; }

        /// <summary>
        /// Handles the ItemDataBound event.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The <see cref="GridItemEventArgs"/> instance containing the event data</param>
        protected void OnGridItemDatabound(object sender, GridItemEventArgs e)
        {
            // Data rows get edit links only when they carry a data item and the user may edit; the
            // command bar gets add links only when the user may add.
            if (e.Item is GridDataItem && e.Item.DataItem != null && IsEditItemAllowed)
            {
                if (!UseInternalEditing)
                {
                    SetRedirectUrlToEditColumn(e.Item as GridDataItem);
                }
            }
            else if (e.Item is GridCommandItem && IsNewItemAllowed)
            {
                if (!UseInternalEditing)
                {
                    SetRedirectUrlToCommandItem(e.Item as GridCommandItem);
                }
            }
        }

        /// <summary>
        /// Handles the NeedDataSource event.
        /// </summary>
        /// <param name="source">The source of the event</param>
        /// <param name="e">The <see cref="GridNeedDataSourceEventArgs"/> instance containing the event data</param>
        protected void OnGridNeedDataSource(object source, GridNeedDataSourceEventArgs e)
        {
            // Each request for data runs a fresh select on the data source view, so
            // SPDataSourceControl must be set before the grid binds.
            this.DataSource = SPDataSourceControl.GetView().Select(new DataSourceSelectArguments());
        }

        /// <summary>
        /// Sets the command arg to delete column.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SetCommandArgToDeleteColumn(GridDataItem item)
        {
            // Only rows backed by a SharePoint result item get an argument; it is the list item ID
            // as text.
            SPDataSourceViewResultItem viewResultItem = item.DataItem as SPDataSourceViewResultItem;
            if (viewResultItem != null)
            {
                int itemID = viewResultItem.ResultItem.ID;

                if (item["DeleteCommandColumn"].Controls.Count > 0)
                {
                    // Only the first control of the cell is used; a LinkButton takes it and
                    // returns, otherwise an ImageButton is tried.
                    Control c = item["DeleteCommandColumn"].Controls[0];
                    LinkButton linkButton = c as LinkButton;
                    if (linkButton != null)
                    {
                        linkButton.CommandArgument = itemID.ToString();
                        return;
                    }
                    ImageButton imgButton = c as ImageButton;
                    if (imgButton != null)
                    {
                        imgButton.CommandArgument = itemID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the redirect URL to edit column.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SetRedirectUrlToEditColumn(GridDataItem item)
        {
            // The UriBuilder's default host is irrelevant because only PathAndQuery of the result
            // is used below.
            UriBuilder ub = new UriBuilder();
            string query = "";

            ub.Path = GetFormUrlPrefix(UrlType.EditForm);
            SPDataSourceViewResultItem viewResultItem = item.DataItem as SPDataSourceViewResultItem;
            if (viewResultItem != null)
            {
                int itemID = viewResultItem.ResultItem.ID;
                // For item 5 the query becomes "id=5&IsDlg=1&Source=" plus the encoded current
                // page address, or just "id=5" when the list has no edit form path.
                query += "id=" + itemID;
                if (!string.IsNullOrEmpty(ub.Path))
                {
                    query += GetDialogueUrlSuffix(query);
                }

                ub.Query = query;

                // The cell is found by the UniqueName given in RecreateGridStructure; that column
                // exists under the same edit permission that gates this call.
                if (item["EditCommandColumn"].Controls.Count > 0)
                {
                    Control c = item["EditCommandColumn"].Controls[0];
                    LinkButton linkButton = c as LinkButton;
                    if (linkButton != null)
                    {
                        // Sets a client click that opens the edit form through showEditInsertForm
                        // instead of the grid's own edit mode.
                        linkButton.OnClientClick = string.Format("javascript:showEditInsertForm(event, '{0}');", ub.Uri.PathAndQuery);
                        return;
                    }
                    ImageButton imgButton = c as ImageButton;
                    if (imgButton != null)
                    {
                        imgButton.OnClientClick = string.Format("javascript:showEditInsertForm(event, '{0}');", ub.Uri.PathAndQuery);
                    }
                }
            }
        }

        private string GetDialogueUrlSuffix(string query)
        {
            string source = "Source=" + HttpUtility.UrlEncode(Context.Request.Url.AbsoluteUri);
            // With a non-empty query the dialog flag and source are appended with "&"; with an
            // empty query only "Source=..." is returned and no IsDlg flag is added.
            if (query != "")
            {
                return "&IsDlg=1&" + source;
            }
            return source;
        }

        /// <summary>
        /// Sets the redirect URL to command item.
        /// </summary>
        /// <param name="item">The item.</param>
        private void SetRedirectUrlToCommandItem(GridCommandItem item)
        {
            UriBuilder ub = new UriBuilder();
            string query = "";

            ub.Path = GetFormUrlPrefix(UrlType.NewForm);
            
            // The folder parameter uses the string form of the list's root folder.
            string folder = "RootFolder=" + List.RootFolder;

            // query is still empty here, so the folder becomes the first parameter and the suffix
            // that follows therefore includes IsDlg=1.
            query += (query != "") ? "&" + folder : folder;
            if (!string.IsNullOrEmpty(ub.Path))
            {
                query += GetDialogueUrlSuffix(query);
            }
            ub.Query = query;

            // Both the button and link forms of the add command are looked up by ID, and each one
            // found gets the same new-form URL.
            Button addNewRecordButton = item.FindControl("AddNewRecordButton") as Button;
            LinkButton initInsertButton = item.FindControl("InitInsertButton") as LinkButton;
            if (addNewRecordButton != null)
            {
                addNewRecordButton.OnClientClick = string.Format("javascript:showEditInsertForm(event, '{0}');", ub.Uri.PathAndQuery);
            }
            if (initInsertButton != null)
            {
                initInsertButton.OnClientClick = string.Format("javascript:showEditInsertForm(event, '{0}');", ub.Uri.PathAndQuery);
            }
        }

        /// <summary>
        /// Called when [data source changed].
        /// </summary>
        protected void OnDataSourceChanged()
        {
            // Columns, groups and sorts must be cleared before rebuilding, otherwise those of the
            // previous view would stay in the grid.
            Columns.Clear();
            MasterTableView.GroupByExpressions.Clear();
            MasterTableView.SortExpressions.Clear();
            // Rebuilds from CurrentView, so changing only List keeps the current view.
            RecreateGridStructure(CurrentView);
        }

        /// <summary>
        /// Initializes the fields.
        /// </summary>
        /// <param name="viewParser">The view data provider.</param>
        protected void InitializeFields(SPViewDataProvider viewParser)
        {
            // Cleared first so that repeated rebuilds do not accumulate duplicate fields.
            _fields.Clear();
            if (CurrentView != null && List != null)
            {
                SPFieldToFieldDataMapper mapper = new SPFieldToFieldDataMapper();

                List<string> viewFields = viewParser.GetViewFieldsFromView(CurrentView);

                foreach (string f in viewFields)
                {
                    // View fields that the list does not contain are skipped; the remaining fields
                    // keep the view's order, which becomes the column order.
                    if (List.Fields.ContainsField(f))
                    {
                        SPField field = List.Fields.GetFieldByInternalName(f);
                        _fields.Add(mapper.MapSPFieldToSPFieldData(field));
                    }
                }
            }
        }

        /// <summary>
        /// Recreates the grid structure.
        /// </summary>
        protected void RecreateGridStructure(SPView view)
        {
            // With a null view the grid is left with the cleared, empty structure.
            if (view != null)
            {
                SPViewDataProvider viewParser = new SPViewDataProvider(view);
                // Setting GridView's PageSize
                PageSize = viewParser.ItemsCount;
                // This code only ever turns paging off, for views that are not paged; it never
                // turns it back on.
                if (!view.Paged)
                {
                    AllowPaging = false;
                }
                
                // Setting GridView's GroupByExpressions, GridSortExpression and GroupsDefaultExpanded
                MasterTableView.GroupByExpressions.AddRange(viewParser.GroupByExpressions);
                
                foreach (GridSortExpression sortExp in viewParser.SortExpressions)
                {
                	MasterTableView.SortExpressions.Add(sortExp);
                }

                MasterTableView.GroupsDefaultExpanded = viewParser.GroupsDefaultExpanded;

                // Create special columns for Edit Mode and Item Deletion
                GridEditCommandColumn gridCommandColumn = null;
                // The edit column is added before the field columns so it appears first; the
                // delete column is added after them, last.
                if(IsEditItemAllowed)
			    {
			        gridCommandColumn = new GridEditCommandColumn();
			        gridCommandColumn.UniqueName = "EditCommandColumn";
			        gridCommandColumn.ButtonType = GridButtonColumnType.ImageButton;
                    Columns.Add(gridCommandColumn);
                }
                
                if (IsNewItemAllowed)
                {
                    // A top command bar is shown only when the user may add items, so the add
                    // buttons wired in SetRedirectUrlToCommandItem exist only then.
                    MasterTableView.CommandItemDisplay = GridCommandItemDisplay.Top;
                }
                else
                {
                    MasterTableView.CommandItemDisplay = GridCommandItemDisplay.None;
                }
                InitializeFields(viewParser);

                // Create columns based on view and field data
			    FieldDataToGridColumnMapper mapper = new FieldDataToGridColumnMapper(viewParser);

                foreach (FieldData field in _fields)
                {
                    // Fields with Display false are skipped here and in
                    // ParseSPViewFieldsIntoDataColumns, so grid columns and data columns stay in
                    // step.
                    if (field.Display)
                    {
                        GridEditableColumn column = mapper.CreateTableViewColumn(field);
                        mapper.InitializeGridColumn(column, field);
                        Columns.Add(column);
                    }
                }
			           
				 // Create special columns for Edit Mode and Item Deletion
                GridButtonColumn deleteCommandColumn = null;				            
			    if(IsDeleteItemAllowed)
			    {
			        deleteCommandColumn= new GridButtonColumn();
                    deleteCommandColumn.UniqueName = "DeleteCommandColumn";
			        deleteCommandColumn.ButtonType = GridButtonColumnType.ImageButton;
			        deleteCommandColumn.CommandName = "Delete";
			        deleteCommandColumn.ConfirmDialogType = GridConfirmDialogType.RadWindow;
			        deleteCommandColumn.ConfirmText = "Are you sure you want to delete the current item?";
			        Columns.Add(deleteCommandColumn);
			    }
			}
        }

		/// <summary>
		/// Parses the SPView fields into data columns.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="firstObject">The first object.</param>
		/// <returns></returns>
		protected override List<DataColumn> ParseSPViewFieldsIntoDataColumns<T>(T firstObject)
        {
			List<DataColumn> dataTableColumns = new List<DataColumn>();
			SPDataSourceViewResultItem viewResultItem = firstObject as SPDataSourceViewResultItem;

			if (_fields != null)
            {
                foreach (FieldData field in _fields)
                {
                    if (field.Display)
                    {
                        DataColumn column = new DataColumn(field.InternalName);
                        
						// With a first row, the column type comes from that row's actual value,
						// e.g. a Double value gives typeof(Double); a null value leaves the
						// DataColumn's default type. Without a first row, the field's mapped
						// DataType is used.
						if (viewResultItem != null)
                        {
                            object fieldValue = field.GetFieldValue(viewResultItem);
                            if (fieldValue != null)
                            {
                                column.DataType = fieldValue.GetType();
                            }
                        }
						else
                        {
							column.DataType = field.DataType;
						}

                        // The caption is the display title while the column name stays the
                        // internal name used by GetSPViewFieldValue.
                        column.Caption = field.Title;
                        dataTableColumns.Add(column);
                    }
                }
            }
            return dataTableColumns;
        }

		/// <summary>
		/// Gets the SPView field value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="resultItem">The result item.</param>
		/// <param name="fieldName">Name of the field.</param>
		/// <returns></returns>
        protected override object GetSPViewFieldValue<T>(T resultItem, string fieldName)
        {
            object value = null;
            // Unknown field names give null; for a known name the first field with that internal
            // name supplies the value.
            if (_fields.Exists(f => f.InternalName == fieldName))
            {
                SPDataSourceViewResultItem viewResultItem = resultItem as SPDataSourceViewResultItem;
                if (viewResultItem != null)
                {
                    value = _fields.Find(f => f.InternalName == fieldName).GetFieldValue(viewResultItem);
                }
            }
            return value;
        }
        
        /// <summary>
        /// Gets a value a indicating whether the current user is allowed to add new items to the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]        
        protected bool IsNewItemAllowed
        {
            get
            {
                // Each permission property is false without a list and otherwise asks SharePoint
                // again on every read.
                bool result = false;
                if (List != null)
                {
                    result = List.DoesUserHavePermissions(SPBasePermissions.AddListItems);
                }
                return result;
            }
        }
            
        /// <summary>
        /// Gets a value a indicating whether the current user is allowed to delete items from the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected bool IsDeleteItemAllowed
        {
            get
            {
                bool result = false;
                if (List != null)
                {
                    result = List.DoesUserHavePermissions(SPBasePermissions.DeleteListItems); 
                }
                return result;
            }
        }
        
        /// <summary>
        /// Gets a value a indicating whether the current user is allowed to update items from the list
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        protected bool IsEditItemAllowed
        {
            get
            {
                bool result = false;
                if (List != null)
                {
                    result = List.DoesUserHavePermissions(SPBasePermissions.EditListItems);
                }
                return result;
            }
        }
        
        /// <summary>
        /// Gets the form URL prefix.
        /// </summary>
        /// <param name="urlType">Type of the URL.</param>
        /// <returns></returns>
        internal string GetFormUrlPrefix(UrlType urlType)
        {
            // Stays empty when there is no list or the type is not handled, which makes the edit
            // and new links omit the dialog suffix.
            string result = string.Empty;

            if(List != null)
            {
                switch(urlType)
                {
                    case UrlType.NewForm:
                        result = List.Forms[PAGETYPE.PAGE_NEWFORM].ServerRelativeUrl;
                        break;
                    case UrlType.EditForm:
                        result = List.Forms[PAGETYPE.PAGE_EDITFORM].ServerRelativeUrl;
                        break;
                    case UrlType.ComputedField:
                        // Ends with "?id=" so callers append the item ID directly, as the title
                        // link template does with url + id.
                        result = List.Forms[PAGETYPE.PAGE_DISPLAYFORM].ServerRelativeUrl + "?id=";
                        break;
                    case UrlType.UserDispForm:
                        // Built from Web rather than List, so Web must be set for user links.
                        result = Web.Url + "/_layouts/userdisp.aspx?id=";
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the attachments image URL.
        /// </summary>
        /// <returns>The URL for the attachments image</returns>
        protected internal string GetAttachmentsImageUrl()
        {
            // The image path is rooted at the class resource folder of the web part type.
            return SPWebPartManager.GetClassResourcePath(Web, typeof(TelerikSPRadGridWebPart)) + "/GridResources/Images/attach1.gif";
        }
    }
}
