/*
 * Shows a SharePoint list view in a Telerik SPRadGrid as a web part. OnInit makes sure the page
 * has a RadAjaxManager, and OnLoad registers an ajax setting so grid postbacks refresh only the
 * grid behind the loading panel. CreateControlHierarchy adds an optional toolbar and points the
 * data source at the list with the view's query. It then builds and configures the grid from the
 * persisted flags and adds the loading panel. CurrentList and CurrentView are resolved lazily from
 * the stored IDs with helper fallbacks, and are cached until ClearWebPartControls drops them. A
 * PreRender handler registers the client helper script include once per page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Telerik.Web.UI;

namespace Telerik.Sharepoint
{
    /// <summary>
    /// The public properties marked XmlElement and WebPartStorage(Storage.Shared) are the persisted
    /// settings, stored once for all users of the page rather than per user.
    /// </summary>
    [XmlRoot(Namespace = "Telerik.SharePoint")]
    [ToolboxData("<{0}:TelerikSPRadGridWebPart runat=server></{0}:TelerikSPRadGridWebPart>")]
    public class TelerikSPRadGridWebPart : TelerikWebPart
    {
        /// <summary>
        /// Relative path of the helper script; the PreRender handler prefixes it with
        /// ClassResourcePath and a slash.
        /// </summary>
        private const string clientAPIFileName = "GridResources/HelperScripts.js";
        /// <summary>
        /// Registration key checked before registering, so the include tag is written once per page
        /// even when several of these web parts are on it.
        /// </summary>
        private const string clientApiIncludeScript = "clientAPIIncludeScript";
        /// <summary>
        /// Placeholders are {0} script language, {1} resource folder and {2} file name; {1} and {2}
        /// are joined with no separator, which is why the handler appends the slash to the folder.
        /// </summary>
        private const string IncludeScriptFormat = @"<script language=""{0}"" src=""{1}{2}""></script>";

        /// <summary>
        /// currentList and currentView cache the resolved list and view; ClearWebPartControls sets
        /// them back to null so the next access resolves them again from ListID and ViewID.
        /// </summary>
        private SPList currentList = null;
        private SPView currentView = null;
        /// <summary>
        /// Created on first access by the Grid getter; ClearWebPartControls resets it so a rebuild
        /// gets a fresh grid instance.
        /// </summary>
        private SPRadGrid grid = null;
        private Guid listID;
        private SPDataSource source = null;
        /// <summary>
        /// Assigned only inside CreateViewToolbarControl, so ToolBar returns null when ShowToolbar
        /// is false or the SharePoint context lookup throws before creation.
        /// </summary>
        private SPRadGridListViewToolBar toolBar = null;
        private RadAjaxLoadingPanel _loadingPanel = null;
        private RadAjaxManager _ajaxManager = null;
        private Guid viewID;
        /// <summary>
        /// Internal editing defaults to off while the grid feature flags below default to on,
        /// matching their DefaultValue(true) attributes.
        /// </summary>
        private bool _useInternalEditing = false;
        private bool _enableAjax = true;
        private bool _showToolbar = true;
        private bool _enableSorting = true;
        private bool _enablePaging = true;
        private bool _enableScrolling = true;
        private bool _enableFiltering = true;
        private bool _enableGrouping = true;
        private bool _enableRowSelectionOnClient = true;
        private bool _enableHeaderContextMenu = true;
        private bool _enableColReorder = true;
        private SkinType _skin = SkinType.Default;

        /// <summary>
        /// Initializes a new instance of the <see cref="TelerikSPRadGridWebPart"/> class.
        /// </summary>
        public TelerikSPRadGridWebPart()
        {
            // Hooked here so the helper script include is registered in the PreRender phase of
            // each request, after the controls exist.
            this.PreRender += new EventHandler(TelerikSPRadGridWebPart_PreRender);
        }

        /// <summary>
        /// Creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        /// <summary>
        /// Raises the <see cref="E:Load"/> event, which occurs when the page object is loaded.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after OnInit has ensured a manager on the page; reading Grid.ID and
            // LoadingPanel.ID creates those objects if they do not yet exist.
            AddAjaxSettings();
        }

        private void AddAjaxSettings()
        {
            // The grid is both the ajax initiator and the updated control, so its own postbacks
            // refresh only the grid and show the loading panel meanwhile.
            AjaxSetting setting = new AjaxSetting(Grid.ID);
            setting.UpdatedControls.Add(new AjaxUpdatedControl { ControlID = Grid.ID, LoadingPanelID = LoadingPanel.ID });
            // The setting goes to whichever manager GetCurrent returns, which is either a
            // pre-existing one or the one OnInit inserted.
            RadAjaxManager.GetCurrent(Page).AjaxSettings.Add(setting);
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        protected override void CreateControlHierarchy()
        {
            // Added before the grid so the toolbar renders above it; when ShowToolbar is false, no
            // toolbar is created and toolBar stays null.
            if (this.ShowToolbar)
            {
                this.CreateViewToolbarControl(this.CurrentList);
            }

            // The data source is configured first because CreateRadGridControl hands it to the
            // grid before calling SetUpForSPListBinding; a null list leaves it unconfigured.
            this.SetDataSourceList(this.CurrentList);
            this.CreateRadGridControl(this.CurrentList, this.CurrentView);
            // Added last; its skin has just been set to match the grid's skin in
            // CreateRadGridControl.
            this.Controls.Add(LoadingPanel);
        }

        /// <summary>
        /// Raises the <see cref="E:Init"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // If the page already has a manager, it is reused and this part's own AjaxManager
            // instance is never placed on the page.
            RadAjaxManager ajaxManager = RadAjaxManager.GetCurrent(Page);
            if (ajaxManager == null)
            {
                // Requires a server-side form on the page; AddAt(0) puts the manager ahead of
                // every other form control, and the Page.Items entry keyed by its type keeps a
                // reference to it for later lookups on this page.
                Page.Form.Controls.AddAt(0, AjaxManager);
                Page.Items.Add(typeof(RadAjaxManager), AjaxManager);
            }
        }

        /// <summary>
        /// Lazily created with the fixed ID RadAjaxManager1; the EnableAjax setter also reaches it
        /// through this getter, so it can be created before OnInit runs.
        /// </summary>
        protected RadAjaxManager AjaxManager
        {
            get
            {
                if (_ajaxManager == null)
                {
                    _ajaxManager = new RadAjaxManager();
                    _ajaxManager.ID = "RadAjaxManager1";
                }
                return _ajaxManager;
            }
        }

        /// <summary>
        /// Created with the grid's current skin, which also forces the grid to be created;
        /// CreateRadGridControl later overwrites this with the chosen skin name.
        /// </summary>
        protected RadAjaxLoadingPanel LoadingPanel
        {
            get
            {
                if (_loadingPanel == null)
                {
                    _loadingPanel = new RadAjaxLoadingPanel();
                    _loadingPanel.ID = "_WebPartAjaxLoadingPanel1";
                    _loadingPanel.Skin = Grid.Skin;
                }
                return _loadingPanel;
            }
        }

        /// <summary>
        /// Gets the web.
        /// </summary>
        /// <value>The web.</value>
        protected internal SPWeb Web
        {
            get
            {
                // Looked up from the current HTTP context on every access rather than cached.
                return SPControl.GetContextWeb(Context);
            }
        }

        [XmlElement("EnableAjax")]
        [FriendlyName("Enable Ajax")]
        [Category("Grid Settings")]
        [Description("Switch on/off ajax for the web part grid.")]
        [WebPartStorage(Storage.Shared)]
        public bool EnableAjax
        {
            get { return _enableAjax; }
            set
            {
                _enableAjax = value;
                // The flag is pushed to this part's own AjaxManager instance, creating it if
                // needed.
                AjaxManager.EnableAJAX = value;
            }
        }

        /// <summary>
        /// Gets or sets the view ID.
        /// </summary>
        /// <value>Theview ID.</value>
        [XmlElement("ViewID")]
        [FriendlyName("View ID")]
        [Description("Current List View ID")]
        [Browsable(false)]
        [WebPartStorage(Storage.Shared)]
        public Guid ViewID
        {
            get
            {
                return this.viewID;
            }
            set
            {
                this.viewID = value;
                // Resetting makes the controls be built again for the new view on the next build.
                this.ResetControlHierarchy();
            }
        }

        /// <summary>
        /// Gets the current view that the web part operates against.
        /// </summary>
        /// <value>The current view.</value>
        protected internal SPView CurrentView
        {
            get
            {
                // Nothing is resolved without a list, so CurrentView is null whenever CurrentList
                // is null.
                if (currentView == null && CurrentList != null)
                {
                    if (ViewID != Guid.Empty)
                    {
                        // The stored ViewID is tried first. The helper is used as a fallback when
                        // the view is not in the list (deleted, or of another list): the
                        // collection's indexer throws or comes back null.
                        try
                        {
                            currentView = CurrentList.Views[ViewID];
                        }
                        catch
                        {}
                    }
                    if (currentView == null)
                    {
                        // Also reached when ViewID is Guid.Empty; if the helper returns null the
                        // cache stays null and the lookup is retried on the next access.
                        currentView = SPListHelperMethods.GetSPViewForList(CurrentList, Context);
                    }
                }
                return currentView;
            }
        }

        /// <summary>
        /// Gets the current list that the web part operates against.
        /// </summary>
        /// <value>The current list.</value>
        protected internal SPList CurrentList
        {
            get
            {
                if (currentList == null)
                {
                    // The list collection's indexer throws for a list that was deleted or is not
                    // accessible; the URL fallback below is then tried.
                    if (ListID != Guid.Empty)
                    {
                        try
                        {
                            currentList = Web.Lists[ListID];
                        }
                        catch
                        {}
                    }

                    // Used when ListID is empty or its lookup failed; helper exceptions are
                    // swallowed as well, so CurrentList may be null and callers have to allow for
                    // that.
                    if (currentList == null)
                    {
                        try
                        {
                            currentList = SPListHelperMethods.GetListFromWebPartUrl(Context);
                        }
                        catch
                        {}
                    }
                }
                return currentList;
            }
        }

        /// <summary>
        /// Gets the grid.
        /// </summary>
        /// <value>The grid.</value>
        protected internal SPRadGrid Grid
        {
            get
            {
                // The fixed ID is what AddAjaxSettings uses to tie the ajax setting to the grid.
                if (grid == null)
                    grid = new SPRadGrid { ID = "TelerikSPRadGrid1" };
                return grid;
            }
        }

        protected SPDataSource GridSPDataSource
        {
            get
            {
                if (source == null)
                    source = new SPDataSource { ID = "spDataSource1" };
                return source;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the Web Part should process the ListViewDataSource toolbar ('Edit View' links).
        /// </summary>
        /// <value><see langword="true"/> if the Web Part should process 
        /// the ListViewDataSource toolbar, otherwise <see langword="false"/>.</value>
        [XmlElement("ShowToolbar")]
        [DefaultValue(true)]
        [Category("Miscellaneous")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Show Toolbar")]
        [Description("ShowToolbar")]
        public bool ShowToolbar
        {
            get { return this._showToolbar; }
            set
            {
                this._showToolbar = value;
                // Resetting lets the toolbar be added or left out on the next build.
                this.ResetControlHierarchy();
            }
        }

        [XmlElement("EnableSorting")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Sorting")]
        [Description("Enables/disables sorting on the Web Part RadGrid.")]
        public bool EnableSorting
        {
            // Unlike ListID, ViewID and ShowToolbar, the grid flags from here on do not reset the
            // control hierarchy; they are read only when CreateRadGridControl runs.
            get { return _enableSorting; }
            set { _enableSorting = value; }
        }

        [XmlElement("EnablePaging")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Paging")]
        [Description("Enables/disables paging on the Web Part RadGrid.")]
        public bool EnablePaging
        {
            get { return _enablePaging; }
            set { _enablePaging = value; }
        }

        [XmlElement("EnableScrolling")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Scrolling")]
        [Description("Enables/disables scrolling on the Web Part RadGrid.")]
        public bool EnableScrolling
        {
            get { return _enableScrolling; }
            set { _enableScrolling = value; }
        }

        [XmlElement("EnableFiltering")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Filtering")]
        [Description("Switches on/off filtering for the Web Part RadGrid.")]
        public bool EnableFiltering
        {
            get { return _enableFiltering; }
            set { _enableFiltering = value; }
        }

        [XmlElement("EnableGrouping")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Grouping")]
        [Description("Enables/disables grouping on the grid columns.")]
        public bool EnableGrouping
        {
            get { return _enableGrouping; }
            set { _enableGrouping = value; }
        }

        [XmlElement("EnableRowSelectionOnClient")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Client-Side Row Selection")]
        [Description("Enables/disables client-side row selection on the Web Part RadGrid.")]
        public bool EnableRowSelectionOnClient
        {
            get { return _enableRowSelectionOnClient; }
            set { _enableRowSelectionOnClient = value; }
        }

        [XmlElement("EnableHeaderContextMenu")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Header Context Menu")]
        [Description("Enables/disables the header context menu on the Web Part RadGrid.")]
        public bool EnableHeaderContextMenu
        {
            get { return _enableHeaderContextMenu; }
            set { _enableHeaderContextMenu = value; }
        }

        [XmlElement("EnableColumnReorder")]
        [DefaultValue(true)]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Enable Columns Reorder")]
        [Description("Enables/disables column-reordering on the Web Part RadGrid.")]
        public bool EnableColumnReorder
        {
            get { return _enableColReorder; }
            set { _enableColReorder = value; }
        }

        [XmlElement("UseInternalEditing")]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Use Internal Editing")]
        [Description("Use RadGrid's insert/edit forms.")]
        public bool UseInternalEditing
        {
            // Copied onto the grid before SetUpForSPListBinding is called.
            get { return _useInternalEditing; }
            set { _useInternalEditing = value; }
        }

        [XmlElement("Skin")]
        [Category("Grid Settings")]
        [WebPartStorage(Storage.Shared)]
        [FriendlyName("Skin")]
        [Description("Sets the current skin for the Web Part RadGrid.")]
        public SkinType Skin 
        {
            // Turned into the skin name string by Enum.GetName in CreateRadGridControl.
            get { return _skin; }
            set { _skin = value; }
        }

        /// <summary>
        /// Gets or sets the list ID.
        /// </summary>
        /// <value>The list ID.</value>
        [XmlElement("ListID")]
        [FriendlyName("List ID")]
        [Description("Current List ID")]
        [Browsable(false)]
        [WebPartStorage(Storage.Shared)]
        public Guid ListID
        {
            get
            {
                return this.listID;
            }
            set
            {
                this.listID = value;
                // Resetting lets the grid, toolbar and data source be built again against the new
                // list.
                this.ResetControlHierarchy();
            }
        }

        /// <summary>
        /// Gets the tool bar.
        /// </summary>
        /// <value>The tool bar.</value>
        public SPRadGridListViewToolBar ToolBar
        {
            get
            {
                return this.toolBar;
            }
        }

        /// <summary>
        /// Called by the ASP.NET page framework to notify server controls that use composition-based implementation to create any child controls they contain in preparation for posting back or rendering.
        /// </summary>
        /// <param name="list">The list.</param>
        protected virtual void SetDataSourceList(SPList list)
        {
            if (list != null)
            {
                this.GridSPDataSource.List = list;
                this.GridSPDataSource.DataSourceMode = Microsoft.SharePoint.WebControls.SPDataSourceMode.List;
                // The query is taken from CurrentView, not from the list argument; a view query
                // such as <OrderBy>…</OrderBy> becomes <Query><OrderBy>…</OrderBy></Query> as the
                // select command.
                this.GridSPDataSource.SelectCommand = String.Format(@"<Query>{0}</Query>", CurrentView.Query);
            }
        }

        /// <summary>
        /// Creates the rad grid control.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="view">The view.</param>
        protected virtual void CreateRadGridControl(SPList list, SPView view)
        {
            // Adds a style element to the page head on each call, which needs a server-side head,
            // making grid cells transparent so the page background shows through.
            Literal styleOverride = new Literal();
            styleOverride.Text = "<style type=\"text/css\">div.RadGrid td{background-color:transparent}</style>";
            this.Page.Header.Controls.Add(styleOverride);
            this.Grid.SPDataSourceControl = this.GridSPDataSource;
            this.Grid.Web = this.Web;
            this.Grid.AllowPaging = this.EnablePaging;
            this.Grid.AllowFilteringByColumn = this.EnableFiltering;
            // The filter row starts expanded exactly when EnableFiltering is true.
            this.Grid.MasterTableView.IsFilterItemExpanded = this.EnableFiltering;
            this.Grid.AllowSorting = this.EnableSorting;
            this.Grid.ClientSettings.AllowDragToGroup = this.EnableGrouping;
            this.Grid.ShowGroupPanel = this.EnableGrouping;
            this.Grid.ClientSettings.Scrolling.AllowScroll = this.EnableScrolling;
            this.Grid.ClientSettings.AllowColumnsReorder = this.EnableColumnReorder;
            this.Grid.ClientSettings.ReorderColumnsOnClient = this.EnableColumnReorder;
            this.Grid.ClientSettings.Selecting.AllowRowSelect = this.EnableRowSelectionOnClient;
            this.Grid.EnableHeaderContextMenu = this.EnableHeaderContextMenu;
            this.Grid.EnableHeaderContextFilterMenu = this.EnableHeaderContextMenu;
            // Filtering is forced on whenever the header context menu is enabled; e.g.
            // EnableFiltering false with EnableHeaderContextMenu true ends with
            // AllowFilteringByColumn true but IsFilterItemExpanded false, so the filter row stays
            // collapsed.
            if (EnableHeaderContextMenu && !EnableFiltering)
            {
                Grid.AllowFilteringByColumn = true;
            }

            // Enum.GetName gives the member name, e.g. SkinType.Office2007 yields "Office2007";
            // the loading panel gets the same string so both controls match.
            this.Grid.Skin = Enum.GetName(typeof(SkinType), Skin);
            LoadingPanel.Skin = this.Grid.Skin;
            
            this.Grid.List = list;
            this.Grid.CurrentView = view;
            this.Grid.UseInternalEditing = this.UseInternalEditing; // Added to support RadGrid's inline/popup editing

            // Called only after list, view, data source and all flags have been assigned, so the
            // setup works from the final settings.
            this.Grid.SetUpForSPListBinding();

            this.Controls.Add(this.Grid);
        }

        /// <summary>
        /// Gets the tool parts displayed in the tool pane.
        /// </summary>
        /// <returns>
        /// An array of <see cref="T:Microsoft.SharePoint.WebPartPages.ToolPart"/> objects displayed in the tool pane.
        /// </returns>
        public override ToolPart[] GetToolParts()
        {
            // Returns three tool parts in this order: the grid's own tool part, the custom
            // property part listing this class's browsable settings under Grid Settings, and the
            // standard web part tool part.
            return new List<ToolPart>
                       {
                           new SPRadGridToolPart(),
                           new CustomPropertyToolPart { Title = "Grid Settings", GroupingText = "Grid Settings" },
                           new WebPartToolPart(),
                       }.ToArray();
        }

        /// <summary>
        /// Clears the web part controls.
        /// </summary>
        protected override void ClearWebPartControls()
        {
            // The next build then resolves the list and view again and creates a fresh grid; the
            // data source, toolbar and loading panel fields keep their instances.
            base.ClearWebPartControls();
            this.currentList = null;
            this.currentView = null;
            this.grid = null;
        }

        /// <summary>
        /// Creates the tool bar control.
        /// </summary>
        /// <param name="list">The list.</param>
        protected void CreateViewToolbarControl(SPList list)
        {
            try
            {
                // Built from the current view's ID and the list; a null view or list, or any
                // exception up to the Add call, lands in the catch, and then no toolbar is added.
                SPContext spcontext = SPContext.GetContext(Context, this.CurrentView.ID, list.ID, list.ParentWeb);

                this.toolBar = new SPRadGridListViewToolBar();
                this.ToolBar.RenderContext = spcontext;

                // The view's toolbar template replaces the toolbar's own only when the view names
                // one.
                if (string.IsNullOrEmpty(this.CurrentView.ToolbarTemplateName) == false)
                {
                    this.ToolBar.TemplateName = this.CurrentView.ToolbarTemplateName;
                }

                // The view chooser is turned on only when the helper finds a view for the current
                // page's list; otherwise the toolbar's own setting is left as is.
                if (ViewSelectorMenuDisplayed)
                {
                    this.ToolBar.DisplayViewChooser = true;
                }

                this.Controls.Add(this.ToolBar);
            }
            catch
            {
                //Extremely ugly .. but if something on the grid. After we don't care about the toolbar.
            }
        }

        protected bool ViewSelectorMenuDisplayed
        {
            // Evaluated through the helper on every access, not cached.
            get { return SPListHelperMethods.GetSPViewForCurrentPageList(this.CurrentList, this.Context) != null; }
        }

        protected void TelerikSPRadGridWebPart_PreRender(object sender, EventArgs e)
        {
            // Checked and registered under the same key with the Page type, so a second web part
            // on the page skips this block.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(clientApiIncludeScript))
            {
                string resourcePath = ClassResourcePath + "/";
                // For a resource path R this produces a script tag with language javascript and
                // src R/GridResources/HelperScripts.js.
                string resourcesFileName = string.Format(IncludeScriptFormat, "javascript", resourcePath, clientAPIFileName);
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(Page), clientApiIncludeScript, resourcesFileName);
            }
        }
    }
}
