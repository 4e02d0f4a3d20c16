// Stand-in for the EWS managed client library's folders and items (see Service.cs): bound from
// the stand-in store of the mailbox that the service works on.
using System;
using ExchangeStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder
    {
        internal Folder(MailFolder folder)
        {
            Id = new FolderId(folder.Id);
            DisplayName = folder.Name;
            ParentFolderId = folder.Parent == null ? null : new FolderId(folder.Parent.Id);
        }

        public FolderId Id { get; private set; }
        public string DisplayName { get; set; }
        public FolderId ParentFolderId { get; private set; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            ExchangeStandIn.Mailbox mailbox = service.Connect();
            MailFolder folder = id.FolderName.HasValue ? mailbox.Folder(id.FolderName.Value) : mailbox.Folder(id.UniqueId);
            if (folder == null)
                throw new ServiceResponseException("The specified object was not found in the store.");
            return new Folder(folder);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Bind(service, new FolderId(name));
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

        public ItemId Id { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public string Subject { get; set; }
        public int Size { get; private set; }
        public DateTime LastModifiedTime { get; private set; }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            MailItem item = service.Connect().Item(id.UniqueId);
            if (item == null)
                throw new ServiceResponseException("The specified object was not found in the store.");
            return item.ItemClass.StartsWith("IPM.Note") ? new EmailMessage(item) : new Item(item);
        }
    }

    public class EmailMessage : Item
    {
        internal EmailMessage(MailItem item) : base(item)
        {
            InternetMessageId = item.InternetMessageId;
        }

        public string InternetMessageId { get; private set; }
    }
}
