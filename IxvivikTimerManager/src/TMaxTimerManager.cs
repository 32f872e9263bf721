/*
 * Drives a TMax II timer dock over a serial port. It probes a port, reads which timer slots are
 * present, pushes per-device settings, starts and stops timers, and polls their status and
 * remaining seconds. GetTimers fills _timerList by position, so a timer's numeric id is its array
 * index, and the device is addressed as id + 1. Reads go through UpdateTimers, GetSeconds() and
 * GetStatus(); the two getters return copies, which UpdateTimers stores in _timerList under
 * UPDATE_TIMERS_LOCK, while the cached getters reuse entries younger than DEFAULT_MAX_DIRTY_TIME.
 * SetTimer registers a started timer in TimerManagerHelper's active tables and starts
 * TimerStatusThread, which sends pending stops, polls the device, fires status events and drops
 * timers that report Ready or stop answering.
 */
using System;

using System.Collections;

using System.Runtime.CompilerServices;
using log4net;

namespace Ixvivik.TimerManager {
    /// <summary>
    /// Control for the TMax Timers
    /// </summary>
    /// <remarks>
    /// Timer Manager for TMax hardware timer.
    /// </remarks>
    public class TMaxTimerManager : SerialPortTimerManager {
        private static readonly ILog _logger        = LogManager.GetLogger(typeof(TMaxTimerManager));

        /// <summary>
        /// Used both as the name passed to TMaxTimerManagerConfig and as the prefix of display
        /// names, so slot 0 is named "Timer1".
        /// </summary>
        private const string TIMER_NAME             = "Timer";
        /// <summary>
        /// Age limit in milliseconds used with CheckTime. A cached Timer older than this makes the
        /// cached GetSeconds and GetStatus overloads call UpdateTimers before answering.
        /// </summary>
        private const double DEFAULT_MAX_DIRTY_TIME = 2000;

        /// <summary>
        /// Sent unchanged as byte 4 of every SetTimer frame, including the zero-length frame the
        /// status thread sends to stop a timer. It is static, so all instances share it.
        /// </summary>
        private static byte _startWithDirtyBed      = 1;

		/// <summary>
		/// Expected reply to every write command. CompareByteArray against it decides success in
		/// SetConfig, SetTimer and DetectDevice, so a null or different reply counts as a failure.
		/// </summary>
		private static byte[] _ACK_BYTES                = {0x06, 0x00, 0x06};
        private static byte[] _NAK_BYTES                = {0x15, 0x00, 0x15};

        /// <summary>
        /// Query frames are passed to ReadWrite as they stand, with the last byte fixed in the
        /// literal rather than computed by GetChkSum. In the seconds reply each timer takes two
        /// bytes from offset 6, and in the status reply one byte from offset 6.
        /// </summary>
        private static byte[] _GET_SECONDS_BYTES        = {0x2A,0,0,0x8d,0xB5,0,0x25,0xE9}; //StartByte 00  Sec Low Nibble  Sec High Nibble  8D B5  00 25 e9
        /// <summary>
        /// Sent only by DetectDevice. An exact ACK reply is what marks a port as holding this dock.
        /// </summary>
        private static byte[] _GET_TIMER_COUNT_BYTES    = {0xc8,0x1f,0x04,0x00,0x00,0x00,0x00,0xEb};
        private static byte[] _GET_STATUS_BYTES         = {0x2a,0,0,0x84,0xb1,0,0x77,0xbc}; //StartByte 00 TimerStatus_1 TimerStatus_2 TimerStatus_3 TimerStatus_4  TimerStatus_5 84 B1  00 77 BC
        private static byte[] _GET_UNKNOWN_BYTES        = {0x2a,0,0,0x8b,0xb4,0,0xa4,0x78};//2A 00 00  8B B4  00 A4 78
		/// <summary>
		/// GetTimers scans this reply from offset 6. Each byte there stands for one slot, and its
		/// value decides whether a Timer is created for that slot.
		/// </summary>
		private static byte[] _GET_TIME_OUT_BYTES       = {0x2a,0,0,0x82,0xb0,0,0xf6,0x2d};//2A 00 00  82 B0  00 F6 2D   TMAX II Timer Count Down 0-1019
		/// <summary>
		/// This reply and the next are read only for the GetTimers log line, indexed at the same
		/// offset as the time-out reply.
		/// </summary>
		private static byte[] _GET_COOLDOWN_BYTES       = {0x2a,0,0,0x01,0xb0,0,0x94,0x27};//2A 00 00  01 B0  00 94 27  TMAX II Cool Down period Left
		private static byte[] _GET_TEMP_BYTES           = {0x2a,0,0,0x03,0xb1,0,0xc9,0x76};//2A 00 00  03 B1  00 C9 76  TMAX II Temperature Minutes Count

        private static byte[] _GET_SINGLE_TIMER_SECONDS = {0xC8,0x1F};
        private static byte[] _SET_TIMER_RUN_TIME       = {0xC8,0x20,0x00,0x00,0x00,0x00,0x00,0xE8};
        /// <summary>
        /// Supplies bytes 0 and 1 of the five frames SetConfig builds. The other six bytes are
        /// filled in for each setting.
        /// </summary>
        private static byte[] _SET_DEVICE_CONFIG        = {0xC8,0x21};
        /// <summary>
        /// Supplies bytes 0 and 1 of the start/stop frame built in SetTimer.
        /// </summary>
        private static byte[] _SET_TIMER                = {0xC8,0x1E};

        /// <summary>
        /// Set once by the constructor and exposed through Config. Every limit, flag and default
        /// used in this class is read from it.
        /// </summary>
        protected TMaxTimerManagerConfig _txConfig;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static TMaxTimerManager() {
            // As the static constructor, this runs once before the first instance or static member
            // of the type is used. An exception here fails type initialization, and the type then
            // cannot be used.
            TimerManagerLib.CheckLicense();
        }

        /// <summary>
        /// Constructor for TMaxTimerManager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TMaxTimerManager(PropertiesConfig config)
            : base(config) {
            _txConfig = new TMaxTimerManagerConfig(config, TIMER_NAME);
			// THREAD_SLEEP_INTERVAL is static on SerialPortTimerManager, so each construction
			// overwrites the poll interval used by every status thread.
			SerialPortTimerManager.THREAD_SLEEP_INTERVAL = _txConfig.ThreadSleepTime;
		}

		internal override TimerManagerConfig Config {
			[MethodImpl( MethodImplOptions.NoInlining )]
			get {
				// Hands the base class the same config object this class reads, so both see one
				// set of settings.
				return _txConfig;
			}
		}


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetTimerType() {
            return "TMax";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetTimerTypeDisplayName() {
            return "TMax II";
        }


        /// <summary>
        /// Sends five 8-byte frames to one device, in this order: default delay, dirty bed, bleep
        /// mode, cool down and manual lockout. Each frame is laid out as prefix, device, value, a
        /// byte at index 4 that differs per setting, two zero bytes, then the checksum. device is
        /// 1-based, since GetTimers passes slot + 1. Every frame is sent even if an earlier one was
        /// not acknowledged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SetConfig(int device) {
            try {
                // With no config, nothing is sent and the method falls through to return false.
                if (_txConfig != null) {
                    bool success = true;

                    _logger.Debug("[TimerManager: Timer] Setting Default Delay on Device ID: " + device + " to " + _txConfig.DefaultDelay);
                    byte[] buf = new byte[8];

                    buf[0] = _SET_DEVICE_CONFIG[0];
                    buf[1] = _SET_DEVICE_CONFIG[1];
                    // Convert.ToByte throws OverflowException for values outside 0..255, such as
                    // device 256 or a negative delay. The catch turns that into false, and any
                    // frames not yet sent are skipped.
                    buf[2] = Convert.ToByte(device);
                    buf[3] = Convert.ToByte(_txConfig.DefaultDelay); //Set the value
                    buf[4] = 3;
                    buf[5] = 0;
                    buf[6] = 0;
                    // The checksum is computed only after bytes 0..6 are filled, because GetChkSum
                    // sums every byte but the last. Example: device 1, delay 5 gives
                    // 200+33+1+5+3+0+0 = 242, so byte 7 is 0xF2.
                    buf[7] = GetChkSum(buf);

                    success = CompareByteArray(ReadWrite(buf), _ACK_BYTES);

                    if (!success) {
                        _logger.Warn("[TimerManager: TMaxTimerManager] Setting Default Delay on DeviceId: " + device + " to " + _txConfig.DefaultDelay + " failed.");
                    }

                    // Dirty Bed
                    _logger.Debug("[TimerManager: Timer] Setting Dirty Bed on Device ID: " + device + " to " + _txConfig.DirtyBed);
                    // Same layout as the delay frame; only the value byte and the byte at index 4
                    // change. The cool down, sound and lockout frames below follow the same
                    // pattern.
                    byte[] dirtyBedBuf = new byte[8];

                    dirtyBedBuf[0] = _SET_DEVICE_CONFIG[0];
                    dirtyBedBuf[1] = _SET_DEVICE_CONFIG[1];
                    dirtyBedBuf[2] = Convert.ToByte(device);
                    dirtyBedBuf[3] = Convert.ToByte(_txConfig.DirtyBed); //Set the value
                    dirtyBedBuf[4] = 9;
                    dirtyBedBuf[5] = 0;
                    dirtyBedBuf[6] = 0;
                    dirtyBedBuf[7] = GetChkSum(dirtyBedBuf);

                    success = CompareByteArray(ReadWrite(dirtyBedBuf), _ACK_BYTES);

                    if (!success) {
                        _logger.Warn("[TimerManager: TMaxTimerManager] Setting Dirty Bed on Device ID: " + device + " to " + _txConfig.DirtyBed + " failed");
                    }

                    // Sound
                    _logger.Debug("[TimerManager: Timer]  Setting Sound Mode on Device ID: " + device + " to " + _txConfig.BleepMode);
                    byte[] soundBuf = new byte[8];

                    soundBuf[0] = _SET_DEVICE_CONFIG[0];
                    soundBuf[1] = _SET_DEVICE_CONFIG[1];
                    soundBuf[2] = Convert.ToByte(device);
                    soundBuf[3] = Convert.ToByte(_txConfig.BleepMode); //Set the value
                    soundBuf[4] = 2;
                    soundBuf[5] = 0;
                    soundBuf[6] = 0;
                    soundBuf[7] = GetChkSum(soundBuf);

                    success = CompareByteArray(ReadWrite(soundBuf), _ACK_BYTES);

                    if (!success) {
                        _logger.Warn("[TimerManager: Timer] Setting Bleep Mode on Device ID: " + device + " to " + _txConfig.BleepMode + " failed.");
                    }

                    // Cool Down
                    _logger.Debug("[TimerManager: Timer] Setting CoolDown Minutes on Device ID: " + device + " to " + _txConfig.CoolDownMinutes);
                    byte[] coolDownBuf = new byte[8];

                    coolDownBuf[0] = _SET_DEVICE_CONFIG[0];
                    coolDownBuf[1] = _SET_DEVICE_CONFIG[1];
                    coolDownBuf[2] = Convert.ToByte(device);
                    coolDownBuf[3] = Convert.ToByte(_txConfig.CoolDownMinutes); //Set the value
                    coolDownBuf[4] = 13;
                    coolDownBuf[5] = 0;
                    coolDownBuf[6] = 0;
                    coolDownBuf[7] = GetChkSum(coolDownBuf);

                    success = CompareByteArray(ReadWrite(coolDownBuf), _ACK_BYTES);

                    if (!success) {
                        _logger.Warn("[TimerManager: Timer] Setting CoolDown Minutes on Device ID: " + device + " to " + _txConfig.CoolDownMinutes + " failed.");
                    }

                    // Manual Lockout
                    _logger.Debug("[TimerManager: Timer] Setting Manual Lockout on Device ID: " + device + " to " + _txConfig.ManualLockout);
                    byte[] lockoutBuf = new byte[8];

                    lockoutBuf[0] = _SET_DEVICE_CONFIG[0];
                    lockoutBuf[1] = _SET_DEVICE_CONFIG[1];
                    lockoutBuf[2] = Convert.ToByte(device);
                    lockoutBuf[3] = Convert.ToByte(_txConfig.ManualLockout); //Set the value
                    lockoutBuf[4] = 10;
                    lockoutBuf[5] = 0;
                    lockoutBuf[6] = 0;
                    lockoutBuf[7] = GetChkSum(lockoutBuf);

                    success = CompareByteArray(ReadWrite(lockoutBuf), _ACK_BYTES);

                    if (!success) {
                        _logger.Warn("[TimerManager: Timer] Setting Manual Lockout on Device ID: " + device + " to " + _txConfig.ManualLockout + " failed.");
                    }

                    // At this point success holds only the lockout reply, because each step
                    // overwrote it; earlier results reach only the log.
                    return success;
                }
            }
            catch (Exception ex) {
                _logger.Error("[TimerManager: Timer] Error setting Default Delay on Device ID: " + device + " Exception: " + ex.Message, ex);
            }
            // Reached when there is no config or an exception was caught.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DetectDevice(string COMPort, Ixvivik.SerialPort.COMPortParams paramz) {
            // The port is only adopted when Init succeeds and the count query gets exactly the ACK
            // bytes back. Stop runs on both the success and the failure path.
            if (Init(COMPort, paramz)) {
                if (CompareByteArray(ReadWrite(_GET_TIMER_COUNT_BYTES), _ACK_BYTES)) {
                    // These fields record the port that answered, so later use of the manager
                    // targets it.
                    _comPort = COMPort;
                    _comPortParams = paramz;
                    _logger.Debug("[TimerManager: Timer] Using COM Port " + COMPort);
                    Stop();
                    return true;
                }

            }
            Stop();
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool UpdateTimers() {
            // The lock is held across both device reads, so TimerStatusThread and SetTimer cannot
            // write entries between the seconds merge and the status merge.
            lock (TimerManager.UPDATE_TIMERS_LOCK) {
                // Loads the list from the device first, since both merges copy _timerList.
                if (_timerList == null) {
                    GetTimers(true);
                }
                // Seconds are merged first and status second, and each replaces _timerList with a
                // copy. GetSeconds and GetStatus both copy _timerList, so the status merge builds
                // on the seconds just read; a read the device does not answer keeps the list.
                _timerList = Timer.CopyTimerArray(GetSeconds() ?? _timerList);
                _timerList = Timer.CopyTimerArray(GetStatus() ?? _timerList);
                return true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool CheckTime(Timer timer, double maxDirtyTime) {
            // True while the entry is younger than maxDirtyTime. With 2000 ms, an entry updated
            // 1.5 s ago counts as fresh and one updated 2.5 s ago does not.
            if (timer.LastUpdated.AddMilliseconds(maxDirtyTime) > DateTime.Now) {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected byte GetChkSum(byte[] bytes) {
            Int32 chkSum = 0;

            // The last byte is excluded because it is the slot the checksum goes into. The sum is
            // then masked to its low 8 bits; for example, bytes totalling 306 give 306 & 0xFF =
            // 50.
            for (int iArrayIndex = 0; iArrayIndex < (bytes.Length - 1); ++iArrayIndex) {
                chkSum = chkSum + Convert.ToInt32(bytes[iArrayIndex]);
            }

            chkSum = chkSum & 0xFF;
            return Convert.ToByte(chkSum);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer GetTimer(string timerId) {
            try {
                // A non-numeric id throws FormatException, which the general catch logs before
                // returning null.
                int timer = Convert.ToInt32(timerId);

                if (_timerList == null) {
                    GetTimers(true);
                }
                // Indexing by the parsed id works because _timerList is positional. A gap slot
                // returns null without an error, and a null list (no reply) ends in the general
                // catch.
                return _timerList[timer];
            }
            catch (IndexOutOfRangeException) {
                // An id beyond the slots the dock reported lands here.
                _logger.Error("[TimerManager: Timer] Invalid Hardware Timer ID " + timerId + ".  Likely running a multi-dock configuration.");
                return null;
            }
            catch (Exception ex) {
                _logger.Error("[TimerManager: Timer] Unable to get the Timer from Hardware Timer ID " + timerId + ". Exception: " + ex.Message, ex);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer[] GetTimers(bool refresh) {
            // Without refresh and with a cached list, the device is not queried and only the
            // packing below runs.
            if ((refresh) || (_timerList == null)) {

                _logger.Debug("[TimerManager: TMaxTimerManagerManager] Read Timers");
                // The cool down and temperature replies are used only in the per-slot log line.
                byte[] cooldowns = ReadWrite(_GET_COOLDOWN_BYTES);

                _logger.Debug("[TimerManager: TMaxTimerManagerManager] Read Timer Coolsdown");
                byte[] temps = ReadWrite(_GET_TEMP_BYTES);

                _logger.Debug("[TimerManager: TMaxTimerManagerManager] Read Dock InCount");
                byte[] bufRecvd = ReadWrite(_GET_TIME_OUT_BYTES);
                // With no reply, null is returned and any existing _timerList is kept.
                if (bufRecvd != null) {

                    int length = bufRecvd.Length;
    				int newArrayCount = 0;// Array count starting from that instead of assuming it's full
                    // 128 slots match the cap below: bytes 6..133 map to slots 0..127.
                    Timer[] tempTimerList = new Timer[128];
    				if (length > 134) { //For safety
                        length = 134;//Number of timer data packets+start byte + status + 4 checksum bytes, Some TMax return more than what the docs say
    				}

                    //START MOVE DATA TO DYNAMIC ARRAY*****************************************
    				for (int iArrayIndex = 6; iArrayIndex < length; ++iArrayIndex) {

    					// A value of 0 or 255 means no Timer is created for that slot.
    					if ((bufRecvd[iArrayIndex] < 255) && (bufRecvd[iArrayIndex] > 0)) {//Check for values less than 255;

    						// Tracks the highest present slot + 1. Trailing empty slots are
    						// dropped, but gaps below the highest slot stay null.
    						newArrayCount = iArrayIndex-6 + 1;
    						if (tempTimerList[iArrayIndex-6] == null) {
    							tempTimerList[iArrayIndex-6] = new Timer();
    						}
    						// The id is the 0-based slot and the name is 1-based. The byte at
    						// offset 6 becomes id "0" with name "Timer1".
    						tempTimerList[iArrayIndex-6].TimerId = System.Convert.ToString(iArrayIndex-6);
    						tempTimerList[iArrayIndex-6].TimerName = TIMER_NAME + (iArrayIndex-5);
    						tempTimerList[iArrayIndex-6].MinimumMinutes = _txConfig.MinimumMinutes;
    						tempTimerList[iArrayIndex-6].MaximumMinutes = _txConfig.MaximumMinutes;
    						tempTimerList[iArrayIndex-6].LastUpdated = DateTime.Now;

                            // The device is configured as soon as it is found, using device number
                            // slot + 1.
                            if (!_txConfig.SkipSetConfig) {
                                SetConfig(iArrayIndex-5);
                            }

                            //Report Messages
                            try {
                                // If the cool down or temperature reply is null or too short, the
                                // exception is swallowed so logging cannot stop the scan.
                                _logger.Info("[TimerManager: Timer] Load " + tempTimerList[iArrayIndex - 6].TimerId + " Temp: " + bufRecvd[iArrayIndex] + " Cool Down: " + cooldowns[iArrayIndex] + " Time Count: " + temps[iArrayIndex]);
                            }
                            catch {
                            }
                        }
                    }
                    // Copy it to new array that way no nulls
                    _timerList = new Timer[newArrayCount];
                    // Copies by position, so a gap below newArrayCount stays null and each index
                    // still equals its timer id.
                    for (int iArrayIndex = 0; iArrayIndex < newArrayCount; ++iArrayIndex) {
                          _timerList[iArrayIndex] = tempTimerList[iArrayIndex];
                    }
                    //END MOVE DATA TO DYNAMIC ARRAY*******************************************
                }
                else {
                    _logger.Error("[TimerManager: Timer] No Response from Timers");
                    return null;
                }
            }

                // don't do for each cause if any are null then return arrayindex out of bounds
                // since all non null should be together, make a new array the size of where the nulls start
                Timer[] tempNewTimeList = new Timer[_timerList.Length];
                int newDimension = 0;
                for (int iArraySize = 0; iArraySize < _timerList.Length; iArraySize++) {
                    if (_timerList[iArraySize] != null) {
                        tempNewTimeList[newDimension] = _timerList[iArraySize];
                        newDimension++;
                    }
                }
                if (newDimension < tempNewTimeList.Length) {
                    Timer[] minDimension;
                    minDimension = new Timer[newDimension];
                     System.Array.Copy(tempNewTimeList, 0, minDimension, 0, minDimension.Length);
                    tempNewTimeList = minDimension;
                }
                // A dock that reported no slots yields null, the same as no reply.
                if (_timerList.Length == 0) {
                    return null;
                }





                return tempNewTimeList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetSeconds(string timerId) {
            // Defaults to the cached path, which reads the device only when the entry is stale or
            // the list is not loaded.
            return GetSeconds(timerId, false);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetSeconds(string timerId, bool forceRefresh) {
            //Get from USB Device
            if (forceRefresh) {
                // The forced path reads the device every time and does not write the result into
                // _timerList.
                byte[] bufRecvd = ReadWrite(_GET_SECONDS_BYTES);
                if (bufRecvd != null) {
                if (TimerManagerHelper.ActiveTimerList == null) {
                    _logger.Error("[TimerManager: TimPerk] Error Getting Seconds, No Active Timers ");
                    return -1;
                }

                // Only timers present in the active table are answered; others return -1.
                if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                    _logger.Error("[TimerManager: Timerk] Error Getting Seconds on Timer " + timerId + " the Timer Is Not Connected.");
                    return -1;
                }
                // Two bytes per timer, low byte first. For timer "1", bytes 8 and 9 holding 0x2C
                // and 0x01 give 44 + 256 = 300 seconds.
                int byteIndex = Convert.ToInt32(timerId) * 2 + 6;
                if ((bufRecvd.Length > (byteIndex + 1)) && (bufRecvd[byteIndex] >= 0) && (bufRecvd[byteIndex + 1] >= 0)) {
                    return Convert.ToInt32(bufRecvd[byteIndex]) + Convert.ToInt32(bufRecvd[byteIndex+1])*256;
                }

                }
                // Reached when there is no reply or the reply is too short for this timer.
                _logger.Error("[TimerManager: Timerk] Did not get a response from the timers while trying to get Seconds.");
                return -1;
            }

            // Before the timer list is loaded, the seconds are read from the device.
            if (_timerList == null) {
                return GetSeconds(timerId, true);
            }

            // Cached path: answer from _timerList if the timer is active and its slot exists.
            if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                int iTimer = Convert.ToInt32(timerId);
                if (_timerList.Length > iTimer && _timerList[iTimer] != null) {
                    if (CheckTime(_timerList[iTimer], DEFAULT_MAX_DIRTY_TIME)) {
                        return _timerList[iTimer].CurrentTime;
                    }
                    // UpdateTimers replaces _timerList with copies, so the value returned here
                    // comes from the refreshed object.
                    UpdateTimers();
                    return _timerList[iTimer].CurrentTime;
                }
            }

            // Reached when the timer is not active or its slot is outside the list.
            _logger.Error("[TimerManager: Timer] Did not get a response from the timers while trying to get Seconds " + timerId + ".  Likely Running a Multi-Dock Setup.");
            return -1;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Timer[] GetSeconds() {
            // Without an active table there is nothing to merge, and null tells UpdateTimers to
            // keep the current list.
            if (TimerManagerHelper.ActiveTimerList == null) {
                _logger.Error("[TimerManager: Timer] Error Getting Seconds, No Active Timers ");
                return null;
            }

            byte[] bufRecvd = ReadWrite(_GET_SECONDS_BYTES);
            if (bufRecvd != null) {

                // _timerList must be non-null here, or the copy throws.
                Timer[] tempList = Timer.CopyTimerArray(_timerList);

                // Enumerates a copy of the active table, so entries added or removed by SetTimer
                // or the status thread do not disturb this loop.
                IDictionaryEnumerator enumTimerList = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator();

                while (enumTimerList.MoveNext()) {

                    // The table value gives the array index; SetTimer stores the id as both key
                    // and value.
                    int timer = Convert.ToInt32(enumTimerList.Value);
                    int byteIndex = timer * 2 + 6;
                    // If the reply is too short for this timer, or the list has no such slot, the
                    // copied entry is left unchanged.
                    if (bufRecvd.Length > (byteIndex + 1) && tempList.Length > timer && bufRecvd[byteIndex] >= 0 && bufRecvd[byteIndex + 1] >= 0) {
                        // Same two-byte decoding as the forced GetSeconds. Stamping LastUpdated
                        // makes CheckTime treat the entry as fresh for the next 2000 ms.
                        tempList[timer].CurrentTime = Convert.ToInt32(bufRecvd[byteIndex]) + Convert.ToInt32(bufRecvd[byteIndex+1])*256;
                        tempList[timer].LastUpdated = DateTime.Now;
                    }

                }

                return tempList;
            }

            _logger.Error("[TimerManager: Timer] No Response from Timers");
            return null;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer.TimerStatus GetStatus(string timerId) {
            // Defaults to the cached path, as GetSeconds does.
            return GetStatus(timerId, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Timer.TimerStatus GetStatus(string timerId, bool forceRefresh) {
            //Get from USB Device

            if (forceRefresh) {
                byte[] bufRecvd = ReadWrite(_GET_STATUS_BYTES);
                if (bufRecvd != null) {
                    if (TimerManagerHelper.ActiveTimerList == null) {
                        _logger.Error("[TimerManager: Timer] Error Getting Status of Timer " + timerId + ".  No Timers Enabled.");
                        return Timer.TimerStatus.NotKnown;
                    }

                    if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                        _logger.Error("[TimerManager: Timer] Error Getting Status of Timer " + timerId + ".  The Timer Is Not Connected.");
                        return Timer.TimerStatus.NotKnown;
                    }

                    // One byte per timer, so timer "3" reads byte 9.
                    int byteIndex = Convert.ToInt32(timerId) + 6;
                    // A value of 255, a short reply or no reply all give NotKnown.
                    if (bufRecvd.Length > byteIndex && bufRecvd[byteIndex] >= 0 && bufRecvd[byteIndex] < 255) {
                        int status = Convert.ToInt32(bufRecvd[byteIndex]);
                        return IntToStatus(status);

                    }
                }

                return Timer.TimerStatus.NotKnown;
            }

            if (_timerList == null) {
                // Before any list exists, the device is asked directly.
                return GetStatus(timerId, true);
            }

            if (TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                int iTimer = Convert.ToInt32(timerId);
                if (_timerList.Length > iTimer && _timerList[iTimer] != null) {
                    if (CheckTime(_timerList[iTimer], DEFAULT_MAX_DIRTY_TIME)) {
                        return _timerList[iTimer].CurrentStatus;
                    }
                    // A stale entry triggers a full refresh of seconds and status before the
                    // cached status is read.
                    UpdateTimers();
                    return _timerList[iTimer].CurrentStatus;
                }
            }

            _logger.Error("[TimerManager: Timer] Error Getting Status of Timer " + timerId + ".  Likely Running a Multi-Dock Setup.");
            return Timer.TimerStatus.NotKnown;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Timer[] GetStatus() {
            if (TimerManagerHelper.ActiveTimerList == null) {
                _logger.Error("[TimerManager: Timer] Error Getting Status, No Active Timers ");
                return null;
            }
            byte[] bufRecvd = ReadWrite(_GET_STATUS_BYTES);
            if (bufRecvd != null) {

                // Copies the current list, which already includes the seconds when called from
                // UpdateTimers.
                Timer[] tempList = Timer.CopyTimerArray(_timerList);

                IDictionaryEnumerator enumTimerList = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator();

                while (enumTimerList.MoveNext()) {
                    int timer = Convert.ToInt32(enumTimerList.Value);
                    int byteIndex = timer + 6;

                    // A timer beyond the reply's length keeps its copied status.
                    if (byteIndex >= bufRecvd.Length) {
                        continue;
                    }
                    if (tempList.Length > timer && bufRecvd[byteIndex] >= 0) {
                        int intStatus = Convert.ToInt32(bufRecvd[byteIndex]);
                        // Unlike the forced overload, a byte of 255 is passed to IntToStatus here
                        // too.
                        tempList[timer].CurrentStatus = IntToStatus(intStatus);
                        tempList[timer].LastUpdated = DateTime.Now;
                    }

                }

                return tempList;
            }

            _logger.Error("[TimerManager: Timer] No Response from Timers");
            return null;

        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime) {
            // Falls back to the configured default delay in minutes.
            return StartTimer(timerId, runTime, _txConfig.DefaultDelay);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime, int delay) {
            // Not forced, so a timer that is already set is refused.
            return StartTimer(timerId, runTime, delay, false);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StartTimer(string timerId, int runTime, int delay, bool forced) {
            //check if timer is already actively running && !forced
            if (IsTimerSet(timerId) && !forced) {
                return false;
            }

            // Both bounds are inclusive. With a minimum of 1 and a maximum of 20, runTime 20 is
            // accepted and 21 is refused.
            if (runTime < _txConfig.MinimumMinutes || runTime > _txConfig.MaximumMinutes) {
                return false;
            }

            return SetTimer(timerId, runTime, delay);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StopTimer(string timerId) {
            return StopTimer(timerId, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool StopTimer(string timerId, bool forced) {
            try {
                // The status-based rules in CanStopTimer decide first; forced relaxes them as
                // described there.
                if (!CanStopTimer(timerId, forced)) {
                    _logger.Debug("[TimerManager: TMaxTimerManager] Can Not Stop the Timer.");
                    return false;
                }
                // If the active table is null, this throws and the catch returns false.
                if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                    _logger.Debug("[TimerManager: TMaxTimerManager] Tried to Stop a Timer that Is Not Active.");
                    return false;
                }
                // The device is not contacted here. TimerStatusThread sees the flag on its next
                // pass and sends the zero-length frame.
                int iTimer = Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId]);

                _timerList[iTimer].TimerStopRequested = true; // If we set it 0 then we get Dirty Bed Status continuously, need to do it later after we capture that its dirtybed

                // The flag stays set even when false is returned for an Error status.
                if (_timerList[iTimer].CurrentStatus == Timer.TimerStatus.Error) {
                    _logger.Debug("[TimerManager: TMaxTimerManager] Unable To Stop the Timer.  Likely Error for Hardware Timer ID: " + timerId);
                    return false;
                }
                _logger.Debug("[TimerManager: TMaxTimerManager] Stop Timer Success");
                return true;
            }
            catch (Exception ex) {
                _logger.Warn("[TimerManager: TMaxTimerManager] Called to Stop the Timer.", ex);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanTransferTimer(string timerId, bool force = false) {
            try {
                // The status comes from the cached list by numeric id. A bad id, a null list or a
                // missing slot lands in the catch and returns false.
                Timer.TimerStatus status = _timerList[Convert.ToInt32(timerId)].CurrentStatus;
                if (force) {
                    // Forced transfer is refused only in CoolDown or DirtyBed while StartCoolDown
                    // is above zero; every other status is allowed.
                    if (status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed) {
                        if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0) {
                            return false;
                        }
                    }
                    return true;
                }

                // Without force, only Delay and Running can transfer, each under its own config
                // flag.
                switch (status) {
                    case Timer.TimerStatus.Delay:
                        return _txConfig.AllowTransferOnDelay;
                    case Timer.TimerStatus.Running:
                        return _txConfig.AllowTransferOnRunning;
                    default:
                        return false;
                }
            }
            catch {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanStopTimer(string timerId) {
            // Not forced, so the per-status config flags apply.
            return CanStopTimer(timerId, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanStopTimer(string timerId, bool force) {
            try {
                Timer.TimerStatus status = _timerList[Convert.ToInt32(timerId)].CurrentStatus;

                if (force) {
                    // Same forced rule as CanTransferTimer: only CoolDown or DirtyBed with
                    // StartCoolDown above zero blocks the stop.
                    if (status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed) {
                        if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0) {
                            _logger.Debug("[TimerManager: TMaxTimerManager] Can not Force Stop Dock in Cooldown yet");
                            return false;
                        }
                    }
                    return true;
                }

                // Each status maps to one config flag. Statuses not listed, such as Ready or
                // Stopped, always return false.
                switch (status) {
                    case Timer.TimerStatus.CoolDown:
                        return _txConfig.AllowStopOnCoolDown;
                    case Timer.TimerStatus.Delay:
                        return _txConfig.AllowStopOnDelay;
                    case Timer.TimerStatus.DirtyBed:
                        if (_timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0) { //wait until it reports back the start cool down, this way it resets
                            return false;
                        }
                        return _txConfig.AllowStopOnDirtyBed;
                    case Timer.TimerStatus.Error:
                        return _txConfig.AllowStopOnError;
                    case Timer.TimerStatus.Paused:
                        return _txConfig.AllowStopOnPaused;
                    case Timer.TimerStatus.Running:
                        return _txConfig.AllowStopOnRunning;
                    default:
                        return false;
                }
            }
            catch {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool SetTimer(string timerId, int runTime, int delay) {
            try {
                // Loads the slots first, so the index check below has a list to read.
                if (_timerList == null) {
                    GetTimers(true);
                }

                int timer = Convert.ToInt32(timerId);
                // The stored id must also match the text, so "01" parses to slot 1 but is refused
                // because that slot's id is "1".
                if (_timerList[timer] == null || !_timerList[timer].TimerId.Equals(timerId)) {
                    _logger.Error("[TimerManager: Timer] Hardware Timer ID: " + timerId + "Is Not Connected");
                    return false;
                }

                _logger.Info("[TimerManager: Timer] Setting Hardware Timer ID: " + timerId + "With RunTime: " + runTime + "   Delay: " + delay + " Minutes.");

                byte[] bufSent = new byte[8];

                bufSent[0] = _SET_TIMER[0];
                bufSent[1] = _SET_TIMER[1];
                // The device number is the slot + 1, as in SetConfig. runTime and delay are
                // minutes and must fit in a byte, or Convert.ToByte throws and the catch returns
                // false.
                bufSent[2] = Convert.ToByte(Convert.ToInt32(timerId) + 1);
                bufSent[3] = Convert.ToByte(runTime);
                bufSent[4] = _startWithDirtyBed;
                bufSent[5] = Convert.ToByte(delay);
                bufSent[6] = 0;
                // Example: id "2", 12 minutes, delay 1 gives 200+30+3+12+1+1+0 = 247, so byte 7 is
                // 0xF7.
                bufSent[7] = GetChkSum(bufSent);

                bool acknowledged = CompareByteArray(ReadWrite(bufSent), _ACK_BYTES);

                if (!acknowledged) {
                    _logger.Error("[TimerManager: Timer] Unable to Start Timer");
                    return false;
                }

                // A runTime of 0, as sent by the status thread to stop a timer, skips registration
                // in the active tables.
                if (runTime != 0) {
                    _timerList[timer].TimerStopRequested = false;
                    if (TimerManagerHelper.ActiveTimerList == null) {
                        TimerManagerHelper.ActiveTimerList = new Hashtable();
                    }
                    if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) {
                        TimerManagerHelper.ActiveTimerList.Add(timerId, timerId);
                    }

                    if (TimerManagerHelper.ActiveTimerTimes == null) {
                        TimerManagerHelper.ActiveTimerTimes = new Hashtable();
                    }
                    // Any previous entry is removed first, so the times are replaced rather than
                    // duplicated.
                    if (TimerManagerHelper.ActiveTimerTimes.ContainsKey(timerId)) {
                        TimerManagerHelper.RemoveFromActiveTimerTimes(timerId);
                    }

                    // Stored as seconds in the form "run,delay,cooldown". 12 minutes with a
                    // 1-minute delay and a 3-minute cool down gives "720,60,180".
                    TimerManagerHelper.AddToActiveTimerTimes(timerId, (runTime * 60) + "," + (delay * 60) + "," + (_txConfig.CoolDownMinutes * 60));

                    _countDownTimer.Enabled = true;
                }
                // This lock is shared with UpdateTimers and the status thread. The stored values
                // are seconds, and StartCoolDown is set from the config on every call, including
                // stops.
                lock (TimerManager.UPDATE_TIMERS_LOCK) {
                    _timerList[timer].CurrentDelay = delay * 60;
                    _timerList[timer].CurrentTime = runTime * 60;
                    _timerList[timer].StartTime = runTime * 60;
                    _timerList[timer].StartDelay = delay * 60;
                    _timerList[timer].StartCoolDown = _txConfig.CoolDownMinutes * 60;
                }
                // The polling thread is started only when none is running; its finally block
                // clears the flag when it exits.
                if (!_timerStatusThreadRunning) {
                    StartTimerStatusThread();
                }
                return true;
            }
            catch (Exception ex) {
                _logger.Error("[TimerManager: Timer] Error Setting Timer: " + ex.Message, ex);
            }

            return false;
        }


		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override void TimerStatusThread() {
			_timerStatusThreadRunning = true;

			_logger.Debug( "[TimerManager: Timer.TimerStatusThread] Starting Timer Status Thread" );
			try {
				while( !_timerStatusThreadStopRequest ) {

					// A zero or negative interval skips the sleep, so passes run back to back.
					if( THREAD_SLEEP_INTERVAL > 0 ) {
						try {
							System.Threading.Thread.Sleep( THREAD_SLEEP_INTERVAL );
						}
						catch { }
					}

					try {
						if( TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.Count > 0 ) {

							IDictionaryEnumerator enumTimerList = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator();

							ArrayList tempRemoveList = new ArrayList();
							while( enumTimerList.MoveNext() ) {
								string timerId = (string)enumTimerList.Key;
								int arrayId = Convert.ToInt32( (string)enumTimerList.Value );

								//Timer Was Set To Stop
								if( arrayId < _timerList.Length && _timerList[arrayId] != null && _timerList[arrayId].TimerStopRequested ) {
									// Sends the zero-length frame. On success the entry is marked
									// Stopped and the flag cleared under the lock; on failure the
									// flag stays set, so the next pass retries.
									if( SetTimer( _timerList[arrayId].TimerId, 0, 0 ) ) {
										lock( TimerManager.UPDATE_TIMERS_LOCK ) {
											_timerList[arrayId].CurrentStatus = Timer.TimerStatus.Stopped;
											_timerList[arrayId].TimerStopRequested = false;
										}
										_logger.Debug( "[TimerManager: Timer.TimerStatusThread] Stopped Timer Successfully." );

									}
									else {
										_logger.Warn( "[TimerManager: Timer.TimerStatusThread] Error when trying to stop Timer Id: " );
									}
								}

								// Both device reads happen once per active timer per pass, status
								// first. Each returns a full copy, but only the arrayId entry is
								// used.
								Timer[] deviceStatus = GetStatus();
								Timer[] deviceTimes = GetSeconds();

								if( deviceStatus == null || deviceTimes == null ) {
									if( _timerList.Length > arrayId && _timerList[arrayId] != null ) {
										// An entry already in Error triggers no new event, so the
										// error is reported once. break ends this pass's walk, but
										// the removal loop below still runs.
										if( _timerList[arrayId].CurrentStatus == Timer.TimerStatus.Error ) {
											break;
										}
										_logger.Debug( "[TimerManager: Timer.TimerStatusThread] Timer Error, Stop Active Timer." );

										// All times become -1 to mark the failure, the change is
										// announced, and the timer is queued for removal.
										_timerList[arrayId].CurrentStatus = Timer.TimerStatus.Error;
										_timerList[arrayId].CurrentTime = -1;
										_timerList[arrayId].CurrentDelay = -1;
										_timerList[arrayId].CurrentCoolDown = -1;
										FireTimerStatusChangeEvent( new TimerStatusChangeEvent( _timerList[arrayId].TimerId, _timerList[arrayId].CurrentStatus, _timerList[arrayId].CurrentTime, _timerList[arrayId].CurrentDelay, _timerList[arrayId].CurrentCoolDown ) );
										tempRemoveList.Add( timerId );
										break;
									}
									else {
										_logger.Warn( "[TimerManager: Timer.TimerStatusThread] No Response From Timer and Timer object does not exist." );
										break;
									}
								}
								else {
                                    // Only a status change is acted on. While device and cache
                                    // agree, this thread leaves the cached times untouched.
                                    if (deviceStatus.Length > arrayId && _timerList.Length > arrayId && _timerList[arrayId] != null && deviceStatus[arrayId].CurrentStatus != _timerList[arrayId].CurrentStatus) {

                                        if ((_timerList[arrayId].CurrentStatus == Timer.TimerStatus.Paused || _timerList[arrayId].CurrentStatus == Timer.TimerStatus.Running || _timerList[arrayId].CurrentStatus == Timer.TimerStatus.Stopped
                                            || _timerList[arrayId].CurrentStatus == Timer.TimerStatus.CoolDown || _timerList[arrayId].CurrentStatus == Timer.TimerStatus.DirtyBed)
                                            && (deviceStatus[arrayId].CurrentStatus != Timer.TimerStatus.DirtyBed && deviceTimes[arrayId].CurrentTime == 0) ) {
                                            _logger.Debug( "[TimerManager: Timer.TimerStatusThread] Timer:" + timerId + " was Running, Was Stopped but Pad Still On Dock" );
                                            FireTimerStatusChangeEvent( new TimerStatusChangeEvent( timerId, Timer.TimerStatus.Stopped, 0, 0, 0 ) );
                                        }
                                        // In DirtyBed or Error, the seconds count is replaced by
                                        // -1 before it is stored.
                                        if (deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.DirtyBed || deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.Error) {
                                            deviceTimes[arrayId].CurrentTime = -1;
                                        }
                                        lock (TimerManager.UPDATE_TIMERS_LOCK) {

                                            // The device's seconds mean different things by
                                            // status: delay left in Delay, cool down left in
                                            // CoolDown, run time otherwise. The other two fields
                                            // are zeroed accordingly.
                                            if (deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.Delay) {
                                                _timerList[arrayId].CurrentDelay = deviceTimes[arrayId].CurrentTime;
                                            } else if (deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.CoolDown) {
                                                _timerList[arrayId].CurrentCoolDown = deviceTimes[arrayId].CurrentTime;
                                                _timerList[arrayId].CurrentDelay = 0;
                                                _timerList[arrayId].CurrentTime = 0;
                                            } else {
                                                _timerList[arrayId].CurrentTime = deviceTimes[arrayId].CurrentTime;
                                                _timerList[arrayId].CurrentDelay = 0;
                                                _timerList[arrayId].CurrentCoolDown = 0;
                                            }

                                            // A device still reporting Running after the entry was
                                            // set Stopped is not adopted.
                                            if (_timerList[arrayId].CurrentStatus != Timer.TimerStatus.Stopped || deviceStatus[arrayId].CurrentStatus != Timer.TimerStatus.Running) {


                                                if ((_timerList[arrayId].CurrentStatus == Timer.TimerStatus.Stopped || (_timerList[arrayId].CurrentStatus == Timer.TimerStatus.Delay && _timerList[arrayId].CurrentDelay > 0) || (_timerList[arrayId].CurrentStatus == Timer.TimerStatus.Running && _timerList[arrayId].CurrentTime > 0)) && deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.Ready) { // Ignore Ready while still counting down

                                                } else {
                                                    // The guard above reads CurrentTime after it was
                                                    // overwritten with the device's value. So in the
                                                    // Running-to-Ready example, CurrentTime is already
                                                    // 0, Ready is adopted, an event fires and the timer
                                                    // is queued for removal.
                                                    _timerList[arrayId].CurrentStatus = deviceStatus[arrayId].CurrentStatus;

                                                    _timerList[arrayId].LastUpdated = DateTime.Now;

                                                    FireTimerStatusChangeEvent(new TimerStatusChangeEvent(timerId, _timerList[arrayId].CurrentStatus, _timerList[arrayId].CurrentTime, _timerList[arrayId].CurrentDelay, _timerList[arrayId].CurrentCoolDown));
                                                    if (deviceStatus[arrayId].CurrentStatus == Timer.TimerStatus.Ready) {
                                                        _logger.Debug("[TimerManager: Timer.TimerStatusThread] Timer Stopped, Remove Active Hardware Timer.");

                                                        tempRemoveList.Add(timerId);
                                                        
                                                    } 
                                                    
                                                }

                                            }
                                        }
                                    }
                                }
                            }

                            // Removal runs after the walk, so the enumerated copy never changes
                            // during the pass.
                            for (int iTimerRemove = 0; iTimerRemove < tempRemoveList.Count; iTimerRemove++) {
                                TimerManagerHelper.RemoveFromActiveTimerList(tempRemoveList[iTimerRemove]);
                				TimerManagerHelper.RemoveFromActiveTimerTimes(tempRemoveList[iTimerRemove]);
                                _logger.Debug("[TimerManager: Timer.TimerStatusThread] " + tempRemoveList[iTimerRemove] + " was removed from Active");
                                // Once no active timers remain, StopTimerStatusThread is called;
                                // the while condition then ends the loop.
                                if (TimerManagerHelper.ActiveTimerList.Count < 1) {
                                    StopTimerStatusThread();
                                }
            					// The countdown timer is disabled once the times table is empty as
            					// well.
            					if (TimerManagerHelper.ActiveTimerTimes.Count < 1) {
            						_countDownTimer.Enabled = false;
            					}
                            }
                        }
                    }
					// Catch here so an error does not terminate the thread.
					catch (Exception ex) {
						_logger.Error( "[TimerManager: Timer.TimerStatusThread]  Error When Checking Times or Status ", ex );
					}

				}//end while
			}
			catch (Exception ex) {
				// Reached only for exceptions outside the per-pass catch, such as one thrown while
				// sleeping is handled separately, so this ends the thread.
				_logger.Error( "[TimerManager: Timer.TimerStatusThread]  Exception Stopped Thread ", ex );
			}
			finally {
				// Clearing the thread reference and both flags lets a later SetTimer see that no
				// thread is running and start a new one.
				_timerStatusThread = null;
				_timerStatusThreadStopRequest = false;
				_timerStatusThreadRunning = false;
				_logger.Debug( "[TimerManager: Timer.TimerStatusThread] Timer Status Thread Stopped." );
			}
		}
	}
}
