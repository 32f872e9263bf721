/*
 * Uses System.IO.Ports directly. Init opens the port with the line settings and write timeout,
 * stores the total read timeout on the port and keeps the interval in a field. ReceiveBytes reads
 * one reply and Dispose closes the port. Init lets a failure to open the port throw instead of
 * returning false.
 */
using System;
using System.Collections.Generic;
using Ixvivik.SerialPort;

namespace Ixvivik.TimerManager.IO
{
    /// <summary>
    /// The port straight through System.IO.Ports (TimerManager.UseNativePort). A reply is what
    /// arrives within the total read timeout, ended by a pause of the interval timeout.
    /// </summary>
    public class NativeSerialPortWrapper : ISerialPortWrapper
    {
        private System.IO.Ports.SerialPort _port = null;
        /// <summary>
        /// Milliseconds slept between checks of the receive buffer. A pause longer than this ends a
        /// reply.
        /// </summary>
        private int _interval;

        public bool Init(string COMPort, COMPortParams paramz)
        {
            Dispose();
            SerialPortWrapper.Dcb dcb = new SerialPortWrapper.Dcb(paramz);
            _port = new System.IO.Ports.SerialPort(COMPort, dcb.BaudRate, dcb.Parity, dcb.DataBits, dcb.StopBits);
            // The total timeout becomes the port's ReadTimeout, so it limits how long the first
            // ReadByte waits.
            _port.ReadTimeout = paramz.TimeOuts.ReadTotalTimeoutConstant;
            _port.WriteTimeout = paramz.TimeOuts.WriteTotalTimeoutConstant;
            _port.Open();
            _interval = paramz.TimeOuts.ReadIntervalTimeout;
            return true;
        }

        public bool Send(byte[] bytes)
        {
            if (_port == null || !_port.IsOpen)
                return false;
            _port.Write(bytes, 0, bytes.Length);
            return true;
        }

        public byte[] ReceiveBytes()
        {
            if (_port == null || !_port.IsOpen)
                return null;
            List<byte> reply = new List<byte>();
            try
            {
                // The first byte may take the whole read timeout; later ones must follow within
                // the interval.
                reply.Add((byte)_port.ReadByte());
                // After the first byte arrives, the rest of the reply is collected for at most one
                // more ReadTimeout.
                DateTime end = DateTime.Now.AddMilliseconds(_port.ReadTimeout);
                // Each pass reads everything already received, sleeps for one interval and stops
                // if nothing new came. Example: with a 20 ms interval, bytes arriving every 5 ms
                // keep the loop going, and a 30 ms gap ends it.
                while (DateTime.Now < end)
                {
                    while (_port.BytesToRead > 0)
                        reply.Add((byte)_port.ReadByte());
                    System.Threading.Thread.Sleep(_interval);
                    if (_port.BytesToRead == 0)
                        break;
                }
            }
            catch (TimeoutException)
            {
                // Only the first ReadByte can time out, because later reads run only while
                // BytesToRead is above zero. Silence therefore gives null.
                return null;
            }
            return reply.ToArray();
        }

        public void Dispose()
        {
            if (_port != null)
            {
                _port.Close();
                _port = null;
            }
        }
    }
}
