/*
 * Tests UnattachedDatabaseConnect against a content database that is read from an XML file copied
 * into this test's databases folder. The folder's location is published through an environment
 * variable before any connect call. Each test first connects through the Connect helper, then
 * reads site collections, webs, lists, fields or items from the detached database, or restores
 * them into the live farm. Restore calls return a resource string that is a success message, an
 * overwrite prompt or an error, and the overwrite and export-only flags steer which one comes
 * back. Some tests edit the XML before connecting so the database differs from the farm.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JalviNix;
using Microsoft.SharePoint;
using Xunit;

public class UnattachedDatabaseConnectTests : FarmTest
{
    private const string PORTAL = "http://portal/";
    /// <summary>
    /// One instance serves every call in a test: connecting loads the state that the Get and
    /// Restore methods read, and Close clears it.
    /// </summary>
    private readonly UnattachedDatabaseConnect detached = new UnattachedDatabaseConnect();
    private readonly string databases;
    private readonly string export;

    public UnattachedDatabaseConnectTests()
    {
        // Folder comes from the base class; export is where the restore and export calls write
        // their files.
        databases = Path.Combine(Folder, "databases");
        export = Path.Combine(Folder, "export");
        Directory.CreateDirectory(databases);
        // The file name joins server and database, matching Connect's defaults, so naming another
        // database yields an exception string.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQL01_WSS_Content_Old.xml"), Path.Combine(databases, "SQL01_WSS_Content_Old.xml"));
        // Set after the copy, so the file is already in place when Connect runs.
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_DATABASES", databases);
    }

    /// <summary>
    /// The defaults make a call that succeeds, so each test overrides one argument to reach one
    /// validation branch.
    /// </summary>
    private string Connect(string server = "SQL01", string database = "WSS_Content_Old", bool windows = false, string user = "sa", string password = "secret", bool domain = false)
    {
        return detached.InitializeUnattachedDatabaseConnect(server, database, windows, user, password, export, "CONTOSO", domain, "en", AppDomain.CurrentDomain.BaseDirectory);
    }

    /// <summary>
    /// Index 0 is the first collection in the order that the listing test asserts.
    /// </summary>
    private SiteCollectionEntity Projects { get { return detached.GetSiteCollections()[0]; } }
    private WebEntity ProjectsWeb { get { return detached.GetWebs("/sites/projects")[0]; } }
    /// <summary>
    /// Passing the site collection URL as the web URL selects the root web's lists.
    /// </summary>
    private ListEntity Announcements { get { return detached.GetLists("/sites/projects", "/sites/projects")[0]; } }
    /// <summary>
    /// Reads the live farm list rather than the detached copy, so assertions on it show what a
    /// restore changed.
    /// </summary>
    private static SPList LiveAnnouncements { get { return new SPSite("http://portal/sites/projects").RootWeb.Lists["Announcements"]; } }

    [Fact]
    public void WebApplicationIsCheckedByUrl()
    {
        // A URL anywhere under a known web application maps to that application's root URL, and an
        // unknown host gives an empty string.
        Assert.Equal(PORTAL, detached.CheckWebApplicationExistance("http://portal/sites/projects"));
        Assert.Equal("", detached.CheckWebApplicationExistance("http://elsewhere/"));
    }

    [Fact]
    public void ConnectingNeedsEveryInputAndAnExistingDatabase()
    {
        Assert.Equal(Utility.GetString("Success_DB_Connected"), Connect());
        Assert.True(Directory.Exists(export));
        Assert.Equal(Utility.GetString("Success_DB_Connected"), Connect(windows: true));
        // A semicolon in the password still connects.
        Assert.Equal(Utility.GetString("Success_DB_Connected"), Connect(password: "se;cret"));
        // An empty export path is reported even though every other input is valid.
        Assert.Equal(Utility.GetString("Error_No_Path"), detached.InitializeUnattachedDatabaseConnect("SQL01", "WSS_Content_Old", false, "sa", "secret", "", "", false, "en", AppDomain.CurrentDomain.BaseDirectory));
        // A server name made only of whitespace counts as missing.
        Assert.Equal(Utility.GetString("Error_No_DB"), Connect(server: " "));
        Assert.Equal(Utility.GetString("Error_No_DB_Name"), Connect(database: ""));
        Assert.Equal(Utility.GetString("Error_User_Name_SqlAuth"), Connect(user: ""));
        Assert.Equal(Utility.GetString("Error_User_Pwd_SqlAuth"), Connect(password: ""));
        // StartsWith is used because the returned text continues after the resource string.
        Assert.StartsWith(Utility.GetString("Error_Msg"), Connect(windows: true, domain: true));
        Assert.StartsWith(Utility.GetString("Error_Exception"), Connect(database: "WSS_Content_Missing"));
    }

    [Fact]
    public void SitesWebsListsAndFieldsAreListed()
    {
        Connect();
        Assert.Equal(new[] { "/sites/projects", "/sites/old" }, detached.GetSiteCollections().Select(s => s.SiteCollectionRelativeURL));
        Assert.Equal("http://portal/sites/projects", Projects.SiteCollectionURL);
        Assert.Equal(new[] { "Projects", "Archive" }, detached.GetWebs("/sites/projects").Select(w => w.WebName));
        Assert.Equal("Old Tasks", detached.GetLists("/sites/projects/archive", "/sites/projects").Single().ListTitle);
        Assert.Equal("Announcements", detached.GetLists("", "/sites/projects").Single().ListTitle);
        // DisplayText is the display name followed by the internal name in parentheses.
        Assert.Equal(new[] { "Title (Title)", "Priority (Priority)" }, detached.GetListFields("/sites/projects", "/sites/projects", Announcements.ListGuid).Select(f => f.DisplayText));
    }

    [Fact]
    public void ItemsAreReadPageByPage()
    {
        string file = Path.Combine(databases, "SQL01_WSS_Content_Old.xml");
        XElement db = XElement.Load(file);
        XElement list = db.Descendants("List").First();
        // Adds items 3 through 2105 next to the two already present. Even numbers go into the Sub
        // folder, so the result must return all 2105 with distinct GUIDs.
        for (int i = 3; i <= 2105; i++)
            list.Add(new XElement("Item", new XAttribute("Name", i + "_.000"), new XAttribute("Folder", i % 2 == 0 ? "Sub" : "")));
        db.Save(file);
        Connect();

        ListItemEntity[] items = detached.GetListItems("/sites/projects", "/sites/projects", Announcements.ListGuid);
        Assert.Equal(2105, items.Length);
        Assert.Equal(2105, items.Select(i => i.ListItemGUID).Distinct().Count());
        // items[3] is item 4, which is even, so its path includes the Sub folder.
        Assert.Equal("Lists/Announcements/Sub/4_.000", items[3].listName);
        // The modified date is returned as a Windows file time.
        Assert.Equal(new DateTime(2026, 11, 20, 10, 0, 0).ToFileTime(), items[0].listItemModifiedDate);
    }

    [Fact]
    public void FieldIsAddedToTheLiveListOnce()
    {
        Connect();
        ListFieldEntity priority = detached.GetListFields("/sites/projects", "/sites/projects", Announcements.ListGuid)[1];

        Assert.Equal(Utility.GetString("Success_Field_Restored"), detached.RestoreListField(priority, Announcements, ProjectsWeb, Projects, PORTAL));
        // The same root URL without its trailing slash finds the field already there, and the
        // count stays at 2.
        Assert.Equal(Utility.GetString("Info_Field_Belongs_To_List"), detached.RestoreListField(priority, Announcements, ProjectsWeb, Projects, "http://portal"));
        Assert.Equal(2, LiveAnnouncements.Fields.Count);
    }

    [Fact]
    public void SiteCollectionIsRestoredOrOnlyExported()
    {
        Connect();
        SiteCollectionEntity old = detached.GetSiteCollections()[1];
        // The restores below get this form without a leading slash.
        old.SiteCollectionRelativeURL = "sites/old";

        // Deleting a live item makes the restore visible when the count returns to 2.
        LiveAnnouncements.Items[0].Delete();

        // Without overwrite, a collection that already exists only prompts.
        Assert.Equal(Utility.GetString("Info_Site_Collection_Overwrite"), detached.RestoreSite(Projects, PORTAL, false, export, "projects.bak", false));
        Assert.Equal(Utility.GetString("Success_Site_Collection_Restored"), detached.RestoreSite(Projects, PORTAL, true, export, "projects.bak", false));
        Assert.Equal(2, LiveAnnouncements.Items.Count);

        // Export-only writes the backup file and leaves the farm without the collection.
        Assert.Equal(Utility.GetString("Success_Site_Collection_Exported"), detached.RestoreSite(old, PORTAL, false, export, "old.bak", true));
        Assert.True(File.Exists(Path.Combine(export, "old.bak")));
        Assert.Null(new SPSite("http://portal/").WebApplication.Sites["/sites/old"]);

        // A site collection the farm lacks is restored without asking to overwrite.
        Assert.Equal(Utility.GetString("Success_Site_Collection_Restored"), detached.RestoreSite(old, PORTAL, false, export, "old.bak", false));
        Assert.Equal("report.docx", new SPSite("http://portal/sites/old").RootWeb.Lists["Documents"].Items[0].Name);
    }

    [Fact]
    public void WebIsRestoredWhenNewOrWhenOverwriteIsAsked()
    {
        Connect();
        WebEntity archive = detached.GetWebs("/sites/projects")[1];

        // Export-only writes the file and does not create the web.
        Assert.Equal(Utility.GetString("Success_Site_Exported"), detached.RestoreWeb(archive, Projects, PORTAL, false, export, "archive.cmp", true));
        Assert.Null(new SPSite("http://portal/sites/projects").AllWebs["/sites/projects/archive"]);
        // The first import creates the missing web without overwrite. A second import prompts, and
        // the one after that, with overwrite, replaces the web.
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreWeb(archive, Projects, PORTAL, false, export, "archive.cmp", false));
        Assert.Equal(Utility.GetString("Info_Site_Exists_Overwrite"), detached.RestoreWeb(archive, Projects, PORTAL, false, export, "archive.cmp", false));
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreWeb(archive, Projects, PORTAL, true, export, "archive.cmp", false));
        // Exporting into a folder that does not exist returns the error prefix, and the web
        // imported earlier keeps its single item.
        Assert.StartsWith(Utility.GetString("Error_SubSite_Export_Exception"), detached.RestoreWeb(archive, Projects, PORTAL, true, Path.Combine(Folder, "missing"), "archive.cmp", true));
        Assert.Single(new SPSite("http://portal/sites/projects").AllWebs["/sites/projects/archive"].Lists["Old Tasks"].Items);
    }

    [Fact]
    public void ListIsRestoredOnlyWithOverwrite()
    {
        Connect();
        LiveAnnouncements.Items[0].Delete();

        // The list exists in the farm, so restoring without overwrite only prompts.
        Assert.Equal(Utility.GetString("Info_List_Exist_Overwrite"), detached.RestoreFullList(Announcements, ProjectsWeb, Projects, PORTAL, false, export, "list.cmp", false));
        // Export-only leaves the live list as it was: still empty after the deletion.
        Assert.Equal(Utility.GetString("Success_List_Exported"), detached.RestoreFullList(Announcements, ProjectsWeb, Projects, PORTAL, true, export, "list.cmp", true));
        Assert.Empty(LiveAnnouncements.Items);
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreFullList(Announcements, ProjectsWeb, Projects, PORTAL, true, export, "list.cmp", false));
        Assert.Equal(2, LiveAnnouncements.Items.Count);
        // A restored item is not left checked out.
        Assert.Equal(SPFile.SPCheckOutType.None, LiveAnnouncements.Items.Single(i => i.Name == "2_.000").File.CheckOutType);
    }

    [Fact]
    public void ListTheFarmLacksIsRestoredWithoutOverwriteOrOnlyExported()
    {
        string file = Path.Combine(databases, "SQL01_WSS_Content_Old.xml");
        XElement db = XElement.Load(file);
        // The list is renamed in the database, so the farm has no list of that name.
        db.Descendants("List").First().SetAttributeValue("Title", "News");
        db.Save(file);
        Connect();

        Assert.Equal(Utility.GetString("Success_List_Exported"), detached.RestoreFullList(Announcements, ProjectsWeb, Projects, PORTAL, true, export, "news.cmp", true));
        Assert.True(File.Exists(Path.Combine(export, "news.cmp")));
        // Importing without overwrite succeeds because the farm lacks the list.
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreFullList(Announcements, ProjectsWeb, Projects, PORTAL, false, export, "news.cmp", false));
        Assert.Equal(2, new SPSite("http://portal/sites/projects").RootWeb.Lists["News"].Items.Count);
    }

    [Fact]
    public void ItemIsRestoredNewOrOverwrittenByItsId()
    {
        Connect();
        ListItemEntity[] items = detached.GetListItems("/sites/projects", "/sites/projects", Announcements.ListGuid);

        // The farm holds an item with the same id, so restoring without overwrite prompts.
        Assert.Equal(Utility.GetString("Info_List_Item_Exists_Overwrite"), detached.RestoreListItem(items[0], Announcements, ProjectsWeb, Projects, PORTAL, false, export, "item.cmp"));
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreListItem(items[0], Announcements, ProjectsWeb, Projects, PORTAL, true, export, "item.cmp"));
        Assert.Equal(Utility.GetString("Success_Item_Imported"), detached.RestoreListItem(items[1], Announcements, ProjectsWeb, Projects, PORTAL, false, export, "item2.cmp"));

        Assert.Equal(new[] { "1_.000", "2_.000" }, LiveAnnouncements.Items.Select(i => i.Name).OrderBy(n => n));
        // The restored item keeps its modified time from the database.
        Assert.Equal(new DateTime(2026, 11, 20, 10, 0, 0), LiveAnnouncements.Items.Single(i => i.Name == "1_.000")["Modified"]);
    }

    [Fact]
    public void CloseDeletesTheDatabaseOnlyWhenAsked()
    {
        Connect();
        // Close(false) drops the loaded data, so listings return null, but the database file
        // stays.
        detached.Close(false);
        Assert.Null(detached.GetSiteCollections());
        Assert.True(File.Exists(Path.Combine(databases, "SQL01_WSS_Content_Old.xml")));

        Connect();
        detached.Close(true);
        // Close(true) also deletes the database file.
        Assert.False(File.Exists(Path.Combine(databases, "SQL01_WSS_Content_Old.xml")));
    }

    [Fact]
    public void ErrorsAndPromptsFailTheErrorCode()
    {
        // A leading 1 or 4 fails the check, a leading 2 or 3 passes, and an empty string throws
        // Exception.
        Assert.False(detached.checkErrCode("1error"));
        Assert.False(detached.checkErrCode("4overwrite?"));
        Assert.True(detached.checkErrCode("2done"));
        Assert.True(detached.checkErrCode("3info"));
        Assert.Throws<Exception>(() => detached.checkErrCode(""));
    }
}
