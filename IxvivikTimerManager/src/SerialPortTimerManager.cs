/*
 * Provides the shared serial-port plumbing for timer managers that reach their device through a
 * COM port, and leaves the per-port device probe to subclasses. DetectDevice either tries one
 * configured override port or walks the discovered port list, calling the abstract per-port
 * DetectDevice until one succeeds, and calls Stop if none does. Start opens the port through the
 * wrapper chosen at construction, but only once _comPort and _comPortParams have both been set.
 * All request and reply traffic goes through ReadWrite, which sends and then receives under a lock
 * shared by every instance. Stop ends the status thread and disposes the wrapper.
 */
namespace Ixvivik.TimerManager
{
    using log4net;
    using Ixvivik.SerialPort;
    using Ixvivik.SerialPort.SerialPortHelper;
    using Ixvivik.TimerManager.IO;
    using System;
    using System.IO.Ports;
    using System.Runtime.CompilerServices;
    using System.Text;

    public abstract class SerialPortTimerManager : TimerManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SerialPortTimerManager));
        /// <summary>
        /// Static, so it is one lock for all instances and subclasses: a send and its reply on any
        /// manager cannot interleave with another manager's exchange.
        /// </summary>
        private static object lockObject = new object();
        protected static int THREAD_SLEEP_INTERVAL = 0x7d0;
        protected string _comPort = null;
        protected Ixvivik.SerialPort.COMPortParams _comPortParams = null;
        /// <summary>
        /// Set true only by a successful Init and reset by Stop; subclasses read it through IsInit.
        /// </summary>
        private bool isInit = false;
        public const string USE_LEGACY_PORT_DISCOVERY = "TimerManager.UseLegacyPortDiscovery";
        public const string USE_NATIVE_PORT = "TimerManager.UseNativePort";
        /// <summary>
        /// The transport that every send and receive goes through; it is fixed for the object's
        /// lifetime and never replaced after Stop disposes it.
        /// </summary>
        private ISerialPortWrapper _wrapper = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static SerialPortTimerManager()
        {
            // Runs once, before the first use of this type or of any subclass.
            TimerManagerLib.CheckLicense();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal SerialPortTimerManager(PropertiesConfig config) : base(config, true)
        {
            this.isInit = false;
            // UseNativePort selects NativeSerialPortWrapper; when the setting is false,
            // IxvivikSerialPortWrapper is used.
            this._wrapper = !config.GetBoolean("TimerManager.UseNativePort") ? new IxvivikSerialPortWrapper() : new NativeSerialPortWrapper();
        }

        /// <summary>
        /// Returns true only when both arrays are non-null, have the same length and match byte for
        /// byte, so two null arrays compare as unequal.
        /// </summary>
        protected static bool CompareByteArray(byte[] first, byte[] second)
        {
            if ((first != null) && (second != null))
            {
                if (first.Length != second.Length)
                {
                    return false;
                }
                for (int i = 0; i < first.Length; i++)
                {
                    if (first[i] != second[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        protected abstract bool DetectDevice(string COMPort, Ixvivik.SerialPort.COMPortParams paramz);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool DetectDevice()
        {
            bool detected = false;
            // When an override is configured, only that port is probed and the discovered port
            // list is never consulted, even if the probe fails.
            string portOverride = base._config.GetProperty("TimerManager.PortOverride");
            if (!string.IsNullOrEmpty(portOverride))
            {
                logger.Info(string.Format("{0} port override detected. Using [{1}] for testing the sign's communication port.", this.GetTimerType(), portOverride));
                if (this.DetectDevice(portOverride, new Ixvivik.SerialPort.COMPortParams()))
                {
                    detected = true;
                }
            }
            else
            {
                string[] comPorts = this.GetCOMPorts();
                if ((comPorts == null) || (comPorts.Length == 0))
                {
                    logger.Error("No valid COM Ports were detected.");
                }
                else
                {
                    logger.Info(string.Format("{0} checking COM Ports [{1}]", this.GetTimerType(), string.Join(",", comPorts)));
                    // Ports are probed in list order and the scan stops at the first one that
                    // answers, so later ports are never opened.
                    foreach (string comPort in comPorts)
                    {
                        logger.Info(string.Format("{0} checking COM Port [{1}]", this.GetTimerType(), comPort));
                        if (this.DetectDevice(comPort, new Ixvivik.SerialPort.COMPortParams()))
                        {
                            detected = true;
                            break;
                        }
                    }
                }
            }
            if (detected)
            {
                logger.Info(string.Format("{0} device detected.", this.GetTimerType()));
            }
            else
            {
                logger.Error(string.Format("{0} device not detected.  Was unable to establish communication with the device.", this.GetTimerType()));
                // Failed detection also disposes the wrapper and stops the status thread.
                this.Stop();
            }
            return detected;
        }

        public string[] GetCOMPorts()
        {
            // The legacy path tries the CreateFile scan first and falls back to QueryDOSDevice
            // only when that returns null; an empty array is returned as it is.
            if (!base._config.GetBoolean("TimerManager.UseLegacyPortDiscovery"))
            {
                return System.IO.Ports.SerialPort.GetPortNames();
            }
            string[] ports = SerialPortHelper.GetCOMPortsUsingCreateFile();
            if (ports == null)
            {
                ports = SerialPortHelper.GetCOMPortsUsingQueryDOSDevice();
            }
            return ports;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool Init(string COMPort, Ixvivik.SerialPort.COMPortParams paramz)
        {
            try
            {
                // A false result and a thrown exception both end in the same false return; the
                // exception is only logged, and isInit stays unchanged.
                if (this._wrapper.Init(COMPort, paramz))
                {
                    logger.Debug("Successfully opened serial port...");
                    this.isInit = true;
                    return true;
                }
            }
            catch (Exception exception)
            {
                logger.Error("Failed to open COMPort: " + COMPort + ", COMPortParams: " + paramz.GetConnectionString() + " - " + exception.Message);
            }
            logger.Debug("Failed to open serial port");
            return false;
        }

        protected void LogBytes(string prefix, byte[] bytes)
        {
            try
            {
                // Bytes are written as decimal values in brackets, so {2, 65} with prefix "SENT:"
                // logs "SENT:[2][65]".
                if (logger.IsDebugEnabled && (bytes != null))
                {
                    StringBuilder builder = new StringBuilder(0xff);
                    builder.Append(prefix);
                    foreach (byte value in bytes)
                    {
                        builder.Append("[");
                        builder.Append(value);
                        builder.Append("]");
                    }
                    logger.Debug(builder);
                }
            }
            catch
            {
            }
        }

        protected byte[] ReadWrite(string str)
        {
            return this.ReadWrite(str, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected byte[] ReadWrite(string str, Encoding enc)
        {
            if (str == null)
            {
                // A null request yields an empty array here, whereas ReadWriteString returns null
                // for the same input.
                return new byte[0];
            }
            if (enc == null)
            {
                // A null encoding falls back to the platform default encoding.
                enc = Encoding.Default;
            }
            return this.ReadWrite(enc.GetBytes(str));
        }

        protected string ReadWriteString(string str, Encoding enc)
        {
            if (str == null)
            {
                logger.Debug("Bad input string received.");
                return null;
            }
            if (enc == null)
            {
                enc = Encoding.Default;
            }
            byte[] bytes = this.ReadWrite(enc.GetBytes(str));
            if (bytes == null)
            {
                logger.Debug("Bad output string received.");
                return null;
            }
            // The reply is decoded with the same encoding that encoded the request.
            return enc.GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected byte[] ReadWrite(byte[] bytes)
        {
            byte[] bufferBytes;
            // Sending and receiving sit under one lock so each reply is read by the caller that
            // sent the request.
            lock (lockObject)
            {
                if (this._wrapper != null)
                {
                    this.LogBytes("SENT:", bytes);
                    if (!this._wrapper.Send(bytes))
                    {
                        logger.Error("ReadWrite: Failed to write bytes to device.");
                        // A failed send returns null without attempting to receive; the received
                        // bytes are returned unchanged and may themselves be null.
                        return null;
                    }
                    bufferBytes = this._wrapper.ReceiveBytes();
                    this.LogBytes("RECV:", bufferBytes);
                }
                else
                {
                    logger.Error("ReadWrite: SerialPort object reference is null");
                    return null;
                }
            }
            return bufferBytes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Start()
        {
            // Both the port and its parameters must have been set, normally by a subclass during
            // detection. Start then returns whether Init opened the port.
            if ((this._comPort != null) && (this._comPortParams != null))
            {
                logger.Debug("Init serial port...");
                return this.Init(this._comPort, this._comPortParams);
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Stop()
        {
            // The status thread is stopped before the port is disposed; Stop returns true in every
            // case.
            this.StopTimerStatusThread();
            if (this._wrapper != null)
            {
                logger.Debug("Disposing serial port...");
                this._wrapper.Dispose();
                this.isInit = false;
            }
            logger.Info("Serial port is now disposed");
            return true;
        }

        /// <summary>
        /// True from a successful Init until the next Stop.
        /// </summary>
        protected bool IsInit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isInit;
            }
        }
    }
}
