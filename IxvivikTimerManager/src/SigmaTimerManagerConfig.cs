using log4net;
using System;

namespace Ixvivik.TimerManager
{

    /// <summary>
    /// Configuration class for the Sigma timers
    /// </summary>
    public class SigmaTimerManagerConfig : TimerManagerConfig
    {


        /// <summary>
        /// One logger is shared by all instances and is keyed to this type.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(SigmaTimerManagerConfig));


        #region Properties

        /// <summary>
        /// Storage for the Config Items
        /// </summary>
        protected PropertiesConfig _propertiesConfig;

        /// <summary>
        /// Timer type, used as the key prefix into the configuration properties
        /// </summary>
        protected string SIGMATIMER_TYPE;

        #endregion Properties



        #region SigmaTimerSpecific Fields

        /// <summary>
        /// Number of Remotes this belongs to
        /// </summary>
        public int NumberOfRemotes = 0;

        //  - - - - - - - - - - Serial/Portal Settings

        /// <summary>
        /// Unique Machine Identifier Key (Optional). Black labels will have this number on the
        /// outside of the machine. Blue labels (with portals) will have this number listed on
        /// the commiunication card. Note that this number is generally similar to the serial
        /// number and may be a better choice then this unique machine identifier key.
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// Unique machine Identifier for every machine sold in North America. This is on all
        /// black and blue labels and on the communication card.
        /// </summary>
        public string ConsoleId;

        /// <summary>
        /// Required for endusers over RDC and Device Integration. This is the password you will
        /// use to read values and set values. When portal access is deactivated, the dealer (or 
        /// remote service manager) can still access the portal through the dealer id/password but
        /// endusers can't. When portal access is deactivated, all other endusers (or their disti)
        /// get read access but can't write.
        /// </summary>
        public string ConsolePassword;

        /// <summary>
        /// Required for Dealer or Remote Service Manager when accessing machine
        /// settings/options via either web browser, dealer tool or RDC.
        /// </summary>
        public string OptionsPassword;

        /// <summary>
        /// Used in site... Not Used by TimerManager
        /// </summary>
        public string ManualPassword;

        //  - - - - - - - - - - Timer Settings

        /// <summary>
        /// Enables Remote to determine the StartType, 0 = Sigma Induction, 1 = Sigma Gravity.
        /// </summary>
        public int StartType;

        /// <summary>
        /// LockOutMinutes is clamped to 0..99 when the properties are read.
        /// </summary>
        public int LockOutMinutes;

        /// <summary>
        /// ThreadSleepTime is never negative after the properties are read.
        /// </summary>
        public int ThreadSleepTime;

        //  - - - - - - - - - - Control Settings

        public bool AllowStopOnDelay;

        public bool AllowStopOnRunning;

        public bool AllowStopOnPaused;

        public bool AllowStopOnDirtyBed;

        public bool AllowStopOnCoolDown;

        public bool AllowStopOnError;

        public bool AllowTransferOnDelay;

        public bool AllowTransferOnRunning;

        public bool IgnoreErrors;

        /// <summary>
        /// Checks the machine for timers that are running (and not paused) on startup 
        /// and will populate a RecoveredCycle if a timer is found to be running.
        /// </summary>
        public bool RecoverTimers;

        #endregion SigmaTimerSpecific Fields





        #region SigmaTimerSpecific Enum

        /// <summary>
        /// Sigma Timer Configuration Properties
        /// </summary>
        public enum SigmaTimerProperties
        {
            /// <summary>
            /// Each member's name is used as the text after the dot in the property key. For a
            /// timer type "Sigma1" this gives keys such as "Sigma1.ConsoleId". Renaming a member
            /// changes the key read from the store, so existing properties files stop matching.
            /// </summary>
            SerialNumber,
            ConsoleId,
            ConsolePassword,
            OptionsPassword,
            ManualPassword,
            StartType,
            LockOutMinutes,
            CoolDownMinutes,
            DefaultDelay,
            ThreadSleepTime,
            AllowStopOnDelay,
            AllowStopOnRunning,
            AllowStopOnPaused,
            AllowStopOnDirtyBed,
            AllowStopOnCoolDown,
            AllowStopOnError,
            AllowTransferOnDelay,
            AllowTransferOnRunning,
            IgnoreErrors,
            RecoverTimers,
            MinimumMinutes,
            MaximumMinutes
        }

        #endregion SigmaTimerSpecific Enum


        #region Initialization
        /// <summary>
        /// Constructor for the SigmaTimerManager configuration
        /// </summary>
        /// <param name="config">Configuration properties object</param>
        /// <param name="sigmaTimerType">SigmaTimerManager TimerName (key into configuration properties)</param>
        public SigmaTimerManagerConfig(PropertiesConfig config, string sigmaTimerType)
        {
            // FromPropertiesConfig stores its argument in this field and reads from it.
            _propertiesConfig = config;
            SIGMATIMER_TYPE = sigmaTimerType;
            NumberOfRemotes = 0;
            // NumberOfRemotes is not read from the properties and always starts at 0 here.
            if (!FromPropertiesConfig(config))
            {
                // A false result is turned into an exception here, so a constructed object always
                // holds a complete read of the properties. Callers get no partially filled
                // configuration.
                throw new Exception(" SigmaTimerManagerConfig(): FromPropertiesConfig failed");
            }
        }

        #endregion Initialization


        #region Methods

        /// <summary>
        /// Setting the object field values from the 'Sigma' Proprties File
        /// </summary>
        /// <param name="config">Configuration properties object</param>
        /// <returns>True When object initializes, False When Initializing process has an exception or initializing process is unsuccessful</returns>
        public bool FromPropertiesConfig(PropertiesConfig config)
        {

            // Any exception from the store lookups or the checks below is caught, so this method
            // reports failure by returning false and never throws. A missing required key or a
            // value that cannot be parsed ends the reads at that point, and fields assigned before
            // it keep their new values.
            try
            {
                _propertiesConfig = config;
                // Setting Controls
                AllowStopOnCoolDown = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnCoolDown.ToString());
                AllowStopOnDelay = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnDelay.ToString());
                AllowStopOnDirtyBed = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnDirtyBed.ToString());
                AllowStopOnError = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnError.ToString());
                AllowStopOnPaused = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnPaused.ToString());
                AllowStopOnRunning = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowStopOnRunning.ToString());
                AllowTransferOnDelay = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowTransferOnDelay.ToString());
                AllowTransferOnRunning = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.AllowTransferOnRunning.ToString());
                IgnoreErrors = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.IgnoreErrors.ToString());
                RecoverTimers = _propertiesConfig.GetBoolean(SIGMATIMER_TYPE + "." + SigmaTimerProperties.RecoverTimers.ToString());

                // Setting Remote Machine Information
                SerialNumber = _propertiesConfig.GetRequiredProperty(SIGMATIMER_TYPE + "." + SigmaTimerProperties.SerialNumber.ToString());
                // Required keys must be present, but the checks below still accept a value that is
                // only whitespace and store it as an empty string.
                ConsoleId = _propertiesConfig.GetRequiredProperty(SIGMATIMER_TYPE + "." + SigmaTimerProperties.ConsoleId.ToString());
                ConsolePassword = _propertiesConfig.GetRequiredProperty(SIGMATIMER_TYPE + "." + SigmaTimerProperties.ConsolePassword.ToString());
                OptionsPassword = _propertiesConfig.GetRequiredProperty(SIGMATIMER_TYPE + "." + SigmaTimerProperties.OptionsPassword.ToString());
                // ManualPassword is the only identity value read without the required lookup. When
                // it is absent or blank it is later given a default value.
                ManualPassword = _propertiesConfig.GetProperty(SIGMATIMER_TYPE + "." + SigmaTimerProperties.ManualPassword.ToString());


                // Setting Timers
                // Optional
                StartType = _propertiesConfig.GetInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.StartType.ToString());
                // StartType, CoolDownMinutes and the other optional integers come from GetInt.
                // Only LockOutMinutes, DefaultDelay and ThreadSleepTime are range-checked below.
                // StartType, CoolDownMinutes, MinimumMinutes and MaximumMinutes are stored as
                // read.
                LockOutMinutes = _propertiesConfig.GetInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.LockOutMinutes.ToString());
                CoolDownMinutes = _propertiesConfig.GetInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.CoolDownMinutes.ToString());
                DefaultDelay = _propertiesConfig.GetInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.DefaultDelay.ToString());
                ThreadSleepTime = _propertiesConfig.GetInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.ThreadSleepTime.ToString());
                // 'Required Fields'
                MinimumMinutes = _propertiesConfig.GetRequiredInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.MinimumMinutes.ToString());
                // This is the last store lookup. After this line, only the normalising steps below
                // can run.
                MaximumMinutes = _propertiesConfig.GetRequiredInt(SIGMATIMER_TYPE + "." + SigmaTimerProperties.MaximumMinutes.ToString());


                // Checking Initliazation (Req.)

                // SerialNumber
                if (SerialNumber == null || SerialNumber.Trim().Length == 0)
                {
                    // Blank or whitespace-only identity values are stored as an empty string
                    // rather than null, so later code can use them without a null check.
                    SerialNumber = "";
                }

                // ConsoleId
                if (ConsoleId == null || ConsoleId.Trim().Length == 0)
                {
                    ConsoleId = "";
                }

                // ConsolePassword
                if (ConsolePassword == null || ConsolePassword.Trim().Length == 0)
                {
                    ConsolePassword = "";
                }

                // OptionsPassword
                if (OptionsPassword == null || OptionsPassword.Trim().Length == 0)
                {
                    OptionsPassword = "";
                }

                // ManualPassword
                if (ManualPassword == null || ManualPassword.Trim().Length == 0)
                {
                    // Unlike the other passwords, a blank manual password falls back to "0000"
                    // instead of an empty string.
                    ManualPassword = "0000";
                }


                // LockoutMinutes
                if (LockOutMinutes < 0)
                {
                    // LockOutMinutes is kept within 0..99. For example, -5 becomes 0 and 150
                    // becomes 99.
                    LockOutMinutes = 0;
                }
                if (LockOutMinutes > 99)
                {
                    LockOutMinutes = 99;
                }

                // DefaultDelay
                if (DefaultDelay < 0)
                {
                    // DefaultDelay uses the same 0..99 range. For example, 120 becomes 99.
                    DefaultDelay = 0;
                }
                if (DefaultDelay > 99)
                {
                    DefaultDelay = 99;
                }

                // ThreadSleepTime
                if (ThreadSleepTime <= 0) 
                {
                    // ThreadSleepTime is only bounded from below, so negative values become 0 and
                    // there is no upper limit.
                    ThreadSleepTime = 0;
                }

                // Successful Initialization
                return true;
            }
            catch (Exception e)
            {
                // The exception is logged with an empty message, so the exception itself carries
                // the only detail about which key or value failed.
                Logger.Error("", e);
                return false;
            }
        }


        #endregion Methods

    }

}
