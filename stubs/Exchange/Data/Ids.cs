// Stand-in for the EWS managed client library's ids and well-known folder names (see Service.cs).
namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName
    {
        Calendar, Contacts, DeletedItems, Drafts, Inbox, Journal, Notes, Outbox, SentItems, Tasks,
        MsgFolderRoot, Root, JunkEmail, SearchFolders, VoiceMail, RecoverableItemsRoot,
        RecoverableItemsDeletions, RecoverableItemsVersions, RecoverableItemsPurges, ArchiveRoot,
        ArchiveMsgFolderRoot, ArchiveDeletedItems, ArchiveRecoverableItemsRoot,
        ArchiveRecoverableItemsDeletions, ArchiveRecoverableItemsVersions,
        ArchiveRecoverableItemsPurges, SyncIssues, Conflicts, LocalFailures, ServerFailures,
        RecipientCache, QuickContacts, ConversationHistory, ToDoSearch
    }

    public abstract class ServiceId
    {
        protected ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        /// <summary>
        /// This stub keeps only UniqueId, while the library's ServiceId also carries a ChangeKey.
        /// </summary>
        public string UniqueId { get; private set; }

        public override string ToString()
        {
            return UniqueId;
        }
    }

    public class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId) { }
    }

    public class FolderId : ServiceId
    {
        public FolderId(string uniqueId) : base(uniqueId) { }

        public FolderId(WellKnownFolderName folderName) : base(null)
        {
            FolderName = folderName;
        }

        public WellKnownFolderName? FolderName { get; private set; }

        public override string ToString()
        {
            return FolderName.HasValue ? FolderName.ToString() : UniqueId;
        }
    }
}
