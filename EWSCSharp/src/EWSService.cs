using System;
using System.Collections.Generic;

using Microsoft.Exchange.WebServices.Data;


namespace EWSCSharp
{
    /// <summary>
    /// One mailbox's Exchange service and its streaming subscription. Notifications are handed to
    /// the manager's ProcessNotificationEvent, a lost connection to its ProcessDisconnectEvent.
    /// </summary>
    public class EWSService
    {
        public enum SubscribeType
        {
            SUBSCRIBE_TYPE_STREAM
        }

        /// <summary>
        /// A streaming connection lives at most this many minutes; the server then closes it and
        /// the manager is told the connection is lost.
        /// </summary>
        private const int CONNECTION_LIFETIME = 30;
        private const int MSB_ENTITY_TYPE_ITEM = 0;

        public StreamingSubscription _subscription;
        private StreamingSubscriptionConnection _connection;
        private ExchangeService _service;
        private FolderId _rootFolderId;
        private HashSet<string> _excludedFolderIds;

        private SubscribeType type;
        private string username;
        private string password;
        private string domain;
        private string mailbox;
        private EWSManager manager;
        private int eventNo;

        public EWSService(SubscribeType type, string user, string pass, string dom, string mailbox, EWSManager manager, int eventNo)
        {
            this.type = type;
            username = user;
            password = pass;
            domain = dom;
            this.mailbox = mailbox;
            this.manager = manager;
            this.eventNo = eventNo;
        }

        /// <summary>
        /// Open a streaming subscription on every folder of the mailbox, impersonating it.
        /// </summary>
        /// <returns>true: successful; exceptions of the server are passed on</returns>
        public bool Subscribe()
        {
            _service = manager.isSpecifyVersion ? new ExchangeService(manager.exchangeVersion) : new ExchangeService();
            _service.Credentials = new WebCredentials(username, password, domain);

            if (!string.IsNullOrEmpty(manager.SpecifiedUrl)) {
                _service.Url = new Uri(manager.SpecifiedUrl);
            }
            else {
                _service.AutodiscoverUrl(mailbox, url => url.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
            }
            _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox);

            _rootFolderId = Folder.Bind(_service, WellKnownFolderName.MsgFolderRoot).Id;
            _excludedFolderIds = new HashSet<string>();
            foreach (WellKnownFolderName name in manager.EXCLUDED_FOLDERS) {
                try {
                    _excludedFolderIds.Add(Folder.Bind(_service, name).Id.UniqueId);
                }
                catch (ServiceResponseException) {
                    // The mailbox has no such folder.
                }
            }

            _subscription = _service.SubscribeToStreamingNotificationsOnAllFolders(
                EventType.NewMail, EventType.Created, EventType.Deleted, EventType.Modified,
                EventType.Moved, EventType.Copied, EventType.FreeBusyChanged);

            _connection = new StreamingSubscriptionConnection(_service, CONNECTION_LIFETIME);
            _connection.AddSubscription(_subscription);
            _connection.OnNotificationEvent += OnNotificationEvent;
            _connection.OnDisconnect += OnDisconnect;
            _connection.Open();

            manager.OutputMessage("Subscribed notifications on mailbox " + mailbox + " (event " + eventNo + ")");
            return true;
        }

        /// <summary>
        /// Close the connection and remove the subscription from the server.
        /// </summary>
        /// <returns>true: successful; false: otherwise</returns>
        public bool Unsubscribe()
        {
            try {
                if (_connection != null) {
                    // Closing on purpose is not a lost connection.
                    _connection.OnDisconnect -= OnDisconnect;
                    _connection.Close();
                }
                _subscription.Unsubscribe();
                return true;
            }
            catch (Exception ex) {
                manager.AppendToLog("Unsubscribe mailbox " + mailbox + " failed: " + ex.Message, ex);
                return false;
            }
        }

        private void OnNotificationEvent(object sender, NotificationEventArgs args)
        {
            try {
                manager.ProcessNotificationEvent(eventNo, args.Subscription.Id, args.Events);
            }
            catch (Exception ex) {
                // An event that cannot be queued is logged as an error and dropped.
                manager.AppendToLog("Process notification of mailbox " + mailbox + " failed: " + ex.Message, ex);
            }
        }

        private void OnDisconnect(object sender, SubscriptionErrorEventArgs args)
        {
            manager.ProcessDisconnectEvent(eventNo);
        }

        /// <summary>
        /// Read an item's details from the server. An item that can't be read (a deleted one) leaves
        /// messageId empty.
        /// </summary>
        public void GetItemInfo(ItemId itemId, out int entityType, out string messageId, out string subject, out int size, out DateTime modifyTime)
        {
            entityType = MSB_ENTITY_TYPE_ITEM;
            messageId = "";
            subject = "";
            size = 0;
            modifyTime = DateTime.MinValue;

            try {
                Item item = Item.Bind(_service, itemId);
                EmailMessage message = item as EmailMessage;
                messageId = message != null ? message.InternetMessageId : item.Id.UniqueId;
                subject = item.Subject;
                size = item.Size;
                modifyTime = item.LastModifiedTime;
            }
            catch (ServiceResponseException ex) {
                manager.OutputMessage("Item " + itemId + " can't be read: " + ex.Message);
            }
        }

        /// <summary>
        /// The display name of a folder, or "" when it can't be read.
        /// </summary>
        public string GetFolderName(FolderId folderId)
        {
            try {
                return Folder.Bind(_service, folderId).DisplayName;
            }
            catch (ServiceResponseException) {
                return "";
            }
        }

        /// <summary>
        /// The folder's path from the top of the mailbox, as \Inbox\Projects.
        /// </summary>
        public string getPath(FolderId folderId)
        {
            string path = "";
            Folder folder = Folder.Bind(_service, folderId);

            while (folder.Id.UniqueId != _rootFolderId.UniqueId && folder.ParentFolderId != null) {
                path = "\\" + folder.DisplayName + path;
                folder = Folder.Bind(_service, folder.ParentFolderId);
            }

            return path;
        }

        /// <summary>
        /// Whether the folder or one of its parents is one of the manager's EXCLUDED_FOLDERS.
        /// </summary>
        public bool isExcluded(FolderId folderId)
        {
            Folder folder = Folder.Bind(_service, folderId);

            while (true) {
                if (_excludedFolderIds.Contains(folder.Id.UniqueId)) {
                    return true;
                }
                if (folder.ParentFolderId == null) {
                    return false;
                }
                folder = Folder.Bind(_service, folder.ParentFolderId);
            }
        }
    }
}
