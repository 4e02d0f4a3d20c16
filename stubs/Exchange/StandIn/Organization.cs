// Stand-in for an Exchange organization (a plain stand-in for the server, which can't run here).
// It reads the XML file named by EXCHANGE_STANDIN_ORG, keeps it in memory, and raises the
// notification events that open streaming subscriptions deliver. The file's root <Organization>
// holds <Server Name Version EwsUrl/>, <AcceptedDomain Name/>, <User Name Domain Password Address
// Impersonation="true|false" RoleGroups="group;group"/>, <Database Name Server [Recovery]/> and
// <Mailbox Address DisplayName Database [Guid]> with nested <Folder Name> elements (created below
// the top of the mailbox, beside its well-known folders) holding <Item Subject From To Cc Bcc
// Received Importance> with <Body> and <Attachment Name>text</Attachment>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeStandIn
{
    public class Organization
    {
        private static Organization current;
        private static string currentPath;
        internal static readonly object Sync = new object();

        public List<StandInServer> Servers = new List<StandInServer>();
        public List<string> AcceptedDomains = new List<string>();
        public List<StandInUser> Users = new List<StandInUser>();
        public List<StandInDatabase> Databases = new List<StandInDatabase>();
        public List<Mailbox> Mailboxes = new List<Mailbox>();
        internal List<StreamingSubscription> Subscriptions = new List<StreamingSubscription>();

        /// <summary>The organization read from the file named by EXCHANGE_STANDIN_ORG, read again when it names another.</summary>
        public static Organization Current
        {
            get
            {
                lock (Sync)
                {
                    string path = Environment.GetEnvironmentVariable("EXCHANGE_STANDIN_ORG");
                    if (string.IsNullOrEmpty(path))
                        throw new InvalidOperationException("EXCHANGE_STANDIN_ORG names no organization file.");
                    if (current == null || path != currentPath)
                    {
                        current = Load(XDocument.Load(path).Root);
                        currentPath = path;
                    }
                    return current;
                }
            }
        }

        private static Organization Load(XElement root)
        {
            Organization org = new Organization();
            foreach (XElement e in root.Elements("Server"))
                org.Servers.Add(new StandInServer { Name = (string)e.Attribute("Name"), Version = (string)e.Attribute("Version"), EwsUrl = (string)e.Attribute("EwsUrl") });
            foreach (XElement e in root.Elements("AcceptedDomain"))
                org.AcceptedDomains.Add((string)e.Attribute("Name"));
            foreach (XElement e in root.Elements("User"))
                org.Users.Add(new StandInUser
                {
                    Name = (string)e.Attribute("Name"), Domain = (string)e.Attribute("Domain") ?? "",
                    Password = (string)e.Attribute("Password"), Address = (string)e.Attribute("Address"),
                    Impersonation = (bool?)e.Attribute("Impersonation") ?? false,
                    RoleGroups = ((string)e.Attribute("RoleGroups") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                });
            foreach (XElement e in root.Elements("Database"))
                org.Databases.Add(new StandInDatabase { Name = (string)e.Attribute("Name"), Server = (string)e.Attribute("Server"),
                    Recovery = (bool?)e.Attribute("Recovery") ?? false, Mounted = !((bool?)e.Attribute("Recovery") ?? false) });
            foreach (XElement e in root.Elements("Mailbox"))
                org.Mailboxes.Add(ExchangeStandIn.Mailbox.Load(org, e, (string)e.Attribute("Database")));
            return org;
        }

        public Mailbox Mailbox(string address)
        {
            return Mailboxes.FirstOrDefault(m => string.Equals(m.Address, address, StringComparison.OrdinalIgnoreCase));
        }

        public StandInServer ServerOf(Mailbox mailbox)
        {
            StandInDatabase db = Databases.FirstOrDefault(d => d.Name == mailbox.Database);
            return Servers.FirstOrDefault(s => db != null && s.Name == db.Server);
        }

        /// <summary>The user these credentials name, or null when the name or password is wrong.</summary>
        public StandInUser Authenticate(string user, string password, string domain)
        {
            return Users.FirstOrDefault(u => u.Password == password &&
                (string.Equals(u.Address, user, StringComparison.OrdinalIgnoreCase) ||
                 (string.Equals(u.Name, user, StringComparison.OrdinalIgnoreCase) &&
                  (string.IsNullOrEmpty(domain) || string.Equals(u.Domain, domain, StringComparison.OrdinalIgnoreCase)))));
        }

        /// <summary>Hands an event in a mailbox to each subscription on it that asked for its type.</summary>
        internal void Raise(Mailbox mailbox, NotificationEvent evt)
        {
            List<StreamingSubscription> targets;
            lock (Sync)
                targets = Subscriptions.Where(s => s.Mailbox == mailbox && s.EventTypes.Contains(evt.EventType)).ToList();
            foreach (StreamingSubscription s in targets)
                if (s.Connection != null)
                    s.Connection.Deliver(s, evt);
        }

        /// <summary>The server drops every open streaming connection, as when it restarts.</summary>
        public void DropConnections()
        {
            List<StreamingSubscriptionConnection> open;
            lock (Sync)
                open = Subscriptions.Select(s => s.Connection).Where(c => c != null && c.IsOpen).Distinct().ToList();
            foreach (StreamingSubscriptionConnection c in open)
                c.Drop(new ServiceRequestException("The connection to the server was lost."));
        }

        internal void AddSubscription(StreamingSubscription s) { lock (Sync) Subscriptions.Add(s); }

        internal bool RemoveSubscription(StreamingSubscription s) { lock (Sync) return Subscriptions.Remove(s); }
    }

    public class StandInServer
    {
        public string Name;
        public string Version;
        public string EwsUrl;
    }

    public class StandInUser
    {
        public string Name;
        public string Domain;
        public string Password;
        public string Address;
        public bool Impersonation;
        public List<string> RoleGroups = new List<string>();
    }

    public class StandInDatabase
    {
        public string Name;
        public string Server;
        public bool Recovery;
        public string EdbFilePath;
        public string LogFolderPath;
        public bool Mounted;
        /// <summary>The mailboxes a mounted recovery database holds, read from its EDB file.</summary>
        public List<Mailbox> Content = new List<Mailbox>();
    }
}
