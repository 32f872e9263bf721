/*
 * Runs a serial-port timer console and presents each of its remotes as a Timer object. Every
 * command is a short byte frame sent through ReadWrite, and the reply's leading bytes are checked
 * against the request. Status moves from Connected (InitiateConnection) to Registered (RegisterPc,
 * or set directly in Start) to LoggedIn (LogIn). Only LoggedIn lets GetTimeNStatus, SetTimer and
 * StopTimer reach the remotes. _timerList is indexed by timer id, which is the remote number minus
 * one, and is shared under UPDATE_TIMERS_LOCK by callers, SetTimer and TimerStatusThread. Once
 * SetTimer accepts a run, the status thread polls that remote until it is back to Ready, then
 * drops it from the shared active lists.
 */
using log4net;
using Ixvivik.SerialPort;
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Ixvivik.TimerManager
{
    /// <summary>
    /// Adds the console protocol and per-remote bookkeeping on top of SerialPortTimerManager. The
    /// base class owns the port, ReadWrite, the shared lists and the status-thread plumbing.
    /// </summary>
    public class CaliberTimerManager : SerialPortTimerManager
    {
        #region Private Fields

        private static readonly ILog logger = LogManager.GetLogger(typeof(CaliberTimerManager));

        private const string ManagerType = "Timer";
        /// <summary>
        /// Freshness window in milliseconds for cached timer values, passed to CheckTime by
        /// GetSeconds and GetStatus; older entries trigger a full UpdateTimers poll.
        /// </summary>
        private const double MaxDirtyTime = 2000;

        #endregion Private Fields

        /// <summary>
        /// Static constructor: the runtime runs it once, before the first instance is built or any
        /// static member is used, so CheckLicense runs ahead of all other code in the type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CaliberTimerManager()
        {
            TimerManagerLib.CheckLicense();
        }

        /// <summary>
        /// The base constructor runs first with the same config; only after that is the
        /// type-specific config built and the status thread's sleep interval copied from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaliberTimerManager(PropertiesConfig config)
            : base(config)
        {
            _caliberConfig = new CaliberTimerManagerConfig(config, ManagerType);
            // TimerStatusThread sleeps this many milliseconds between passes; zero or less makes
            // it poll without pausing.
            THREAD_SLEEP_INTERVAL = _caliberConfig.ThreadSleepTime;
        }

        #region Protected Properties

        /// <summary>
        /// Connection state of the console. Connected, Registered and LoggedIn are reached in that
        /// order; any failed step sets Error.
        /// </summary>
        protected CaliberStatus Status;

        /// <summary>
        /// True only in LoggedIn; every command addressed to a remote checks this first and refuses
        /// to send otherwise.
        /// </summary>
        protected bool ComputerMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return (Status == CaliberStatus.LoggedIn); }
        }

        #endregion Protected Properties

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetTimerType()
        {
            return "Caliber";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetTimerTypeDisplayName()
        {
            return "Caliber iRATE";
        }

        #endregion Public Methods

        #region Internal Properties

        /// <summary>
        /// Holds the settings read in the constructor; Config exposes the same object to the base
        /// class.
        /// </summary>
        protected CaliberTimerManagerConfig _caliberConfig;

        internal override TimerManagerConfig Config
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return _caliberConfig; }
        }

        #endregion Internal Properties

        #region Start Stop

        /// <summary>
        /// Brings a previously detected console online in a fixed order: open the port, handshake,
        /// then log in. Each step depends on the state the previous one leaves behind, and the
        /// first failure returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Start()
        {
            if (_caliberConfig == null)
            {
                logger.Error("Caliber config is null.");
                return false;
            }

            logger.Debug("Starting serial port.");
            if (!base.Start())
            {
                logger.Error("Cannot start serial port.");
                return false;
            }

            logger.Debug("Initiating connection...");
            if (!InitiateConnection())
            {
                logger.Error("Cannot initiate connection");
                return false;
            }

            logger.Debug("Connection OK");
            // Status is set to Registered without sending the registration frame, because LogIn
            // refuses any other state; the registration exchange itself is done by RegisterPc
            // during DetectDevice.
            this.Status = CaliberStatus.Registered;

            logger.Debug("Registering PC...");
            if (!LogIn(_caliberConfig.RegistrationNumber, _caliberConfig.SerialNumber))
            {
                logger.Error("Cannot login");
                return false;
            }

            logger.Debug("OK");

            return true;
        }

        /// <summary>
        /// Leaves LoggedIn mode on the console first, while the port is still open. A failed exit
        /// is only logged, and the port is stopped anyway.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Stop()
        {
            if (ComputerMode && !this.ExitComputerMode())
            {
                logger.Error("Cannot exit computer mode");
            }

            return base.Stop();
        }

        /// <summary>
        /// Returns true without sending anything unless LoggedIn. Otherwise success means the
        /// console echoed the four-byte request exactly; no reply or any other reply gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool ExitComputerMode()
        {
            if (!ComputerMode)
            {
                logger.Warn("Not in computer mode so no action required => return true. Status: " + this.Status);
                return true;
            }

            byte[] request = new byte[] { 0x4A, 0x11, 0x00, 0x00 };
            byte[] response = ReadWrite(request);

            if (response == null)
            {
                return false;
            }

            return (response.SequenceEqual(request));
        }

        #endregion Start Stop

        #region Protected Methods

        /// <summary>
        /// Handshake: sends a fixed four-byte frame and requires an identical echo. On success
        /// Status becomes Connected, which RegisterPc requires; on failure Status becomes Error and
        /// the reply bytes are logged in hex.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool InitiateConnection()
        {
            byte[] request;
            byte[] response;

            if (!IsInit)
            {
                logger.Error("COM port not initialized.");
                return false;
            }

            request = new byte[] { 0x4A, 0x10, 0x00, 0x00 };
            response = ReadWrite(request);
            if (response != null && response.SequenceEqual(request))
            {
                this.Status = CaliberStatus.Connected;
                return true;
            }

            logger.Error("Problem with this device: " + ((response != null) ? BitConverter.ToString(response) : "") + ". (Not Caliber iRATE?)");
            this.Status = CaliberStatus.Error;
            return false;
        }

        /// <summary>
        /// Sends the registration number and console password as two 16-bit values. It requires
        /// Status Connected and ends in Registered on success and Error on any validation or reply
        /// failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool RegisterPc(string regNumber, string passNumber)
        {
            int reg;
            int pass;
            byte[] request;
            byte[] response;

            if (!IsInit || this.Status != CaliberStatus.Connected)
            {
                logger.Error("COM port not initialized or not connected: " + Status);
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (!Int32.TryParse(regNumber, out reg))
            {
                logger.Error("Cannot convert registration number to integer.");
                this.Status = CaliberStatus.Error;
                return false;
            }

            // Both numbers travel as two bytes each, so only 0 to 65535 fits; larger values would
            // lose their high bits in the frame.
            if (reg < 0 || reg > 65535)
            {
                logger.Error("Registration number not within range. 0-65535");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (!Int32.TryParse(passNumber, out pass))
            {
                logger.Error("Cannot convert pass number to integer.");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (pass < 0 || pass > 65535)
            {
                logger.Error("Password number not within range. 0-65535");
                this.Status = CaliberStatus.Error;
                return false;
            }

            // Values are sent high byte first. Example: reg 1000 (0x03E8) becomes bytes 0x03,
            // 0xE8, and pass 42 becomes 0x00, 0x2A.
            request = new byte[] { 0x4A, 0x0A, 0x00, 0x04, (byte)(reg >> 8), (byte)reg, (byte)(pass >> 8), (byte)pass };
            response = ReadWrite(request);

            // An unanswered request is treated as a console that is not yet registered: Status is
            // set to Registered and the method reports success.
            if (response == null)
            {
                logger.Info("Not Registered yet. Please register first");
                this.Status = CaliberStatus.Registered;
                return true;
            }

            // Nine bytes are needed because the checks below read indices up to 8.
            if (response.Length < 9)
            {
                logger.Error("Wrong response: Not long enough.");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (response[0] != 0x4A)
            {
                logger.Error("Wrong response: 0x4A");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (response[1] != 0x0A)
            {
                logger.Error("Wrong response: 0x0A");
                this.Status = CaliberStatus.Error;
                return false;
            }

            // The echoed registration number sits big-endian in bytes 4 and 5 and must equal the
            // one sent.
            if (((response[4] << 8) | (response[5])) != reg)
            {
                logger.Error("Wrong response: reg number");
                this.Status = CaliberStatus.Error;
                return false;
            }

            // Bytes 7 and 8 form a 16-bit number that is used only in the error message below.
            int uploadingPC = response[7];
            uploadingPC <<= 8;
            uploadingPC |= (response[8]);

            // Byte 6 must be 0x56 for the registration to count; any other value ends in Error.
            if (response[6] != 0x56)
            {
                logger.Error("Wrong response: Status : Uploading PC: " + uploadingPC + ".");

                this.Status = CaliberStatus.Error;
                return false;
            }

            logger.Info("Registered.");
            this.Status = CaliberStatus.Registered;
            return true;
        }

        /// <summary>
        /// Same frame layout as RegisterPc, with the serial number as the second value. It requires
        /// Registered and is the only place Status becomes LoggedIn, which is what ComputerMode
        /// tests.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool LogIn(string regNumber, string serialNumber)
        {
            int reg;
            int serial;
            byte[] request;
            byte[] response;

            if (!IsInit || this.Status != CaliberStatus.Registered)
            {
                logger.Error("COM port not initialized or not connected: " + Status);
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (!Int32.TryParse(regNumber, out reg))
            {
                logger.Error("Cannot convert registration number to integer.");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (reg < 0 || reg > 65535)
            {
                logger.Error("Registration number not within range. 0-65535");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (!Int32.TryParse(serialNumber, out serial))
            {
                logger.Error("Cannot convert serial number to integer.");
                this.Status = CaliberStatus.Error;
                return false;
            }

            if (serial < 0 || serial > 65535)
            {
                logger.Error("Serial number not within range. 0-65535");
                this.Status = CaliberStatus.Error;
                return false;
            }

            // Big-endian again: serial 513 (0x0201) is sent as 0x02, 0x01.
            request = new byte[] { 0x4A, 0x0C, 0x00, 0x04, (byte)(reg >> 8), (byte)reg, (byte)(serial >> 8), (byte)serial };
            response = ReadWrite(request);
            if (response == null)
            {
                logger.Error("Wrong response: aka null");
                Status = CaliberStatus.Error;
                return false;
            }

            if (response.Length < 7)
            {
                logger.Error("Wrong response: Not long enough.");
                Status = CaliberStatus.Error;
                return false;
            }

            if (response[0] != 0x4A)
            {
                logger.Error("Wrong response: 0x4A");
                Status = CaliberStatus.Error;
                return false;
            }

            if (response[1] != 0x0C)
            {
                logger.Error("Wrong response: 0x0C");
                Status = CaliberStatus.Error;
                return false;
            }

            // Bytes 5 and 6 form a 16-bit number that appears only in the log when byte 4 rejects
            // the login.
            int loggedInPC = response[5];
            loggedInPC <<= 8;
            loggedInPC |= (response[6]);

            if (response[4] != 0x56)
            {
                logger.Error("Wrong response: Status : Logged PC: " + loggedInPC + ".");
                Status = CaliberStatus.Error;
                return false;
            }

            logger.Info("Logged In.");
            Status = CaliberStatus.LoggedIn;
            return true;
        }

        /// <summary>
        /// Queries one remote. remoteId is 1-based, so callers pass timer id plus one. Returns null
        /// when not LoggedIn, when the request gets no reply, or when GetCaliberTime rejects the
        /// reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected CaliberTime GetTimeNStatus(int remoteId)
        {
            if (!ComputerMode)
            {
                logger.Error("Computer mode error.");
                return null;
            }

            // The remote number is cast to a single byte, so ids above 255 wrap; for example, 257
            // is sent as 1.
            byte[] request = new byte[] { 0x4A, 0x04, (byte)remoteId, 0x00 };
            byte[] response = ReadWrite(request);
            if (response == null)
            {
                logger.Error("Request failed for remote " + remoteId + ". (Not connected?)");
                return null;
            }

            return GetCaliberTime(response);
        }

        /// <summary>
        /// Probes one port with one parameter set: initialise, handshake, register. Only when all
        /// three succeed are the port and its parameters stored for a later Start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DetectDevice(string COMPort, Ixvivik.SerialPort.COMPortParams paramz)
        {
            try
            {
                if (Init(COMPort, paramz))
                {
                    logger.Debug("Serial port is initiated.");

                    if (InitiateConnection())
                    {
                        logger.Debug("Connection initiated.");

                        // Registration uses the configured console password; Start later logs in
                        // with the serial number instead.
                        if (RegisterPc(_caliberConfig.RegistrationNumber, _caliberConfig.ConsolePassword))
                        {
                            logger.Debug("Registration OK.");

                            // These two fields are written only on full success, so a failed probe
                            // leaves any earlier detected port in place.
                            this._comPort = COMPort;
                            this._comPortParams = paramz;

                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from any step are logged by message only, and the method falls
                // through to return false.
                logger.Error("DetectDevice: " + e.Message);
            }
            finally
            {
                // Runs on success too, so the port is always closed after probing. After the
                // handshake and registration path, Status is Registered or Error, so
                // ExitComputerMode sends nothing there.
                ExitComputerMode();
                Stop();
            }

            return false;
        }

        /// <summary>
        /// Polls every remote in _timerList and rewrites its status and the three time fields from
        /// the console's reply. It holds UPDATE_TIMERS_LOCK for the whole pass, so SetTimer and the
        /// status thread's locked writes wait until it ends. It always returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool UpdateTimers()
        {
            lock (UPDATE_TIMERS_LOCK)
            {
                // Builds the list on first use; this only fills it when LoggedIn.
                if (_timerList == null)
                    GetTimers(true);

                foreach (var timer in _timerList)
                {
                    if (timer == null)
                        continue;

                    // Timer ids are 0-based and remotes 1-based. Example: timer "2" is polled as
                    // remote 3. Remotes that do not answer keep their previous values.
                    CaliberTime time = GetTimeNStatus(Convert.ToInt32(timer.TimerId) + 1);
                    if (time == null)
                        continue;

                    // The second argument tells the converter whether any whole minutes remain.
                    timer.CurrentStatus = CaliberTime.ConvertToTimerStatus(time, (time.Minutes > 0));
                    // The fields hold seconds, as SetTimer and the status thread fill them.
                    int seconds = (time.Minutes * 60) + time.Seconds;
                    logger.Debug("Time Update: Timer: " + timer.TimerId + ", Mode: " + time.Mode + ", Status: " + time.Status);

                    // ready or paused or stopped or running or coolDown
                    if (timer.CurrentStatus == Timer.TimerStatus.Delay)
                    {
                        // During the delay, the console's count is the remaining delay; run time
                        // and cool-down are reset to their start values.
                        timer.CurrentCoolDown = timer.StartCoolDown;
                        timer.CurrentDelay = seconds;
                        timer.CurrentTime = timer.StartTime;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.Running)
                    {
                        // Running and Paused take the console count as the remaining run time.
                        timer.CurrentCoolDown = timer.StartCoolDown;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = seconds;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.Paused)
                    {
                        timer.CurrentCoolDown = timer.StartCoolDown;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = seconds;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.Stopped)
                    {
                        // Stopped, DirtyBed and CoolDown all take the console count as the
                        // remaining cool-down and clear the other two fields.
                        timer.CurrentCoolDown = seconds;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = 0;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.DirtyBed)
                    {
                        timer.CurrentCoolDown = seconds;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = 0;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.CoolDown)
                    {
                        timer.CurrentCoolDown = seconds;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = 0;
                    }
                    else if (timer.CurrentStatus == Timer.TimerStatus.Ready)
                    {
                        // Ready means nothing is counting, so all three fields are zeroed.
                        timer.CurrentCoolDown = 0;
                        timer.CurrentDelay = 0;
                        timer.CurrentTime = 0;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fresh while LastUpdated plus maxDirtyTime milliseconds is still in the future. Example:
        /// with 2000 ms, a value updated 1500 ms ago gives true, and one updated 2000 ms or more
        /// ago gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool CheckTime(Timer timer, double maxDirtyTime)
        {
            if (timer.LastUpdated.AddMilliseconds(maxDirtyTime) <= DateTime.Now) return false;
            return true;
        }

        #endregion Protected Methods

        #region Getters

        /// <summary>
        /// The timer id doubles as the index into _timerList. An id past the end returns null
        /// without logging; other failures, such as a non-numeric id, are logged and also return
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer GetTimer(string timerId)
        {
            try
            {
                int remoteId = Convert.ToInt32(timerId);
                if (_timerList == null)
                    GetTimers(true);

                return _timerList[remoteId];
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            catch (Exception e)
            {
                logger.Error("GetTimer: timerId - " + timerId + ". Message: " + e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// With refresh, or when nothing is cached, rebuilds _timerList by polling remotes 1 to
        /// NumberOfRemotes. It then returns a compacted copy holding only the remotes that
        /// answered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer[] GetTimers(bool refresh)
        {
            if (refresh || this._timerList == null)
            {
                if (ComputerMode)
                {
                    // The array always has one slot per configured remote, so slot i stays tied to
                    // remote i+1 even when that remote is missing.
                    _timerList = new Timer[_caliberConfig.NumberOfRemotes];

                    for (int i = 0; i < _timerList.Length; i++)
                    {
                        var currentTimeStatus = GetTimeNStatus(i + 1);

                        // A remote that does not answer or reports the Offline mode flag gets a
                        // null slot rather than being left out, which keeps the indices aligned.
                        if (currentTimeStatus == null || currentTimeStatus.Mode.HasFlag(CaliberTimerMode.Offline))
                        {
                            _timerList[i] = null;
                        }
                        else
                        {
                            _timerList[i] = new Timer();
                            _timerList[i].TimerId = Convert.ToString(i);
                            // The display name is 1-based, so slot 0 is named CL1.
                            _timerList[i].TimerName = "CL" + (i + 1);
                            _timerList[i].MinimumMinutes = _caliberConfig.MinimumMinutes;
                            _timerList[i].MaximumMinutes = _caliberConfig.MaximumMinutes;
                            _timerList[i].LastUpdated = DateTime.Now;
                        }
                    }
                }
                else
                {
                    // Outside LoggedIn, an existing list is kept and returned as it was; with no
                    // list at all, the caller gets an empty array.
                    logger.Error("GetTimers: Computer mode error.");
                    if (_timerList == null)
                        return new Timer[0];
                }
            }

            // Compaction example: slots [T0, null, T2, T3] give a three-element result [T0, T2,
            // T3]. Callers must not index the result by timer id.
            Timer[] list = new Timer[_timerList.Length];

            int count = 0;
            for (int i = 0; i < _timerList.Length; i++)
            {
                if (_timerList[i] != null)
                {
                    list[count] = _timerList[i];
                    count++;
                }
            }

            if (count < list.Length)
            {
                Timer[] trimmedList = new Timer[count];
                Array.Copy(list, 0, trimmedList, 0, trimmedList.Length);
                list = trimmedList;
            }

            // A list built for zero configured remotes returns null here, whereas the
            // not-logged-in path above returns an empty array.
            if (_timerList.Length != 0)
                return list;
            else
                return null;
        }

        /// <summary>
        /// Non-forced read: prefers the cached value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetSeconds(string timerId)
        {
            return GetSeconds(timerId, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetSeconds(string timerId, bool forceRefresh)
        {
            // The forced path returns -1 when the active list is missing, the id was never set,
            // the console is not LoggedIn, or the poll fails.
            if (forceRefresh)
            {
                if (ComputerMode)
                {
                    if (TimerManagerHelper.ActiveTimerList == null)
                    {
                        logger.Error("ActiveTimerList is null.");

                        return -1;
                    }
                    else if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
                    {
                        logger.Error("TimerId: " + timerId + " is not set.");

                        return -1;
                    }

                    // In the forced path, only the active list is checked and the console is
                    // queried directly; its minutes and seconds are returned as seconds.
                    CaliberTime time = GetTimeNStatus(Convert.ToInt32(timerId) + 1);
                    if (time != null)
                    {
                        // Example: 12 minutes 30 seconds gives 750.
                        return (time.Minutes * 60) + time.Seconds;
                    }
                    else
                    {
                        logger.Error("Timer status unknown.");
                    }
                }
                else
                {
                    logger.Error("GetSeconds: Computer mode error.");
                }
            }
            else
            {
                // Before the timer list is loaded, the seconds are read live from the console.
                if (_timerList == null)
                    return GetSeconds(timerId, true);

                // Only ids that SetTimer has placed in the active list are served from the cache;
                // everything else falls through to the error log and -1.
                if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
                {
                    // Timer ids are used directly as _timerList indices.
                    int t = Convert.ToInt32(timerId);

                    if (_timerList[t] != null)
                    {
                        // Cached values are served for up to MaxDirtyTime ms after
                        // the last status change. Past that, UpdateTimers polls every remote
                        // before answering.
                        if (CheckTime(_timerList[t], MaxDirtyTime))
                        {
                            return _timerList[t].CurrentTime;
                        }
                        else
                        {
                            // A stale entry triggers a poll of every remote, not only the one
                            // requested, before the value is read.
                            UpdateTimers();
                            return _timerList[t].CurrentTime;
                        }
                    }
                }

                logger.Error("GetSeconds: TimerId - " + timerId + " not found in active timer list.");
            }

            // -1 is the failure value for all paths in this method.
            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer.TimerStatus GetStatus(string timerId)
        {
            return GetStatus(timerId, false);
        }

        /// <summary>
        /// Mirrors GetSeconds but returns a status, with NotKnown as the failure value. The forced
        /// path does not test ComputerMode itself; when not LoggedIn, GetTimeNStatus returns null,
        /// which leads to NotKnown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer.TimerStatus GetStatus(string timerId, bool forceRefresh)
        {
            if (forceRefresh)
            {
                if (TimerManagerHelper.ActiveTimerList == null)
                {
                    logger.Error("ActiveTimerList is null.");

                    return Timer.TimerStatus.NotKnown;
                }
                else if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
                {
                    logger.Error("TimerId: " + timerId + " is not set.");

                    return Timer.TimerStatus.NotKnown;
                }

                CaliberTime time = GetTimeNStatus(Convert.ToInt32(timerId) + 1);
                if (time != null)
                {
                    // Same conversion as UpdateTimers, but the result is returned without being
                    // stored in _timerList.
                    return CaliberTime.ConvertToTimerStatus(time, (time.Minutes > 0));
                }
                else
                {
                    logger.Error("Timer status unknown.");
                }

                return Timer.TimerStatus.NotKnown;
            }
            else
            {
                // No list yet means nothing is cached, so the console is asked directly.
                if (_timerList == null)
                    return GetStatus(timerId, true);

                if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
                {
                    int t = Convert.ToInt32(timerId);

                    if (_timerList[t] != null)
                    {
                        // Cached status is trusted for MaxDirtyTime ms after LastUpdated; past
                        // that, UpdateTimers refreshes every remote first.
                        if (CheckTime(_timerList[t], MaxDirtyTime))
                        {
                            return _timerList[t].CurrentStatus;
                        }
                        else
                        {
                            UpdateTimers();
                            return _timerList[t].CurrentStatus;
                        }
                    }
                }

                logger.Error("GetStatus: TimerId - " + timerId + " not found in active timer list.");
            }

            return Timer.TimerStatus.NotKnown;
        }

        #endregion Getters

        #region Setters

        /// <summary>
        /// Uses the configured default delay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime)
        {
            return StartTimer(timerId, runTime, _caliberConfig.DefaultDelay);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime, int delay)
        {
            return StartTimer(timerId, runTime, delay, false);
        }

        /// <summary>
        /// Refuses a timer that is already set unless forced, and any runTime outside the
        /// configured minimum and maximum minutes. Example: with limits 1 to 20, a runTime of 25
        /// returns false. The run is sent with the configured start type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime, int delay, bool forced)
        {
            if ((IsTimerSet(timerId) && !forced) || !(runTime >= _caliberConfig.MinimumMinutes && runTime <= _caliberConfig.MaximumMinutes))
                return false;

            return this.SetTimer(timerId, runTime, _caliberConfig.StartType);
        }

        /// <summary>
        /// Sends nothing itself. It only marks the timer so TimerStatusThread sends the stop on its
        /// next pass. It returns false when stopping is not allowed, when the id is not active, or
        /// when the timer is already in Error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StopTimer(string timerId, bool forced)
        {
            try
            {
                if (!CanStopTimer(timerId, forced)) return false;

                if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) return false;

                // The active list maps each id to itself (SetTimer adds timerId as both key and
                // value), so this index equals the timer id.
                int tId = Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId]);
                _timerList[tId].TimerStopRequested = true;
                // The stop flag stays set even here, so the status thread still tries to stop a
                // timer in Error.
                if (_timerList[tId].CurrentStatus == Timer.TimerStatus.Error)
                    return false;

                return true;
            }
            catch (Exception e)
            {
                logger.Warn("StopTimer", e);
                return false;
            }
        }

        /// <summary>
        /// Forced transfers are allowed in every state except CoolDown or DirtyBed with a non-zero
        /// configured cool-down. Unforced transfers depend only on the per-state config flags for
        /// Delay and Running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanTransferTimer(string timerId, bool force = false)
        {
            try
            {
                // A null list, a missing slot or a non-numeric id throws here and ends in the
                // catch, which returns false.
                Timer.TimerStatus status = _timerList[Convert.ToInt32(timerId)].CurrentStatus;

                if (force)
                {
                    if (status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed)
                    {
                        // Reads StartCoolDown through the active list, so an id that was never set
                        // throws and results in false.
                        if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    switch (status)
                    {
                        case Timer.TimerStatus.Delay:
                            return _caliberConfig.AllowTransferOnDelay;
                        
                        case Timer.TimerStatus.Running:
                            return _caliberConfig.AllowTransferOnRunning;
                        
                        default:
                            return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanStopTimer(string timerId)
        {
            return CanStopTimer(timerId, false);
        }

        /// <summary>
        /// Same forced rule as CanTransferTimer. Unforced stops are decided per state by config
        /// flags, and Ready or NotKnown states never allow a stop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanStopTimer(string timerId, bool force)
        {
            try
            {
                Timer.TimerStatus status = _timerList[Convert.ToInt32(timerId)].CurrentStatus;

                if (force)
                {
                if (status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed)
                    {
                        if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    switch (status)
                    {
                        case Timer.TimerStatus.CoolDown:
                            return _caliberConfig.AllowStopOnCoolDown;
                        
                        case Timer.TimerStatus.Delay:
                            return _caliberConfig.AllowStopOnDelay;
                        
                        // A dirty bed with a pending cool-down cannot be stopped, even when the
                        // config flag would allow it.
                        case Timer.TimerStatus.DirtyBed:
                            if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
                            {
                                return false;
                            }

                            return _caliberConfig.AllowStopOnDirtyBed;
                        
                        case Timer.TimerStatus.Error:
                            return _caliberConfig.AllowStopOnError;
                        
                        case Timer.TimerStatus.Paused:
                            return _caliberConfig.AllowStopOnPaused;
                        
                        case Timer.TimerStatus.Running:
                            return _caliberConfig.AllowStopOnRunning;
                        
                        default:
                            return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the stop command for one remote right away and reports whether the console
        /// accepted it. TimerStatusThread calls this when it finds TimerStopRequested set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StopTimer(string timerId)
        {
            try
            {
                if (_timerList == null)
                    GetTimers(true);

                int remoteId = Convert.ToInt32(timerId);
                // The slot must exist and carry the same id string; since ids are written as
                // Convert.ToString(index), an id such as "01" fails this check.
                if (_timerList[remoteId] == null || !_timerList[remoteId].TimerId.Equals(timerId))
                {
                    logger.Error("timerId: " + timerId + " is not set or not found.");
                    return false;
                }

                logger.Info("Stopping time time: " + timerId + " [T]");
                // This check comes after the list lookup, so an unknown id is logged even when the
                // console is not LoggedIn.
                if (!ComputerMode) return false;

                int remote = Convert.ToInt32(timerId) + 1;
                byte[] request = new byte[] { 0x4A, 0x18, (byte)remote, 0x00 };
                byte[] response = ReadWrite(request);

                // A null reply from ReadWrite fails at this Length access and reaches the catch
                // below, which also returns false.
                if (response.Length < 5)
                {
                    logger.Error("Wrong response: Not long enough.");
                    return false;
                }

                if (response[0] != 0x4A)
                {
                    logger.Error("Wrong response: 0x4A");
                    return false;
                }

                if (response[1] != 0x18)
                {
                    logger.Error("Wrong response: 0x18");
                    return false;
                }

                // The reply must name the same 1-based remote that was addressed.
                if (response[2] != remote)
                {
                    logger.Error("Wrong response: remote");
                    return false;
                }

                // Byte 4 carries the console's verdict; only Accepted counts as success.
                CaliberCreditStatus status = ((CaliberCreditStatus)response[4]);
                return (status == CaliberCreditStatus.Accepted);
            }
            catch (Exception e)
            {
                logger.Error("StopTimer: " + e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Sends a run time in minutes to one remote. On acceptance it records the timer in the
        /// shared active lists, seeds its time fields in seconds, and makes sure the countdown
        /// timer and the status thread are running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SetTimer(string timerId, int runTime, int startType)
        {
            try
            {
                if (_timerList == null)
                    GetTimers(true);

                int remoteId = Convert.ToInt32(timerId);
                if (_timerList[remoteId] == null || !_timerList[remoteId].TimerId.Equals(timerId))
                {
                    logger.Error("timerId: " + timerId + " is not set or not found.");
                    return false;
                }

                logger.Info("Setting time: " + timerId + " [T], runtime: " + runTime + "min, StartType: " + startType);
                if (!ComputerMode) return false;

                int remote = Convert.ToInt32(timerId) + 1;
                // runTime goes out as a single raw byte of minutes; StartTimer's range check keeps
                // it within the configured limits.
                byte[] request = new byte[] { 0x4A, 0x03, (byte)remote, 0x03, 0x00, (byte)runTime, 0x00 };
                byte[] response = ReadWrite(request);

                if (response.Length < 5)
                {
                    logger.Error("Wrong response: Not long enough.");

                    return false;
                }

                if (response[0] != 0x4A)
                {
                    logger.Error("Wrong response: 0x4A");

                    return false;
                }

                if (response[1] != 0x03)
                {
                    logger.Error("Wrong response: 0x03");

                    return false;
                }

                if (response[2] != remote)
                {
                    logger.Error("Wrong response: remote");

                    return false;
                }

                CaliberCreditStatus status = ((CaliberCreditStatus)response[4]);
                if (status == CaliberCreditStatus.Accepted)
                {
                    // Only runs of 1 to 99 minutes are added to the active lists and the
                    // countdown; other accepted values still get their fields seeded below.
                    if (runTime > 0 && runTime < 100)
                    {
                        // Clears any stop left pending from a previous run so the status thread
                        // does not stop the new one.
                        _timerList[remoteId].TimerStopRequested = false;

                        if (TimerManagerHelper.ActiveTimerList == null)
                        {
                            // The shared tables are created on first use.
                            TimerManagerHelper.ActiveTimerList = new Hashtable();
                        }

                        if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
                            TimerManagerHelper.ActiveTimerList.Add(timerId, timerId);

                        if (TimerManagerHelper.ActiveTimerTimes == null)
                        {
                            TimerManagerHelper.ActiveTimerTimes = new Hashtable();
                        }

                        // Removing the old entry first lets a forced re-start replace the stored
                        // times rather than fail on a duplicate key.
                        if (TimerManagerHelper.ActiveTimerTimes.ContainsKey(timerId))
                            TimerManagerHelper.RemoveFromActiveTimerTimes(timerId);

                        // The stored string is "run,delay,cooldown" in seconds. Example: 12 min, 0
                        // delay, 3 min cool-down gives "720,0,180".
                        TimerManagerHelper.AddToActiveTimerTimes(timerId, ((runTime * 60) + "," + (_caliberConfig.DefaultDelay * 60) + "," + (_caliberConfig.CoolDownMinutes * 60)));

                        _countDownTimer.Enabled = true;
                    }

                    // Written under the lock so UpdateTimers and the status thread never see a
                    // half-seeded timer.
                    lock (UPDATE_TIMERS_LOCK)
                    {
                        // Start values are set in seconds, from minutes times 60.
                        _timerList[remoteId].CurrentDelay = _caliberConfig.DefaultDelay * 60;
                        _timerList[remoteId].CurrentTime = runTime * 60;
                        _timerList[remoteId].StartTime = runTime * 60;
                        _timerList[remoteId].StartDelay = _caliberConfig.DefaultDelay * 60;
                        _timerList[remoteId].StartCoolDown = _caliberConfig.CoolDownMinutes * 60;
                        _timerList[remoteId].CurrentCoolDown = _caliberConfig.CoolDownMinutes * 60;
                    }

                    // Starts polling only if the thread is not already running.
                    if (!_timerStatusThreadRunning)
                        StartTimerStatusThread();

                    return true;
                }
                else
                {
                    logger.Error("Wrong response: Response: " + status + ".");

                    return false;
                }
            }
            catch (Exception e)
            {
                logger.Error("SetTime: " + e.Message, e);

                return false;
            }
        }

        #endregion Setters

        #region Timer Status Thread

        /// <summary>
        /// Background loop: after each sleep it walks the active timers, sends pending stops, polls
        /// each remote, and publishes status changes as events. It removes timers that have
        /// finished and ends itself once no active timer is left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void TimerStatusThread()
        {
            _timerStatusThreadRunning = true;
            logger.Debug("Timer status thread started.");
            Timer.TimerStatus currentStatus;

            try
            {
                // The stop request is checked once per pass, so a stop takes effect after the
                // current sleep and pass.
                while (!_timerStatusThreadStopRequest)
                {
                    if (THREAD_SLEEP_INTERVAL > 0)
                    {
                        // An interrupted sleep is ignored and the pass continues.
                        try { Thread.Sleep(THREAD_SLEEP_INTERVAL); }
                        catch { }
                    }

                    try
                    {
                        if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.Count > 0)
                        {
                            IDictionaryEnumerator enumerator = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator();

                            // Finished keys are collected here and removed only after enumeration
                            // ends.
                            ArrayList removeList = new ArrayList();
                            while (enumerator.MoveNext())
                            {
                                string key = (string)enumerator.Key;
                                int tId = Convert.ToInt32((string)enumerator.Value);

                                // Pending stops are sent before the poll. After a failure the flag
                                // stays set, so the stop is retried on the next pass.
                                if (_timerList[tId].TimerStopRequested)
                                {
                                    if (StopTimer(_timerList[tId].TimerId))
                                    {
                                        lock (UPDATE_TIMERS_LOCK)
                                        {
                                            _timerList[tId].CurrentStatus = Timer.TimerStatus.Stopped;
                                            _timerList[tId].TimerStopRequested = false;
                                        }
                                    }
                                    else
                                    {
                                        logger.Warn("Unable to stop timer. Retry will be made immediately for each timer connection.");
                                    }
                                }

                                CaliberTime currentTime = GetTimeNStatus(Convert.ToInt32(_timerList[tId].TimerId) + 1);

                                // No reply, or a negative minute count, puts the timer in Error
                                // with every field at -1. The event fires only on the first such
                                // pass, not while the timer stays in Error.
                                if (currentTime == null || currentTime.Minutes < 0)
                                {
                                    if (_timerList[tId].CurrentStatus != Timer.TimerStatus.Error)
                                    {
                                        _timerList[tId].CurrentStatus = Timer.TimerStatus.Error;
                                        _timerList[tId].CurrentTime = -1;
                                        _timerList[tId].CurrentDelay = -1;
                                        _timerList[tId].CurrentCoolDown = -1;

                                        FireTimerStatusChangeEvent(new TimerStatusChangeEvent(_timerList[tId].TimerId, _timerList[tId].CurrentStatus,
                                            _timerList[tId].CurrentTime, _timerList[tId].CurrentDelay, _timerList[tId].CurrentCoolDown));
                                    }

                                    // Only this timer is skipped; the later timers are still
                                    // polled in this pass.
                                    continue;
                                }

                                currentStatus = CaliberTime.ConvertToTimerStatus(currentTime, (currentTime.Minutes > 0));
                                // Example: 3 minutes 15 seconds gives 195.
                                int seconds = (currentTime.Minutes * 60) + currentTime.Seconds;

                                // Fields and events change only when the console's status differs
                                // from the cached one; a count that changes within the same status
                                // is not written here.
                                if (currentStatus != _timerList[tId].CurrentStatus)
                                {
                                    // DirtyBed and Error carry no usable count, so -1 is stored
                                    // where a count would go.
                                    if (currentStatus == Timer.TimerStatus.DirtyBed || currentStatus == Timer.TimerStatus.Error)
                                    {
                                        seconds = -1;
                                    }

                                    lock (UPDATE_TIMERS_LOCK)
                                    {
                                        // In Delay only the delay field changes; run time and
                                        // cool-down keep their seeded values.
                                        if (currentStatus == Timer.TimerStatus.Delay)
                                        {
                                            _timerList[tId].CurrentDelay = seconds;
                                        }
                                        else if (currentStatus == Timer.TimerStatus.CoolDown)
                                        {
                                            // CoolDown takes the configured full cool-down, not
                                            // the console's count.
                                            _timerList[tId].CurrentCoolDown = (_caliberConfig.CoolDownMinutes * 60);
                                            _timerList[tId].CurrentDelay = 0;
                                            _timerList[tId].CurrentTime = 0;
                                        }
                                        else
                                        {
                                            _timerList[tId].CurrentTime = seconds;
                                            _timerList[tId].CurrentDelay = 0;
                                            _timerList[tId].CurrentCoolDown = 0;
                                        }

                                        // A Running report for a timer already marked Stopped is
                                        // ignored: status, LastUpdated and the event are skipped,
                                        // though the time fields above have already been written.
                                        if (!(_timerList[tId].CurrentStatus == Timer.TimerStatus.Stopped && currentStatus == Timer.TimerStatus.Running))
                                        {
                                            // Ready straight after Running is recorded as Stopped
                                            // first. The next pass then sees Ready against
                                            // Stopped, records Ready and queues the key for
                                            // removal, so a finished run raises Stopped and then
                                            // Ready.
                                            if (currentStatus == Timer.TimerStatus.Ready)
                                            {
                                                if (_timerList[tId].CurrentStatus != Timer.TimerStatus.Running)
                                                {
                                                    removeList.Add(key);

                                                    _timerList[tId].CurrentStatus = currentStatus;
                                                }
                                                else
                                                {
                                                    _timerList[tId].CurrentStatus = Timer.TimerStatus.Stopped;
                                                }
                                            }
                                            else
                                            {
                                                _timerList[tId].CurrentStatus = currentStatus;
                                            }

                                            // Refreshes the timestamp that CheckTime uses to
                                            // decide whether cached values can be served.
                                            _timerList[tId].LastUpdated = DateTime.Now;

                                            FireTimerStatusChangeEvent(new TimerStatusChangeEvent(key, _timerList[tId].CurrentStatus,
                                                _timerList[tId].CurrentTime, _timerList[tId].CurrentDelay, _timerList[tId].CurrentCoolDown));
                                        }
                                    }
                                }
                            }
                            // remove completed timers from the active timer list.
                            for (int i = 0; i < removeList.Count; i++)
                            {
                                // The timer leaves both shared tables, so GetSeconds and GetStatus
                                // stop serving it from cache.
                                TimerManagerHelper.RemoveFromActiveTimerList((string)removeList[i]);
                                TimerManagerHelper.RemoveFromActiveTimerTimes((string)removeList[i]);

                                logger.Debug("Timer status complete: " + (string)removeList[i] + ".");

                                // With no active timers left, the thread asks itself to stop; the
                                // loop ends after its next sleep.
                                if (TimerManagerHelper.ActiveTimerList.Count < 1)
                                    StopTimerStatusThread();

                                // The countdown is turned off once no stored times remain.
                                if (TimerManagerHelper.ActiveTimerTimes.Count < 1)
                                    _countDownTimer.Enabled = false;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure in one pass is logged and the loop carries on with the next
                        // sleep.
                        logger.Error("TimerStatusThread: ", e);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("TimerStatusThread: ", e);
            }
            finally
            {
                // Cleared on every exit so StartTimerStatusThread can launch a fresh thread later.
                _timerStatusThread = null;
                _timerStatusThreadStopRequest = false;
                _timerStatusThreadRunning = false;
                logger.Debug("Timer status thread ended.");
            }
        }

        #endregion Timer Status Thread

        #region Misc

        /// <summary>
        /// Parses a time-and-status reply. It needs at least eight bytes with the expected first
        /// two, and returns null otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static CaliberTime GetCaliberTime(byte[] response)
        {
            CaliberTime time = default(CaliberTime);
            if (response == null) return null;

            if (response.Length < 8)
            {
                logger.Error("GetCaliberTime Wrong response length: Not long enough.");

                return null;
            }

            if (response[0] != 0x4A)
            {
                logger.Error("GetCaliberTime Wrong response: Status: 0x4A");

                return null;
            }

            if (response[1] != 0x04)
            {
                logger.Error("GetCaliberTime Wrong response: Head: 0x04");

                return null;
            }

            time = new CaliberTime();
            // The low nibble of byte 4 is the mode; the high nibble is discarded.
            time.Mode = (CaliberTimerMode)(response[4] & 0xF);
            time.Status = (CaliberTimerStatus)(response[5] & 0xF);

            // The low nibble of byte 5 is the status and its high four bits are separate flags.
            // Example: 0x92 gives status 2 with IsCleaning and EmergencyStopped set.
            time.IsCleaning = (response[5] & 1 << 4) != 0;
            time.IsLockedOut = (response[5] & 1 << 5) != 0;
            time.IsHeld = (response[5] & 1 << 6) != 0;
            time.EmergencyStopped = (response[5] & 1 << 7) != 0;

            // Minutes and seconds arrive as packed decimal (one digit per nibble) and are unpacked
            // below.
            time.Minutes = response[6];
            time.Seconds = response[7];

            time.Minutes = FromCaliberNumber(time.Minutes);
            time.Seconds = FromCaliberNumber(time.Seconds);

            logger.Debug("Mode: " + time.Mode + ", Status: " + time.Status + ", Minutes: " + time.Minutes + ",  Seconds: " + time.Seconds);

            return time;
        }

        /// <summary>
        /// Unpacks a two-digit packed-decimal byte. Example: 0x59 gives tens 5 and units 9, so 59.
        /// Nibbles above 9 are not rejected; 0x1F gives 10 + 15 = 25.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static byte FromCaliberNumber(byte value)
        {
            int tens = (value / 16);
            int units = value - (tens * 16);

            return (byte)((tens * 10) + units);
        }

        /// <summary>
        /// Inverse of FromCaliberNumber for values up to 99. Example: 45 gives 4 × 16 + 5 = 69,
        /// which is 0x45. Inputs of 160 or more overflow the byte cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static byte ToCaliberNumber(byte value)
        {
            int tens = (value / 10);
            int units = value - (tens * 10);

            return (byte)((tens * 16) + units);
        }

        #endregion Misc
    }
}
