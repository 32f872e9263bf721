/*
 * Loads settings for one named timer type from a PropertiesConfig into public fields. Every key is
 * built as the type string, a dot and an enum member name. The constructor sets that type string
 * first, then calls FromPropertiesConfig and throws if loading fails. After reading, blank strings
 * become "" and a few numeric values are clamped.
 */
using System;
using log4net;

namespace Ixvivik.TimerManager
{
    public class CaliberTimerManagerConfig : TimerManagerConfig
    {

        /// <summary>
        /// Each member's name is the suffix of one key read in FromPropertiesConfig, because
        /// concatenating an enum with a string uses its name. Renaming a member changes which key
        /// is looked up.
        /// </summary>
        public enum CaliberTimerProperties
        {
            SerialNumber,
            RegistrationNumber,
            ConsolePassword,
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
            MinimumMinutes,
            MaximumMinutes,
            NumberOfRemotes,
            };

        protected static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(CaliberTimerManagerConfig));
        /// <summary>
        /// Holds the config most recently passed to the constructor or FromPropertiesConfig; all
        /// reads go through this field.
        /// </summary>
        protected PropertiesConfig _propertiesConfig;

        #region Configuration Data
        /// <summary>
        /// Prefix for every key. With "Caliber" the serial number is read from
        /// "Caliber.SerialNumber".
        /// </summary>
        protected string CALIBERTIMER_TYPE;
        public int NumberOfRemotes;
        public string SerialNumber;
        public string RegistrationNumber;
        public string ConsolePassword;
        public int StartType;
        public int LockOutMinutes;
        public int ThreadSleepTime;
        public bool AllowStopOnDelay;
        public bool AllowStopOnRunning;
        public bool AllowStopOnPaused;
        public bool AllowStopOnDirtyBed;
        public bool AllowStopOnCoolDown;
        public bool AllowStopOnError;
        public bool AllowTransferOnDelay;
        public bool AllowTransferOnRunning;
        #endregion

        public CaliberTimerManagerConfig(PropertiesConfig config, string caliberTimerType)
            : base()
        {
            _propertiesConfig = config;
            // This must run before the load below. A null prefix concatenates as empty, so keys
            // would become ".SerialNumber" and similar.
            CALIBERTIMER_TYPE = caliberTimerType;
            NumberOfRemotes = 0;
            // An object is only returned if every read succeeded, since any failure here throws.
            if (FromPropertiesConfig(config) == false)
            {
                throw new Exception("Error reading PropertiesConfig");
            }
        }


        /// <summary>
        /// Returns false and logs on any read failure, leaving fields read before the failure set;
        /// the constructor turns false into an exception. The config parameter is stored in
        /// _propertiesConfig and read from there.
        /// </summary>
        public  bool FromPropertiesConfig(PropertiesConfig config)
        {
            try
            {
                _propertiesConfig = config;
                // Reads run in this order: booleans, then strings, then integers. A failure
                // partway leaves earlier fields set and later ones at their previous values.
                AllowStopOnCoolDown = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnCoolDown); 
                AllowStopOnDelay = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnDelay); 
                AllowStopOnDirtyBed = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnDirtyBed); 
                AllowStopOnError = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnError); 
                AllowStopOnPaused = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnPaused); 
                AllowStopOnRunning = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowStopOnRunning); 
                AllowTransferOnDelay = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowTransferOnDelay); 
                AllowTransferOnRunning = _propertiesConfig.GetBoolean(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.AllowTransferOnRunning); 

                SerialNumber = _propertiesConfig.GetRequiredProperty(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.SerialNumber);
                RegistrationNumber = _propertiesConfig.GetRequiredProperty(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.RegistrationNumber);
                ConsolePassword = _propertiesConfig.GetRequiredProperty(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.ConsolePassword);

                StartType = _propertiesConfig.GetInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.StartType);
                LockOutMinutes = _propertiesConfig.GetInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.LockOutMinutes);
                CoolDownMinutes = _propertiesConfig.GetInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.CoolDownMinutes);
                DefaultDelay = _propertiesConfig.GetInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.DefaultDelay);
                ThreadSleepTime = _propertiesConfig.GetInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.ThreadSleepTime);
                MinimumMinutes = _propertiesConfig.GetRequiredInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.MinimumMinutes);
                MaximumMinutes = _propertiesConfig.GetRequiredInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.MaximumMinutes);
                NumberOfRemotes = _propertiesConfig.GetRequiredInt(CALIBERTIMER_TYPE + "." + CaliberTimerProperties.NumberOfRemotes);

                // if any are still null, convert to ""
                if (SerialNumber == null || SerialNumber.Trim().Length == 0)
                    SerialNumber = "";
                if (RegistrationNumber == null || RegistrationNumber.Trim().Length == 0)
                    RegistrationNumber = "";
                if (ConsolePassword == null || ConsolePassword.Trim().Length == 0)
                    ConsolePassword = "";

                // Enforce min and max values for the configured times
                if (LockOutMinutes < 0){
                    LockOutMinutes = 0;
                }
                if (LockOutMinutes > 99){
                    LockOutMinutes = 99;
                }
                // Clamps DefaultDelay to the same 0 to 99 range as LockOutMinutes.
                if (DefaultDelay < 0){
                    DefaultDelay = 0;
                }
                if (DefaultDelay > 99){
                    DefaultDelay = 99;
                }
                // Only a lower bound applies here, so -10 becomes 0 while 5000 stays 5000. The
                // value 0 itself passes the test and is rewritten as 0.
                if (ThreadSleepTime <= 0)
                {
                    ThreadSleepTime = 0;
                }

                return true;
            }
            catch (Exception e)
            {
                // The exception is logged rather than rethrown, so the caller only sees a false
                // return. The constructor turns that into a generic exception that does not carry
                // this one.
                Logger.Error("Error reading Properties File", e);
                return false;
            }
        }
    }
}
