// Stand-in for the mailbox store of an Exchange server (part of the plain stand-in server): a
// mailbox's folder tree with its well-known folders and items. Each change made here raises the
// notification events that a real store raises for it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeStandIn
{
    public class Mailbox
    {
        // well-known name, display name, parent's well-known name
        private static readonly string[,] DefaultFolders = {
            { "MsgFolderRoot", "Top of Information Store", "Root" }, { "Inbox", "Inbox", "MsgFolderRoot" },
            { "SentItems", "Sent Items", "MsgFolderRoot" }, { "DeletedItems", "Deleted Items", "MsgFolderRoot" },
            { "Drafts", "Drafts", "MsgFolderRoot" }, { "Outbox", "Outbox", "MsgFolderRoot" },
            { "JunkEmail", "Junk Email", "MsgFolderRoot" }, { "Calendar", "Calendar", "MsgFolderRoot" },
            { "Contacts", "Contacts", "MsgFolderRoot" }, { "Tasks", "Tasks", "MsgFolderRoot" },
            { "Notes", "Notes", "MsgFolderRoot" }, { "Journal", "Journal", "MsgFolderRoot" },
            { "ConversationHistory", "Conversation History", "MsgFolderRoot" },
            { "SyncIssues", "Sync Issues", "MsgFolderRoot" }, { "Conflicts", "Conflicts", "SyncIssues" },
            { "LocalFailures", "Local Failures", "SyncIssues" }, { "ServerFailures", "Server Failures", "SyncIssues" },
            { "RecoverableItemsRoot", "Recoverable Items", "Root" }, { "RecoverableItemsDeletions", "Deletions", "RecoverableItemsRoot" },
            { "RecoverableItemsVersions", "Versions", "RecoverableItemsRoot" }, { "RecoverableItemsPurges", "Purges", "RecoverableItemsRoot" },
            { "SearchFolders", "Finder", "Root" }, { "ToDoSearch", "To-Do Search", "SearchFolders" },
        };

        internal readonly Organization Org;
        public readonly string Address;
        public readonly string DisplayName;
        public readonly string Database;
        public readonly MailFolder Root;

        /// <summary>
        /// Without a Guid attribute, the mailbox gets a new random Guid each time the organization
        /// file is read, whereas an Exchange mailbox keeps one GUID.
        /// </summary>
        public Guid Guid = Guid.NewGuid();

        /// <summary>A mailbox of an organization or EDB file: Address, DisplayName, Guid, folders and items.</summary>
        public static Mailbox Load(Organization org, XElement e, string database)
        {
            Mailbox mailbox = new Mailbox(org, (string)e.Attribute("Address"), (string)e.Attribute("DisplayName"), database);
            if (e.Attribute("Guid") != null)
                mailbox.Guid = (Guid)e.Attribute("Guid");
            LoadFolders(mailbox.Folder(WellKnownFolderName.MsgFolderRoot), e);
            return mailbox;
        }

        private static void LoadFolders(MailFolder parent, XElement element)
        {
            foreach (XElement e in element.Elements("Folder"))
            {
                string name = (string)e.Attribute("Name");
                MailFolder folder = parent.Folders.FirstOrDefault(f => f.Name == name) ?? parent.AddFolder(name, null);
                foreach (XElement i in e.Elements("Item"))
                    folder.AddItem(new MailItem
                    {
                        Subject = (string)i.Attribute("Subject"), From = (string)i.Attribute("From"),
                        To = (string)i.Attribute("To"), Cc = (string)i.Attribute("Cc"), Bcc = (string)i.Attribute("Bcc"),
                        Body = (string)i.Element("Body") ?? "", Importance = (string)i.Attribute("Importance") ?? "Normal",
                        Received = (DateTime?)i.Attribute("Received") ?? DateTime.Now,
                        Attachments = i.Elements("Attachment").Select(a => new MailAttachment((string)a.Attribute("Name"), Encoding.UTF8.GetBytes(a.Value))).ToList()
                    });
                LoadFolders(folder, e);
            }
        }

        public Mailbox(Organization org, string address, string displayName, string database)
        {
            Org = org;
            Address = address;
            DisplayName = displayName;
            Database = database;
            Root = new MailFolder(this, null, "Root", WellKnownFolderName.Root);
            for (int i = 0; i < DefaultFolders.GetLength(0); i++)
                Folder((WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), DefaultFolders[i, 2]))
                    .AddFolder(DefaultFolders[i, 1], (WellKnownFolderName)Enum.Parse(typeof(WellKnownFolderName), DefaultFolders[i, 0]));
        }

        public IEnumerable<MailFolder> AllFolders { get { return Root.Descendants(); } }

        public MailFolder Folder(WellKnownFolderName name)
        {
            lock (Organization.Sync) return AllFolders.FirstOrDefault(f => f.WellKnown == name);
        }

        public MailFolder Folder(string id)
        {
            lock (Organization.Sync) return AllFolders.FirstOrDefault(f => f.Id == id);
        }

        public MailItem Item(string id)
        {
            lock (Organization.Sync) return AllFolders.SelectMany(f => f.Items).FirstOrDefault(i => i.Id == id);
        }

        internal void RaiseItem(EventType type, MailItem item, MailFolder parent, string oldId = null, MailFolder oldParent = null)
        {
            Org.Raise(this, new ItemEvent(type, DateTime.Now, new ItemId(item.Id), new FolderId(parent.Id),
                oldId == null ? null : new ItemId(oldId), oldParent == null ? null : new FolderId(oldParent.Id)));
        }

        internal void RaiseFolder(EventType type, MailFolder folder, MailFolder parent, string oldId = null, MailFolder oldParent = null)
        {
            Org.Raise(this, new FolderEvent(type, DateTime.Now, new FolderId(folder.Id), new FolderId(parent.Id),
                oldId == null ? null : new FolderId(oldId), oldParent == null ? null : new FolderId(oldParent.Id)));
        }
    }

    public class MailFolder
    {
        /// <summary>
        /// Folder ids here are random 32-digit hex strings made anew on each load, not the lasting
        /// ids an Exchange store keeps for a folder.
        /// </summary>
        public readonly string Id = Guid.NewGuid().ToString("N");
        public readonly Mailbox Mailbox;
        public MailFolder Parent;
        public string Name;
        public readonly WellKnownFolderName? WellKnown;
        public readonly List<MailFolder> Folders = new List<MailFolder>();
        public readonly List<MailItem> Items = new List<MailItem>();

        internal MailFolder(Mailbox mailbox, MailFolder parent, string name, WellKnownFolderName? wellKnown)
        {
            Mailbox = mailbox;
            Parent = parent;
            Name = name;
            WellKnown = wellKnown;
        }

        public IEnumerable<MailFolder> Descendants()
        {
            yield return this;
            foreach (MailFolder f in Folders.ToList())
                foreach (MailFolder d in f.Descendants())
                    yield return d;
        }

        internal MailFolder AddFolder(string name, WellKnownFolderName? wellKnown)
        {
            MailFolder folder = new MailFolder(Mailbox, this, name, wellKnown);
            lock (Organization.Sync) Folders.Add(folder);
            return folder;
        }

        internal MailItem AddItem(MailItem item)
        {
            item.Parent = this;
            lock (Organization.Sync) Items.Add(item);
            return item;
        }

        /// <summary>Creates a subfolder (a Created folder event).</summary>
        public MailFolder CreateFolder(string name)
        {
            // Exchange refuses a second subfolder with the same display name under one parent, but
            // this stub adds it beside the first without a check.
            MailFolder folder = AddFolder(name, null);
            Mailbox.RaiseFolder(EventType.Created, folder, this);
            return folder;
        }

        /// <summary>Renames this folder (a Modified folder event).</summary>
        public void Rename(string name)
        {
            Name = name;
            Mailbox.RaiseFolder(EventType.Modified, this, Parent);
        }

        /// <summary>Moves this folder under another one (a Moved event with its old parent).</summary>
        public void MoveTo(MailFolder target)
        {
            MailFolder oldParent = Parent;
            lock (Organization.Sync)
            {
                oldParent.Folders.Remove(this);
                target.Folders.Add(this);
                Parent = target;
            }
            Mailbox.RaiseFolder(EventType.Moved, this, target, Id, oldParent);
        }

        /// <summary>Copies this folder and what it holds under another one (a Copied event naming the original).</summary>
        public MailFolder CopyTo(MailFolder target)
        {
            MailFolder copy = target.AddFolder(Name, null);
            foreach (MailItem item in Items.ToList())
                copy.AddItem(item.Clone());
            foreach (MailFolder folder in Folders.ToList())
                folder.CopyTo(copy);
            Mailbox.RaiseFolder(EventType.Copied, copy, target, Id, Parent);
            return copy;
        }

        /// <summary>Deletes this folder and what it holds (a Deleted folder event).</summary>
        public void Delete()
        {
            // Exchange refuses to delete a well-known folder, but this stub removes any folder it
            // is called on, Inbox included.
            lock (Organization.Sync) Parent.Folders.Remove(this);
            Mailbox.RaiseFolder(EventType.Deleted, this, Parent);
        }

        /// <summary>Saves a new item here (a Created event).</summary>
        public MailItem CreateItem(MailItem item)
        {
            AddItem(item);
            Mailbox.RaiseItem(EventType.Created, item, this);
            return item;
        }

        /// <summary>Delivers a new mail here: the store raises Created, then NewMail, at one time.</summary>
        public MailItem Deliver(MailItem item)
        {
            AddItem(item);
            DateTime now = DateTime.Now;
            foreach (EventType type in new[] { EventType.Created, EventType.NewMail })
                Mailbox.Org.Raise(Mailbox, new ItemEvent(type, now, new ItemId(item.Id), new FolderId(Id), null, null));
            return item;
        }
    }

    public class MailItem
    {
        public string Id = Guid.NewGuid().ToString("N");
        public MailFolder Parent;
        public string ItemClass = "IPM.Note";
        public string Subject;
        public string From;
        public string To;
        public string Cc;
        public string Bcc;
        public string Body = "";
        public string Importance = "Normal";
        public DateTime Received = DateTime.Now;
        public List<MailAttachment> Attachments = new List<MailAttachment>();
        public DateTime LastModified = DateTime.Now;
        public string InternetMessageId = "<" + Guid.NewGuid().ToString("N") + "@standin>";

        /// <summary>
        /// The size is 200 plus the characters of subject and body plus the attachment bytes, not
        /// the stored message size an Exchange store reports; for example, subject "Hi", an empty
        /// body and one 10-byte attachment give 212.
        /// </summary>
        public int Size { get { return 200 + (Subject ?? "").Length + (Body ?? "").Length + Attachments.Sum(a => a.Content.Length); } }

        /// <summary>A copy with a new id, as a store makes when content is copied into it.</summary>
        public MailItem Clone()
        {
            MailItem copy = (MailItem)MemberwiseClone();
            copy.Id = Guid.NewGuid().ToString("N");
            copy.Attachments = new List<MailAttachment>(Attachments);
            return copy;
        }

        /// <summary>Changes the subject (a Modified event).</summary>
        public void Update(string subject)
        {
            Subject = subject;
            LastModified = DateTime.Now;
            Parent.Mailbox.RaiseItem(EventType.Modified, this, Parent);
        }

        /// <summary>Moves the item: it gets a new id, and the event carries the old id and folder.</summary>
        public void MoveTo(MailFolder target)
        {
            MailFolder oldParent = Parent;
            string oldId = Id;
            lock (Organization.Sync)
            {
                oldParent.Items.Remove(this);
                Id = Guid.NewGuid().ToString("N");
            }
            target.AddItem(this);
            target.Mailbox.RaiseItem(EventType.Moved, this, target, oldId, oldParent);
        }

        /// <summary>Copies the item into a folder (a Copied event naming the original).</summary>
        public MailItem CopyTo(MailFolder target)
        {
            MailItem copy = Clone();
            target.AddItem(copy);
            target.Mailbox.RaiseItem(EventType.Copied, copy, target, Id, Parent);
            return copy;
        }

        /// <summary>Deletes the item (a Deleted event).</summary>
        public void Delete()
        {
            lock (Organization.Sync) Parent.Items.Remove(this);
            Parent.Mailbox.RaiseItem(EventType.Deleted, this, Parent);
        }
    }

    public class MailAttachment
    {
        public readonly string Name;
        public readonly byte[] Content;

        public MailAttachment(string name, byte[] content)
        {
            Name = name;
            Content = content;
        }
    }
}
