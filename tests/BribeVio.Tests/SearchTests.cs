/*
 * Tests of searching the mailbox database into the discovery mailbox and of reading, restoring,
 * downloading and deleting the results. Each test starts from ExchangeTest's fresh copies and
 * logged-in Controller, builds a search entity with Search, and checks the outcome both through
 * Controller calls and directly in Organization.Current's mailboxes. A search leaves a top folder
 * named after its identity under the discovery mailbox, holding one subfolder per source mailbox,
 * and later calls find results by that folder name.
 */
using System;
using System.IO;
using System.Linq;
using BribeVio;
using ExchangeStandIn;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

public class SearchTests : ExchangeTest
{
    /// <summary>
    /// The identity names the result folder, and the only source mailbox is Alice Wood. The
    /// criteria callback adds filters before the entity is returned; when it is null, the search
    /// has no filters and matches all three of her messages.
    /// </summary>
    private static SearchRecoveryDBEntity Search(string identity, Action<SearchRecoveryDBEntity> criteria = null)
    {
        SearchRecoveryDBEntity search = new SearchRecoveryDBEntity();
        search.setIdentity(identity);
        search.setSourceMailboxesEntity(new MailBoxCollection { arrMailBoxes = new[] { "Alice Wood" }, arrSMTPAddress = new[] { "alice@contoso.local" } });
        criteria?.Invoke(search);
        return search;
    }

    /// <summary>
    /// Subjects are sorted so the expected arrays can be listed in order whatever order the search
    /// returns.
    /// </summary>
    private string[] Subjects(SearchRecoveryDBEntity search)
    {
        string folder = Controller.SearchRecoveryDB(search);
        return Controller.GetEmailsFromSearchResults(folder).Select(e => e.getSubject()).OrderBy(s => s).ToArray();
    }

    /// <summary>
    /// Returns null when no top folder has the name, which is how the tests show that a folder is
    /// gone.
    /// </summary>
    private static MailFolder TopFolder(string address, string name)
    {
        return MailboxOf(address).Folder(WellKnownFolderName.MsgFolderRoot).Folders.SingleOrDefault(f => f.Name == name);
    }

    [Fact]
    public void SearchCopiesMatchesIntoTheDiscoveryMailboxAndListsThemWithEveryField()
    {
        Assert.Equal("Budget", Controller.SearchRecoveryDB(Search("Budget", s => s.setSubject("budget"))));
        Assert.NotNull(TopFolder("DiscoverySearchMailbox@contoso.local", "Budget").Folders.Single(f => f.Name == "Alice Wood"));

        // The cast gives access to the typed properties checked below.
        EmailEntity q3 = (EmailEntity)Controller.GetEmailsFromSearchResults("Budget").Single(e => e.getSubject() == "Q3 budget");
        Assert.Equal(("bob@contoso.local", "Bob Lee"), (q3.FromAddress, q3.FromName));
        Assert.Equal("alice@contoso.local", q3.ToRecipients.Single().Address);
        Assert.Equal("Administrator", q3.CcRecipients.Single().Name);
        Assert.Empty(q3.BccRecipients);
        Assert.Equal("The Q3 budget is attached.", q3.Body);
        Assert.Equal(new DateTime(2026, 9, 14, 10, 0, 0), q3.DateTimeReceived);
        Assert.True(q3.HasAttachments);
        Assert.Equal("High", q3.Importance);
        // The copy keeps its original folder and mailbox, while its receiving address becomes the
        // discovery mailbox.
        Assert.Equal("Inbox", q3.ParentFolderName);
        Assert.Equal("alice@contoso.local", q3.OriginalMailBox.SMTPAddress);
        Assert.Equal("DiscoverySearchMailbox@contoso.local", q3.ReceivedByAddress);
        Assert.Contains("Subject: Q3 budget", q3.MimeContent);
        Assert.True(int.Parse(q3.Size) > 0);
    }

    [Fact]
    public void SearchIntoANamedFolder()
    {
        // The result folder takes the given name rather than the identity.
        Assert.Equal("Case 7", Controller.SearchRecoveryDBToFolder(Search("Budget", s => s.setSubject("lunch")), "Case 7"));
        Assert.Equal("Lunch", Controller.GetEmailsFromSearchResults("Case 7").Single().getSubject());

        // A host that fills only the mailbox names passes an empty address array.
        SearchRecoveryDBEntity byName = Search("Budget", s => s.setSubject("lunch"));
        // An empty address array still finds the mailbox by its name.
        byName.getSourceMailboxesEntity().setSMTPAddresses(new string[0]);
        Assert.Equal("Lunch", Controller.GetEmailsFromSearchResults(Controller.SearchRecoveryDBToFolder(byName, "Case 8")).Single().getSubject());
    }

    [Fact]
    public void EachCriterionNarrowsTheSearch()
    {
        Assert.Equal(new[] { "Lunch", "Q3 budget", "Q4 budget draft" }, Subjects(Search("All")));
        Assert.Equal(new[] { "Q4 budget draft" }, Subjects(Search("Body", s => s.setBody("draft numbers"))));
        Assert.Equal(new[] { "Q4 budget draft" }, Subjects(Search("Senders", s => s.setSenders(new[] { "administrator@contoso.local" }))));
        // Senders are combined with OR: the two senders together match all three messages, while
        // one of them alone matches only its own.
        Assert.Equal(new[] { "Lunch", "Q3 budget", "Q4 budget draft" }, Subjects(Search("Either", s => s.setSenders(new[] { "administrator@contoso.local", "bob@contoso.local" }))));
        Assert.Equal(new[] { "Q3 budget" }, Subjects(Search("Recipients", s => s.setRecipients(new[] { "administrator@contoso.local" }))));
        Assert.Equal(new[] { "Lunch", "Q3 budget" }, Subjects(Search("Dates", s => { s.setStartDate(new DateTime(2026, 9, 14)); s.setEndDate(new DateTime(2026, 9, 20)); })));
        Assert.Equal(new[] { "Q3 budget", "Q4 budget draft" }, Subjects(Search("Attachments", s => s.setHasAttachment(true))));
    }

    [Fact]
    public void CancelledSearchLeavesNothingBehind()
    {
        Controller.bCancelSearch = true;
        // A cancel flag set before the call makes the search throw with the cancel message, clear
        // the flag and leave no folder, so the same identity works on the next call.
        Assert.Equal(Utility.GetString("Info_User_Cancel_Search"), Assert.Throws<Exception>(() => Controller.SearchRecoveryDB(Search("Stopped"))).Message);
        Assert.False(Controller.bCancelSearch);
        Assert.Null(TopFolder("DiscoverySearchMailbox@contoso.local", "Stopped"));
        Assert.Equal("Stopped", Controller.SearchRecoveryDB(Search("Stopped")));
    }

    [Fact]
    public void AttachmentStatusFiltersTheResults()
    {
        Controller.SearchRecoveryDB(Search("All"));
        // Status 0 keeps all three results, 1 keeps the two with attachments, and 2 keeps only
        // Lunch, which has none.
        Assert.Equal(3, Controller.GetEmailsFromSearchResults("All", 0).Length);
        Assert.Equal(2, Controller.GetEmailsFromSearchResults("All", 1).Length);
        Assert.Equal("Lunch", Controller.GetEmailsFromSearchResults("All", 2).Single().getSubject());
    }

    [Fact]
    public void RecoveryMailboxIsRestoredAndSearched()
    {
        string rdb = MountedRecoveryDatabase();
        // The recovery mailbox is given as "Name (address)", and after the search it holds only
        // the address (450).
        SearchRecoveryDBEntity search = Search("Case 2013", s => { s.setRecoveryDBName(rdb); s.setRecoveryMailboxName("Bob Lee (bob@contoso.local)"); s.setSubject("budget"); });

        Assert.Equal("Completed", Controller.SearchRecoveryDB2013(search, Controller.GetMailBoxes(rdb)[0]));
        Assert.Equal("bob@contoso.local", search.getRecoveryMailboxName());
        EmailEntity[] found = Controller.GetEmailsFromRestoredMailBoxes(search, "Case 2013", 2);
        Assert.Equal(new[] { "Re: Q3 budget" }, found.Select(e => e.Subject));
        Assert.Equal("Sent Items", found[0].ParentFolderName);
    }

    [Fact]
    public void EmailsAreRestoredIntoOneFolderPerTarget()
    {
        Controller.SearchRecoveryDB(Search("Budget", s => s.setSubject("budget")));
        string[] ids = Controller.GetEmailsFromSearchResults("Budget").Select(e => e.getId()).ToArray();

        // Targets are separated by ';' in "Name (address)" form: two messages times two targets
        // gives 4. The second call puts 2 more into Bob's existing Recovered folder, so it holds
        // 4, not two folders.
        Assert.Equal(4, Controller.RestoreEmailsToMailBoxes(ids, "Bob Lee (bob@contoso.local);Administrator (administrator@contoso.local)", "Recovered"));
        Assert.Equal(2, Controller.RestoreEmailsToTarget(ids, new[] { new MailBoxEntity { SMTPAddress = "bob@contoso.local" } }, "Recovered"));
        Assert.Equal(4, TopFolder("bob@contoso.local", "Recovered").Items.Count);
        Assert.Equal(2, TopFolder("administrator@contoso.local", "Recovered").Items.Count);

        Assert.Equal(2, Controller.RestoreEmailsToMailBoxFolder(ids, "Bob Lee (bob@contoso.local)", (int)WellKnownFolderName.Inbox, "Recovered"));
        Assert.Equal(2, MailboxOf("bob@contoso.local").Folder(WellKnownFolderName.Inbox).Folders.Single(f => f.Name == "Recovered").Items.Count);
        // A folder id of -1 writes into the top-level Recovered folder, raising Bob's count from 4
        // to 6.
        Assert.Equal(2, Controller.RestoreEmailsToTargetFolderID(ids, new[] { new MailBoxEntity { SMTPAddress = "bob@contoso.local" } }, -1, "Recovered"));
        Assert.Equal(6, TopFolder("bob@contoso.local", "Recovered").Items.Count);

        // A bare address without the "Name (address)" form throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => Controller.RestoreEmailsToMailBoxes(ids, "bob@contoso.local", "Recovered"));
    }

    [Fact]
    public void EmailsGoBackToTheirOriginalMailboxWithTheirAttachments()
    {
        Controller.SearchRecoveryDB(Search("Budget", s => s.setSubject("budget")));
        // Status 1 keeps the two budget messages with attachments.
        IEmailEntity[] found = Controller.GetEmailsFromSearchResults("Budget", 1);

        Assert.Equal(2, Controller.RestoreEmailsToOriginal(found, "Recovered"));
        Assert.Equal(new[] { "budget.csv", "q4-draft.txt" }, TopFolder("alice@contoso.local", "Recovered").Items.SelectMany(i => i.Attachments).Select(a => a.Name).OrderBy(n => n));

        // The attachments folder does not exist beforehand; each file is written under its
        // attachment name.
        Assert.Equal(2, Controller.DownloadFileAttachments(found, Path.Combine(Work, "attachments")));
        Assert.Equal("Q3,125000", File.ReadAllText(Path.Combine(Work, "attachments", "budget.csv")));
    }

    [Fact]
    public void MailboxFoldersAreListedByScope()
    {
        // Scope "0" lists top folders, "1" lists the children of a folder path, and "2" lists the
        // well-known folder names in ordinal order; an unknown path throws.
        Assert.Contains("Inbox", Controller.GetMailBoxFolders("alice@contoso.local", "0", ""));
        Assert.Equal(new[] { "Projects" }, Controller.GetMailBoxFolders("alice@contoso.local", "1", "Inbox"));
        Assert.Equal(Controller.WellKnownFolders().OrderBy(n => n, StringComparer.Ordinal), Controller.GetMailBoxFolders("alice@contoso.local", "2", ""));
        Assert.Throws<Exception>(() => Controller.GetMailBoxFolders("alice@contoso.local", "1", "Inbox/None"));
    }

    [Fact]
    public void RecoveryFoldersAreDeletedOneOrAll()
    {
        Controller.SearchRecoveryDB(Search("First"));
        Controller.SearchRecoveryDB(Search("Second"));
        Controller.SearchRecoveryDB(Search("Third"));

        // Deleting one folder by name leaves the other search folders in place.
        Controller.DeleteRecoveryFolder("First");
        Assert.Null(TopFolder("DiscoverySearchMailbox@contoso.local", "First"));
        Assert.NotNull(TopFolder("DiscoverySearchMailbox@contoso.local", "Second"));
        Controller.DeleteDiscoSearchMailbox();
        Assert.Null(TopFolder("DiscoverySearchMailbox@contoso.local", "Second"));
        Controller.SearchRecoveryDB(Search("Fourth"));
        // Only search result folders are removed; the mailbox's standard folders stay.
        Controller.DeleteRecoveryFolders();
        Assert.Null(TopFolder("DiscoverySearchMailbox@contoso.local", "Fourth"));
        Assert.NotNull(TopFolder("DiscoverySearchMailbox@contoso.local", "Inbox"));
    }

    [Fact]
    public void CleanUpRemovesRecoveryDatabasesAndFoldersWithOrWithoutStoredAccounts()
    {
        MountedRecoveryDatabase();
        Controller.SearchRecoveryDB(Search("Budget"));
        Controller.DeleteTempLogFolder();
        Assert.True(Controller.CleanUp(true));
        // Cleanup removes the recovery databases it created but keeps the one already in org.xml,
        // along with the search folders, and leaves the EDB file on disk.
        Assert.Equal(new[] { "Legal hold RDB" }, Organization.Current.Databases.Where(d => d.Recovery).Select(d => d.Name));
        Assert.Null(TopFolder("DiscoverySearchMailbox@contoso.local", "Budget"));
        Assert.True(File.Exists(EDB));

        // With no stored password, cleanup still succeeds and again leaves only that one recovery
        // database.
        Controller.mailServerpassword = "";
        MountedRecoveryDatabase();
        Assert.True(Controller.CleanUp(false));
        Assert.Single(Organization.Current.Databases, d => d.Recovery);
    }
}
