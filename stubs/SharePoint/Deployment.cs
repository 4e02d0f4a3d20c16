// Stand-in for SharePoint content deployment (Microsoft.SharePoint.Deployment): an export writes a
// package file (the stand-in's own XML format) with the export objects and their descendants, and
// an import reads one back into the live farm under each root object's TargetParentUrl. Both append
// a line for each object and one at the end to the file at LogFilePath, when it is set. Only the
// members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Deployment
{
    public enum SPDeploymentObjectType { Site, Web, List, ListItem, Folder, File }
    public enum SPIncludeDescendants { None, Content, All }
    public enum SPIncludeVersions { LastMajor, CurrentVersion, LastMajorAndMinor, All }
    public enum SPIncludeSecurity { None, WssOnly, All }
    public enum SPExportMethodType { ExportAll, ExportChanges }
    public enum SPImportUserInfoDateTimeOption { ImportAll, ReplaceWithCurrentUser }
    public enum SPUpdateVersions { Append, Overwrite, OverwriteFile, Ignore }

    public class SPExportObject
    {
        public SPDeploymentObjectType Type { get; set; }
        public string Url { get; set; }
        public SPIncludeDescendants IncludeDescendants { get; set; }
    }

    public class SPExportObjectCollection : List<SPExportObject>
    {
    }

    public abstract class SPDeploymentSettings
    {
        public string SiteUrl { get; set; }
        public string FileLocation { get; set; }
        public string BaseFileName { get; set; }
        public SPIncludeSecurity IncludeSecurity { get; set; }
        public bool FileCompression { get; set; }
        public string LogFilePath { get; set; }

        internal string PackageFile { get { return Path.Combine(FileLocation, BaseFileName); } }

        /// <summary>Appends a line to the log file at LogFilePath, when one is set.</summary>
        internal void Log(string line)
        {
            if (!string.IsNullOrEmpty(LogFilePath))
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("s") + " " + line + Environment.NewLine);
        }
    }

    public class SPExportSettings : SPDeploymentSettings
    {
        public SPExportObjectCollection ExportObjects { get; } = new SPExportObjectCollection();
        public SPIncludeVersions IncludeVersions { get; set; }
        public SPExportMethodType ExportMethod { get; set; }
        public bool ExcludeDependencies { get; set; }
        public bool ExportFrontEndFileStreams { get; set; }
        public bool OverwriteExistingDataFile { get; set; }
        public bool LogExportObjectsTable { get; set; }
        /// <summary>When set, the export reads from this detached database instead of the farm.</summary>
        public SPContentDatabase UnattachedContentDatabase { get; set; }
    }

    public class SPImportSettings : SPDeploymentSettings
    {
        public string WebUrl { get; set; }
        public SPImportUserInfoDateTimeOption UserInfoDateTime { get; set; }
        public SPUpdateVersions UpdateVersions { get; set; }
        public bool RetainObjectIdentity { get; set; }
        public bool CommandLineVerbose { get; set; }
    }

    public class SPExport : IDisposable
    {
        private readonly SPExportSettings settings;

        public SPExport(SPExportSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>Writes each export object, with the URL of the parent it had, into the package.</summary>
        public void Run()
        {
            SPSite site = settings.UnattachedContentDatabase != null
                ? StandIn.SiteOf(settings.UnattachedContentDatabase.Sites, StandIn.PathOf(settings.SiteUrl))
                : new SPSite(settings.SiteUrl);
            if (File.Exists(settings.PackageFile) && !settings.OverwriteExistingDataFile)
                throw new SPException("The data file " + settings.PackageFile + " already exists.");

            // FileCompression, IncludeSecurity, IncludeVersions, ExportMethod and
            // ExcludeDependencies are not read, so the same uncompressed package comes out for any
            // of their values.
            XElement package = new XElement("Package");
            foreach (SPExportObject exportObject in settings.ExportObjects)
            {
                SPWeb web;
                string folder;
                XElement e = StandIn.Resolve(site, exportObject.Url, out web, out folder);
                string parentUrl;
                if (e.Name == "Web")
                    parentUrl = web.IsRootWeb ? web.ServerRelativeUrl : web.ParentWeb.ServerRelativeUrl;
                else if (e.Name == "List")
                    parentUrl = web.ServerRelativeUrl;
                else
                    parentUrl = StandIn.PathOf(web.ServerRelativeUrl + "/" + (string)e.Parent.Attribute("Url") + "/" + ((string)e.Attribute("Folder") ?? ""));
                package.Add(new XElement("Object", new XAttribute("Type", exportObject.Type), new XAttribute("ParentUrl", parentUrl), e));
                settings.Log("Exported " + exportObject.Type + " " + StandIn.PathOf(exportObject.Url));
            }
            package.Save(settings.PackageFile);
            settings.Log("Export completed: " + package.Elements().Count() + " object(s) written to " + settings.PackageFile);
        }

        public void Dispose() { }
    }

    public class SPImportObject
    {
        internal XElement E;

        public SPDeploymentObjectType Type { get; internal set; }
        /// <summary>Where the object goes: an absolute or server-relative URL of a web, list or folder.</summary>
        public string TargetParentUrl { get; set; }
    }

    public class SPImportObjectCollection : IEnumerable<SPImportObject>
    {
        private readonly List<SPImportObject> objects;

        internal SPImportObjectCollection(List<SPImportObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator<SPImportObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPDeploymentEventArgs : EventArgs
    {
        internal SPDeploymentEventArgs(SPImportObjectCollection rootObjects)
        {
            RootObjects = rootObjects;
        }

        public SPImportObjectCollection RootObjects { get; private set; }
    }

    public class SPImport : IDisposable
    {
        private readonly SPImportSettings settings;

        public SPImport(SPImportSettings settings)
        {
            this.settings = settings;
        }

        public event EventHandler<SPDeploymentEventArgs> Started;

        /// <summary>
        /// Reads the package, lets Started change each root object's parent, then puts each one
        /// there, replacing an object of the same name.
        /// </summary>
        public void Run()
        {
            List<SPImportObject> roots = XElement.Load(settings.PackageFile).Elements("Object").Select(o => new SPImportObject
            {
                E = new XElement(o.Elements().First()),
                Type = (SPDeploymentObjectType)Enum.Parse(typeof(SPDeploymentObjectType), (string)o.Attribute("Type")),
                TargetParentUrl = (string)o.Attribute("ParentUrl")
            }).ToList();
            Started?.Invoke(this, new SPDeploymentEventArgs(new SPImportObjectCollection(roots)));

            string host = new Uri(settings.SiteUrl).GetLeftPart(UriPartial.Authority);
            foreach (SPImportObject root in roots)
            {
                string parentUrl = root.TargetParentUrl.Contains("://") ? root.TargetParentUrl : host + StandIn.PathOf(root.TargetParentUrl);
                SPWeb web;
                string folder;
                XElement parent = StandIn.Resolve(new SPSite(parentUrl), parentUrl, out web, out folder);
                // UpdateVersions and UserInfoDateTime are not read. A web or list of the same
                // name, or an item at the same path, is dropped along with its versions, whereas
                // with Append SharePoint keeps the existing versions and adds the imported ones.
                XElement e = settings.RetainObjectIdentity ? root.E : StandIn.NewIdentity(root.E);
                if (e.Name == "Web")
                    Replace(parent, e, "Name");
                else if (e.Name == "List")
                    Replace(parent, e, "Url");
                else
                {
                    e.SetAttributeValue("Folder", folder ?? "");
                    parent.Elements("Item").Where(i => StandIn.ItemPath(i) == StandIn.ItemPath(e)).Remove();
                    e.SetAttributeValue("Id", StandIn.NextItemId(parent));
                    parent.Add(e);
                }
                settings.Log("Imported " + root.Type + " " + StandIn.PathOf(parentUrl + "/" + ((string)e.Attribute("Name") ?? (string)e.Attribute("Url"))));
            }
            settings.Log("Import completed: " + roots.Count + " object(s) read from " + settings.PackageFile);
        }

        private static void Replace(XElement parent, XElement e, string key)
        {
            parent.Elements(e.Name).Where(c => (string)c.Attribute(key) == (string)e.Attribute(key)).Remove();
            parent.Add(e);
        }

        public void Dispose() { }
    }
}
