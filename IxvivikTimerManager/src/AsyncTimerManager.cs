/*
 * Wraps another TimerManager and passes every call on to it. Each overridden member, Config
 * included, forwards directly to the wrapped manager, so this instance keeps no timer state of its
 * own. The constructor subscribes to the wrapped manager's status-change and tick events and
 * raises them again through the base class's Fire methods. Handlers attached here therefore see
 * the same events as handlers on the wrapped manager.
 */
namespace Ixvivik.TimerManager
{
    /// <summary>
    /// Wraps the detected manager when TimerManager.UseAsyncPort is set: every call goes to that
    /// manager, and its status and tick events are raised again by this one.
    /// </summary>
    public class AsyncTimerManager : TimerManager
    {
        /// <summary>
        /// The manager that does all the work. It is set once, in the constructor.
        /// </summary>
        private readonly TimerManager _timerManager;

        /// <summary>
        /// The handlers are lambdas over this instance, so the wrapped manager's events keep a
        /// reference to this wrapper for as long as they stay subscribed.
        /// </summary>
        public AsyncTimerManager(TimerManager timerManager, PropertiesConfig config)
            : base(config, false)
        {
            _timerManager = timerManager;
            // Each event argument is passed on unchanged, at the moment the wrapped manager raises
            // the event.
            _timerManager.OnTimerStatusChangeEvent += evt => FireTimerStatusChangeEvent(evt);
            _timerManager.OnTimerTickEvent += evt => FireTimerTimerTickEvent(evt);
        }

        /// <summary>
        /// Config comes from the wrapped manager, so callers see its settings and not the config
        /// passed to this constructor.
        /// </summary>
        internal override TimerManagerConfig Config
        {
            get { return _timerManager.Config; }
        }

        internal override bool DetectDevice()
        {
            return _timerManager.DetectDevice();
        }

        /// <summary>
        /// Runs the wrapped manager's TimerStatusThread in place, on whichever thread calls this
        /// method.
        /// </summary>
        internal override void TimerStatusThread()
        {
            _timerManager.TimerStatusThread();
        }

        public override bool IsTimerSet(string timerId)
        {
            return _timerManager.IsTimerSet(timerId);
        }

        public override string GetTimerType()
        {
            return _timerManager.GetTimerType();
        }

        public override string GetTimerTypeDisplayName()
        {
            return _timerManager.GetTimerTypeDisplayName();
        }

        public override Timer GetTimer(string timerId)
        {
            return _timerManager.GetTimer(timerId);
        }

        /// <summary>
        /// The refresh flag is passed on as given, because this wrapper caches nothing.
        /// </summary>
        public override Timer[] GetTimers(bool refresh)
        {
            return _timerManager.GetTimers(refresh);
        }

        public override int GetSeconds(string timerId)
        {
            return _timerManager.GetSeconds(timerId);
        }

        public override int GetSeconds(string timerId, bool forceRefresh)
        {
            return _timerManager.GetSeconds(timerId, forceRefresh);
        }

        public override Timer.TimerStatus GetStatus(string timerId)
        {
            return _timerManager.GetStatus(timerId);
        }

        public override Timer.TimerStatus GetStatus(string timerId, bool forceRefresh)
        {
            return _timerManager.GetStatus(timerId, forceRefresh);
        }

        public override bool StartTimer(string timerId, int runTime)
        {
            return _timerManager.StartTimer(timerId, runTime);
        }

        public override bool StartTimer(string timerId, int runTime, int delay)
        {
            return _timerManager.StartTimer(timerId, runTime, delay);
        }

        /// <summary>
        /// Each StartTimer overload forwards to the matching overload, so the wrapped manager
        /// applies its own defaults for delay and forced.
        /// </summary>
        public override bool StartTimer(string timerId, int runTime, int delay, bool forced)
        {
            return _timerManager.StartTimer(timerId, runTime, delay, forced);
        }

        public override bool StopTimer(string timerId)
        {
            return _timerManager.StopTimer(timerId);
        }

        public override bool StopTimer(string timerId, bool forced)
        {
            return _timerManager.StopTimer(timerId, forced);
        }

        /// <summary>
        /// Starting or stopping this wrapper starts or stops the wrapped manager's own work.
        /// </summary>
        public override bool Start()
        {
            return _timerManager.Start();
        }

        public override bool Stop()
        {
            return _timerManager.Stop();
        }

        public override bool CanStopTimer(string timerId)
        {
            return _timerManager.CanStopTimer(timerId);
        }

        public override bool CanStopTimer(string timerId, bool force)
        {
            return _timerManager.CanStopTimer(timerId, force);
        }

        /// <summary>
        /// Optional values in C# are bound by the static type. A caller holding a TimerManager
        /// reference therefore gets the default declared there, not the false declared here.
        /// </summary>
        public override bool CanTransferTimer(string timerId, bool force = false)
        {
            return _timerManager.CanTransferTimer(timerId, force);
        }
    }
}
