/*
 * Exposes the local SharePoint farm to COM clients for browsing, backup and restore. The get
 * methods walk the farm from web applications to site collections, webs, lists and items, and
 * return flat entity arrays of strings and numbers. BackupSite uses SPSiteCollection.Backup; the
 * other backups build one SPExport per call. RestoreSite uses SPSiteCollection.Restore; the other
 * restores run an SPImport whose Started event, handled by OnImportStarted, moves every root
 * object under the URL held in restoreDestinationParentUrl. setResourcePath and setLogFilePath
 * should be called first, because status messages come from Utility.GetString and every export and
 * import reads logFilePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Deployment;


using Microsoft.Win32;

namespace JalviNix
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach the class only through ISharePointFarm, with
    /// no generated class interface. The ProgId and Guid are the identity clients use to create it,
    /// so changing either breaks existing registrations.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SharePointFarm")]
    [Guid("0572F143-CB58-47CE-916B-1E40A5594D8D")]
    public class SharePointFarm : ISharePointFarm
    {
        /// <summary>
        /// Holds the parent URL that OnImportStarted gives to each import root object. Each
        /// SPImport restore sets it inside its using block just before Run, so the field only has
        /// meaning during that Run. Because it is instance state, one instance should run one
        /// restore at a time.
        /// </summary>
        string restoreDestinationParentUrl = null;
        /// <summary>
        /// Log file path given to every SPExportSettings and SPImportSettings built here. It stays
        /// null until setLogFilePath is called.
        /// </summary>
        string logFilePath = null;
        //---------------------------------------
        public void setResourcePath(string resourcePath, string curtCultureNm)
        {
            // Passes the resource folder and culture name to Utility. The localized text returned
            // by Utility.GetString in every backup and restore method depends on this call.
            Utility.setResourcePath(resourcePath, curtCultureNm);
        }
        public void setLogFilePath(string logFilePath)
        {
            // Stored as given and read each time an export or import is configured, so a new value
            // applies only to operations started after it is set.
            this.logFilePath = logFilePath;
        }

        //----------------------------------------------------------------
        public WebApplicationEntity[] getFarmWebServices()
        {
            // Receives one entity per web application across all web services of the local farm.
            List<WebApplicationEntity> webapps = new List<WebApplicationEntity>();

            // SPFarm.Local is the farm that the current machine belongs to. Every method here
            // works only against that farm.
            foreach (SPService svc in SPFarm.Local.Services)
            {
                // Only SPWebService instances host web applications, so all other farm services
                // are skipped.
                if (svc is SPWebService)
                {
                    foreach (SPWebApplication webapp in ((SPWebService)svc).WebApplications)
                    {
                        WebApplicationEntity appentity = new WebApplicationEntity();
                        Uri url = webapp.GetResponseUri(SPUrlZone.Default);
                        appentity.Name = webapp.Name;
                        appentity.Url = url.AbsoluteUri;
                        appentity.Host = url.Host;
                        appentity.Port = url.Port;
                        webapps.Add(appentity);
                    }
                }
            }

            // An empty farm gives an empty array, not null. Every enumerator in this class follows
            // the same rule.
            return webapps.ToArray();
        }

        //----------------------------------------------------------------( get site collections list )
        public SiteCollectionEntity[] getFarmSiteCollections(string webAppName)
        {
            // Stays empty when the web application name is unknown, so callers get a zero-length
            // array rather than an error.
            List<SiteCollectionEntity> sites = new List<SiteCollectionEntity>();

            // Resolves the name through Utility. A null result is treated as no match.
            SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
            if (webApp != null)
            {
                // The collection enumerator yields SPSite objects that must be released, so each
                // is disposed once its strings have been copied.
                foreach (SPSite site in webApp.Sites)
                {
                    SiteCollectionEntity siteentity = new SiteCollectionEntity();
                    siteentity.SiteCollectionURL = site.Url;
                    siteentity.SiteCollectionRelativeURL = Utility.getSiteDisplayURL(site);
                    // The name shown for a site collection is its display URL, the same value as
                    // the relative URL, not a title.
                    siteentity.SiteCollectionName = siteentity.SiteCollectionRelativeURL;
                    sites.Add(siteentity);
                    // Disposal is safe here because the entity holds only copied strings and keeps
                    // no reference to the site.
                    site.Dispose();
                }
            }
            return sites.ToArray();
        }
        //----------------------------------------------------------------( get sites (webs) list )
        public WebEntity[] getFarmSiteWebs(String siteName)
        {
            // Filled with the direct child webs of the site collection's root web.
            List<WebEntity> webs = new List<WebEntity>();

            // siteName uses the same web-application-plus-path form as the other lookups. The
            // returned site is not disposed here.
            SPSite site = Utility.findLocalFarmSite(siteName);
            if (site != null)
            {
                // Webs of the root web are only its direct children. Deeper levels come one level
                // per call from getFarmSubsiteWebs.
                SPWebCollection SPWebs = site.RootWeb.Webs;
                // Skips enumeration when there are no children. The result is an empty array
                // either way.
                if (SPWebs.Count > 0)
                {
                    foreach (SPWeb w in SPWebs)
                    {
                        // Defensive filter so the root web never appears among the child webs.
                        if (!w.IsRootWeb)
                        {
                            WebEntity webentity = new WebEntity();
                            webentity.WebName = w.Title;
                            webentity.WebRelativeURL = Utility.getWebDisplayURL(w);
                            webentity.WebURL = w.Url;
                            webs.Add(webentity);
                        }
                        // Disposed whether or not it was added, because only copied strings leave
                        // the loop.
                        w.Dispose();
                    }
                }
            }

            return webs.ToArray();
        }

        //----------------------------------------------------------------( get subsites (webs) list )
        public WebEntity[] getFarmSubsiteWebs(String siteName, String webName)
        {
            // Filled with the direct children of the web named by siteName and webName.
            List<WebEntity> webs = new List<WebEntity>();

            // Utility resolves the parent from the site collection name and the web name together.
            // Null gives an empty array.
            SPWeb parentWeb = Utility.findLocalFarmSiteWeb(siteName, webName);
            if (parentWeb != null)
            {
                // Only one level below parentWeb is returned. Walking the whole tree needs
                // repeated calls with each child's name.
                SPWebCollection SPWebs = parentWeb.Webs;
                if (SPWebs.Count > 0)
                {
                    foreach (SPWeb w in SPWebs)
                    {
                        if (!w.IsRootWeb)
                        {
                            WebEntity webentity = new WebEntity();
                            webentity.WebName = w.Title;
                            webentity.WebRelativeURL = Utility.getWebDisplayURL(w);
                            webentity.WebURL = w.Url;
                            webs.Add(webentity);
                        }
                        // Each enumerated child is disposed after its title and URLs have been
                        // copied.
                        w.Dispose();
                    }
                }
            }

            return webs.ToArray();
        }
        //----------------------------------------------------------------( get the lists of a web  )
        public ListEntity[] getFarmLists(String siteName, String webName)
        {
            // One entity per list in the web, hidden lists included if the Lists collection
            // exposes them.
            List<ListEntity> lsts = new List<ListEntity>();
            SPWeb web = Utility.findLocalFarmSiteWeb(siteName, webName);
            if (web != null)
            {
                foreach (SPList lst in web.Lists)
                {
                    ListEntity listentity = new ListEntity();
                    // The list ID as a GUID string, which stays the same when the title changes.
                    listentity.ListGuid = lst.ID.ToString();
                    // The title comes from Utility.getListTitle rather than SPList.Title directly.
                    listentity.ListTitle = Utility.getListTitle(lst);
                    lsts.Add(listentity);
                }
            }
            return lsts.ToArray();
        }



        //----------------------------------------------------------------( get the items of a list )
        public ListItemEntity[] getFarmListItems(String siteName, String webName, String listTitle)
        {
            // One entity per item. list.Items loads every item of the list in a single query.
            List<ListItemEntity> lists = new List<ListItemEntity>();
            // Lookup by site collection, web and list title. An unknown name at any level gives an
            // empty array.
            SPList list = Utility.findLocalFarmWebList(siteName, webName, listTitle);
            if (list != null)
            {
                foreach (SPListItem item in list.Items)
                {
                    ListItemEntity listitem = new ListItemEntity();
                    // UniqueId is the item GUID, kept as a string for COM clients.
                    listitem.ListItemGUID = item.UniqueId.ToString();
                    // The backup name from Utility is used as both name and title, so the two
                    // fields always match.
                    listitem.listName = Utility.getListItemBackupName(item);
                    listitem.listItemTitle = listitem.listName;
                    if (item["Modified"] != null)
                    {
                        // ToFileTime converts to UTC ticks of 100 ns since 1601-01-01, a form that
                        // COM callers can carry as a 64-bit integer.
                        listitem.listItemModifiedDate = ((DateTime)item["Modified"]).ToFileTime();
                    }
                    else
                    {
                        // Zero stands for an item with no Modified value.
                        listitem.listItemModifiedDate = 0;
                    }
                    if (item["Editor"] != null)
                    {
                        // This is the raw field value's text, not a resolved user display name.
                        listitem.ListItemModifiedBy = item["Editor"].ToString();
                    }
                    else
                    {
                        listitem.ListItemModifiedBy = "";
                    }
                    lists.Add(listitem);
                }
            }
            return lists.ToArray();
        }

        /// <summary>
        /// Finds the site collection that contains a web and returns it as web application name
        /// plus site display URL. Input such as "portal/sites/hr/team" is split into the web
        /// application "portal" and the path "/sites/hr/team". The search tries the full path, then
        /// drops one trailing segment at a time. If nothing matches, it falls back to the
        /// "/sites/name" pattern. It returns "" when the web cannot be placed.
        /// </summary>
        public string getFarmSiteNameFromWebName(string webFullName)
        {
            String retStr = webFullName;
            String tmpWeb = webFullName;

            // With no '/', the whole input is used both as the web application name and as the
            // path.
            if (retStr.IndexOf('/') >= 0)
            {
                retStr = retStr.Substring(0, retStr.IndexOf('/'));
                tmpWeb = tmpWeb.Substring(tmpWeb.IndexOf('/'));
            }
            tmpWeb = Utility.getWebRealURL(tmpWeb);
            // Keeps the untrimmed path for the "/sites/" fallback, because the loop below shortens
            // tmpWeb.
            String webPath = tmpWeb;

            SPWebApplication webApp = Utility.findLocalFarmWebApplication(retStr);
            if (webApp != null)
            {

                SPSiteCollection sites = webApp.Sites;

                do
                {
                    // Each pass rescans every site collection of the web application against the
                    // current, shorter path.
                    foreach (SPSite site in sites)
                    {
                        // This is a prefix test on the server-relative URL, so a root collection
                        // at "/" matches every path and is always searched.
                        if (tmpWeb.StartsWith(site.ServerRelativeUrl))
                        {
                            //means this is the right site collection
                            SPWebCollection webs = site.AllWebs;
                            foreach (SPWeb web in webs)
                            {
                                // String.Equals is ordinal and case-sensitive, so the web path
                                // must match the stored server-relative URL exactly.
                                if (web.ServerRelativeUrl.Equals(tmpWeb))
                                {
                                    // The result is the web application name followed by the
                                    // display URL of the containing site collection, for example
                                    // "portal" plus "/sites/hr".
                                    return retStr + Utility.getSiteDisplayURL(site);
                                }
                                web.Dispose();
                            }
                        }
                        site.Dispose();
                    }

                    //not found at this level... check if "tmpWeb" has more levels to descend
                    tmpWeb = tmpWeb.Substring(0, tmpWeb.LastIndexOf('/'));
                } while (tmpWeb.IndexOf('/') >= 0);
            }

            if (webPath.StartsWith("/sites/"))
            {
                // Index 7 is the length of "/sites/". For "/sites/hr/team", IndexOf gives 9 and
                // sitePart is "/sites/hr"; for "/sites/hr" it gives -1 and the whole path is kept.
                int siteEnd = webPath.IndexOf('/', 7);
                String sitePart = (siteEnd >= 0) ? webPath.Substring(0, siteEnd) : webPath;
                return retStr + sitePart;
            }

            // An empty string signals that the web could not be placed, for example when the web
            // application is unknown and the path is not under "/sites/".
            return "";
        }

        //----------------------------------------------------------------
        public SharePointVersion getSharePointVersion()
        {
            // Copies the four parts of the farm's BuildVersion. This needs access to the farm
            // configuration, unlike the registry variant below.
            SharePointVersion ver = new SharePointVersion();
            ver.verMajor = SPFarm.Local.BuildVersion.Major;
            ver.verMinor = SPFarm.Local.BuildVersion.Minor;
            ver.buildNo = SPFarm.Local.BuildVersion.Build;
            ver.revision = SPFarm.Local.BuildVersion.Revision;

            return ver;
        }

        //----------------------------------------------------------------
        public SharePointVersion getSharePointVersionFromRegistry()
        {
            // Returned with its default field values when nothing usable is found in the registry.
            SharePointVersion ver = new SharePointVersion();

            const string keyName = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions";
            // Opens read-only under HKEY_LOCAL_MACHINE. A missing key returns the default version
            // at once.
            RegistryKey extensionsKey = Registry.LocalMachine.OpenSubKey(keyName);
            if (extensionsKey == null) return ver;
            // Subkey names are checked one by one below. A later qualifying subkey overwrites what
            // an earlier one set, so the result reflects the last one in enumeration order.
            string[] names = extensionsKey.GetSubKeyNames();
            // The key is closed before this early return, just as it is at the normal exit.
            if ((names == null) || (names.Length <= 0)) { extensionsKey.Close(); return ver; }
            char[] sep = { '.' };
            for (int i = 0; i < names.Length; i++)
            {
                string[] strs = names[i].Split(sep);
                bool isVer = true;
                // A name qualifies only if every dot-separated part parses as an integer. "4.1"
                // passes, while "Ports" fails on its first part.
                for (int j = 0; j < strs.Length; j++)
                {
                    int aux = -1;
                    // TryParse serves only as a test here. The parsed value in aux is discarded.
                    if (!Int32.TryParse(strs[j], out aux))
                    {
                        isVer = false;
                        break;
                    }
                }
                if (isVer)
                {
                    // A single-part name such as "4" passes the test but sets nothing here. Its
                    // Version value is still read.
                    if (strs.Length > 1)
                    {
                        ver.verMajor = Int32.Parse(strs[0]);
                        ver.verMinor = Int32.Parse(strs[1]);
                    }

                    // Opens the qualifying subkey to read its Version value, which can refine what
                    // the name gave.
                    RegistryKey versionKey = extensionsKey.OpenSubKey(names[i]);
                    if (versionKey != null)
                    {
                        object vObj = versionKey.GetValue("Version");
                        if (vObj != null)
                        {
                            strs = vObj.ToString().Split(sep);
                            for (int j = 0; j < strs.Length; j++)
                            {
                                int aux = -1;
                                if (!Int32.TryParse(strs[j], out aux))
                                {
                                    isVer = false;
                                    break;
                                }
                            }
                            if (isVer)
                            {
                                if (strs.Length > 1)
                                {
                                    ver.verMajor = Int32.Parse(strs[0]);
                                    ver.verMinor = Int32.Parse(strs[1]);
                                }
                                if (strs.Length > 3)
                                {
                                    ver.buildNo = Int32.Parse(strs[3]);
                                }
                            }
                        }
                        // Each version subkey is closed before moving to the next name.
                        versionKey.Close();
                    }
                }
            }
            extensionsKey.Close();

            return ver;
        }

        //----------------------------------------------------------------
        public String BackupSite(String siteName, String fileLocation, String fileName)
        {
            // All failures, including SharePoint exceptions, are turned into the returned string.
            // A COM caller can tell success only by reading the text.
            try
            {
                String webAppName = siteName;
                // siteName is the web application name, optionally followed by "/path".
                // "portal/sites/hr" gives "portal".
                if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));

                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                // The web application is checked first so that the error names it, ahead of the
                // site lookup.
                if (webApp == null)
                {
                    return Utility.GetString("Error_No_Web_App") + " (" + webAppName + ")";
                }

                SPSiteCollection siteCol = webApp.Sites;
                // The site is looked up with the full siteName, not only the path part.
                SPSite site = Utility.findLocalFarmSite(siteName);
                if (site != null)
                {
                    string completeFile = null;
                    // Joins folder and file name with exactly one backslash. Both "C:\bak" and
                    // "C:\bak\" with "hr.bak" give "C:\bak\hr.bak".
                    if (fileLocation.EndsWith("\\"))
                    {
                        completeFile = fileLocation + fileName;
                    }
                    else
                    {
                        completeFile = fileLocation + "\\" + fileName;
                    }
                    // The third argument, true, lets the backup overwrite an existing file at
                    // completeFile.
                    siteCol.Backup(site.Url, completeFile, true);
                    return Utility.GetString("Success_Site_Collection_Backup");
                }

                return Utility.GetString("Error_Site_Collection_DoesNot_Exist") + " (" + siteName + ")";
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("BackupSite Exception:", e);
                // The message has the localized prefix, the exception message, a localized
                // separator and the full stack trace.
                return Utility.GetString("Error_Backup_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
            }
        }

        //----------------------------------------------------------------
        public String BackupWeb(String siteName, String webName, String fileLocation, String fileName)
        {
            String retStr;
            try
            {
                // The web application name is the part of siteName before the first '/'.
                String webAppName = siteName;
                if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));

                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    retStr = Utility.GetString("Error_No_Web_App");
                    retStr += " (" + webAppName + ")";
                    return retStr;
                }

                // The web is resolved independently of webApp, which is used only to report a
                // missing web application first.
                SPWeb subsite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if (subsite == null)
                {
                    retStr = Utility.GetString("Error_SubSite_Not_Found");
                    retStr += " (" + webAppName + webName + ")";
                    return retStr;
                }

                // Exports one web. IncludeDescendants.All also brings its child webs, lists and
                // items.
                SPExportObject exportObject = new SPExportObject();
                exportObject.Type = SPDeploymentObjectType.Web;
                exportObject.Url = subsite.Url;
                exportObject.IncludeDescendants = SPIncludeDescendants.All;
                SPExportSettings exportSettings = new SPExportSettings();
                // SiteUrl must be the site collection that contains the exported web, which is why
                // it comes from subsite.Site.
                exportSettings.SiteUrl = subsite.Site.Url;
                exportSettings.FileLocation = fileLocation;
                // The package is written to fileLocation under BaseFileName. With FileCompression
                // on, the export produces compressed package files.
                exportSettings.BaseFileName = fileName;
                exportSettings.ExportObjects.Add(exportObject);
                // All versions, all security, and ExportAll rather than an incremental export make
                // the package a full copy.
                exportSettings.IncludeVersions = SPIncludeVersions.All;
                exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                exportSettings.FileCompression = true;
                // Dependencies are kept in the package rather than excluded.
                exportSettings.ExcludeDependencies = false;
                exportSettings.ExportFrontEndFileStreams = true;
                // An existing package with the same name is replaced.
                exportSettings.OverwriteExistingDataFile = true;
                exportSettings.LogExportObjectsTable = true;
                // This may still be null if setLogFilePath was never called.
                exportSettings.LogFilePath = logFilePath;
                // The using block disposes the export after Run, even when Run throws into the
                // catch below.
                using (SPExport export = new SPExport(exportSettings))
                {
                    export.Run();
                }

                retStr = Utility.GetString("Success_SubSite_Exported");
                return retStr;
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("BackupWeb Exception:", e);
                retStr = Utility.GetString("Error_SubSite_Export_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
                return retStr;
            }
        }

        //----------------------------------------------------------------
        public String BackupList(String siteName, String webName, String listTitle, String fileLocation, String fileName)
        {
            String retStr;
            try
            {
                String webAppName = siteName;
                if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));

                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    retStr = Utility.GetString("Error_No_Web_App");
                    retStr += " (" + webAppName + ")";
                    return retStr;
                }

                // The web is checked separately from the list so that each missing level gets its
                // own message.
                SPWeb subsite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if (subsite == null)
                {
                    retStr = Utility.GetString("Error_SubSite_Not_Found");
                    retStr += " (" + webAppName + webName + ")";
                    return retStr;
                }
                // The list is looked up by title within the same site collection and web.
                SPList lst = Utility.findLocalFarmWebList(siteName, webName, listTitle);
                if (lst == null)
                {
                    retStr = Utility.GetString("Error_List_Not_Found");
                    retStr += " (" + webAppName + webName + "/Lists/" + listTitle + ")";
                    return retStr;
                }

                SPExportObject exportObject = new SPExportObject();
                exportObject.Type = SPDeploymentObjectType.List;
                exportObject.Url = lst.ParentWebUrl + "/" + lst.RootFolder.Url;
                exportObject.IncludeDescendants = SPIncludeDescendants.All;
                SPExportSettings exportSettings = new SPExportSettings();
                // SiteUrl is taken from the site collection that owns the list's root folder web.
                exportSettings.SiteUrl = lst.RootFolder.ParentWeb.Site.Url;
                exportSettings.FileLocation = fileLocation;
                exportSettings.BaseFileName = fileName;
                exportSettings.ExportObjects.Add(exportObject);
                exportSettings.IncludeVersions = SPIncludeVersions.All;
                exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                exportSettings.FileCompression = true;
                exportSettings.ExcludeDependencies = false;
                exportSettings.ExportFrontEndFileStreams = true;
                exportSettings.OverwriteExistingDataFile = true;
                exportSettings.LogExportObjectsTable = true;
                exportSettings.LogFilePath = logFilePath;
                using (SPExport export = new SPExport(exportSettings))
                {
                    export.Run();
                }
                retStr = Utility.GetString("Success_List_Exported");
                return retStr;
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("BackupList Exception:", e);
                retStr = Utility.GetString("Error_List_Exported_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
                return retStr;
            }
        }

        //----------------------------------------------------------------
        public String BackupListItem(String siteName, String webName, String listTitle, String listItemTitle, String fileLocation, String fileName)
        {
            String retStr;
            try
            {
                String webAppName = siteName;
                if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));

                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    retStr = Utility.GetString("Error_No_Web_App");
                    retStr += " (" + webAppName + ")";
                    return retStr;
                }

                SPWeb subsite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if (subsite == null)
                {
                    retStr = Utility.GetString("Error_SubSite_Not_Found");
                    retStr += " (" + webAppName + webName + ")";
                    return retStr;
                }
                SPList lst = Utility.findLocalFarmWebList(siteName, webName, listTitle);
                if (lst == null)
                {
                    retStr = Utility.GetString("Error_List_Not_Found");
                    retStr += " (" + webAppName + webName + "/Lists/" + listTitle + ")";
                    return retStr;
                }

                // The item is found by the title form used in getFarmListItems, inside the list
                // found above.
                SPListItem lstItem = Utility.findLocalFarmWebListItem(siteName, webName, listTitle, listItemTitle);
                if (lstItem == null)
                {
                    retStr = Utility.GetString("Error_List_Item_Not_Found");
                    retStr += " (" + webAppName + webName + "/Lists/" + listTitle + "/" + listItemTitle + ")";
                    return retStr;
                }

                SPExportObject exportObject = new SPExportObject();
                exportObject.Type = SPDeploymentObjectType.ListItem;
                // The item URL is the web URL plus the item's web-relative URL, for example
                // ".../sites/hr" plus "/" plus "Shared Documents/report.docx".
                exportObject.Url = lstItem.Web.Url + "/" + lstItem.Url;
                exportObject.IncludeDescendants = SPIncludeDescendants.All;
                SPExportSettings exportSettings = new SPExportSettings();
                // SiteUrl is reached through the item's list, its root folder and that folder's
                // web, up to the owning site collection.
                exportSettings.SiteUrl = lstItem.ParentList.RootFolder.ParentWeb.Site.Url;
                exportSettings.FileLocation = fileLocation;
                exportSettings.BaseFileName = fileName;
                exportSettings.ExportObjects.Add(exportObject);
                exportSettings.IncludeVersions = SPIncludeVersions.All;
                exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                exportSettings.FileCompression = true;
                exportSettings.ExcludeDependencies = false;
                exportSettings.ExportFrontEndFileStreams = true;
                exportSettings.OverwriteExistingDataFile = true;
                exportSettings.LogExportObjectsTable = true;
                exportSettings.LogFilePath = logFilePath;
                using (SPExport export = new SPExport(exportSettings))
                {
                    export.Run();
                }
                retStr = Utility.GetString("Success_List_Item_Exported");
                return retStr;
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("BackupListItem Exception:", e);
                retStr = Utility.GetString("Error_Restore_List_Item_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
                return retStr;
            }
        }

        //----------------------------------------------------------------
        public string RestoreSite(String siteName, String fileLocation, String fileName, bool overwrite)
        {
            // Every outcome, including exceptions, comes back as a message string.
            try
            {
                String webAppName = siteName;
                String sitePath = siteName;
                if (webAppName.IndexOf('/') >= 0)
                {
                    webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));
                    // sitePath keeps the leading '/', so "portal/sites/hr" gives "/sites/hr"
                    // before Utility normalizes it.
                    sitePath = siteName.Substring(siteName.IndexOf('/'));
                }
                sitePath = Utility.getSiteRealURL(sitePath);
                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    return Utility.GetString("Error_No_Web_App") + " (" + webAppName + ")";
                }
                // A non-null result means a site collection already exists at the target.
                SPSite site = Utility.findLocalFarmSite(siteName);

                // Without overwrite, an existing site collection stops the restore before any
                // change is made.
                if ((!overwrite) && (site != null))
                {
                    return Utility.GetString("Info_Site_Collection_Overwrite") + " (" + siteName + ")";
                }

                String siteUrl;
                if (site != null)
                {
                    // When the site exists, the restore goes to its current URL.
                    siteUrl = site.Url;
                }
                else
                {
                    siteUrl = webApp.Sites[0].Url;
                    siteUrl = siteUrl.Substring(0, siteUrl.IndexOf("//") + 2);
                    // A bare name with no '/' is used as is. Otherwise the web application name is
                    // joined to the normalized path.
                    siteUrl += webAppName == siteName ? siteName : webAppName + sitePath;
                }

                string completeFile = null;
                if(fileLocation.EndsWith("\\"))
                {
                    completeFile = fileLocation + fileName;
                }
                else
                {
                    completeFile = fileLocation + "\\" + fileName;
                }
                // The third argument, true, allows Restore to overwrite a site collection already
                // at siteUrl.
                webApp.Sites.Restore(siteUrl, completeFile, true);
                return Utility.GetString("Success_Site_Collection_Restored");
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("RestoreSite Exception:", e);
                return Utility.GetString("Error_Site_Collection_Restored_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace + " (" + siteName + ")";
            }
        }

        //----------------------------------------------------------------
        public String RestoreSiteWeb(String siteName, String webName, String fileLocation, String fileName, bool overwrite)
        {
            // These values are computed before the try so the catch can name targetWeb in its
            // message.
            String webAppName = siteName;
            String sitePath = siteName;
            if (webAppName.IndexOf('/') >= 0)
            {
                webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));
                sitePath = siteName.Substring(siteName.IndexOf('/'));
            }
            sitePath = Utility.getSiteRealURL(sitePath);
            webName = Utility.getWebRealURL(webName);
            // targetWeb serves only the error text. It joins the web application name directly to
            // the normalized web path.
            String targetWeb = webAppName + webName;

            try
            {
                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    return Utility.GetString("Error_No_Web_App") + " (" + webAppName + ")";
                }
                // The containing site collection must already exist, because the new web is
                // created inside it.
                SPSite site = Utility.findLocalFarmSite(siteName);
                if( site == null)
                {
                    return Utility.GetString("Error_Site_Collection_Not_Found") + " (" + siteName + ")";
                }

                // An existing web with overwrite false stops the restore here, before anything is
                // deleted.
                SPWeb subSite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if ((!overwrite) && (subSite != null))
                {
                    return Utility.GetString("Info_Site_Exists_Overwrite") + " (" + siteName + ")";
                }

                System.UriBuilder uriBuilder;
                if(subSite != null)
                {
                    // The import URL is captured before the delete below, so it is taken from the
                    // web while it still exists.
                    uriBuilder = new System.UriBuilder(subSite.Url);
                }
                else
                {
                    uriBuilder = new System.UriBuilder(site.Url);
                    // For a new web, the site collection URL keeps its scheme and host while its
                    // path is replaced with webName.
                    uriBuilder.Path = webName;
                }
                //first delete the direct Web we want to overwrite
                if (subSite != null)
                {
                    // Deleting happens before the import. If the import then fails, only the empty
                    // web created next remains.
                    subSite.Delete();
                }

                //and recreate it empty
                subSite = site.AllWebs.Add(webName, "", "", 0, "", false, false);
                SPImportSettings settings = new SPImportSettings();
                // The import targets the web URL built above rather than the site collection URL.
                settings.SiteUrl = uriBuilder.ToString();
                settings.FileLocation = fileLocation;
                settings.BaseFileName = fileName;
                settings.IncludeSecurity = SPIncludeSecurity.All;
                // ImportAll keeps the user and timestamp data stored in the package. Overwrite
                // replaces existing versions.
                settings.UserInfoDateTime = SPImportUserInfoDateTimeOption.ImportAll;
                settings.UpdateVersions = SPUpdateVersions.Overwrite;
                settings.FileCompression = true;
                // With RetainObjectIdentity set to false, imported objects get new IDs, so a
                // restore can site alongside the content it was exported from.
                settings.RetainObjectIdentity = false;
                settings.CommandLineVerbose = false;
                settings.LogFilePath = logFilePath;
                using (SPImport import = new SPImport(settings))
                {
                    // The parent of the recreated web becomes the target, so the package's root
                    // web is placed under that parent. The handler is attached before Run, since
                    // Started fires during Run.
                    restoreDestinationParentUrl = subSite.ParentWeb.Url;
                    import.Started += new EventHandler<SPDeploymentEventArgs>(OnImportStarted);
                    import.Run();
                }
                // Success is reported only after Run returns without throwing.
                return Utility.GetString("Success_Item_Imported");
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("RestoreSiteWeb Exception:", e);
                return Utility.GetString("Error_Restore_Web_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace + " (" + targetWeb + ")";
            }
        }

        //----------------------------------------------------------------
        public String RestoreFullList(String siteName, String webName, String listTitle, String fileLocation, String fileName, bool overwrite)
        {
            String retStr;
            String webAppName = siteName;
            // Only the web application name is taken from siteName. webName is normalized the same
            // way as in RestoreSiteWeb.
            if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));
            webName = Utility.getWebRealURL(webName);
            // A provisional target for error messages, replaced once the web and list are known.
            String targetList = webAppName + webName + "/Lists/" + listTitle;
            try
            {
                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    retStr = Utility.GetString("Error_No_Web_App");
                    retStr += " (" + webAppName + ")";
                    return retStr;
                }
                SPSite site = Utility.findLocalFarmSite(siteName);
                if (site == null)
                {
                    retStr = Utility.GetString("Error_Site_Collection_Not_Found");
                    retStr += " (" + siteName + ")";
                    return retStr;
                }
                SPWeb subSite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if (subSite == null)
                {
                    retStr = Utility.GetString("Error_SubSite_Not_Found");
                    retStr += " (" + webAppName + Utility.getWebRealURL(webName) + ")";
                    return retStr;
                }
                SPList lst = Utility.findLocalFarmWebList(siteName, webName, listTitle);
                if (lst != null)
                {
                    // An existing list's real root folder URL is used, since it need not be
                    // "Lists/" plus the title.
                    targetList = subSite.Url + "/" + lst.RootFolder.Url;
                }
                else
                {
                    // For a missing list, the target assumes the "Lists/title" path.
                    targetList = subSite.Url + "/Lists/" + listTitle;
                }
                // The existing list is not deleted. With overwrite set, the import runs against
                // it, and UpdateVersions.Overwrite controls how existing versions are replaced.
                if ((!overwrite) && (lst != null))
                {
                    retStr = Utility.GetString("Info_List_Exist_Overwrite");
                    retStr += " (" + targetList + ")";
                    return retStr;
                }

                SPImportSettings settings = new SPImportSettings();
                // SiteUrl names the site collection and WebUrl the web that receives the list.
                settings.SiteUrl = site.Url;
                settings.WebUrl = subSite.Url;
                settings.FileLocation = fileLocation;
                settings.BaseFileName = fileName;
                settings.IncludeSecurity = SPIncludeSecurity.All;
                settings.UserInfoDateTime = SPImportUserInfoDateTimeOption.ImportAll;
                settings.UpdateVersions = SPUpdateVersions.Overwrite;
                settings.FileCompression = true;
                settings.RetainObjectIdentity = false;
                settings.CommandLineVerbose = false;
                settings.LogFilePath = logFilePath;
                using (SPImport import = new SPImport(settings))
                {
                    // The list root object is placed directly under the target web.
                    restoreDestinationParentUrl = subSite.Url;
                    import.Started += new EventHandler<SPDeploymentEventArgs>(OnImportStarted);
                    import.Run();
                }
                retStr = Utility.GetString("Success_Item_Imported");
                return retStr;
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("RestoreFullList Exception:", e);
                retStr = Utility.GetString("Error_Item_Imported_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
                // The catch appends the most refined target computed before the failure.
                retStr += " (" + targetList + ")";
                return retStr;
            }
        }

        //----------------------------------------------------------------
        public String RestoreListItem(String siteName, String webName, String listTitle, String listItemTitle, String fileLocation, String fileName, bool overwrite)
        {
            String retStr;

            String webAppName = siteName;
            if (webAppName.IndexOf('/') >= 0) webAppName = webAppName.Substring(0, webAppName.IndexOf('/'));
            webName = Utility.getWebRealURL(webName);
            // A provisional target, refined below once the list's root folder is known.
            String targetList = webAppName + webName + "/Lists/" + listTitle;
            try
            {
                SPWebApplication webApp = Utility.findLocalFarmWebApplication(webAppName);
                if (webApp == null)
                {
                    retStr = Utility.GetString("Error_No_Web_App");
                    retStr += " (" + webAppName + ")";
                    return retStr;
                }
                SPSite site = Utility.findLocalFarmSite(siteName);
                if( site == null)
                {
                    retStr = Utility.GetString("Error_Site_Collection_Not_Found");
                    retStr += " (" + siteName + ")";
                    return retStr;
                }

                SPWeb subSite = Utility.findLocalFarmSiteWeb(siteName, webName);
                if (subSite == null)
                {
                    retStr = Utility.GetString("Error_SubSite_Not_Found");
                    retStr += " (" + webAppName + webName + ")";
                    return retStr;
                }
                // Unlike RestoreFullList, a missing list is an error here, because an item needs
                // its list.
                SPList lst = Utility.findLocalFarmWebList(siteName, webName, listTitle);
                if (lst == null)
                {
                    retStr = Utility.GetString("Error_List_Not_Found");
                    retStr += " (" + subSite.Url + "/Lists/" + listTitle + ")";
                    return retStr;
                }

                SPListItem lstItem = Utility.findLocalFarmWebListItem(siteName, webName, listTitle, listItemTitle);
                // Existing and new items are both placed relative to the list's real root folder.
                targetList = subSite.Url + "/" + lst.RootFolder.Url;
                // An existing item with overwrite false stops the restore before any deletion.
                if ((!overwrite) && (lstItem != null))
                {
                    retStr = Utility.GetString("Info_List_Item_Exists_Overwrite");
                    retStr += " (" + targetList + "/" + listItemTitle + ")";
                    return retStr;
                }
                if (lstItem != null)
                {
                    // The existing item is removed first, so the imported copy does not meet it. A
                    // failed import leaves the item deleted.
                    lstItem.Delete();
                }

                if (listItemTitle.IndexOf("/") >= 0)
                {
                    // A title with folders sets the parent to the containing folder.
                    // "Folder/Sub/doc.docx" appends "/Folder/Sub".
                    targetList = targetList + "/" + listItemTitle.Substring(0, listItemTitle.LastIndexOf("/"));
                }

                SPImportSettings settings = new SPImportSettings();
                settings.SiteUrl = site.Url;
                settings.WebUrl = subSite.Url;
                settings.FileLocation = fileLocation;
                settings.BaseFileName = fileName;
                settings.IncludeSecurity = SPIncludeSecurity.All;
                settings.UserInfoDateTime = SPImportUserInfoDateTimeOption.ImportAll;
                settings.UpdateVersions = SPUpdateVersions.Overwrite;
                settings.FileCompression = true;
                settings.RetainObjectIdentity = false;
                settings.CommandLineVerbose = false;
                settings.LogFilePath = logFilePath;
                using (SPImport import = new SPImport(settings))
                {
                    // The computed destination is traced before the import starts.
                    SeldaraTrace.Trace("RestoreListItem destination URL:", targetList);
                    // The item is placed under the list root or under the folder derived above.
                    restoreDestinationParentUrl = targetList;
                    import.Started += new EventHandler<SPDeploymentEventArgs>(OnImportStarted);
                    import.Run();
                }
                retStr = Utility.GetString("Success_Item_Imported");
                return retStr;
            }
            catch (Exception e)
            {
                SeldaraTrace.Trace("RestoreListItem Exception:", e);
                retStr = Utility.GetString("Error_Item_Imported_Exception") + e.Message + Utility.GetString("StackTrace") + e.StackTrace;
                retStr += " (" + targetList + "/" + listItemTitle + ")";
                return retStr;
            }
        }
        //----------------------------------------------------------------
        protected void OnImportStarted(object sender, SPDeploymentEventArgs e)
        {
            // Only the root objects of the package are redirected. Their descendants follow them
            // under the new parent.
            SPImportObjectCollection ImportObjects = e.RootObjects;
            // A package with no root objects leaves nothing to redirect.
            if (ImportObjects == null)
            {
                return;
            }
            foreach (SPImportObject importObject in ImportObjects)
            {
                // Every root object gets the same parent URL, the value the calling restore method
                // set just before Run.
                importObject.TargetParentUrl = restoreDestinationParentUrl;
            }
        }

        //----------------------------------------------------------------
        public String GetDLLVersion()
        {
            // Returns a constant string, independent of the farm's actual version reported by
            // getSharePointVersion.
            return "2013";
        }
    }
}
