using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Telerik.Web.UI;
namespace Telerik.Sharepoint
{
    /// <summary>
    /// Tool part shown in the web part's tool pane; fills a list combo and a dependent view combo,
    /// and writes the chosen list and view back to the web part on apply.
    /// </summary>
    public class SPRadGridToolPart : ToolPart
    {
        /// <summary>
        /// constants used across tool parts
        /// </summary>
        private const string ToolPartTitle = "List Settings";

        private const string tpListLabelText = "List Source";
        private const string tpViewLabelText = "List View";

        private const string tpParagraphHtml = "<p style=\"margin:0;padding:3px 0\">";
        private const string tpTableStyle = @"border-width: 0px; width: 100%; border-collapse: collapse;";
        private const string tpLabelStyle = @"float:left;width:70px";

        private const string tpPanelCssClass = "UserSectionHead";
        private const string tpDottedLineCssClass = "UserDottedLine";
        private const string tpListPropertiesCssClass = "spRadGridToolPart";

        #region Private fields

        private RadComboBox listNameCombo;
        //connected to listNameCombo
        private RadComboBox listViewCombo;

        #endregion

        #region Public properties

        public SPRadGridToolPart()
        {
            this.Title = ToolPartTitle;
        }

        //Lists combo
        public RadComboBox ListNameCombo
        {
            get
            {
                if (listNameCombo == null)
                {
                    listNameCombo = new RadComboBox();
                    // The ID is derived from the tool part's own ID so both combos stay unique
                    // when more than one tool part is on the page.
                    listNameCombo.ID = this.ID + "_rcbListName1";
                    // Auto postback is required: the view combo is only refilled on the server
                    // when the list selection changes.
                    listNameCombo.AutoPostBack = true;

                    // The handler is attached once, when the combo is first created, so each later
                    // access reuses the same instance and never adds a second subscription.
                    listNameCombo.SelectedIndexChanged += new Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventHandler(listNameCombo_SelectedIndexChanged);
                }
                return listNameCombo;
            }
            set
            {
                listNameCombo = value;
            }
        }

        //SpViews combo
        public RadComboBox ListViewCombo
        {
            get
            {
                if (listViewCombo == null)
                {
                    listViewCombo = new RadComboBox();
                    listViewCombo.ID = this.ID + "_rcbListView1";
                }
                return listViewCombo;
            }
            set
            {
                listViewCombo = value;
            }
        }

        /// <summary>
        /// convenient casting of the webpart the toolpart is associated with
        /// </summary>
        protected TelerikSPRadGridWebPart SPRadGridWebPart => (TelerikSPRadGridWebPart)this.ParentToolPane.SelectedWebPart;

        #endregion

        #region UI generation

        /// <summary>
        /// The list combo must be filled before the view combo, because the view setup falls back
        /// to the list combo's selected value when the web part has no current list.
        /// </summary>
        protected override void CreateChildControls()
        {
            CreatePropertySettingsPanel();

            SetUpListNameCombo();
            SetUpListViewCombo();
        }

        /// <summary>
        /// provides the general layout of the toolpart
        /// </summary>
        protected void CreatePropertySettingsPanel()
        {
            Panel propertiesPanel = new Panel
            {
                CssClass = tpListPropertiesCssClass
            };
            this.Controls.Add(propertiesPanel);

            var table = new Table()
            {
                CellSpacing = 0
            };
            propertiesPanel.Controls.Add(table);

            table.Style.Value = tpTableStyle;

            table.Rows.Add(CreatePropertySettingsEntry(ListNameCombo, tpListLabelText));
            table.Rows.Add(CreatePropertySettingsEntry(ListViewCombo, tpViewLabelText));
        }

        /// <summary>
        /// all entries of the toolpart are created by this common method as they share 
        /// layout characteristics
        /// </summary>
        private TableRow CreatePropertySettingsEntry(WebControl control, string labelText)
        {
            TableRow trow = new TableRow();

            TableCell tcell = new TableCell();
            trow.Cells.Add(tcell);

            Panel sectionPanel = new Panel
            {
                CssClass = tpPanelCssClass
            };
            tcell.Controls.Add(sectionPanel);

            sectionPanel.Controls.Add(new Literal() { Text = tpParagraphHtml });

            //creates and adds the side label of the entry
            Label lbl = new Label() { Text = labelText };
            lbl.Style.Value = tpLabelStyle;
            sectionPanel.Controls.Add(lbl);

            //adds the actual control of the entry
            sectionPanel.Controls.Add(control);
            sectionPanel.Controls.Add(new Literal() { Text = "</p>" });

            //the dotted line between each entry
            tcell.Controls.Add(new Panel()
            {
                CssClass = tpDottedLineCssClass,
                Width = Unit.Percentage(100)
            });

            return trow;
        }

        #endregion

        /// <summary>
        /// light initialization of the list combo, data is loaded on request from the selection event
        /// </summary>
        private void SetUpListNameCombo()
        {
            // Hidden lists are skipped, so only visible lists can be picked; the item value is the
            // list ID as a GUID string, which ApplyChanges parses back.
            SPListCollection lists = SPRadGridWebPart.Web.Lists;
            for (int i = 0; i < lists.Count; i++)
            {
                if (!lists[i].Hidden)
                {
                    ListNameCombo.Items.Add(new RadComboBoxItem(lists[i].Title, lists[i].ID.ToString()));
                }
            }

            //select the current list if any
            if (SPRadGridWebPart.CurrentList != null)
            {
                // Selection is made by value, so it only works if the current list is among the
                // visible lists added above.
                ListNameCombo.SelectedValue = SPRadGridWebPart.CurrentList.ID.ToString();
            }
        }

        /// <summary>
        /// Appends rather than replaces; callers must clear the view combo first, or views from the
        /// previous list remain.
        /// </summary>
        private void ResetListViewCombo(SPList list)
        {
            //update the list combo and the new's lists views
            foreach (SPView view in list.Views)
            {
                if (!view.Hidden)
                {
                    ListViewCombo.Items.Add(new RadComboBoxItem(view.Title, view.ID.ToString()));
                }
            }
        }

        /// <summary>
        /// passed a value to by the list comboor and populates the view combo accordingly
        /// </summary>
        protected void listNameCombo_SelectedIndexChanged(object o, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Cleared before the lookup, so a failed lookup leaves an empty view combo rather than
            // the previous list's views.
            ListViewCombo.Items.Clear();

            try
            {
                // A missing list or an unparsable value throws here; the exception is swallowed,
                // leaving the view combo empty.
                ResetListViewCombo(SPRadGridWebPart.Web.Lists[new Guid(e.Value)]);
            }
            catch
            { }
        }

        /// <summary>
        /// similar to how the list combo is set up
        /// </summary>
        private void SetUpListViewCombo()
        {
            //list views
            SPList list = SPRadGridWebPart.CurrentList;
            // When the web part has no usable list, the list picked in the combo is used instead
            // so views can still be offered.
            if (list == null && ListNameCombo.SelectedIndex > -1)
            {
                list = SPRadGridWebPart.Web.Lists.GetList(new Guid(ListNameCombo.SelectedValue), true);
            }

            //fix broken web part, requires an already existing list and view. Only the list is not accessible (deleted) 
            if (list != null)
            {
                foreach (SPView view in list.Views)
                {
                    if (!view.Hidden)
                    {
                        ListViewCombo.Items.Add(new RadComboBoxItem(view.Title, view.ID.ToString()));
                    }
                }

                // The current view is only preselected when one exists; otherwise no item is
                // selected and ApplyChanges receives whatever the combo reports.
                if (SPRadGridWebPart.CurrentView != null)
                {
                    ListViewCombo.SelectedValue = SPRadGridWebPart.CurrentView.ID.ToString();
                }
            }
        }

        /// <summary>
        /// applies the settings by passing them to the parent webpart
        /// </summary>
        public override void ApplyChanges()
        {
            // Nothing is applied unless a list is selected; both the list and the view change are
            // gated by this check.
            if (this.ListNameCombo.SelectedIndex > -1)
            {
                //apply the changes only if the index is of selection
                Guid selectedListID = new Guid(ListNameCombo.SelectedValue);
                // The title is only rewritten when the list actually changes, so a title edited by
                // hand survives an apply with the same list.
                if (selectedListID != Guid.Empty && SPRadGridWebPart.ListID != selectedListID)
                {
                    SPRadGridWebPart.ListID = selectedListID;
                    SPRadGridWebPart.Title = SPRadGridWebPart.Web.Lists[selectedListID].Title;
                }

                // The view change is checked independently of the list change, so picking only a
                // new view still updates ViewID.
                Guid selectedViewID = ListViewCombo.SelectedIndex > -1 ? new Guid(ListViewCombo.SelectedValue) : Guid.Empty;
                if (selectedViewID != Guid.Empty && (SPRadGridWebPart.CurrentView == null || SPRadGridWebPart.CurrentView.ID != selectedViewID))
                {
                    SPRadGridWebPart.ViewID = selectedViewID;
                }
            }
        }
    } 
}
