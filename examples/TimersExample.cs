using System;
using CalmeTec;
using Ixvivik.TimerManager;
using Thread = System.Threading.Thread;

namespace Examples
{
    /// <summary>
    /// Drives a sunbed timer console as a host does: the library key from a key file, the manager
    /// from a properties file that names the port, then the beds: bed 0 runs for a few minutes,
    /// its ticks and status are shown, and it is stopped. Arguments: key file, properties file.
    /// </summary>
    static class TimersExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Examples.exe timers <key file> <properties file>");
                return 1;
            }
            try
            {
                TimerManagerLib.VerifyLicense(LicenseConfigs.Load(args[0]).GetLicenseKey("Examples", "TimerManager"));
            }
            catch (Exception e)
            {
                Console.WriteLine("The timer manager licence was refused: " + e.Message);
                return 1;
            }
            TimerManager manager = TimerManager.CreateInstance(new PropertiesConfig(args[1]));
            if (manager == null || !manager.Start())
            {
                Console.WriteLine("No timer console answered.");
                return 1;
            }
            manager.OnTimerStatusChangeEvent += e => Console.WriteLine("Bed " + e.TimerId + " is now " + e.Status);
            manager.OnTimerTickEvent += e => Console.WriteLine("Bed " + e.TimerId + ": " + e.Status + " " + e.Time);
            Console.WriteLine(manager.GetTimerTypeDisplayName() + " beds:");
            foreach (Timer timer in manager.GetTimers(true))
                Console.WriteLine("  " + timer.TimerId + " " + timer.TimerName + " (" + timer.MinimumMinutes + "-" + timer.MaximumMinutes + " minutes)");
            Console.WriteLine("Start bed 0 for 3 minutes: " + manager.StartTimer("0", 3, 0));
            Thread.Sleep(8000);
            Console.WriteLine("Bed 0: " + manager.GetStatus("0") + ", " + manager.GetSeconds("0", true) + " seconds left");
            Console.WriteLine("Stop bed 0: " + manager.StopTimer("0"));
            // The bed stays active through its cool-down and dirty bed, until it is ready again.
            for (int i = 0; i < 60 && manager.IsTimerSet("0"); i++)
                Thread.Sleep(1000);
            manager.Stop();
            return 0;
        }
    }
}
