using Microsoft.SharePoint.WebControls;
using System.Web.UI;

namespace Telerik.Sharepoint
{    
    /// <summary>
    /// Displays a ViewToolBar control.
    /// </summary>
    /// <remarks>
    /// The view chooser of the tool bar can be shown or hidden.
    /// </remarks>
    public class SPRadGridListViewToolBar : ViewToolBar
    { 
        private const string ToolBarTableID = "toolBarTbl";
        private const string ViewSelectorID = "RightRptControls";

         /// <summary>
        /// Creates the child controls to display on the SPRadGridListViewToolBar control.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The base controls must exist before the chooser can be found inside them.
            base.CreateChildControls();
            Control viewChooser = GetViewChooser();
            if (viewChooser != null)
            {
                viewChooser.Visible = DisplayViewChooser;
            }
        }

        /// <summary>
        /// Gets the view chooser.
        /// </summary>
        /// <remarks>
        /// The View Chooser is looked up inside the tool bar table of the template container.
        /// </remarks>
        /// <returns>
        /// The view chooser control, or null if it was not found.
        /// </returns>
        protected Control GetViewChooser()
        {
            Control result = null;
            Control toolBarTbl = TemplateContainer.FindControl(ToolBarTableID);
            if (toolBarTbl != null)
            {
                result = toolBarTbl.FindControl(ViewSelectorID);
            }
            return result;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the view chooser on the tool bar.
        /// </summary>
        /// <value><c>true</c> if [display view chooser]; otherwise, <c>false</c>.</value>
        public bool DisplayViewChooser
        {
            get
            {
                return displayViewChooser;
            }
            set
            {
                displayViewChooser = value;
                // Setting ChildControlsCreated to false makes CreateChildControls run again, so a
                // change after the controls were built still takes effect.
                ChildControlsCreated = false;
            }
        }
        private bool displayViewChooser;
    }
}
