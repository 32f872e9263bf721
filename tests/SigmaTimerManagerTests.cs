using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixvivik.TimerManager;
using Xunit;
using Timer = Ixvivik.TimerManager.Timer;

namespace Tests
{
    /// <summary>
    /// The Sigma timer manager against the Sigma console stand-in on a pty, which keeps its
    /// defaults: console id 100, password 1234, serial number 5678, options password 12345.
    /// </summary>
    [Collection("Timer managers")]
    public class SigmaTimerManagerTests
    {
        public SigmaTimerManagerTests()
        {
            LicenseTestHelper.BeginBehindLicence(typeof(TimerManagerLib));
            TimerManagerTests.ForgetActiveTimers();
        }

        internal static TimerManager Create(SerialDevice device, params string[] lines)
        {
            // The status thread first asks the console 2 s after a start, so the first ticks come
            // from the countdown alone.
            string[] common = { "Timer.ThreadSleepTime=2000", "Timer.SerialNumber=5678", "Timer.ConsolePassword=1234", "Timer.AllowStopOnRunning=true" };
            string file = TimerManagerTests.PropertiesFile(device.AppPort, common.Concat(lines).ToArray());
            TimerManager manager = TimerManager.CreateInstance(new PropertiesConfig(file));
            File.Delete(file);
            return manager;
        }

        /// <summary>
        /// Logs in and starts bed 0 for two minutes: it ticks down from 120 s, its status and
        /// seconds follow the console, and once stopped it is ready and no longer set.
        /// </summary>
        internal static void StartsTicksAndStopsABed(TimerManager manager)
        {
            BlockingCollection<TimerTickEvent> ticks = new BlockingCollection<TimerTickEvent>();
            BlockingCollection<TimerStatusChangeEvent> statuses = new BlockingCollection<TimerStatusChangeEvent>();
            manager.OnTimerTickEvent += ticks.Add;
            manager.OnTimerStatusChangeEvent += statuses.Add;
            try
            {
                Assert.True(manager.Start());
                Assert.True(manager.StartTimer("0", 2));
                TimerTickEvent tick = Next(ticks);
                Assert.Equal(Timer.TimerStatus.Running, tick.Status);
                Assert.Equal(119, tick.RunTimeSecs);
                Assert.Equal(Timer.TimerStatus.Running, Next(statuses).Status);
                DateTime changed = DateTime.Now;
                Assert.Equal(Timer.TimerStatus.Running, manager.GetStatus("0", true));
                Assert.InRange(manager.GetSeconds("0", true), 100, 120);
                // Two seconds after a status change the kept times are stale and read again.
                Thread.Sleep(Math.Max(0, (int)(changed.AddSeconds(2.1) - DateTime.Now).TotalMilliseconds));
                Assert.InRange(manager.GetSeconds("0"), 100, 120);
                Assert.True(manager.StopTimer("0"));
                while (Next(statuses).Status != Timer.TimerStatus.Ready)
                {
                }
                for (int i = 0; i < 50 && manager.IsTimerSet("0"); i++)
                    Thread.Sleep(100);
                Assert.False(manager.IsTimerSet("0"));
            }
            finally
            {
                manager.Stop();
            }
        }

        /// <summary>
        /// A bed started by one manager is active for the whole process; a manager made after it,
        /// which has not listed the console's beds, reads the bed's seconds and status from the
        /// console. create makes a manager with the extra line given.
        /// </summary>
        internal static void ANewManagerReadsABedStartedBefore(Func<string, TimerManager> create)
        {
            // The first manager's status thread would first read the console a minute on.
            TimerManager first = create("Timer.ThreadSleepTime=60000");
            TimerManager next = null;
            try
            {
                Assert.True(first.Start());
                Assert.True(first.StartTimer("0", 2));
                next = create("Timer.ThreadSleepTime=60000");
                Assert.True(next.Start());
                Assert.InRange(next.GetSeconds("0"), 100, 120);
                Assert.Equal(Timer.TimerStatus.Running, next.GetStatus("0"));
            }
            finally
            {
                next?.Stop();
                first.Stop();
            }
        }

        /// <summary>
        /// Starts beds 0 and 1, then the console stops answering: each bed is reported in error.
        /// </summary>
        internal static void ReportsEachBedInErrorOnceTheConsoleStopsAnswering(SerialDevice device, TimerManager manager)
        {
            BlockingCollection<TimerStatusChangeEvent> statuses = new BlockingCollection<TimerStatusChangeEvent>();
            manager.OnTimerStatusChangeEvent += statuses.Add;
            try
            {
                Assert.True(manager.Start());
                Assert.True(manager.StartTimer("0", 2));
                Assert.True(manager.StartTimer("1", 2));
                device.Silence();
                HashSet<string> inError = new HashSet<string>();
                while (inError.Count < 2)
                {
                    TimerStatusChangeEvent e = Next(statuses);
                    if (e.Status == Timer.TimerStatus.Error)
                        inError.Add(e.TimerId);
                }
            }
            finally
            {
                manager.Stop();
            }
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            T next;
            Assert.True(events.TryTake(out next, 10000));
            return next;
        }

        [Fact]
        public void DetectsASigmaConsoleLogsInAndStartsAndStopsABed()
        {
            using (SerialDevice device = new SerialDevice("sigma", "beds=1"))
            {
                TimerManager manager = Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=12345");
                Assert.IsType<SigmaTimerManager>(manager);
                StartsTicksAndStopsABed(manager);
            }
        }

        [Fact]
        public void AWrongConsolePasswordIsRefused()
        {
            using (SerialDevice device = new SerialDevice("sigma"))
            {
                Assert.Null(Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=12345", "Timer.ConsolePassword=4321"));
            }
        }

        [Fact]
        public void WithoutTheStoredOptionsNoTimersAreListedOrRecovered()
        {
            using (SerialDevice device = new SerialDevice("sigma"))
            {
                TimerManager manager = Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=54321", "Timer.RecoverTimers=true");
                try
                {
                    // Found but not logged in yet, then logged in with a wrong options password.
                    Assert.Empty(manager.GetTimers(true));
                    Assert.True(manager.Start());
                    Assert.Empty(manager.GetTimers(true));
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void ANewManagerReadsABedStartedBeforeItListsItsBeds()
        {
            using (SerialDevice device = new SerialDevice("sigma", "beds=1"))
            {
                ANewManagerReadsABedStartedBefore(line => Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=12345", line));
            }
        }

        [Fact]
        public void EachBedIsInErrorOnceTheConsoleStopsAnswering()
        {
            using (SerialDevice device = new SerialDevice("sigma", "beds=2"))
            {
                ReportsEachBedInErrorOnceTheConsoleStopsAnswering(device, Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=12345"));
            }
        }

        [Fact]
        public void GetStoredOptionsReturnsTheConsolesOptions()
        {
            using (SerialDevice device = new SerialDevice("sigma", "beds=3", "station=ST001", "pretime=30", "fanrunon=20"))
            {
                SigmaTimerManager manager = (SigmaTimerManager)Create(device, "Type=SigmaTimerManager", "Timer.ConsoleId=100", "Timer.OptionsPassword=12345");
                try
                {
                    Assert.True(manager.Start());
                    SigmaConfig options = manager.GetStoredOptions("12345");
                    Assert.Equal("ST001", options.StationAddress);
                    Assert.Equal(3, options.NumberOfRemotes);
                    Assert.Equal(30, options.PreTime[1]);
                    Assert.Equal(20, options.FanRunOnTime[3]);
                    Assert.Equal("1234    ", options.Password);
                    Assert.Equal(options.GetBytes(), SigmaConfig.Parse(options.GetBytes()).GetBytes());
                    Assert.Null(manager.GetStoredOptions("54321"));
                    Assert.Equal(3, manager.GetTimers(true).Length);
                }
                finally
                {
                    manager.Stop();
                }
            }
        }
    }
}
