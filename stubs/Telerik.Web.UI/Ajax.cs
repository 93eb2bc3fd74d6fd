// Stand-in for the grid library's ajax controls (Telerik.Web.UI): they keep their settings and render
// nothing; partial-page updates are not rebuilt, so postbacks are whole pages.
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadAjaxManager : Control
    {
        public bool EnableAJAX { get; set; } = true;
        public List<AjaxSetting> AjaxSettings { get; } = new List<AjaxSetting>();

        /// <summary>The manager that a control stored in the page's items; the manager does not store itself.</summary>
        public static RadAjaxManager GetCurrent(Page page)
        {
            return page.Items[typeof(RadAjaxManager)] as RadAjaxManager;
        }

        protected override void Render(HtmlTextWriter writer) { }
    }

    public class AjaxSetting
    {
        public AjaxSetting(string ajaxControlID)
        {
            AjaxControlID = ajaxControlID;
        }

        public string AjaxControlID { get; }
        public List<AjaxUpdatedControl> UpdatedControls { get; } = new List<AjaxUpdatedControl>();
    }

    public class AjaxUpdatedControl
    {
        public string ControlID { get; set; }
        public string LoadingPanelID { get; set; }
    }

    public class RadAjaxLoadingPanel : Control
    {
        public string Skin { get; set; }

        protected override void Render(HtmlTextWriter writer) { }
    }
}
