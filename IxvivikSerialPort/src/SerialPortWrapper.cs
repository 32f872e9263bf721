/*
 * Wraps one System.IO.Ports.SerialPort for send-and-receive exchanges. Init closes any earlier
 * port, maps the COMPortParams line settings through Dcb and opens the new port. Send and
 * ReceiveBytes then use that port until Close. The timeouts kept by Init are reused on every read.
 * When no port is open, the send and receive methods return false or null instead of throwing.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace Ixvivik.SerialPort
{
    /// <summary>
    /// One serial port opened with the line settings and timeouts of a COMPortParams. A reply is
    /// read as the bytes that arrive until the line stays quiet for ReadIntervalTimeout, waiting
    /// no longer than ReadTotalTimeoutConstant in all.
    /// </summary>
    public class SerialPortWrapper
    {
        /// <summary>
        /// The line settings of a COMPortParams: parity 'p' is even parity, 'n' none.
        /// </summary>
        public struct Dcb
        {
            public int BaudRate;
            public Parity Parity;
            public int DataBits;
            public StopBits StopBits;

            public Dcb(COMPortParams paramz)
            {
                BaudRate = (int)paramz.BaudRate;
                // Any parity value other than the PARITY constant maps to no parity, so odd, mark
                // and space cannot be chosen.
                Parity = paramz.Parity == COMPortParams.PARITY ? Parity.Even : Parity.None;
                DataBits = paramz.DataBits;
                // Stop bits are cast by number: 1 gives StopBits.One, 2 gives Two and 3 gives
                // OnePointFive.
                StopBits = (StopBits)paramz.StopBits;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(SerialPortWrapper));
        private System.IO.Ports.SerialPort _port = null;
        private COMPortParams.COMtimeouts _timeouts;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Init(string COM, COMPortParams paramz)
        {
            // Closing first lets Init be called again to reopen the port or switch ports without
            // leaving the old handle open.
            Close();
            try
            {
                Dcb dcb = new Dcb(paramz);
                _timeouts = paramz.TimeOuts;
                _port = new System.IO.Ports.SerialPort(COM, dcb.BaudRate, dcb.Parity, dcb.DataBits, dcb.StopBits);
                // Only the write timeout is set here. ReceiveBytes sets the read timeout on each
                // call.
                _port.WriteTimeout = _timeouts.WriteTotalTimeoutConstant;
                _port.Open();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure to build or open the port is logged and returned as false, and the
                // wrapper is left with no port.
                log.Error("Cannot open " + COM, ex);
                _port = null;
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Send(byte[] data)
        {
            if (_port == null || !_port.IsOpen)
                return false;
            _port.Write(data, 0, data.Length);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Send(string data)
        {
            if (_port == null || !_port.IsOpen)
                return false;
            _port.Write(data);
            return true;
        }

        /// <summary>
        /// Null when nothing arrives within ReadTotalTimeoutConstant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReceiveBytes()
        {
            if (_port == null || !_port.IsOpen)
                return null;
            MemoryStream reply = new MemoryStream();
            byte[] buffer = new byte[256];
            Stopwatch watch = Stopwatch.StartNew();
            // The first Read may wait the whole total timeout. After a chunk arrives, the timeout
            // drops to the interval, so a pause longer than the interval ends the reply with a
            // TimeoutException, which is caught as the normal end. Example: with a total of 1000
            // ms and an interval of 50 ms, a reply sent in two bursts 20 ms apart is read whole,
            // and reading stops about 50 ms after the last byte.
            _port.ReadTimeout = _timeouts.ReadTotalTimeoutConstant;
            try
            {
                while (watch.ElapsedMilliseconds < _timeouts.ReadTotalTimeoutConstant)
                {
                    // Read returns at least one byte or throws, so each pass adds data. The loop
                    // test also limits a steady stream to about the total timeout.
                    reply.Write(buffer, 0, _port.Read(buffer, 0, buffer.Length));
                    _port.ReadTimeout = _timeouts.ReadIntervalTimeout;
                }
            }
            catch (TimeoutException)
            {
            }
            // An empty buffer means the first read timed out with nothing received.
            return reply.Length > 0 ? reply.ToArray() : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ReceiveString()
        {
            byte[] data = ReceiveBytes();
            // The bytes are decoded with the port's Encoding, which is ASCII unless it has been
            // changed.
            return data == null ? null : _port.Encoding.GetString(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (_port != null)
            {
                // Clearing the field makes later Send and receive calls return false or null.
                _port.Close();
                _port = null;
            }
        }
    }
}
