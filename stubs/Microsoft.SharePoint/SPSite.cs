// Stand-in for SharePoint's object model (Microsoft.SharePoint), which can't be had here: a plain
// in-memory site loaded once per application from the XML file named by appSettings
// "SharePointSiteFile". Only the members that the web part and the example call.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Has fewer types than SharePoint, with no Lookup, URL or MultiChoice among them, so a field
    /// whose type is missing here reads as Invalid.
    /// </summary>
    public enum SPFieldType
    {
        Invalid, Integer, Text, Note, DateTime, Counter, Choice, Boolean, Number, Currency, Computed,
        Guid, Calculated, Attachments, User, Recurrence, CrossProjectLink, ModStat, WorkflowStatus,
        AllDayEvent, Geolocation
    }

    [Flags]
    public enum SPBasePermissions
    {
        AddListItems = 2,
        EditListItems = 4,
        DeleteListItems = 8
    }

    public enum PAGETYPE
    {
        PAGE_DISPLAYFORM,
        PAGE_EDITFORM,
        PAGE_NEWFORM
    }

    public class SPWeb
    {
        private static SPWeb current;
        private static readonly object loadLock = new object();

        public string Url { get; private set; }
        public SPListCollection Lists { get; } = new SPListCollection();

        /// <summary>The application's one site, read from its file on first use.</summary>
        internal static SPWeb Current
        {
            get
            {
                lock (loadLock)
                {
                    if (current == null)
                    {
                        string file = ConfigurationManager.AppSettings["SharePointSiteFile"];
                        current = Load(XDocument.Load(Path.Combine(HttpRuntime.AppDomainAppPath, file)).Root);
                    }
                    return current;
                }
            }
        }

        internal static SPWeb Load(XElement root)
        {
            SPWeb web = new SPWeb { Url = (string)root.Attribute("Url") };
            foreach (XElement listElement in root.Elements("List"))
            {
                web.Lists.Items.Add(new SPList(web, listElement));
            }
            return web;
        }

        /// <summary>
        /// Takes the first list whose root folder starts the URL's path, without looking up the
        /// page itself as SharePoint does.
        /// </summary>
        public SPList GetListFromWebPartPageUrl(string url)
        {
            string path = new Uri(url).AbsolutePath;
            return Lists.Items.FirstOrDefault(l => path.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPListCollection
    {
        internal List<SPList> Items { get; } = new List<SPList>();
        public int Count => Items.Count;
        public SPList this[int index] => Items[index];
        public SPList this[Guid id] => Items.FirstOrDefault(l => l.ID == id);

        public SPList GetList(Guid id, bool fetchMetadata)
        {
            SPList list = this[id];
            if (list == null)
            {
                throw new FileNotFoundException("No list with ID " + id);
            }
            return list;
        }
    }

    public class SPList
    {
        private readonly SPBasePermissions permissions;

        internal SPList(SPWeb web, XElement element)
        {
            ParentWeb = web;
            ID = new Guid((string)element.Attribute("ID"));
            Title = (string)element.Attribute("Title");
            Hidden = SPField.IsTrue(element.Attribute("Hidden"));
            string rights = (string)element.Attribute("Permissions") ?? "";
            permissions = rights.Trim() == "" ? 0 : (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), rights);
            RootFolder = new SPFolder("/" + ((string)element.Attribute("RootFolder")).Trim('/'));
            Forms = new SPFormCollection(RootFolder.ToString());
            Fields = new SPFieldCollection(element.Element("Fields").Elements("Field").Select(f => SPField.Create(f, this)));
            Views = new SPViewCollection(element.Element("Views").Elements("View").Select(v => new SPView(v, this)));
            Items = new SPListItemCollection(this);
            foreach (XElement row in element.Element("Rows")?.Elements("Row") ?? Enumerable.Empty<XElement>())
            {
                SPListItem item = Items.Add();
                foreach (XAttribute value in row.Attributes())
                {
                    item[value.Name.LocalName] = value.Value;
                }
                item.Update();
            }
        }

        public Guid ID { get; }
        public string Title { get; }
        public bool Hidden { get; }
        public SPFieldCollection Fields { get; }
        public SPViewCollection Views { get; }
        public SPView DefaultView => Views.FirstOrDefault(v => v.DefaultView);
        public SPListItemCollection Items { get; }
        public SPFormCollection Forms { get; }
        public SPFolder RootFolder { get; }
        public SPWeb ParentWeb { get; }

        /// <summary>The current user's rights on this list, as the site file gives them.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            // Gives the same answer for every user, from the list's Permissions attribute;
            // SharePoint checks the rights of the user making the request.
            return (permissions & permissionMask) == permissionMask;
        }
    }

    public class SPFolder
    {
        private readonly string serverRelativeUrl;

        internal SPFolder(string serverRelativeUrl)
        {
            this.serverRelativeUrl = serverRelativeUrl;
        }

        public override string ToString()
        {
            return serverRelativeUrl;
        }
    }

    public class SPForm
    {
        public string ServerRelativeUrl { get; internal set; }
    }

    public class SPFormCollection
    {
        private readonly string folder;

        internal SPFormCollection(string folder)
        {
            this.folder = folder;
        }

        public SPForm this[PAGETYPE type]
        {
            get
            {
                // Always gives the standard page under the root folder, whether or not the list
                // has such a form.
                string page = type == PAGETYPE.PAGE_NEWFORM ? "NewForm.aspx" : type == PAGETYPE.PAGE_EDITFORM ? "EditForm.aspx" : "DispForm.aspx";
                return new SPForm { ServerRelativeUrl = folder + "/" + page };
            }
        }
    }
}
