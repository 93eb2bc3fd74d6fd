// Stand-in for SharePoint's request context (Microsoft.SharePoint): the application's one site and,
// on a list's own view page, that view. Only the members that the web part calls.
using System;
using System.Linq;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        private SPContext(SPWeb web, SPList list, SPView view)
        {
            Web = web;
            List = list;
            ViewContext = new SPViewContext { View = view };
        }

        /// <summary>
        /// Never null here, unlike SharePoint, which gives null outside a SharePoint request; each
        /// request gets one context built from the site file, with its list and view found by URL.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                SPContext context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    string page = http.Request.Path.TrimStart('/');
                    SPList list = SPWeb.Current.GetListFromWebPartPageUrl(http.Request.Url.AbsoluteUri);
                    SPView view = list?.Views.FirstOrDefault(v => string.Equals(v.Url, page, StringComparison.OrdinalIgnoreCase));
                    context = new SPContext(SPWeb.Current, list, view);
                    http.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }

        public static SPContext GetContext(HttpContext context, Guid viewId, Guid listId, SPWeb web)
        {
            SPList list = web.Lists.GetList(listId, true);
            return new SPContext(web, list, list.Views[viewId]);
        }

        public SPWeb Web { get; }
        internal SPList List { get; }
        public SPViewContext ViewContext { get; }
    }

    public class SPViewContext
    {
        public SPView View { get; internal set; }
    }
}
