using System;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;

namespace Ixvivik.RaldeTra.Fingerprint
{
    /// <summary>
    /// Abstract Fingerprint Service that all Ixvivik Midleware Service implement.
    /// </summary>
    abstract public class FingerprintService : IFingerprintService
    { 
        /// <summary>
        /// Task Factory to indicate that events are to be raised on UI thread
        /// </summary>
        protected TaskFactory UITaskFactory;

        #region IFingerprintService Members

        /// <summary>
        /// Perform one time intilize of service
        /// </summary>
        abstract public Boolean Initialize();


        /// <summary>
        /// Perform one time DeIntilize of service
        /// </summary>
        abstract public Boolean DeInitialize();

        /// <summary>
        /// Name of service
        /// </summary>
        public String Name { get; protected set; }

        /// <summary>
        /// Version of service
        /// </summary>
        public String Version { get; protected set; }

        /// <summary>
        /// Indicates whether events are to raise on UI thread or worker thread. Default is UI thread.
        /// </summary>
        public Boolean NotifyEventsOnUIThread { get; set; }

        /// <summary>
        /// Fingerprint Store for storing fingerprint templates
        /// </summary>
        public IFingerprintStore FingprintStore { get; set; }

        /// <summary>
        /// This event is raised when caught a fatal exception from the asynchronous (enroll, identify, or verify) operation. After such event caught, the client MUST stop calling into this service.
        /// </summary>
        public event OnFatalExceptionEventHandler OnFatalException;

        /// <summary>
        /// This event is raised when the caller has put a finger down on the scanner.
        /// </summary>
        public event OnFingerDownEventHandler OnFingerDown;

        /// <summary>
        /// This event is raised when the caller has lifted a finger up from the scanner.
        /// </summary>
        public event OnFingerUpEventHandler OnFingerUp;

        /// <summary>
        /// This event is raised when the finger image has been acquired from the scanner. This event is raised 3-4 times before onEnrollReady is raised
        /// </summary>
        public event OnFingerImageAcquiredEventHandler OnFingerImageAcquired;

        /// <summary>
        /// This event is raised when the client can start calling enroll().
        /// </summary>
        public event OnEnrollReadyEventHandler OnEnrollReady;

        /// <summary>
        /// When the enrolling operation is complete, this call-back is invoked and returned feedback is given.
        /// </summary>
        public event OnEnrollCompleteEventHandler OnEnrollComplete;

        /// <summary>
        /// This event is raised when the client can start calling identify().
        /// </summary>
        public event OnIdentifyReadyEventHandler OnIdentifyReady;

        /// <summary>
        /// When the identifying operation is complete, this call-back is invoked and returned feedback is given.
        /// </summary>
        public event OnIdentifyCompleteEventHandler OnIdentifyComplete;

        /// <summary>
        /// This event is raised when the client can start calling verify(string).
        /// </summary>
        public event OnVerifyReadyEventHandler OnVerifyReady;

        /// <summary>
        /// When the verifying operation is complete, this call-back is invoked and returned feedback is given.
        /// </summary>
        public event OnVerifyCompleteEventHandler OnVerifyComplete;


        /// <summary>
        /// Asynchronous enroll operation.  It will finish the operation and make IsEnrollFingerprint() to return true if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        abstract public void EnrollFingerprint();


        /// <summary>
        /// Asynchronous enroll and save operation.
        /// </summary>
        abstract public void EnrollAndSaveFingerprint(string Id, FingerType FingerType = FingerType.Any);

        /// <summary>
        /// Return whether the enrollFingerprint() is launched by the client.
        /// </summary>
        /// <returns>true if it's in the enrolling process, false if it's not.</returns>
        abstract public Boolean IsEnrollingFingerprint();


        /// <summary>
        /// Cancel the asynchronous enroll operation.  It will finish the operation make IsEnrollFingerprint() to return false if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        /// <returns>True if cancel is success, False is cancel operation is in progress, or no enrollment was launched.</returns>
        abstract public Boolean CancelEnrollFingerprint();


        /// <summary>
        /// Asynchronous identify operation.  It will finish the operation and make IsIdentifyFingerprint() to return true if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        abstract public void IdentifyFingerprint();


        /// <summary>
        /// Return whether the identifyFingerprint() is launched by the client.
        /// </summary>
        /// <returns>true if it's in the intifying process, false if it's not.</returns>
        abstract public Boolean IsIdentifyingFingerprint();


        /// <summary>
        /// Cancel the asynchronous identify operation.  It will finish the identify operation make IsIdentifyFingerprint() to return false if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        /// <returns>True if cancel is success, False is cancel operation is in progress, or no identification was launched</returns>
        abstract public Boolean CancelIdentifyFingerprint();


        /// <summary>
        /// Asynchronous verify operation.  It will finish the operation and make IsVerifyFingerprint() to return true if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        /// <param name="VerifyId">Identifier to verify against; it is returned in the OnVerifyComplete event.</param>
        abstract public void VerifiyFingerprint(String VerifyId);

        /// <summary>
        /// Return whether the verifyFingerprint() is launched by the client.
        /// </summary>
        /// <returns>true if it's in the verifying process, false if it's not.</returns>
        abstract public Boolean IsVerifyingFingerprint();


        /// <summary>
        /// Cancel the asynchronous verify operation.  It will finish the verify operation make IsVerifyFingerprint() to return false if this operation is already launched by the client.
        /// There may be some asynchronous events raised during this call.
        /// This method takes care of marshalling invocations of client events onto the proper thread. Client can either register for UI thread or worker thread events.
        /// </summary>
        /// <returns>True if cancel is success, False is cancel operation is in progress, or no verification was launched</returns>
        abstract public Boolean CancelVerifyFingerprint();


        #endregion


        /// <summary>
        /// Contructor for abstract base class
        /// </summary>
        public FingerprintService(String Name, String Version)
        {
            // Name and Version are fixed here and only derived classes can change them afterwards,
            // since both setters are protected.
            this.Name = Name;
            this.Version = Version;

            // Create a task factory with UI thread task scheduler (so events will be raised on UI thread by default)
            NotifyEventsOnUIThread = true;
            // TaskScheduler.FromCurrentSynchronizationContext captures the context of the thread
            // running this constructor, so the service must be constructed on the UI thread. On a
            // thread with no synchronization context this call throws InvalidOperationException,
            // and the derived service cannot be created at all, even if events will later be
            // raised on worker threads.
            UITaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
        }

        #region Raise Event Methods
        /// <summary>
        /// Raise Fatal Exception Event
        /// </summary>
        protected void RaiseFatalException(Exception FatalException)
        {
            // The null check and the later invocation read the event field separately. A handler
            // removed in between, or a ClearEventHandlers call before a queued UI task runs,
            // leaves the delegate null when it is invoked, so the invocation checks it again. The
            // same pattern applies to every Raise method below.
            if (OnFatalException != null)
                RaiseEvent(delegate() { OnFatalException?.Invoke(FatalException); });
        }

        /// <summary>
        /// Raise Finger Down Event
        /// </summary>
        protected void RaiseFingerDownEvent()
        {
            // If upper layer is registered to event then call it
            if (OnFingerDown != null)
                RaiseEvent(delegate() { OnFingerDown?.Invoke(); });
        }

        /// <summary>
        /// Raise finger up event
        /// </summary>
        protected void RaiseFingerUpEvent()
        {
            // If upper layer is registered to event then call it
            if (OnFingerUp != null)
                RaiseEvent(delegate() { OnFingerUp?.Invoke(); });
        }

        /// <summary>
        /// Raise finger image acquired with the finger image
        /// </summary>
        /// <param name="FingerImage">Finger Image Acquired</param>
        protected void RaiseFingerImageAcquired(Image FingerImage)
        {
            // If upper layer is registered to event then call it
            if (OnFingerImageAcquired != null)
                RaiseEvent(delegate() { OnFingerImageAcquired?.Invoke(FingerImage); });
        }
        /// <summary>
        /// Raise Enroll Ready Event
        /// </summary>
        protected void RaiseEnrollReadyEvent()
        {
            // If upper layer is registered to event then call it
            if (OnEnrollReady != null)
                RaiseEvent(delegate() { OnEnrollReady?.Invoke(); });
        }

        /// <summary>
        /// Raise Enroll Complete Event
        /// </summary>
        protected void RaiseEnrollComplete(IFingerprint Fingerprint, Exception Exception)
        {
            // If upper layer is registered to event then call it
            if (OnEnrollComplete != null)
                RaiseEvent(delegate() { OnEnrollComplete?.Invoke(Fingerprint, Exception); });
        }
        /// <summary>
        /// Raise identify Ready Event
        /// </summary>
        protected void RaiseIdentifyReadyEvent()
        {
            // If upper layer is registered to event then call it
            if (OnIdentifyReady != null)
                RaiseEvent(delegate() { OnIdentifyReady?.Invoke(); });
        }

        /// <summary>
        /// Raise identify Complete Event
        /// </summary>
        protected void RaiseIndentifyComplete(IFingerprint Fingerprint, Exception Exception)
        {
            // If upper layer is registered to event then call it
            if (OnIdentifyComplete != null)
                RaiseEvent(delegate() { OnIdentifyComplete?.Invoke(Fingerprint, Exception); });
        }
        /// <summary>
        /// Routine to raise verify Ready event
        /// </summary>
        protected void RaiseVerifyReadyEvent()
        {
            // If upper layer is registered to event then call it
            if (OnVerifyReady != null)
                RaiseEvent(delegate() { OnVerifyReady?.Invoke(); });
        }

        /// <summary>
        /// Raise verify Complete Event
        /// </summary>
        protected void RaiseVerfiyComplete(String VerifyId, IFingerprint VerifyFingerprint, Exception Exception)
        {
            // If upper layer is registered to event then call it
            if (OnVerifyComplete != null) 
                RaiseEvent(delegate() { OnVerifyComplete?.Invoke(VerifyId, VerifyFingerprint, Exception); });
        }

        /// <summary>
        /// Helper routine to raise event based on NotifyOnUIThread property
        /// </summary>
        private void RaiseEvent(Action Event)
        {
            // If notify events on ui thread is true then create the action and start using the UITaskFactory
            if (NotifyEventsOnUIThread == true)
            {
                // StartNew only queues the handler on the captured UI context and returns at once.
                // The raising thread does not wait, and events raised in sequence reach the UI in
                // the order queued. An exception thrown by a handler stays inside the returned
                // task, which is discarded, so the raiser never sees it. Under .NET 4.0 an
                // unobserved faulted task can end the process when it is finalized.
                UITaskFactory.StartNew(Event);
            }
            else // Normal threaded event
            {
                // The handler runs synchronously on whichever thread raised the event, usually the
                // scanner worker. An exception from the handler propagates into the caller of the
                // Raise method, and a slow handler stalls the scan. Handlers that touch UI
                // controls must marshal to the UI thread themselves in this mode.
                Event();
            }

        }

        /// <summary>
        /// Clear Subscriptions to all events
        /// </summary>
        protected void ClearEventHandlers()
        {
            // Setting the fields to null drops every subscriber at once and cannot be undone.
            // Events raised after this call are skipped by the null checks. Handlers already
            // queued on the UI factory still run, and they read the now-null field.
            OnFatalException = null;

            // Finger down and finger up come from the scanner between the ready and complete
            // events of one operation.
            OnFingerDown = null;

            OnFingerUp = null;

            // Any image already passed to a queued handler stays referenced by that task until the
            // task runs.
            OnFingerImageAcquired = null;

            OnEnrollReady = null;

            // The enroll, identify and verify completion events report success and failure through
            // the same callback, with the Exception argument used for the failure case.
            OnEnrollComplete = null;

            OnIdentifyReady = null;

            OnIdentifyComplete = null;

            OnVerifyReady = null;

            // This is the last subscription; after this line no event raised by this instance
            // reaches a client until handlers are added again.
            OnVerifyComplete = null;
        }
        #endregion
    }
}
