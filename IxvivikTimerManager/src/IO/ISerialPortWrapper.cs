using System;
using Ixvivik.SerialPort;

namespace Ixvivik.TimerManager.IO
{
    /// <summary>
    /// The serial port a SerialPortTimerManager talks through. Send is false on a closed port,
    /// ReceiveBytes gives one whole reply or null when the device is silent, and Init opens the
    /// port again after Dispose.
    /// </summary>
    public interface ISerialPortWrapper : IDisposable
    {
        bool Init(string COMPort, COMPortParams paramz);
        bool Send(byte[] bytes);
        byte[] ReceiveBytes();
    }
}
