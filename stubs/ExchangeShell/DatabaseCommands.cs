// Stand-in for the Exchange Management Shell's database commands and for eseutil (see Shell.cs).
// A recovery database's EDB file is the stand-in's own XML: <Edb State="Clean Shutdown|Dirty
// Shutdown" Logs="names of the log files a recovery replays">, holding <Mailbox Guid DisplayName
// Address> elements (folders and items as in the organization file) and <Corruption Type/>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Xml.Linq;
using ExchangeStandIn;

namespace ExchangeShell
{
    [Cmdlet(VerbsCommon.New, "MailboxDatabase")]
    public class NewMailboxDatabase : PSCmdlet
    {
        [Parameter(Mandatory = true)] public string Name { get; set; }
        [Parameter(Mandatory = true)] public string Server { get; set; }
        [Parameter] public string EdbFilePath { get; set; }
        [Parameter] public string LogFolderPath { get; set; }
        [Parameter] public SwitchParameter Recovery { get; set; }

        protected override void ProcessRecord()
        {
            if (Shell.Org.Databases.Any(d => string.Equals(d.Name, Name, StringComparison.OrdinalIgnoreCase)))
                ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("A database named " + Name + " already exists."), "DatabaseExists", ErrorCategory.ResourceExists, Name));
            if (!Shell.Org.Servers.Any(s => string.Equals(s.Name, Server, StringComparison.OrdinalIgnoreCase)))
                ThrowTerminatingError(new ErrorRecord(Shell.NotFound("server", Server), "ServerNotFound", ErrorCategory.ObjectNotFound, Server));
            StandInDatabase db = new StandInDatabase { Name = Name, Server = Server, Recovery = Recovery, EdbFilePath = EdbFilePath, LogFolderPath = LogFolderPath };
            Shell.Org.Databases.Add(db);
            WriteObject(GetMailboxDatabase.Info(db, false));
        }
    }

    [Cmdlet(VerbsCommon.Get, "MailboxDatabase")]
    public class GetMailboxDatabase : PSCmdlet
    {
        [Parameter(Position = 0)] public string Identity { get; set; }
        [Parameter] public string Server { get; set; }
        [Parameter] public SwitchParameter Status { get; set; }

        internal static PSObject Info(StandInDatabase d, bool status)
        {
            return Shell.Obj("Name", d.Name, "Identity", d.Name, "Server", d.Server, "Recovery", d.Recovery,
                "EdbFilePath", d.EdbFilePath, "LogFolderPath", d.LogFolderPath, "Mounted", status ? d.Mounted : (bool?)null);
        }

        protected override void ProcessRecord()
        {
            if (Identity != null)
                Shell.Database(Identity);
            foreach (StandInDatabase d in Shell.Org.Databases.ToList().Where(d => (Identity == null || string.Equals(d.Name, Identity, StringComparison.OrdinalIgnoreCase))
                && (Server == null || string.Equals(d.Server, Server, StringComparison.OrdinalIgnoreCase))))
                WriteObject(Info(d, Status));
        }
    }

    [Cmdlet("Mount", "Database")]
    public class MountDatabase : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            StandInDatabase db = Shell.Database(Identity);
            if (db.Recovery)
            {
                XElement edb = XElement.Load(db.EdbFilePath);
                if ((string)edb.Attribute("State") != "Clean Shutdown")
                    ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("Couldn't mount the database " + db.Name + ": the database file is in a dirty shutdown state."),
                        "DirtyShutdown", ErrorCategory.InvalidOperation, db.Name));
                db.Content = edb.Elements("Mailbox").Select(m => Mailbox.Load(Shell.Org, m, db.Name)).ToList();
                Shell.Corruptions[db.Name] = edb.Elements("Corruption").Select(c => (string)c.Attribute("Type")).ToList();
            }
            db.Mounted = true;
        }
    }

    [Cmdlet(VerbsData.Dismount, "Database", SupportsShouldProcess = true)]
    public class DismountDatabase : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        /// <summary>
        /// ShouldProcess is never called, so -WhatIf and -Confirm don't stop the dismount in this
        /// stub, unlike Exchange, which asks for confirmation and honors -WhatIf.
        /// </summary>
        protected override void ProcessRecord()
        {
            StandInDatabase db = Shell.Database(Identity);
            db.Mounted = false;
            db.Content.Clear();
        }
    }

    [Cmdlet(VerbsCommon.Remove, "MailboxDatabase", SupportsShouldProcess = true)]
    public class RemoveMailboxDatabase : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        /// <summary>
        /// As with Dismount-Database here, ShouldProcess is never called, so -WhatIf doesn't keep
        /// the database from being removed.
        /// </summary>
        protected override void ProcessRecord()
        {
            StandInDatabase db = Shell.Database(Identity);
            if (Shell.Org.Mailboxes.Any(m => m.Database == db.Name))
                ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("The database " + db.Name + " still holds mailboxes."), "DatabaseInUse", ErrorCategory.InvalidOperation, db.Name));
            Shell.Org.Databases.Remove(db);
        }
    }

    /// <summary>eseutil: /mh FILE shows a database's header; /r BASE /l LOGS /d PATH recovers it from its logs.</summary>
    [Cmdlet(VerbsLifecycle.Invoke, "EseUtil")]
    [Alias("eseutil")]
    public class InvokeEseUtil : PSCmdlet
    {
        /// <summary>
        /// Only /mh, /d and /l are read in this stub. Any call without /mh runs a recovery, and the
        /// log base name after /r is ignored. /mh prints only the State line. eseutil, by contrast,
        /// prints the whole header and needs /r with a log prefix to recover.
        /// </summary>
        [Parameter(ValueFromRemainingArguments = true)] public string[] Arguments { get; set; }

        private string Option(string name)
        {
            int i = Array.FindIndex(Arguments, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < Arguments.Length ? Arguments[i + 1] : null;
        }

        protected override void ProcessRecord()
        {
            if (Option("/mh") != null)
            {
                XElement edb = XElement.Load(Option("/mh"));
                WriteObject("Extensible Storage Engine Utilities (stand-in)");
                WriteObject("Database: " + Option("/mh"));
                WriteObject("        State: " + (string)edb.Attribute("State"));
                return;
            }
            string path = Option("/d");
            foreach (string file in Directory.Exists(path) ? Directory.GetFiles(path, "*.edb") : new[] { path })
            {
                XElement edb = XElement.Load(file);
                if ((string)edb.Attribute("State") == "Clean Shutdown")
                    continue;
                string missing = ((string)edb.Attribute("Logs") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .FirstOrDefault(log => !File.Exists(System.IO.Path.Combine(Option("/l"), log)));
                if (missing != null)
                    ThrowTerminatingError(new ErrorRecord(new IOException("Operation terminated with error -1216: the log file " + missing + " is missing."), "LogMissing", ErrorCategory.ObjectNotFound, missing));
                edb.SetAttributeValue("State", "Clean Shutdown");
                edb.Save(file);
            }
            WriteObject("Operation completed successfully.");
        }
    }

    [Cmdlet(VerbsCommon.New, "MailboxRepairRequest")]
    public class NewMailboxRepairRequest : PSCmdlet
    {
        [Parameter(Mandatory = true)] public string Database { get; set; }
        [Parameter(Mandatory = true)] public string[] CorruptionType { get; set; }
        [Parameter] public SwitchParameter DetectOnly { get; set; }

        /// <summary>Examines the database, fixes what it finds unless DetectOnly, and logs the request's start and end.</summary>
        protected override void ProcessRecord()
        {
            // The check runs at once, and the request comes back already finished at Progress 100.
            // In Exchange, the request is queued and the integrity check runs in the background.
            StandInDatabase db = Shell.Database(Database);
            if (!db.Mounted)
                ThrowTerminatingError(new ErrorRecord(new InvalidOperationException("The database " + db.Name + " is not mounted."), "NotMounted", ErrorCategory.InvalidOperation, db.Name));
            string id = Guid.NewGuid().ToString();
            Shell.Log(db.Server, 10047, "Information", "Online integrity check for request " + id + " started.");
            List<string> found = Shell.Corruptions.ContainsKey(db.Name)
                ? Shell.Corruptions[db.Name].Where(c => CorruptionType.Contains(c, StringComparer.OrdinalIgnoreCase)).ToList() : new List<string>();
            string status = "Succeeded";
            try
            {
                if (db.Recovery && !DetectOnly && found.Count > 0)
                {
                    XElement edb = XElement.Load(db.EdbFilePath);
                    edb.Elements("Corruption").Where(c => found.Contains((string)c.Attribute("Type"))).Remove();
                    edb.Save(db.EdbFilePath);
                    Shell.Corruptions[db.Name].RemoveAll(found.Contains);
                }
                foreach (string c in found)
                    Shell.Log(db.Server, 10062, "Warning", "Corruption of type " + c + " was detected" + (DetectOnly ? "" : " and fixed") + " for request " + id + ".");
                Shell.Log(db.Server, 10048, "Information", "Online integrity check for request " + id + " completed successfully.");
            }
            catch (IOException e)
            {
                status = "Failed";
                Shell.Log(db.Server, 10049, "Error", "Online integrity check for request " + id + " failed: " + e.Message);
            }
            PSObject request = Shell.Obj("Identity", id, "Name", id, "RequestGuid", id, "Database", db.Name, "Status", status,
                "DetectOnly", DetectOnly.IsPresent, "CorruptionsDetected", found.Count, "CorruptionsFixed", DetectOnly ? 0 : found.Count, "Progress", 100);
            lock (Shell.RepairRequests)
                Shell.RepairRequests.Add(request);
            WriteObject(request);
        }
    }

    [Cmdlet(VerbsCommon.Get, "MailboxRepairRequest")]
    public class GetMailboxRepairRequest : PSCmdlet
    {
        [Parameter(Mandatory = true, Position = 0)] public string Identity { get; set; }

        protected override void ProcessRecord()
        {
            WriteObject(Shell.Find(Shell.RepairRequests, Identity, "repair request"));
        }
    }
}
