/*
 * Routes subscription notifications to listeners: AddSuscription records which event number a
 * subscription id belongs to, RemoveSubscription forgets it, and NotificationReceived logs and
 * drops notifications of ids it does not hold, raising EventReceived for the rest.
 */
using System;
using System.Collections.Concurrent;


namespace EWSCSharp
{
    /// <summary>
    /// Knows which event number each subscription id belongs to, and passes the notifications of
    /// known subscriptions on to the managers that listen to EventReceived.
    /// </summary>
    public class EventListener
    {
        public delegate void ListenEventHandler(object sender, ListenEventArgs a);

        public event ListenEventHandler EventReceived;

        private ClassLogger _logger;
        private EWSService.SubscribeType _subscriptionType;
        private ConcurrentDictionary<string, int> _subscriptions = new ConcurrentDictionary<string, int>();

        public EventListener(ClassLogger logger, EWSService.SubscribeType subscriptionType)
        {
            _logger = logger;
            _subscriptionType = subscriptionType;
        }

        /// <summary>
        /// A repeated id overwrites its earlier event number instead of failing.
        /// </summary>
        public void AddSuscription(string subscriptionId, int eventNo)
        {
            _subscriptions[subscriptionId] = eventNo;
        }

        public void RemoveSubscription(string subscriptionId)
        {
            int eventNo;
            // Removing an id that is not held does nothing.
            _subscriptions.TryRemove(subscriptionId, out eventNo);
        }

        public void NotificationReceived(ListenEventArgs args)
        {
            int eventNo;
            if (!_subscriptions.TryGetValue(args.SubscriptionId, out eventNo)) {
                _logger.Log("Dropped a " + _subscriptionType + " notification of unknown subscription " + args.SubscriptionId, "");
                return;
            }

            // Copying the delegate first keeps a listener that unsubscribes between the null check
            // and the call from causing a null reference.
            ListenEventHandler handler = EventReceived;
            if (handler != null) {
                handler(this, args);
            }
        }
    }
}
