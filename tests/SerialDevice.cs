using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A device stand-in (stubs/Devices) on one end of a socat pty pair; the code under test opens
    /// AppPort as its serial port. Opening a pty through SerialPort needs the process started with
    /// LD_PRELOAD set to stubs/native/ptyshim.so (tests/Tests.csproj does so). The stand-in writes a line to
    /// its standard output once its end is open; the constructor waits for it.
    /// </summary>
    public sealed class SerialDevice : IDisposable
    {
        public readonly string AppPort;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "serial-device-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly Process _device;

        public SerialDevice(string device, params string[] options)
        {
            if ((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").IndexOf("ptyshim", StringComparison.Ordinal) < 0)
                throw new InvalidOperationException("The test host needs LD_PRELOAD=<repo>/stubs/native/ptyshim.so (tests/Tests.csproj sets it).");
            Directory.CreateDirectory(_folder);
            AppPort = Path.Combine(_folder, "app");
            string devicePort = Path.Combine(_folder, "device");
            _socat = Start("socat", "pty,raw,echo=0,link=" + AppPort + " pty,raw,echo=0,link=" + devicePort);
            for (int i = 0; i < 100 && !(File.Exists(AppPort) && File.Exists(devicePort)); i++)
                Thread.Sleep(50);
            _device = Start("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices.exe") + " " + device + " " + devicePort + " " + string.Join(" ", options));
            if (!_device.StandardOutput.ReadLineAsync().Wait(20000))
                throw new TimeoutException("The " + device + " stand-in did not start.");
        }

        private static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        /// <summary>Stops the stand-in where it is (SIGSTOP), so the device answers nothing more.</summary>
        public void Silence()
        {
            Process.Start("kill", "-STOP " + _device.Id).WaitForExit();
        }

        public void Dispose()
        {
            foreach (Process process in new[] { _device, _socat })
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(5000);
            }
            Directory.Delete(_folder, true);
        }
    }
}
