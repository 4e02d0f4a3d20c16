/*
 * Declares a dual COM interface that connects to a database server and database given to its
 * initializer. The initializer also takes authentication, an export folder, domain, culture and
 * resource settings. Get methods list site collections, webs, lists, fields and items from that
 * database. Restore methods copy a chosen entity into a web application named by URL, and each
 * takes the chain of entities from the site collection down to that entity.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration.Backup;

namespace JalviNix
{
    [Guid("631F43FA-BDBB-47DA-9B0C-FCE3FCD90ED2")]
    [
        InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IUnattachedDatabaseConnect
    {
        String CheckWebApplicationExistance(String url);
        void Close(bool bDeleteDB);
        ListFieldEntity[] GetListFields(String siteCollection, String subSite, String list);
        ListItemEntity[] GetListItems(String siteCollectionRelativeURL, String subSiteRelativeURL, String listGuid);
        ListEntity[] GetLists(String webRelativeURL, String siteRelativeURL);
        SiteCollectionEntity[] GetSiteCollections();
        WebEntity[] GetWebs(String siteCollectionRelativeURL);
        /// <summary>
        /// The fixed DispId keeps this member's dispatch id stable for late-bound callers, as
        /// DispId 60041 does for setResourcePath on IController.
        /// </summary>
        [DispId(60040)]
        String InitializeUnattachedDatabaseConnect(String dbServer, String dbName, Boolean WinAuthentication, String userName, String pwd, String tempExportPath, string domainNm, bool domainType, string curtCultureNm, string resourcePath);
        /// <summary>
        /// Only the site, web and list restores take exportOnly; the item and field restores have
        /// no such flag.
        /// </summary>
        String RestoreFullList(ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, String webApplicationURL, bool overwrite, String fileLocation, String fileName, bool exportOnly);
        String RestoreListField(ListFieldEntity fieldEntity, ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, String webApplicationURL);
        String RestoreListItem(ListItemEntity listItemEntity, ListEntity listEntity, WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, String webApplicationURL, bool overwrite, String fileLocation, String fileName);
        String RestoreSite(SiteCollectionEntity siteCollectionEntity, String webApplicationURL, bool overwrite, String fileLocation, String fileName, bool exportOnly);
        String RestoreWeb(WebEntity webEntity, SiteCollectionEntity siteCollectionEntity, String webApplicationURL, bool overwrite, String fileLocation, String fileName, bool exportOnly);
    }
}
