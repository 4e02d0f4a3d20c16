// Stand-in for the EWS managed client library's streaming notifications (see Service.cs): a
// subscription on all folders of a mailbox, and a connection that delivers its events until it
// is closed, its lifetime ends or the server drops it.
using System;
using System.Collections.Generic;
using System.Threading;
using ExchangeStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum EventType
    {
        Status, NewMail, Deleted, Modified, Moved, Copied, Created, FreeBusyChanged
    }

    public abstract class NotificationEvent
    {
        protected NotificationEvent(EventType eventType, DateTime timeStamp, FolderId parentFolderId, FolderId oldParentFolderId)
        {
            EventType = eventType;
            TimeStamp = timeStamp;
            ParentFolderId = parentFolderId;
            OldParentFolderId = oldParentFolderId;
        }

        public EventType EventType { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public FolderId OldParentFolderId { get; private set; }
    }

    public class ItemEvent : NotificationEvent
    {
        public ItemEvent(EventType eventType, DateTime timeStamp, ItemId itemId, FolderId parentFolderId, ItemId oldItemId, FolderId oldParentFolderId)
            : base(eventType, timeStamp, parentFolderId, oldParentFolderId)
        {
            ItemId = itemId;
            OldItemId = oldItemId;
        }

        public ItemId ItemId { get; private set; }
        public ItemId OldItemId { get; private set; }
    }

    public class FolderEvent : NotificationEvent
    {
        public FolderEvent(EventType eventType, DateTime timeStamp, FolderId folderId, FolderId parentFolderId, FolderId oldFolderId, FolderId oldParentFolderId)
            : base(eventType, timeStamp, parentFolderId, oldParentFolderId)
        {
            FolderId = folderId;
            OldFolderId = oldFolderId;
        }

        public FolderId FolderId { get; private set; }
        public FolderId OldFolderId { get; private set; }
    }

    public class StreamingSubscription
    {
        internal readonly ExchangeStandIn.Mailbox Mailbox;
        internal readonly EventType[] EventTypes;
        internal StreamingSubscriptionConnection Connection;

        internal StreamingSubscription(ExchangeService service, ExchangeStandIn.Mailbox mailbox, EventType[] eventTypes)
        {
            Service = service;
            Mailbox = mailbox;
            EventTypes = eventTypes;
        }

        public string Id { get; } = Guid.NewGuid().ToString("N");
        public ExchangeService Service { get; private set; }

        public void Unsubscribe()
        {
            Service.Connect();
            if (!Organization.Current.RemoveSubscription(this))
                throw new ServiceResponseException("The specified subscription was not found.");
        }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs(StreamingSubscription subscription, IEnumerable<NotificationEvent> events)
        {
            Subscription = subscription;
            Events = events;
        }

        public StreamingSubscription Subscription { get; private set; }
        public IEnumerable<NotificationEvent> Events { get; private set; }
    }

    public class SubscriptionErrorEventArgs : EventArgs
    {
        internal SubscriptionErrorEventArgs(StreamingSubscription subscription, Exception exception)
        {
            Subscription = subscription;
            Exception = exception;
        }

        public StreamingSubscription Subscription { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class StreamingSubscriptionConnection
    {
        public delegate void NotificationEventDelegate(object sender, NotificationEventArgs args);
        public delegate void SubscriptionErrorDelegate(object sender, SubscriptionErrorEventArgs args);

        private readonly ExchangeService service;
        private readonly int lifetime;
        private readonly List<StreamingSubscription> subscriptions = new List<StreamingSubscription>();
        private Timer lifetimeTimer;

        public StreamingSubscriptionConnection(ExchangeService service, int lifetime)
        {
            this.service = service;
            // This stub accepts any lifetime, while the library throws ArgumentOutOfRangeException
            // for values outside 1 to 30 minutes.
            this.lifetime = lifetime;
        }

        public event NotificationEventDelegate OnNotificationEvent;
        public event SubscriptionErrorDelegate OnDisconnect;

        public bool IsOpen { get; private set; }

        public void AddSubscription(StreamingSubscription subscription)
        {
            // This stub lets subscriptions be added while the connection is open, while the
            // library throws in that case.
            subscriptions.Add(subscription);
        }

        /// <summary>Starts delivering; the server ends the connection after lifetime minutes.</summary>
        public void Open()
        {
            // This stub opens with no subscriptions or when the connection is already open, while
            // the library throws ServiceLocalException in both cases.
            service.Connect();
            foreach (StreamingSubscription s in subscriptions)
                s.Connection = this;
            IsOpen = true;
            lifetimeTimer = new Timer(_ => Drop(null), null, lifetime * 60000, Timeout.Infinite);
        }

        public void Close()
        {
            End();
        }

        private void End()
        {
            IsOpen = false;
            if (lifetimeTimer != null)
                lifetimeTimer.Dispose();
            foreach (StreamingSubscription s in subscriptions)
                s.Connection = null;
        }

        internal void Drop(Exception reason)
        {
            End();
            foreach (StreamingSubscription s in subscriptions)
                OnDisconnect?.Invoke(this, new SubscriptionErrorEventArgs(s, reason));
        }

        internal void Deliver(StreamingSubscription subscription, NotificationEvent evt)
        {
            OnNotificationEvent?.Invoke(this, new NotificationEventArgs(subscription, new[] { evt }));
        }
    }
}
