/*
 * Carries one notification's data; the private constructor sets the fields shared by item and
 * folder events, and each public constructor chains to it, the five-argument forms passing null
 * for the old id and old parent.
 */
using System;

using Microsoft.Exchange.WebServices.Data;


namespace EWSCSharp
{
    /// <summary>
    /// One notification of a subscription. ItemId is set for item events, FolderId for folder
    /// events; OldItemId is the old id of a moved or copied item or folder.
    /// </summary>
    public class ListenEventArgs : EventArgs
    {
        public int EventNumber { get; private set; }
        public string SubscriptionId { get; private set; }
        public EventType EventType { get; private set; }
        public ItemId ItemId { get; private set; }
        public FolderId FolderId { get; private set; }
        public FolderId ParentFolderId { get; private set; }
        public FolderId OldParentFolderId { get; private set; }
        public ServiceId OldItemId { get; private set; }

        /// <summary>
        /// OldItemId is typed ServiceId so it can hold either the old ItemId of a moved or copied
        /// item or the old FolderId of a moved or copied folder.
        /// </summary>
        private ListenEventArgs(int eventNo, string subscriptionId, EventType type, FolderId parentFolderId, ServiceId oldId, FolderId oldParentFolderId)
        {
            EventNumber = eventNo;
            SubscriptionId = subscriptionId;
            EventType = type;
            ParentFolderId = parentFolderId;
            OldItemId = oldId;
            OldParentFolderId = oldParentFolderId;
        }

        /// <summary>
        /// The type of the fourth argument chooses between the item and folder constructors; a bare
        /// null literal there would be ambiguous.
        /// </summary>
        public ListenEventArgs(int eventNo, string subscriptionId, EventType type, ItemId itemId, FolderId parentFolderId)
            : this(eventNo, subscriptionId, type, itemId, parentFolderId, null, null)
        {
        }

        public ListenEventArgs(int eventNo, string subscriptionId, EventType type, ItemId itemId, FolderId parentFolderId, ItemId oldItemId, FolderId oldParentFolderId)
            : this(eventNo, subscriptionId, type, parentFolderId, oldItemId, oldParentFolderId)
        {
            // ItemId is set only here, so an item event leaves FolderId null.
            ItemId = itemId;
        }

        public ListenEventArgs(int eventNo, string subscriptionId, EventType type, FolderId folderId, FolderId parentFolderId)
            : this(eventNo, subscriptionId, type, folderId, parentFolderId, null, null)
        {
        }

        public ListenEventArgs(int eventNo, string subscriptionId, EventType type, FolderId folderId, FolderId parentFolderId, FolderId oldFolderId, FolderId oldParentFolderId)
            : this(eventNo, subscriptionId, type, parentFolderId, oldFolderId, oldParentFolderId)
        {
            // Likewise a folder event leaves ItemId null.
            FolderId = folderId;
        }
    }
}
