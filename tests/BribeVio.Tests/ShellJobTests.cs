/*
 * Exercises the Exchange administration Controller through a whole working session: opening and
 * closing the shell session, prerequisite checks, the recovery database life cycle, mailbox repair
 * requests and their cancel flag, search index reset, and mailbox restore requests. The tests call
 * Controller in the order its operations depend on, for example create, prepare with eseutil,
 * mount, read mailboxes, dismount, then remove a recovery database. Results are read from return
 * values, from returnStatus() after a false return, or from exception messages. State kept on
 * Controller between calls, such as requestID, the cancel flag and the repair status strings, is
 * also checked.
 */
using System;
using System.IO;
using System.Linq;
using BribeVio;
using ExchangeStandIn;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

public class ShellJobTests : ExchangeTest
{
    [Fact]
    public void SessionNeedsAKnownServerAndEndsWithClose()
    {
        Assert.Contains("couldn't be found", Assert.Throws<Exception>(() => Controller.Initialize("EX99", "administrator", PASSWORD)).Message);
        Assert.Contains("session is not open", Assert.Throws<Exception>(() => Controller.GetExchangeDomainNames()).Message);
        Assert.True(Controller.Initialize("EX01", "administrator", PASSWORD));
        Controller.Close();
        Assert.Contains("session is not open", Assert.Throws<Exception>(() => Controller.GetExchangeDomainNames()).Message);

        // Without the local shell module the session is a remote one, which needs a WSMan client.
        Environment.SetEnvironmentVariable("EXCHANGE_SHELL_MODULE", null);
        Assert.Contains("WSMan", Assert.Throws<Exception>(() => Controller.Initialize("EX01", "administrator", PASSWORD)).Message);
    }

    [Fact]
    public void PrerequisitesPassForTheAdministratorAndFailForAPlainUser()
    {
        // Every rule listed by GetExchangePrerequisites must pass for the administrator. The rule
        // name and the returnStatus() text go into the assertion message, so a failing rule can be
        // identified.
        foreach (ExchangePrerequisiteRuleEntity rule in Controller.GetExchangePrerequisites())
            Assert.True(Controller.CheckExchangePrerequisite(rule.RuleID), rule.Name + ": " + Controller.returnStatus());
        Assert.Equal("https://ex01.contoso.local/EWS/Exchange.asmx", Controller.GetEWSURL("EX01"));

        // This call uses an unknown server and a plain user with a wrong password. After it, each
        // of rules 1 to 5 is expected to fail with its own status text.
        Controller.ValidateStartUI("EX01", "administrator", PASSWORD, "EX10", "alice", "wrong", "en", "CONTOSO");
        string[] expected = { "Error_Exchange_WebService_Not_Found", "Error_Discovery_Management_Permission",
            "Error_Organization_Management_Permission", "Error_Impersonate_Permission", "Error_Exchange_Version" };
        // Rule IDs start at 1 and the array starts at 0. For example, rule 3 is compared with
        // expected[2], the organization management permission message.
        for (int rule = 1; rule <= 5; rule++)
        {
            Assert.False(Controller.CheckExchangePrerequisite(rule));
            Assert.Equal(Utility.GetString(expected[rule - 1]), Controller.returnStatus());
        }
    }

    [Fact]
    public void DirtyDatabaseIsRefusedUntilEseutilReplaysItsLog()
    {
        Assert.True(Controller.ValidateOpenEDBUI(EDB, LOGS));
        string rdb = Controller.CreateRecoveryDB("EX01", EDB, LOGS);
        Assert.Contains("RDB_", rdb);
        Assert.Equal(rdb, Controller.IsExistingRecoveryDB("EX01", EDB, LOGS));
        // A freshly created recovery database is in dirty shutdown, so it cannot be mounted until
        // PrepareDBWithEseUtil has replayed the logs.
        Assert.Contains("dirty shutdown", Assert.Throws<Exception>(() => Controller.MountRDB(rdb)).Message);

        // The first log file is moved out of the log folder, so the replay fails with a message
        // naming that file. It is moved back before the next call so the second replay can
        // succeed.
        File.Move(Path.Combine(LOGS, "E0000000001.log"), "E0000000001.log");
        Assert.Contains("E0000000001.log is missing", Assert.Throws<Exception>(() => Controller.PrepareDBWithEseUtil("EX01", EDB, LOGS)).Message);
        File.Move("E0000000001.log", Path.Combine(LOGS, "E0000000001.log"));
        Assert.True(Controller.PrepareDBWithEseUtil("EX01", EDB, LOGS));

        Controller.MountRDB(rdb);
        Assert.Equal(rdb, Controller.GetMountedRecoveryDB("EX01"));
        // Each mailbox entry is a display name followed by the mailbox GUID in parentheses.
        Assert.Equal(new[] { "Alice Wood (3f6c1a2e-8b4d-4c7a-9e15-2d8f0b6a4c31)" }, Controller.GetMailBoxes(rdb));
        Controller.DisMountRDB(rdb);
        // After dismount, GetMountedRecoveryDB returns an empty string. After removal,
        // IsExistingRecoveryDB also returns an empty string for the same EDB and log folder.
        Assert.Equal("", Controller.GetMountedRecoveryDB("EX01"));
        Controller.RemoveRecoveryDB(rdb);
        Assert.Equal("", Controller.IsExistingRecoveryDB("EX01", EDB, LOGS));
    }

    [Fact]
    public void EdbChecksNeedTheFileAndTheLogFolderOnTheServerShare()
    {
        Assert.False(Controller.ValidateOpenEDBUI("data/Missing.edb", LOGS));
        Assert.Equal(Utility.GetString("Error_EDB_File_Path_Not_Exist"), Controller.returnStatus());
        Assert.False(Controller.ValidateOpenEDBUI(EDB, "data/nologs"));
        Assert.Equal(Utility.GetString("Error_Log_File_Path_Not_Exist"), Controller.returnStatus());
    }

    [Fact]
    public void CleanUpCallsTouchOnlyRecoveryDatabasesNamedWithRDB()
    {
        // Starts with one mounted recovery database and adds a dismounted one. The cleanup calls
        // must leave the recovery database named "Legal hold RDB" in place.
        MountedRecoveryDatabase();
        Controller.CreateRecoveryDB("EX01", EDB, LOGS);

        // DisMountMountedRDB and RemoveDisMountedRDB are run as a pair: first every mounted one is
        // dismounted, then the dismounted ones are removed.
        Controller.DisMountMountedRDB();
        Assert.Equal("", Controller.GetMountedRecoveryDB("EX01"));
        Controller.RemoveDisMountedRDB();
        Assert.Equal(new[] { "Legal hold RDB" }, Organization.Current.Databases.Where(d => d.Recovery).Select(d => d.Name));

        Controller.MountRDB(Controller.CreateRecoveryDB("EX01", EDB, LOGS));
        // RemoveRecoveryDBs also removes a database that is still mounted, with no separate
        // dismount step.
        Controller.RemoveRecoveryDBs();
        Assert.Equal(new[] { "Legal hold RDB" }, Organization.Current.Databases.Where(d => d.Recovery).Select(d => d.Name));
    }

    [Fact]
    public void CorruptionIsDetectedLoggedAndRepaired()
    {
        string rdb = MountedRecoveryDatabase();
        NewMailboxRepairRequestDetectEntity detect = new NewMailboxRepairRequestDetectEntity { rdbName = rdb };
        // A detect run on this database is expected to return false. The request ID it starts is
        // written both to the entity and to Controller.requestID.
        Assert.False(Controller.NewMailboxRepairRequestDetect(detect));
        Assert.Equal(Controller.requestID, detect.requestID);
        // With no logName set, event 10062 is found on EX01. Asking the System log for the same
        // event returns false.
        Assert.True(Controller.GetEventLog(new GetEventLogEntity { computerName = "EX01" }, "10062"));
        Assert.False(Controller.GetEventLog(new GetEventLogEntity { computerName = "EX01", logName = "System" }, "10062"));

        Assert.False(Controller.DetectRDBCorruption(new NewMailboxRepairRequestDetectEntity { rdbName = rdb }, new GetEventLogEntity()));
        // After the repair request, sCorruptedRDBrepair reads "repaired". A later
        // ValidateAndRepairRDB run then leaves sRDBCorrupted at "not corrupted".
        Assert.True(Controller.NewMailboxRepairRequest(new NewMailboxRepairRequestEntity { rdbName = rdb }));
        Assert.Equal("repaired", Controller.sCorruptedRDBrepair);
        Assert.True(Controller.ValidateAndRepairRDB(rdb));
        Assert.Equal("not corrupted", Controller.sRDBCorrupted);
    }

    [Fact]
    public void CorruptionChecksCanBeCancelledAndNeedAMountedDatabase()
    {
        string rdb = MountedRecoveryDatabase();
        // Setting the cancel flag makes the next call throw its matching canceled message. The
        // call resets the flag to false, so the flag must be set again before the repair request.
        Controller.bCancelRDBcorruptDetectRepair = true;
        Assert.Equal(Utility.GetString("Info_RDB_Corruption_Detect_Canceled"),
            Assert.Throws<Exception>(() => Controller.DetectRDBCorruption(new NewMailboxRepairRequestDetectEntity { rdbName = rdb }, new GetEventLogEntity())).Message);
        Assert.False(Controller.bCancelRDBcorruptDetectRepair);
        Controller.bCancelRDBcorruptDetectRepair = true;
        Assert.Equal(Utility.GetString("Info_RDB_Repair_Request_Canceled"),
            Assert.Throws<Exception>(() => Controller.NewMailboxRepairRequest(new NewMailboxRepairRequestEntity { rdbName = rdb })).Message);
        Assert.False(Controller.bCancelRDBcorruptDetectRepair);

        // Once the database is dismounted, detection throws a message starting with the
        // Exception_NewMailboxRepairRequestDetect text. A name that does not exist throws
        // "couldn't be found" instead.
        Controller.DisMountRDB(rdb);
        Assert.StartsWith(Utility.GetString("Exception_NewMailboxRepairRequestDetect"),
            Assert.Throws<Exception>(() => Controller.NewMailboxRepairRequestDetect(new NewMailboxRepairRequestDetectEntity { rdbName = rdb })).Message);
        Assert.Contains("couldn't be found",
            Assert.Throws<Exception>(() => Controller.NewMailboxRepairRequestDetect(new NewMailboxRepairRequestDetectEntity { rdbName = "RDB_none" })).Message);
    }

    [Fact]
    public void SearchIndexIsResetByTheAdministratorsScript()
    {
        // isResetSearchIndexValid looks for the named script under Scripts in the base directory.
        // A name that is not there gives false.
        Assert.False(Controller.isResetSearchIndexValid("Missing.ps1"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Scripts", "ResetSearchIndex.ps1"), AppContext.BaseDirectory + "\\Scripts\\ResetSearchIndex.ps1", true);
        Assert.True(Controller.isResetSearchIndexValid("ResetSearchIndex.ps1"));
        // The reset succeeds for DB01 but returns false for the recovery database "Legal hold
        // RDB".
        Assert.True(Controller.ResetSearchIndex("ResetSearchIndex.ps1", "-force", "DB01"));
        Assert.False(Controller.ResetSearchIndex("ResetSearchIndex.ps1", "-force", "Legal hold RDB"));
    }

    [Fact]
    public void MailboxesDomainsAndDatabasesComeFromTheServer()
    {
        // Domains, database names and server names are all returned as plain string arrays.
        Assert.Equal(new[] { "contoso.local", "fabrikam.test" }, Controller.GetExchangeDomainNames());
        IMailBoxDataBaseEntity databases = Controller.GetMailBoxDatabase();
        Assert.Equal(new[] { "DB01" }, databases.getDatabaseNames());
        Assert.Equal(new[] { "EX01" }, databases.getServerNames());

        Controller.NewMailBox("Carol Diaz", "Car0l!pass", "carol@contoso.local", "DB01");
        MailBoxEntity carol = Controller.GetExchangeMailBoxes().Single(m => m.Name == "Carol Diaz");
        Assert.Equal("carol@contoso.local", carol.SMTPAddress);
        Assert.Equal("EX01", carol.sServerName);
        // Creating a second mailbox with an SMTP address that is already taken fails with "already
        // in use".
        Assert.Contains("already in use", Assert.Throws<Exception>(() => Controller.NewMailBox("Carol", "x", "carol@contoso.local", "DB01")).Message);

        string[] names = Controller.WellKnownFolders();
        int[] values = Controller.WellKnownFolderNames();
        // WellKnownFolders and WellKnownFolderNames are parallel arrays: a name's index in the
        // first gives its EWS enum value in the second. For example, "Inbox" maps to
        // (int)WellKnownFolderName.Inbox.
        Assert.Equal((int)WellKnownFolderName.Inbox, values[Array.IndexOf(names, "Inbox")]);
    }

    [Fact]
    public void MailboxIsRestoredThroughARequest()
    {
        string rdb = MountedRecoveryDatabase();
        // RestoreMailBox takes the recovery database, a mailbox entry from GetMailBoxes, the
        // target address, a target root folder and the folders to include. It returns the request
        // identifier that the statistics and removal calls use.
        string request = Controller.RestoreMailBox(rdb, Controller.GetMailBoxes(rdb)[0], "bob@contoso.local", "Recovered", new[] { "Inbox" });
        IMailboxRestoreRequestEntity statistics = Controller.MailboxRestoreRequestStatistics(request);
        Assert.Equal("Completed", statistics.getStatus());
        Assert.Equal("100", statistics.getPercentComplete());
        // Restored folders appear under the root folder "Recovered". A slash-separated path such
        // as "Recovered/Inbox" lists that folder's subfolders.
        Assert.Equal(new[] { "Inbox" }, Controller.GetMailBoxFolders("bob@contoso.local", "1", "Recovered"));
        Assert.Equal(new[] { "Projects" }, Controller.GetMailBoxFolders("bob@contoso.local", "1", "Recovered/Inbox"));

        // A second restore of the same source mailbox throws while the first request still exists.
        // After RemoveMailboxRestoreRequest, the statistics lookup for that request throws as
        // well.
        Assert.Throws<Exception>(() => Controller.RestoreMailBox(rdb, "3f6c1a2e-8b4d-4c7a-9e15-2d8f0b6a4c31", "bob@contoso.local", "Again", null));
        Controller.RemoveMailboxRestoreRequest(request);
        Assert.Throws<Exception>(() => Controller.MailboxRestoreRequestStatistics(request));
    }
}
