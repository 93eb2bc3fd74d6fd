using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace Telerik.Sharepoint
{
    /// <summary>
    /// Base webpart with convenient setup and declaration for future WEB PART development.
    /// </summary>
    public class TelerikWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        /// <summary>
        /// base call that will be more convenient when inheriting
        /// </summary>
        protected override void CreateChildControls()
        {
            // Existing controls are cleared first so that recreating the hierarchy after a reset
            // does not duplicate them.
            this.ClearWebPartControls();

            this.CreateControlHierarchy();

            base.CreateChildControls();
        }

        protected virtual void CreateControlHierarchy()
        {   }

        /// <summary>
        /// fuinction that allows a control to reinitialize itself
        /// </summary>
        protected void ResetControlHierarchy()
        {
            // Clearing this flag makes ASP.NET call CreateChildControls again on the next
            // EnsureChildControls, which rebuilds the hierarchy.
            this.ChildControlsCreated = false;
        }

        protected virtual void ClearWebPartControls()
        { }
    }
}
