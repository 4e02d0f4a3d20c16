// Stand-in for a SharePoint farm (SharePoint is a host program that can't run here). The farm is
// read from the XML file named by SHAREPOINT_STANDIN_FARM and kept in memory; detached content
// databases are read from the folder named by SHAREPOINT_STANDIN_DATABASES. The object model
// classes of this assembly are views over those XML elements.
//
// Farm file: <Farm BuildVersion="15.0.4420.1017"> with <WebApplication Name Url [Administration]>,
// each holding <Site Url Id> (<Administrator Login/> site administrators, one root <Web>),
// <DeletedSite Url/> and <TimerJob Name/>. A <Web Name Title Id> holds <Group Name><User Login/>,
// <List Title Url Id> and child webs; a list holds <Field Id InternalName Title/> and
// <Item Id UniqueId Name Folder Modified Editor CheckOut CheckedOutDate/>. The administration web
// application's root web has the "Farm Administrators" group.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class StandIn
    {
        private static readonly object sync = new object();
        private static string farmPath;
        private static SPFarm farm;

        /// <summary>
        /// The farm of the file SHAREPOINT_STANDIN_FARM names, read again when it names another;
        /// null when the setting is not there, as on a server that is not joined to a farm.
        /// </summary>
        internal static SPFarm Farm
        {
            get
            {
                lock (sync)
                {
                    string path = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_FARM");
                    if (string.IsNullOrEmpty(path))
                        return null;
                    if (!File.Exists(path))
                        throw new InvalidOperationException("Cannot connect to the configuration database: this server is not joined to a farm.");
                    if (farm == null || path != farmPath)
                    {
                        farm = new SPFarm(Load(path));
                        farmPath = path;
                    }
                    return farm;
                }
            }
        }

        internal static XElement Load(string path)
        {
            XElement root = XElement.Load(path);
            AssignIds(root);
            return root;
        }

        /// <summary>Gives every site, web, list, field and item the ids the file leaves out.</summary>
        internal static void AssignIds(XElement root)
        {
            foreach (XElement e in root.DescendantsAndSelf().Where(e => e.Name == "Site" || e.Name == "Web" || e.Name == "List" || e.Name == "Field"))
                if (e.Attribute("Id") == null)
                    e.SetAttributeValue("Id", Guid.NewGuid());
            foreach (XElement list in root.DescendantsAndSelf("List"))
                foreach (XElement item in list.Elements("Item"))
                {
                    if (item.Attribute("UniqueId") == null)
                        item.SetAttributeValue("UniqueId", Guid.NewGuid());
                    if (item.Attribute("Id") == null)
                        item.SetAttributeValue("Id", NextItemId(list));
                }
        }

        internal static int NextItemId(XElement list)
        {
            return list.Elements("Item").Select(i => (int?)i.Attribute("Id") ?? 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>Gives a copy new ids, as an import that does not retain object identity does.</summary>
        internal static XElement NewIdentity(XElement e)
        {
            foreach (XElement d in e.DescendantsAndSelf().Where(d => d.Name == "Web" || d.Name == "List"))
                d.SetAttributeValue("Id", Guid.NewGuid());
            foreach (XElement i in e.DescendantsAndSelf("Item"))
                i.SetAttributeValue("UniqueId", Guid.NewGuid());
            return e;
        }

        internal static bool IsCurrentUser(string login)
        {
            string name = login ?? "";
            return string.Equals(name.Substring(name.LastIndexOf('\\') + 1), Environment.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The server-relative path of a URL, without a trailing slash.</summary>
        internal static string PathOf(string url)
        {
            string path = url.Contains("://") ? Uri.UnescapeDataString(new Uri(url).AbsolutePath) : url;
            while (path.Contains("//"))
                path = path.Replace("//", "/");
            path = path.TrimEnd('/');
            return path.StartsWith("/") ? path : "/" + path;
        }

        /// <summary>Whether path is prefix itself or lies below it.</summary>
        internal static bool IsUnder(string path, string prefix)
        {
            return prefix == "/" || path == prefix || path.StartsWith(prefix + "/");
        }

        /// <summary>The web application whose default URL has the host and port of url.</summary>
        internal static SPWebApplication WebApplicationOf(string url)
        {
            Uri uri = new Uri(url);
            return Farm.Applications.FirstOrDefault(a =>
            {
                Uri app = a.GetResponseUri(SPUrlZone.Default);
                return string.Equals(app.Host, uri.Host, StringComparison.OrdinalIgnoreCase) && app.Port == uri.Port;
            });
        }

        /// <summary>
        /// The deepest site of a collection that holds path, or null. A path under the managed
        /// path /sites/ lies only in a site collection below /sites/, never in the root one.
        /// </summary>
        internal static SPSite SiteOf(SPSiteCollection sites, string path)
        {
            string managedPath = path.StartsWith("/sites/") ? "/sites/" : "/";
            return sites.OrderByDescending(s => s.ServerRelativeUrl.Length).FirstOrDefault(s => IsUnder(path, s.ServerRelativeUrl) && s.ServerRelativeUrl.StartsWith(managedPath));
        }

        /// <summary>The deepest web of a site that holds path, or null.</summary>
        internal static SPWeb WebOf(SPSite site, string path)
        {
            return site.AllWebs.OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault(w => IsUnder(path, w.ServerRelativeUrl));
        }

        /// <summary>
        /// What a URL names inside a site: a web, a list, or a list's folder or item. The result
        /// is the object's element; folder is the path inside the list when it names a folder.
        /// </summary>
        internal static XElement Resolve(SPSite site, string url, out SPWeb web, out string folder)
        {
            string path = PathOf(url);
            folder = null;
            web = WebOf(site, path);
            if (web == null)
                throw new FileNotFoundException("No web holds " + url);
            string rest = path.Substring(web.ServerRelativeUrl.TrimEnd('/').Length).Trim('/');
            if (rest == "")
                return web.E;
            XElement list = web.E.Elements("List").FirstOrDefault(l => IsUnder("/" + rest, "/" + (string)l.Attribute("Url")));
            if (list == null)
                throw new FileNotFoundException("No list holds " + url);
            string inList = rest.Substring(((string)list.Attribute("Url")).Length).Trim('/');
            if (inList == "")
                return list;
            XElement item = list.Elements("Item").FirstOrDefault(i => ItemPath(i) == inList);
            if (item != null)
                return item;
            folder = inList;
            return list;
        }

        /// <summary>An item's path inside its list: folder/name.</summary>
        internal static string ItemPath(XElement item)
        {
            string folder = (string)item.Attribute("Folder") ?? "";
            return (folder == "" ? "" : folder + "/") + (string)item.Attribute("Name");
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    // The project names this namespace in using directives; it calls nothing in it.
    internal class NamespacePlaceholder { }
}

namespace Microsoft.SharePoint.WebControls
{
    internal class NamespacePlaceholder { }
}

namespace Microsoft.SharePoint.Utilities
{
    internal class NamespacePlaceholder { }
}

namespace Microsoft.SharePoint.Security
{
    internal class NamespacePlaceholder { }
}
