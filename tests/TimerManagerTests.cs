/*
 * Drives the timer managers against a device on a port. Each manager is made from a temporary
 * properties file and started, and its status and tick events go into two queues that WaitFor and
 * Seen poll. The constructor goes behind the licence check for TimerManagerLib and empties the
 * static active-timer tables, so no test begins with a timer left over from another. Each test
 * that starts a manager stops it in finally, inside the device's using block, so the manager lets
 * go of the port before the device ends. The last tests cover the serial helper, a config with a
 * required key missing, and creation with no licence.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ixvivik.SerialPort;
using Ixvivik.SerialPort.SerialPortHelper;
using Ixvivik.TimerManager;
using Xunit;
using Timer = Ixvivik.TimerManager.Timer;

namespace Tests
{
    /// <summary>
    /// Runs alone: its stand-in processes come and go, which other parts' process scans must not meet.
    /// </summary>
    [CollectionDefinition("Timer managers", DisableParallelization = true)]
    public class TimerManagersCollection
    {
    }

    /// <summary>
    /// The timer managers against the TMax console stand-in on a pty. The managers share static
    /// state (active timers), so every test of them is in this one collection.
    /// </summary>
    [Collection("Timer managers")]
    public class TimerManagerTests
    {
        /// <summary>
        /// Filled from the manager's event handlers while the test thread reads it, hence the
        /// concurrent queue; it keeps every event in arrival order, which Seen depends on.
        /// </summary>
        private readonly ConcurrentQueue<TimerStatusChangeEvent> _statuses = new ConcurrentQueue<TimerStatusChangeEvent>();
        /// <summary>
        /// Every tick event in arrival order; the Running-status wait and the last-tick check in
        /// StartABedAndStopIt read it.
        /// </summary>
        private readonly ConcurrentQueue<TimerTickEvent> _ticks = new ConcurrentQueue<TimerTickEvent>();

        /// <summary>
        /// xUnit builds a new instance for each test, so these two steps run before every test and
        /// the queues start empty.
        /// </summary>
        public TimerManagerTests()
        {
            // Without this step CreateInstance fails, as WithoutALicenceNoManagerIsMade shows in a
            // domain where it was never done.
            LicenseTestHelper.BeginBehindLicence(typeof(TimerManagerLib));
            // Timers recorded by an earlier test's manager would otherwise still count as active,
            // for example in IsTimerSet.
            ForgetActiveTimers();
        }

        /// <summary>Empties the managers' process-wide tables of active timers.</summary>
        internal static void ForgetActiveTimers()
        {
            // The helper type is not public, so it is found by name. If the name or a field name
            // no longer matches, GetType or GetField gives null and the next line throws
            // NullReferenceException.
            Type helper = typeof(TimerManager).Assembly.GetType("Ixvivik.TimerManager.TimerManagerHelper");
            foreach (string table in new[] { "ActiveTimerList", "ActiveTimerTimes" })
                helper.GetField(table, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The five lines give the manager type, the port, a 200 ms status-thread sleep and 2 to 30
        /// minute limits. Callers' lines go after these, and the tests that repeat
        /// Timer.ThreadSleepTime expect the later value to apply. The caller deletes the file.
        /// </summary>
        public static string PropertiesFile(string port, params string[] lines)
        {
            // GetTempFileName makes an empty file, which WriteAllLines then overwrites.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "Type=TMaxTimerManager", "TimerManager.PortOverride=" + port, "Timer.ThreadSleepTime=200",
                "Timer.MinimumMinutes=2", "Timer.MaximumMinutes=30" }.Concat(lines));
            return file;
        }

        /// <summary>
        /// CreateInstance has read the file by the time it returns, so the file can go at once. The
        /// handlers are attached only after Start succeeds, so events raised during Start are not
        /// queued.
        /// </summary>
        private TimerManager Start(SerialDevice device, params string[] lines)
        {
            string file = PropertiesFile(device.AppPort, lines);
            TimerManager manager = TimerManager.CreateInstance(new PropertiesConfig(file));
            File.Delete(file);
            Assert.True(manager.Start());
            manager.OnTimerStatusChangeEvent += _statuses.Enqueue;
            manager.OnTimerTickEvent += _ticks.Enqueue;
            return manager;
        }

        /// <summary>
        /// Polls every 100 ms, at most 300 times (about 30 s), then asserts once more, so a timeout
        /// fails the test instead of returning quietly.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// True when the given statuses for this timer occur in that order, with any other events
        /// between them. Example: events Ready, Running, Running, DirtyBed satisfy Seen("0",
        /// Running, DirtyBed). With no statuses given, the result is true.
        /// </summary>
        private bool Seen(string timerId, params Timer.TimerStatus[] statuses)
        {
            int next = 0;
            foreach (TimerStatusChangeEvent e in _statuses)
                if (next < statuses.Length && e.TimerId == timerId && e.Status == statuses[next])
                    next++;
            return next == statuses.Length;
        }

        private void StartABedAndStopIt(TimerManager manager, Timer.TimerStatus afterStop)
        {
            // Bed "0" for 2 minutes with no delay, that is 120 s; the range below leaves up to 20
            // s for the start to take effect and be read back.
            Assert.True(manager.StartTimer("0", 2, 0));
            WaitFor(() => Seen("0", Timer.TimerStatus.Running));
            Assert.Equal(Timer.TimerStatus.Running, manager.GetStatus("0"));
            Assert.InRange(manager.GetSeconds("0", true), 100, 120);
            // A Running tick under 120 s shows that the count has moved since the start. The
            // newest tick's Time text must then match ConvertTimeToString of its own seconds.
            WaitFor(() => _ticks.Any(t => t.TimerId == "0" && t.Status == Timer.TimerStatus.Running && t.RunTimeSecs < 120));
            TimerTickEvent tick = _ticks.Last();
            Assert.Equal(TimerTickEvent.ConvertTimeToString(tick.RunTimeSecs), tick.Time);
            Assert.True(manager.StopTimer("0"));
            // Both statuses must be seen in order, so the stop is checked as following the run.
            WaitFor(() => Seen("0", Timer.TimerStatus.Running, afterStop));
        }

        [Fact]
        public void DetectsATMaxConsoleListsItsBedsAndStartsAndStopsOne()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=2", "clean=5"))
            {
                // DirtyBed=1 makes a stopped bed go dirty, and AllowStopOnRunning lets a running
                // bed be stopped at all.
                TimerManager manager = Start(device, "Timer.DirtyBed=1", "Timer.AllowStopOnRunning=true");
                try
                {
                    Assert.IsType<TMaxTimerManager>(manager);
                    // Listing with true reads the beds, and each bed is named by its 1-based
                    // number.
                    Assert.Equal(new[] { "Timer1", "Timer2" }, manager.GetTimers(true).Select(t => t.TimerName));
                    // Stopped, the bed is dirty until cleaned, then ready and no longer active.
                    StartABedAndStopIt(manager, Timer.TimerStatus.DirtyBed);
                    WaitFor(() => Seen("0", Timer.TimerStatus.Running, Timer.TimerStatus.DirtyBed, Timer.TimerStatus.Ready));
                    WaitFor(() => !manager.IsTimerSet("0"));
                }
                finally
                {
                    // In finally, so the manager's threads and port are released even when an
                    // assertion fails.
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void AStopOutlastsARefreshOfTheStaleListBeforeItIsSent()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=1"))
            {
                // The status thread reads the console every 4 s, so the stop is sent only after the refresh.
                TimerManager manager = Start(device, "Timer.DirtyBed=1", "Timer.AllowStopOnRunning=true", "Timer.ThreadSleepTime=4000");
                try
                {
                    // Lists the beds first, so the start uses a list that the refresh later
                    // replaces.
                    manager.GetTimers(true);
                    Assert.True(manager.StartTimer("0", 2, 0));
                    WaitFor(() => Seen("0", Timer.TimerStatus.Running));
                    // A cached status is kept for two seconds; a status call after that refreshes the list.
                    Thread.Sleep(2500);
                    // Sent after the two-second cache has run out, so the GetStatus call next
                    // triggers a refresh before the status thread sends the stop.
                    Assert.True(manager.StopTimer("0"));
                    manager.GetStatus("0");
                    // After the refresh, the one listed bed still has the configured 2 and 30
                    // minute limits.
                    Assert.Equal(new[] { 2, 30 }, manager.GetTimers(false).Select(t => new[] { t.MinimumMinutes, t.MaximumMinutes }).Single());
                    // The stop survives the refresh and still ends in DirtyBed.
                    WaitFor(() => Seen("0", Timer.TimerStatus.Running, Timer.TimerStatus.DirtyBed));
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void TheAsyncManagerForwardsCallsAndEventsOverTheNativePort()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=1"))
            {
                // The async and native port keys make CreateInstance return the wrapping
                // AsyncTimerManager checked below.
                TimerManager manager = Start(device, "TimerManager.UseAsyncPort=true", "TimerManager.UseNativePort=true", "Timer.SkipSetConfig=true",
                    "Timer.AllowStopOnRunning=true");
                try
                {
                    Assert.IsType<AsyncTimerManager>(manager);
                    Assert.Single(manager.GetTimers(true));
                    // With no Timer.DirtyBed line, a stopped bed ends as Stopped rather than
                    // DirtyBed.
                    StartABedAndStopIt(manager, Timer.TimerStatus.Stopped);
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void StartsAndStopsFollowTheMinutesBusyBedsAndAllowKeys()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=2"))
            {
                // AllowStopOnDelay is given and AllowStopOnRunning is not, which the stop checks
                // below depend on.
                TimerManager manager = Start(device, "Timer.SkipSetConfig=true", "Timer.AllowStopOnDelay=true");
                try
                {
                    manager.GetTimers(true);
                    // 1 and 31 minutes fall outside the 2 to 30 limits that PropertiesFile writes,
                    // so both starts are refused.
                    Assert.False(manager.StartTimer("0", 1, 0));
                    Assert.False(manager.StartTimer("0", 31, 0));
                    Assert.True(manager.StartTimer("0", 5, 0));
                    // A second start of a bed that is already set is refused, unless the fourth
                    // argument is true, as on the next line.
                    Assert.False(manager.StartTimer("0", 5, 0));
                    Assert.True(manager.StartTimer("0", 5, 0, true));
                    // The third argument of 1 puts bed "1" into Delay instead of Running.
                    Assert.True(manager.StartTimer("1", 5, 1));
                    WaitFor(() => Seen("0", Timer.TimerStatus.Running) && Seen("1", Timer.TimerStatus.Delay));
                    // A running bed can't be stopped without AllowStopOnRunning, unless
                    // CanStopTimer's second argument is true. A delayed bed can be stopped because
                    // of AllowStopOnDelay.
                    Assert.False(manager.CanStopTimer("0"));
                    Assert.False(manager.StopTimer("0"));
                    Assert.True(manager.CanStopTimer("0", true));
                    Assert.True(manager.CanStopTimer("1"));
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void AStaleBedKeepsItsTimesWhenTheConsoleStopsAnswering()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=1"))
            {
                // The status thread would first read the console a minute after the start.
                TimerManager manager = Start(device, "Timer.SkipSetConfig=true", "Timer.ThreadSleepTime=60000");
                try
                {
                    Assert.True(manager.StartTimer("0", 2, 0));
                    // Starting the bed listed the beds; two seconds on, their kept times are stale.
                    Thread.Sleep(2100);
                    // From here on the console answers nothing, so the refresh that the stale list
                    // calls for fails.
                    device.Silence();
                    // The bed's kept times still give the full 2 minutes, that is 120 s, instead
                    // of failing.
                    Assert.Equal(120, manager.GetSeconds("0"));
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void StartFailsWhenTheFoundConsolesPortNoLongerOpens()
        {
            TimerManager manager;
            using (SerialDevice device = new SerialDevice("tmax", "beds=1"))
            {
                string file = PropertiesFile(device.AppPort);
                // The manager is made while the device exists, and the device is disposed before
                // Start is called.
                manager = TimerManager.CreateInstance(new PropertiesConfig(file));
                File.Delete(file);
            }
            // The console is unplugged once found: its port is gone.
            Assert.False(manager.Start());
        }

        [Fact]
        public void ANewManagerReadsABedStartedBeforeItListsItsBeds()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=1"))
            {
                // Runs the Sigma tests' scenario against this TMax device; each manager there is
                // built from this device plus one extra properties line.
                SigmaTimerManagerTests.ANewManagerReadsABedStartedBefore(line => SigmaTimerManagerTests.Create(device, line));
            }
        }

        [Fact]
        public void TheSerialHelperSendsARequestAndReadsTheWholeReply()
        {
            using (SerialDevice device = new SerialDevice("tmax", "beds=3"))
            {
                // The entire reply is compared byte for byte, so a reply that is cut short or too
                // long fails.
                byte[] reply = SerialPortHelper.SendReceiveRequest(device.AppPort, new byte[] { 0x2A, 0, 0, 0x84, 0xB1, 0, 0x77, 0xBC }, new COMPortParams());
                Assert.Equal(new byte[] { 0x2A, 0, 0, 0x84, 0xB1, 0, 0, 0, 0 }, reply);
                // Bytes that begin no frame go unanswered.
                Assert.Null(SerialPortHelper.SendReceiveRequest(device.AppPort, new byte[] { 1 }, new COMPortParams()));
            }
            // The DOS device query ends with no list where it fails for good, here with no kernel32.
            Task<string[]> query = Task.Run(() => SerialPortHelper.GetCOMPortsUsingQueryDOSDevice());
            Assert.True(query.Wait(10000), "the query never ended");
            Assert.Null(query.Result);
        }

        [Fact]
        public void AMissingRequiredKeyStopsCreateInstance()
        {
            // The port is never opened, since CreateInstance fails on the config first.
            string file = PropertiesFile("/dev/null");
            // Removes only the maximum-minutes line, so that one key is the only one missing.
            File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.StartsWith("Timer.MaximumMinutes")));
            // ThrowsAny accepts derived exception types too, so the message carries the check.
            Exception e = Assert.ThrowsAny<Exception>(() => TimerManager.CreateInstance(new PropertiesConfig(file)));
            Assert.Equal("error loading config", e.Message);
        }

        [Fact]
        public void WithoutALicenceNoManagerIsMade()
        {
            // A new domain has its own statics, so the licence set by this class's constructor is
            // not present there.
            AppDomain domain = AppDomain.CreateDomain("timers-without-licence", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // NoLicence derives from MarshalByRefObject, so the call runs inside the other
                // domain and only a string comes back.
                NoLicence probe = (NoLicence)domain.CreateInstanceAndUnwrap(typeof(NoLicence).Assembly.FullName, typeof(NoLicence).FullName);
                // A failed type initializer surfaces as TypeInitializationException, and the
                // licence message is in its inner exception.
                Assert.Equal("TypeInitializationException: License is not set.", probe.CreateInstance(PropertiesFile("/dev/null")));
            }
            finally
            {
                // In finally, so the domain is unloaded even when an assertion fails.
                AppDomain.Unload(domain);
            }
        }

        public class NoLicence : MarshalByRefObject
        {
            public string CreateInstance(string file)
            {
                try
                {
                    TimerManager.CreateInstance(new PropertiesConfig(file));
                    // Null means creation succeeded, which the caller's assertion rejects.
                    return null;
                }
                catch (Exception e)
                {
                    // Gives the exception type name plus the inner message, or just the name and a
                    // colon when there is no inner exception.
                    return e.GetType().Name + ": " + e.InnerException?.Message;
                }
            }
        }
    }
}
