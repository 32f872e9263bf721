/*
 * Runs the Caliber timer manager through the scenarios that SigmaTimerManagerTests shares, each
 * against a SerialDevice set up as a "caliber" console with one or two beds. Every test builds its
 * manager with SigmaTimerManagerTests.Create from setting lines that give the registration number
 * the console expects and as many remotes as the device has beds.
 */
using Ixvivik.TimerManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Caliber timer manager against the Caliber console stand-in on a pty, which keeps its
    /// defaults: registration number 1000, password 1234, serial number 5678.
    /// </summary>
    [Collection("Timer managers")]
    public class CaliberTimerManagerTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so the licence step and then the clearing of
        /// active timers run before each test, in that order.
        /// </summary>
        public CaliberTimerManagerTests()
        {
            LicenseTestHelper.BeginBehindLicence(typeof(TimerManagerLib));
            TimerManagerTests.ForgetActiveTimers();
        }

        [Fact]
        public void DetectsACaliberConsoleLogsInAndStartsAndStopsABed()
        {
            using (SerialDevice device = new SerialDevice("caliber", "beds=1"))
            {
                TimerManager manager = SigmaTimerManagerTests.Create(device, "Type=CaliberTimerManager", "Timer.RegistrationNumber=1000", "Timer.NumberOfRemotes=1");
                // The Type setting asks for this class, and IsType requires exactly
                // CaliberTimerManager, not a subclass of it.
                Assert.IsType<CaliberTimerManager>(manager);
                // Found but not logged in yet: no timers are listed.
                Assert.Empty(manager.GetTimers(true));
                SigmaTimerManagerTests.StartsTicksAndStopsABed(manager);
            }
        }

        [Fact]
        public void ANewManagerReadsABedStartedBeforeItListsItsBeds()
        {
            using (SerialDevice device = new SerialDevice("caliber", "beds=1"))
            {
                // The lambda lets the shared scenario add one setting line of its own after the
                // fixed ones whenever it makes a manager on this same device.
                SigmaTimerManagerTests.ANewManagerReadsABedStartedBefore(line => SigmaTimerManagerTests.Create(device, "Type=CaliberTimerManager", "Timer.RegistrationNumber=1000", "Timer.NumberOfRemotes=1", line));
            }
        }

        [Fact]
        public void EachBedIsInErrorOnceTheConsoleStopsAnswering()
        {
            using (SerialDevice device = new SerialDevice("caliber", "beds=2"))
            {
                // Two beds, so the scenario checks more than one; it is given the device as well
                // as the manager built on it.
                SigmaTimerManagerTests.ReportsEachBedInErrorOnceTheConsoleStopsAnswering(device,
                    SigmaTimerManagerTests.Create(device, "Type=CaliberTimerManager", "Timer.RegistrationNumber=1000", "Timer.NumberOfRemotes=2"));
            }
        }

        [Fact]
        public void AWrongConsolePasswordIsRefused()
        {
            using (SerialDevice device = new SerialDevice("caliber"))
            {
                // Every other setting matches the console, so only the password differs from its
                // 1234, and Create must then give null rather than a manager.
                Assert.Null(SigmaTimerManagerTests.Create(device, "Type=CaliberTimerManager", "Timer.RegistrationNumber=1000", "Timer.NumberOfRemotes=1", "Timer.ConsolePassword=4321"));
            }
        }
    }
}
