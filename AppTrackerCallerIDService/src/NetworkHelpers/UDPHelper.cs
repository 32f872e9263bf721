using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;

namespace AppTrackerCallerIDService.NetworkHelpers
{
  class UDPHelper : IDisposable
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(UDPHelper));

    private UdpClient _udpReceive;
    private UdpClient _udpSend; 

    private int _outboundPort;
    private int _inboundPort;
    public int InboundPort
    {
      get { return _inboundPort; }
      set { _inboundPort = value; }
    }
    public int OutboundPort
    {
      get { return _outboundPort; }
      set { _outboundPort = value; }
    }

    public UDPHelper()
    {
      // Always true here, since both ports are still 0 before the initializer sets them. So the
      // send socket binds an ephemeral port and the receiver listens on port 0.
      if(_outboundPort == 0 || _inboundPort == 0)
      {
        _udpSend = new UdpClient(_outboundPort);
        StartReceiving();
      }
    }

    public UDPHelper(int port)
    {
      _inboundPort = port;
      StartReceiving();
    }

    private void StartReceiving()
    {
      _udpReceive = new UdpClient(_inboundPort);
      Thread receiveThread = new Thread(ReceiveThread);
      receiveThread.Start();
    }

    /// <summary>
    /// Receives until the socket closes. Incoming data is decoded and then discarded.
    /// </summary>
    private void ReceiveThread()
    {
      try
      {
        IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, _inboundPort);
        while (true)
        {
          // Blocks until a message returns on this socket from a remote host.
          Byte[] receiveBytes = _udpReceive.Receive(ref ipEndPoint);

          String returnData = Encoding.ASCII.GetString(receiveBytes);
        }
      }
      catch (SocketException ex)
      {
        // Want to ignore this since we will be blocking on receive and shutting down udp causes this exception to be raised
        Logger.Error("Socket exception occured receiving message", ex);
      }
    }

    public void SendMessage(string message)
    {
      try
      {
          // Sends to the UDPTargetAddress setting (by default a broadcast to every host on the local
          // segment). It uses InboundPort as the destination; OutboundPort is never used when sending.
          _udpSend.Connect(Properties.Settings.Default.UDPTargetAddress, _inboundPort);
          Byte[] sendBytes = Encoding.ASCII.GetBytes(message);
          _udpSend.Send(sendBytes, sendBytes.Length);
          Logger.Debug("UDP message sent: " + message);
      }
      catch (Exception e)
      {
        Logger.Error("UDP SendMessage error " + e);
      }
    }

    public void Dispose()
    {
      _udpSend?.Close();
      _udpReceive.Close();
    }

    private string GetSubnet()
    {
      StringBuilder subNetworkFull = new StringBuilder();

      foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
      {
        if (adapter.OperationalStatus == OperationalStatus.Up)
        {
          foreach (GatewayIPAddressInformation gateway in adapter.GetIPProperties().GatewayAddresses)
          {
            var parts = gateway.Address.ToString().Split('.');
            parts[3] = "255";
            for (int i = 0; i < parts.Length - 1; i++ )
            {
              subNetworkFull.Append(parts[i] + ".");
            }

            subNetworkFull.Append(parts[3]);

            Logger.Debug("Using SUBNET: " + subNetworkFull.ToString());
            return subNetworkFull.ToString();
          }
        }
      }
      return "255.255.255.255";
    }
  }
}
