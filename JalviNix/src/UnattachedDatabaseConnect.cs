/*
 * Opens a SharePoint content database that no farm web application has attached, lets a caller
 * browse its site collections, webs, lists, items and fields, and copies chosen objects from it
 * into a live web application. InitializeUnattachedDatabaseConnect must run first: it loads the
 * localized messages into rm and culture and stores the connection in the static unattachedDB,
 * which every browse and restore method reads and Close clears. Site, web, list and item restores
 * export from the unattached database to a file under the caller's folder and then restore or
 * import it at the live URL, while a field is copied straight onto the live list. Each restore
 * step returns a localized message, and checkErrCode judges its first character to decide whether
 * the next step may run.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.WebControls;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Diagnostics;
using System.Data;
using System.Threading;

namespace JalviNix
{
    /// <summary>
    /// Exposed to COM under a fixed class id and the prog id UnattachedDatabaseConnect;
    /// ClassInterfaceType.None means COM clients reach it only through the
    /// IUnattachedDatabaseConnect interface it implements, not through a generated class interface.
    /// </summary>
    [Guid("A51CD1BA-1E00-44C8-B3C9-D4874F953C5C"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("UnattachedDatabaseConnect")]
    public class UnattachedDatabaseConnect : IUnattachedDatabaseConnect
    {
        #region Members

        private const string EXPORT_FILENAME = "export.cmp";

        /// <summary>
        /// culture and rm are set by InitializeUnattachedDatabaseConnect and read by every method
        /// that builds a message, since rm looks strings up for culture; initialization therefore
        /// has to come before any call that returns a message.
        /// </summary>
        System.Globalization.CultureInfo culture;
        /// <summary>
        /// Static, so the culture name chosen by the last initialization is shared by every
        /// instance in the process, while culture itself stays per instance.
        /// </summary>
        static string curtCulture = String.Empty;
        System.Resources.ResourceManager rm;

        /// <summary>
        /// Static: the one opened unattached database is shared by all instances in the process, so
        /// a second InitializeUnattachedDatabaseConnect replaces it for everyone and Close on any
        /// instance clears it. Null means no connection; several methods check for null before use
        /// and then return null or a not-found message.
        /// </summary>
        static SPContentDatabase unattachedDB = null;

        /// <summary>
        /// Handed from the four-argument Import to OnImportStarted, which runs during import.Run;
        /// it is set just before the handler is attached, so each import that re-parents reads the
        /// URL of that same call.
        /// </summary>
        string restoreDestinationParentUrl;
        #endregion

        #region Check Err Code

        /// <summary>
        /// Treats a message as failed when its first character is '1' or '4' and as passed
        /// otherwise, so every localized message has to begin with a character that carries its
        /// outcome. A message starting with '4' returns false and stops the next restore step; one
        /// starting with any other character returns true. An empty or null message makes the index
        /// throw, which is traced and rethrown wrapped by Utility.SeldaraException.
        /// </summary>
        public bool checkErrCode(string errcode)
        {
            string retMsg = string.Empty;
            try
            {
                if (errcode[0] == '1' || errcode[0] == '4')
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("checkErrorCode exception: ", ex);
                throw Utility.SeldaraException(ex);
            }

            return true;

        }

        /// <summary>
        /// Win32 logon and token calls used by impersonateValidUser; LogonUserA binds the ANSI
        /// export, and the int-returning calls signal success with a nonzero value.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(String lpszUserName, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(
        IntPtr hToken,
        int impersonationLevel,
        ref IntPtr hNewToken);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Logon type and provider passed to LogonUserA, asking for an interactive logon through
        /// the default provider.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Set by impersonateValidUser when a domain account is impersonated, and undone and
        /// cleared by Close; it is per instance, unlike unattachedDB.
        /// </summary>
        WindowsImpersonationContext impersonationContext;
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(
String lpszUsername,
String lpszDomain,
String lpszPassword,
int dwLogonType,
int dwLogonProvider,
ref IntPtr phToken);

        /// <summary>
        /// Switches the calling thread to the given Windows account: it first drops any
        /// impersonation with RevertToSelf, logs the user on, duplicates the token, builds a
        /// WindowsIdentity from the duplicate and impersonates it, keeping the context in
        /// impersonationContext for Close to undo. Returns true only when every step succeeds; a
        /// failed step falls through to close whichever handles were opened and return false.
        /// Exceptions are traced and rethrown wrapped.
        /// </summary>
        private bool impersonateValidUser(String userName, string domain, String password)
        {
            WindowsIdentity tempWindowsIdentity;
            IntPtr token = IntPtr.Zero;
            IntPtr tokenDuplicate = IntPtr.Zero;

            try
            {
                if (RevertToSelf())
                {
                    if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE,
                        LOGON32_PROVIDER_DEFAULT, ref token) != 0)
                    {
                        // A failed duplication leaves the logon token open here; the cleanup after
                        // the if chain closes it.
                        if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                        {
                            tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                            impersonationContext = tempWindowsIdentity.Impersonate();
                            if (impersonationContext != null)
                            {
                                // Both raw handles are closed once impersonation is in place; only
                                // impersonationContext is kept, and undoImpersonation works from
                                // it alone.
                                CloseHandle(token);
                                CloseHandle(tokenDuplicate);
                                return true;
                            }
                        }
                    }
                }
                // Reached on any failed step; each handle is closed only if it was filled, so a
                // failed logon with both still IntPtr.Zero closes nothing.
                if (token != IntPtr.Zero)
                    CloseHandle(token);
                if (tokenDuplicate != IntPtr.Zero)
                    CloseHandle(tokenDuplicate);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("impersonateValidUser exception: ", ex);
                throw Utility.SeldaraException(ex);
            }
            return false;
        }

        /// <summary>
        /// Ends the impersonation begun by impersonateValidUser by undoing the saved context; Close
        /// calls it only when impersonationContext is set, and failures are traced and rethrown
        /// wrapped.
        /// </summary>
        private void undoImpersonation()
        {
            try
            {
                impersonationContext.Undo();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("undoImpersonation exception: ", ex);
                throw Utility.SeldaraException(ex);
            }
        }

        #endregion //Check Err Code

        #region Connect

        public string CheckWebApplicationExistance(string url)
        {
            string retMsg = string.Empty;
            try
            {
                using (SPSite spSite = new SPSite(url))
                {

                    if (spSite.WebApplication != null)
                    {
                        retMsg = spSite.WebApplication.GetResponseUri(SPUrlZone.Default).AbsoluteUri;
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckWebApplicationExistance exception: ", ex);
                retMsg = string.Empty;
            }
            return retMsg;
        }

        /// <summary>
        /// Checks messages, the export folder, the database settings and credentials in that order,
        /// each check overwriting retMsg, and connects only when the last surviving message passes
        /// checkErrCode; the returned string is the outcome of the final step reached. resourcePath
        /// holds the SeldaraRes resource files and tempExportPath is created if missing. With
        /// Windows authentication and domainType true the thread first impersonates userName in
        /// domainNm, and that impersonation stays in force until Close.
        /// </summary>
        public string InitializeUnattachedDatabaseConnect(string dbServer, string dbName, bool WinAuthentication, string userName, string pwd, string tempExportPath, string domainNm, bool domainType, string curtCultureNm, string resourcePath)
        {
            string retMsg = string.Empty;

            try
            {
                // culture is taken from the thread and then replaced by the caller's culture name;
                // CreateSpecificCulture turns a neutral name such as fr into a specific culture
                // such as fr-FR.
                culture = System.Globalization.CultureInfo.CurrentCulture;
                curtCulture = curtCultureNm;
                culture = System.Globalization.CultureInfo.CreateSpecificCulture(curtCulture);
                string fileBaseName = "SeldaraRes";

                // Localised messages are read from SeldaraRes resource files under resourcePath
                // for the culture chosen by the caller.
                rm = System.Resources.ResourceManager.CreateFileBasedResourceManager(fileBaseName, resourcePath, null);

                // An empty path gives Error_No_Path and an existing folder gives
                // Success_File_Path_OK; a missing one is created and reported with
                // Info_No_Path_Found or, if creation throws, with Error_No_Temp_Path followed by
                // the exception message.
                if (tempExportPath == string.Empty)
                {
                    retMsg = rm.GetString("Error_No_Path", culture);
                }
                else
                {
                    if (Directory.Exists(tempExportPath))
                    {
                        retMsg = rm.GetString("Success_File_Path_OK", culture);
                    }
                    else
                    {
                        try
                        {
                            Directory.CreateDirectory(tempExportPath);
                            retMsg = rm.GetString("Info_No_Path_Found", culture);
                        }
                        catch (Exception ee)
                        {
                            retMsg = rm.GetString("Error_No_Temp_Path", culture) + ee.Message;
                        }
                    }
                }

                // The database checks run after the path check and overwrite its message only on
                // failure, so with a valid server, name and credentials retMsg still holds the
                // path message when checkErrCode runs. For example, with an existing folder and
                // every check passing, retMsg is Success_File_Path_OK and the connection is
                // attempted; a path message that starts with '1' or '4' blocks the connection even
                // when the database settings are valid.
                if (dbServer.Trim() == string.Empty)
                {
                    retMsg = rm.GetString("Error_No_DB", culture);
                }
                else if (dbName.Trim() == string.Empty)
                {
                    retMsg = rm.GetString("Error_No_DB_Name", culture);
                }
                else
                {
                    // With Windows authentication the credentials are used only when domainType is
                    // true, to impersonate that account so the connection below runs as it;
                    // otherwise the connection uses the current identity and userName and pwd are
                    // not read.
                    if (WinAuthentication)
                    {
                        if (domainType == true && impersonateValidUser(userName, domainNm, pwd) == false)
                        {
                            retMsg = rm.GetString("Error_User_UnAuth", culture);
                        }


                    }
                    else if (!WinAuthentication)
                    {
                        // SQL authentication needs both a non-blank user name and password; the
                        // user name is checked first, so when both are blank the message is
                        // Error_User_Name_SqlAuth.
                        if (userName.Trim() == string.Empty)
                        {
                            retMsg = rm.GetString("Error_User_Name_SqlAuth", culture);
                        }
                        else if (pwd.Trim() == string.Empty)
                        {
                            retMsg = rm.GetString("Error_User_Pwd_SqlAuth", culture);
                        }

                    }
                }

                // Connects only when the surviving message passes checkErrCode; otherwise that
                // message is returned unchanged and unattachedDB keeps whatever it held before.
                if (checkErrCode(retMsg))
                {
                    try
                    {
                        string connectionString = string.Empty;

                        if (WinAuthentication)
                        {
                            // The trimmed server and database name go into a first builder,
                            // SPDatabase.GenerateConnectionStringForProvisioning turns it into the
                            // builder SharePoint uses, and the catalog and integrated security are
                            // set again on that result before CreateUnattachedContentDatabase
                            // opens the database into the static field.
                            connectionString = new SqlConnectionStringBuilder { DataSource = dbServer.Trim(), InitialCatalog = dbName.Trim(), IntegratedSecurity = true }.ConnectionString;
                            SqlConnectionStringBuilder connectionStringBuilder = SPDatabase.GenerateConnectionStringForProvisioning(new SqlConnectionStringBuilder { ConnectionString = connectionString });
                            connectionStringBuilder.InitialCatalog = dbName;
                            connectionStringBuilder.IntegratedSecurity = true;
                            unattachedDB = SPContentDatabase.CreateUnattachedContentDatabase(connectionStringBuilder);

                            retMsg = rm.GetString("Success_DB_Connected", culture);
                        }
                        else if (!WinAuthentication)
                        {
                            // The SQL authentication path carries userName and pwd in the
                            // connection string and, unlike the Windows path, does not set
                            // integrated security on the generated builder.
                            connectionString = new SqlConnectionStringBuilder { DataSource = dbServer.Trim(), InitialCatalog = dbName, UserID = userName, Password = pwd }.ConnectionString;
                            SqlConnectionStringBuilder connectionStringBuilder = SPDatabase.GenerateConnectionStringForProvisioning(new SqlConnectionStringBuilder { ConnectionString = connectionString });
                            connectionStringBuilder.InitialCatalog = dbName;
                            unattachedDB = SPContentDatabase.CreateUnattachedContentDatabase(connectionStringBuilder);

                            retMsg = rm.GetString("Success_DB_Connected", culture);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A connection failure yields Error_Exception plus the exception message,
                        // which can still be tested with checkErrCode.
                        SeldaraTrace.Trace("InitializeUnattachedDatabaseConnect exception: ", ex);
                        retMsg = rm.GetString("Error_Exception", culture) + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("InitializeUnattachedDatabaseConnect exception: ", ex);
                // Any other failure returns Error_Msg with the full exception text and stack
                // trace, joined by the StackTrace label; the other methods build their failure
                // messages the same way.
                retMsg = rm.GetString("Error_Msg", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }
            return retMsg;

        }

        #endregion // Connect

        #region GET Informaion From Unattached Database

        /// <summary>
        /// Lists the unattached database's site collections as absolute and server-relative URLs,
        /// reading them under RunWithElevatedPrivileges. The array is sized from CurrentSiteCount
        /// and filled in Sites enumeration order; it stays null when no database is open or the
        /// count is zero, and errors are traced and rethrown wrapped. The server-relative URLs
        /// returned here are the keys GetWebs, GetLists and the restore methods use to find a site
        /// collection again.
        /// </summary>
        public SiteCollectionEntity[] GetSiteCollections()
        {
            SiteCollectionEntity[] siteCollectionEntityList = null;

            try
            {
                // The delegate fills the captured local, so the array it builds is what the method
                // returns after RunWithElevatedPrivileges comes back.
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (unattachedDB != null)
                    {
                        if (unattachedDB.CurrentSiteCount > 0)
                        {
                            siteCollectionEntityList = new SiteCollectionEntity[unattachedDB.CurrentSiteCount];//available collection
                            int index = 0;

                            foreach (SPSite siteCollec in unattachedDB.Sites)
                            {
                                SiteCollectionEntity siteCollectionEntity = new SiteCollectionEntity();
                                siteCollectionEntity.SiteCollectionURL = siteCollec.Url;
                                siteCollectionEntity.SiteCollectionRelativeURL = siteCollec.ServerRelativeUrl.ToString();
                                siteCollectionEntityList[index] = siteCollectionEntity;
                                index++;
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetSiteCollections exception: ", ex);
                throw Utility.SeldaraException(ex);
            }


            return siteCollectionEntityList;
        }


        /// <summary>
        /// Returns one entry per web in the matched site collection's AllWebs, with its title,
        /// server-relative URL and absolute URL, read under elevated privileges. Returns null when
        /// no database is open, no site collection matches, or it has no webs; errors are traced
        /// and rethrown wrapped. Passing /sites/a returns the top web of that site collection and
        /// every web below it.
        /// </summary>
        public WebEntity[] GetWebs(string siteCollectionRelativeURL)
        {
            WebEntity[] websList = null;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (unattachedDB != null)
                    {
                        SPSite siteCollectionObject = null;
                        foreach (SPSite siteCollec in unattachedDB.Sites)
                        {
                            // Matching uses ordinal, case-sensitive string equality, so the URL
                            // has to be passed exactly as GetSiteCollections returned it.
                            if (siteCollec.ServerRelativeUrl == siteCollectionRelativeURL)
                            {
                                siteCollectionObject = siteCollec;
                                break;
                            }
                        }
                        if (siteCollectionObject != null)
                        {
                            SPWebCollection subSites = siteCollectionObject.AllWebs;
                            if (subSites.Count > 0)
                            {
                                websList = new WebEntity[subSites.Count];
                                int index = 0;
                                foreach (SPWeb subSite in subSites)
                                {
                                    WebEntity webEntity = new WebEntity();
                                    webEntity.WebName = subSite.Title;
                                    webEntity.WebRelativeURL = subSite.ServerRelativeUrl.ToString();
                                    webEntity.WebURL = subSite.Url;
                                    websList[index] = webEntity;
                                    index++;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetWebs: Exception: ", ex);
                throw Utility.SeldaraException(ex);
            }
            return websList;
        }

        /// <summary>
        /// Returns each list's id and title from one web of the matched site collection, or null
        /// when no database is open, nothing matches or the web has no lists. The ListGuid strings
        /// returned here are what GetListItems and GetListFields parse back with new Guid.
        /// </summary>
        public ListEntity[] GetLists(string webRelativeURL, string siteRelativeURL)
        {
            ListEntity[] lists = null;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    if (unattachedDB != null)
                    {
                        SPSite siteCollectionObject = null;
                        foreach (SPSite siteCollec in unattachedDB.Sites)
                        {
                            if (siteCollec.ServerRelativeUrl == siteRelativeURL)
                            {
                                siteCollectionObject = siteCollec;
                                break;
                            }
                        }
                        if (siteCollectionObject != null)
                        {
                            // The empty string selects AllWebs[0] instead of matching a URL; any
                            // other value has to equal a web's ServerRelativeUrl exactly.
                            if (webRelativeURL == string.Empty)
                            {
                                SPListCollection spLists = siteCollectionObject.AllWebs[0].Lists;
                                if (spLists.Count > 0)
                                {
                                    lists = new ListEntity[spLists.Count];
                                    int index = 0;
                                    foreach (SPList list in spLists)
                                    {
                                        ListEntity listEntity = new ListEntity();
                                        listEntity.ListGuid = list.ID.ToString();
                                        listEntity.listTitle = list.Title;
                                        lists[index] = listEntity;
                                        index++;
                                    }
                                }
                            }
                            else
                            {
                                SPWeb searchedWeb = null;
                                foreach (SPWeb webObject in siteCollectionObject.AllWebs)
                                {
                                    if (webObject.ServerRelativeUrl == webRelativeURL)
                                    {
                                        searchedWeb = webObject;
                                        break;
                                    }
                                }
                                if (searchedWeb != null)
                                {
                                    SPListCollection spLists = searchedWeb.Lists;
                                    if (spLists.Count > 0)
                                    {
                                        lists = new ListEntity[spLists.Count];
                                        int index = 0;
                                        foreach (SPList list in spLists)
                                        {
                                            ListEntity listEntity = new ListEntity();
                                            listEntity.ListGuid = list.ID.ToString();
                                            listEntity.listTitle = list.Title;
                                            lists[index] = listEntity;
                                            index++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetLists exception: ", ex);
                throw Utility.SeldaraException(ex);
            }
            return lists;
        }

        /// <summary>
        /// Collects every item of one list, including items inside folders, by paging through
        /// SPQuery results under elevated privileges. Unlike the other getters it returns an empty
        /// array, not null, when nothing is found, and an item is still added when reading one of
        /// its properties fails, leaving that property at its default.
        /// </summary>
        public ListItemEntity[] GetListItems(string siteCollectionRelativeURL, string subSiteRelativeURL, string listGuid)
        {
            SeldaraTrace.Trace("GetListItems: siteCollectionRelativeURL=", siteCollectionRelativeURL, ",subSiteRelativeURL=", subSiteRelativeURL, ",listGUID=", listGuid);
            List<ListItemEntity> listItemEntities = new List<ListItemEntity>();
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    // Site, web and list are taken by indexer: the site collection by its
                    // server-relative URL, the web by its relative URL and the list by the id
                    // parsed from listGuid; a malformed id makes new Guid throw a FormatException,
                    // which the outer catch wraps.
                    SPSite site = unattachedDB.Sites[siteCollectionRelativeURL];
                    if (site == null)
                    {
                        SeldaraTrace.Trace("GetListItems cannot find site:" + site.Url);
                        return;
                    }
                    SPWeb web = site.AllWebs[subSiteRelativeURL];
                    if (web == null)
                    {
                        SeldaraTrace.Trace("GetListItems cannot find web:" + web.Url);
                        return;
                    }
                    SPList list = web.Lists[new Guid(listGuid)];
                    if (web == null)
                    {
                        SeldaraTrace.Trace("GetListItems cannot find list:" + listGuid);
                        return;
                    }

                    // RowLimit caps each page at 2000 rows and the Recursive scope makes the query
                    // descend into folders; each page's ListItemCollectionPosition is copied into
                    // the query so the next GetItems call resumes after it. For 4500 items the
                    // loop reads pages of 2000, 2000 and 500, and stops when the last page returns
                    // no position.
                    SPQuery query = new SPQuery();
                    query.RowLimit = 2000;
                    query.ViewAttributes = "Scope='Recursive'";

                    do
                    {
                        SPListItemCollection listItems = list.GetItems(query);
                        if (listItems == null)
                        {
                            SeldaraTrace.Trace("GetListItems get list items failed!");
                            return;
                        }
                        SeldaraTrace.Trace("GetListItems list item count:" + listItems.Count);

                        // An empty page ends paging even if a position was returned with it.
                        if (listItems.Count == 0)
                        {
                            break;
                        }

                        foreach (SPListItem listItem in listItems)
                        {
                            ListItemEntity listItemObject = new ListItemEntity();
                            try
                            {
                                Guid itemGuid = listItem.UniqueId;
                                listItemObject.ListItemGUID = listItem.UniqueId.ToString();
                            }
                            catch (Exception e)
                            {
                                SeldaraTrace.Trace("GetListItems get item GUID exception:", e);
                            }

                            try
                            {
                                // listName receives the item's Url and listItemTitle its Name, not
                                // the title of the list.
                                listItemObject.listName = listItem.Url;
                                listItemObject.listItemTitle = listItem.Name;
                            }
                            catch (Exception e)
                            {
                                SeldaraTrace.Trace("GetListItems get item name exception:", e);
                            }

                            try
                            {
                                // Modified is stored as a Windows file time from
                                // DateTime.ToFileTime, a UTC count of 100-nanosecond intervals
                                // since 1601 that treats the value as local time unless it is UTC;
                                // a missing value is stored as 0, so 0 means no date.
                                object modifiedDate = listItem["Modified"];
                                if (modifiedDate != null)
                                {
                                    listItemObject.listItemModifiedDate = ((DateTime)modifiedDate).ToFileTime();
                                }
                                else
                                {
                                    listItemObject.listItemModifiedDate = 0;
                                }
                            }
                            catch (Exception e)
                            {
                                SeldaraTrace.Trace("GetListItems get item modified time exception:", e);
                            }

                            try
                            {
                                // Editor is kept as the string form of the raw field value; a null
                                // value becomes an empty string.
                                object modifiedBy = listItem["Editor"];
                                if (modifiedBy != null)
                                {
                                    listItemObject.ListItemModifiedBy = modifiedBy.ToString();
                                }
                                else
                                {
                                    listItemObject.ListItemModifiedBy = "";

                                }
                            }
                            catch (Exception e)
                            {
                                SeldaraTrace.Trace("GetListItems get item modified user exception:", e);
                            }

                            listItemEntities.Add(listItemObject);
                        }
                        query.ListItemCollectionPosition = listItems.ListItemCollectionPosition;
                    } while (query.ListItemCollectionPosition != null);
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetListItems Exception: ", ex);
                throw Utility.SeldaraException(ex);
            }

            return listItemEntities.ToArray();

        }
        /// <summary>
        /// Returns id, internal name and title of every field of the list reached through chained
        /// indexers by site URL, web URL and list id, under elevated privileges. The array is sized
        /// to the field count and filled in collection order; a list with no fields leaves it null.
        /// A missing site, web or list makes the chain throw, and the exception is traced and
        /// rethrown wrapped. The field ids returned here are what RestoreListField parses.
        /// </summary>
        public ListFieldEntity[] GetListFields(string siteCollection, string subSite, string list)
        {
            ListFieldEntity[] fields = null;

            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    SPFieldCollection spFields = unattachedDB.Sites[siteCollection].AllWebs[subSite].Lists[new Guid(list)].Fields;
                    if (spFields.Count > 0)
                    {
                        fields = new ListFieldEntity[spFields.Count];
                    }
                    int index = 0;
                    foreach (SPField spField in spFields)
                    {
                        ListFieldEntity field = new ListFieldEntity();
                        field.ListFieldGuid = spField.Id.ToString();
                        field.ListFieldInternalName = spField.InternalName;
                        field.ListFieldTitle = spField.Title;
                        fields[index] = field;
                        index++;
                    }

                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("GetListFields exception: ", ex);
                throw Utility.SeldaraException(ex);
            }
            return fields;
        }

        #endregion //GET Informaion From Unattached Database

        #region RESTORE

        /// <summary>
        /// Copies one field definition from a list in the unattached database onto the list with
        /// the same id in the live web, with no export or import. It opens the live site from the
        /// web application URL, finds the web and the list, then under elevated privileges reads
        /// the field from the unattached copy and adds it when the live list lacks a field with
        /// that id. The return value is the last message set, so a failed lookup's message is
        /// returned when the later steps are skipped.
        /// </summary>
        public string RestoreListField(ListFieldEntity fieldEntity, ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, string webApplicationURL)
        {
            string success = string.Empty;
            try
            {
                if (webApplicationURL.EndsWith("/"))
                {
                    webApplicationURL = webApplicationURL.Substring(0, webApplicationURL.Length - 1);
                }
                string siteUrl = string.Empty;
                if (siteCollectionEntity.SiteCollectionRelativeURL.StartsWith("/"))
                {
                    siteUrl = webApplicationURL + siteCollectionEntity.SiteCollectionRelativeURL;
                }
                else
                {
                    siteUrl = webApplicationURL + "/" + siteCollectionEntity.SiteCollectionRelativeURL;
                }
                string webUrl = string.Empty;
                if (webEntity.WebRelativeURL.StartsWith("/"))
                {
                    webUrl = webApplicationURL + webEntity.WebRelativeURL;
                }
                else
                {
                    webUrl = webApplicationURL + "/" + webEntity.WebRelativeURL;
                }

                // The live SPSite is disposed when the using block ends; the web and list read
                // from it are used only inside the block.
                using (SPSite spSite = new SPSite(siteUrl))
                {
                    if (spSite != null)
                    {
                        SPWebCollection webCollection = spSite.AllWebs;
                        if (webCollection != null && webCollection.Count > 0)
                        {
                            SPWeb web = null;
                            try
                            {

                                // A web lookup that throws leaves web null with the error message
                                // in success; the later steps are skipped and that message is
                                // returned.
                                web = spSite.AllWebs[webEntity.WebRelativeURL];
                                success = rm.GetString("Info_Web_Ref_UNDB", culture);
                            }
                            catch (Exception ex)
                            {
                                success = rm.GetString("Error_List_Exported_Exception", culture);
                            }

                            if (web != null)
                            {
                                SPList list = null;
                                try
                                {
                                    // The live list is found by the id the list has in the
                                    // unattached database, so this restore reaches only a live
                                    // list that kept that id.
                                    list = web.Lists.GetList(new Guid(listEntity.ListGuid), true);
                                    success = rm.GetString("Info_List_Ref_UNDB", culture);
                                }
                                catch (Exception ex)
                                {
                                    success = rm.GetString("Error_List_Not_Found", culture) + ex.Message;
                                }

                                if (list != null)
                                {
                                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                                    {

                                        // Inside the elevated delegate the calling account is
                                        // first given a row in the unattached site's user table,
                                        // unless it is already a site admin there, and the field
                                        // is then read from the same web and list of the
                                        // unattached copy and matched on its id.
                                        SPSite site = unattachedDB.Sites[siteCollectionEntity.SiteCollectionRelativeURL];
                                        AddCurrentUserToSite(unattachedDB, site);

                                        SPField field = site.AllWebs[webEntity.WebRelativeURL].Lists[new Guid(listEntity.ListGuid)].Fields[new Guid(fieldEntity.ListFieldGuid)];
                                        // A field whose id the live list already has is left alone
                                        // and reported as Info_Field_Belongs_To_List; otherwise it
                                        // is added, the list is updated and Update is called on
                                        // the live site's content database.
                                        if (!list.Fields.Contains(field.Id))
                                        {
                                            list.Fields.Add(field);
                                            list.Update();
                                            spSite.ContentDatabase.Update();
                                            success = rm.GetString("Success_Field_Restored", culture);
                                        }
                                        else
                                        {
                                            success = rm.GetString("Info_Field_Belongs_To_List", culture);
                                        }

                                    });

                                }
                                else
                                {
                                    success = rm.GetString("Error_List_DoesNot_Exist", culture);
                                }
                            }
                        }
                    }
                    else
                    {
                        success = rm.GetString("Error_Full_List_Restore", culture);
                    }
                }

            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreListField exception: ", ex);
                success = rm.GetString("Error_Restore_List_Field_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }

            return success;
        }
        /// <summary>
        /// Restores a whole site collection from the unattached database into the live web
        /// application by backing it up to fileLocation\fileName and restoring that file at the
        /// same relative URL. An existing live site collection is replaced only when overwrite is
        /// true; otherwise Info_Site_Collection_Overwrite is returned. With exportOnly true the
        /// backup file is left for the caller and nothing is restored.
        /// </summary>
        public string RestoreSite(SiteCollectionEntity siteCollectionEntity, string webApplicationURL, bool overwrite, string fileLocation, string fileName, bool exportOnly)
        {
            string success = string.Empty;
            try
            {
                if (webApplicationURL.EndsWith("/"))
                {
                    webApplicationURL = webApplicationURL.Substring(0, webApplicationURL.Length - 1);
                }
                StringBuilder siteUrl = new StringBuilder();
                if (webApplicationURL.EndsWith("/"))
                {
                    siteUrl.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                }
                else
                {
                    siteUrl.Append(webApplicationURL);
                }
                siteUrl.Append("/");
                if (siteCollectionEntity.SiteCollectionRelativeURL.StartsWith("/"))
                {
                    siteUrl.Append(siteCollectionEntity.SiteCollectionRelativeURL.Substring(1, siteCollectionEntity.SiteCollectionRelativeURL.Length - 1));
                }
                else
                {
                    siteUrl.Append(siteCollectionEntity.SiteCollectionRelativeURL);
                }
                SPSite siteCollection = null;
                try
                {
                    // If constructing the SPSite throws, siteCollection stays null, the not-found
                    // message is set and the method treats the URL as having no live site
                    // collection.
                    siteCollection = new SPSite(siteUrl.ToString());
                    success = rm.GetString("Success_Site_Found", culture);
                }
                catch (Exception ex)
                {
                    success = rm.GetString("Error_Site_Collection_Not_Found", culture) + ex.Message;
                }
                if (unattachedDB != null)
                {
                    if (siteCollection != null)
                    {
                        if (overwrite)
                        {
                            // Backup writes the unattached site collection to the file first, and
                            // only a passing message lets the live web application be touched.
                            success = Backup(siteCollectionEntity.SiteCollectionRelativeURL, unattachedDB, fileLocation, fileName);
                            if (checkErrCode(success))
                            {
                                SPWebApplication webApplication = null;
                                foreach (SPWebApplication tempWebApplication in SPWebService.ContentService.WebApplications)
                                {
                                    string tempWebappURL = tempWebApplication.GetResponseUri(SPUrlZone.Default).AbsoluteUri;
                                    if (tempWebappURL.EndsWith("/"))
                                    {
                                        tempWebappURL = tempWebappURL.Substring(0, tempWebappURL.Length - 1);
                                    }
                                    if (webApplicationURL == tempWebappURL)
                                    {
                                        webApplication = tempWebApplication;
                                        break;
                                    }
                                }
                                if (webApplication != null)
                                {
                                    SPSiteCollection siteCollections = webApplication.Sites;
                                    // When the web application records deleted site collections at
                                    // this relative URL, the first is deleted and the job named
                                    // job-site-deletion is run; the thread then waits a fixed 45
                                    // seconds before going on, and if no job has that name there
                                    // is no wait.
                                    SPDeletedSiteCollection result = webApplication.GetDeletedSites(siteCollectionEntity.SiteCollectionRelativeURL);
                                    if (result != null && result.Count > 0)
                                    {
                                        result[0].Delete();
                                        foreach (SPJobDefinition jobDef in webApplication.JobDefinitions)
                                        {
                                            if (jobDef.Name == "job-site-deletion")
                                            {
                                                jobDef.RunNow();
                                                Thread.Sleep(45000);
                                                break;
                                            }
                                        }

                                    }
                                    if (exportOnly)
                                    {
                                        success = rm.GetString("Success_Site_Collection_Exported", culture);
                                    }
                                    else
                                    {
                                        // Restore is called with overwrite true, so a site
                                        // collection already at siteUrl is replaced by the backup.
                                        success = Restore(siteCollections, siteUrl.ToString(), fileLocation, fileName, true);
                                    }
                                }
                                else
                                {
                                    success = rm.GetString("Error_Web_App_Not_Found", culture);
                                }

                            }
                        }
                        else
                        {
                            // The live site collection exists and overwrite is false, so no backup
                            // is made.
                            success = rm.GetString("Info_Site_Collection_Overwrite", culture);
                        }

                    }
                    else
                    {
                        // With no live site collection the same backup, deleted-site cleanup and
                        // restore sequence runs without needing overwrite.
                        success = Backup(siteCollectionEntity.SiteCollectionRelativeURL, unattachedDB, fileLocation, fileName);
                        if (checkErrCode(success))
                        {
                            SPWebApplication webApplication = null;
                            foreach (SPWebApplication tempWebApplication in SPWebService.ContentService.WebApplications)
                            {
                                string tempWebappURL = tempWebApplication.GetResponseUri(SPUrlZone.Default).AbsoluteUri;
                                if (tempWebappURL.EndsWith("/"))
                                {
                                    tempWebappURL = tempWebappURL.Substring(0, tempWebappURL.Length - 1);
                                }
                                if (webApplicationURL == tempWebappURL)
                                {
                                    webApplication = tempWebApplication;
                                    break;
                                }
                            }
                            if (webApplication != null)
                            {
                                SPSiteCollection siteCollections = webApplication.Sites;
                                SPDeletedSiteCollection result = webApplication.GetDeletedSites(siteCollectionEntity.SiteCollectionRelativeURL);
                                if (result != null && result.Count > 0)
                                {
                                    result[0].Delete();
                                    foreach (SPJobDefinition jobDef in webApplication.JobDefinitions)
                                    {
                                        if (jobDef.Name == "job-site-deletion")
                                        {
                                            jobDef.RunNow();
                                            Thread.Sleep(45000);
                                            break;
                                        }
                                    }
                                }
                                if (exportOnly)
                                {
                                    success = rm.GetString("Success_Site_Collection_Exported", culture);
                                }
                                else
                                {
                                    success = Restore(siteCollections, siteUrl.ToString(), fileLocation, fileName, true);
                                }
                            }
                            else
                            {
                                success = rm.GetString("Error_Web_App_Not_Found", culture);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when no unattached database is open; no backup is attempted.
                    success = rm.GetString("Error_Site_Collection_DoesNot_Exist", culture);
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreSite exception: ", ex);
                success = rm.GetString("Error_Site_Restore_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }
            return success;
        }
        /// <summary>
        /// Restores one web and everything beneath it by exporting it from the unattached database
        /// to fileLocation under fileName and importing that package at the web's URL in the live
        /// site collection. A web missing from the live site is exported and imported whatever
        /// overwrite says; an existing one only when overwrite is true, otherwise
        /// Info_Site_Exists_Overwrite is returned. exportOnly stops after the export.
        /// </summary>
        public string RestoreWeb(WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, string webApplicationURL, bool overwrite, string fileLocation, string fileName, bool exportOnly)
        {
            string success = string.Empty;
            try
            {
                StringBuilder siteUrl = new StringBuilder();
                if (webApplicationURL.EndsWith("/"))
                {
                    siteUrl.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                }
                else
                {
                    siteUrl.Append(webApplicationURL);
                }
                siteUrl.Append("/");
                if (siteCollectionEntity.SiteCollectionRelativeURL.StartsWith("/"))
                {
                    siteUrl.Append(siteCollectionEntity.SiteCollectionRelativeURL.Substring(1, siteCollectionEntity.SiteCollectionRelativeURL.Length - 1));
                }
                else
                {
                    siteUrl.Append(siteCollectionEntity.SiteCollectionRelativeURL);
                }

                StringBuilder subSiteUrl = new StringBuilder();
                if (webApplicationURL.EndsWith("/"))
                {
                    subSiteUrl.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                }
                else
                {
                    subSiteUrl.Append(webApplicationURL);
                }
                subSiteUrl.Append("/");
                if (webEntity.WebRelativeURL.StartsWith("/"))
                {
                    subSiteUrl.Append(webEntity.WebRelativeURL.Substring(1, webEntity.WebRelativeURL.Length - 1));
                }
                else
                {
                    subSiteUrl.Append(webEntity.WebRelativeURL);
                }

                // The live site collection is disposed when the block ends; if it cannot be opened
                // the constructor throws and the outer catch returns Error_Restore_Web_Exception
                // with details.
                using (SPSite siteCollection = new SPSite(siteUrl.ToString()))
                {
                    if (siteCollection != null)
                    {
                        SPWebCollection subSiteCollection = siteCollection.AllWebs;
                        if (subSiteCollection != null && subSiteCollection.Count > 0)
                        {
                            SPWeb subSite = null;
                            try
                            {
                                // A lookup that throws ArgumentException leaves subSite null with
                                // a not-found message, which the export result below then
                                // replaces; other exceptions go to the outer catch.
                                subSite = siteCollection.AllWebs[webEntity.WebRelativeURL];
                            }
                            catch (ArgumentException ex)
                            {
                                success = rm.GetString("Error_SubSite_Not_Found", culture) + ex.Message;
                            }
                            if (unattachedDB != null)
                            {
                                if (subSite == null)
                                {
                                    success = ExportWeb(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, unattachedDB, fileLocation, fileName);
                                    if (checkErrCode(success))
                                    {
                                        if (exportOnly)
                                        {
                                            success = rm.GetString("Success_Site_Exported", culture);
                                        }
                                        else
                                        {
                                            // Import targets the full URL of the web being
                                            // restored, built from the live web application and
                                            // the web's relative URL.
                                            success = Import(subSiteUrl.ToString(), fileLocation, fileName);
                                        }

                                    }
                                }
                                else
                                {
                                    if (overwrite)
                                    {
                                        success = ExportWeb(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, unattachedDB, fileLocation, fileName);
                                        if (checkErrCode(success))
                                        {
                                            if (exportOnly)
                                            {
                                                success = rm.GetString("Success_Site_Exported", culture);
                                            }
                                            else
                                            {
                                                success = Import(subSiteUrl.ToString(), fileLocation, fileName);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        success = rm.GetString("Info_Site_Exists_Overwrite", culture);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        success = rm.GetString("Error_Site_Colletion_Restore", culture);
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreWeb exception: ", ex);
                success = rm.GetString("Error_Restore_Web_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }


            return success;
        }
        /// <summary>
        /// Restores one list, matched by title, from the unattached database into the same web of
        /// the live site by exporting it and importing at its URL; overwrite and exportOnly work as
        /// in RestoreWeb.
        /// </summary>
        public string RestoreFullList(ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, string webApplicationURL, bool overwrite, string fileLocation, string fileName, bool exportOnly)
        {
            string success = string.Empty;
            try
            {
                if (webApplicationURL.EndsWith("/"))
                {
                    webApplicationURL = webApplicationURL.Substring(0, webApplicationURL.Length - 1);
                }
                string siteUrl = webApplicationURL + siteCollectionEntity.SiteCollectionRelativeURL;
                string subSiteUrl = webApplicationURL + webEntity.WebRelativeURL;

                using (SPSite siteCollection = new SPSite(siteUrl))
                {
                    if (siteCollection != null)
                    {
                        SPWebCollection subSiteCollection = siteCollection.AllWebs;
                        if (subSiteCollection != null && subSiteCollection.Count > 0)
                        {
                            SPList list = null;
                            try
                            {
                                // Any failure in the live web lookup or the list lookup by title
                                // is caught and leaves list null, which sends the method down the
                                // export and import path as if the list were missing.
                                list = siteCollection.AllWebs[webEntity.WebRelativeURL].Lists[listEntity.listTitle];
                            }
                            catch (Exception ex)
                            {
                                success = rm.GetString("Error_List_Not_Found", culture) + ex.Message;
                            }
                            if (unattachedDB != null)
                            {
                                if (list == null)//export and import
                                {
                                    // A list the live web lacks is exported and imported whatever overwrite says.
                                    success = ExportList(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, listEntity.listTitle, unattachedDB, fileLocation, fileName);
                                    if (checkErrCode(success))
                                    {
                                        StringBuilder listURL = new StringBuilder();
                                        if (webApplicationURL.EndsWith("/"))
                                        {
                                            listURL.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                                        }
                                        else
                                        {
                                            listURL.Append(webApplicationURL);
                                        }
                                        listURL.Append("/");
                                        SPSecurity.RunWithElevatedPrivileges(delegate ()
                                        {
                                            SPList tempList = unattachedDB.Sites[siteCollectionEntity.SiteCollectionRelativeURL].AllWebs[webEntity.WebRelativeURL].Lists[listEntity.listTitle];
                                            if (tempList.ParentWebUrl.StartsWith("/"))
                                            {
                                                listURL.Append(tempList.ParentWebUrl.Substring(1, tempList.ParentWebUrl.Length - 1));
                                            }
                                            else
                                            {
                                                listURL.Append(tempList.ParentWebUrl);
                                            }
                                            listURL.Append("/");
                                            listURL.Append(tempList.RootFolder.Url);
                                        });
                                        if (exportOnly)
                                        {
                                            success = rm.GetString("Success_List_Exported", culture);
                                        }
                                        else
                                        {
                                            success = Import(listURL.ToString(), fileLocation, fileName);
                                        }
                                    }
                                }
                                else
                                {
                                    if (overwrite)
                                    {
                                        success = ExportList(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, listEntity.listTitle, unattachedDB, fileLocation, fileName);
                                        if (checkErrCode(success))
                                        {
                                            StringBuilder listURL = new StringBuilder();
                                            if (webApplicationURL.EndsWith("/"))
                                            {
                                                listURL.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                                            }
                                            else
                                            {
                                                listURL.Append(webApplicationURL);
                                            }
                                            listURL.Append("/");
                                            // Same URL construction as the missing-list branch,
                                            // used only when overwrite allows replacing the live
                                            // list.
                                            SPSecurity.RunWithElevatedPrivileges(delegate ()
                                            {
                                                SPList tempList = unattachedDB.Sites[siteCollectionEntity.SiteCollectionRelativeURL].AllWebs[webEntity.WebRelativeURL].Lists[listEntity.listTitle];
                                                if (tempList.ParentWebUrl.StartsWith("/"))
                                                {
                                                    listURL.Append(tempList.ParentWebUrl.Substring(1, tempList.ParentWebUrl.Length - 1));
                                                }
                                                else
                                                {
                                                    listURL.Append(tempList.ParentWebUrl);
                                                }
                                                listURL.Append("/");
                                                listURL.Append(tempList.RootFolder.Url);
                                            });
                                            if (exportOnly)
                                            {
                                                success = rm.GetString("Success_List_Exported", culture);
                                            }
                                            else
                                            {
                                                success = Import(listURL.ToString(), fileLocation, fileName);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        success = rm.GetString("Info_List_Exist_Overwrite", culture);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        success = rm.GetString("Error_Full_List_Restore", culture);
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreFullList exception: ", ex);
                success = rm.GetString("Error_Restore_Full_List_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }


            return success;
        }
        /// <summary>
        /// Restores one list item or document, matched by UniqueId in a list matched by title, by
        /// exporting it from the unattached database and importing it under its parent folder in
        /// the live list. A missing item is imported straight away; an existing one, when overwrite
        /// is true, is deleted from the live list first, matched by UniqueId or else by name;
        /// otherwise Info_List_Item_Exists_Overwrite is returned. This method has no exportOnly
        /// option.
        /// </summary>
        public string RestoreListItem(ListItemEntity listItemEntity, ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, string webApplicationURL, bool overwrite, string fileLocation, string fileName)
        {
            string success = string.Empty;
            try
            {
                if (webApplicationURL.EndsWith("/"))
                {
                    webApplicationURL = webApplicationURL.Substring(0, webApplicationURL.Length - 1);
                }
                string siteUrl = string.Empty;
                if (siteCollectionEntity.SiteCollectionRelativeURL.StartsWith("/"))
                {
                    siteUrl = webApplicationURL + siteCollectionEntity.SiteCollectionRelativeURL;
                }
                else
                {
                    siteUrl = webApplicationURL + "/" + siteCollectionEntity.SiteCollectionRelativeURL;
                }
                string webUrl = string.Empty;
                if (webEntity.WebRelativeURL.StartsWith("/"))
                {
                    webUrl = webApplicationURL + webEntity.WebRelativeURL;
                }
                else
                {
                    webUrl = webApplicationURL + "/" + webEntity.WebRelativeURL;
                }

                // URL building matches RestoreListField: one trailing slash dropped and a slash
                // inserted only where the relative URL lacks one.
                using (SPSite spSite = new SPSite(siteUrl))
                {
                    if (spSite != null)
                    {
                        SPWebCollection webCollection = spSite.AllWebs;
                        if (webCollection != null && webCollection.Count > 0)
                        {
                            SPWeb web = null;
                            try
                            {

                                web = spSite.AllWebs[webEntity.WebRelativeURL];
                                success = rm.GetString("Info_Web_Ref_UNDB", culture);
                            }
                            catch (Exception ex)
                            {
                                success = rm.GetString("Error_List_Exported_Exception", culture);
                            }

                            if (web != null)
                            {
                                SPList list = null;
                                SPListItem listItem = null;
                                try
                                {
                                    // The live list is matched by title here, not by id as in
                                    // RestoreListField.
                                    list = web.Lists[listEntity.listTitle];
                                    success = rm.GetString("Info_List_Ref_UNDB", culture);
                                }
                                catch (Exception ex)
                                {
                                    success = rm.GetString("Error_Req_List_Not_Found", culture) + ex.Message;
                                }

                                if (list != null)
                                {
                                    try
                                    {
                                        // A malformed id and an item the live list lacks both end
                                        // as null here and lead to the missing-item path.
                                        Guid ppid = new Guid(listItemEntity.ListItemGUID);
                                        listItem = list.Items[ppid];
                                    }
                                    catch (Exception ex)
                                    {
                                        listItem = null;
                                    }
                                }

                                // success now holds the last lookup message, and only when it
                                // passes checkErrCode does the restore go on to export.
                                if (checkErrCode(success))
                                {
                                    if (unattachedDB != null)
                                    {
                                        SeldaraTrace.Trace("Restore List Item:", listItemEntity.listName);
                                        if (listItem == null)
                                        {
                                            SeldaraTrace.Trace("badListItem == null");
                                            success = ExportListItem(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, listEntity.listTitle, listItemEntity.ListItemGUID.ToString(), unattachedDB, fileLocation, fileName);
                                            SeldaraTrace.Trace("ExportListItem: " + success);
                                            if (checkErrCode(success))
                                            {
                                                StringBuilder listItemURL = new StringBuilder();
                                                if (webApplicationURL.EndsWith("/"))
                                                {
                                                    listItemURL.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                                                }
                                                else
                                                {
                                                    listItemURL.Append(webApplicationURL);
                                                }

                                                if (!listItemURL.ToString().EndsWith("/"))
                                                {
                                                    listItemURL.Append("/");
                                                }

                                                SeldaraTrace.Trace("listItemURL: " + listItemURL);

                                                SPSecurity.RunWithElevatedPrivileges(delegate ()
                                                {
                                                    // The item is read again from the unattached
                                                    // database by the same UniqueId the export used.
                                                    SPListItem tempListItem = unattachedDB.Sites[siteCollectionEntity.SiteCollectionRelativeURL].AllWebs[webEntity.WebRelativeURL].Lists[listEntity.listTitle].Items[new Guid(listItemEntity.ListItemGUID.ToString())];
                                                    if (tempListItem.ParentList.ParentWebUrl.StartsWith("/"))
                                                    {
                                                        listItemURL.Append(tempListItem.ParentList.ParentWebUrl.Substring(1, tempListItem.ParentList.ParentWebUrl.Length - 1));
                                                    }
                                                    else
                                                    {
                                                        listItemURL.Append(tempListItem.ParentList.ParentWebUrl);
                                                    }

                                                    if (!listItemURL.ToString().EndsWith("/"))
                                                    {
                                                        listItemURL.Append("/");
                                                    }

                                                    SeldaraTrace.Trace("listItemURL: " + listItemURL);

                                                    if (tempListItem.Url.StartsWith("/"))
                                                    {
                                                        listItemURL.Append(tempListItem.Url.Substring(1, tempListItem.Url.Length - 1));
                                                    }
                                                    else
                                                    {
                                                        listItemURL.Append(tempListItem.Url);
                                                    }
                                                    SeldaraTrace.Trace("listItemURL: " + listItemURL);
                                                });
                                                string destinationParentUrl = listItemURL.ToString();
                                                destinationParentUrl = destinationParentUrl.Substring(0, destinationParentUrl.LastIndexOf("/"));
                                                success = Import(listItemURL.ToString(), fileLocation, fileName, destinationParentUrl);
                                            }
                                        }
                                        else
                                        {
                                            SeldaraTrace.Trace("badListItem != null");
                                            if (overwrite)
                                            {
                                                SeldaraTrace.Trace("overwrite!");
                                                success = ExportListItem(siteCollectionEntity.SiteCollectionRelativeURL, webEntity.WebRelativeURL, listEntity.listTitle, listItemEntity.ListItemGUID.ToString(), unattachedDB, fileLocation, fileName);
                                                SeldaraTrace.Trace("ExportListItem: " + success);
                                                if (checkErrCode(success))
                                                {
                                                    StringBuilder listItemURL = new StringBuilder();
                                                    if (webApplicationURL.EndsWith("/"))
                                                    {
                                                        listItemURL.Append(webApplicationURL.Substring(0, webApplicationURL.Length - 1));
                                                    }
                                                    else
                                                    {
                                                        listItemURL.Append(webApplicationURL);
                                                    }

                                                    if (!listItemURL.ToString().EndsWith("/"))
                                                    {
                                                        listItemURL.Append("/");
                                                    }

                                                    SeldaraTrace.Trace("listItemURL: " + listItemURL);

                                                    // The unattached item's UniqueId and Name are
                                                    // captured inside the delegate so the matching live
                                                    // copy can be found and deleted before import.
                                                    Guid goodListItemGuid = Guid.Empty;
                                                    string goodListItemName = null;
                                                    SPSecurity.RunWithElevatedPrivileges(delegate ()
                                                    {
                                                        SPListItem tempListItem = unattachedDB.Sites[siteCollectionEntity.SiteCollectionRelativeURL].AllWebs[webEntity.WebRelativeURL].Lists[listEntity.listTitle].Items[new Guid(listItemEntity.ListItemGUID.ToString())];
                                                        if (tempListItem.ParentList.ParentWebUrl.StartsWith("/"))
                                                        {
                                                            listItemURL.Append(tempListItem.ParentList.ParentWebUrl.Substring(1, tempListItem.ParentList.ParentWebUrl.Length - 1));
                                                        }
                                                        else
                                                        {
                                                            listItemURL.Append(tempListItem.ParentList.ParentWebUrl);
                                                        }

                                                        if (!listItemURL.ToString().EndsWith("/"))
                                                        {
                                                            listItemURL.Append("/");
                                                        }
                                                        SeldaraTrace.Trace("listItemURL: " + listItemURL);

                                                        if (tempListItem.Url.StartsWith("/"))
                                                        {
                                                            listItemURL.Append(tempListItem.Url.Substring(1, tempListItem.Url.Length - 1));
                                                        }
                                                        else
                                                        {
                                                            listItemURL.Append(tempListItem.Url);
                                                        }
                                                        SeldaraTrace.Trace("listItemURL: " + listItemURL);

                                                        goodListItemGuid = tempListItem.UniqueId;
                                                        goodListItemName = tempListItem.Name;

                                                    });
                                                    bool deletedItem = false;

                                                    {
                                                        // The first live item with the same UniqueId is
                                                        // deleted; only when none matches is the first item
                                                        // with the same non-empty name deleted, so at most
                                                        // one live item is removed. Each scan reads
                                                        // list.Items by index from zero and stops at the
                                                        // first match.
                                                        for (int i = 0; i < list.Items.Count; i++)
                                                        {
                                                            if (list.Items[i].UniqueId.Equals(goodListItemGuid))
                                                            {
                                                                SeldaraTrace.Trace("delete old item based on GUID.");
                                                                list.Items[i].Delete();
                                                                deletedItem = true;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    {
                                                        if (!deletedItem && goodListItemName != null && goodListItemName.Length > 0)
                                                        {
                                                            for (int i = 0; i < list.Items.Count; i++)
                                                            {
                                                                if (goodListItemName.Equals(list.Items[i].Name))
                                                                {
                                                                    SeldaraTrace.Trace("delete old item based on name:" + goodListItemName);
                                                                    list.Items[i].Delete();
                                                                    deletedItem = true;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // The parent folder URL is cut at the last slash as
                                                    // in the missing-item branch.
                                                    string destinationParentUrl = listItemURL.ToString();
                                                    destinationParentUrl = destinationParentUrl.Substring(0, destinationParentUrl.LastIndexOf("/"));

                                                    success = Import(listItemURL.ToString(), fileLocation, fileName, destinationParentUrl);
                                                }
                                            }
                                            else
                                            {
                                                success = rm.GetString("Info_List_Item_Exists_Overwrite", culture);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached when no unattached database is open; nothing is
                                        // exported.
                                        success = rm.GetString("Error_List_Item_Ref_UNDB", culture);
                                    }
                                }
                            }
                            else
                            {
                                success = rm.GetString("Error_List_Exported_Exception", culture);
                            }
                        }
                        else
                        {
                            success = rm.GetString("Error_List_Exported_Exception", culture);
                        }
                    }
                    else
                    {
                        success = rm.GetString("Error_List_Collection", culture);
                    }
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("RestoreListItem exception: ", ex);
                success = rm.GetString("Error_Restore_List_Item2_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }

            return success;
        }
        #region Helper Methods

        /// <summary>
        /// Writes rows for the current Windows account straight into the UserInfo table of the
        /// unattached database, marking it an active site admin of the given site (tp_SiteAdmin 1,
        /// tp_IsActive 1). Nothing is written when the root web already reports the user as site
        /// admin. The login is the calling thread's Windows identity name, and every call shown
        /// here runs inside a RunWithElevatedPrivileges delegate. The site id is compared as an
        /// upper-case GUID string.
        /// </summary>
        private void AddCurrentUserToSite(SPContentDatabase unattachedContentDatabase, SPSite site)
        {
            if (site.RootWeb.UserIsSiteAdmin)
            {
                return;
            }
            string siteId = site.ID.ToString().ToUpper();
            string user = WindowsIdentity.GetCurrent().Name;
            using (SqlConnection dbconn = new SqlConnection(unattachedContentDatabase.DatabaseConnectionString))
            {
                dbconn.Open();
                // The first statement, when the login already has a row for this site, refreshes
                // tp_SystemID from SUSER_SID; its UPDATE filters only on the login, so that
                // account's rows for every site in the table get the new value.
                SqlCommand dbcomm = new SqlCommand("IF EXISTS (SELECT * FROM UserInfo WHERE tp_Login=@login AND tp_SiteID=@siteId)  UPDATE UserInfo SET tp_SystemID=SUSER_SID(@login) WHERE tp_Login=@login", dbconn);
                dbcomm.Parameters.AddWithValue("@login", user);
                dbcomm.Parameters.AddWithValue("@siteId", siteId);
                dbcomm.ExecuteNonQuery();
                dbcomm.Dispose();
                // The second statement covers a login known in other sites but not this one: it
                // inserts a row for this site reusing the largest tp_ID among that login's rows,
                // so the account keeps one id across sites. For a login whose only row has tp_ID 7
                // in another site, the new row also gets 7.
                SqlCommand dbcomm2 = new SqlCommand("IF  (EXISTS (SELECT * FROM UserInfo WHERE tp_Login=@login)      AND NOT EXISTS (SELECT * FROM UserInfo WHERE tp_Login=@login AND tp_SiteID=@siteId))  INSERT INTO UserInfo(tp_SiteID,tp_ID,tp_DomainGroup,tp_SystemID,tp_Deleted,tp_SiteAdmin,tp_IsActive,tp_Login,tp_Title,tp_Email,tp_Notes,tp_Flags)  SELECT @siteId,MAX(tp_ID),0,SUSER_SID(@login),0,1,1,@login,@login,'','',0  FROM UserInfo   WHERE tp_Login=@login", dbconn);
                dbcomm2.Parameters.AddWithValue("@login", user);
                dbcomm2.Parameters.AddWithValue("@siteId", siteId);
                dbcomm2.ExecuteNonQuery();
                dbcomm2.Dispose();
                // The third statement covers a login absent from the table: it inserts one more
                // than the largest tp_ID below 1073741823, so with ids 1 to 12 in use the new row
                // gets 13. Run in this order at most one insert happens, since once the second
                // statement inserts, the login exists and the third's condition fails.
                SqlCommand dbcomm3 = new SqlCommand("IF NOT EXISTS (SELECT * FROM UserInfo WHERE tp_Login=@login)   INSERT INTO UserInfo(tp_SiteID,tp_ID,tp_DomainGroup,tp_SystemID,tp_Deleted,tp_SiteAdmin,tp_IsActive,tp_Login,tp_Title,tp_Email,tp_Notes,tp_Flags)  SELECT @siteId,MAX(tp_ID)+1,0,SUSER_SID(@login),0,1,1,@login,@login,'','',0  FROM UserInfo WHERE tp_ID<1073741823", dbconn);
                dbcomm3.Parameters.AddWithValue("@login", user);
                dbcomm3.Parameters.AddWithValue("@siteId", site.ID.ToString().ToUpper());
                dbcomm3.ExecuteNonQuery();
                dbcomm3.Dispose();
                dbconn.Close();
            }
        }

        /// <summary>
        /// Backs up one unattached site collection, found by relative URL, to fileLocation and
        /// fileName joined by a backslash, overwriting any existing file, after giving the current
        /// account a row in it; it runs elevated and reports failure as a message, not an
        /// exception. RestoreSite restores from the same path.
        /// </summary>
        private string Backup(string siteRelativeURL, SPContentDatabase unattachedContentDatabase, string fileLocation, string fileName)
        {
            string success = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {

                    SPSite siteCollection = unattachedDB.Sites[siteRelativeURL];
                    AddCurrentUserToSite(unattachedContentDatabase, siteCollection);
                    unattachedDB.Sites.Backup(siteCollection.Url, fileLocation + "\\" + fileName, true);
                    success = rm.GetString("Success_Site_Collection_Backup", culture);
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Backup exception: ", ex);
                success = rm.GetString("Error_Backup_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }
            return success;
        }

        /// <summary>
        /// Exports one web of the unattached database with all its descendants, versions and
        /// security into a compressed package named fileName in fileLocation, reading through
        /// UnattachedContentDatabase rather than a live site. Dependencies are included. Import
        /// later reads the package with the same location, name and compression setting.
        /// </summary>
        private string ExportWeb(string siteRelativeURL, string webRelativeURL, SPContentDatabase unattachedContentDatabase, string fileLocation, string fileName)
        {
            string success = string.Empty;
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    SPWeb subSite = unattachedDB.Sites[siteRelativeURL].AllWebs[webRelativeURL];
                    AddCurrentUserToSite(unattachedContentDatabase, subSite.Site);
                    SPExportObject subSiteExportObject = new SPExportObject();
                    subSiteExportObject.Type = SPDeploymentObjectType.Web;
                    subSiteExportObject.Url = subSite.Url;
                    // IncludeDescendants All carries every web, list and item below this web into
                    // the package.
                    subSiteExportObject.IncludeDescendants = SPIncludeDescendants.All;
                    SPExportSettings exportSettings = new SPExportSettings();
                    exportSettings.UnattachedContentDatabase = unattachedContentDatabase;
                    exportSettings.SiteUrl = subSite.Site.Url;
                    exportSettings.FileLocation = fileLocation;
                    exportSettings.BaseFileName = fileName;
                    exportSettings.ExportObjects.Add(subSiteExportObject);
                    exportSettings.IncludeVersions = SPIncludeVersions.All;
                    exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                    // ExportAll takes the full content rather than changes, and
                    // OverwriteExistingDataFile lets a repeat export with the same fileName
                    // replace the earlier package.
                    exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                    exportSettings.FileCompression = true;
                    exportSettings.ExcludeDependencies = false;
                    exportSettings.ExportFrontEndFileStreams = true;
                    exportSettings.OverwriteExistingDataFile = true;
                    exportSettings.LogExportObjectsTable = true;
                    using (SPExport export = new SPExport(exportSettings))
                    {
                        export.Run();
                    }
                    success = rm.GetString("Success_SubSite_Exported", culture);
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ExportWeb exception: ", ex);
                success = rm.GetString("Error_SubSite_Export_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }


            return success;
        }

        /// <summary>
        /// Exports one list, found by title, the same way ExportWeb exports a web. Checked-out
        /// files are checked in before the export and checked out again afterwards with their saved
        /// checkout type.
        /// </summary>
        private string ExportList(string siteRelativeURL, string webRelativeURL, string listTitle, SPContentDatabase unattachedContentDatabase, string fileLocation, string fileName)
        {
            string success = string.Empty;
            try
            {

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {

                    SPWeb subSite = unattachedDB.Sites[siteRelativeURL].AllWebs[webRelativeURL];
                    SPList curList = subSite.Lists[listTitle];
                    AddCurrentUserToSite(unattachedContentDatabase, subSite.Site);
                    SPExportObject listExportObject = new SPExportObject();
                    listExportObject.Type = SPDeploymentObjectType.List;
                    // The list is addressed by its server-relative parent web URL plus its root
                    // folder URL, for example /sites/a/team/Lists/Tasks.
                    listExportObject.Url = curList.ParentWebUrl + "/" + curList.RootFolder.Url;
                    listExportObject.IncludeDescendants = SPIncludeDescendants.All;
                    SPExportSettings exportSettings = new SPExportSettings();
                    exportSettings.UnattachedContentDatabase = unattachedContentDatabase;
                    exportSettings.SiteUrl = curList.RootFolder.ParentWeb.Site.Url;
                    exportSettings.FileLocation = fileLocation;
                    exportSettings.BaseFileName = fileName;
                    exportSettings.ExportObjects.Add(listExportObject);
                    exportSettings.IncludeVersions = SPIncludeVersions.All;
                    exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                    exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                    exportSettings.FileCompression = true;
                    exportSettings.ExcludeDependencies = false;
                    exportSettings.ExportFrontEndFileStreams = true;
                    exportSettings.OverwriteExistingDataFile = true;
                    exportSettings.LogExportObjectsTable = true;

                    // Saved checkout state is paired with items by position, so both loops rely on
                    // Items enumerating in the same order before and after the export; the guard
                    // keeps the index within the arrays if the count has grown. checkedUser holds
                    // the checkout date as a long date string, which is passed back as the second
                    // argument of CheckOut.
                    SPFile.SPCheckOutType[] fileCheckOut = new SPFile.SPCheckOutType[subSite.Lists[listTitle].Items.Count];
                    string[] checkedUser = new string[subSite.Lists[listTitle].Items.Count];
                    int i = 0;
                    foreach (SPListItem item in subSite.Lists[listTitle].Items)
                    {
                        if (i >= subSite.Lists[listTitle].Items.Count)
                        {
                            break;
                        }

                        fileCheckOut[i] = item.File.CheckOutType;
                        if (fileCheckOut[i] != SPFile.SPCheckOutType.None)
                        {
                            checkedUser[i] = item.File.CheckedOutDate.ToLongDateString();
                            // The check-in comment records the temporary check-in in the file's
                            // history.
                            item.File.CheckIn("Temporary check-in to allow export");
                        }
                        i++;
                    }


                    using (SPExport export = new SPExport(exportSettings))
                    {
                        export.Run();
                    }

                    i = 0;
                    foreach (SPListItem item in subSite.Lists[listTitle].Items)
                    {
                        if (i >= subSite.Lists[listTitle].Items.Count)
                        {
                            break;
                        }
                        if (fileCheckOut[i] != SPFile.SPCheckOutType.None)
                        {
                            item.File.CheckOut(fileCheckOut[i], checkedUser[i]);
                        }
                        i++;
                    }

                    success = rm.GetString("Success_List_Exported", culture);
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ExportList exception: ", ex);
                success = rm.GetString("Error_List_Exported_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }


            return success;
        }

        /// <summary>
        /// Exports a single item, found by UniqueId in a list found by title, with the same
        /// settings ExportList uses. If the item's file is checked out, it is checked in for the
        /// export and checked out again with the saved type and date string.
        /// </summary>
        private string ExportListItem(string siteRelativeURL, string webRelativeURL, string listTitle, string listItemGUID, SPContentDatabase unattachedContentDatabase, string fileLocation, string fileName)
        {
            string success = string.Empty;
            try
            {

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    SPWeb subSite = unattachedDB.Sites[siteRelativeURL].AllWebs[webRelativeURL];
                    SPListItem exportListItem = subSite.Lists[listTitle].Items[new Guid(listItemGUID)];
                    AddCurrentUserToSite(unattachedContentDatabase, subSite.Site);
                    SPExportObject exportObject = new SPExportObject();
                    exportObject.Type = SPDeploymentObjectType.ListItem;
                    exportObject.Url = exportListItem.Web.Url + "/" + exportListItem.Url;
                    exportObject.IncludeDescendants = SPIncludeDescendants.All;
                    SPExportSettings exportSettings = new SPExportSettings();
                    exportSettings.UnattachedContentDatabase = unattachedContentDatabase;
                    exportSettings.SiteUrl = exportListItem.ParentList.RootFolder.ParentWeb.Site.Url;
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


                    // Checkout state is read before the check-in, and the file is checked out
                    // again only when it had been checked out.
                    SPFile.SPCheckOutType fileCheckOut = exportListItem.File.CheckOutType;
                    string user = "";
                    if (fileCheckOut != SPFile.SPCheckOutType.None)
                    {
                        user = exportListItem.File.CheckedOutDate.ToLongDateString();
                        exportListItem.File.CheckIn("Temporary check-in to allow export");
                    }


                    using (SPExport export = new SPExport(exportSettings))
                    {
                        export.Run();
                    }

                    if (fileCheckOut != SPFile.SPCheckOutType.None)
                    {
                        exportListItem.File.CheckOut(fileCheckOut, user);
                    }


                    success = rm.GetString("Success_List_Item_Exported", culture);
                });
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ExportListItem exception: ", ex);
                success = rm.GetString("Error_Restore_List_Item_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }

            return success;
        }

        /// <summary>
        /// Import with no re-parenting: the empty parent URL keeps OnImportStarted from being
        /// attached.
        /// </summary>
        private string Import(string destinationURL, string fileLocation, string fileName)
        {
            return Import(destinationURL, fileLocation, fileName, "");
        }

        /// <summary>
        /// Imports the package fileName from fileLocation at destinationURL with security, authors
        /// and dates, overwriting existing versions. RetainObjectIdentity false lets imported
        /// objects take new identities and be placed under a new parent. A non-empty
        /// destinationParentURL is stored in restoreDestinationParentUrl and OnImportStarted moves
        /// the root objects under it; the SPImport is disposed after Run, so the handler lives only
        /// for this import. Failures return a message.
        /// </summary>
        private string Import(string destinationURL, string fileLocation, string fileName, string destinationParentURL)
        {

            SeldaraTrace.Trace("Import: " + destinationURL + ", fileLocation: " + fileLocation + ", FileName:" + fileName + ", destinationParentURL:" + destinationParentURL);
            string success = string.Empty;
            try
            {

                SPImportSettings importSettings = new SPImportSettings();
                importSettings.SiteUrl = destinationURL;
                importSettings.FileLocation = fileLocation;
                importSettings.BaseFileName = fileName;
                importSettings.IncludeSecurity = SPIncludeSecurity.All;
                importSettings.UserInfoDateTime = SPImportUserInfoDateTimeOption.ImportAll;
                importSettings.UpdateVersions = SPUpdateVersions.Overwrite;
                importSettings.FileCompression = true;
                importSettings.RetainObjectIdentity = false;
                importSettings.CommandLineVerbose = false;
                using (SPImport import = new SPImport(importSettings))
                {
                    if (destinationParentURL != null && destinationParentURL != "")
                    {
                        restoreDestinationParentUrl = destinationParentURL;
                        import.Started += this.OnImportStarted;
                    }
                    import.Run();
                }
                success = rm.GetString("Success_Item_Imported", culture);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Import exception: ", ex);
                success = rm.GetString("Error_Item_Imported_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }

            return success;
        }

        /// <summary>
        /// Runs when an import starts and sets TargetParentUrl of each root object in the package
        /// to restoreDestinationParentUrl, so a single exported item lands in the folder computed
        /// by RestoreListItem; a null root collection leaves the import unchanged.
        /// </summary>
        protected void OnImportStarted(object sender, SPDeploymentEventArgs e)
        {
            SPImportObjectCollection ico = e.RootObjects;
            if (ico == null)
            {
                return;
            }
            foreach (SPImportObject io in ico)
            {
                io.TargetParentUrl = restoreDestinationParentUrl;
            }
        }

        /// <summary>
        /// Restores the backup file at fileLocation\fileName as a site collection at destinationURL
        /// in the given collection, replacing one already there when overwrite is true; a failure
        /// becomes a message.
        /// </summary>
        private string Restore(SPSiteCollection sites, string destinationURL, string fileLocation, string fileName, bool overwrite)
        {
            string success = string.Empty;
            try
            {
                sites.Restore(destinationURL, fileLocation + "\\" + fileName, overwrite);
                success = rm.GetString("Success_Site_Collection_Restored", culture);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("Restore exception: ", ex);
                success = rm.GetString("Error_Site_Collection_Restored_Exception", culture) + ex.ToString() + rm.GetString("StackTrace", culture) + ex.StackTrace;
            }

            return success;

        }
        #endregion

        #endregion //RESTORE

        #region Close
        /// <summary>
        /// Ends the shared connection: with bDeleteDB true, Unprovision is called on the unattached
        /// database first, and then the static unattachedDB is cleared, which ends the connection
        /// for every instance in the process. A second call finds both fields null and does
        /// nothing.
        /// </summary>
        public void Close(bool bDeleteDB)
        {
            if (bDeleteDB && unattachedDB != null)
            {
                unattachedDB.Unprovision();
            }
            unattachedDB = null;
            // A domain account impersonated for the connection is given up with it.
            if (impersonationContext != null)
            {
                undoImpersonation();
                impersonationContext = null;
            }
        } // Close()

        #endregion // Close

    }
}
