using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AppTrackerCallerIDService;
using AppTrackerCallerIDService.Listeners;
using AppTrackerCallerIDService.Properties;
using Xunit;
using CallerIDService = AppTrackerCallerIDService.AppTrackerCallerIDService;

namespace Tests
{
    /// <summary>
    /// The modem stand-in on the far end of a pty pair, and settings that point the service at it
    /// and send its datagrams to a port of its own on the loopback address.
    /// </summary>
    public sealed class CallerIDLine : IDisposable
    {
        public readonly string AppPort = "/tmp/callerid-test-" + Process.GetCurrentProcess().Id;
        public readonly UdpClient Receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        readonly Process socat, modem;

        public CallerIDLine()
        {
            string device = AppPort + "-modem";
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + AppPort + " pty,raw,echo=0,link=" + device)
            {
                UseShellExecute = false
            });
            for (int i = 0; i < 50 && !File.Exists(device); i++)
                Thread.Sleep(100);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.exe");
            modem = Process.Start(new ProcessStartInfo("mono", exe + " modem " + device)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            });
            Task<string> ready = modem.StandardOutput.ReadLineAsync();
            Assert.True(ready.Wait(10000) && ready.Result != null, "modem stand-in did not start");
            modem.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

            Settings.Default["UDPTargetAddress"] = "127.0.0.1";
            Settings.Default["UDPPort"] = ((IPEndPoint)Receiver.Client.LocalEndPoint).Port;
            Settings.Default["CountryCode"] = "UK";
            Receiver.Client.ReceiveTimeout = 10000;
        }

        public void Call(string number)
        {
            modem.StandardInput.WriteLine(number);
            modem.StandardInput.Flush();
        }

        public string Receive()
        {
            IPEndPoint from = null;
            return Encoding.ASCII.GetString(Receiver.Receive(ref from));
        }

        public void Dispose()
        {
            foreach (Process process in new[] { modem, socat })
                if (!process.HasExited)
                    process.Kill();
            // A killed socat leaves its links behind.
            File.Delete(AppPort);
            File.Delete(AppPort + "-modem");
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

    [Collection("CallerID")]
    public class CallerIDServiceTests : IClassFixture<CallerIDLine>
    {
        readonly CallerIDLine line;

        public CallerIDServiceTests(CallerIDLine line)
        {
            this.line = line;
        }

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
            service.Dispose();
        }

        [Fact]
        public void CallFromTheModemGoesOutAsTheTemplateFilledForTheNumber()
        {
            CallerIDService service = StartService(line.AppPort, "AT+VCID=1\r");
            try
            {
                line.Call("07700-900123");
                string message = line.Receive();
                Assert.Contains("<rawNumber>07700-900123</rawNumber>", message);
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
            CallerIDService service = StartService(line.AppPort, "AT+VCID=1\r");
            try
            {
                FieldInfo portField = typeof(SerialListener).GetField("_serialPort", BindingFlags.NonPublic | BindingFlags.Instance);
                object listener = typeof(CallerIDService).GetField("_sl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                object port = portField.GetValue(listener);
                line.Call("07700-900123");
                line.Receive();
                Stopwatch quiet = Stopwatch.StartNew();
                while (portField.GetValue(listener) == port && quiet.Elapsed.TotalSeconds < 30)
                    Thread.Sleep(200);
                Assert.NotSame(port, portField.GetValue(listener));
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
        [InlineData("07700-900123")]
        public void NumberIsTakenFromTheNMBRLine(string number)
        {
            CallerIDService service = StartService(line.AppPort, "");
            try
            {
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
            var listener = new SerialListener { BaudRate = 19200, DataBits = 8, Parity = Parity.None, StopBits = StopBits.One };
            listener.PropertyChanged += (sender, e) => { };
            try
            {
                // An empty init string opens nothing; a line without AT is echoed but not answered.
                Assert.False(listener.Start(line.AppPort, "", true));
                Assert.False(listener.Start(line.AppPort, "HELLO\r", true));
                listener.Dispose();
                Assert.True(listener.Start(line.AppPort, "AT+VCID=1\r", true));
            }
            finally
            {
                listener.Dispose();
            }
        }

        [Fact]
        public void OptionsDialogReturnsThePortAndThePickedModemsInitString()
        {
            Settings.Default.COMPort = line.AppPort;
            var listener = new SerialListener();
            var options = new DeviceOptions(ref listener, null);
            options.Shown += (sender, e) =>
            {
                ((ComboBox)options.Controls.Find("cmbModem", true)[0]).SelectedItem = "Rockwell (#CID)";
                ((Button)options.AcceptButton).PerformClick();
            };
            options.ShowDialog();
            Assert.Equal(line.AppPort, options.COMPort);
            Assert.Equal("Rockwell (#CID)", options.DeviceName);
            Assert.Equal("AT#CID=1\r", options.ConnectionString);
        }

        [Fact]
        public void IniHelperReadsAKeyOfTheSectionAndGivesEmptyForAMissingOne()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[General]\nDataDirectory=/wrong\n\n[Directories]\n; data\nDataDirectory = /srv/salon\n");
            try
            {
                Assert.Equal("/srv/salon", CallerIDIniHelper.ReadIniValue(file, "Directories", "DataDirectory"));
                Assert.Equal("", CallerIDIniHelper.ReadIniValue(file, "Directories", "LogDirectory"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
