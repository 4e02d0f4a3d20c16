// Does the host's part for EWSCSharp: creates the notification manager, subscribes to a mailbox
// of the stand-in organization (org.xml), makes mail arrive and folders change there, and prints
// what reaches the callbacks.
using System;
using System.Threading;
using EWSCSharp;
using ExchangeStandIn;
using Microsoft.Exchange.WebServices.Data;

class Program
{
    static void Main()
    {
        EWSManager manager = new EWSManager("administrator", "Adm1n!pass", "CONTOSO");
        manager.showFolderEvents = true;
        // The {6:s} format prints the event time in sortable form, yyyy-MM-ddTHH:mm:ss.
        manager.setOnEvent((no, type, entity, id, messageId, subject, path, size, time) =>
            Console.WriteLine("event {0}: type {1} entity {2} \"{3}\" in {4}, {5} bytes, {6:s}", no, type, entity, subject, path, size, time));
        manager.setOnMessage((no, type, message, percentage) => Console.WriteLine("message {0}: [{1}] {2}", no, type, message));
        manager.setOnError(no => Console.WriteLine("error {0}: connection lost", no));
        Thread.Sleep(500);

        Console.WriteLine("Subscribe: " + manager.Subscribe(1, "alice@contoso.local"));

        ExchangeStandIn.Mailbox mailbox = Organization.Current.Mailbox("alice@contoso.local");
        MailFolder inbox = mailbox.Folder(WellKnownFolderName.Inbox);
        inbox.Deliver(new MailItem { Subject = "Budget 2027", From = "bob@contoso.local", To = "alice@contoso.local", Body = "Figures attached." });
        MailFolder archive = inbox.CreateFolder("Archive");
        // Find returns null when no Projects folder exists, and Items[0] needs at least one item
        // in it; either gap throws here. The first item is moved, then the whole Projects folder
        // is copied into Archive.
        inbox.Folders.Find(f => f.Name == "Projects").Items[0].MoveTo(archive);
        inbox.Folders.Find(f => f.Name == "Projects").CopyTo(archive);
        Thread.Sleep(1500);

        // Drops the open connections from the organization's side, the case the setOnError
        // callback prints as a lost connection, before Unsubscribe and Dispose end the
        // subscription.
        Organization.Current.DropConnections();
        Thread.Sleep(500);
        Console.WriteLine("Unsubscribe: " + manager.Unsubscribe(1));
        manager.Dispose();
    }
}
