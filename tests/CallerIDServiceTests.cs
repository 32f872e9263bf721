/*
 * Drives the caller-ID service end to end: a SerialDevice acting as a modem reads numbers appended
 * to a file, the service turns each call into a datagram, and a UdpClient on the loopback address
 * receives it for the assertions. CallerIDLine holds that setup for the whole test class and
 * points the service's settings at it. Each test that creates a service sets the port and init
 * string first and closes the service in finally through Close, which disposes its private parts
 * by reflection. Settings.Default is shared state, so a test that reloads it must call
 * PointAtReceiver again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AppTrackerCallerIDService;
using AppTrackerCallerIDService.Listeners;
using AppTrackerCallerIDService.Properties;
using Xunit;
using CallerIDService = AppTrackerCallerIDService.AppTrackerCallerIDService;

namespace Tests
{
    /// <summary>
    /// The modem stand-in (tests/SerialDevice.cs) taking its calls from a file, and settings that
    /// send the service's datagrams to a port of its own on the loopback address.
    /// </summary>
    public sealed class CallerIDLine : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; PointAtReceiver reads the one chosen back from
        /// LocalEndPoint.
        /// </summary>
        public readonly UdpClient Receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        /// <summary>
        /// GetTempFileName creates the empty file at once, so the modem has a file to read before
        /// the first call is appended.
        /// </summary>
        public readonly string Calls = Path.GetTempFileName();
        public readonly SerialDevice Modem;

        public CallerIDLine()
        {
            Modem = new SerialDevice("modem", Calls);
            // In milliseconds: with it, Receive throws a SocketException after ten seconds without
            // a datagram instead of blocking for ever.
            Receiver.Client.ReceiveTimeout = 10000;
            PointAtReceiver();
        }

        /// <summary>Sets the application settings that Settings.Reload takes back to their defaults.</summary>
        public void PointAtReceiver()
        {
            Settings.Default["UDPTargetAddress"] = "127.0.0.1";
            Settings.Default["UDPPort"] = ((IPEndPoint)Receiver.Client.LocalEndPoint).Port;
            Settings.Default["CountryCode"] = "UK";
        }

        /// <summary>
        /// Static and taking the path, so a test with a modem of its own can feed its own calls
        /// file; each number goes on a line of its own.
        /// </summary>
        public static void Call(string calls, string number)
        {
            File.AppendAllText(calls, number + "\n");
        }

        public string Receive()
        {
            IPEndPoint from = null;
            // Receive returns one whole datagram, read as ASCII text.
            return Encoding.ASCII.GetString(Receiver.Receive(ref from));
        }

        public void Dispose()
        {
            // The modem is disposed before its calls file is deleted.
            Modem.Dispose();
            File.Delete(Calls);
            Receiver.Close();
        }
    }

    /// <summary>
    /// Runs alone: the tests start and stop processes, which other parts' tests enumerate.
    /// </summary>
    [CollectionDefinition("CallerID", DisableParallelization = true)]
    public class CallerIDCollection
    {
    }

    /// <summary>
    /// One CallerIDLine serves every test here through IClassFixture and is disposed after the last
    /// one.
    /// </summary>
    [Collection("CallerID")]
    public class CallerIDServiceTests : IClassFixture<CallerIDLine>
    {
        readonly CallerIDLine line;

        public CallerIDServiceTests(CallerIDLine line)
        {
            this.line = line;
        }

        /// <summary>
        /// Port and init string go into Settings.Default before the service is created.
        /// </summary>
        static CallerIDService StartService(string port, string connectionString)
        {
            Settings.Default.COMPort = port;
            Settings.Default.ConnectionString = connectionString;
            return new CallerIDService();
        }

        static void Close(CallerIDService service)
        {
            // The quiet-period timer too: left running, it reopens this port's name, which a later
            // pty may take over.
            foreach (string name in new[] { "_ringTimer", "_sl", "_udpHelper", "_trayIcon" })
                ((IDisposable)typeof(CallerIDService).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service))?.Dispose();
            // The named fields are disposed first, then the service itself; a field holding null
            // is skipped by the ?. call.
            service.Dispose();
        }

        [Fact]
        public void CallFromTheModemGoesOutAsTheTemplateFilledForTheNumber()
        {
            CallerIDService service = StartService(line.Modem.AppPort, "AT+VCID=1\r");
            try
            {
                CallerIDLine.Call(line.Calls, "07700-900123");
                string message = line.Receive();
                Assert.Contains("<rawNumber>07700-900123</rawNumber>", message);
                // The dash is dropped: "07700-900123" becomes "07700900123", which the later
                // assertion splits after four digits into "0770" and "0900123".
                Assert.Contains("<telephoneNumber>07700900123</telephoneNumber>", message);
                Assert.Contains("<countryCode>UK</countryCode><countryDialPrefix>44</countryDialPrefix>", message);
                Assert.Contains("<areaCode>0770</areaCode><localNumber>0900123</localNumber>", message);
                Assert.Contains("<isMobile>true</isMobile>", message);
            }
            finally
            {
                Close(service);
            }
        }

        [Fact]
        public void PortIsReopenedOnceTheLineHasBeenQuietForTenSeconds()
        {
            CallerIDService service = StartService(line.Modem.AppPort, "AT+VCID=1\r");
            try
            {
                // Reflection reads the listener's private port object, so a reopen shows as a
                // different object in that field.
                FieldInfo portField = typeof(SerialListener).GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Instance);
                object listener = typeof(CallerIDService).GetField("_sl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                object port = portField.GetValue(listener);
                CallerIDLine.Call(line.Calls, "07700-900123");
                line.Receive();
                // Timed from the moment the datagram arrived, not from when the call was written.
                Stopwatch quiet = Stopwatch.StartNew();
                // Polls every 200 ms and gives up after 30 s, so a port that is never reopened
                // fails the NotSame check instead of hanging.
                while (portField.GetValue(listener) == port && quiet.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                Assert.NotSame(port, portField.GetValue(listener));
                // Eight rather than ten seconds leaves slack for the quiet period having begun
                // before the stopwatch started.
                Assert.True(quiet.Elapsed.TotalSeconds >= 8, "reopened before the line went quiet");
            }
            finally
            {
                Close(service);
            }
        }

        [Theory]
        [InlineData("0123-4567899")]
        [InlineData("01234-567890")]
        // Too short for the pattern: the number is then the NMBR line's own text.
        [InlineData("4567899")]
        public void NumberIsTakenFromTheNMBRLine(string number)
        {
            // An empty init string: the event text is handed to ProcessCallerIDEvent directly
            // below rather than read from the modem.
            CallerIDService service = StartService(line.Modem.AppPort, "");
            try
            {
                // MESG, DATE, TIME and NMBR lines split by CR LF, with NMBR last and no line end
                // after it; the number must come out unchanged both in LastNumber and in the
                // datagram.
                service.ProcessCallerIDEvent("\r\nMESG = 110101\r\nDATE = 0831\r\nTIME = 1325\r\nNMBR = " + number);
                Assert.Equal(number, Settings.Default.LastNumber);
                Assert.Contains("<rawNumber>" + number + "</rawNumber>", line.Receive());
            }
            finally
            {
                Close(service);
            }
        }

        [Fact]
        public void ListenerReportsAModemOnlyWhenOKComesBack()
        {
            // 19200 baud, 8 data bits, no parity, one stop bit.
            var listener = new SerialListener { BaudRate = 19200, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One };
            listener.PropertyChanged += (sender, e) => { };
            try
            {
                // An empty init string opens nothing; a line without AT is echoed but not answered.
                Assert.False(listener.Start(line.Modem.AppPort, "", true));
                Assert.False(listener.Start(line.Modem.AppPort, "HELLO\r", true));
                // Closed before the next try so the last Start opens the port afresh; the finally
                // block then disposes the listener a second time.
                listener.Dispose();
                // Only this init string starts with AT, so only it gets the OK that makes Start
                // return true.
                Assert.True(listener.Start(line.Modem.AppPort, "AT+VCID=1\r", true));
            }
            finally
            {
                listener.Dispose();
            }
        }

        [Fact]
        public void OptionsSavesThePickedModemAndAServiceStartedAfterwardsSwitchesItToCallerID()
        {
            // The saved port is a link, pointed at a modem switched on afresh for the restart.
            string port = Path.Combine(Path.GetTempPath(), "callerid-options-" + Guid.NewGuid().ToString("N"));
            // One calls file serves both modems made below.
            string calls = Path.GetTempFileName();
            // ln -sfn replaces an existing link, so the second use re-points the same path at the
            // new modem's pty; the modem is returned so the using block owns it.
            Func<SerialDevice, SerialDevice> link = modem =>
            {
                Process.Start("ln", "-sfn " + modem.AppPort + " " + port).WaitForExit();
                return modem;
            };
            try
            {
                using (link(new SerialDevice("modem", calls)))
                {
                    CallerIDService service = StartService(port, "AT+VCID=1\r");
                    try
                    {
                        // The Options entry is found by its text in the private tray menu; Single
                        // fails if there is none or more than one.
                        MenuItem options = ((ContextMenu)typeof(CallerIDService).GetField("_trayMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service))
                            .MenuItems.Cast<MenuItem>().Single(m => m.Text == "Options");
                        // The timer is started before the click so its ticks can reach the dialog
                        // the click opens, and it is disposed once PerformClick returns.
                        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
                        {
                            timer.Tick += (sender, e) =>
                            {
                                // ToList copies the open forms first, since accepting a dialog can
                                // close it and change Application.OpenForms while it is walked;
                                // every open DeviceOptions gets Rockwell (#CID) and its accept
                                // button pressed.
                                foreach (DeviceOptions dialog in Application.OpenForms.OfType<DeviceOptions>().ToList())
                                {
                                    ((ComboBox)dialog.Controls.Find("cmbModem", true)[0]).SelectedItem = "Rockwell (#CID)";
                                    ((Button)dialog.AcceptButton).PerformClick();
                                }
                            };
                            timer.Start();
                            options.PerformClick();
                        }
                    }
                    finally
                    {
                        // Closed inside the using block, so the service lets go of the port before
                        // the modem behind the link is disposed.
                        Close(service);
                    }
                }

                using (link(new SerialDevice("modem", calls)))
                {
                    // Reload re-reads the saved settings, so the assertion sees what Options
                    // saved, not what StartService set in memory.
                    Settings.Default.Reload();
                    line.PointAtReceiver();
                    Assert.Equal(new[] { port, "Rockwell (#CID)" }, new[] { Settings.Default.COMPort, Settings.Default.DeviceName });
                    // Created without StartService, so it runs on the reloaded port and device
                    // name.
                    CallerIDService service = new CallerIDService();
                    try
                    {
                        CallerIDLine.Call(calls, "01234-567890");
                        Assert.Contains("<rawNumber>01234-567890</rawNumber>", line.Receive());
                    }
                    finally
                    {
                        Close(service);
                    }
                }
            }
            finally
            {
                // Deletes the link, not the pty it points at.
                File.Delete(port);
                File.Delete(calls);
            }
        }
    }
}
