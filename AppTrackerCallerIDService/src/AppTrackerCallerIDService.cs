/*
 * Runs as a hidden tray application that reads caller-ID text from a serial device and broadcasts
 * each caller's number as an XML message over UDP. The constructor sets up logging, the tray menu
 * and the port settings, then Start opens the configured port or probes each port in turn. Text
 * from the port arrives through SerialListener's PropertyChanged event and goes to
 * ProcessCallerIDEvent. That method extracts the number, fills the embedded XML template through
 * CreateMessage and GetCallerIDInfoFromNumber, and sends the result with a UDPHelper. Every piece
 * of received text also restarts a ten-second quiet period, after which the ring timer reopens the
 * port.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using log4net;
using log4net.Config;

using AppTrackerCallerIDService.Listeners;
using AppTrackerCallerIDService.NetworkHelpers;
using AppTrackerCallerIDService.Properties;

namespace AppTrackerCallerIDService
{
  public class AppTrackerCallerIDService : Form
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(AppTrackerCallerIDService));
    private string COMPort = string.Empty;
    private string ConnectionString = string.Empty;
    /// <summary>
    /// Time of the last text from the device; the ring timer compares it with now to detect ten
    /// seconds of quiet.
    /// </summary>
    private DateTime _lastRing = DateTime.Now;
    // Started from the serial port's thread, which has no message loop, so it ticks on the pool.
    private System.Timers.Timer _ringTimer = new System.Timers.Timer();
    public static string LogDirectory = "Logs";

    protected const string TEST_MENU = "Test";
    protected const string OPTIONS_MENU = "Options";
    protected const string EXIT_MENU = "Exit";

    protected const string TELEPHONE_NUMBER = "telephoneNumber";
    protected const string COUNTRY_CODE = "countryCode";
    protected const string COUNTRY_DIAL_PREFIX = "countryDialPrefix";
    protected const string AREA_CODE = "areaCode";
    protected const string LOCAL_NUMBER = "localNumber";
    protected const string IS_MOBILE = "isMobile";

    private NotifyIcon _trayIcon;
    private ContextMenu _trayMenu;
    private UDPHelper _udpHelper;

    /// <summary>
    /// One listener serves the whole form: the Options dialog gets it by reference, and every
    /// reopen is a Dispose followed by Start on this same instance.
    /// </summary>
    SerialListener _sl = new SerialListener
                           {
                             BaudRate = 19200,
                             DataBits = 8,
                             Parity = System.IO.Ports.Parity.None,
                             StopBits = System.IO.Ports.StopBits.One
                           };

    [STAThread]
    private static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new AppTrackerCallerIDService());
    }

    public AppTrackerCallerIDService()
    {
      AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

      // Without this file log4net is not configured here, so the Logger calls produce no output.
      if (File.Exists("log4netcallerId.xml"))
      {
        ConfigureLog4Net(File.ReadAllText("log4netcallerId.xml"));
      }

      _ringTimer.Interval = 10000;
      _ringTimer.Elapsed += _ringTimer_Tick;
      _sl.PropertyChanged += _sl_PropertyChanged;

      _trayMenu = new ContextMenu();

      if(Settings.Default.TestMode)
        _trayMenu.MenuItems.Add(new MenuItem(TEST_MENU, OnClick));

      _trayMenu.MenuItems.Add(new MenuItem(OPTIONS_MENU, OnClick));
      _trayMenu.MenuItems.Add(new MenuItem(EXIT_MENU, OnExit));

      _trayIcon = new NotifyIcon();
      _trayIcon.Text = "CallerID Service";
      _trayIcon.Icon = new Icon(GetAssemblyResourceStream("AppTrackerCallerIDService.Icons.callerID-blank.ico"), 32, 32);
      _trayIcon.ContextMenu = _trayMenu;
      _trayIcon.Visible = true;

      COMPort = Settings.Default.COMPort;
      ConnectionString = Settings.Default.ConnectionString;

      // Runs before Application.Run shows the form, so the port is opened during construction;
      // OnLoad then hides the window.
      Start();
    }

    protected override void OnLoad(EventArgs e)
    {
      Visible = false;
      ShowInTaskbar = false;

      base.OnLoad(e);
    }

    /// <summary>
    /// With a configured port, it opens that port and ignores the result. Otherwise it tries each
    /// port with modem checking on and keeps the first whose Start returns true, which needs text
    /// containing OK within Start's one-second wait. If none answers, COMPort is left as the last
    /// port tried, or empty when no ports exist.
    /// </summary>
    protected void Start()
    {
      try
      {
        if (!string.IsNullOrEmpty(COMPort))
        {
          _sl.Start(COMPort, ConnectionString, true);
        }
        else
        {
          string[] ports = _sl.GetCOMPorts();

          foreach (var port in ports)
          {
            if (_sl.Start(port, ConnectionString, true))
            {
              COMPort = port;
              break;
            }
            else
            {
              COMPort = port;
            }
          }
        }

        Logger.Info("Start() Using COM Port: " + COMPort);
      }
      catch (Exception ex)
      {
        Logger.Error("Start() Exception:" + ex.Message, ex);
      }
    }

    protected void OnExit(Object sender, EventArgs e)
    {
      Logger.Info("OnExit() Called");
      _sl.StopListening();
      Environment.Exit(0);
    }

    private void OnClick(object sender, EventArgs e)
    {
      try
      {
        var menu = (MenuItem)sender;
        if (menu.Text.CompareTo(TEST_MENU) == 0)
        {
          // Feeds a sample caller-ID block through the normal path, so it also starts the ring
          // timer and sends a UDP message before the port is reopened.
          ProcessCallerIDEvent("\r\nMESG = 110101\r\nDATE = 0831\r\nTIME = 1325\r\nNMBR = 0123-4567899");
          _sl.Dispose();
          _sl.Start(COMPort, ConnectionString, true);
        }

        if (menu.Text.CompareTo(OPTIONS_MENU) == 0)
        {
          // The dialog may change the port and connection string; afterwards its values are saved
          // and the port is reopened with modem checking off.
          var devOptions = new DeviceOptions(ref _sl, this);
          devOptions.ShowDialog(this);

          COMPort = devOptions.COMPort;
          ConnectionString = devOptions.ConnectionString;

          Settings.Default.ConnectionString = ConnectionString;
          Settings.Default.COMPort = COMPort;
          Settings.Default.DeviceName = devOptions.DeviceName;
          Settings.Default.Save();

          _sl.Dispose();
          _sl.Start(COMPort, ConnectionString, false);
        }
      }
      catch (Exception ex)
      {
        Logger.Error("OnClick() Exception: " + ex.Message, ex);
      }
    }

    private void ShowBalloonPopup(string data)
    {
      if (Settings.Default.TestMode)
      {
        _trayIcon.BalloonTipText = data;
        _trayIcon.ShowBalloonTip(2000);
      }
    }

    protected void _sl_PropertyChanged(object sender, EventArgs e)
    {
      string data = ((SerialListenerEventArgs) e).Data;
      Logger.Debug("Data Received [" + data + "]");

      ProcessCallerIDEvent(data);
    }

    /// <summary>
    /// Runs on a pool thread every ten seconds after device text. Once ten seconds pass with no new
    /// text, it reopens the port and stops itself until the next text. Example: text at second 0
    /// and second 4 gives a tick at 10 that sees 6 seconds and waits, then a tick at 20 that sees
    /// 16 and reopens.
    /// </summary>
    protected void _ringTimer_Tick(object sender, EventArgs e)
    {
      if (DateTime.Now.Subtract(_lastRing).TotalSeconds >= 10)
      {
        _sl.Dispose();
        _sl.Start(COMPort, ConnectionString, true);
        _ringTimer.Stop();
      }
    }

    public void ProcessCallerIDEvent(string eventData)
    {
      try
      {
        // we have received data from the modem
        _lastRing = DateTime.Now;
        // Any text, not only caller-ID blocks, resets the quiet period.
        if (!_ringTimer.Enabled)
        {
          _ringTimer.Start();
        }

        // we know we only want to detect if we receive the NMBR data
        if (eventData.Trim().ToLower().IndexOf("nmbr") >= 0)
        {
          // Set by the first of three methods that succeeds; if all fail, the exception reaches
          // the outer catch and nothing is sent.
          string number;
          // Matches an optional bracketed 3 to 5 digits, 3 or 4 more, then 3 to 5, with optional
          // dashes or spaces. For example, "0123-4567899" matches as "0123-4567899".
          var regExp = @"\(?\d{3,5}\)?-? *\d{3,4}-? *-?\d{3,5}";
          try
          {
            var rx = new System.Text.RegularExpressions.Regex(regExp);
            var match = rx.Match(eventData);
            // No match goes on to the older ways below.
            if (!match.Success)
              throw new FormatException("No number matches " + regExp);
            number = match.Value;
          }
          catch (Exception ex)
          {

            Logger.Debug("Regex  retrival failed trying old method");

            try
            {
              // The second method reads the value after '=' on the fifth carriage-return segment.
              // For the Test block that segment is "\nNMBR = 0123-4567899", which yields
              // 0123-4567899.
              number = eventData.Split('\r')[4].Trim(' ', '\n').Split('=')[1].Trim();
            }
            catch (Exception nex)
            {

              Logger.Debug("Old method of number retrival failed trying new method");

              try
              {
                // The third method takes the text after the last '='; with no '=' the index is -1
                // and Substring throws.
                number = eventData.Substring(eventData.LastIndexOf('=')).Trim().Substring(1);
              }
              catch (Exception nnex)
              {
                Logger.Debug("Phone number extraction failed");
                // Rethrows the second method's exception, which the outer catch logs.
                throw nex;
              }
            }
          }

          Settings.Default.LastNumber = number;
          Settings.Default.LastCallTime = DateTime.Now.ToString();

          // With no port configured, the port found at start stays in use.
          if (!string.IsNullOrEmpty(Settings.Default.COMPort))
            COMPort = Settings.Default.COMPort;
          ConnectionString = Settings.Default.ConnectionString;

          ShowBalloonPopup(number);

          // The initializer runs after UDPHelper's parameterless constructor, which therefore sees
          // both ports as zero. SendMessage then targets InboundPort, the UDPPort setting.
          _udpHelper = new UDPHelper
                         {
                           InboundPort = Settings.Default.UDPPort,
                           OutboundPort = 614
                         };

          Logger.Info("Call received " + number);

          _udpHelper.SendMessage(CreateMessage("Line1", number));
        }
        else if (eventData.Split('\r')[2].Trim(' ', '\n').Equals("OK"))
        {
          Logger.Info("Modem response OK on: " + COMPort);
        }
      }
      catch (Exception ex)
      {
        Logger.Error("ProcessCallerIDEvent() Exception: " + ex.Message, ex);
      }
    }

    /// <summary>
    /// Rebuilds the embedded template as text, keeping element names, text and CDATA. Attributes,
    /// comments, whitespace nodes and the XML declaration are dropped. Each {{...}} placeholder is
    /// then replaced with the inserted values as they are.
    /// </summary>
    private string CreateMessage(string deviceId, string rawNumber)
    {
      var sb = new StringBuilder();

      XmlTextReader r = new XmlTextReader(GetAssemblyResourceStream("AppTrackerCallerIDService.CallerIDTemplate.xml"));

      // Parsed before the template is read; a number shorter than four characters throws here.
      Dictionary<string,string> parsedCallerIDData = GetCallerIDInfoFromNumber(rawNumber, Settings.Default.CountryCode);

      while (r.Read())
      {
        switch (r.NodeType)
        {
          case XmlNodeType.Element:
            sb.Append("<" + r.Name + ">");
            break;

          case XmlNodeType.Text:
            sb.Append(r.Value);
            break;

          case XmlNodeType.CDATA:
            sb.Append(r.Value);
            break;

          case XmlNodeType.EndElement:
            sb.Append("</" + r.Name + ">");
            break;

          case XmlNodeType.Attribute:
            break;
        }
      }

      r.Close();

      sb.Replace("{{DeviceId}}", deviceId);
      sb.Replace("{{RawNumber}}", rawNumber);
      sb.Replace("{{TelephoneNumber}}", parsedCallerIDData[TELEPHONE_NUMBER]);
      sb.Replace("{{CountryCode}}", parsedCallerIDData[COUNTRY_CODE]);
      sb.Replace("{{CountryDialPrefix}}", parsedCallerIDData[COUNTRY_DIAL_PREFIX]);
      sb.Replace("{{AreaCode}}", parsedCallerIDData[AREA_CODE]);
      sb.Replace("{{LocalNumber}}", parsedCallerIDData[LOCAL_NUMBER]);
      sb.Replace("{{IsMobileNumber}}", parsedCallerIDData[IS_MOBILE]);

      return sb.ToString();
    }

    protected Stream GetAssemblyResourceStream(string filename)
    {
      return Assembly.GetExecutingAssembly().GetManifestResourceStream(filename);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppTrackerCallerIDService));
      this.SuspendLayout();
      this.ClientSize = new System.Drawing.Size(284, 262);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "CallerIDService";
      this.ResumeLayout(false);
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
      Exception ex = (Exception)args.ExceptionObject;
      Logger.Fatal("Unhandled Exception: " + ex.Message, ex);
    }
    #region Logging
    /// <summary>
    /// Replaces the ##LOGDIR## token in the log4net XML text, then configures log4net from an
    /// in-memory stream. With AppConfig.ini, the token becomes the ini DataDirectory plus /Logs/,
    /// using forward slashes; without it, the token becomes Logs. The directory is created
    /// beforehand.
    /// </summary>
    private void ConfigureLog4Net(string logFile)
    {
      if (File.Exists(Environment.CurrentDirectory + "/AppConfig.ini"))
      {
        LogDirectory = CallerIDIniHelper.ReadIniValue(Environment.CurrentDirectory + "/AppConfig.ini", "Directories", "DataDirectory") + "/Logs/";
        logFile = logFile.Replace("##LOGDIR##", LogDirectory.Replace("\\", "/"));
      }
      else
      {
        logFile = logFile.Replace("##LOGDIR##", "Logs");
      }

      if (!Directory.Exists(LogDirectory))
      {
        Directory.CreateDirectory(LogDirectory);
      }

      XmlConfigurator.Configure(new MemoryStream(Encoding.UTF8.GetBytes(logFile)));
    }
    #endregion

    /// <summary>
    /// Splits the number by position: the first four characters are the area code, and the rest,
    /// without dashes and spaces, is the local number. Example: 0123-4567899 gives 01234567899,
    /// area code 0123, local number 4567899 and mobile false. A number starting 07 is marked
    /// mobile, and only the code UK yields the dial prefix 44.
    /// </summary>
    private Dictionary<string, string> GetCallerIDInfoFromNumber(string rawNumber, string countryCode)
    {
      var countryPrefix = "";

      if (countryCode.Equals("UK"))
      {
        // UK
        // should be fixed or mobile number 0dddd-dddddd or 07ddd-dddddd
        countryPrefix = "44";
      }

      var isMobileNumber = "false";
      if (rawNumber.StartsWith("07"))
      {
        isMobileNumber = "true";
      }

      return new Dictionary<string, string>
                   {
                     {TELEPHONE_NUMBER,rawNumber.Replace("-","").Replace(" ","")},
                     {COUNTRY_CODE,Settings.Default.CountryCode},
                     {COUNTRY_DIAL_PREFIX,countryPrefix},
                     {AREA_CODE,rawNumber.Remove(4)},
                     {LOCAL_NUMBER,rawNumber.Remove(0,4).Replace("-","").Replace(" ","")},
                     {IS_MOBILE, isMobileNumber}
                   };

    }
  }
}
