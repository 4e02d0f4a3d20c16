/*
 * Tests of the Controller's input checks, run on a plain Controller with no working folder, shell
 * session or start checks, since the class does not derive from ExchangeTest. Each check is called
 * with one field blank or wrong at a time; a failing check returns false and leaves a status text
 * that begins with the localized message for that field, and a passing one returns true.
 */
using System;
using BribeVio;
using Xunit;

public class InputCheckTests
{
    private readonly Controller controller = new Controller();

    /// <summary>
    /// Reads the status from the same controller field the check ran on, so a result from another
    /// instance would be paired with the wrong message. StartsWith lets the status carry more text
    /// after the message.
    /// </summary>
    private void Fails(bool result, string key)
    {
        Assert.False(result);
        Assert.StartsWith(Utility.GetString(key), controller.returnStatus());
    }

    [Fact]
    public void StartChecksReportTheFirstEmptyField()
    {
        // The two user and password fields hold values, so each call isolates one blank field and
        // its message.
        Fails(controller.ValidateStartUI("EX01", "u", "p", "", "", "", "en", "CONTOSO"), "Error_Cas_Name_Cannot_Empty");
        Fails(controller.ValidateStartUI("EX01", "u", "p", "EX01", "", "p", "en", "CONTOSO"), "Error_Cas_UserName_Cannot_Empty");
        Fails(controller.ValidateStartUI("EX01", "u", "p", "EX01", "u", "", "en", "CONTOSO"), "Error_Cas_Password_Cannot_Empty");
        Fails(controller.ValidateStartUI("", "u", "p", "EX01", "u", "p", "en", "CONTOSO"), "Error_Mailserver_Name_Cannot_Empty");
        Fails(controller.ValidateStartUI("EX01", "", "p", "EX01", "u", "p", "en", "CONTOSO"), "Error_Mailserver_UserName_Cannot_Empty");
        Fails(controller.ValidateStartUI("EX01", "u", "", "EX01", "u", "p", "en", "CONTOSO"), "Error_Mailserver_Password_Cannot_Empty");

        // A domain-qualified login such as CONTOSO\admin passes, leaves an empty status, and
        // stores only the part after the backslash as the mail server user name. That name is read
        // through the type, so it outlives this controller; the assembly-wide attribute in
        // ExchangeTest turns off parallel tests.
        Assert.True(controller.ValidateStartUI("EX01", "CONTOSO\\admin", "p", "EX01", "admin", "p", "en", "CONTOSO"));
        Assert.Equal("", controller.returnStatus());
        Assert.Equal("admin", Controller.mailServerunm);
    }

    [Fact]
    public void SearchChecksAddressesThenDates()
    {
        DateTime day = new DateTime(2026, 9, 1);
        // One bad entry in a comma-separated address list fails the whole check.
        Fails(controller.ValidateSearchUI("", "alice@contoso.local,not-an-address", "", day, day, ""), "Error_Email_Invaild");
        Fails(controller.ValidateSearchUI("", "", "bob@", day, day, ""), "Error_Email_Invaild");
        // A start date one day after the end date fails, while equal dates pass at 293.
        Fails(controller.ValidateSearchUI("", "", "", day.AddDays(1), day, ""), "Error_Date_Invalid");
        Assert.True(controller.ValidateSearchUI("budget", "alice@contoso.local", "bob@contoso.local,x@fabrikam.test", day, day.AddDays(1), ""));
        // Spaces after the commas are accepted.
        Assert.True(controller.ValidateSearchUI("", "alice@contoso.local, bob@contoso.local", "bob@contoso.local, x@fabrikam.test", day, day, ""));
        // An empty address counts as valid, so blank address fields pass; "a@b" fails because its
        // domain has no dot.
        Assert.True(controller.isValidEmail(""));
        Assert.False(controller.isValidEmail("a@b"));
    }

    [Fact]
    public void SelectionChecksNeedEveryChoice()
    {
        // A zero in any of the four selection arguments fails with that position's own message.
        Fails(controller.ValidateRestoreMailbox(0, 1, 1, 1), "Error_Select_Source_Mailbox");
        Fails(controller.ValidateRestoreMailbox(1, 0, 1, 1), "Error_Select_Source_Folders");
        Fails(controller.ValidateRestoreMailbox(1, 1, 0, 1), "Error_Select_Target_Mailbox");
        Fails(controller.ValidateRestoreMailbox(1, 1, 1, 0), "Error_Select_Target_Folder");
        Assert.True(controller.ValidateRestoreMailbox(1, 1, 1, 1));
        Fails(controller.ValidateMailboxDBSelection(0), "Error_Mailbox_Database");
        Assert.True(controller.ValidateMailboxDBSelection(2));
        // A folder name is required only when the first argument is true.
        Fails(controller.ValidateNewTargetFolder(true, ""), "Error_Select_Target_Folder");
        Assert.True(controller.ValidateNewTargetFolder(false, ""));
        Assert.True(controller.ValidateNewTargetFolder(true, "Recovered"));
    }

    [Fact]
    public void RecoveryDatabasesAreSetFromAnInterfaceTypedArray()
    {
        RDBEntityCollection collection = new RDBEntityCollection();
        // The collection takes an array typed by the interface and still exposes the concrete
        // entity's name.
        collection.setRDBEntity(new IRecoveryDBEntity[] { new RecoveryDBEntity { sRecoveryDB = "RDB_1" } });
        Assert.Equal("RDB_1", collection.arrRDBEntity[0].sRecoveryDB);
    }

    [Fact]
    public void NewMailboxChecksNamesDomainAndPasswords()
    {
        Fails(controller.ValidateNewMailboxCreation("", "carol", 1, "p", "p"), "Error_Name_Cannot_Empty");
        Fails(controller.ValidateNewMailboxCreation("Carol", "", 1, "p", "p"), "Error_UserLogon_Name_Cannot_Empty");
        // A domain selection of 0 counts as no domain chosen.
        Fails(controller.ValidateNewMailboxCreation("Carol", "carol", 0, "p", "p"), "Error_Domain_Name");
        Fails(controller.ValidateNewMailboxCreation("Carol", "carol", 1, "", "p"), "Error_Password_Cannot_Empty");
        Fails(controller.ValidateNewMailboxCreation("Carol", "carol", 1, "p", ""), "Error_Confirm_Password_Cannot_Empty");
        Fails(controller.ValidateNewMailboxCreation("Carol", "carol", 1, "p", "q"), "Error_Passwords_Mismatched");
        // The test expects "p " and "p" to count as the same password, so a trailing space does
        // not cause a mismatch.
        Assert.True(controller.ValidateNewMailboxCreation("Carol", "carol", 1, "p ", "p"));
    }

    [Fact]
    public void WindowsLogonFailsOnThisSystem()
    {
        Assert.False(controller.ValidateUser("CONTOSO", "administrator", "Adm1n!pass"));
    }

    [Fact]
    public void PrerequisiteRulesAreListedInOrderAndAnUnknownOneFails()
    {
        // The rules come back with ids 1 to 5 in that order; id 0 is not among them, and checking
        // it fails with exactly the version message.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Array.ConvertAll(controller.GetExchangePrerequisites(), r => r.RuleID));
        Assert.False(controller.CheckExchangePrerequisite(0));
        Assert.Equal(Utility.GetString("Error_Exchange_Version"), controller.returnStatus());
    }
}
