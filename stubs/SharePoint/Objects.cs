// Stand-in for the SharePoint server object model (Microsoft.SharePoint): site collections, webs,
// lists, items, files, fields and groups, as views over the stand-in farm's XML (see StandIn.cs).
// Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code as the farm account; the stand-in has only one identity.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly XElement E;
        internal readonly SPSiteCollection Owner;

        internal SPSite(XElement e, SPSiteCollection owner)
        {
            E = e;
            Owner = owner;
        }

        /// <summary>Opens the site collection of the live farm that holds url.</summary>
        public SPSite(string requestUrl)
        {
            SPWebApplication app = StandIn.WebApplicationOf(requestUrl);
            SPSite site = app == null ? null : StandIn.SiteOf(app.Sites, StandIn.PathOf(requestUrl));
            if (site == null)
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
            E = site.E;
            Owner = site.Owner;
        }

        public Guid ID { get { return (Guid)E.Attribute("Id"); } }
        public string ServerRelativeUrl { get { return (string)E.Attribute("Url"); } }
        public string Url { get { return Owner.RootUrl + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }
        public SPWeb RootWeb { get { return new SPWeb(E.Element("Web"), this); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(this, E.Element("Web").DescendantsAndSelf("Web"), null); } }
        public SPWebApplication WebApplication { get { return Owner.Application; } }
        public SPContentDatabase ContentDatabase { get { return Owner.Database; } }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement E;

        internal SPWeb(XElement e, SPSite site)
        {
            E = e;
            Site = site;
        }

        public SPSite Site { get; private set; }
        public string Title { get { return (string)E.Attribute("Title") ?? ""; } }
        public bool IsRootWeb { get { return E.Parent.Name == "Site"; } }
        public SPWeb ParentWeb { get { return IsRootWeb ? null : new SPWeb(E.Parent, Site); } }

        public string ServerRelativeUrl
        {
            get { return IsRootWeb ? Site.ServerRelativeUrl : ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + (string)E.Attribute("Name"); }
        }

        public string Url { get { return Site.Owner.RootUrl + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl); } }
        public SPWebCollection Webs { get { return new SPWebCollection(Site, E.Elements("Web"), this); } }
        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(Site.RootWeb.E); } }

        /// <summary>Whether the current user is an administrator of the site collection.</summary>
        public bool UserIsSiteAdmin
        {
            get { return Site.E.Elements("Administrator").Any(a => StandIn.IsCurrentUser((string)a.Attribute("Login"))); }
        }

        public void Delete()
        {
            // The element is removed together with any subwebs it holds; SharePoint throws instead
            // when the web still has subsites.
            E.Remove();
        }

        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        private readonly SPSite site;
        private readonly List<SPWeb> webs;
        private readonly SPWeb parent;

        internal SPWebCollection(SPSite site, IEnumerable<XElement> webs, SPWeb parent)
        {
            this.site = site;
            this.webs = webs.Select(e => new SPWeb(e, site)).ToList();
            this.parent = parent;
        }

        public int Count { get { return webs.Count; } }
        public SPWeb this[int index] { get { return webs[index]; } }

        /// <summary>The web at a server-relative URL, or null.</summary>
        public SPWeb this[string strUrl]
        {
            get { return webs.FirstOrDefault(w => w.ServerRelativeUrl == StandIn.PathOf(strUrl)); }
        }

        /// <summary>Creates an empty web at a server-relative URL under the web that holds it.</summary>
        public SPWeb Add(string strWebUrl, string strTitle, string strDescription, uint nLCID, string strWebTemplate, bool useUniquePermissions, bool bConvertIfThere)
        {
            // Description, LCID, web template, unique permissions and bConvertIfThere are all
            // ignored: the new web gets only a name, a title and a fresh Id, with no lists,
            // whereas SharePoint provisions it from the given template.
            string path = StandIn.PathOf(strWebUrl);
            SPWeb under = parent ?? StandIn.WebOf(site, path.LastIndexOf('/') > 0 ? path.Substring(0, path.LastIndexOf('/')) : "/");
            if (under == null || under.Webs[path] != null)
                throw new SPException("A web cannot be created at " + path + ".");
            XElement e = new XElement("Web", new XAttribute("Name", path.Substring(path.LastIndexOf('/') + 1)),
                new XAttribute("Title", strTitle), new XAttribute("Id", Guid.NewGuid()));
            under.E.Add(e);
            return new SPWeb(e, site);
        }

        public IEnumerator<SPWeb> GetEnumerator() { return webs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPGroupCollection
    {
        private readonly XElement web;

        internal SPGroupCollection(XElement web)
        {
            this.web = web;
        }

        public SPGroup this[string name]
        {
            get
            {
                XElement e = web.Elements("Group").FirstOrDefault(g => (string)g.Attribute("Name") == name);
                if (e == null)
                    throw new SPException("Group cannot be found.");
                return new SPGroup(e);
            }
        }
    }

    public class SPGroup
    {
        private readonly XElement e;

        internal SPGroup(XElement e)
        {
            this.e = e;
        }

        public bool ContainsCurrentUser
        {
            get { return e.Elements("User").Any(u => StandIn.IsCurrentUser((string)u.Attribute("Login"))); }
        }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        private IEnumerable<SPList> All { get { return web.E.Elements("List").Select(e => new SPList(e, web)).ToList(); } }

        public int Count { get { return All.Count(); } }

        public SPList this[string strListName]
        {
            get
            {
                SPList list = All.FirstOrDefault(l => l.Title == strListName);
                if (list == null)
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public SPList this[Guid uniqueID] { get { return GetList(uniqueID, false); } }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            SPList list = All.FirstOrDefault(l => l.ID == uniqueID);
            if (list == null)
                throw new SPException("List does not exist. The page you selected contains a list that does not exist.");
            return list;
        }

        public IEnumerator<SPList> GetEnumerator() { return All.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFolder
    {
        internal SPFolder(string url, SPWeb parentWeb)
        {
            Url = url;
            ParentWeb = parentWeb;
        }

        public string Url { get; private set; }
        public SPWeb ParentWeb { get; private set; }
    }

    public class SPList
    {
        internal readonly XElement E;
        private readonly SPWeb web;

        internal SPList(XElement e, SPWeb web)
        {
            E = e;
            this.web = web;
        }

        public Guid ID { get { return (Guid)E.Attribute("Id"); } }
        public string Title { get { return (string)E.Attribute("Title"); } }
        public string ParentWebUrl { get { return web.ServerRelativeUrl; } }
        public SPFolder RootFolder { get { return new SPFolder((string)E.Attribute("Url"), web); } }
        public SPListItemCollection Items { get { return new SPListItemCollection(this, E.Elements("Item"), null); } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(E); } }
        internal SPWeb Web { get { return web; } }

        /// <summary>
        /// One page of the items: RowLimit of them after the query's position, those of subfolders
        /// too when ViewAttributes asks for the recursive scope.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only the literal text Scope='Recursive' in single quotes widens the scope;
            // SharePoint also accepts it in double quotes and accepts RecursiveAll. There is no
            // CAML filtering or sorting, so items always come back in ascending Id order.
            bool recursive = (query.ViewAttributes ?? "").Contains("Scope='Recursive'");
            int after = query.ListItemCollectionPosition == null ? 0 : query.ListItemCollectionPosition.LastId;
            List<XElement> matching = E.Elements("Item")
                .Where(i => recursive || string.IsNullOrEmpty((string)i.Attribute("Folder")))
                .Where(i => (int)i.Attribute("Id") > after).OrderBy(i => (int)i.Attribute("Id")).ToList();
            List<XElement> page = query.RowLimit > 0 ? matching.Take((int)query.RowLimit).ToList() : matching;
            SPListItemCollectionPosition next = page.Count < matching.Count
                ? new SPListItemCollectionPosition("Paged=TRUE&p_ID=" + (int)page.Last().Attribute("Id")) : null;
            return new SPListItemCollection(this, page, next);
        }

        /// <summary>Changes are kept in the stand-in farm as they are made; nothing is left to save.</summary>
        public void Update() { }
    }

    public class SPQuery
    {
        public uint RowLimit { get; set; }
        public string ViewAttributes { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }
    }

    public class SPListItemCollectionPosition
    {
        public SPListItemCollectionPosition(string pagingInfo)
        {
            PagingInfo = pagingInfo;
        }

        public string PagingInfo { get; private set; }

        /// <summary>
        /// Everything after p_ID= must be the number alone. A PagingInfo with further parameters
        /// after p_ID, which SharePoint accepts, makes int.Parse throw a FormatException here.
        /// </summary>
        internal int LastId { get { return int.Parse(PagingInfo.Substring(PagingInfo.IndexOf("p_ID=") + 5)); } }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, IEnumerable<XElement> items, SPListItemCollectionPosition position)
        {
            this.items = items.Select(e => new SPListItem(e, list)).ToList();
            ListItemCollectionPosition = position;
        }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem this[Guid uniqueId]
        {
            get
            {
                SPListItem item = items.FirstOrDefault(i => i.UniqueId == uniqueId);
                if (item == null)
                    throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
                return item;
            }
        }

        public SPListItemCollectionPosition ListItemCollectionPosition { get; private set; }

        public IEnumerator<SPListItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItem
    {
        internal readonly XElement E;

        internal SPListItem(XElement e, SPList list)
        {
            E = e;
            ParentList = list;
        }

        public SPList ParentList { get; private set; }
        public int ID { get { return (int)E.Attribute("Id"); } }
        public Guid UniqueId { get { return (Guid)E.Attribute("UniqueId"); } }
        public string Name { get { return (string)E.Attribute("Name"); } }
        public string Url { get { return ParentList.RootFolder.Url + "/" + StandIn.ItemPath(E); } }
        public SPWeb Web { get { return ParentList.Web; } }
        public SPFile File { get { return new SPFile(E); } }

        /// <summary>A field's value; Modified is a date.</summary>
        public object this[string fieldName]
        {
            get
            {
                // A field name with no attribute gives null in this stub, unlike SharePoint, which
                // throws an ArgumentException. Every value other than Modified comes back as a
                // string, even where SharePoint would return a typed value such as an int.
                XAttribute a = E.Attribute(fieldName);
                if (a == null)
                    return null;
                return fieldName == "Modified" ? (object)(DateTime)a : a.Value;
            }
        }

        public void Delete()
        {
            E.Remove();
        }
    }

    public class SPFile
    {
        public enum SPCheckOutType
        {
            Online,
            Offline,
            None
        }

        private readonly XElement e;

        internal SPFile(XElement e)
        {
            this.e = e;
        }

        public SPCheckOutType CheckOutType
        {
            get { return e.Attribute("CheckOut") == null ? SPCheckOutType.None : (SPCheckOutType)Enum.Parse(typeof(SPCheckOutType), (string)e.Attribute("CheckOut")); }
        }

        public DateTime CheckedOutDate { get { return (DateTime?)e.Attribute("CheckedOutDate") ?? DateTime.MinValue; } }

        public void CheckIn(string comment)
        {
            if (CheckOutType == SPCheckOutType.None)
                throw new SPException("The file is not checked out.");
            e.SetAttributeValue("CheckOut", null);
            e.SetAttributeValue("CheckedOutDate", null);
        }

        public void CheckOut(SPCheckOutType checkOutType, string lastModified)
        {
            DateTime date;
            e.SetAttributeValue("CheckOut", checkOutType);
            e.SetAttributeValue("CheckedOutDate", DateTime.TryParse(lastModified, out date) ? date : DateTime.Now);
        }
    }

    public class SPField
    {
        internal readonly XElement E;

        internal SPField(XElement e)
        {
            E = e;
        }

        public Guid Id { get { return (Guid)E.Attribute("Id"); } }
        public string InternalName { get { return (string)E.Attribute("InternalName"); } }
        public string Title { get { return (string)E.Attribute("Title"); } }
    }

    public class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly XElement list;

        internal SPFieldCollection(XElement list)
        {
            this.list = list;
        }

        private List<SPField> All { get { return list.Elements("Field").Select(e => new SPField(e)).ToList(); } }

        public int Count { get { return All.Count; } }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = All.FirstOrDefault(f => f.Id == id);
                if (field == null)
                    throw new ArgumentException("Field with id {" + id + "} was not found.");
                return field;
            }
        }

        public bool Contains(Guid id)
        {
            return All.Any(f => f.Id == id);
        }

        /// <summary>Adds a copy of a field of another list; returns its internal name.</summary>
        public string Add(SPField field)
        {
            if (Contains(field.Id) || All.Any(f => f.InternalName == field.InternalName))
                throw new SPException("A duplicate field name \"" + field.InternalName + "\" was found.");
            list.Add(new XElement(field.E));
            return field.InternalName;
        }

        public IEnumerator<SPField> GetEnumerator() { return All.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
