// Stand-in for the Exchange Management Shell's mailbox, restore request and mailbox search
// commands (see Shell.cs). Restore requests and searches do their work when they are made or
// started, so their statistics show them completed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security;
using ExchangeStandIn;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeShell
{
    [Cmdlet(VerbsCommon.Get, "Mailbox")]
    public class GetMailbox : PSCmdlet
    {
        [Parameter(Position = 0)] public string Identity { get; set; }
        /// <summary>
        /// ResultSize is accepted but ignored, so every mailbox is written. Exchange stops at 1000
        /// results by default and warns unless ResultSize is set.
        /// </summary>
        [Parameter] public string ResultSize { get; set; }

        internal static PSObject Info(Mailbox m)
        {
            return Shell.Obj("Name", m.Address.Split('@')[0], "DisplayName", m.DisplayName, "PrimarySmtpAddress", m.Address,
                "Database", m.Database, "ServerName", Shell.Org.ServerOf(m)?.Name, "ExchangeGuid", m.Guid);
        }

        protected override void ProcessRecord()
        {
            if (Identity != null)
                WriteObject(Info(Shell.Mailbox(Identity)));
            else
                WriteObject(Shell.Org.Mailboxes.Select(Info).ToList(), true);
        }
    }

    [Cmdlet(VerbsCommon.New, "Mailbox")]
    public class NewMailbox : PSCmdlet
    {
        [Parameter(Mandatory = true)] public string Name { get; set; }
        [Parameter(Mandatory = true)] public string UserPrincipalName { get; set; }
        [Parameter(Mandatory = true)] public SecureString Password { get; set; }
        [Parameter(Mandatory = true)] public string Database { get; set; }

        protected override void ProcessRecord()
        {
            Shell.Database(Database);
            if (Shell.Org.Mailbox(UserPrincipalName) != null)
                ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("The address " + UserPrincipalName + " is already in use."), "AddressInUse", ErrorCategory.ResourceExists, UserPrincipalName));
            Shell.Org.Users.Add(new StandInUser { Name = UserPrincipalName.Split('@')[0], Address = UserPrincipalName, Domain = "",
                Password = new System.Net.NetworkCredential("", Password).Password });
            Mailbox m = new Mailbox(Shell.Org, UserPrincipalName, Name, Database);
            Shell.Org.Mailboxes.Add(m);
            WriteObject(GetMailbox.Info(m));
        }
    }

    [Cmdlet(VerbsCommon.Get, "MailboxStatistics")]
    public class GetMailboxStatistics : PSCmdlet
    {
        [Parameter(Mandatory = true)] public string Database { get; set; }

        protected override void ProcessRecord()
        {
            StandInDatabase db = Shell.Database(Database);
            if (!db.Mounted)
                ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("The database " + db.Name + " is not mounted."), "NotMounted", ErrorCategory.InvalidOperation, db.Name));
            foreach (Mailbox m in db.Recovery ? db.Content : Shell.Org.Mailboxes.Where(m => m.Database == db.Name).ToList())
                WriteObject(Shell.Obj("DisplayName", m.DisplayName, "MailboxGuid", m.Guid, "Database", db.Name, "ItemCount", m.AllFolders.Sum(f => f.Items.Count)));
        }
    }

    [Cmdlet(VerbsCommon.New, "MailboxRestoreRequest")]
    public class NewMailboxRestoreRequest : PSCmdlet
    {
        [Parameter] public string Name { get; set; } = "MailboxRestore";
        [Parameter(Mandatory = true)] public string SourceDatabase { get; set; }
        [Parameter(Mandatory = true)] public string SourceStoreMailbox { get; set; }
        [Parameter(Mandatory = true)] public string TargetMailbox { get; set; }
        [Parameter] public string TargetRootFolder { get; set; }
        [Parameter] public string[] IncludeFolders { get; set; }
        /// <summary>
        /// AllowLegacyDNMismatch is never read, and no LegacyExchangeDN check is made. Exchange
        /// refuses a restore into a mailbox whose LegacyExchangeDN differs from the source's unless
        /// this switch is given.
        /// </summary>
        [Parameter] public SwitchParameter AllowLegacyDNMismatch { get; set; }

        /// <summary>Copies the folders of a recovery database's mailbox into a mailbox, under TargetRootFolder.</summary>
        protected override void ProcessRecord()
        {
            StandInDatabase db = Shell.Database(SourceDatabase);
            Mailbox source = db.Content.FirstOrDefault(m => Shell.Is(m, SourceStoreMailbox)) ?? throw Shell.NotFound("mailbox in database " + db.Name, SourceStoreMailbox);
            Mailbox target = Shell.Mailbox(TargetMailbox);
            string identity = target.Address + "\\" + Name;
            lock (Shell.RestoreRequests)
                if (Shell.RestoreRequests.Any(r => (string)Shell.Get(r, "Identity") == identity))
                    ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("The restore request " + identity + " already exists."), "RequestExists", ErrorCategory.ResourceExists, identity));

            MailFolder root = Shell.Path(target.Folder(WellKnownFolderName.MsgFolderRoot), string.IsNullOrEmpty(TargetRootFolder) ? new string[0] : new[] { TargetRootFolder });
            int copied = 0;
            foreach (MailFolder folder in source.Folder(WellKnownFolderName.MsgFolderRoot).Descendants().Skip(1).ToList())
            {
                List<string> names = Shell.NamesOf(folder);
                if (IncludeFolders != null && IncludeFolders.Length > 0 && !IncludeFolders.Any(f => string.Equals(f.Trim('/', '*', '#'), names[0], StringComparison.OrdinalIgnoreCase)))
                    continue;
                MailFolder into = Shell.Path(root, names);
                foreach (MailItem item in folder.Items.ToList())
                {
                    into.CreateItem(item.Clone());
                    copied++;
                }
            }
            PSObject request = Shell.Obj("Identity", identity, "Name", Name, "RequestGuid", Guid.NewGuid(), "TargetMailbox", target.Address,
                "Status", "Completed", "PercentComplete", 100, "ItemsTransferred", copied);
            lock (Shell.RestoreRequests)
                Shell.RestoreRequests.Add(request);
            WriteObject(request);
        }
    }

    [Cmdlet(VerbsCommon.Get, "MailboxRestoreRequestStatistics")]
    public class GetMailboxRestoreRequestStatistics : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            WriteObject(Shell.Find(Shell.RestoreRequests, Identity, "restore request"));
        }
    }

    [Cmdlet(VerbsCommon.Remove, "MailboxRestoreRequest", SupportsShouldProcess = true)]
    public class RemoveMailboxRestoreRequest : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        /// <summary>
        /// ShouldProcess is never called, so -WhatIf and -Confirm don't stop the removal in this
        /// stub.
        /// </summary>
        protected override void ProcessRecord()
        {
            PSObject request = Shell.Find(Shell.RestoreRequests, Identity, "restore request");
            lock (Shell.RestoreRequests)
                Shell.RestoreRequests.Remove(request);
        }
    }

    [Cmdlet(VerbsCommon.New, "MailboxSearch")]
    public class NewMailboxSearch : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Name { get; set; }
        [Parameter(Mandatory = true)] public string[] SourceMailboxes { get; set; }
        [Parameter(Mandatory = true)] public string TargetMailbox { get; set; }
        [Parameter] public string SearchQuery { get; set; }

        protected override void ProcessRecord()
        {
            lock (Shell.Searches)
                if (Shell.Searches.Any(s => string.Equals((string)Shell.Get(s, "Name"), Name, StringComparison.OrdinalIgnoreCase)))
                    ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("A mailbox search named " + Name + " already exists."), "SearchExists", ErrorCategory.ResourceExists, Name));
            foreach (string m in SourceMailboxes)
                Shell.Mailbox(m);
            PSObject search = Shell.Obj("Identity", Name, "Name", Name, "SourceMailboxes", SourceMailboxes, "TargetMailbox", Shell.Mailbox(TargetMailbox).Address,
                "SearchQuery", SearchQuery, "Status", "NotStarted", "ResultNumber", 0, "TargetFolder", Name);
            lock (Shell.Searches)
                Shell.Searches.Add(search);
            WriteObject(search);
        }
    }

    [Cmdlet(VerbsLifecycle.Start, "MailboxSearch", SupportsShouldProcess = true)]
    public class StartMailboxSearch : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        /// <summary>Copies the matching items of each source mailbox into the target mailbox's folder named after the search, one subfolder a mailbox.</summary>
        protected override void ProcessRecord()
        {
            // ShouldProcess is never called, so -WhatIf still runs the search and copies the
            // items.
            PSObject search = Shell.Find(Shell.Searches, Identity, "mailbox search");
            Mailbox target = Shell.Mailbox((string)Shell.Get(search, "TargetMailbox"));
            MailFolder results = Shell.Path(target.Folder(WellKnownFolderName.MsgFolderRoot), new[] { (string)Shell.Get(search, "Name") });
            int found = 0;
            Shell.Set(search, "Status", "InProgress");
            foreach (string identity in (string[])Shell.Get(search, "SourceMailboxes"))
            {
                Mailbox source = Shell.Mailbox(identity);
                MailFolder into = Shell.Path(results, new[] { source.DisplayName });
                foreach (MailFolder folder in source.Folder(WellKnownFolderName.MsgFolderRoot).Descendants().Skip(1).ToList())
                    foreach (MailItem item in folder.Items.Where(i => Query.Matches(i, (string)Shell.Get(search, "SearchQuery"))).ToList())
                    {
                        Shell.Path(into, Shell.NamesOf(folder)).CreateItem(item.Clone());
                        found++;
                    }
            }
            Shell.Set(search, "ResultNumber", found);
            Shell.Set(search, "Status", "Succeeded");
        }
    }

    [Cmdlet(VerbsCommon.Get, "MailboxSearch")]
    public class GetMailboxSearch : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            WriteObject(Shell.Find(Shell.Searches, Identity, "mailbox search"));
        }
    }

    [Cmdlet(VerbsLifecycle.Stop, "MailboxSearch", SupportsShouldProcess = true)]
    public class StopMailboxSearch : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            PSObject search = Shell.Find(Shell.Searches, Identity, "mailbox search");
            if ((string)Shell.Get(search, "Status") == "InProgress" || (string)Shell.Get(search, "Status") == "NotStarted")
                Shell.Set(search, "Status", "Stopped");
        }
    }

    [Cmdlet(VerbsCommon.Remove, "MailboxSearch", SupportsShouldProcess = true)]
    public class RemoveMailboxSearch : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            // -WhatIf is ignored here too: the search is removed at once.
            PSObject search = Shell.Find(Shell.Searches, Identity, "mailbox search");
            lock (Shell.Searches)
                Shell.Searches.Remove(search);
        }
    }
}
