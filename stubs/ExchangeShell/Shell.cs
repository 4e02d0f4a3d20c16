// Stand-in for the Exchange Management Shell (a plain stand-in for the server, which can't run
// here): the state its commands keep beside the stand-in organization (ExchangeStandIn), which it
// shares with the EWS stand-in in the same process, and the helpers the commands use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using ExchangeStandIn;

namespace ExchangeShell
{
    internal static class Shell
    {
        internal static readonly List<PSObject> RestoreRequests = new List<PSObject>();
        internal static readonly List<PSObject> RepairRequests = new List<PSObject>();
        internal static readonly List<PSObject> Searches = new List<PSObject>();
        internal static readonly List<PSObject> EventLog = new List<PSObject>();
        /// <summary>The corruptions each mounted recovery database's EDB file records.</summary>
        internal static readonly Dictionary<string, List<string>> Corruptions = new Dictionary<string, List<string>>();

        internal static Organization Org { get { return Organization.Current; } }

        /// <summary>An object with the given properties, as the shell writes it.</summary>
        internal static PSObject Obj(params object[] namesAndValues)
        {
            PSObject o = new PSObject();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                o.Properties.Add(new PSNoteProperty((string)namesAndValues[i], namesAndValues[i + 1]));
            return o;
        }

        internal static object Get(PSObject o, string name)
        {
            return o.Properties[name].Value;
        }

        internal static void Set(PSObject o, string name, object value)
        {
            o.Properties[name].Value = value;
        }

        internal static Exception NotFound(string kind, string identity)
        {
            return new ItemNotFoundException("The " + kind + " \"" + identity + "\" couldn't be found.");
        }

        internal static StandInDatabase Database(string identity)
        {
            return Org.Databases.FirstOrDefault(d => string.Equals(d.Name, identity, StringComparison.OrdinalIgnoreCase)) ?? throw NotFound("database", identity);
        }

        internal static Mailbox Mailbox(string identity)
        {
            return Org.Mailboxes.FirstOrDefault(m => Is(m, identity)) ?? throw NotFound("mailbox", identity);
        }

        internal static bool Is(Mailbox m, string identity)
        {
            return new[] { m.Address, m.DisplayName, m.Guid.ToString(), m.Address.Split('@')[0] }.Any(n => string.Equals(n, identity, StringComparison.OrdinalIgnoreCase));
        }

        internal static PSObject Find(List<PSObject> list, string identity, string kind)
        {
            lock (list)
                return list.FirstOrDefault(o => string.Equals((string)Get(o, "Identity"), identity, StringComparison.OrdinalIgnoreCase)
                    || string.Equals((string)Get(o, "Name"), identity, StringComparison.OrdinalIgnoreCase)) ?? throw NotFound(kind, identity);
        }

        internal static void Log(string computer, long instanceId, string entryType, string message)
        {
            lock (EventLog)
                EventLog.Add(Obj("Index", EventLog.Count + 1, "InstanceId", instanceId, "EntryType", entryType, "Source", "MSExchangeIS Mailbox Store",
                    "Message", message, "TimeGenerated", DateTime.Now, "MachineName", computer, "LogName", "Application"));
        }

        /// <summary>The folder at a path of names below a folder, made where missing.</summary>
        internal static MailFolder Path(MailFolder under, IEnumerable<string> names)
        {
            foreach (string name in names)
                under = under.Folders.FirstOrDefault(f => f.Name == name) ?? under.CreateFolder(name);
            return under;
        }

        /// <summary>The names of the folders from below the top of the mailbox down to the folder.</summary>
        internal static List<string> NamesOf(MailFolder folder)
        {
            List<string> names = new List<string>();
            for (; folder != null && folder.WellKnown != Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot; folder = folder.Parent)
                names.Insert(0, folder.Name);
            return names;
        }
    }
}
