// Stand-in for the SharePoint administration object model (Microsoft.SharePoint.Administration):
// the farm, its web services and web applications, site collections with backup and restore,
// content databases (detached ones read from SHAREPOINT_STANDIN_DATABASES), deleted sites and
// timer jobs. Only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public class SPFarm
    {
        internal readonly XElement E;

        internal SPFarm(XElement e)
        {
            E = e;
        }

        /// <summary>The farm this server is joined to; throws when there is none.</summary>
        public static SPFarm Local { get { return StandIn.Farm; } }

        internal IEnumerable<SPWebApplication> Applications
        {
            get { return E.Elements("WebApplication").Select(e => (bool?)e.Attribute("Administration") == true ? new SPAdministrationWebApplication(e) : new SPWebApplication(e)); }
        }

        public IEnumerable<SPService> Services
        {
            get { return new SPService[] { new SPWebService(Applications.Where(a => !(a is SPAdministrationWebApplication))), new SPWebService(Applications.OfType<SPAdministrationWebApplication>()) }; }
        }

        public Version BuildVersion { get { return new Version((string)E.Attribute("BuildVersion")); } }

        /// <summary>Whether the current user is in the farm's Farm Administrators group.</summary>
        public bool CurrentUserIsAdministrator(bool allowContentApplicationAccess)
        {
            SPAdministrationWebApplication admin = Applications.OfType<SPAdministrationWebApplication>().FirstOrDefault();
            return admin != null && admin.Sites[0].RootWeb.E.Elements("Group")
                .Where(g => (string)g.Attribute("Name") == "Farm Administrators")
                .SelectMany(g => g.Elements("User")).Any(u => StandIn.IsCurrentUser((string)u.Attribute("Login")));
        }
    }

    public class SPService
    {
    }

    public class SPWebService : SPService
    {
        internal SPWebService(IEnumerable<SPWebApplication> applications)
        {
            WebApplications = applications.ToList();
        }

        public IEnumerable<SPWebApplication> WebApplications { get; private set; }

        /// <summary>The service that holds the farm's content web applications.</summary>
        public static SPWebService ContentService { get { return (SPWebService)SPFarm.Local.Services.First(); } }
    }

    public class SPWebApplication
    {
        internal readonly XElement E;

        internal SPWebApplication(XElement e)
        {
            E = e;
        }

        public string Name { get { return (string)E.Attribute("Name"); } }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(E, GetResponseUri(SPUrlZone.Default).GetLeftPart(UriPartial.Authority), this, new SPContentDatabase(E, null)); }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return new Uri((string)E.Attribute("Url"));
        }

        /// <summary>The deleted site collections that were at a server-relative URL.</summary>
        public SPDeletedSiteCollection GetDeletedSites(string siteRelativeUrl)
        {
            return new SPDeletedSiteCollection(E.Elements("DeletedSite").Where(d => (string)d.Attribute("Url") == siteRelativeUrl).ToList());
        }

        public IEnumerable<SPJobDefinition> JobDefinitions
        {
            get { return E.Elements("TimerJob").Select(e => new SPJobDefinition(e)).ToList(); }
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication
    {
        internal SPAdministrationWebApplication(XElement e) : base(e) { }

        /// <summary>The farm's Central Administration web application.</summary>
        public static SPAdministrationWebApplication Local
        {
            get { return SPFarm.Local.Applications.OfType<SPAdministrationWebApplication>().First(); }
        }
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly XElement container;
        internal readonly string RootUrl;
        internal readonly SPWebApplication Application;
        internal readonly SPContentDatabase Database;

        internal SPSiteCollection(XElement container, string rootUrl, SPWebApplication application, SPContentDatabase database)
        {
            this.container = container;
            RootUrl = rootUrl.TrimEnd('/');
            Application = application;
            Database = database;
        }

        private List<SPSite> All { get { return container.Elements("Site").Select(e => new SPSite(e, this)).ToList(); } }

        public int Count { get { return All.Count; } }
        public SPSite this[int index] { get { return All[index]; } }

        /// <summary>The site collection at a server-relative URL, or null.</summary>
        public SPSite this[string strSiteName]
        {
            get { return All.FirstOrDefault(s => s.ServerRelativeUrl == StandIn.PathOf(strSiteName)); }
        }

        /// <summary>Writes the whole site collection at siteUrl into a backup file.</summary>
        public void Backup(string strSiteUrl, string strFilename, bool bOverwrite)
        {
            SPSite site = this[StandIn.PathOf(strSiteUrl)];
            if (site == null)
                throw new FileNotFoundException("The site " + strSiteUrl + " could not be found.");
            if (File.Exists(strFilename) && !bOverwrite)
                throw new SPException("The file " + strFilename + " already exists.");
            new XElement("SiteBackup", site.E).Save(strFilename);
        }

        /// <summary>Puts the site collection of a backup file at siteUrl.</summary>
        public void Restore(string strSiteUrl, string strFilename, bool bOverwrite)
        {
            string path = StandIn.PathOf(strSiteUrl);
            XElement site = new XElement(XElement.Load(strFilename).Element("Site"));
            SPSite existing = this[path];
            if (existing != null)
            {
                if (!bOverwrite)
                    throw new SPException("Another site already exists at " + strSiteUrl + ".");
                existing.E.Remove();
            }
            site.SetAttributeValue("Url", path);
            container.Add(site);
        }

        public IEnumerator<SPSite> GetEnumerator() { return All.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPDeletedSiteCollection
    {
        private readonly List<XElement> sites;

        internal SPDeletedSiteCollection(List<XElement> sites)
        {
            this.sites = sites;
        }

        public int Count { get { return sites.Count; } }
        public SPDeletedSite this[int index] { get { return new SPDeletedSite(sites[index]); } }
    }

    public class SPDeletedSite
    {
        private readonly XElement e;

        internal SPDeletedSite(XElement e)
        {
            this.e = e;
        }

        /// <summary>Purges the deleted site collection.</summary>
        public void Delete()
        {
            e.Remove();
        }
    }

    public class SPJobDefinition
    {
        private readonly XElement e;

        internal SPJobDefinition(XElement e)
        {
            this.e = e;
        }

        public string Name { get { return (string)e.Attribute("Name"); } }

        /// <summary>Runs the job now; the stand-in records when it ran.</summary>
        public void RunNow()
        {
            e.SetAttributeValue("LastRunTime", DateTime.Now);
        }
    }

    public class SPDatabase
    {
        /// <summary>A copy of the builder, ready to connect to the database server.</summary>
        public static SqlConnectionStringBuilder GenerateConnectionStringForProvisioning(SqlConnectionStringBuilder builder)
        {
            return new SqlConnectionStringBuilder(builder.ConnectionString);
        }
    }

    public class SPContentDatabase
    {
        private readonly XElement root;
        private readonly string file;

        internal SPContentDatabase(XElement root, string file)
        {
            this.root = root;
            this.file = file;
        }

        /// <summary>
        /// Opens a content database that no web application uses: the file
        /// {data source}_{catalog}.xml (a backslash in the data source written as '_') in the
        /// folder SHAREPOINT_STANDIN_DATABASES names, whose root element's Url gives its sites' host.
        /// </summary>
        public static SPContentDatabase CreateUnattachedContentDatabase(SqlConnectionStringBuilder connectionString)
        {
            string folder = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_DATABASES") ?? "";
            string file = Path.Combine(folder, connectionString.DataSource.Replace('\\', '_') + "_" + connectionString.InitialCatalog + ".xml");
            if (!File.Exists(file))
                throw new SPException("Cannot open database \"" + connectionString.InitialCatalog + "\" requested by the login. The login failed.");
            SPContentDatabase db = new SPContentDatabase(StandIn.Load(file), file);
            db.DatabaseConnectionString = connectionString.ConnectionString;
            return db;
        }

        public SPSiteCollection Sites { get { return new SPSiteCollection(root, new Uri((string)root.Attribute("Url")).GetLeftPart(UriPartial.Authority), null, this); } }
        public int CurrentSiteCount { get { return root.Elements("Site").Count(); } }
        public string DatabaseConnectionString { get; private set; }

        /// <summary>Changes are kept in the stand-in as they are made; nothing is left to save.</summary>
        public void Update() { }

        /// <summary>Drops the database.</summary>
        public void Unprovision()
        {
            File.Delete(file);
        }
    }
}
