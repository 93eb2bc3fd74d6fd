// Stand-in for the grid library's combo box (Telerik.Web.UI): a select that keeps its selected value
// itself, so a value set or posted before its items exist selects the matching item once it is there.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadComboBoxItem
    {
        public RadComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        /// <summary>
        /// Read-only here; Telerik's item also lets Text and Value be set after construction.
        /// </summary>
        public string Text { get; }
        public string Value { get; }
    }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string value, string oldText, string oldValue)
        {
            Text = text;
            Value = value;
            OldText = oldText;
            OldValue = oldValue;
        }

        public string Text { get; }
        public string Value { get; }
        public string OldText { get; }
        public string OldValue { get; }
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        private string selectedValue;
        private RadComboBoxSelectedIndexChangedEventArgs change;

        public bool AutoPostBack { get; set; }
        public List<RadComboBoxItem> Items { get; } = new List<RadComboBoxItem>();
        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        /// <summary>The matching item's value, else the first item's.</summary>
        public string SelectedValue
        {
            get { return SelectedItem?.Value ?? ""; }
            set { selectedValue = value; }
        }

        public int SelectedIndex => SelectedItem == null ? -1 : Items.IndexOf(SelectedItem);

        private RadComboBoxItem SelectedItem => Items.FirstOrDefault(i => i.Value == selectedValue) ?? Items.FirstOrDefault();

        protected override HtmlTextWriterTag TagKey => HtmlTextWriterTag.Select;

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            }
            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Renders a plain select with one option per item, where Telerik's combo box renders its
        /// own input and dropdown driven by client script, so typing, filtering and load on demand
        /// are absent.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadComboBoxItem selected = SelectedItem;
            foreach (RadComboBoxItem item in Items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value);
                if (item == selected)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            RadComboBoxItem old = SelectedItem;
            if (posted == null || posted == old?.Value)
            {
                return false;
            }
            selectedValue = posted;
            change = new RadComboBoxSelectedIndexChangedEventArgs(SelectedItem?.Text, posted, old?.Text, old?.Value);
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            SelectedIndexChanged?.Invoke(this, change);
        }
    }
}
