using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CheckRunApp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RunApp reads the name of every process; under Mono a process that ends meanwhile makes
    /// that read throw, so this runs alone, not beside tests that start and stop processes.
    /// </summary>
    [CollectionDefinition("Processes", DisableParallelization = true)]
    public class ProcessesCollection
    {
    }

    [Collection("Processes")]
    public class CheckRunAppTests
    {
        [Fact]
        public void RunAppStartsAProgramOnceAndFindsItByName()
        {
            // A copy of sleep under a name of its own, so no other process shares it.
            string name = "crt" + Process.GetCurrentProcess().Id;
            string dir = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(dir);
            string program = Path.Combine(dir, name);
            File.Copy("/bin/sleep", program, true);
            try
            {
                CheckRunHelper.RunApp(program, dir, name, "30");
                Thread.Sleep(500);
                CheckRunHelper.RunApp(program, dir, name, "30");
                Thread.Sleep(500);
                Assert.Single(Process.GetProcessesByName(name));
            }
            finally
            {
                foreach (Process p in Process.GetProcessesByName(name))
                    p.Kill();
            }
        }

        [Fact]
        public void NetworkConnectionsStartsOnlyTheShellOnTheNetworkConnectionsFolder()
        {
            // stubs/explorer prints its arguments; a program named NetworkConnections on PATH would say so too.
            string dir = Path.Combine(Path.GetTempPath(), "crt-path" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "NetworkConnections"), "#!/bin/sh\necho NetworkConnections started\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, "NetworkConnections")).WaitForExit();
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs"));
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckRunApp.exe") + " NetworkConnections")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PATH"] = dir + ":" + stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            try
            {
                using (Process launcher = Process.Start(start))
                    Assert.Equal("explorer stand-in: ::{7007ACC7-3202-11D1-AAD2-00805FC1270E}", launcher.StandardOutput.ReadToEnd().Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
