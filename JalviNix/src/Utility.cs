/*
 * Provides the shared helpers: localized message lookup from a file-based resource set, Windows
 * logon and impersonation through advapi32, a status-code check, and lookups by display name for a
 * web application, site collection, web, list or list item in the local farm. Names are chained: a
 * site name carries the web application's host and port before its relative URL. The root site
 * collection's URL is shown as a placeholder that the real-URL helpers turn back into a slash.
 * ImpersonateValidUser and UndoImpersonation share the impersonation state in a static field and
 * must be called in that order.
 */
using System;
using System.Text;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Backup;
using System.Resources;
using System.Globalization;

namespace JalviNix
{
    [Guid("30600963-6C1D-4F8D-B050-D80424C9F6BF")]
    public class Utility
    {
        /// <summary>
        /// Logon type 2 requests an interactive logon, and provider 0 lets Windows choose the
        /// default logon provider.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// Holds the last impersonation started. It is null until the first success, and each
        /// successful ImpersonateValidUser replaces it rather than stacking a new one.
        /// </summary>
        private static WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// ANSI LogonUser returns nonzero on success and writes a token handle into phToken, which
        /// must later be closed with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(string lpszUserName,
       string lpszDomain,
       string lpszPassword,
       int dwLogonType,
       int dwLogonProvider,
       ref IntPtr phToken);

        /// <summary>
        /// Copies a primary token into an impersonation token that WindowsIdentity can impersonate;
        /// it returns nonzero on success.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken,
            int impersonationLevel,
            ref IntPtr hNewToken);

        /// <summary>
        /// Ends any impersonation on the calling thread, so the logon that follows starts from the
        /// process identity.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Placeholder used in display URLs for a site collection whose server-relative URL is a
        /// single slash. The display and real-URL helpers below convert between the two forms in
        /// both directions.
        /// </summary>
        private static String ROOT_SITE_NAME = "/_root_site_";
        private static String resourceName = "SeldaraRes";
        private static String curtCulture = "en";
        /// <summary>
        /// Static initializers run top to bottom, so curtCulture and resourceName must stay above
        /// culture and rm, which read them.
        /// </summary>
        private static System.Globalization.CultureInfo culture = CultureInfo.CreateSpecificCulture(curtCulture);
        /// <summary>
        /// The default loads SeldaraRes resources from the current working directory until
        /// setResourcePath is called.
        /// </summary>
        private static ResourceManager rm = ResourceManager.CreateFileBasedResourceManager(resourceName, @".\\", null);

        /// <summary>
        /// Both fields are static, so this changes the culture and resource folder for the whole
        /// process and for every later GetString call.
        /// </summary>
        public static void setResourcePath(string resourcePath, string curtCultureNm)
        {
            curtCulture = curtCultureNm;
            culture = System.Globalization.CultureInfo.CreateSpecificCulture(curtCulture);
            rm = ResourceManager.CreateFileBasedResourceManager(resourceName, resourcePath, null);
        }

        public static string GetString(string key)
        {
            // ResourceManager returns null for a key missing from the resources, so callers that
            // concatenate the result get empty text in that place.
            return rm.GetString(key, culture);
        }


        /// <summary>
        /// Logs on as the given account, turns the token into an impersonation token and
        /// impersonates it on the current thread. The context is stored in impersonationContext for
        /// UndoImpersonation.
        /// </summary>
        public static bool ImpersonateValidUser(String userName, String domain, String password)
        {
            IntPtr tokenHandle = new IntPtr(0);
            IntPtr dupeTokenHandle = new IntPtr(0);
            try
            {
                // This if has no braces but governs the whole logon block. If RevertToSelf fails,
                // no logon is tried and control falls through to the handle cleanup.
                if(RevertToSelf())
                if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE,
                                   LOGON32_PROVIDER_DEFAULT, ref tokenHandle) != 0)
                {
                    // Here the constant's value 2 serves as the impersonation level, which in
                    // SECURITY_IMPERSONATION_LEVEL means SecurityImpersonation.
                    if (DuplicateToken(tokenHandle, LOGON32_LOGON_INTERACTIVE, ref dupeTokenHandle) != 0)
                    {
                        WindowsIdentity newId = new WindowsIdentity(dupeTokenHandle);
                        impersonationContext = newId.Impersonate();
                        if (impersonationContext != null)
                        {
                            // The handles can be closed once impersonation has started, because
                            // the WindowsIdentity holds its own duplicate of the token.
                            CloseHandle(tokenHandle);
                            CloseHandle(dupeTokenHandle);
                            return true;
                        }
                    }
                }

                // Reached when any step failed; only the handles that were actually opened get
                // closed.
                if (tokenHandle != IntPtr.Zero)
                    CloseHandle(tokenHandle);

                if (dupeTokenHandle != IntPtr.Zero)
                    CloseHandle(dupeTokenHandle);
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("ImpersonateValidUser Exception:", ex);
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
            return false; // make it false on failure
        }

        public static void UndoImpersonation()
        {
            string success = string.Empty;
            try
            {
                // Throws when no impersonation was ever started, because the field is still null.
                // The catch records the message instead of passing the exception on.
                impersonationContext.Undo();
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("UndoImpersonation Exception:", ex);
                Controller.statusMessage = ex.Message + "\n" + Controller.statusMessage + "\n";
            }
        }

        /// <summary>
        /// Decides by the first character only. A 1 or 3 gives false, a 2 or 4 gives true, and any
        /// other character also gives true; for example, 3012 gives false and 2000 gives true. An
        /// empty or null string throws, and the exception is rethrown wrapped by SeldaraException.
        /// </summary>
        public static Boolean CheckErrCode(string errcode)
        {
            try
            {
                if (errcode[0] == '1' || errcode[0] == '3')
                {
                    return false;
                }
                else if (errcode[0] == '2' || errcode[0] == '4')
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                SeldaraTrace.Trace("CheckErrCode Exception:", ex);
                throw Utility.SeldaraException(ex);
            }
            return true;
        }


        public static String getListTitle(SPList list)
        {
            String retVal = list.Title;
            // A null or empty title falls back to the list's GUID as text, which
            // findLocalFarmWebList then compares against listTitle.
            if (retVal == null || retVal.Equals(""))
            {
                retVal = list.ID.ToString();
            }
            return retVal;
        }

        public static String getListItemTitle(SPListItem item)
        {
            // Uses the item name, or the numeric item ID as text when the name is null or empty.
            String retVal = item.Name;
            if (retVal == null || retVal.Equals(""))
            {
                retVal = item.ID.ToString();
            }
            return retVal;
        }

        public static String getListItemBackupName(SPListItem item)
        {
            String retVal = getListItemTitle(item);
            // Items under _catalogs keep their plain title.
            if (item.Url != null && !item.Url.StartsWith("_catalogs/"))
            {
                String relativeFolderURL = item.ParentList.RootFolder.Url;
                // For a list rooted at Shared Documents, an item at Shared Documents/Folder/a.docx
                // named a.docx gets Folder/a.docx, so items with the same name in different
                // folders stay distinct. An item directly in the root folder keeps its name.
                if (!item.Url.Equals(relativeFolderURL + "/" + retVal) && item.Url.StartsWith(relativeFolderURL + "/"))
                {
                    retVal = item.Url.Substring(relativeFolderURL.Length + 1);
                }
            }
            return retVal;
        }
        

        public static String getSiteDisplayURL(SPSite site)
        {
            String retVal = site.ServerRelativeUrl;
            // A site collection at a single slash is shown as /_root_site_.
            if (retVal.Equals("/"))
            {
                retVal = ROOT_SITE_NAME;
            }
            return retVal;
        }

        public static String getWebDisplayURL(SPWeb web)
        {
            // Webs in the root site collection get the placeholder in front of their own URL: /sub
            // becomes /_root_site_/sub, and the root web becomes /_root_site_/.
            if (web.Site.ServerRelativeUrl.Equals("/"))
            {
                return ROOT_SITE_NAME + web.ServerRelativeUrl;
            }
            return web.ServerRelativeUrl;
        }

        public static String getSiteRealURL(string siteDisplayURL)
        {
            String retVal = siteDisplayURL;
            // Any display URL that starts with the placeholder maps to the root, so a web display
            // URL such as /_root_site_/sub also becomes a single slash here.
            if (retVal.Equals(ROOT_SITE_NAME) || retVal.StartsWith(ROOT_SITE_NAME))
            {
                retVal = "/";
            }
            return retVal;
        }

        public static String getWebRealURL(string webDisplayURL)
        {
            String retVal = webDisplayURL;
            // Reverses getWebDisplayURL: /_root_site_/sub gives /sub, while /_root_site_/ and the
            // bare placeholder both give a single slash.
            if (retVal.Equals(ROOT_SITE_NAME))
            {
                retVal = "/";
            }
            else if (retVal.StartsWith(ROOT_SITE_NAME))
            {
                retVal = retVal.Substring(ROOT_SITE_NAME.Length);
            }
            return retVal;
        }


        public static SPWebApplication findLocalFarmWebApplication(String webApplicationName)
        {            
            foreach (SPService service in SPFarm.Local.Services)
            {
                if (service is SPWebService)
                {
                    foreach (SPWebApplication webApplication in ((SPWebService)service).WebApplications)
                    {
                        // Only the Default zone URL is compared, in host:port form such as
                        // portal:80. The first match is returned, and null when nothing matches.
                        Uri uri = webApplication.GetResponseUri(SPUrlZone.Default);
                        if ((uri.Host + ":" + uri.Port).Equals(webApplicationName))
                        {
                            return webApplication;
                        }                        
                    }
                }

            }
            return null;
        }
        
        public static SPSite findLocalFarmSite(String siteName)
        {
            String webApplicationName = siteName;
            // For portal:80/sites/hr, the part before the first slash (portal:80) picks the web
            // application, and /sites/hr becomes the site URL. portal:80/_root_site_ resolves to a
            // single slash.
            if (webApplicationName.IndexOf('/') >= 0)
            {
                webApplicationName = webApplicationName.Substring(0, webApplicationName.IndexOf('/'));
                siteName = siteName.Substring(siteName.IndexOf('/'));
            }
            siteName = getSiteRealURL(siteName);
                
            SPWebApplication webApp = findLocalFarmWebApplication(webApplicationName);
            if (webApp != null)
            {
                foreach (SPSite tempSite in webApp.Sites)
                {
                    // Exact, case-sensitive comparison against ServerRelativeUrl.
                    if (siteName.Equals(tempSite.ServerRelativeUrl))
                    {
                        return tempSite;
                    }                    
                }                
            }
            return null;
        }

        public static SPWeb findLocalFarmSiteWeb(String siteName, String webName)
        {
            SPSite site = findLocalFarmSite(siteName);
            webName = getWebRealURL(webName); 
            if (site != null)
            {
                // webName has already been converted from its display form, so it is compared
                // directly with each web's ServerRelativeUrl.
                foreach (SPWeb tempWeb in site.AllWebs)
                {
                    if (tempWeb.ServerRelativeUrl.Equals(webName))
                    {
                        return tempWeb;
                    }
                    // Each web opened by the enumeration but not matched is disposed right away.
                    // The matched web is returned open, and disposing it is left to the caller.
                    tempWeb.Dispose();
                }
            }
            return null;
        }

        public static SPList findLocalFarmWebList(String siteName, String webName, String listTitle)
        {
            SPWeb web = findLocalFarmSiteWeb(siteName, webName);
            if (web != null)
            {
                foreach (SPList tempList in web.Lists)
                {
                    // Returns the first list whose title, or GUID text for an untitled list,
                    // equals listTitle exactly.
                    if (getListTitle(tempList).Equals(listTitle))
                    {
                        return tempList;
                    }
                }
            }
            return null;
        }

        public static SPListItem findLocalFarmWebListItem(String siteName, String webName, String listTitle, String listItemTitle)
        {
            SPList list = findLocalFarmWebList(siteName, webName, listTitle);
            if (list != null)
            {
                // Items are matched by their backup name, which is the folder-relative path from
                // getListItemBackupName, not just their title.
                foreach (SPListItem tempItem in list.Items)
                {
                    if (getListItemBackupName(tempItem).Equals(listItemTitle))
                    {
                        return tempItem;
                    }
                }
            }
            return null;
        }

        public static System.Exception SeldaraException(System.Exception ex)
        {
            string type = ex.GetType().FullName;
            // The original exception is not kept as InnerException; its type, message and stack
            // trace survive only as text in the new message.
            return new System.Exception("Exception: " + type + ":" + ex.Message + "\n" + ex.StackTrace);
        }
        
    }
}
