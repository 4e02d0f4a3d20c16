/*
 * Tests SharePointFarm's listing, backup and restore calls against the copied farm file. Targets
 * are addressed as host:port plus a relative path, and the root site collection appears under the
 * _root_site_ placeholder. Backup and restore return a status string whose first character is the
 * code, which the tests check with StartsWith. A missing target comes back as its error text
 * followed by the target path in parentheses.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JalviNix;
using Microsoft.SharePoint;
using Microsoft.Win32;
using Xunit;

public class SharePointFarmTests : FarmTest
{
    /// <summary>
    /// The root site collection of the port 80 web application, written the way the listing calls
    /// return it.
    /// </summary>
    private const string ROOT = "portal:80/_root_site_";
    private readonly SharePointFarm farm = new SharePointFarm();

    /// <summary>
    /// A new SPSite is created on every access, so no site object is shared between assertions.
    /// </summary>
    private static SPList Documents { get { return new SPSite("http://portal/").RootWeb.Lists["Documents"]; } }

    [Fact]
    public void WebApplicationsAreListedWithTheirDefaultUrls()
    {
        WebApplicationEntity app = farm.getFarmWebServices().Single(a => a.Name == "SharePoint - 80");
        Assert.Equal("http://portal/", app.Url);
        Assert.Equal("portal", app.Host);
        Assert.Equal(80, app.Port);
    }

    [Fact]
    public void SiteCollectionsShowTheRootSiteUnderItsPlaceholder()
    {
        // The root collection "/" is listed as "/_root_site_". A port with no web application
        // gives an empty list.
        Assert.Equal(new[] { "/_root_site_", "/sites/projects" }, farm.getFarmSiteCollections("portal:80").Select(s => s.SiteCollectionRelativeURL));
        Assert.Empty(farm.getFarmSiteCollections("portal:8080"));
    }

    [Fact]
    public void WebsAndSubsitesAreListed()
    {
        Assert.Equal("/_root_site_/hr", farm.getFarmSiteWebs(ROOT).Single().WebRelativeURL);
        WebEntity team = farm.getFarmSubsiteWebs(ROOT, "/_root_site_/hr").Single();
        Assert.Equal("HR Team", team.WebName);
        Assert.Equal("http://portal/hr/team", team.WebURL);
    }

    [Fact]
    public void ListsAndItemsAreListedWithBackupNames()
    {
        Assert.Equal("Documents", farm.getFarmLists(ROOT, "/_root_site_").Single().ListTitle);
        ListItemEntity[] items = farm.getFarmListItems(ROOT, "/_root_site_", "Documents");
        // Items are named by their path below the list root, so an item inside a folder keeps the
        // folder prefix. The modified date is a Windows file time, and the modifier keeps its
        // "id;#name" form.
        Assert.Equal(new[] { "budget.xlsx", "2026/plan.docx" }, items.Select(i => i.listName));
        Assert.Equal(new DateTime(2026, 10, 1, 9, 0, 0).ToFileTime(), items[0].listItemModifiedDate);
        Assert.Equal("1;#Alice Wood", items[0].ListItemModifiedBy);
    }

    [Fact]
    public void SiteNameIsFoundFromAWebOrTheSitesPath()
    {
        // A web path resolves to the collection that contains it. Under /sites/, the segment after
        // "sites" is taken even for a collection that does not exist; any other unknown path gives
        // an empty string.
        Assert.Equal("portal:80/_root_site_", farm.getFarmSiteNameFromWebName("portal:80/_root_site_/hr/team"));
        Assert.Equal("portal:80/sites/projects", farm.getFarmSiteNameFromWebName("portal:80/sites/projects"));
        Assert.Equal("portal:80/sites/gone", farm.getFarmSiteNameFromWebName("portal:80/sites/gone/web"));
        Assert.Equal("", farm.getFarmSiteNameFromWebName("portal:80/nowhere/web"));
    }

    [Fact]
    public void VersionsComeFromTheFarmTheRegistryAndTheBuild()
    {
        // The registry value holds three parts, so only major, minor and build are compared for
        // it. The farm version also carries a revision.
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0").SetValue("Version", "15.0.0.4420");
        SharePointVersion fromFarm = farm.getSharePointVersion();
        SharePointVersion fromRegistry = farm.getSharePointVersionFromRegistry();

        Assert.Equal(new[] { 15, 0, 4420, 1017 }, new[] { fromFarm.verMajor, fromFarm.verMinor, fromFarm.buildNo, fromFarm.revision });
        Assert.Equal(new[] { 15, 0, 4420 }, new[] { fromRegistry.verMajor, fromRegistry.verMinor, fromRegistry.buildNo });
        Assert.Equal("2013", farm.GetDLLVersion());
    }

    [Fact]
    public void SiteCollectionBackupRestoresUnderANewUrl()
    {
        // A leading "2" is the success code. Restoring under a new URL creates a collection that
        // holds the original's Announcements list.
        Assert.Equal("2", farm.BackupSite("portal:80/sites/projects", Folder, "projects.bak").Substring(0, 1));
        Assert.StartsWith("2", farm.RestoreSite("portal:80/sites/copy", Folder, "projects.bak", false));

        Assert.Equal("Announcements", farm.getFarmLists("portal:80/sites/copy", "/sites/copy").Single().ListTitle);
    }

    [Fact]
    public void RootSiteCollectionIsRestoredAtTheRootUrl()
    {
        string farmFile = Path.Combine(Folder, "farm.xml");
        XElement farmXml = XElement.Load(farmFile);
        // Removes the port 80 root site collection from the farm file, which frees the root URL
        // for the restore. The restored root then has the Projects title.
        farmXml.Descendants("Site").First(s => (string)s.Parent.Attribute("Name") == "SharePoint - 80" && (string)s.Attribute("Url") == "/").Remove();
        farmXml.Save(farmFile);
        farm.BackupSite("portal:80/sites/projects", Folder, "projects.bak");

        Assert.StartsWith("2", farm.RestoreSite(ROOT, Folder, "projects.bak", false));
        Assert.Equal("Projects", new SPSite("http://portal/").RootWeb.Title);
    }

    [Fact]
    public void WebBackupRestoresTheWebWithItsContent()
    {
        Assert.StartsWith("2", farm.BackupWeb(ROOT, "/_root_site_/hr", Folder, "hr.cmp"));
        // Deleting a Tasks item after the backup lets the overwrite restore, with last argument
        // true, show that both the content and the subsite came back.
        new SPSite("http://portal/").AllWebs["/hr"].Lists["Tasks"].Items[0].Delete();

        Assert.StartsWith("2", farm.RestoreSiteWeb(ROOT, "/_root_site_/hr", Folder, "hr.cmp", true));
        Assert.Single(farm.getFarmListItems(ROOT, "/_root_site_/hr", "Tasks"));
        Assert.Single(farm.getFarmSubsiteWebs(ROOT, "/_root_site_/hr"));
    }

    [Fact]
    public void ListBackupRestoresItsItems()
    {
        string log = Path.Combine(Folder, "deployment.log");
        // The export and import together write four log lines: the export entry first, the import
        // entry third and the completion line last.
        farm.setLogFilePath(log);
        Assert.StartsWith("2", farm.BackupList(ROOT, "/_root_site_", "Documents", Folder, "docs.cmp"));
        Documents.Items[0].Delete();

        Assert.StartsWith("2", farm.RestoreFullList(ROOT, "/_root_site_", "Documents", Folder, "docs.cmp", true));
        Assert.Equal(2, farm.getFarmListItems(ROOT, "/_root_site_", "Documents").Length);
        string[] lines = File.ReadAllLines(log);
        Assert.Equal(4, lines.Length);
        Assert.EndsWith("Exported List /Shared Documents", lines[0]);
        Assert.EndsWith("Imported List /Shared Documents", lines[2]);
        Assert.Contains("Import completed", lines[3]);
    }

    [Fact]
    public void ItemBackupRestoresIntoItsFolder()
    {
        Assert.StartsWith("2", farm.BackupListItem(ROOT, "/_root_site_", "Documents", "2026/plan.docx", Folder, "plan.cmp"));
        Documents.Items[1].Delete();

        // The restored item goes back into its folder, so its URL starts with the list's "Shared
        // Documents" root followed by the folder path.
        Assert.StartsWith("2", farm.RestoreListItem(ROOT, "/_root_site_", "Documents", "2026/plan.docx", Folder, "plan.cmp", false));
        Assert.Equal("Shared Documents/2026/plan.docx", Documents.Items.Single(i => i.Name == "plan.docx").Url);
    }

    [Fact]
    public void RestoreWithoutOverwriteIsRefusedWhereTheTargetExists()
    {
        farm.BackupSite("portal:80/sites/projects", Folder, "projects.bak");
        farm.BackupWeb(ROOT, "/_root_site_/hr", Folder, "hr.cmp");
        farm.BackupList(ROOT, "/_root_site_", "Documents", Folder, "docs.cmp");
        farm.BackupListItem(ROOT, "/_root_site_", "Documents", "budget.xlsx", Folder, "budget.cmp");

        // Without overwrite, every restore onto an existing target returns code 4 instead of 2.
        Assert.StartsWith("4", farm.RestoreSite("portal:80/sites/projects", Folder, "projects.bak", false));
        Assert.StartsWith("4", farm.RestoreSiteWeb(ROOT, "/_root_site_/hr", Folder, "hr.cmp", false));
        Assert.StartsWith("4", farm.RestoreFullList(ROOT, "/_root_site_", "Documents", Folder, "docs.cmp", false));
        Assert.StartsWith("4", farm.RestoreListItem(ROOT, "/_root_site_", "Documents", "budget.xlsx", Folder, "budget.cmp", false));
    }

    [Fact]
    public void MissingTargetsAreNamedInTheMessage()
    {
        // Each missing level has its own error text. The target in parentheses is written as
        // host:port and path, with lists and items under /Lists/.
        Assert.Equal(Utility.GetString("Error_No_Web_App") + " (portal:8080)", farm.BackupListItem("portal:8080/_root_site_", "/_root_site_", "Documents", "budget.xlsx", Folder, "x"));
        Assert.Equal(Utility.GetString("Error_Site_Collection_DoesNot_Exist") + " (portal:80/sites/gone)", farm.BackupSite("portal:80/sites/gone", Folder, "x"));
        Assert.Equal(Utility.GetString("Error_SubSite_Not_Found") + " (portal:80/_root_site_/gone)", farm.BackupWeb(ROOT, "/_root_site_/gone", Folder, "x"));
        Assert.Equal(Utility.GetString("Error_List_Not_Found") + " (portal:80/_root_site_/Lists/Gone)", farm.BackupList(ROOT, "/_root_site_", "Gone", Folder, "x"));
        Assert.Equal(Utility.GetString("Error_List_Item_Not_Found") + " (portal:80/_root_site_/Lists/Documents/gone.txt)", farm.BackupListItem(ROOT, "/_root_site_", "Documents", "gone.txt", Folder, "x"));
        Assert.Equal(Utility.GetString("Error_Site_Collection_Not_Found") + " (portal:80/sites/gone)", farm.RestoreFullList("portal:80/sites/gone", "/sites/gone", "Documents", Folder, "x", true));
    }
}
