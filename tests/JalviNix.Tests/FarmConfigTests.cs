/*
 * Tests the farm configuration validation, backup and restore flow of Controller,
 * SharePointValidations, SharePointFarmConfigBackup and SharePointFarmConfigRestore. The farm is
 * read from the XML file named in SHAREPOINT_STANDIN_FARM. Validation starts through an Init
 * method and finishes in the background, so Run polls ReturnStatusBackGround before reading
 * ReturnFinalStatus and ReportProgress. The backup and restore classes are created on their own,
 * yet their outcome is read through the test's controller and the static Controller.statusMessage.
 * Farm edits are saved to a new file, and the variable is then pointed at that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using JalviNix;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Backup;
using Xunit;

public class FarmConfigTests : FarmTest
{
    private readonly Controller controller = new Controller();

    /// <summary>
    /// Polls every 100 ms up to 100 times, about 10 seconds, then asserts the background work
    /// finished. A hung validation therefore fails the test instead of blocking it.
    /// </summary>
    private string Run(Action<Controller> init)
    {
        init(controller);
        for (int i = 0; i < 100 && !controller.ReturnStatusBackGround(); i++)
            Thread.Sleep(100);
        Assert.True(controller.ReturnStatusBackGround());
        return controller.ReturnFinalStatus();
    }

    private void EditFarm(Action<XElement> edit)
    {
        // Loads the current farm file, applies the edit, saves it to path + ".edited.xml" and
        // points the variable there. A second edit in the same test builds on the edited copy and
        // adds the suffix again.
        string path = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_FARM");
        XElement farm = XElement.Load(path);
        edit(farm);
        farm.Save(path + ".edited.xml");
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", path + ".edited.xml");
    }

    [Fact]
    public void BackupChecksRunUntilTheFolderPermissionsThatThisSystemCannotSet()
    {
        // Runs as the current user with an empty password and the flag true. The checks pass the
        // farm administrator step, create the folder, and end at the folder permission step.
        string status = Run(c => c.InitFarmConfigBackupValidation("CONTOSO", Environment.UserName, "", true, Path.Combine(Folder, "farm")));

        Assert.Equal(Utility.GetString("Info_Setting_New_Folder_Permission"), status);
        Assert.Contains(Utility.GetString("Success_Current_User_Is_Farm_Admin"), controller.ReportProgress());
        Assert.True(Directory.Exists(Path.Combine(Folder, "farm")));
    }

    [Fact]
    public void RestoreChecksRunUntilTheFolderPermissionsThatThisSystemCannotSet()
    {
        string status = Run(c => c.InitFarmConfigRestoreValidation("CONTOSO", Environment.UserName, "", true, Folder));

        Assert.Equal(Utility.GetString("Info_Setting_New_Folder_Permission"), status);
        Assert.Contains(Utility.GetString("Success_Valid_Backup_Path"), controller.ReportProgress());
    }

    [Fact]
    public void EachInitRunsItsChecksOnceAndIsWaitedFor()
    {
        string farm = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_FARM");
        // Both Init methods first run against a farm file that does not exist. Each later Init
        // must repeat its checks from the start: it still creates its new folder and reports that
        // step in the progress text.
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", Path.Combine(Folder, "none.xml"));
        Run(c => c.InitFarmConfigBackupValidation("CONTOSO", Environment.UserName, "", true, Folder));
        Run(c => c.InitFarmConfigRestoreValidation("CONTOSO", Environment.UserName, "", true, Folder));
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", farm);

        Assert.Equal(Utility.GetString("Info_Setting_New_Folder_Permission"), Run(c => c.InitFarmConfigBackupValidation("CONTOSO", Environment.UserName, "", true, Path.Combine(Folder, "backup"))));
        Assert.Contains(Utility.GetString("Info_Creating_New_Folder"), controller.ReportProgress());
        Assert.Equal(Utility.GetString("Info_Setting_New_Folder_Permission"), Run(c => c.InitFarmConfigRestoreValidation("CONTOSO", Environment.UserName, "", true, Path.Combine(Folder, "restore"))));
        Assert.Contains(Utility.GetString("Info_Creating_New_Folder"), controller.ReportProgress());
    }

    [Fact]
    public void ConfigurationBackupIsRestoredIntoTheFarm()
    {
        // With true, the backup writes spbr0000/Farm.xml. Restoring it with true, true removes the
        // web added afterwards and brings back the deleted document.
        new SharePointFarmConfigBackup().ExecuteFarmBackup(Folder, true);
        Assert.Equal(Utility.GetString("Success_Full_Farm_Config_Backup_Completed"), controller.ReturnFinalStatus());
        Assert.True(File.Exists(Path.Combine(Folder, "spbr0000", "Farm.xml")));

        SPAdministrationWebApplication.Local.Sites[0].AllWebs.Add("/extra", "Extra", "", 1033, "STS#0", false, false);
        new SPSite("http://portal/").RootWeb.Lists["Documents"].Items[0].Delete();
        new SharePointFarmConfigRestore().RestoreFarmConfig(Folder, true, true);

        Assert.Equal(Utility.GetString("Success_Full_Farm_Config_Restoration_Completed"), controller.ReturnFinalStatus());
        Assert.Single(SPAdministrationWebApplication.Local.Sites[0].AllWebs);
        Assert.Single(new SPSite("http://portal/").RootWeb.Lists["Documents"].Items);
    }

    [Fact]
    public void FullBackupBringsBackContentAndFailedRunsAreReportedAsFailed()
    {
        // A backup to a folder that does not exist ends with the failed status. With false, the
        // later restore brings the deleted document back, so the list holds two items again.
        new SharePointFarmConfigBackup().ExecuteFarmBackup(Path.Combine(Folder, "missing"), false);
        Assert.Equal(Utility.GetString("Error_Full_Farm_Config_Backup_Failed"), controller.ReturnFinalStatus());

        new SharePointFarmConfigBackup().ExecuteFarmBackup(Folder, false);
        new SPSite("http://portal/").RootWeb.Lists["Documents"].Items[0].Delete();
        new SharePointFarmConfigRestore().RestoreFarmConfig(Folder, false, true);
        Assert.Equal(2, new SPSite("http://portal/").RootWeb.Lists["Documents"].Items.Count);

        string empty = Path.Combine(Folder, "empty");
        Directory.CreateDirectory(empty);
        // Restoring from an empty folder fails. The failure text appears in
        // Controller.statusMessage and as the final status.
        new SharePointFarmConfigRestore().RestoreFarmConfig(empty, true, true);
        Assert.Contains(Utility.GetString("Error_Full_Farm_Config_Restoration_Failed"), Controller.statusMessage);
        Assert.Equal(Utility.GetString("Error_Full_Farm_Config_Restoration_Failed"), controller.ReturnFinalStatus());
    }

    [Fact]
    public void MissingFarmStopsTheChecksAndIsPutInFront()
    {
        // With no farm file, the checks stop and the farm error leads the progress report.
        // Clearing the variable entirely gives the same text from CheckSPFarm.
        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", Path.Combine(Folder, "none.xml"));
        string status = Run(c => c.InitFarmConfigBackupValidation("CONTOSO", Environment.UserName, "", true, Folder));

        Assert.Equal(Utility.GetString("Error_SP_Farm_Not_Exist"), status);
        Assert.StartsWith(status, controller.ReportProgress());

        Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_FARM", null);
        Assert.Equal(status, new SharePointValidations().CheckSPFarm());
    }

    [Fact]
    public void UserOutsideTheFarmAdministratorsIsRefused()
    {
        // Removing every User under the Group elements leaves the current user out of the farm
        // administrators.
        EditFarm(farm => farm.Descendants("Group").Elements("User").Remove());
        string status = Run(c => c.InitFarmConfigRestoreValidation("CONTOSO", Environment.UserName, "", true, Folder));

        Assert.Equal(Utility.GetString("Error_Current_User_Not_Farm_Admin"), status);
    }

    [Fact]
    public void OtherUserNeedsCredentialsAndAWindowsLogon()
    {
        SharePointValidations validations = new SharePointValidations();

        // A whitespace password gives the invalid-credential error. A real password for another
        // account gives the impersonation failure instead.
        Assert.Equal(Utility.GetString("Error_Invaild_Credential"), validations.CheckFarmAdministrator("CONTOSO", "farmadmin", " ", false));
        Assert.Equal(Utility.GetString("Error_Impers_Failed"), validations.CheckFarmAdministrator("CONTOSO", "farmadmin", "secret", false));
    }

    [Fact]
    public void ComponentMustBeFoundExactlyOnce()
    {
        // Adds a second web application named "SharePoint - 80", so that name now matches two
        // components.
        EditFarm(farm => farm.Add(new XElement("WebApplication", new XAttribute("Name", "SharePoint - 80"), new XAttribute("Url", "http://other:80/"))));
        SPBackupSettings settings = SPBackupRestoreSettings.GetBackupSettings(Folder, "Full");
        Guid job = SPBackupRestoreConsole.CreateBackupRestore(settings);

        settings.IndividualItem = "Nothing";
        // With no match, and with two matches, EnsureUniqueValidComponentName returns null and
        // puts the matching error at the start of statusMessage. The unique name Farm returns its
        // component.
        Assert.Null(SharePointValidations.EnsureUniqueValidComponentName(settings, ref job));
        Assert.StartsWith(Utility.GetString("Error_No_Compnt"), Controller.statusMessage);
        settings.IndividualItem = "SharePoint - 80";
        Assert.Null(SharePointValidations.EnsureUniqueValidComponentName(settings, ref job));
        Assert.StartsWith(Utility.GetString("Error_Ambiguous_Compnt_Name"), Controller.statusMessage);
        settings.IndividualItem = "Farm";
        Assert.Equal("Farm", SharePointValidations.EnsureUniqueValidComponentName(settings, ref job).Name);
        SPBackupRestoreConsole.Remove(job);

        // A web application named Farm makes the Farm component itself ambiguous, so the
        // configuration restore ends with the ambiguous-name status.
        EditFarm(farm => farm.Add(new XElement("WebApplication", new XAttribute("Name", "Farm"), new XAttribute("Url", "http://farm:80/"))));
        new SharePointFarmConfigRestore().RestoreFarmConfig(Folder, true, true);
        Assert.Equal(Utility.GetString("Error_Ambiguous_Compnt_Name"), controller.ReturnFinalStatus());
    }

    [Fact]
    public void AnotherActiveJobStopsTheBackup()
    {
        // While another job is active, the backup ends with the already-in-progress status and
        // creates no spbr0000 folder.
        Guid other = SPBackupRestoreConsole.CreateBackupRestore(SPBackupRestoreSettings.GetRestoreSettings(Folder, "Overwrite"));
        Assert.True(SPBackupRestoreConsole.SetActive(other));

        new SharePointFarmConfigBackup().ExecuteFarmBackup(Folder, true);
        Assert.Equal(Utility.GetString("Info_Backup_Is_Already_Progress"), controller.ReturnFinalStatus());
        Assert.False(Directory.Exists(Path.Combine(Folder, "spbr0000")));
        SPBackupRestoreConsole.Remove(other);
    }

    [Fact]
    public void ErrorCodeIsTheFirstCharacter()
    {
        // Only the first character is read: "1" and "3" give false, while "2", "4" and any other
        // character give true. An empty string throws.
        Assert.False(Utility.CheckErrCode("1error"));
        Assert.False(Utility.CheckErrCode("3info"));
        Assert.True(Utility.CheckErrCode("2done"));
        Assert.True(Utility.CheckErrCode("4overwrite?"));
        Assert.True(Utility.CheckErrCode("x"));
        Assert.Throws<Exception>(() => Utility.CheckErrCode(""));
    }
}
