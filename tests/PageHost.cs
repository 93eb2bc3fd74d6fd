using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Sharepoint.Tests
{
    /// <summary>
    /// Runs the example's pages in-process as the host serves them: an ASP.NET application domain over
    /// a copy of example/ whose bin holds the built assemblies. Each host has its own site data.
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        public const string TasksID = "6f1a0c2e-3b7d-4c1e-9a55-1d2c3b4a5e60";
        public const string ContactsID = "a4c3e2f1-5d6b-4a79-8e10-2f3a4b5c6d70";

        /// <summary>Starts a host over a copy of the example, whose site file changeSite may rewrite.</summary>
        public static PageHost Start(Func<string, string> changeSite = null)
        {
            string example = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(example, "example")))
            {
                example = Path.GetDirectoryName(example.TrimEnd(Path.DirectorySeparatorChar));
            }
            example = Path.Combine(example, "example");
            string site = Path.Combine(Path.GetTempPath(), "listgrid-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(example.Length + 1);
                if (!relative.StartsWith("bin") && !relative.StartsWith(".run") && !relative.StartsWith("_wpresources"))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(site, relative)));
                    File.Copy(file, Path.Combine(site, relative));
                }
            }
            if (changeSite != null)
            {
                File.WriteAllText(Path.Combine(site, "site.xml"), changeSite(File.ReadAllText(Path.Combine(site, "site.xml"))));
            }
            Directory.CreateDirectory(Path.Combine(site, "bin"));
            // The test platform's netstandard libraries stay out: App_Code's compilation would not take them.
            foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Where(d => !Path.GetFileName(d).StartsWith("System.")))
            {
                File.Copy(dll, Path.Combine(site, "bin", Path.GetFileName(dll)));
            }
            // Each application domain would watch its files through inotify instances, of which a user has few.
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
            return (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", site);
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>Renders the page for a GET (body null) or a form post.</summary>
        public string Request(string page, string query, string body)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new FormRequest(page, query, writer, body));
            return writer.ToString();
        }

        /// <summary>Runs the page for a GET and gives what inspect reads off the page object afterwards.</summary>
        public string Inspect(string page, string query, Func<Page, string> inspect)
        {
            Request(page, query, null);
            HttpContext context = new HttpContext(new FormRequest(page, query, new StringWriter(), null));
            HttpContext.Current = context;
            Page handler = (Page)BuildManager.CreateInstanceFromVirtualPath("~/" + page, typeof(Page));
            ((IHttpHandler)handler).ProcessRequest(context);
            return inspect(handler);
        }

        private class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly string path;

            public FormRequest(string page, string query, TextWriter output, string body) : base(page, query, output)
            {
                this.body = body == null ? null : Encoding.UTF8.GetBytes(body);
                path = "/" + page;
            }

            public override string GetUriPath() => path;
            public override string GetFilePath() => path;
            public override string GetPathInfo() => "";

            public override string GetHttpVerbName() => body == null ? "GET" : "POST";
            public override byte[] GetPreloadedEntityBody() => body;
            public override int GetPreloadedEntityBodyLength() => body?.Length ?? 0;
            public override bool IsEntireEntityBodyIsPreloaded() => true;

            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }

    /// <summary>A user's view of one page: the last response, and postbacks of its form as a browser sends them.</summary>
    public class Browser
    {
        private readonly PageHost host;
        private string page;
        private string query;

        public Browser(PageHost host, string page, string query)
        {
            this.host = host;
            this.page = page;
            this.query = query;
            Html = host.Request(page, query, null);
        }

        public string Html { get; private set; }

        /// <summary>The rendered grid rows of the list items, each as its cells' text.</summary>
        public List<string[]> Rows(string idPart = "_Item") =>
            Regex.Matches(Html, "<tr id=\"[^\"]*" + idPart + "\\d*\"[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(m => Regex.Matches(m.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToArray())
                .ToList();

        /// <summary>Posts the form with the fields as they stand, changed by the caller.</summary>
        public Browser Submit(Action<Dictionary<string, string>> change)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input ([^>]*)>"))
            {
                Dictionary<string, string> a = Attributes(input.Groups[1].Value);
                string type = a.ContainsKey("type") ? a["type"] : "text";
                if (a.ContainsKey("name") && !a.ContainsKey("disabled") && (type == "hidden" || type == "text" || (type == "checkbox" && a.ContainsKey("checked"))))
                {
                    fields[a["name"]] = a.ContainsKey("value") ? a["value"] : type == "checkbox" ? "on" : "";
                }
            }
            foreach (Match select in Regex.Matches(Html, "<select ([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                string option = Regex.Match(select.Groups[2].Value, "<option [^>]*selected[^>]*>").Value;
                fields[Attributes(select.Groups[1].Value)["name"]] = WebUtility.HtmlDecode(Regex.Match(option, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            change(fields);
            Html = host.Request(page, query, string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value))));
            // A redirect is followed with a GET of its location, which later postbacks keep.
            Match moved = Regex.Match(Html, "Object moved to <a href=\"/([^\"?]*)\\??([^\"]*)\"");
            if (moved.Success)
            {
                page = moved.Groups[1].Value;
                query = WebUtility.HtmlDecode(moved.Groups[2].Value);
                Html = host.Request(page, query, null);
            }
            return this;
        }

        public Browser Click(string name) => Submit(f => f[Name(name)] = "x");
        public Browser ClickImage(string name) => Submit(f => { f[Name(name) + ".x"] = "1"; f[Name(name) + ".y"] = "1"; });
        public Browser PostBack(string name) => Submit(f => f["__EVENTTARGET"] = Name(name));

        /// <summary>The full name of the one control whose name ends with the given part.</summary>
        public string Name(string ending) =>
            Regex.Matches(Html, "(?:name=\"|__doPostBack\\(&#39;)([^\"&]*" + Regex.Escape(ending) + ")[\"&]").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().Single();

        private static Dictionary<string, string> Attributes(string tag) =>
            Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\"").Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
    }
}
