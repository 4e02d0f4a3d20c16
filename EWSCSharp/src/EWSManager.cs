/*
 * Bridges Exchange Web Services notifications to caller-supplied callbacks. Subscribe creates an
 * EWSService for each caller-chosen event number, keeps it in a locked pool, and registers its
 * subscription id with a process-wide EventListener. Notifications arrive as listener events or
 * through ProcessNotificationEvent, are filtered and de-duplicated, and are queued as
 * ListenEventArgs on a bounded queue. A worker thread drains that queue, uses the owning service
 * to fetch item details and folder paths, and reports each event to onEvent with numeric type and
 * entity codes. Status text goes through OutputMessage into a second bounded queue that another
 * worker delivers to onMessage, or straight to the log file when that path is unavailable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using Microsoft.Exchange.WebServices.Data;


namespace EWSCSharp
{
    #region Delegates
    // Callback to report subscription error
    public delegate void CliEWSErrorCallback(int eventNo);

    // Callback to deliver detailed notification
    public delegate void CliEWSNotificationCallback(
                        int eventNumber,
                        int eventType,
                        int entityType,
                        string ID,
                        string messageId,
                        string subject, // message Subject or folder Name
                        string path,
                        int size,
                        DateTime modifyTime
                        );

    // Callback to deliver EWS messages
    public delegate void CliShowMessage(int eventNo, int type, string message, float percentage);


    // Callback to test wrapped function
    public delegate void CliSimpleCallBack();

    #endregion Delegates

    public class EWSManager : IDisposable
    {
        /// <summary>
        /// Capacity of the event queue. A failed Add on a full queue makes AddToQueryQueue throw,
        /// so the event is dropped rather than waited on.
        /// </summary>
        public const int MAX_EVENT_BUFFER_SIZE = 16384;
        /// <summary>
        /// Filled by AddToQueryQueue from both the listener handler and ProcessNotificationEvent,
        /// and drained only by ThreadShowUpEvents, which also opens and closes it.
        /// </summary>
        private BlockingList<ListenEventArgs> queryMoreQueue = new BlockingList<ListenEventArgs>(MAX_EVENT_BUFFER_SIZE);

        /// <summary>
        /// Capacity of the status message queue. When an Add fails here, OutputMessage writes the
        /// message to the log file instead.
        /// </summary>
        public const int MAX_MESSAGE_BUFFER_SIZE = 256;
        private BlockingList<EWSMessage> messageQueue = new BlockingList<EWSMessage>(MAX_MESSAGE_BUFFER_SIZE);

        private string username;
        private string password;
        private string domain;
        /// <summary>
        /// itemDateTime, itemEventType and itemID remember the last item Created/NewMail event for
        /// de-duplication in ProcessNotificationEvent. They are single fields on the manager, so
        /// they are shared by every event number this manager serves.
        /// </summary>
        private DateTime itemDateTime;
        private EventType itemEventType;
        private ItemId itemID;
        public bool isSpecifyVersion; // True if user specifies Exchange server version

        /// <summary>
        /// Static, so one listener is shared by every EWSManager in the process. Each manager
        /// attaches its own handler, so all of them see every listener event, and InvokeCallBack
        /// drops those whose event number is not in its own pool.
        /// </summary>
        public static EventListener _listener;

        /// <summary>
        /// Maps the event number given to Subscribe to the service that owns that subscription.
        /// InvokeCallBack reads it on the event worker thread, so all access goes through lock
        /// (servicePool).
        /// </summary>
        private Dictionary<int, EWSService> servicePool = new Dictionary<int, EWSService>();
        private ClassLogger _logger;

        private CliEWSErrorCallback onError = null;
        private CliEWSNotificationCallback onEvent = null;
        private CliShowMessage onMessage = null;

        /// <summary>
        /// Kept within 0..100 by updateProgress and stamped onto every queued status message as its
        /// percentage.
        /// </summary>
        private int progressValue = 0;
        /// <summary>
        /// The first event number ever passed to Subscribe, set even when that subscription fails.
        /// Every status message carries it as its eventNo, and it stays -1 until Subscribe is first
        /// called.
        /// </summary>
        private int firstEventNo = -1;

        /// <summary>
        /// Show dialog to confirm user operation.
        /// </summary>
        /// <param name="value">1: confirm; 2: cancel operation</param>
        public static void ShowValue(ref int value)
        {
            // Blocks the calling thread until the user closes the modal box. Any result other than
            // OK, including closing the box, yields 2.
            DialogResult result = MessageBox.Show("C# Message Box", "C# Message Box", MessageBoxButtons.OKCancel);

            if (result == DialogResult.OK)
            {
                value = 1;
                return;
            }

            value = 2;

            return;
        }

        /// <summary>
        /// Get or set a flag to indicate whether the notification is from MLR
        /// </summary>
        public bool bMLR { get; set; }
        /// <summary>
        /// Get or set a flag to indicate whether show item notifications on Dialog/Console
        /// </summary>
        public bool showItemEvents { get; set; }
        /// <summary>
        /// Get or set a flag to indicate whether show folder notifications on Dialog/Console
        /// </summary>
        public bool showFolderEvents { get; set; }
        /// <summary>
        /// Get or set a flag to indicate whether query item details after get notifications
        /// </summary>
        public bool queryMore { get; set; }
        /// <summary>
        /// Get or set a flag to indicate whether need retrieve MIME format after get notifications
        /// </summary>
        public bool includeMime { get; set; }
        /// <summary>
        /// Get or set a flag to indicate whether print out debug messages
        /// </summary>
        public bool isDebugMode { get; set; }
        /// <summary>
        /// Gets or sets the exchange version.
        /// </summary>
        /// <value>
        /// The exchange version.
        /// </value>
        public ExchangeVersion exchangeVersion { get; set; }
        /// <summary>
        /// Set the exchange version according to server version number
        /// </summary>
        /// <param name="ver"></param>
        public void setExchangeVersion(int ver)
        {
            // Starts optimistic and is reset to false on either early exit. exchangeVersion is
            // left unchanged in that case.
            isSpecifyVersion = true;
            // The major version is the high 16 bits, so 0x000F0000 gives 15. An input such as
            // 0x00100000 has major 16, which is above 15, so it is rejected. A version such as
            // 0x000F0005 still passes and maps to Exchange2013.
            if (MajorVersion(ver) > MajorVersion(0x000F0000 /* Exchange2013 */)) {
                isSpecifyVersion = false;
                return;
            }
            // Checked from newest to oldest, so the first threshold met wins. For example,
            // 0x000E0001 fails the 0x000F0000 and 0x000E0002 tests, meets 0x000E0001 and selects
            // Exchange2010_SP1. Anything below 0x000D0001 falls to the else branch.
            if (ver >= 0x000F0000) { // Exchange2013
                exchangeVersion = ExchangeVersion.Exchange2013;
            }
            else if (ver >= 0x000E0002) { // Exchange2010_SP2 
                exchangeVersion = ExchangeVersion.Exchange2010_SP2;
            }
            else if (ver >= 0x000E0001) { // Exchange2010_SP1
                exchangeVersion = ExchangeVersion.Exchange2010_SP1;
            }
            else if (ver >= 0x000E0000) { // Exchange2010
                exchangeVersion = ExchangeVersion.Exchange2010;
            }
            else if (ver >= 0x000D0001) { // Exchange2007_SP1
                exchangeVersion = ExchangeVersion.Exchange2007_SP1;
            }
            else {
                isSpecifyVersion = false;
                return;
            }
        }
        /// <summary>
        /// Arithmetic shift right by 16 keeps only the upper half, for example 0x000E0002 becomes
        /// 14.
        /// </summary>
        private int MajorVersion(int ver)
        {
            return ver >> 16;
        }

        /// <summary>
        /// Gets or sets the type of the subscription.
        /// </summary>
        /// <value>
        /// The type of the subscription.
        /// </value>
        /// default type is stream subscription
        public EWSService.SubscribeType subscriptionType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EWSManager" /> class.
        /// </summary>
        /// <param name="user">The user name.</param>
        /// <param name="pass">The pass.</param>
        /// <param name="dom">The dom.</param>
        /// <param name="version">Target Exchange Server version.</param>
        public EWSManager(string user, string pass, string dom, ExchangeVersion version) : this(user, pass, dom)
        {
            // Runs after the chained constructor has finished, so these two values override its
            // defaults, and isSpecifyVersion is left true.
            this.exchangeVersion = version;
            isSpecifyVersion = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EWSManager" /> class.
        /// </summary>
        /// <param name="user">The user name.</param>
        /// <param name="pass">The pass.</param>
        /// <param name="dom">The dom.</param>
        public EWSManager(string user, string pass, string dom)
        {
            // Set before the listener is created because the shared listener is built with this
            // subscription type. Only the first manager in the process creates it, so later
            // managers reuse the first one's type and logger.
            subscriptionType = EWSService.SubscribeType.SUBSCRIBE_TYPE_STREAM;

            username = user;
            password = pass;
            domain = dom;
            showItemEvents = true;
            showFolderEvents = false;
            queryMore = true;
            includeMime = false;
            SpecifiedUrl = null;
            bMLR = true;

            // The log file sits beside the application binaries and is used whenever messages
            // cannot go to the onMessage handler.
            _logger = new ClassLogger(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Notifications.log"));

            try {
                // Only the first manager creates the static listener. Later managers attach to the
                // existing one without any synchronisation between them.
                if (_listener == null) {
                    _listener = new EventListener(_logger, subscriptionType);
                }
                // Every manager adds its own handler. Dispose removes it again.
                _listener.EventReceived += new EventListener.ListenEventHandler(_listener_EventReceived);

                // Must be true before the worker threads start, because both loops test it and
                // would exit at once otherwise.
                _running = true;

                // Each worker thread opens its own queue when it starts, so until it runs,
                // AddToQueryQueue and OutputMessage can find that queue not open. These are
                // foreground threads with default settings and they run until _running is cleared.
                Thread eventReaderThread = new Thread(ThreadShowUpEvents);
                eventReaderThread.Start();

                Thread messageProcessThread = new Thread(ThreadProcessMessage);
                messageProcessThread.Start();
            }
            catch (Exception ex)
            {
                // A failure here is only logged. The manager is still returned, possibly with no
                // listener handler or no worker threads.
                _logger.Log("Initialize EWSManager object failed with exception " + ex.GetType(), ex.Message);
            }
            
        }
        //Cleanup.
        public void Dispose()
        {
            // This clears the running flag and detaches this manager from the shared listener.
            // Each worker thread exits after its current TakeFirst returns, and only then closes
            // its queue. Subscriptions are not removed here.
            _running = false;
            // A new delegate over the same instance method compares equal to the one added in the
            // constructor, so this detaches exactly this manager's handler.
            if (_listener != null) {
                _listener.EventReceived -= new EventListener.ListenEventHandler(_listener_EventReceived);
            }
        }
        /// <summary>
        /// Subscribe event on target mailbox
        /// </summary>
        /// <param name="mailbox"></param>
        /// <param name="eventNo"></param>
        /// <returns>true: successful; false: otherwise</returns>
        public bool Subscribe(int eventNo, string mailbox)
        {
            bool bFlag = false;

            // An event number that is already subscribed is refused and returns false, so each
            // number maps to at most one service. The pool is shared with the event worker thread,
            // so every access to it takes its lock.
            lock (servicePool) {
                if (servicePool.ContainsKey(eventNo)) {
                    return bFlag;
                }
            }

            // Not locked and set before the subscription is attempted, so the first number tried
            // becomes the message tag even if it fails.
            if (firstEventNo < 0) {
                firstEventNo = eventNo;
            }

            try
            {
                // The service gets a reference back to this manager together with its event
                // number. The service is added to the pool and the listener only when Subscribe
                // returns true, so a failed attempt leaves no state behind except firstEventNo.
                EWSService es = new EWSService(this.subscriptionType, username, password, domain, mailbox, this, eventNo);
                bFlag = es.Subscribe();

                if (bFlag) {
                    // The listener is registered before the pool entry is added, so an event
                    // arriving in between is queued. It is dropped by InvokeCallBack if the pool
                    // entry is not there yet.
                    _listener.AddSuscription(es._subscription.Id, eventNo);
                    lock (servicePool) {
                        servicePool.Add(eventNo, es);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from creating or subscribing the service are reported as error
                // messages, and false is returned.
                OutputMessage(MSB_LOG_ERROR, "Subscribe notification failed on mailbox:"+mailbox+" Exception:\n" +ex.Message);
            }

            return bFlag;
        }
        /// <summary>
        /// Unsubscribe specified event on mailbox
        /// </summary>
        /// <param name="eventNo"></param>
        /// <returns>true: successful; false: otherwise</returns>
        public bool Unsubscribe(int eventNo)
        {
            // Returns false for an unknown event number, or when the service's Unsubscribe fails
            // or throws.
            bool bFlag = false;

            // The lock is held across the listener removal and the remote unsubscribe, so
            // InvokeCallBack waits for them before it can look up any service.
            lock (servicePool) {
                if (servicePool.ContainsKey(eventNo)) {
                    try {
                        EWSService es = servicePool[eventNo];
                        string subscriptionId = es._subscription.Id;

                        // The id is removed from the listener first, so no new listener events for
                        // this subscription are routed here while the service is torn down.
                        _listener.RemoveSubscription(subscriptionId);

                        bFlag = es.Unsubscribe();
                    }
                    catch (Exception ex)
                    {
                        AppendToLog("Unsubscribe get exception: " + ex.Message, ex);
                    }
                    finally {
                        // Runs even when the unsubscribe throws, so the event number is always
                        // freed and can be subscribed again.
                        servicePool.Remove(eventNo);
                    }
                }
            }
            
            return bFlag;
        } // End of unSubscribe
        /// <summary>
        /// Unsubscribe all events on this mailbox.
        /// </summary>
        public bool UnsubscribeAll()
        {
            // For simplicity, unsubscribe each event one by one
            bool bFlag = true;

            // Returns true for an empty pool. It returns false if any service reports failure, and
            // the pool is cleared either way.
            lock (servicePool) {
                foreach (EWSService es in servicePool.Values) {
                    if (! es.Unsubscribe()) {
                        bFlag = false;
                    }
                }

                servicePool.Clear();
            }

            return bFlag; 
        }

        /// <summary>
        /// Write error message into logfile
        /// </summary>
        /// <param name="value"></param>
        /// <param name="ex"></param>
        public void AppendToLog(string value, Exception ex = null)
        { 
            // Keeps the first and last 2048 characters of long text. For example, a 5000-character
            // value becomes characters 0 to 2047, a line with " ... ", then characters 2952 to
            // 4999.
            if (value.Length > 4096) {
                value = value.Substring(0, 4096 / 2) + Environment.NewLine + " ... " + Environment.NewLine +  value.Substring(value.Length - 4096/2);
            }
            _logger.Log(value, "");

            if (ex != null)
            {
                // Captures the stack at this call site and logs it after ex.ToString(), which
                // already holds the exception's own stack.
                StackTrace savedStackTrace = new StackTrace(true);
                string currentStackTrace = "  Stack trace for exception " + ex.ToString() + "\r\nStack trace: \r\n" + savedStackTrace.ToString() + "\r\n**********\r\n";
                _logger.Log(currentStackTrace, "");
            }
        }
        /// <summary>
        /// Update the progress percentage, to manager percentage display.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="abs">if set to <c>true</c> [Absolute].</param>
        public void updateProgress(int value, bool abs =false)
        {
            // An absolute value is clamped directly, so -5 gives 0 and 150 gives 100.
            if (abs) {
                progressValue = System.Math.Max(0, System.Math.Min(100, value));
                return;
            }

            // A relative step is added and then clamped. For example, from 90 with a step of 25
            // the result is 100 rather than 115.
            progressValue = System.Math.Max(0, System.Math.Min(100, progressValue + value));
        }
        private void _listener_EventReceived(object sender, ListenEventArgs a)
        {
            string eventDetails = "";
            // A null ItemId marks a folder event. Each kind is dropped here when its display flag
            // is off, so it is neither shown nor queued.
            if (a.ItemId != null) // received Item event
            {
                if (! showItemEvents) {
                    return;
                }
                eventDetails = "Item " + a.EventType.ToString() + ": " + a.ItemId.UniqueId;
            }
            else
            {
                if (! showFolderEvents) {
                    return;
                }
                eventDetails = "Folder " + a.EventType.ToString() + ": " + a.FolderId.UniqueId;
            }

            try {
                // If queuing throws because the queue is closed or full, the method logs the error
                // and returns early, so the event's info line is not shown either.
                if (queryMore) {
                    AddToQueryQueue(a);
                }
            }
            catch (Exception e) {
                OutputMessage(MSB_LOG_ERROR, "AddToQueryQueue failed. " + e.Message);
                return;
            }

            // With queryMore off, the event is only displayed as text, and onEvent is never called
            // for it.
            ShowEvent(eventDetails);
        }

        #region // For userspace manage message out put
        public void OutputMessage(string p)
        {
            OutputMessage(MSB_LOG_INFO, p);
        }
        public void OutputMessage(int type, string message)
        {
            // Debug messages are discarded unless isDebugMode is set, before any handler or queue
            // check.
            if (type == MSB_LOG_DEBUG && ! isDebugMode)
                return;

            // Messages are queued only when a handler exists and the queue is open. Otherwise they
            // go to the log file, which also happens before ThreadProcessMessage has opened the
            // queue.
            if (onMessage != null && messageQueue.isOpen() ) {
                try {
                    // A full queue sends the message to the log file instead.
                    if (! messageQueue.Add(new EWSMessage(firstEventNo, type, message, progressValue))) {
                        _logger.Log(type.ToString() + " : " + message, "");
                    }
                }
                catch (Exception ex) {
                    _logger.Log(type.ToString() + " : " + message + Environment.NewLine + ex.Message, "");
                }
            }
            else {
                _logger.Log(type.ToString() + " : " + message, "");
            }
        }

        #endregion

        /// <summary>
        /// Queue a notification for detailed processing
        /// </summary>
        /// <param name="eArg"></param>
        private void AddToQueryQueue(ListenEventArgs eArg)
        {
            // Both failures are raised as exceptions rather than returned. The listener handler
            // catches them, but they propagate out of ProcessNotificationEvent, so the rest of
            // that batch is not processed.
            if (! queryMoreQueue.isOpen()) {
                throw new System.Exception("Cannot add event to queue because it is closed.");
            }

            if (! queryMoreQueue.Add(eArg) ) {
                throw new System.Exception("Failed to add the event into queue. Is it full?");
            }
            else {
                if (isDebugMode)
                    OutputMessage(MSB_LOG_DEBUG, "Add a new message into queue. EventNo=" + eArg.EventNumber + " ,Type=" + eArg.EventType + " , ItemID=" + eArg.ItemId + " , ForlderID=" +  eArg.FolderId);
            }
        }

        private void ThreadShowUpEvents()
        {
            // The queue is opened on this thread, so it is the only consumer of the event queue.
            queryMoreQueue.Open();

            while( _running ) {
                // A null result is skipped and the loop checks _running again. The thread
                // therefore ends only after TakeFirst returns once _running is false.
                ListenEventArgs e = queryMoreQueue.TakeFirst();

                if (e == null) {
                    continue;
                }

                try {
                    // Exceptions from service queries or from the caller's onEvent handler are
                    // logged, so one bad event does not end the worker.
                    InvokeCallBack(e);
                }
                catch (Exception ex)
                {
                    AppendToLog("InvokeCallBack get exception: " + ex.Message, ex);
                }
                
            }

            // Closing after the loop makes later AddToQueryQueue calls throw and later
            // OutputMessage-style producers of this queue see it as not open.
            queryMoreQueue.Close();
        }
        // Process the message sent from EWS service module.
        private void ThreadProcessMessage()
        {
            // The same lifecycle as ThreadShowUpEvents, applied to the status message queue.
            messageQueue.Open();

            while( _running ) {
                EWSMessage ewsmsg = messageQueue.TakeFirst();
                if (ewsmsg == null) {
                    continue;
                }
                if (onMessage != null) {
                    try {
                        // onMessage is re-read for each message, so clearOnMessage stops delivery
                        // of messages already queued. Those messages are then discarded, not
                        // written to the log.
                        onMessage.Invoke(ewsmsg.eventNo, ewsmsg.type, ewsmsg.message, ewsmsg.progress);
                    }
                    catch (Exception ex)
                    {
                        AppendToLog("onMessage get exception: " + ex.Message, ex);
                    }
                }
            }

            messageQueue.Close();
        }

        private void InvokeCallBack(ListenEventArgs args)
        {
            // With no event handler set, queued events are consumed and discarded without querying
            // the service.
            if (onEvent == null) {
                return;
            }

            EWSService es;
            // The service is looked up under the lock and then used outside it. Events for numbers
            // this manager never subscribed, or has unsubscribed, end here.
            lock (servicePool) {
                if (! servicePool.Keys.Contains(args.EventNumber)) {
                    // Receive messages which is not related to current event number.

                    return;
                }

                es = servicePool[args.EventNumber];
            }

            string eItemId = "";
            string messageId = "";
            string messageSubject = "";
            string parentPath = "";
            string folderPath = "";
            DateTime messageReceivedTime = DateTime.MinValue;
            int messageSize = 0;
            int type = 0;
            int entityType = MSB_ENTITY_TYPE_ITEM;

            // Item events in MLR mode fetch the entity type, message id, subject, size and modify
            // time from the service. Outside MLR mode the details keep their empty or zero
            // defaults.
            if (args.ItemId != null) {
                eItemId = args.ItemId.ToString();

                if (bMLR) {
                    es.GetItemInfo(args.ItemId, out entityType, out messageId, out messageSubject, out messageSize, out messageReceivedTime);
                }
                else {
                    entityType = MSB_ENTITY_TYPE_ITEM;
                }

                OutputMessage(MSB_LOG_DEBUG, "Receieved notification for item:" + messageId + " (" + args.ItemId.ToString() + ")  entity=" + entityType + " size=" + messageSize + " LastModify=" + messageReceivedTime);
                // In MLR mode, an empty message id from GetItemInfo means the event is dropped
                // before any callback runs.
                if (bMLR && string.IsNullOrEmpty(messageId)) {
                    // Skip the folder event type, like delete a item
                    return;
                }
            }
            else {
                // For folder events the folder's name is passed in the subject argument of the
                // callback.
                entityType = MSB_ENTITY_TYPE_FOLDER;
                 eItemId = args.FolderId.ToString();

                 messageSubject = es.GetFolderName(args.FolderId);
            }

            // Events whose id converts to an empty string produce no callback.
            if (string.IsNullOrEmpty(eItemId)) {
                return;
            }

            try {
                // For a move with a known old parent, the caller first gets a delete for the old
                // item id, using the old parent's path. Then the flow continues and a moved event
                // for the new id follows, so the old copy is always reported before the new one.
                if (args.EventType == EventType.Moved && args.OldParentFolderId != null)
                {
                    string OldItemId = args.OldItemId.ToString();
                    OutputMessage(MSB_LOG_DEBUG, "Original item " + OldItemId + " moved");

                    // The moved item event must before the event of the item created in destination
                    folderPath = es.getPath(args.OldParentFolderId);
                    type = MSB_EVENT_TYPE_DELETE;
                    onEvent.Invoke(args.EventNumber, type, entityType, OldItemId, messageId, messageSubject, folderPath, messageSize, messageReceivedTime);
                }
                if (args.ParentFolderId != null)
                {
                    // A destination in an excluded folder stops processing here. For a move, the
                    // delete for the old location has already been delivered by then.
                    if (es.isExcluded(args.ParentFolderId))
                    {
                        OutputMessage(MSB_LOG_DEBUG, "Received an event in unexpected folder. Will drop it.");
                        return;
                    }

                    parentPath = es.getPath(args.ParentFolderId); // calculate path string
                }
            }
            catch (Exception err) {
                // Any failure while resolving folders ends the event silently unless debug mode is
                // on, including the case where the delete for a move was already sent.
                if (isDebugMode)
                    OutputMessage(MSB_LOG_DEBUG, "Retrieve folder path get exception:" + err.Message);
                return;
            }

            // Maps the EWS event kind to the numeric codes below. For example, NewMail becomes 1
            // and Moved becomes 4, and any unlisted kind becomes 0.
            switch (args.EventType)
            {
                case EventType.Created:
                    type = MSB_EVENT_TYPE_CREATE;
                    break;
                case EventType.Deleted:
                    type = MSB_EVENT_TYPE_DELETE;
                    break;
                case EventType.Modified:
                    type = MSB_EVENT_TYPE_MODIFY;
                    break;
                case EventType.Moved:
                    type = MSB_EVENT_TYPE_MOVED;
                    break;
                case EventType.Copied:
                    type = MSB_EVENT_TYPE_COPIED;
                    break;
                case EventType.NewMail:
                    type = MSB_EVENT_TYPE_NEWMAIL;
                    break;
                case EventType.FreeBusyChanged:
                    type = MSB_EVENT_TYPE_FREEBUSY_CHANGED;
                    break;
                default:
                    type = MSB_EVENT_TYPE_OTHERS;
                    break;
            }

            if (isDebugMode) {
                OutputMessage(MSB_LOG_DEBUG, "Going to trigger event processor... EventNo=" + args.EventNumber + " ,messageId=" + messageId + " , name=" + messageSubject + " , Path=" + parentPath);
            }

            // parentPath stays empty when the event has no parent folder id.
            onEvent.Invoke(args.EventNumber,
                type,
                entityType,
                eItemId,
                messageId,
                messageSubject,
                parentPath,
                messageSize,
                messageReceivedTime
                );
        }

        #region MSB Messages
        /// <summary>
        /// Log levels passed to onMessage as its type argument. Only MSB_LOG_DEBUG is filtered by
        /// isDebugMode.
        /// </summary>
        private const int MSB_LOG_ERROR = 3;
        private const int MSB_LOG_INFO = 1;
        private const int MSB_LOG_DEBUG = 4;

        /// <summary>
        /// Event type codes delivered to onEvent. The values are not ordered by the EventType enum,
        /// so they must be changed together with the callback's consumer.
        /// </summary>
        private const int MSB_EVENT_TYPE_CREATE = 6;
        private const int MSB_EVENT_TYPE_DELETE = 2;
        private const int MSB_EVENT_TYPE_MOVED = 4;
        private const int MSB_EVENT_TYPE_COPIED = 5;
        private const int MSB_EVENT_TYPE_MODIFY = 3;
        private const int MSB_EVENT_TYPE_NEWMAIL = 1;
        private const int MSB_EVENT_TYPE_FREEBUSY_CHANGED = 7;
        private const int MSB_EVENT_TYPE_OTHERS = 0;

        /// <summary>
        /// Entity codes for onEvent. GetItemInfo can return another value for item events in MLR
        /// mode.
        /// </summary>
        private const int MSB_ENTITY_TYPE_ITEM = 0;
        private const int MSB_ENTITY_TYPE_FOLDER = 1;
        #endregion

        /// <summary>
        /// Show folder / message notifications.
        /// </summary>
        /// <param name="eventDetails"></param>
        private void ShowEvent(string eventDetails)
        {
            OutputMessage(MSB_LOG_INFO, eventDetails);
        }

        /// <summary>
        /// Subscription connection is lost. Notifier will call this function
        /// </summary>
        /// <param name="eventNo"></param>
        public void ProcessDisconnectEvent(int eventNo)
        {
            // Runs synchronously on the caller's thread, and only when an error handler is
            // installed.
            if (onError != null) {
                onError.Invoke(eventNo);
            }
        }

        public void ProcessNotificationEvent(int eventNo, string subscriptionID, IEnumerable<NotificationEvent> events)
        {
            // Events are processed in order on the caller's thread. A failed enqueue throws out of
            // the loop and leaves the later events unprocessed.
            foreach (NotificationEvent nEvt in events)
            {
                OutputMessage(MSB_LOG_DEBUG, "Received event: " + nEvt.ToString() + " Type: " + nEvt.EventType.ToString());
                if (nEvt is ItemEvent)
                {
                    ItemEvent itemEvent = (ItemEvent)nEvt;
                    switch (itemEvent.EventType)
                    {
                        case EventType.Created:
                        case EventType.NewMail:
                            // In MLR mode every Created/NewMail event is queued and the
                            // de-duplication state is left untouched.
                            if (! bMLR) { // bypass duplication checking for MLR
                                // Discards the second of a Created/NewMail pair for the same item
                                // at the same timestamp. For example, Created for item A at time T
                                // is recorded, then NewMail for A at T matches and is skipped.
                                if ((itemDateTime == itemEvent.TimeStamp) && (itemID != null) && (itemID.ToString() == itemEvent.ItemId.ToString()))
                                {
                                    // This is the MS bug, when receiving messages, Outlook would show a Created 
                                    // event followed by a NewMail event.  This behavior can also be observed with autocopy rules.
                                    if (itemEventType == EventType.Created || itemEventType == EventType.NewMail)
                                    {
                                        OutputMessage(MSB_LOG_DEBUG, "Discarding Created/NewMail event");
                                        continue;
                                    }
                                }
                                // Recorded only for events that were not discarded, so each new
                                // event is compared with the last accepted one.
                                itemDateTime = itemEvent.TimeStamp;
                                itemEventType = itemEvent.EventType;
                                itemID = itemEvent.ItemId;
                            }

                            AddToQueryQueue(new ListenEventArgs( eventNo, subscriptionID, 
                                itemEvent.EventType, itemEvent.ItemId, itemEvent.ParentFolderId));
                            break;

                        // Updates only the timestamp, so a folder Modified event with the same
                        // timestamp is discarded below. The id and type of the last
                        // Created/NewMail stay in place.
                        case EventType.Modified:
                            itemDateTime = itemEvent.TimeStamp;
                            AddToQueryQueue(new ListenEventArgs(eventNo, subscriptionID, 
                                itemEvent.EventType, itemEvent.ItemId, itemEvent.ParentFolderId, itemEvent.OldItemId, itemEvent.OldParentFolderId));    
                            break;
                        case EventType.Deleted:
                        case EventType.Copied:
                        case EventType.Moved:
                            AddToQueryQueue(
                                new ListenEventArgs(eventNo, subscriptionID, 
                                itemEvent.EventType, itemEvent.ItemId, itemEvent.ParentFolderId,
                                itemEvent.OldItemId, itemEvent.OldParentFolderId));
                            break;

                        default: // Unknown event
                            continue;
                    }
                }
                else if (nEvt is FolderEvent)
                {
                    FolderEvent folderEvt = (FolderEvent)nEvt;
                    switch (folderEvt.EventType)
                    {
                        case EventType.Created:
                            if (bMLR) {
                                // In MLR mode a new folder is handed to the shared listener
                                // instead of this manager's queue. It then reaches every attached
                                // manager's handler, where showFolderEvents applies.
                                _listener.NotificationReceived(new ListenEventArgs(eventNo, subscriptionID, EventType.Created, folderEvt.FolderId, folderEvt.ParentFolderId));
                            }
                            else {
                                AddToQueryQueue(new ListenEventArgs(eventNo, subscriptionID, folderEvt.EventType, folderEvt.FolderId, folderEvt.ParentFolderId));
                            }
                            break;
                        case EventType.Modified:
                            // A folder Modified event with the same timestamp as the last recorded
                            // item Created, NewMail or Modified event is treated as a side effect
                            // of that item change and dropped.
                            if (itemDateTime == folderEvt.TimeStamp)
                            {
                                // This is a MS bug, a modified item event follows a modified folder event.
                                OutputMessage(MSB_LOG_DEBUG, "Discarding modified folder event associated with modifed item event");
                                continue;
                            }
                            AddToQueryQueue(new ListenEventArgs(eventNo, subscriptionID, 
                                folderEvt.EventType, folderEvt.FolderId, folderEvt.ParentFolderId,
                                folderEvt.OldFolderId, folderEvt.OldParentFolderId));    
                            break;
                        case EventType.Deleted:
                        case EventType.Copied:
                        case EventType.Moved:
                            AddToQueryQueue(
                                new ListenEventArgs(eventNo, subscriptionID,
                                folderEvt.EventType, folderEvt.FolderId, folderEvt.ParentFolderId,
                                folderEvt.OldFolderId, folderEvt.OldParentFolderId));
                            break;
                        default: // Unknown event
                            continue;
                    }

                }
                else
                {
                    OutputMessage(MSB_LOG_DEBUG, "Unsupported event type");
                    continue;
                }
            }
        } // End of ProcessNotificationEvent

        /// <summary>
        /// Looks up the current Windows account in the directory by its logon name.
        /// </summary>
        private string CurrentUserEmailAddress()
        {
            string address;

            try
            {
                System.DirectoryServices.DirectorySearcher ds =
                    new System.DirectoryServices.DirectorySearcher(
                        string.Format("(&(samAccountName={0})(objectCategory=person)(objectClass=user))",
                          Environment.UserName))
                    { PropertiesToLoad = { "mail" } };

                System.DirectoryServices.SearchResultCollection results = ds.FindAll();
                ds.Dispose();

                // Zero or several matches return null rather than an arbitrary address.
                if (results.Count != 1)
                    return null;

                // A matched account with no mail value throws on indexing, and the catch turns
                // that into null.
                address = results[0].Properties["mail"][0].ToString();

                return address;
            }
            catch
            {
                return null;
            }
        }

        public void setOnError(CliEWSErrorCallback errorHandler)
        {
            onError = errorHandler;
        }
        public void setOnEvent(CliEWSNotificationCallback eventHandler)
        {
            onEvent = eventHandler;
        }
        public void setOnMessage(CliShowMessage messageHandler)
        {
            onMessage = messageHandler;
        }
        public void clearOnEvent()
        {
            onEvent = null;
        }
        public void clearOnError()
        {
            onError = null;
        }
        public void clearOnMessage()
        {
            onMessage = null;
        }

        /// <summary>
        /// Cleared by Dispose. Both worker loops test it after each dequeue, and it must be true
        /// before they start.
        /// </summary>
        public bool _running { get; set; }

        public void setSimpleCallBack(CliSimpleCallBack eventHandler)
        {
        }

        public readonly WellKnownFolderName[] EXCLUDED_FOLDERS = new WellKnownFolderName[]{ 
                WellKnownFolderName.SearchFolders, WellKnownFolderName.VoiceMail, WellKnownFolderName.RecoverableItemsRoot, 
                WellKnownFolderName.RecoverableItemsDeletions, WellKnownFolderName.RecoverableItemsVersions, WellKnownFolderName.RecoverableItemsPurges, 
                WellKnownFolderName.ArchiveRoot, WellKnownFolderName.ArchiveMsgFolderRoot, WellKnownFolderName.ArchiveDeletedItems, 
                WellKnownFolderName.ArchiveRecoverableItemsRoot, WellKnownFolderName.ArchiveRecoverableItemsDeletions, WellKnownFolderName.ArchiveRecoverableItemsVersions, 
                WellKnownFolderName.ArchiveRecoverableItemsPurges, WellKnownFolderName.SyncIssues, WellKnownFolderName.Conflicts, 
                WellKnownFolderName.LocalFailures, WellKnownFolderName.ServerFailures, WellKnownFolderName.RecipientCache, 
                WellKnownFolderName.QuickContacts, WellKnownFolderName.ConversationHistory, WellKnownFolderName.ToDoSearch};

        public string SpecifiedUrl { get; set; }
    }
}
