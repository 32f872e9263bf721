/*
 * Drives a timer console over a serial port. Start opens the port through the base class and then
 * logs in with three commands in a fixed order: SendP, SendRegPassword, SendSerial. Each command
 * needs the flag set by the one before it, and the three flags together make up ComputerMode,
 * which GetStoredOptions, GetTimeNStatus, SetTimer and GetTimers need. Timers are zero-based array
 * indexes held as strings; on the wire each one becomes index+1, padded to two digits. SetTimer
 * registers a started timer in the shared TimerManagerHelper tables and launches
 * TimerStatusThread, which polls each active timer, fires status events and drops timers that
 * reach Ready. GetSeconds and GetStatus answer from the cached list and call UpdateTimers when an
 * entry is stale; UPDATE_TIMERS_LOCK guards writes to the cached fields.
 */
using System;
using System.Collections;
using System.Text;
using Ixvivik.SerialPort;
using System.Threading;

namespace Ixvivik.TimerManager
{
	/// <summary>
	/// Timer ids used throughout are the string form of the index into _timerList, so "0" is the
	/// first remote.
	/// </summary>
	public class SigmaTimerManager: SerialPortTimerManager
	{
		private static readonly log4net.ILog log;
		private const string TIMER_TYPE = "Timer";
		/// <summary>
		/// GetSeconds and GetStatus pass this to CheckTime; a cached timer whose LastUpdated is
		/// this many milliseconds old or older counts as stale and triggers UpdateTimers.
		/// </summary>
		private const double MAX_DIRTY_TIME = 2000; // miliseconds

		/// <summary>
		/// Created in the constructor. SetConfig later overwrites NumberOfRemotes, CoolDownMinutes
		/// and DefaultDelay with values read from the console.
		/// </summary>
		protected SigmaTimerManagerConfig _sigmaConfig = null;

		/// <summary>
		/// The three flags are set in order by the login commands. ExitComputerMode clears all of
		/// them together, and ComputerMode needs every one to be true.
		/// </summary>
		private bool _isInitialized = false; //Is true when a SendP command responds with a P 
		private bool _isPasswordCorrect = false; //Is true when a SendRegPassword command responds with a V
		private bool _isSerialCorrect = false; //Is true when a SendSerial command gets the serial echoed back

		/// <summary>
		/// Runs once, before the first use of the type, so the logger exists and the license check
		/// has been called before any instance is built.
		/// </summary>
		static SigmaTimerManager() { 
			log = log4net.LogManager.GetLogger(typeof(Ixvivik.TimerManager.SigmaTimerManager));
			TimerManagerLib.CheckLicense();
		}

		public SigmaTimerManager(PropertiesConfig config): base(config)
		{
			// Built after the base constructor has run, from the same properties and the
			// TIMER_TYPE key.
			this._sigmaConfig = new SigmaTimerManagerConfig(config, TIMER_TYPE);
			// TimerStatusThread pauses this long between polling passes; a value of zero or less
			// means it does not sleep at all.
			THREAD_SLEEP_INTERVAL = _sigmaConfig.ThreadSleepTime;
		}

		/// <summary>
		/// True only after SendP, SendRegPassword and SendSerial have all succeeded since the last
		/// ExitComputerMode.
		/// </summary>
		protected bool ComputerMode
		{
			get
			{
				return (this._isInitialized && this._isPasswordCorrect && this._isSerialCorrect);
			}
		}

		/// <summary>
		/// Lets the base class read the console settings through its own TimerManagerConfig type.
		/// </summary>
		internal override TimerManagerConfig Config
		{
			get
			{
				return this._sigmaConfig;
			}
		}

		public override string GetTimerType()
		{
			return "Timer";
		}

		public override string GetTimerTypeDisplayName()
		{
			return "Timer";
		}

		/// <summary>
		/// Stops at the first failed step and returns false. Any login flags set before the failure
		/// stay set, and the port opened by base.Start is not closed here.
		/// </summary>
		public override bool Start()
		{
			if(_sigmaConfig == null)
			{
				log.Error("SigmaTimerManager::Start() :: Not initialized correctly");
				return false;
			}
			log.Debug("SigmaTimerManager::Start() :: Calling Init");
			if(!base.Start())
			{
				log.Error("SigmaTimerManager::Start() :: Cannot Open Connection");
				return false;
			}
			log.Debug("SigmaTimerManager::Start() :: Sending P");
			if(!SendP())
			{
				log.Error("SigmaTimerManager::Start() :: Cannot Send P");
				return false;
			}
			log.Debug("SigmaTimerManager::Start() :: Sending Password");
			if(!SendRegPassword(_sigmaConfig.ConsoleId,_sigmaConfig.ConsolePassword))
			{
				log.Error("SigmaTimerManager::Start() :: Cannot Verify Console and Password");
				return false;
			}
			log.Debug("SigmaTimerManager::Start() :: Sending Serial Number");
			if(!SendSerial(_sigmaConfig.SerialNumber))
			{
				log.Error("SigmaTimerManager::Start() :: Cannot receive serial number back from device");
				return false;
			}
			log.Debug("SigmaTimerManager::Start() :: Done Initializing Device");

			// Without RecoverTimers, Start ends after the login.
			if(!_sigmaConfig.RecoverTimers)
			{
				return true;
			}
			// check list of timers for any timers that the system thinks are running.
			// if we have a time the system somehow lost it
			// after restart we could find out about the time that is left
			if (this._timerList == null)
			{
				// GetTimers builds the list only when SetConfig succeeds. On failure _timerList
				// stays null and the loop below runs over an empty array.
				GetTimers(true);
			}
			log.Debug("SigmaTimerManager::Start() :: Recovering Timers");

			// The two tables are static and shared with SetTimer and TimerStatusThread, so they
			// are created here only if nothing else has created them.
			if(TimerManagerHelper.ActiveTimerList == null)
			{
				TimerManagerHelper.ActiveTimerList = new Hashtable(); 
			}
			if(TimerManagerHelper.ActiveTimerTimes == null)
			{
				TimerManagerHelper.ActiveTimerTimes = new Hashtable();
			}
			log.Debug("SigmaTimerManager::Start() :: Checking timers for remaining time");

			// Without the stored options no timers are listed, so none are recovered.
			foreach(Timer tmr in this._timerList ?? new Timer[0])
			{
                // Timers already tracked in either table are skipped, so a second Start does not
                // add a duplicate key.
                if (!TimerManagerHelper.ActiveTimerList.ContainsKey(tmr.TimerId) && !TimerManagerHelper.ActiveTimerTimes.ContainsKey(tmr.TimerId))
				{
					// The wire number is the index plus one, so TimerId "0" is queried as remote
					// 01.
					SigmaTime timeObj = GetTimeNStatus(Convert.ToInt32(tmr.TimerId) + 1);
					// Only timers the console reports with minutes left are taken back under
					// monitoring.
					if(timeObj != null && timeObj.Minutes > 0)
					{
						TimerManagerHelper.ActiveTimerList.Add(tmr.TimerId, tmr.TimerId);
                        // The entry holds three comma-separated values, all in seconds: time left,
                        // delay and cool-down. For example, 12 minutes 30 seconds with a 5-minute
                        // delay and a 3-minute cool-down gives "750,300,180".
                        TimerManagerHelper.AddToActiveTimerTimes(tmr.TimerId, (timeObj.Minutes * 60 + timeObj.Seconds) + "," + (this._sigmaConfig.DefaultDelay * 60) + "," + (this._sigmaConfig.CoolDownMinutes * 60));
						log.DebugFormat("SigmaTimerManager::Start() :: Now Monitoring timer {0} of minutes -> {1} and seconds -> {2} and status -> {3}", tmr.TimerId, timeObj.Minutes, timeObj.Seconds, timeObj.Status);
						this._countDownTimer.Enabled = true;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Leaves computer mode first if logged in, then returns the result of base.Stop whether or
		/// not that exit succeeded.
		/// </summary>
		public override bool Stop()
		{
			if(this.ComputerMode)
			{
				if(!ExitComputerMode())
				{
					log.Error("SigmaTimerManager::Stop() :: Unable to exit computer mode");
				}
			}
			return base.Stop();
		}

		protected bool ExitComputerMode()
		{
			return ExitComputerMode(false);
		}

		/// <summary>
		/// Used with force by DetectDevice, so a probe that never logged in sends nothing more to
		/// the port.
		/// </summary>
		protected bool ExitComputerMode(bool force)
		{
			// With force set and the console not in computer mode, nothing is sent. In every other
			// case control-Q is sent, the login flags are cleared and true is returned whatever the
			// reply.
			if(!this.ComputerMode && force)
			{
				log.Error("SigmaTimerManager::Stop() :: in ExitComputerMode :: force is true");
				return true;
			}
			// Control-Q and a newline end the session. The reply is read so that it leaves the
			// port, but it is not checked.
			string w = SigmaCodes.CTRL_Q.ToString() + System.Environment.NewLine;
			ReadWriteString(w, System.Text.Encoding.ASCII);
			this._isInitialized = this._isPasswordCorrect = this._isSerialCorrect = false;
			return true;
		}

		/// <summary>
		/// Needs the base connection (IsInit). Control-P is sent with no newline, and the step
		/// succeeds if that same character appears anywhere in the reply.
		/// </summary>
		protected bool SendP()
		{
			if(!this.IsInit)
			{
				log.Error("SigmaTimerManager::SendP() :: Class is not initialized");
				return false;
			}
			string w = SigmaCodes.CTRL_P.ToString();
			string r = ReadWriteString(w,System.Text.Encoding.ASCII);
			if(r != null)
			{
				if(r.IndexOf(SigmaCodes.CTRL_P.ToString())>-1)
				{
					this._isInitialized = true;
					return true;
				}
			}
			// A null reply also ends here and clears _isInitialized.
			log.Error("SigmaTimerManager::SendP() :: Incorrect response from P :: " + r + "::  should have been \"P\"");
			this._isInitialized = false;
			return false;
		}

		/// <summary>
		/// Needs the base connection and a successful SendP. The reg and password values are sent
		/// as given, between the control-D prefix and the comma code, and the line ends with a
		/// newline.
		/// </summary>
		protected bool SendRegPassword(String reg, string password)
		{
			if(!this.IsInit || !this._isInitialized)
			{
				log.Error("SigmaTimerManager::SendRegPassword() :: Class is not initialized");
				return false;
			}
			string w = SigmaCodes.CTRL_D.ToString() 
				+ SigmaCodes.H32_SP + SigmaCodes.H32_CO // D<SP>:
				+ reg  
				+ SigmaCodes.H32_CM // ,
				+ password
				+ System.Environment.NewLine;

			// No reply is read as an empty one, which is an invalid response.
			string r = ReadWriteString(w, System.Text.Encoding.ASCII) ?? "";

			// Any reply that contains REG_CHAR counts as accepted. The log line below takes the
			// three characters after the first as the terminal number.
			if(r.IndexOf(SigmaCodes.REG_CHAR.ToString())>-1)
			{
				log.Debug("SigmaTimerManager::SendRegPassword() :: Correct response :: " + r + ":: should have been \"V\"");
				log.Info("SigmaTimerManager::SendRegPassword() :: Password Is Correct. Term " + r.Substring(1,3));
				this._isPasswordCorrect = true;
				return true;
			}
			else if (r.Length == 4)
			{
				if(r.IndexOf(SigmaCodes.UNREG_CHAR.ToString())>-1)
				{
					log.Error("SigmaTimerManager::SendRegPassword() :: Invalid Password Or Console Id :: Response :: " + r + ":: should have been \"V\" or \"E\"");
					this._isPasswordCorrect = false;
					return false;
				}
			}
			if(r.Length == 4)
			{
				if(r.IndexOf(SigmaCodes.WRGREG_CHAR.ToString())>-1)
				{
					log.Error("SigmaTimerManager::SendRegPassword() :: TermId or Password not recognised :: Response :: " + r + ":: should have been \"V\" or \"E\"");
					this._isPasswordCorrect = false;
					return false;
				}
			}
			log.Error("SigmaTimerManager::SendRegPassword() :: Invalid response :: " + r + ":: should have been \"V\" or \"E\"");
			this._isPasswordCorrect = false;
			return false;
		}

		/// <summary>
		/// Needs all earlier login steps. It succeeds only when the reply equals the exact string
		/// sent, newline included, so any extra or missing character fails it.
		/// </summary>
		protected bool SendSerial(string serial)
		{
			if(!this.IsInit || !this._isInitialized || !this._isPasswordCorrect)
			{
				log.Error("SigmaTimerManager::SendSerial() :: Class is not initialized or password not correct");
				return false;
			}
			string w = SigmaCodes.CTRL_D.ToString() 
				+ serial
				+ System.Environment.NewLine;
			string r = ReadWriteString(w,System.Text.Encoding.ASCII);
			if(w==r)
			{
				log.Debug("SigmaTimerManager::SendSerial() :: Correct response :: " + r + " :: matches request");
				this._isSerialCorrect = true;
				return true;
			}
			else
			{
				log.Error("SigmaTimerManager::SendSerial() :: Incorrect response :: " + r + " :: expected echo");
				this._isSerialCorrect = false;
				return false;
			}
		}

		/// <summary>
		/// Sends a ctrl g command for config in the device to be printed vai back to the controller
		/// </summary>
		/// <param name="password"></param>
		/// <returns></returns>
		public SigmaConfig GetStoredOptions(string password)
		{
			if(password == null || password.Length != 5)
			{
				log.Error("SigmaTimerManager::GetStoredOptions() :: Passord is not of correct length");
				return null;
			}
			if(!this.ComputerMode)
			{
				log.Error("SigmaTimerManager::GetStoredOptions() :: Cannot Retrieve Options");
				return null;
			}
			string w = SigmaCodes.CTRL_G.ToString() + password + System.Environment.NewLine;
			// The raw bytes are passed to SigmaConfig.Parse, not decoded as a string.
			byte[] r = ReadWrite(w,System.Text.Encoding.ASCII);
			if(r != null && r.Length > 0)
			{
				return SigmaConfig.Parse(r);
			}
			log.Error("SigmaTimerManager::GetStoredOptions() :: Response from Sigma is null or 0 length");
			return null;
		}

		/// <summary>
		/// Sends a ctrl c command for current time and status to be sent back to the controller
		/// </summary>
		/// <param name="remoteId"></param>
		/// <returns></returns>
		protected SigmaTime GetTimeNStatus(int remoteId)
		{
			if(!this.ComputerMode)
			{
				log.Error("SigmaTimerManager::GetTimeNStatus() :: Cannot Retrieve Time and Status");
				return null;
			}

			string w = SigmaCodes.CTRL_C.ToString()
				+ remoteId.ToString().PadLeft(2, '0') // 02
				+ System.Environment.NewLine;
			string r = ReadWriteString(w,System.Text.Encoding.ASCII);
			string e = GetTimerError(r);
			if(e == null || e.Trim().Length == 0)
			{
				return GetSigmaTime(r);
			}
			log.Error("SigmaTimerManager::GetTimeNStatus() :: Error received from Sigma :: " + e);
			return null;
		}

		/// <summary>
		/// Returns true only in computer mode, with a config object present and options read from
		/// the console. Element 1 of FanRunOnTime and of PreTime becomes the cool-down and the
		/// default delay. Any exception is logged and gives false.
		/// </summary>
		protected bool SetConfig()
		{
			try
			{
				if(this.ComputerMode)
				{
					if(this._sigmaConfig != null)
					{
						bool isConfigurationRead = true;
						SigmaConfig sigmaConfig = GetStoredOptions(this._sigmaConfig.OptionsPassword);
						if(sigmaConfig!=null)
						{
							this._sigmaConfig.NumberOfRemotes = sigmaConfig.NumberOfRemotes;
							this._sigmaConfig.CoolDownMinutes = sigmaConfig.FanRunOnTime[1];
							this._sigmaConfig.DefaultDelay = sigmaConfig.PreTime[1];
							if(!isConfigurationRead)
							{
								log.Warn("SigmaTimerManager::SetConfig() :: Some Configurations may not have been read correctly");
							}
							return isConfigurationRead;
						}
					}
				}
				else
				{
					log.Error("SigmaTimerManager::SetConfig() :: Not in computer mode");
				}
				return false;
			}
			catch (Exception e)
			{
				log.Error("SigmaTimerManager::SetConfig() :: In SetConfig() :: " + e.Message, e);
			}
			return false;
		}

		/// <summary>
		/// Probes one port with the full login. On success it keeps the port name and parameters.
		/// Either way it then exits computer mode with force and calls Stop, so the port is left
		/// closed and logged out.
		/// </summary>
		protected override bool DetectDevice(string COMPort, Ixvivik.SerialPort.COMPortParams paramz) 
		{
			// The non-forced exit always sends control-Q and clears the three flags, so the probe
			// starts from a logged-out state.
			ExitComputerMode();
			if(Init(COMPort, paramz) && this.SendP())
			{
				log.Debug("SigmaTimerManager::DetectDevice() :: Sending Password");
				if(this.SendRegPassword(this._sigmaConfig.ConsoleId,this._sigmaConfig.ConsolePassword))
				{
					log.Debug("SigmaTimerManager::DetectDevice() :: Sending Serial Number");
					if(this.SendSerial(this._sigmaConfig.SerialNumber))
					{
						log.Debug("SigmaTimerManager::DetectDevice() :: Done Initializing Device");
						this._comPort = COMPort;
						this._comPortParams = paramz;
						// Computer mode is on at this point, so control-Q is sent. The following
						// Stop then sees ComputerMode false and goes straight to base.Stop.
						this.ExitComputerMode(true);
						this.Stop();
						return true;
					}
				}
			}
			this.ExitComputerMode(true);
			this.Stop();
			return false;
		}

		/// <summary>
		/// Method gets the latest times from the Sigma
		/// </summary>
		/// <returns></returns>
		protected bool UpdateTimers()
		{
			lock(UPDATE_TIMERS_LOCK)
			{
				if (this._timerList == null) 
				{
					GetTimers(true);
				}
				foreach(Timer tmr in this._timerList)
				{
					SigmaTime time = GetTimeNStatus(Convert.ToInt32(tmr.TimerId) + 1);
					if(time == null)
					{
						continue;
					}
					// The mapping gets the decoded console status and whether any minutes remain.
					tmr.CurrentStatus = SigmaTime.ConvertToTimerStatus(time.Status, time.Minutes>0);
					// The fields hold seconds, as SetTimer and the status thread fill them.
					int seconds = time.Minutes * 60;
					// The console minutes go to the field that matches the phase. Delay fills
					// CurrentDelay; Running and Paused fill CurrentTime; Stopped, DirtyBed and
					// CoolDown fill CurrentCoolDown; Ready clears all three. For example, 07
					// minutes while Running gives CurrentTime 420. Any other status changes only
					// CurrentStatus.
					if(tmr.CurrentStatus == Timer.TimerStatus.Delay)
					{
						tmr.CurrentCoolDown=tmr.StartCoolDown;
						tmr.CurrentDelay=seconds;
						tmr.CurrentTime=tmr.StartTime;
					}
					else if(tmr.CurrentStatus == Timer.TimerStatus.Running)
					{
						tmr.CurrentCoolDown=tmr.StartCoolDown;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=seconds;
					}
					else if(tmr.CurrentStatus == Timer.TimerStatus.Paused)
					{
						tmr.CurrentCoolDown=tmr.StartCoolDown;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=seconds;
					}
					else if(tmr.CurrentStatus == Timer.TimerStatus.Stopped)
					{
						tmr.CurrentCoolDown=seconds;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=0;
					}
					//Added to support the CoolDown time in the Sigma
					else if(tmr.CurrentStatus == Timer.TimerStatus.DirtyBed)
					{
						tmr.CurrentCoolDown=seconds;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=0;
					}
					//Added to support the CoolDown time in the Sigma
					else if(tmr.CurrentStatus == Timer.TimerStatus.CoolDown)
					{
						tmr.CurrentCoolDown=seconds;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=0;
					}
					else if(tmr.CurrentStatus == Timer.TimerStatus.Ready)
					{
						tmr.CurrentCoolDown=0;
						tmr.CurrentDelay=0;
						tmr.CurrentTime=0;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Returns true while the entry is fresh. An entry updated at time t with maxDirtyTime 2000
		/// is fresh only until t + 2000 ms; from that instant on the method returns false.
		/// </summary>
		protected bool CheckTime(Timer timer, double maxDirtyTime)
		{
			if(timer.LastUpdated.AddMilliseconds(maxDirtyTime) <= System.DateTime.Now)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds every byte except the last and keeps the low eight bits. For {0x80, 0x90, 0x05} the
		/// sum is 0x110, so the result is 0x10. An empty array or a single byte gives 0.
		/// </summary>
		protected byte GetChkSum(byte[] bytes)
		{
			int chkSum = 0;
			for(int i=0; i<bytes.Length -1; i++)
			{
				chkSum += Convert.ToInt32(bytes[i]);
			}
			return (byte)(chkSum & 0xff);
		}

		/// <summary>
		/// An index outside the list returns null without logging. A non-numeric id, or a list that
		/// is still null after GetTimers, is logged and also returns null.
		/// </summary>
		public override Timer GetTimer(string timerId)
		{
			try 
			{
				int tid = Convert.ToInt32(timerId);
				if (this._timerList == null)
				{
					GetTimers(true);
				}
				return this._timerList[tid];
			}
			catch (IndexOutOfRangeException)
			{
				// this is faster to catch rather then checking if tmp exists
				return null;
			}
			catch(Exception e)
			{
				log.Error("SigmaTimerManager::GetTimer() :: Cannot get info on the timer :: TimerId :: " + timerId + " :: Message :: " + e.Message, e);
				return null;
			}
		}

		/// <summary>
		/// A rebuild replaces every Timer object, so statuses and times cached in the old objects
		/// are lost. Outside computer mode an existing list is returned unchanged, while a missing
		/// list gives an empty array.
		/// </summary>
		public override Timer[] GetTimers(bool refresh)
		{
			if(refresh || this._timerList == null)
			{
				if(this.ComputerMode)
				{
					if (SetConfig())
					{
						// One Timer per remote reported by the console. Ids run from "0" to n-1
						// and names from "Remote 1" to "Remote n".
						this._timerList =  new Timer[this._sigmaConfig.NumberOfRemotes];
						for(int i=0; i<this._timerList.Length; i++)
						{
							this._timerList[i] = new Timer();
							this._timerList[i].TimerId = Convert.ToString(i);
							this._timerList[i].TimerName  = "Remote " + (i+1);
							this._timerList[i].MinimumMinutes = this._sigmaConfig.MinimumMinutes;
							this._timerList[i].MaximumMinutes = this._sigmaConfig.MaximumMinutes;
							this._timerList[i].LastUpdated = System.DateTime.Now;
						}
					}
					else 
					{
						log.Error("SigmaTimerManager::GetTimers() :: SetConfiguration failed");
						return new Timer[0];
					}
				}
				else
				{
					log.Error("SigmaTimerManager::GetTimers() :: Cannot retrive configuration");
					if(this._timerList == null)
					{
						return new Timer[0];
					}
				}
			}
			// The caller gets a new array holding only the non-null entries. The Timer objects
			// themselves are shared with the cache, not copied.
			Timer[] list = new Timer[this._timerList.Length];
			int count = 0;
			for(int i=0; i < this._timerList.Length; i++ )
			{
				if(this._timerList[i] != null)
				{
					list[count] = this._timerList[i];
					count++;
				}
			}
			if(count < list.Length)
			{
				Timer[] trimmedList = new Timer[count];
				System.Array.Copy(list,0,trimmedList,0,trimmedList.Length);
				list = trimmedList;
			}
			// A list of zero length gives null rather than an empty array, while a failed
			// configuration read above, or no login before any list was built, gives an empty
			// array.
			if(this._timerList.Length == 0)
			{
				return null;
			}
			return list;
		}

		public override int GetSeconds(string timerId)
		{
			return GetSeconds(timerId, false);
		}

		/// <summary>
		/// Both paths answer only for timers in ActiveTimerList and return -1 on any failure. The
		/// forced path reads the console live; the other path uses the cache and refreshes it when
		/// it is stale.
		/// </summary>
		public override int GetSeconds(string timerId, bool forceRefresh)
		{
			if(forceRefresh) 
			{
				// force = true get current seconds live from the machine
				if(this.ComputerMode)
				{
					if(TimerManagerHelper.ActiveTimerList == null)
					{
						log.Error("SigmaTimerManager::GetSeconds() :: ActiveTimerList is null");
						return -1;
					}
					if(!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
					{
						log.Error("SigmaTimerManager::GetSeconds() :: Timer :: " + timerId + " :: is not in the ActiveTimerList");
						return -1;
					}
					// The wire number is the index plus one.
					SigmaTime time = GetTimeNStatus(Convert.ToInt32(timerId) + 1);
					if(time != null)
					{
						// The console reports whole minutes, returned as seconds.
						return time.Minutes * 60;
					} 
					else 
					{
						log.Error("SigmaTimerManager::GetSeconds() :: Cannot Get Minutes of Timer: SigmaTime object is null");
					}
				}
				else
				{
					log.Error("SigmaTimerManager::GetSeconds() :: Cannot Get Minutes of Timer: Cannot retrive device configuration");
				}
				return -1;
			}
			if(this._timerList == null)
			{
				// Before the timer list is loaded, the seconds are read live from the console.
				return GetSeconds(timerId, true);
			}
			if(TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) 
			{
				int tid = Convert.ToInt32(timerId);
				if(this._timerList[tid] != null)
				{
					if(!CheckTime(this._timerList[tid], MAX_DIRTY_TIME))
					{
						UpdateTimers();
					}
					// Only the run time is returned; the delay and cool-down fields are ignored
					// here.
					return this._timerList[tid].CurrentTime;
				}
			}
			log.Error("SigmaTimerManager::GetSeconds() :: Cannot Get Seconds of Timer :: " + timerId + " :: Timer Id is not in the ActiveTimerList");
			return -1;
		}

		/// <summary>
		/// This method gets the status of the timer. If no parameter is passed then the current status will be retrived.
		/// If true is passed then the live status will be retrieved from the timer
		/// </summary>
		/// <param name="timerId"></param>
		/// <returns></returns>
		public override Timer.TimerStatus GetStatus(string timerId)
		{
			return GetStatus(timerId, false);
		}

		/// <summary>
		/// The forced path does not check ComputerMode itself. Outside computer mode GetTimeNStatus
		/// returns null, so the result is NotKnown.
		/// </summary>
		public override Timer.TimerStatus GetStatus(string timerId, bool forceRefresh)
		{
			if(forceRefresh)
			{
				if(TimerManagerHelper.ActiveTimerList == null)
				{
					log.Error("SigmaTimerManager::GetStatus() :: ActiveTimerList is null");
					return Timer.TimerStatus.NotKnown;
				}
				if(!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
				{
					log.Error("SigmaTimerManager::GetStatus() :: Timer :: " + timerId + " :: is not in the ActiveTimerList");
					return Timer.TimerStatus.NotKnown;
				}
				SigmaTime time = GetTimeNStatus(Convert.ToInt32(timerId) + 1);
				if(time != null)
				{
					return SigmaTime.ConvertToTimerStatus(time.Status, time.Minutes>0);
				} 
				else 
				{
					log.Error("SigmaTimerManager::GetStatus() :: Cannot Get Status of Timer :: SigmaTime object is null");
				}
				return Timer.TimerStatus.NotKnown;
			}
			// up top if forceRefresh = true otherwise skip and just get from memory
			if(this._timerList == null )
			{
				// The call recurses at most once, because the forced branch returns without
				// recursing.
				return GetStatus(timerId, true);
			}
			if(TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.ContainsKey(timerId)) 
			{
				int tid = Convert.ToInt32(timerId);
				if(this._timerList[tid] != null)
				{
					if(!CheckTime(this._timerList[tid], MAX_DIRTY_TIME))
					{ 
						UpdateTimers();
					}
					return this._timerList[tid].CurrentStatus;
				}
			}
			log.Error("SigmaTimerManager::GetStatus() :: Cannot Get Status of Timer :: " + timerId + " :: Timer Id is not in the ActiveTimerList");
			return Timer.TimerStatus.NotKnown;
		}

		/// <summary>
		/// Uses the configured default delay.
		/// </summary>
		public override bool StartTimer(string timerId, int runTime)
		{ 
			return StartTimer(timerId, runTime, this._sigmaConfig.DefaultDelay);
		}

		public override bool StartTimer(string timerId, int runTime, int delay)
		{
			return StartTimer(timerId, runTime, delay, false);
		}

		/// <summary>
		/// runTime is in minutes, and SetTimer multiplies it by 60. The call is refused when the
		/// timer is already set and not forced, or when runTime falls outside
		/// MinimumMinutes..MaximumMinutes inclusive; with limits of 1 and 20, a run time of 25 is
		/// refused. The start type comes from the config.
		/// </summary>
		public override bool StartTimer(string timerId, int runTime, int delay, bool forced)
		{
			// if time is still set and not forced then don't start another timer - return false
			if((IsTimerSet(timerId) && !forced) 
				|| (runTime < _sigmaConfig.MinimumMinutes || runTime > _sigmaConfig.MaximumMinutes))
			{
				return false;
			}
			// else set the timer
			return SetTimer(timerId, runTime,
				this._sigmaConfig.StartType);
		}

		public override bool StopTimer(string timerId)
		{
			return StopTimer(timerId, false);
		}

		/// <summary>
		/// Sends nothing to the console. It only sets TimerStopRequested, and TimerStatusThread
		/// sends the stop command on its next pass. A timer in Error still gets the flag but
		/// returns false. Any exception, such as a null ActiveTimerList, gives false.
		/// </summary>
		public override bool StopTimer(string timerId, bool forced)
		{
			try
			{
				//Can't stop the timer
				if(!CanStopTimer(timerId, forced))
				{
					return false;
				}
				//Timer is not in the list of timers being monitored
				if(!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
				{
					return false;
				}
				// The index is taken from the table's value, which SetTimer and Start store as the
				// timer id itself.
				int tid = Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId]);
				this._timerList[tid].TimerStopRequested = true;
				if(this._timerList[tid].CurrentStatus == Timer.TimerStatus.Error)
				{
					return false;
				}
				return true;
			}
			catch(Exception e)
			{
				log.Warn("SigmaTimerManager::StopTimer() :: Cannot stop timer", e);
				return false;
			}
		}

		/// <summary>
		/// With force, the transfer is allowed unless the timer is in CoolDown or DirtyBed with a
		/// non-zero StartCoolDown. Without force, only Delay and Running can be allowed, each by
		/// its own config switch. Any exception gives false.
		/// </summary>
		public override bool CanTransferTimer(string timerId, bool force = false)
		{
			try
			{
				Timer.TimerStatus status = this._timerList[Convert.ToInt32(timerId)].CurrentStatus;
				if(force)
				{
					if(status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed)
					{
						if(this._timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
						{
							return false;
						}
					}
					return true;
				}
				
				switch(status)
				{
					case Timer.TimerStatus.Delay:
						return this._sigmaConfig.AllowTransferOnDelay;
					case Timer.TimerStatus.Running:
						return this._sigmaConfig.AllowTransferOnRunning;
					default:
						return false;
				}
			}
			catch
			{
				return false;
			}
		}

		public override bool CanStopTimer(string timerId)
		{
			return this.CanStopTimer(timerId, false);
		}

		/// <summary>
		/// Forced stops follow the same cool-down rule as CanTransferTimer. Unforced stops in
		/// DirtyBed are refused whenever StartCoolDown is non-zero, even if AllowStopOnDirtyBed is
		/// set; the other listed statuses follow their config switches.
		/// </summary>
		public override bool CanStopTimer(string timerId, bool force)
		{
			try
			{
				Timer.TimerStatus status = this._timerList[Convert.ToInt32(timerId)].CurrentStatus;
				if(force)
				{
					if(status == Timer.TimerStatus.CoolDown || status == Timer.TimerStatus.DirtyBed)
					{
						if(this._timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
						{
							return false;
						}
					}
					return true;
				}
				//Possible values
				//{Delay, Running, Paused, Stopped, DirtyBed, CoolDown, CoolDown, Ready, Error}
				//Based on the Config allow these values ->
				//{DirtyBed, CoolDown, Error, Paused, CoolDown, Delay, Running}
				switch(status)
				{
					case Timer.TimerStatus.CoolDown:
						return this._sigmaConfig.AllowStopOnCoolDown;
					case Timer.TimerStatus.Delay:
						return this._sigmaConfig.AllowStopOnDelay;
					case Timer.TimerStatus.DirtyBed:
						if(this._timerList[Convert.ToInt32(TimerManagerHelper.ActiveTimerList[timerId])].StartCoolDown > 0)
						{
							return false;
						}
						return this._sigmaConfig.AllowStopOnDirtyBed;
					case Timer.TimerStatus.Error:
						return this._sigmaConfig.AllowStopOnError;
					case Timer.TimerStatus.Paused:
						return this._sigmaConfig.AllowStopOnPaused;
					case Timer.TimerStatus.Running:
						return this._sigmaConfig.AllowStopOnRunning;
					default:
						return false;
				}
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Sends control-B, a two-digit remote number, a two-digit start type, a three-digit run
		/// time in minutes and a newline. TimerId "0" with start type 0 and 15 minutes becomes
		/// "01", "00", "015".
		/// </summary>
		protected bool SetTimer(string timerId, int runTime, int startType)
		{
			try
			{
				if(this._timerList == null)
				{
					GetTimers(true);
				}
				int arrayTimerId = Convert.ToInt32(timerId);
				// The id must parse, fall inside the list and equal the stored TimerId. An index
				// outside the list throws, and the catch below turns that into false.
				if(this._timerList[arrayTimerId] == null || !this._timerList[arrayTimerId].TimerId.Equals(timerId))
				{
					log.Error("SigmaTimerManager::SetTimer() :: Invalid timerId :: " + timerId + " :: not found");
					return false;
				}
				log.Info("SigmaTimerManager::SetTimer() :: Setting Timer :: " + timerId + " :: with startTime :: " + runTime + " :: and startType :: " + startType + " ::");
				// The login check comes after the list lookup, so an invalid id is logged even
				// when logged out.
				if(!this.ComputerMode)
				{
					return false;
				}
				// Remote 01 --> B<CR>01000150<CR>
				int tid = Convert.ToInt32(timerId) + 1;
				string w = SigmaCodes.CTRL_B.ToString() 
					+ tid.ToString().PadLeft(2, '0') + startType.ToString().PadLeft(2, '0') + runTime.ToString().PadLeft(3, '0')
					+ System.Environment.NewLine;
				string r = ReadWriteString(w,System.Text.Encoding.ASCII);

				// The console must echo the command exactly; any other reply is treated as an
				// error.
				if(w == r)
				{						
					// Only run times from 1 to 99 register the timer as active. The stop command
					// from the status thread uses 999 and skips this block, but the fields below
					// are still written, giving 999 × 60 = 59940 seconds.
					if(runTime > 0  && runTime < 100)
					{
						this._timerList[arrayTimerId].TimerStopRequested = false;
						if(TimerManagerHelper.ActiveTimerList == null)
						{
							TimerManagerHelper.ActiveTimerList = new Hashtable(); 
						}
                        if (!TimerManagerHelper.ActiveTimerList.ContainsKey(timerId))
						{
							TimerManagerHelper.ActiveTimerList.Add(timerId, timerId);
						}
						if(TimerManagerHelper.ActiveTimerTimes == null)
						{
							TimerManagerHelper.ActiveTimerTimes = new Hashtable();
						}
						if(TimerManagerHelper.ActiveTimerTimes.ContainsKey(timerId))
						{
							// Any earlier entry for this timer is removed first, so the new times
							// replace it.
							TimerManagerHelper.RemoveFromActiveTimerTimes(timerId);
						}
                        // The same three-value format as in Start. For example, 15 minutes with a
                        // 2-minute delay and a 3-minute cool-down gives "900,120,180".
                        TimerManagerHelper.AddToActiveTimerTimes(timerId, (runTime * 60) + "," + (this._sigmaConfig.DefaultDelay * 60) + "," + (this._sigmaConfig.CoolDownMinutes * 60));
						this._countDownTimer.Enabled = true;
					}

					// All stored values are in seconds. The lock is shared with UpdateTimers and
					// the status thread.
					lock(UPDATE_TIMERS_LOCK)
					{
						this._timerList[arrayTimerId].CurrentDelay = this._sigmaConfig.DefaultDelay * 60 ;
						this._timerList[arrayTimerId].CurrentTime = runTime * 60;
						this._timerList[arrayTimerId].StartTime = runTime * 60;
						this._timerList[arrayTimerId].StartDelay = this._sigmaConfig.DefaultDelay * 60;
						this._timerList[arrayTimerId].StartCoolDown = this._sigmaConfig.CoolDownMinutes * 60;
						this._timerList[arrayTimerId].CurrentCoolDown = this._sigmaConfig.CoolDownMinutes * 60;
					}

					// disabled timer status thread to be in control of when it is started and stopped
					if(!this._timerStatusThreadRunning)
					{
						StartTimerStatusThread();
					}
					return true;
				}
				// The text may be empty when the reply carries no known code; the failure is
				// logged either way.
				string err = GetTimerError(r);
				log.Error("SigmaTimerManager::SetTimer() :: Received error from device :: " + err + " ::");
				return false;
			}
			catch(Exception e)
			{
				log.Error("SigmaTimerManager::SetTimer() :: " + e.Message, e);
				return false;
			}
		}

		/// <summary>
		/// Each pass sleeps, walks the active timers, sends any pending stop, polls the console,
		/// applies status changes with events, and then removes timers that reached Ready. An
		/// exception inside a pass is logged and the loop continues. The finally block resets the
		/// thread fields so that SetTimer can start the thread again.
		/// </summary>
		internal override void TimerStatusThread()
		{
			this._timerStatusThreadRunning = true;
			log.Debug("SigmaTimerManager::TimerStatusThread() :: Started");
			try
			{
				while(!this._timerStatusThreadStopRequest)
				{
					if(THREAD_SLEEP_INTERVAL > 0)
					{
						try
						{
							// Any exception from the sleep is ignored, and the pass goes ahead.
							Thread.Sleep(THREAD_SLEEP_INTERVAL);
						}
						catch
						{}
					}
					try
					{
						if(TimerManagerHelper.ActiveTimerList != null && TimerManagerHelper.ActiveTimerList.Count > 0)
						{
							ArrayList toRemove = new ArrayList();
							// Walks the table returned by GetActiveTimerListCopy. Timers to remove
							// are collected in toRemove and taken out only after the loop.
							for (IDictionaryEnumerator e = TimerManagerHelper.GetActiveTimerListCopy().GetEnumerator(); e.MoveNext();)
							{
								string timerId = (string) e.Key;
								int timerIndex = Convert.ToInt32((string)e.Value);
								// A pending stop is sent as run time 999 with start type 0. On
								// success the timer is marked Stopped and the flag is cleared; on
								// failure the flag stays set and the stop is retried on the next
								// pass.
								if(this._timerList[timerIndex].TimerStopRequested)
								{
									if(SetTimer(this._timerList[timerIndex].TimerId, 
										999, 0))
									{
										lock(UPDATE_TIMERS_LOCK)
										{
											this._timerList[timerIndex].CurrentStatus = Timer.TimerStatus.Stopped;
											this._timerList[timerIndex].TimerStopRequested = false;
										}
									}
									else
									{
										log.Warn("SigmaTimerManager::TimerStatusThread() :: Could not stop");
									}
								}
								SigmaTime time = GetTimeNStatus(Convert.ToInt32(this._timerList[timerIndex].TimerId) + 1);
								// A failed query or negative minutes marks the timer as Error once
								// and fires one event; later polls see Error already set and skip
								// it. Only this timer is skipped: the timers after it are still
								// polled in this pass.
								if(time==null || time.Minutes < 0)
								{
									// With IgnoreErrors set, the timer keeps its previous status
									// and fields.
									if(this._timerList[timerIndex].CurrentStatus == Timer.TimerStatus.Error || this._sigmaConfig.IgnoreErrors)
									{
										continue;
									}
									this._timerList[timerIndex].CurrentStatus = Timer.TimerStatus.Error;
									this._timerList[timerIndex].CurrentTime = -1;
									this._timerList[timerIndex].CurrentDelay = -1;
									this._timerList[timerIndex].CurrentCoolDown = -1;
									FireTimerStatusChangeEvent(new TimerStatusChangeEvent(
										this._timerList[timerIndex].TimerId, 
										this._timerList[timerIndex].CurrentStatus,
										this._timerList[timerIndex].CurrentTime, 
										this._timerList[timerIndex].CurrentDelay, 
										this._timerList[timerIndex].CurrentCoolDown
										));
									continue;
								}
								// Minutes are turned into seconds before they are stored, as in
								// SetTimer.
								Timer.TimerStatus status = SigmaTime.ConvertToTimerStatus(time.Status, time.Minutes>0);
								int sendTime = time.Minutes * 60;
								// Fields are rewritten and an event fires only when the decoded
								// status differs from the cached one, so a steady countdown
								// produces no events.
								if(status != this._timerList[timerIndex].CurrentStatus)
								{
									if(status == Timer.TimerStatus.DirtyBed 
										|| status == Timer.TimerStatus.Error)
									{
										// DirtyBed and Error fall into the last branch below,
										// which leaves CurrentTime at -1 and clears the delay and
										// cool-down.
										sendTime = -1;
									}
									lock(UPDATE_TIMERS_LOCK)
									{
										if(status == Timer.TimerStatus.Delay)
										{
											this._timerList[timerIndex].CurrentDelay = sendTime;
										}
										else if(status == Timer.TimerStatus.CoolDown)
										{
											// CoolDown takes the configured cool-down, not the
											// minutes reported by the console.
											this._timerList[timerIndex].CurrentCoolDown = this._sigmaConfig.CoolDownMinutes * 60;
											this._timerList[timerIndex].CurrentDelay = 0;
											this._timerList[timerIndex].CurrentTime = 0;
										}
										else 
										{
											this._timerList[timerIndex].CurrentTime = sendTime;
											this._timerList[timerIndex].CurrentDelay = 0;
											this._timerList[timerIndex].CurrentCoolDown = 0;
										}
										// stopped won't stop once returned to running - so don't change it to running
										if(!(this._timerList[timerIndex].CurrentStatus == Timer.TimerStatus.Stopped && status == Timer.TimerStatus.Running))
										{
											// Ready seen straight after Running becomes Stopped,
											// and the timer stays active. On the next pass Ready
											// differs from Stopped, so the timer becomes Ready and
											// is queued for removal. Each step fires its own
											// event.
											if (status == Timer.TimerStatus.Ready)
											{
												if(this._timerList[timerIndex].CurrentStatus != Timer.TimerStatus.Running)
												{
													toRemove.Add(timerId);
													this._timerList[timerIndex].CurrentStatus = status;
												}
												else
												{
													this._timerList[timerIndex].CurrentStatus = Timer.TimerStatus.Stopped;
												}
											}
											else 
											{
												this._timerList[timerIndex].CurrentStatus = status;
											}
											// When the Stopped-to-Running change is skipped, the
											// time fields above have still been rewritten, but
											// LastUpdated and the status stay as they were and no
											// event fires.
											this._timerList[timerIndex].LastUpdated = System.DateTime.Now;
											FireTimerStatusChangeEvent(new TimerStatusChangeEvent(
												timerId, 
												this._timerList[timerIndex].CurrentStatus,
												this._timerList[timerIndex].CurrentTime, 
												this._timerList[timerIndex].CurrentDelay,
												this._timerList[timerIndex].CurrentCoolDown
												));
										}
									}
								}
							}
							// Each Ready timer leaves both shared tables. StopTimerStatusThread is
							// called once no active timer is left, and the countdown timer is
							// disabled once no times entry is left.
							for(int i = 0; i < toRemove.Count; i++)
							{
								TimerManagerHelper.RemoveFromActiveTimerList((string)toRemove[i]);
								TimerManagerHelper.RemoveFromActiveTimerTimes((string)toRemove[i]);
								log.Debug("SigmaTimerManager::TimerStatusThread() :: Removing Timer " + (string)toRemove[i] + " has reached Ready status");
								if(TimerManagerHelper.ActiveTimerList.Count < 1)
								{
									StopTimerStatusThread();
								}
								if(TimerManagerHelper.ActiveTimerTimes.Count < 1)
								{
									this._countDownTimer.Enabled = false;
								}			
							}
						}
					}
					catch(Exception e)
					{
						log.Error("SigmaTimerManager::TimerStatusThread() :: Error while polling timers", e);
					}
				}
			}
			catch(Exception e)
			{
				log.Error("SigmaTimerManager::TimerStatusThread() :: Error in status thread", e);
			}
			finally
			{
				// Clearing these lets the check in SetTimer see that the thread has stopped and
				// start a new one.
				this._timerStatusThread = null;
				this._timerStatusThreadStopRequest = false;
				this._timerStatusThreadRunning = false;
				log.Debug("SigmaTimerManager::TimerStatusThread() :: Stopped");
			}
		}

		/// <summary>
		/// The bits are tested in a fixed order: 4, then 8, then 2, then 1, and the first bit set
		/// decides the result. Status 6 (4 and 2) gives Delay, 9 (8 and 1) gives PushButtonStart,
		/// and 0 gives None.
		/// </summary>
		protected static SigmaStatus GetSigmaStatus(int status)
		{
			if((status & 4) > 0)
			{
				return SigmaStatus.Delay;
			}
			if((status & 8) > 0)
			{
				return SigmaStatus.PushButtonStart;
			}
			if((status & 2) > 0)
			{
				return SigmaStatus.CleanMode;
			}
			if((status & 1) > 0)
			{
				return SigmaStatus.InFanRunOn;
			}
			return SigmaStatus.None;
		}

		/// <summary>
		/// Takes the three characters before the last one of the reply: one status digit and then
		/// two minute characters. If the last four characters are "4125", the digits are "412",
		/// giving status 4 (Delay) and 12 minutes. Two minute characters such as "-1" parse to a
		/// negative number, which the status thread treats as an error. Non-numeric characters make
		/// the parse fail, and null is returned.
		/// </summary>
		protected static SigmaTime GetSigmaTime(String response)
		{
			if(response == null || response.Trim().Length == 0)
			{
				return null;
			}
			if(response.Length < 4)
			{
				return null;
			}
			SigmaTime time = new SigmaTime();
			int status = -1;
			int minutes = -1;
			string digits = response.Substring((response.Length-4),3);
			try
			{
				status = Convert.ToInt32(digits.Substring(0,1));
				minutes = Convert.ToInt32(digits.Substring(1,2));
			} 
			catch (Exception e) 
			{    
				log.Error("SigmaTimerManager::GetSigmaTime() :: Cannot parse response", e);
				return null;
			}
			time.Minutes = minutes;
			time.Status = GetSigmaStatus(status);
			return time;
		}

		/// <summary>
		/// Reads the same three characters as GetSigmaTime. An empty result means no recognised
		/// error, so a normal reading such as "105" is treated as a valid time. Characters that do
		/// not parse give the range message. Only codes 990, 991, 994, 995 and 998 have their own
		/// text.
		/// </summary>
		protected static string GetTimerError(String response)
		{
			if(response == null || response.Trim().Length == 0)
			{
				return "";
			}
			if(response.Length < 4)
			{
				return "";
			}
			string digits = response.Substring((response.Length-4),3);
			int errorCode = -1;
			try
			{
				errorCode = Convert.ToInt32(digits);
			}
			catch 
			{
				return "Remote Id is not within acceptable range. Console can only accept remotes numbered 01 to 15: " + "Remote Id Returned: " + digits + ".";
			}
			if(errorCode == 990)
			{
				return "Error: Incorrect Timer Id (" + errorCode + ")";
			}
			if(errorCode == 998)
			{
				return "Error: Console Id must always be Zero or Incorrect Password (" + errorCode + ")";
			} 
			if(errorCode == 994)
			{
				return "Error: Group Switch Must Be Zero (" + errorCode + ")";
			}
			if(errorCode == 991)
			{
				return "Error: Missing Pressure (" + errorCode + ")";
			}
			if(errorCode == 995)
			{
				return "Error: Shut Down Timer (" + errorCode + ")";
			}
			return "";
		}
	}
}
