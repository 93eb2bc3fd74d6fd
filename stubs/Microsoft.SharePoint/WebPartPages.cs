// Stand-in for SharePoint's web part pages (Microsoft.SharePoint.WebPartPages): the web part base
// class, the tool pane with its tool parts and Apply button, and the web part attributes. Only the
// members that the web part and the example call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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

    /// <summary>
    /// The editor of the selected web part's custom properties: one editor per stored, browsable
    /// property of its own classes, a check box for a bool and a drop-down list for an enum, each with
    /// the property's name as its ID and its friendly name as its label. Apply writes them back.
    /// </summary>
    public class CustomPropertyToolPart : ToolPart
    {
        private WebPart WebPart => ParentToolPane.SelectedWebPart;

        private IEnumerable<PropertyDescriptor> Properties => TypeDescriptor.GetProperties(WebPart).Cast<PropertyDescriptor>()
            .Where(p => p.IsBrowsable && p.Attributes[typeof(WebPartStorageAttribute)] != null);

        protected override void CreateChildControls()
        {
            foreach (PropertyDescriptor property in Properties)
            {
                object value = property.GetValue(WebPart);
                WebControl editor = new CheckBox { ID = property.Name, Checked = true.Equals(value) };
                if (property.PropertyType.IsEnum)
                {
                    DropDownList list = new DropDownList { ID = property.Name };
                    list.Items.AddRange(Enum.GetNames(property.PropertyType).Select(n => new ListItem(n)).ToArray());
                    list.SelectedValue = value.ToString();
                    editor = list;
                }
                FriendlyNameAttribute name = (FriendlyNameAttribute)property.Attributes[typeof(FriendlyNameAttribute)];
                Controls.Add(new Label { Text = name?.FriendlyName ?? property.Name, AssociatedControlID = property.Name });
                Controls.Add(editor);
                Controls.Add(new LiteralControl("<br />"));
            }
        }

        public override void ApplyChanges()
        {
            foreach (PropertyDescriptor property in Properties)
            {
                Control editor = FindControl(property.Name);
                DropDownList list = editor as DropDownList;
                property.SetValue(WebPart, list == null ? ((CheckBox)editor).Checked : Enum.Parse(property.PropertyType, list.SelectedValue));
            }
        }
    }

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
