/*
 * Loads one timer type's settings from a PropertiesConfig into public fields, where every key is
 * the timer type plus a dot plus a TxTimerProperties name. The constructor stores the config
 * source and the type prefix, then calls FromPropertiesConfig, which reads each key, forces
 * out-of-range values back into fixed bounds, and reports success. A load failure in the
 * constructor becomes an exception, so a constructed object has passed at least one full load.
 */
using System;
using log4net;

namespace Ixvivik.TimerManager
{
    public class TMaxTimerManagerConfig : TimerManagerConfig
    {
        #region Enumerations        
        /// <summary>
        /// Each member's name, via ToString, is the key suffix after the type prefix, so renaming a
        /// member changes which key is read.
        /// </summary>
        public enum TxTimerProperties
        {
            ManualLockout,
            DirtyBed,
            BleepMode,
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
            SkipSetConfig
        }
        #endregion

        #region members
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(TMaxTimerManagerConfig));
        protected PropertiesConfig _propertiesConfig;
        /// <summary>
        /// Key prefix for every lookup; with a type of "T", DirtyBed is read from "T.DirtyBed".
        /// </summary>
        protected string TXTIMER_TYPE;

        public int ManualLockout;
        public int DirtyBed;
        public int BleepMode;

        public int ThreadSleepTime;

        public bool AllowStopOnDelay;
        public bool AllowStopOnRunning;
        public bool AllowStopOnPaused;
        public bool AllowStopOnDirtyBed;
        public bool AllowStopOnCoolDown;
        public bool AllowStopOnError;
        public bool AllowTransferOnDelay;
        public bool AllowTransferOnRunning;
        public bool SkipSetConfig;
        #endregion

        #region constructors & destructors
        public TMaxTimerManagerConfig(PropertiesConfig config, string txTimerType)
        {
            // Both fields must be set before the load, because FromPropertiesConfig reads through
            // _propertiesConfig and TXTIMER_TYPE rather than through its argument.
            _propertiesConfig = config;
            TXTIMER_TYPE = txTimerType;

            if (!this.FromPropertiesConfig(config))
            {
                throw new Exception("error loading config");
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns true only when every lookup completes; the config argument is not used for the
        /// reads, so a reload takes values from the stored _propertiesConfig.
        /// </summary>
        public bool FromPropertiesConfig(PropertiesConfig config)
        {
            try {
                AllowStopOnCoolDown = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnCoolDown.ToString() );
                AllowStopOnDelay = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnDelay.ToString() );
                AllowStopOnDirtyBed = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnDirtyBed.ToString() );
                AllowStopOnError = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnError.ToString() );
                AllowStopOnPaused = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnPaused.ToString() );
                AllowStopOnRunning = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowStopOnRunning.ToString() );
                AllowTransferOnDelay = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.AllowTransferOnDelay.ToString() );
                AllowTransferOnRunning = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "."+ TxTimerProperties.AllowTransferOnRunning.ToString() );
                SkipSetConfig = _propertiesConfig.GetBoolean( TXTIMER_TYPE + "." + TxTimerProperties.SkipSetConfig.ToString() );
                DirtyBed = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.DirtyBed.ToString() );
                BleepMode = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.BleepMode.ToString() );
                CoolDownMinutes = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.CoolDownMinutes.ToString() );
                ManualLockout = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.ManualLockout.ToString() );
                DefaultDelay = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.DefaultDelay.ToString() );
                ThreadSleepTime = _propertiesConfig.GetInt( TXTIMER_TYPE + "." + TxTimerProperties.ThreadSleepTime.ToString() );
                // The two minute limits use GetRequiredInt while the other integers use GetInt;
                // neither limit is range-checked here or compared with the other.
                MinimumMinutes = _propertiesConfig.GetRequiredInt( TXTIMER_TYPE + "."+ TxTimerProperties.MinimumMinutes.ToString() );
                MaximumMinutes = _propertiesConfig.GetRequiredInt( TXTIMER_TYPE + "." + TxTimerProperties.MaximumMinutes.ToString()  );

                // For these 0/1 flags, any other value becomes 0, not the nearest bound: 2 becomes
                // 0, not 1.
                if( DirtyBed < 0 || DirtyBed > 1 ) { DirtyBed = 0; }
                if( BleepMode < 0 || BleepMode > 1 ) { BleepMode = 0; }
                // CoolDownMinutes and DefaultDelay are clamped to 0..10, so 15 becomes 10 and -3
                // becomes 0.
                if( CoolDownMinutes < 0 ) { CoolDownMinutes = 0; }
                if( CoolDownMinutes > 10 ) { CoolDownMinutes = 10; }
                if( ManualLockout < 0 || ManualLockout > 1 ) { ManualLockout = 0; }
                if( DefaultDelay < 0 ) { DefaultDelay = 0; }
                if( DefaultDelay > 10 ) { DefaultDelay = 10; }
                // Any negative sleep time becomes 0; positive values have no upper bound.
                if( ThreadSleepTime <= 0 ) { ThreadSleepTime = 0; }

                return true;
            }
            catch( Exception e ) {
                // Any exception from a lookup ends the load here, leaving earlier fields already
                // assigned and later ones at their previous values.
                Logger.Error( "exception encountered", e );
                return false;
            }
        }
        #endregion
    }
}
