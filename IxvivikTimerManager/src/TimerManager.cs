/*
 * Abstract base for device-specific timer managers; CreateInstance reads the config "Type"
 * property, probes candidate subclasses with DetectDevice, and may wrap the one it finds in
 * AsyncTimerManager. When constructed with simulateTick, the manager subscribes to its own
 * status-change event, so every status change it fires is turned into a tick event. The remaining
 * run, delay and cool-down seconds are stored in TimerManagerHelper.ActiveTimerTimes as a
 * "run,delay,cool" string. While the one-second _countDownTimer is enabled, its handler counts
 * those seconds down and fires a tick per active timer. Both paths look up start values in
 * _timerList by the integer value of the timer id, and share the static tables held by
 * TimerManagerHelper.
 */
using System;
using System.Collections;
using System.Threading;
using System.Timers;
using log4net;

namespace Ixvivik.TimerManager
{
  /// <summary>
  /// mananges a timer device
  /// </summary>
  public abstract class TimerManager
  {
    /// <summary>
    /// event raised when there is a change in the current status of a timing device
    /// </summary>
    public event TimerStatusChangeEventHandler OnTimerStatusChangeEvent;
    /// <summary>
    /// event raised everytime a tick occurs on a timing device
    /// </summary>
    public event TimerTickEventHandler OnTimerTickEvent;

    /// <summary>
    /// Static, so one logger serves every manager instance and subclass.
    /// </summary>
    private static readonly ILog LOG = LogManager.GetLogger(typeof(TimerManager));

    #region Timer-Type Constansts

    public const string TXTIMER_TYPE = "TMaxTimerManager";//Sequoia/Volcano
    public const string TXTIME_TYPE_NAME = "TMaxTimer Manager";  //TxAuto does not recognize other-wise

    public const string SIGMATIMER_TYPE = "SigmaTimerManager";
    public const string SIGMATIME_TYPE_NAME = "SigmaTimer Manager";

    public const string CALIBERTIMER_TYPE = "CaliberTimerManager";
    public const string CALIBERTIME_TYPE_NAME = "CaliberTimer Manager";

    public const string ASYNC_TYPE = "Improved";
    public const string ASYNC_TYPE_NAME = "Async";
    public const string USE_ASYNC_PORT = "TimerManager.UseAsyncPort";
    public const string TIMER_MANAGER_NAMESPACE = "Ixvivik.TimerManager";

    #endregion

    /// <summary>
    /// Static, so this one lock object is shared across all manager instances rather than held per
    /// instance.
    /// </summary>
    protected static object UPDATE_TIMERS_LOCK = new object();

    protected PropertiesConfig _config = null;
    protected System.Timers.Timer _countDownTimer = null;
    /// <summary>
    /// Indexed by the numeric value of a timer id: both tick paths call Convert.ToInt32(timerId),
    /// so id "3" reads _timerList[3]. Ids must therefore parse as integers inside the array's
    /// bounds.
    /// </summary>
    internal Timer[] _timerList = null;
    protected System.Threading.Thread _timerStatusThread = null;
    /// <summary>
    /// Set by StopTimerStatusThread and cleared by StartTimerStatusThread; the subclass thread body
    /// is the code that reads it.
    /// </summary>
    protected bool _timerStatusThreadStopRequest = false;
    /// <summary>
    /// Checked by StartTimerStatusThread but never assigned in this class, so keeping it accurate
    /// is left to the subclass thread body.
    /// </summary>
    protected bool _timerStatusThreadRunning = false;

    /// <summary>
    /// Subclass hooks: getInstanceByType calls DetectDevice to probe for hardware, and
    /// StartTimerStatusThread runs TimerStatusThread as the body of its thread.
    /// </summary>
    internal abstract TimerManagerConfig Config { get; }
    internal abstract bool DetectDevice();
    internal abstract void TimerStatusThread();

    /// <summary>
    /// The countdown timer is created with a 1000 ms interval, but a System.Timers.Timer starts
    /// disabled, so no countdown runs until something enables it. Passing simulateTick false leaves
    /// status changes from being converted into ticks.
    /// </summary>
    protected internal TimerManager(PropertiesConfig config, bool simulateTick = true)
    {
      _config = config;
      if (simulateTick)
      {
        OnTimerStatusChangeEvent += TimerManager_OnTimerStatusChangeEvent;
      }

      // Setup the Internal Timer to Countdown Each Second
      _countDownTimer = new System.Timers.Timer(1000);
      // Without a SynchronizingObject, Elapsed runs on a thread-pool thread, so the countdown can
      // run at the same time as the status-change handler.
      _countDownTimer.Elapsed += _countDownTimer_Elapsed;
    }

    /// <summary>
    /// Returns null instead of throwing when no device is detected, so callers must check the
    /// result.
    /// </summary>
    public static TimerManager CreateInstance(PropertiesConfig config)
    {
      TimerManager instance = getInstanceByType(config);

      if (instance != null)
      {
        LOG.Info("TimerManager Succesfully Initialized");
        return instance;
      }

      LOG.Error("Could Not Initialize any Timer Managers");
      return null;
    }

    #region public's

    /// <summary>
    /// Reads the static ActiveTimerList that all instances share, and returns false while that
    /// table has not been created.
    /// </summary>
    public virtual bool IsTimerSet(string timerId)
    {
      if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
        return true;

      return false;
    }

    public abstract string GetTimerType();

    public abstract string GetTimerTypeDisplayName();

    public abstract Timer GetTimer(string timerId);

    public abstract Timer[] GetTimers(bool refresh);

    public abstract int GetSeconds(string timerId);

    public abstract int GetSeconds(string timerId, bool forceRefresh);

    public abstract Timer.TimerStatus GetStatus(string timerId);

    public abstract Timer.TimerStatus GetStatus(string timerId, bool forceRefresh);

    public abstract bool StartTimer(string timerId, int runTime);

    public abstract bool StartTimer(string timerId, int runTime, int delay);

    public abstract bool StartTimer(string timerId, int runTime, int delay, bool forced);

    public abstract bool StopTimer(string timerId);

    public abstract bool StopTimer(string timerId, bool forced);

    public abstract bool Start();

    public abstract bool Stop();

    public abstract bool CanStopTimer(string timerId);

    public abstract bool CanStopTimer(string timerId, bool force);

    public abstract bool CanTransferTimer(string timerId, bool force = false);

    /// <summary>
    /// Returns true only when at least one handler is subscribed and none of them throws. A handler
    /// exception is logged and swallowed and the method returns false, and by multicast delegate
    /// rules any handlers after the failing one are not called.
    /// </summary>
    internal bool FireTimerStatusChangeEvent(TimerStatusChangeEvent evt)
    {
      try
      {
        if (OnTimerStatusChangeEvent != null)
        {
          // Add Debug Output
          if (LOG.IsDebugEnabled)
          {
            string txt = "";
            if (evt != null)
            {
              // TimerID
              if (evt.TimerId != null)
              {
                txt += ", ID = " + evt.TimerId + "";
              }
              txt += ", Status=" + evt.Status.ToString() + "";
              txt += ", Run Time Sec=" + evt.RunTimeSecs.ToString() + "";
              txt += ", Delay Time Sec=" + evt.DelayTimeSecs.ToString() + "";
              txt += ", CoolDown Time Sec=" + evt.CoolDownSecs.ToString() + "";
            }
            LOG.Debug("FireTimerStatusChangeEvent(" + txt);
          }
          // Handlers run synchronously on the caller's thread. With simulateTick,
          // TimerManager_OnTimerStatusChangeEvent was subscribed in the constructor, so it runs
          // before any handler added later.
          OnTimerStatusChangeEvent(evt);
          return true;
        }
      }
      catch (Exception e)
      {
        LOG.Error("Handle Timer Status Change Event Fire : " + e.Message, e);
      }


      return false;
    }
    #endregion


    #region Calculate privates
    /// <summary>
    /// Same contract as FireTimerStatusChangeEvent: true only when subscribers exist and none
    /// throws. The debug text includes the RunTime, DelayTime and CoolDownTime fields only when
    /// they are non-null.
    /// </summary>
    internal bool FireTimerTimerTickEvent(TimerTickEvent evt)
    {
      try
      {
        if (OnTimerTickEvent != null)
        {
          // Add Debug Output
          if (LOG.IsDebugEnabled)
          {
            string txt = "";
            if (evt != null)
            {
              // TimerID
              if (evt.TimerId != null)
              {
                txt += ", ID = " + evt.TimerId + "";
              }
              txt += ", Status=" + evt.Status.ToString() + "";
              if (evt.RunTime != null)
              {
                txt += ", Run Time=" + evt.RunTime + "";
              }
              if (evt.DelayTime != null)
              {
                txt += ", Delay Time=" + evt.DelayTime + "";
              }
              if (evt.CoolDownTime != null)
              {
                txt += ", CoolDown Time=" + evt.CoolDownTime + "";
              }
              txt += ", Time=" + evt.Time.ToString() + "";
              txt += ", Run Time Sec=" + evt.RunTimeSecs.ToString() + "";
              txt += ", Delay Time Sec=" + evt.DelayTimeSecs.ToString() + "";
              txt += ", CoolDown Time Sec=" + evt.CoolDownSecs.ToString() + "";
              txt += ", Time Sec=" + evt.TimeSecs.ToString() + "";
              txt += ", Start Time =" + evt.StartTime.ToString() + "";
              txt += ", Start Delay =" + evt.StartDelay.ToString() + "";
              txt += ", Start CoolDown =" + evt.StartCoolDown.ToString();
            }
            LOG.Debug("FireTimerTimerTickEvent(" + txt);
          }
          OnTimerTickEvent(evt);
          return true;
        }
      }
      catch (Exception e)
      {
        LOG.Error("Handle Timer Tick Event Fire : " + e.Message, e);
      }
      return false;
    }
    #endregion

    #region status's

    /// <summary>
    /// Maps raw device status codes: 0 to 6 each map to their own status, and any code of 10 or
    /// more is Error. Codes 7 to 9 and negatives fall through to NotKnown, so 12 gives Error while
    /// 8 gives NotKnown. This mapping never yields Stopped.
    /// </summary>
    protected Timer.TimerStatus IntToStatus(int status)
    {
      if (status == 0)
      {
        return Timer.TimerStatus.Ready;
      }
      else if (status == 1)
      {
        return Timer.TimerStatus.Delay;
      }
      else if (status == 2)
      {
        return Timer.TimerStatus.Paused;
      }
      else if (status == 3)
      {
        return Timer.TimerStatus.Running;
      }
      else if (status == 4)
      {
        return Timer.TimerStatus.DirtyBed;
      }
      else if (status == 5)
      {
        return Timer.TimerStatus.CoolDown;
      }
      else if (status == 6)
      {
        return Timer.TimerStatus.Sending;
      }
      else if (status >= 10)
      {
        return Timer.TimerStatus.Error;
      }
      return Timer.TimerStatus.NotKnown;
    }

    #endregion

    #region Thread Statics

    /// <summary>
    /// Refuses to start when a thread reference exists or the running flag is set. The stop request
    /// is cleared before the thread is created so that the new loop does not see a stale request
    /// and exit at once.
    /// </summary>
    protected virtual bool StartTimerStatusThread()
    {
      LOG.Debug("StartTimerStatusThread()");
      if (_timerStatusThread != null || _timerStatusThreadRunning)
      {
        LOG.Warn("StartTimerStatusThread() : Thread Already Started");
        return false;
      }
      _timerStatusThreadStopRequest = false;
      _timerStatusThread = new Thread(new ThreadStart(TimerStatusThread));
      _timerStatusThread.Start();
      LOG.Info("Timer Status Thread Successfully Request to Start");
      return true;
    }

    /// <summary>
    /// Sets the stop flag and interrupts the thread, which wakes it with ThreadInterruptedException
    /// if it is blocked in Sleep, Wait or Join. The reference is dropped without a Join, so the old
    /// thread may still be finishing when this returns.
    /// </summary>
    protected bool StopTimerStatusThread()
    {
      LOG.Debug("StopTimerStatusThread()");
      if (_timerStatusThread == null)
      {
        LOG.Warn("StopTimerStatusThread() : Thread Already Stopped");
        return false;
      }
      if (_timerStatusThreadStopRequest)
      {
        LOG.Warn("StopTimerStatusThread() : Thread Already Requested to Stop");
        return false;
      }
      _timerStatusThreadStopRequest = true;
      _timerStatusThread.Interrupt();
      _timerStatusThread = null;
      LOG.Info("Timer Status Thread Successfully Requested to Stop");
      return true;
    }

    #endregion




    #region TimerCalculations

    /// <summary>
    /// Acts only when someone listens for ticks. It turns a device status change into a tick and
    /// rewrites the stored seconds for that timer, with the countdown timer disabled while it does
    /// so. The countdown is re-enabled only if it was running on entry.
    /// </summary>
    internal void TimerManager_OnTimerStatusChangeEvent(TimerStatusChangeEvent e)
    {
      //If true then we are simulating Status Thread from Modbus Timings
      if (OnTimerTickEvent != null)
      {
        bool autoEnabled = false;
        // if Auto Count Down Enabled Disable it
        if (_countDownTimer.Enabled)
        {
          autoEnabled = true;
        }
        _countDownTimer.Enabled = false;

        // Get Sec
        int runSecs = e.RunTimeSecs;
        int delaySecs = e.DelayTimeSecs;
        int coolSecs = e.CoolDownSecs;
        Timer.TimerStatus status = e.Status;
        // A negative run time zeroes all three values. For example, run=-1, delay=5, cool=10
        // becomes 0,0,0, so a zero tick is fired and the entry is removed unless the status is
        // Error.
        if (runSecs < 0) { runSecs = 0; delaySecs = 0; coolSecs = 0; }

        // Fire Timer Tick Event
        FireTimerTimerTickEvent(new TimerTickEvent(e.TimerId, status, runSecs, delaySecs, coolSecs, _timerList[Convert.ToInt32(e.TimerId)].StartTime, _timerList[Convert.ToInt32(e.TimerId)].StartDelay, _timerList[Convert.ToInt32(e.TimerId)].StartCoolDown));

        // Check For Removal
        if (runSecs == 0 && delaySecs == 0 && coolSecs == 0 && (e.Status != Timer.TimerStatus.Error)) //If no seconds left and no error occured, remove it
        {
          // If object exists in Timer Time Hash Remove it
          TimerManagerHelper.RemoveFromActiveTimerTimes(e.TimerId);
          LOG.Debug("TimerManager_OnTimerStatusChangeEvent Removing Timer Time for Timer ID = " + e.TimerId + " from ActiveTimerTimesTable because Run Time, Delay Time and Cool Down were sent as 0 and there was no error");
        }
        else
        {
          // Else if object exists in Timer Time Hash Remove it and re-add it
          if (e.Status != Timer.TimerStatus.Error)
          {
            // The entry is removed and then added again because Hashtable.Add throws on an
            // existing key. The value format "run,delay,cool" (for example "120,5,30") is the one
            // _countDownTimer_Elapsed splits back apart.
            TimerManagerHelper.RemoveFromActiveTimerTimes(e.TimerId);
            TimerManagerHelper.AddToActiveTimerTimes(e.TimerId, "" + runSecs + "," + delaySecs + "," + coolSecs);
          }
        }

        // Reset Auto Countdown Enable if needed
        if (autoEnabled)
        {
          _countDownTimer.Enabled = true;
        }
      }
    }

    #endregion
	
    /// <summary>
    /// Runs once per second while enabled. It enumerates a clone of ActiveTimerList, so the
    /// enumeration survives changes made to the real table by handlers or other threads. Only
    /// timers that also have an ActiveTimerTimes entry are counted down.
    /// </summary>
    protected void _countDownTimer_Elapsed(Object sender, ElapsedEventArgs e)
    {
      //If true then we are allowing for simulation of countdowns in the event of Status thread not being used from only modbus messages
      if (OnTimerTickEvent != null)
      {
        IDictionaryEnumerator en = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator();
        while (en.MoveNext())
        {
          if (TimerManagerHelper.ActiveTimerTimes.ContainsKey(en.Key))
          {
            // The third field is the cool-down, so stored strings must have all three fields or
            // indexing splt[2] fails.
            string[] splt = ((string)TimerManagerHelper.ActiveTimerTimes[en.Key]).Split(','); // t[0] seconds run time, t[1] seconds delay time
            int runSecs = Convert.ToInt32(splt[0]);
            int delaySecs = Convert.ToInt32(splt[1]);
            int coolSecs = Convert.ToInt32(splt[2]);
            Timer.TimerStatus newStatus;
            Timer.TimerStatus origStatus = Timer.TimerStatus.NotKnown;

            // Get Current Status
            origStatus = _timerList[Convert.ToInt32(en.Key)].CurrentStatus;

            // What to do in Sending Messages Case
            if (origStatus == Timer.TimerStatus.Sending)
            {
              // Fire Timer Event
              FireTimerTimerTickEvent(new TimerTickEvent((string)en.Key, origStatus, runSecs, delaySecs, coolSecs, _timerList[Convert.ToInt32(en.Key)].StartTime, _timerList[Convert.ToInt32(en.Key)].StartDelay, _timerList[Convert.ToInt32(en.Key)].StartCoolDown));
            }
            else
            {
              // Set Status Orig
              if (delaySecs == 0 && runSecs == 0 && coolSecs == 0 && origStatus != Timer.TimerStatus.DirtyBed && origStatus != Timer.TimerStatus.Error)
              {
                newStatus = Timer.TimerStatus.Stopped;
              }
              else if (delaySecs > 0 && runSecs > 0 && (origStatus != Timer.TimerStatus.Paused && origStatus != Timer.TimerStatus.Error))
              {
                newStatus = Timer.TimerStatus.Delay;
              }
              else if (delaySecs == 0 && runSecs > 0 && (origStatus != Timer.TimerStatus.Paused && origStatus != Timer.TimerStatus.Error))
              {
                newStatus = Timer.TimerStatus.Running;
              }
              else if (delaySecs == 0 && runSecs == 0 && coolSecs > 0 && origStatus != Timer.TimerStatus.DirtyBed && origStatus != Timer.TimerStatus.Error)
              {
                newStatus = Timer.TimerStatus.CoolDown;
              }
              else
              {
                newStatus = origStatus;
              }


              // Set New Seconds Based on Status
              if (delaySecs > 0)
              {
                delaySecs--;
              }
              else if (runSecs > 0)
              {
                runSecs--;
              }
              else if (coolSecs > 0)
              {
                coolSecs--;
              }

              // Fire Timer Event
              FireTimerTimerTickEvent(new TimerTickEvent((string)en.Key, newStatus, runSecs, delaySecs, coolSecs, _timerList[Convert.ToInt32(en.Key)].StartTime, _timerList[Convert.ToInt32(en.Key)].StartDelay, _timerList[Convert.ToInt32(en.Key)].StartCoolDown));

              // Check For Removal
              if (runSecs == 0 && delaySecs == 0 && coolSecs == 0 && (newStatus != Timer.TimerStatus.Error)) //If no seconds left and no error occured, remove it
              {
                // If object exists in Timer Time Hash Remove it
                TimerManagerHelper.RemoveFromActiveTimerTimes(en.Key);
                LOG.Debug("_countDownTimer_Elapsed Removing Timer Time for Timer ID = " + en.Key + " from ActiveTimerTimesTable because Run Time, Delay Time and Cool Down were sent as 0 and there was no error");
              }
              else
              {
                // Else if object exists in Timer Time Hash Remove it and re-add it
                TimerManagerHelper.RemoveFromActiveTimerTimes(en.Key);
                TimerManagerHelper.AddToActiveTimerTimes(en.Key, "" + runSecs + "," + delaySecs + "," + coolSecs);
              }
            }
          }
        }

      }
    }

    /// <summary>
    /// Handle Selecting Inited Compatible Time Managers
    /// </summary>
    /// <returns></returns>
    private static TimerManager getInstanceByType(PropertiesConfig config)
    {
      TimerManager timerManager;
      string type = config.GetProperty("Type");
      if (type.CompareTo(TXTIMER_TYPE) == 0 || string.IsNullOrEmpty(type)) //If no type is set, still go through each type in order
      {
        timerManager = new TMaxTimerManager(config);
        if (timerManager.DetectDevice())
        {
          LOG.Debug("Found TxTimer Manager");
          return goesAsync(timerManager, config);
        }
      }
      if (type.CompareTo(SIGMATIMER_TYPE) == 0 || string.IsNullOrEmpty(type))
      {
        timerManager = new SigmaTimerManager(config);
        if (timerManager.DetectDevice())
        {
          LOG.Debug("Found Sigma Timer Manager Device");
          return goesAsync(timerManager, config);
        }
      }
      // Lets See if we can Find a Valid Caliber Timer Connected
      if (type.CompareTo(CALIBERTIMER_TYPE) == 0 || string.IsNullOrEmpty(type))
      {
        timerManager = new CaliberTimerManager(config);
        if (timerManager.DetectDevice())
        {
          LOG.Debug("Found Caliber Timer Device");
          return goesAsync(timerManager, config);
        }
      }

      LOG.Error("Could Not Find Timer Device Connected");
      return null;
    }

    /// <summary>
    /// When the USE_ASYNC_PORT property is true, the detected manager is handed to a new
    /// AsyncTimerManager together with the config, and that wrapper is returned in its place.
    /// </summary>
    private static TimerManager goesAsync(TimerManager serialTimer, PropertiesConfig config)
    {
      if (!config.GetBoolean(USE_ASYNC_PORT))
        return serialTimer;
      else
        return new AsyncTimerManager(serialTimer, config);
    }
  }
}
