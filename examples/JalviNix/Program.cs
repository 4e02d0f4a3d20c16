// Does the host's part for JalviNix: creates its COM classes and calls them on the stand-in farm
// (farm.xml), printing each result.
using System;
using System.IO;
using JalviNix;
using Microsoft.Win32;

class Program
{
    static void Main()
    {
        string here = AppDomain.CurrentDomain.BaseDirectory;
        // A fixed folder under the temp path: CreateDirectory does nothing when it already exists,
        // so the folder and any files left by earlier runs stay in place.
        string backups = Path.Combine(Path.GetTempPath(), "jalvinix-example");
        Directory.CreateDirectory(backups);

        // SharePoint's setup leaves its version here.
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\15.0").SetValue("Version", "15.0.0.4420");

        SharePointFarm farm = new SharePointFarm();
        // The base directory and the language "en" given here are given again to the Controller
        // and to the detached database below.
        farm.setResourcePath(here, "en");
        farm.setLogFilePath(Path.Combine(backups, "deployment.log"));

        // Each level is reached by the key of the one above: the web application key portal:80,
        // then portal:80 plus the site collection path. Webs and lists are also named by their
        // relative URL under /_root_site_.
        foreach (WebApplicationEntity app in farm.getFarmWebServices())
            Console.WriteLine("web application {0} at {1}", app.Name, app.Url);
        foreach (SiteCollectionEntity site in farm.getFarmSiteCollections("portal:80"))
            Console.WriteLine("site collection {0}", site.SiteCollectionRelativeURL);
        foreach (WebEntity web in farm.getFarmSiteWebs("portal:80/_root_site_"))
            Console.WriteLine("web {0} ({1})", web.WebRelativeURL, web.WebName);
        foreach (WebEntity web in farm.getFarmSubsiteWebs("portal:80/_root_site_", "/_root_site_/hr"))
            Console.WriteLine("subsite {0} ({1})", web.WebRelativeURL, web.WebName);
        foreach (ListEntity list in farm.getFarmLists("portal:80/_root_site_", "/_root_site_"))
            Console.WriteLine("list {0}", list.ListTitle);
        // Items are looked up by list title here, unlike the detached database below, where
        // GetListItems takes the list's GUID.
        foreach (ListItemEntity item in farm.getFarmListItems("portal:80/_root_site_", "/_root_site_", "Documents"))
            Console.WriteLine("item {0} modified by {1}", item.listName, item.ListItemModifiedBy);
        Console.WriteLine("site of /_root_site_/hr/team: " + farm.getFarmSiteNameFromWebName("portal:80/_root_site_/hr/team"));
        // The same variable takes the registry reading next, so each version is printed before it
        // is overwritten.
        SharePointVersion version = farm.getSharePointVersion();
        Console.WriteLine("farm version {0}.{1}.{2}.{3}", version.verMajor, version.verMinor, version.buildNo, version.revision);
        version = farm.getSharePointVersionFromRegistry();
        Console.WriteLine("registry version {0}.{1} build {2}, object model {3}", version.verMajor, version.verMinor, version.buildNo, farm.GetDLLVersion());

        // Each backup writes a named file into the backups folder, and the restores below read the
        // same files, so these calls must come first.
        Console.WriteLine(farm.BackupSite("portal:80/sites/projects", backups, "projects.bak"));
        Console.WriteLine(farm.BackupWeb("portal:80/_root_site_", "/_root_site_/hr", backups, "hr.cmp"));
        Console.WriteLine(farm.BackupList("portal:80/_root_site_", "/_root_site_", "Documents", backups, "documents.cmp"));
        Console.WriteLine(farm.BackupListItem("portal:80/_root_site_", "/_root_site_", "Documents", "2026/plan.docx", backups, "plan.cmp"));

        // The same item is restored twice from plan.cmp, the two calls differing only in the last
        // argument.
        Console.WriteLine(farm.RestoreListItem("portal:80/_root_site_", "/_root_site_", "Documents", "2026/plan.docx", backups, "plan.cmp", false));
        Console.WriteLine(farm.RestoreListItem("portal:80/_root_site_", "/_root_site_", "Documents", "2026/plan.docx", backups, "plan.cmp", true));
        Console.WriteLine(farm.RestoreFullList("portal:80/_root_site_", "/_root_site_", "Documents", backups, "documents.cmp", true));
        Console.WriteLine(farm.RestoreSiteWeb("portal:80/_root_site_", "/_root_site_/hr", backups, "hr.cmp", true));
        Console.WriteLine(farm.RestoreSite("portal:80/sites/projects", backups, "projects.bak", true));
        // The backup of sites/projects is restored under another URL, sites/archive, and the
        // listing that follows shows the site collections after all restores.
        Console.WriteLine(farm.RestoreSite("portal:80/sites/archive", backups, "projects.bak", false));
        foreach (SiteCollectionEntity site in farm.getFarmSiteCollections("portal:80"))
            Console.WriteLine("site collection {0}", site.SiteCollectionRelativeURL);
        foreach (ListItemEntity item in farm.getFarmListItems("portal:80/_root_site_", "/_root_site_", "Documents"))
            Console.WriteLine("item {0} modified by {1}", item.listName, item.ListItemModifiedBy);

        // Farm configuration: the worker checks the farm, the user and the backup folder, then
        // backs up; the host polls until the worker ends.
        Controller controller = new Controller();
        controller.setResourcePath(here, "en");
        controller.InitFarmConfigBackupValidation("CONTOSO", Environment.UserName, "", true, Path.Combine(backups, "farm"));
        // Polls every 100 ms until the background checks report done. The loop has no limit, so it
        // keeps waiting for as long as ReturnStatusBackGround returns false.
        while (!controller.ReturnStatusBackGround())
            System.Threading.Thread.Sleep(100);
        // ReportProgress is read once the worker has ended, so it holds the whole check output.
        Console.WriteLine("backup checks:\n" + controller.ReportProgress());
        Console.WriteLine("backup checks result: " + controller.ReturnFinalStatus());

        // What the worker runs once the checks pass.
        new SharePointFarmConfigBackup().ExecuteFarmBackup(Path.Combine(backups, "farm"), true);
        Console.WriteLine("farm configuration backup: " + controller.ReturnFinalStatus());
        // Restores from the farm folder that the backup just above wrote into, so it must follow
        // that backup.
        new SharePointFarmConfigRestore().RestoreFarmConfig(Path.Combine(backups, "farm"), true, true);
        Console.WriteLine("farm configuration restore: " + controller.ReturnFinalStatus());

        // A detached content database: browse it and restore from it into the farm.
        UnattachedDatabaseConnect detached = new UnattachedDatabaseConnect();
        // The returned string is passed as the target web application to every restore from the
        // detached database below.
        string portal = detached.CheckWebApplicationExistance("http://portal/");
        Console.WriteLine("web application: " + portal);
        // The export folder named here is the same one given to each restore below as its output
        // folder.
        Console.WriteLine(detached.InitializeUnattachedDatabaseConnect("SQL01", "WSS_Content_Old", false, "sa", "secret", Path.Combine(backups, "export"), "", false, "en", here));
        // Indexing by [0] and [1] throws when fewer entries come back; GetWebs is called twice,
        // once for each web taken.
        SiteCollectionEntity projects = detached.GetSiteCollections()[0];
        WebEntity projectsWeb = detached.GetWebs(projects.SiteCollectionRelativeURL)[0];
        WebEntity archive = detached.GetWebs(projects.SiteCollectionRelativeURL)[1];
        ListEntity announcements = detached.GetLists(projectsWeb.WebRelativeURL, projects.SiteCollectionRelativeURL)[0];
        Console.WriteLine("detached site {0}: webs {1}, {2}; list {3}", projects.SiteCollectionRelativeURL, projectsWeb.WebRelativeURL, archive.WebRelativeURL, announcements.ListTitle);
        ListItemEntity[] items = detached.GetListItems(projects.SiteCollectionRelativeURL, projectsWeb.WebRelativeURL, announcements.ListGuid);
        foreach (ListItemEntity item in items)
            Console.WriteLine("detached item {0} modified by {1}", item.listName, item.ListItemModifiedBy);
        // Takes the list's second field, at index 1.
        ListFieldEntity priority = detached.GetListFields(projects.SiteCollectionRelativeURL, projectsWeb.WebRelativeURL, announcements.ListGuid)[1];
        Console.WriteLine("detached field " + priority.DisplayText);

        string export = Path.Combine(backups, "export");
        Console.WriteLine(detached.RestoreListField(priority, announcements, projectsWeb, projects, portal));
        // items[0] is restored twice, the calls differing only in the sixth argument, before
        // items[1] goes to its own file.
        Console.WriteLine(detached.RestoreListItem(items[0], announcements, projectsWeb, projects, portal, false, export, "item.cmp"));
        Console.WriteLine(detached.RestoreListItem(items[0], announcements, projectsWeb, projects, portal, true, export, "item.cmp"));
        Console.WriteLine(detached.RestoreListItem(items[1], announcements, projectsWeb, projects, portal, false, export, "item2.cmp"));
        Console.WriteLine(detached.RestoreWeb(archive, projects, portal, false, export, "archive.cmp", false));
        Console.WriteLine(detached.RestoreFullList(detached.GetLists(archive.WebRelativeURL, projects.SiteCollectionRelativeURL)[0], archive, projects, portal, true, export, "tasks.cmp", true));
        Console.WriteLine(detached.RestoreSite(detached.GetSiteCollections()[1], portal, true, export, "old.bak", false));
        // The farm object reads the portal again after the restores from the detached database.
        foreach (SiteCollectionEntity site in farm.getFarmSiteCollections("portal:80"))
            Console.WriteLine("site collection {0}", site.SiteCollectionRelativeURL);
        foreach (ListItemEntity item in farm.getFarmListItems("portal:80/sites/projects", "/sites/projects", "Announcements"))
            Console.WriteLine("farm item {0} modified by {1}", item.listName, item.ListItemModifiedBy);
        detached.Close(false);
    }
}
