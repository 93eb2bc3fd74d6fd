// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.WebPartPages): the web part base
// class, the tool pane with its tool parts and Apply button, and the web part attributes. Only the
// members that the web part and the example call.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public string ClassResourcePath => SPWebPartManager.GetClassResourcePath(SPControl.GetContextWeb(Context), GetType());

        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[0];
        }

        /// <summary>Mono's WebPart does not implement Direction.</summary>
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }
    }

    public static class SPWebPartManager
    {
        /// <summary>Where the host serves a web part assembly's resource files.</summary>
        public static string GetClassResourcePath(SPWeb web, Type type)
        {
            return "/_wpresources/" + type.Assembly.GetName().Name;
        }
    }

    /// <summary>A part of the tool pane: a titled panel.</summary>
    public class ToolPart : Panel, INamingContainer
    {
        public string Title { get; set; }
        public ToolPane ParentToolPane { get; internal set; }

        public virtual void ApplyChanges() { }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.WriteEncodedText(Title ?? "");
            writer.RenderEndTag();
            base.RenderContents(writer);
        }
    }

    public class CustomPropertyToolPart : ToolPart { }

    public class WebPartToolPart : ToolPart
    {
        public WebPartToolPart()
        {
            Title = "Web Part";
        }
    }

    /// <summary>Shows the tool parts of the selected web part and an Apply button that applies each.</summary>
    public class ToolPane : WebControl, INamingContainer
    {
        private readonly List<ToolPart> parts = new List<ToolPart>();

        public WebPart SelectedWebPart { get; set; }

        protected override void CreateChildControls()
        {
            foreach (ToolPart part in SelectedWebPart.GetToolParts())
            {
                part.ParentToolPane = this;
                part.ID = "ToolPart" + parts.Count;
                parts.Add(part);
                Controls.Add(part);
            }
            Button apply = new Button { ID = "ApplyButton", Text = "Apply" };
            apply.Click += (sender, e) => parts.ForEach(p => p.ApplyChanges());
            Controls.Add(apply);
        }
    }

    public enum Storage
    {
        Shared
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class WebPartStorageAttribute : Attribute
    {
        public WebPartStorageAttribute(Storage storage)
        {
            Storage = storage;
        }

        public Storage Storage { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            FriendlyName = name;
        }

        public string FriendlyName { get; }
    }
}
