// Stand-in for the SharePoint server: a site is the web application the page runs in; its webs are
// the folders of App_Data (the root web and one sub-folder a sub-web), each list one XML file there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                SPContext context = http.Items[typeof(SPContext)] as SPContext;
                if (context == null)
                {
                    Uri url = http.Request.Url;
                    context = new SPContext();
                    context.Site = new SPSite(url.GetLeftPart(UriPartial.Authority) + http.Request.ApplicationPath);
                    // The page always gets the root web here, while SharePoint's context gives the
                    // web that the request's URL lies in.
                    context.Web = context.Site.OpenWeb();
                    http.Items[typeof(SPContext)] = context;
                }
                return context;
            }
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    public class SPSite : IDisposable
    {
        public SPSite(string url)
        {
            Url = url.TrimEnd('/');
        }

        public string Url { get; private set; }

        public SPWeb OpenWeb()
        {
            return new SPWeb(this, "");
        }

        public SPWeb OpenWeb(string name)
        {
            if (!Directory.Exists(SPWeb.DataFolder(name)))
            {
                // SharePoint does not throw for a missing web but returns one whose Exists is
                // false; this stub throws FileNotFoundException.
                throw new FileNotFoundException("There is no Web named \"" + name + "\".");
            }
            return new SPWeb(this, name.Trim('/'));
        }

        public SPWeb OpenWeb(Guid id)
        {
            foreach (string folder in Directory.GetDirectories(SPWeb.DataFolder(""), "*", SearchOption.AllDirectories))
            {
                string name = folder.Substring(SPWeb.DataFolder("").Length).Trim('/', '\\').Replace('\\', '/');
                if (SPWeb.IdOf(name) == id)
                {
                    return new SPWeb(this, name);
                }
            }
            if (SPWeb.IdOf("") == id)
            {
                return OpenWeb();
            }
            throw new FileNotFoundException("There is no Web with the ID " + id + ".");
        }

        // A server-relative URL made absolute with the site's scheme, host and port.
        public string MakeFullUrl(string serverRelativeUrl)
        {
            return new Uri(new Uri(Url), serverRelativeUrl).ToString();
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        private readonly SPSite site;

        internal SPWeb(SPSite site, string name)
        {
            this.site = site;
            Name = name;
            ID = IdOf(name);
            Lists = new SPListCollection(this);
        }

        internal string Name { get; private set; }

        internal Guid ID { get; private set; }

        public string Url
        {
            get { return Name == "" ? site.Url : site.Url + "/" + Name; }
        }

        internal string ServerRelativeUrl
        {
            get { return new Uri(Url).AbsolutePath.TrimEnd('/'); }
        }

        public CultureInfo Locale
        {
            // The current thread's culture, where SharePoint gives the web's own regional setting.
            get { return CultureInfo.CurrentCulture; }
        }

        public SPListCollection Lists { get; private set; }

        internal SPSite Site
        {
            get { return site; }
        }

        internal static string DataFolder(string name)
        {
            return Path.Combine(HostingEnvironment.MapPath("~/App_Data"), name.Trim('/'));
        }

        // A web's ID stays the same from request to request: it is made from the web's name.
        internal static Guid IdOf(string name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name)));
            }
        }

        public void Dispose()
        {
        }
    }

    public class SPListCollection
    {
        private readonly SPWeb web;
        private List<SPList> lists;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        private List<SPList> All
        {
            get
            {
                if (lists == null)
                {
                    lists = new List<SPList>();
                    foreach (string file in Directory.GetFiles(SPWeb.DataFolder(web.Name), "*.xml"))
                    {
                        lists.Add(new SPList(web, file));
                    }
                }
                return lists;
            }
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = All.Find(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                {
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                }
                return list;
            }
        }

        public SPList this[Guid id]
        {
            get
            {
                SPList list = All.Find(l => l.ID == id);
                if (list == null)
                {
                    throw new ArgumentException("List does not exist: " + id);
                }
                return list;
            }
        }
    }
}
