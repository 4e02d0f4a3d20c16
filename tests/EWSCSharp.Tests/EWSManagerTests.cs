/*
 * Tests EWSManager notifications against a mail organization loaded from org.xml. Each numbered
 * mailbox subscription turns folder and item changes into onEvent callbacks, a lost connection
 * into onError, and log text into onMessage. The callbacks arrive on the manager's threads, so
 * each one pushes a formatted string into a BlockingCollection. The test thread takes from that
 * collection with a 3-second timeout, and a null result means nothing arrived. Each test builds a
 * new manager in the constructor, and Dispose unsubscribes everything before disposing it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using EWSCSharp;
using ExchangeStandIn;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

public class EWSManagerTests : IDisposable
{
    private const string MAILBOX = "carol@test.local";
    /// <summary>
    /// Each queue is filled by one callback and emptied only by the test thread, so items are read
    /// in the order the manager reported them.
    /// </summary>
    private readonly BlockingCollection<string> events = new BlockingCollection<string>();
    private readonly BlockingCollection<string> messages = new BlockingCollection<string>();
    private readonly BlockingCollection<int> errors = new BlockingCollection<int>();
    private readonly EWSManager manager;
    private readonly MailFolder inbox;

    public EWSManagerTests()
    {
        Environment.SetEnvironmentVariable("EXCHANGE_STANDIN_ORG", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "org.xml"));
        inbox = Organization.Current.Mailbox(MAILBOX).Folder(WellKnownFolderName.Inbox);
        manager = new EWSManager("admin", "secret", "TEST");
        // An event is recorded as subscription number, type, entity, subject and path separated by
        // spaces. For example, "1 6 0 Report \Inbox" means subscription 1, type 6, entity 0.
        manager.setOnEvent((no, type, entity, id, messageId, subject, path, size, time) => events.Add(no + " " + type + " " + entity + " " + subject + " " + path));
        // A message is recorded as type, percentage and text. The tests match the type and
        // percentage digits against this layout.
        manager.setOnMessage((no, type, message, percentage) => messages.Add(type + " " + percentage + " " + message));
        manager.setOnError(no => errors.Add(no));
        Thread.Sleep(500); // the worker threads open the queues
    }

    public void Dispose()
    {
        manager.UnsubscribeAll();
        manager.Dispose();
    }

    private string NextEvent()
    {
        string e;
        // Returns null after 3000 ms with no event, which is how the tests assert that nothing was
        // reported.
        return events.TryTake(out e, 3000) ? e : null;
    }

    private string NextMessage(string containing)
    {
        string m;
        // Skips messages that do not contain the text and keeps waiting, so unrelated log lines do
        // not break an assertion. Returns null once no message arrives for 3 seconds.
        while (messages.TryTake(out m, 3000))
            if (m.Contains(containing))
                return m;
        return null;
    }

    [Fact]
    public void SubscribedMailboxReportsNewMailWithSubjectAndPath()
    {
        Assert.True(manager.Subscribe(1, MAILBOX));
        inbox.Deliver(new MailItem { Subject = "Report" });

        // One delivery gives two events in this order: type 6, then type 1. Both carry the subject
        // and the folder path.
        Assert.Equal("1 6 0 Report \\Inbox", NextEvent());
        Assert.Equal("1 1 0 Report \\Inbox", NextEvent());
    }

    [Fact]
    public void FolderCreationReachesTheHostOnlyWhenFolderEventsAreShown()
    {
        // With queryMore on but showFolderEvents off, creating "Hidden" gives no event. Once
        // showFolderEvents is true, creating "Shown" arrives with entity 1.
        manager.queryMore = true;
        Assert.True(manager.Subscribe(1, MAILBOX));
        inbox.CreateFolder("Hidden");
        Assert.Null(NextEvent());

        manager.showFolderEvents = true;
        inbox.CreateFolder("Shown");
        Assert.Equal("1 6 1 Shown \\Inbox", NextEvent());
    }

    [Fact]
    public void UnsubscribedMailboxReportsNothing()
    {
        Assert.True(manager.Subscribe(1, MAILBOX));
        // Subscribing a number that is already subscribed, and unsubscribing one that is not, both
        // return false.
        Assert.False(manager.Subscribe(1, MAILBOX));
        Assert.True(manager.Unsubscribe(1));
        Assert.False(manager.Unsubscribe(1));
        Assert.True(manager.Subscribe(2, MAILBOX));
        Assert.True(manager.Subscribe(3, MAILBOX));
        Assert.True(manager.UnsubscribeAll());

        inbox.Deliver(new MailItem { Subject = "Unheard" });
        Assert.Null(NextEvent());
    }

    [Fact]
    public void DebugMessagesReachTheHostOnlyInDebugMode()
    {
        // A type 4 message is dropped unless isDebugMode is true. The one-argument form is
        // reported as type 1 with the current progress, 0 here.
        manager.OutputMessage(4, "debug one");
        manager.OutputMessage("info one");
        Assert.Equal("1 0 info one", NextMessage("one"));

        manager.isDebugMode = true;
        manager.OutputMessage(4, "debug two");
        Assert.Equal("4 0 debug two", NextMessage("two"));
    }

    [Fact]
    public void LostConnectionReachesOnError()
    {
        Assert.True(manager.Subscribe(7, MAILBOX));
        // Dropping the server connections makes onError fire with the subscription's number, 7.
        Organization.Current.DropConnections();

        int no;
        Assert.True(errors.TryTake(out no, 3000));
        Assert.Equal(7, no);
    }

    [Fact]
    public void WrongPasswordOrMissingImpersonationRightFailsTheSubscription()
    {
        // One manager has a wrong password and the other a user without the impersonation right.
        // Both write into the shared messages queue using a format with no percentage.
        EWSManager wrong = new EWSManager("admin", "wrong", "TEST");
        EWSManager unentitled = new EWSManager("eve", "secret", "TEST");
        wrong.setOnMessage((no, type, message, percentage) => messages.Add(type + " " + message));
        unentitled.setOnMessage((no, type, message, percentage) => messages.Add(type + " " + message));
        Thread.Sleep(500);

        Assert.False(wrong.Subscribe(1, MAILBOX));
        Assert.Contains("(401) Unauthorized", NextMessage("Subscribe notification failed"));
        Assert.False(unentitled.Subscribe(1, MAILBOX));
        Assert.Contains("permission to impersonate", NextMessage("Subscribe notification failed"));
        wrong.Dispose();
        unentitled.Dispose();
    }

    [Fact]
    public void DuplicateNewMailIsDroppedOnlyWithoutMLR()
    {
        // With bMLR false, one delivery yields a single event whose expected subject is empty. The
        // duplicate new-mail event is not reported.
        manager.bMLR = false;
        Assert.True(manager.Subscribe(1, MAILBOX));
        inbox.Deliver(new MailItem { Subject = "Once" });

        Assert.Equal("1 6 0  \\Inbox", NextEvent());
        Assert.Null(NextEvent());
    }

    [Fact]
    public void EventsInExcludedFoldersAreDropped()
    {
        Assert.True(manager.Subscribe(1, MAILBOX));
        // An item created in the Conflicts folder gives no event, so the first event received is
        // the one for the Inbox item.
        Organization.Current.Mailbox(MAILBOX).Folder(WellKnownFolderName.Conflicts).CreateItem(new MailItem { Subject = "Conflict" });
        inbox.CreateItem(new MailItem { Subject = "Kept" });

        Assert.Equal("1 6 0 Kept \\Inbox", NextEvent());
    }

    [Fact]
    public void MovedItemIsReportedAsDeleteThenMove()
    {
        Assert.True(manager.Subscribe(1, MAILBOX));
        MailFolder projects = inbox.Folders.First(f => f.Name == "Projects");
        // A move from Projects to Inbox is reported as type 2 with the old path, then type 4 with
        // the new path.
        projects.Items.First(i => i.Subject == "Plan").MoveTo(inbox);

        Assert.Equal("1 2 0 Plan \\Inbox\\Projects", NextEvent());
        Assert.Equal("1 4 0 Plan \\Inbox", NextEvent());
    }

    [Fact]
    public void ServerVersionNumbersMapToExchangeVersions()
    {
        // A mapped version number sets both exchangeVersion and isSpecifyVersion. An unmapped
        // number clears isSpecifyVersion and leaves exchangeVersion at its previous value,
        // Exchange2013 in the last assertion.
        manager.setExchangeVersion(0x000E0005);
        Assert.True(manager.isSpecifyVersion);
        Assert.Equal(ExchangeVersion.Exchange2010_SP2, manager.exchangeVersion);
        manager.setExchangeVersion(0x000F0001);
        Assert.Equal(ExchangeVersion.Exchange2013, manager.exchangeVersion);

        manager.setExchangeVersion(0x00100000);
        Assert.False(manager.isSpecifyVersion);
        manager.setExchangeVersion(0x000D0000);
        Assert.False(manager.isSpecifyVersion);
        Assert.Equal(ExchangeVersion.Exchange2013, manager.exchangeVersion);
    }

    [Fact]
    public void ProgressIsClampedBetweenNoneAndAll()
    {
        // A value above 100 is reported as 100. After the two negative updates, the reported
        // percentage must stay at 0 and not go below it.
        manager.updateProgress(150, true);
        manager.OutputMessage("full");
        Assert.Equal("1 100 full", NextMessage("full"));

        manager.updateProgress(-30);
        manager.updateProgress(-80);
        manager.OutputMessage("empty");
        Assert.Equal("1 0 empty", NextMessage("empty"));
    }

    [Fact]
    public void LongLogTextLosesItsMiddle()
    {
        string marker = Guid.NewGuid().ToString("N");
        // Writes more than 5000 characters after a unique marker: a run of "a", a middle run of
        // "m", and a run of "z". The entry must contain " ... " and no "mmm", so the middle block
        // is the part that was cut.
        manager.AppendToLog(marker + new string('a', 2100) + new string('m', 800) + new string('z', 2100));

        string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Notifications.log"));
        string entry = log.Substring(log.IndexOf(marker));
        Assert.Contains(" ... ", entry);
        Assert.DoesNotContain("m", entry.Substring(marker.Length, 2048 - marker.Length + 10));
        Assert.DoesNotContain("mmm", entry);
    }
}
