/*
 * Opens a serial port, sends the device an initialization command and raises PropertyChanged with
 * SerialListenerEventArgs for everything read. Reads come from the port's DataReceived event, or
 * on Mono from a background thread that polls the open port. Received text containing OK marks the
 * device as a modem, and Start waits one second so that answer can arrive before it reports.
 * Dispose drops the port, so Start must run again to resume reading.
 */
using System;
using System.IO.Ports;
using System.Threading;
using log4net;

namespace AppTrackerCallerIDService.Listeners
{
  #region Event Args Definition
  public class SerialListenerEventArgs : EventArgs
  {
    public string Data;

    public SerialListenerEventArgs(string data)
    {
      Data = data;
    }
  }
  #endregion

  /// <summary>
  /// This class handles all com port activity.
  /// </summary>
  public class SerialListener:IDisposable
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(SerialListener));
    private string _comPort = string.Empty;
    private string _number = string.Empty;
    private string _data = string.Empty;
    private SerialPort _serialPort;
    private bool _isModem = false;

    public int BaudRate { get; set; }
    public Parity Parity { get; set; }
    public int DataBits { get; set; }
    public StopBits StopBits { get; set; }

    public event EventHandler PropertyChanged;

    public string Data
    {
      get
      {
        return _data;
      }

      set
      {
        _data = value;
        // Raises the event on every set, even when the value has not changed. It throws when there
        // are no subscribers, and HandleReceivedData catches and logs that.
        PropertyChanged(this, new SerialListenerEventArgs(_data));
      }
    }

    public string[] GetCOMPorts()
    {
      return SerialPort.GetPortNames();
    }

    /// <summary>
    /// Returns true only when CheckModem is set and text containing OK arrived during the wait. An
    /// empty connection string returns false without opening, and any open or write error is logged
    /// and returns false.
    /// </summary>
    public bool Start(string COMPort, string ConnectionString, bool CheckModem)
    {
      if (ConnectionString == "")
        return false;

      try
      {
        // Reset before opening so an earlier answer cannot count for this port.
        _isModem = false;

        _serialPort = new SerialPort(COMPort, BaudRate, Parity, DataBits, StopBits);
        _serialPort.Handshake = Handshake.None;
        _serialPort.ReadTimeout = 500;
        _serialPort.WriteTimeout = 500;

        _serialPort.Open();

        if(!_serialPort.IsOpen) _serialPort.Open();

        _serialPort.DataReceived += sp_DataReceived;
        // Mono never raises DataReceived, so there the open port is polled instead.
        if (Type.GetType("Mono.Runtime") != null)
          new Thread(PollPort) { IsBackground = true }.Start(_serialPort);
        _comPort = COMPort;

        // now send the activation string to the com port
        _serialPort.Write("&F");
        // "&F" has no line end, so the device receives it joined to the front of the connection
        // string; TrimEnd leaves a single carriage return ending that line.
        _serialPort.Write(ConnectionString.TrimEnd() + "\r");

        Logger.Info("Start() Acknowledgement sent to device on " + COMPort);

        Thread.Sleep(1000);
        
      }
      catch (Exception ex)
      {
        Logger.Error("Start() COM Port error: " + ex.Message, ex);
        return false;
      }

      if (CheckModem)
        return _isModem;
      else
        return false;
    }

    private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      // Lets more of a multi-line message arrive so ReadExisting returns it in one piece rather
      // than over several events.
      Thread.Sleep(500);
      HandleReceivedData(_serialPort.ReadExisting());
    }

    private void PollPort(object port)
    {
      var serialPort = (SerialPort)port;
      try
      {
        while (serialPort.IsOpen)
        {
          if (serialPort.BytesToRead > 0)
            sp_DataReceived(serialPort, null);
          Thread.Sleep(100);
        }
      }
      catch (Exception ex)
      {
        // The port was closed while it was being read.
        Logger.Debug("PollPort() stopped: " + ex.Message);
      }
    }

    private void HandleReceivedData(string data)
    {
      try
      {
        // Matches OK anywhere in the text, in any letter case.
        if (data.ToUpper().Contains("OK"))
        {
          _isModem = true;
        }

        Logger.Debug("Data received from device COM: " + _comPort + " Data [" + data + "]");
        Data = data;
      }
      catch (Exception ex)
      {
        Logger.Error("Incorrect data format received. Exception " + ex.Message + " Data [" + data + "]");
        return;
      }
    }

    public void StopListening()
    {
      if(_serialPort != null)
        _serialPort.Close();
    }

    /// <summary>
    /// Clears both buffers before closing; the reference is set to null even when closing fails.
    /// </summary>
    public void Dispose()
    {
      try
      {
        if (_serialPort != null && _serialPort.IsOpen)
        {
          _serialPort.DiscardInBuffer();
          _serialPort.DiscardOutBuffer();
          _serialPort.Close();
        }
      }
      catch (Exception ex)
      {
        Logger.Error("Dispose() Exception: " + ex.Message);
      }
      finally
      {
        _serialPort = null;
      }
    }
  }
}
