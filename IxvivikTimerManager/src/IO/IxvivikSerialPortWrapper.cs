/*
 * Adapts SerialPortWrapper to ISerialPortWrapper. Init disposes any earlier port and builds a
 * fresh one. Send and ReceiveBytes give false or null when there is no port, and also after a
 * failed Init, because the inner wrapper then has no open port.
 */
using Ixvivik.SerialPort;

namespace Ixvivik.TimerManager.IO
{
    /// <summary>
    /// The port through the serial helper library's SerialPortWrapper (the default).
    /// </summary>
    public class IxvivikSerialPortWrapper : ISerialPortWrapper
    {
        private SerialPortWrapper _port = null;

        public bool Init(string COMPort, COMPortParams paramz)
        {
            // Disposing first means a second Init closes the old port before it opens another.
            Dispose();
            _port = new SerialPortWrapper();
            return _port.Init(COMPort, paramz);
        }

        public bool Send(byte[] bytes)
        {
            return _port != null && _port.Send(bytes);
        }

        public byte[] ReceiveBytes()
        {
            return _port == null ? null : _port.ReceiveBytes();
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
