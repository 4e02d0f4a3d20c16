/*
 * Declares a dual COM interface over the local SharePoint farm. Its getters walk the hierarchy
 * from web applications to site collections, webs, subsites, lists and list items, and each level
 * is keyed by the names of the levels above it. Backup and restore methods exist at site, web,
 * list and item level, and each restore takes the same names as its backup plus an overwrite flag.
 */
using System;
using System.Runtime.InteropServices;


namespace JalviNix
{
    [Guid("76D4068A-ABFA-4CD4-9855-94F42EBDB3A9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISharePointFarm
    {
        WebApplicationEntity[] getFarmWebServices();
        SiteCollectionEntity[] getFarmSiteCollections(String webAppName);
        WebEntity[] getFarmSiteWebs(String siteName);
        WebEntity[] getFarmSubsiteWebs(String siteName, String webName);
        ListEntity[] getFarmLists(String siteName, String webName);
        ListItemEntity[] getFarmListItems(String siteName, String webName, String listTitle);
        SharePointVersion getSharePointVersion();
        SharePointVersion getSharePointVersionFromRegistry();

        String getFarmSiteNameFromWebName(String webFullName);      
        string BackupSite(String siteName, String fileLocation, String fileName);
        string BackupWeb(String siteName, String webName, String fileLocation, String fileName);
        string BackupList(String siteName, String webName, String listTitle, String fileLocation, String fileName);
        string BackupListItem(String siteName, String webName, String listTitle, String listItemTitle, String fileLocation, String fileName);
        /// <summary>
        /// Takes the same pair as Utility.setResourcePath, which swaps the resource folder and
        /// culture used by every later Utility.GetString lookup.
        /// </summary>
        void setResourcePath(string resourcePath, string curtCultureNm);
        string RestoreSite(String siteName, String fileLocation, String fileName, bool overwrite);
        string RestoreSiteWeb(String siteName, String webName, String fileLocation, String fileName, bool overwrite);
        string RestoreFullList(String siteName, String webName, String listTitle, String fileLocation, String fileName, bool overwrite);
        string RestoreListItem(String siteName, String webName, String listTitle, String listItemTitle, String fileLocation, String fileName, bool overwrite);
        string GetDLLVersion();

        void setLogFilePath(string logFilePath);
    }
}
