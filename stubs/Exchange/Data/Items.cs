// Stand-in for the EWS managed client library's folders and items (see Service.cs): bound from
// the stand-in store of the mailbox that the service works on. MIME content is the stand-in's own
// simple form: header lines (attachments as X-Attachment: name; base64), a blank line, the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExchangeStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum DeleteMode
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems
    }

    public enum Importance
    {
        Low,
        Normal,
        High
    }

    public class Folder
    {
        private readonly ExchangeService service;

        internal Folder(MailFolder folder, ExchangeService service)
        {
            this.service = service;
            Id = new FolderId(folder.Id);
            DisplayName = folder.Name;
            ParentFolderId = folder.Parent == null ? null : new FolderId(folder.Parent.Id);
        }

        /// <summary>A new folder, created in the store by Save.</summary>
        public Folder(ExchangeService service)
        {
            this.service = service;
        }

        public FolderId Id { get; private set; }
        public string DisplayName { get; set; }
        public FolderId ParentFolderId { get; private set; }

        internal static MailFolder Resolve(ExchangeService service, FolderId id)
        {
            ExchangeStandIn.Mailbox mailbox = service.Connect();
            MailFolder folder = id.FolderName.HasValue ? mailbox.Folder(id.FolderName.Value) : mailbox.Folder(id.UniqueId);
            if (folder == null)
                throw new ServiceResponseException("The specified object was not found in the store.");
            return folder;
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return new Folder(Resolve(service, id), service);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Bind(service, new FolderId(name));
        }

        public void Save(FolderId parentFolderId)
        {
            MailFolder parent = Resolve(service, parentFolderId);
            if (parent.Folders.Any(f => f.Name == DisplayName))
                throw new ServiceResponseException("A folder with the specified name already exists.");
            MailFolder folder = parent.CreateFolder(DisplayName);
            Id = new FolderId(folder.Id);
            ParentFolderId = parentFolderId;
        }

        public void Save(WellKnownFolderName parentFolderName)
        {
            Save(new FolderId(parentFolderName));
        }

        public void Delete(DeleteMode deleteMode)
        {
            // deleteMode is ignored in this stub, so every mode removes the folder from the store
            // the same way; in the library, SoftDelete and MoveToDeletedItems act differently from
            // HardDelete.
            Resolve(service, Id).Delete();
        }
    }

    public class Item
    {
        internal Item(MailItem item)
        {
            Id = new ItemId(item.Id);
            ParentFolderId = new FolderId(item.Parent.Id);
            Subject = item.Subject;
            Size = item.Size;
            LastModifiedTime = item.LastModified;
        }

        protected Item() { }

        public ItemId Id { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public string Subject { get; set; }
        public int Size { get; private set; }
        public DateTime LastModifiedTime { get; private set; }

        internal static Item From(MailItem item, ExchangeService service)
        {
            return item.ItemClass.StartsWith("IPM.Note") ? new EmailMessage(item, service) : new Item(item);
        }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            MailItem item = service.Connect().Item(id.UniqueId);
            if (item == null)
                throw new ServiceResponseException("The specified object was not found in the store.");
            return From(item, service);
        }
    }

    public class EmailAddress
    {
        public EmailAddress(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
    }

    public class MessageBody
    {
        public MessageBody(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public static implicit operator string(MessageBody body)
        {
            return body == null ? null : body.Text;
        }
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }
        public byte[] Content { get; set; }
    }

    public abstract class Attachment
    {
        public string Name { get; internal set; }
    }

    public class FileAttachment : Attachment
    {
        internal byte[] Content;

        /// <summary>Saves the attachment's content into a file.</summary>
        public void Load(string fileName)
        {
            File.WriteAllBytes(fileName, Content);
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class EmailMessage : Item
    {
        private readonly ExchangeService service;

        internal EmailMessage(MailItem item, ExchangeService service) : base(item)
        {
            // This stub fills every property when an item is bound. The library fills only the
            // properties of the property set asked for, and MimeContent must be requested before
            // it can be read.
            this.service = service;
            ExchangeStandIn.Mailbox owner = item.Parent.Mailbox;
            InternetMessageId = item.InternetMessageId;
            From = Address(owner.Org, item.From);
            ToRecipients = Addresses(owner.Org, item.To);
            CcRecipients = Addresses(owner.Org, item.Cc);
            BccRecipients = Addresses(owner.Org, item.Bcc);
            Body = new MessageBody(item.Body);
            // In this stub, DateTimeCreated and DateTimeSent take the received time and Culture is
            // fixed to en-US, while the library reports the item's own values from the server.
            DateTimeCreated = item.Received;
            DateTimeReceived = item.Received;
            DateTimeSent = item.Received;
            HasAttachments = item.Attachments.Count > 0;
            Importance = (Importance)Enum.Parse(typeof(Importance), item.Importance);
            LastModifiedName = owner.DisplayName;
            Culture = "en-US";
            ReceivedBy = new EmailAddress(owner.DisplayName, owner.Address);
            MimeContent = new MimeContent("UTF-8", Encoding.UTF8.GetBytes(ToMime(item)));
            Attachments = new AttachmentCollection();
            Attachments.AddRange(item.Attachments.Select(a => new FileAttachment { Name = a.Name, Content = a.Content }));
        }

        /// <summary>A new message, created in the store from its MIME content by Save.</summary>
        public EmailMessage(ExchangeService service)
        {
            this.service = service;
        }

        public string InternetMessageId { get; private set; }
        public EmailAddress From { get; set; }
        public EmailAddressCollection ToRecipients { get; private set; }
        public EmailAddressCollection CcRecipients { get; private set; }
        public EmailAddressCollection BccRecipients { get; private set; }
        public MessageBody Body { get; set; }
        public DateTime DateTimeCreated { get; private set; }
        public DateTime DateTimeReceived { get; private set; }
        public DateTime DateTimeSent { get; private set; }
        public bool HasAttachments { get; private set; }
        public Importance Importance { get; set; }
        public string LastModifiedName { get; private set; }
        public string Culture { get; private set; }
        public EmailAddress ReceivedBy { get; private set; }
        public MimeContent MimeContent { get; set; }
        public AttachmentCollection Attachments { get; private set; }

        public static new EmailMessage Bind(ExchangeService service, ItemId id)
        {
            EmailMessage message = Item.Bind(service, id) as EmailMessage;
            if (message == null)
                throw new ServiceResponseException("The item is not an e-mail message.");
            return message;
        }

        /// <summary>Creates the message from its MIME content in a folder of the service's mailbox.</summary>
        public void Save(FolderId parentFolderId)
        {
            // This stub does not set Id on the message after the item is created, unlike the
            // library, where Id is filled after Save.
            Folder.Resolve(service, parentFolderId).CreateItem(FromMime(Encoding.UTF8.GetString(MimeContent.Content)));
        }

        private static EmailAddress Address(Organization org, string address)
        {
            ExchangeStandIn.Mailbox mailbox = org.Mailbox(address);
            return new EmailAddress(mailbox != null ? mailbox.DisplayName : address, address);
        }

        private static EmailAddressCollection Addresses(Organization org, string addresses)
        {
            EmailAddressCollection list = new EmailAddressCollection();
            list.AddRange((addresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => Address(org, a.Trim())));
            return list;
        }

        private static string ToMime(MailItem item)
        {
            StringBuilder mime = new StringBuilder();
            mime.Append("Message-ID: " + item.InternetMessageId + "\r\nSubject: " + item.Subject + "\r\nFrom: " + item.From
                + "\r\nTo: " + item.To + "\r\nCc: " + item.Cc + "\r\nBcc: " + item.Bcc + "\r\nDate: " + item.Received.ToString("o")
                + "\r\nImportance: " + item.Importance + "\r\n");
            foreach (MailAttachment a in item.Attachments)
                mime.Append("X-Attachment: " + a.Name + "; " + Convert.ToBase64String(a.Content) + "\r\n");
            return mime.Append("\r\n" + item.Body).ToString();
        }

        private static MailItem FromMime(string mime)
        {
            int split = mime.IndexOf("\r\n\r\n");
            MailItem item = new MailItem { Body = mime.Substring(split + 4) };
            foreach (string line in mime.Substring(0, split).Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                string name = line.Substring(0, line.IndexOf(':'));
                string value = line.Substring(name.Length + 1).Trim();
                switch (name)
                {
                    case "Message-ID": item.InternetMessageId = value; break;
                    case "Subject": item.Subject = value; break;
                    case "From": item.From = value; break;
                    case "To": item.To = value; break;
                    case "Cc": item.Cc = value; break;
                    case "Bcc": item.Bcc = value; break;
                    case "Date": item.Received = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind); break;
                    case "Importance": item.Importance = value; break;
                    case "X-Attachment":
                        int semicolon = value.LastIndexOf("; ");
                        item.Attachments.Add(new MailAttachment(value.Substring(0, semicolon), Convert.FromBase64String(value.Substring(semicolon + 2))));
                        break;
                }
            }
            return item;
        }
    }
}
