/*
 * Exercises the fingerprint service through enrolment, identification, verification and their
 * failures, each awaited through a completion event. A test sets the static FutronicSdkBase.Finger
 * to the bytes the reader will give, starts an operation whose completion handler settles a
 * TaskCompletionSource, and Complete waits up to 20 seconds for it. Fingers are 64 random bytes,
 * so two made separately match only with negligible chance. Templates go to one folder under the
 * temp directory, emptied once per run by the static constructor.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Futronic.SDKHelper;
using Ixvivik.RaldeTra;
using Ixvivik.RaldeTra.Fingerprint;
using Ixvivik.RaldeTra.Fingerprint.Futronic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fingerprint service (IxvivikRaldeTraFingerprint) on the reader stand-in, whose finger is a static property:
    /// these tests stay in this one class so that they run one after the other.
    /// </summary>
    public class FingerprintTests
    {
        private static readonly string Store = Path.Combine(Path.GetTempPath(), "apptracker-fingerprint-tests");
        /// <summary>
        /// Points the file store at Store; a test that needs a store of its own replaces that path
        /// inside the string.
        /// </summary>
        private static readonly string ConfigXml = "<FutronicFingerprintServiceConfig><FileFingerprintStoreConfig><FingerprintStoreDirectory>"
            + Store + "</FingerprintStoreDirectory></FileFingerprintStoreConfig></FutronicFingerprintServiceConfig>";
        private static readonly Random Fingers = new Random();

        /// <summary>
        /// Runs once before the first test, so templates from an earlier run cannot match; the
        /// tests of one run share the folder, each with its own id.
        /// </summary>
        static FingerprintTests()
        {
            if (Directory.Exists(Store))
                Directory.Delete(Store, true);
        }

        public FingerprintTests()
        {
            LicenseTestHelper.BeginBehindLicence(typeof(RaldeTraLib));
        }

        /// <summary>
        /// A plain SynchronizationContext is installed on the current thread before the service is
        /// built, and Initialize must report true.
        /// </summary>
        private static IFingerprintService NewService(string configXml = null)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            IFingerprintService service = new FutronicFingerprintService(configXml ?? ConfigXml);
            Assert.True(service.Initialize());
            return service;
        }

        private static byte[] NewFinger()
        {
            byte[] finger = new byte[64];
            Fingers.NextBytes(finger);
            return finger;
        }

        /// <summary>
        /// Puts the finger on the reader, starts an operation and waits for what its completion
        /// event hands to done.
        /// </summary>
        private static T Complete<T>(byte[] finger, Action<TaskCompletionSource<T>> start)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            // Set before the operation starts, so the reader already holds the finger when asked.
            FutronicSdkBase.Finger = finger;
            start(done);
            // A missing completion event fails after 20 s instead of hanging; Result is read only
            // once the task has finished.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "no completion event");
            return done.Task.Result;
        }

        private static IFingerprint EnrollAndSave(IFingerprintService service, byte[] finger, string id)
        {
            return Complete<IFingerprint>(finger, done =>
            {
                // TrySetResult, so a further completion event after the first cannot throw.
                service.OnEnrollComplete += (print, error) => done.TrySetResult(print);
                service.EnrollAndSaveFingerprint(id, FingerType.RightIndex);
            });
        }

        private static IFingerprint Identify(IFingerprintService service, byte[] finger)
        {
            return Complete<IFingerprint>(finger, done =>
            {
                service.OnIdentifyComplete += (print, error) => done.TrySetResult(print);
                service.IdentifyFingerprint();
            });
        }

        private static bool Verify(IFingerprintService service, byte[] finger, string id)
        {
            return Complete<bool>(finger, done =>
            {
                // True only for the asked id with a print and no error; any other completion gives
                // false.
                service.OnVerifyComplete += (verifyId, print, error) => done.TrySetResult(verifyId == id && print != null && error == null);
                service.VerifiyFingerprint(id);
            });
        }

        [Fact]
        public void EnrolledFingerIsIdentifiedAndVerified()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The vendor's name upper-cases with a dotted capital I under a Turkish culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            // Only the factory call runs under tr-TR; the previous culture is put back before
            // anything else.
            IFingerprintService service = FingerprintServiceFactory.GetFingerprintService(ConfigXml);
            Thread.CurrentThread.CurrentCulture = culture;
            service.Initialize();
            // Files that are not fingerprints share the store's folder.
            File.WriteAllText(Path.Combine(Store, "Settings.xml"), "");
            byte[] finger = NewFinger();

            IFingerprint enrolled = EnrollAndSave(service, finger, "fptest.alice");
            // The saved template is exactly the 64 bytes the reader gave.
            Assert.Equal(finger, enrolled.TemplateBytes);
            // The ?. turns a null from Identify into a null id, so the assertion fails instead of
            // throwing.
            Assert.Equal("fptest.alice", Identify(service, finger)?.Id);
            Assert.True(Verify(service, finger, "fptest.alice"));
        }

        [Fact]
        public void ADifferentFingerIsNeitherIdentifiedNorVerified()
        {
            IFingerprintService service = NewService();
            EnrollAndSave(service, NewFinger(), "fptest-bob");
            byte[] other = NewFinger();

            Assert.Null(Identify(service, other));
            Assert.False(Verify(service, other, "fptest-bob"));
        }

        [Fact]
        public void VerifyOfAnUnknownIdFails()
        {
            IFingerprintService service = NewService();
            // Assert.Throws requires the exact type Exception, not a subclass, and the call must
            // throw at once rather than report through the event.
            Assert.Throws<Exception>(() => service.VerifiyFingerprint("fptest-nobody"));
            // A refused verify leaves no verification running.
            Assert.False(service.IsVerifyingFingerprint());
        }

        [Fact]
        public void AFailedSaveCompletesTheEnrolmentOnceWithItsError()
        {
            // Named with a Guid, so this test's store is its own.
            string store = Path.Combine(Path.GetTempPath(), "fptest-unsaved-" + Guid.NewGuid().ToString("N"));
            IFingerprintService service = NewService(ConfigXml.Replace(Store, store));
            // The store folder becomes a plain file, so the save throws.
            Directory.Delete(store);
            // The path now names a plain file, which the finally block deletes.
            File.WriteAllText(store, "");
            int completions = 0;
            try
            {
                Exception error = Complete<Exception>(NewFinger(), done =>
                {
                    // Counted with Interlocked, as the handler may run on another thread.
                    service.OnEnrollComplete += (print, e) => { Interlocked.Increment(ref completions); done.TrySetResult(e); };
                    service.EnrollAndSaveFingerprint("fptest-erin", FingerType.RightIndex);
                });
                // A second's wait before counting gives a second completion time to show.
                Thread.Sleep(1000);
                Assert.NotNull(error);
                Assert.Equal(1, completions);
            }
            finally
            {
                File.Delete(store);
            }
        }

        [Fact]
        public void NoFingerIsAFatalDeviceErrorAndTheEnrolmentFails()
        {
            IFingerprintService service = NewService();
            Exception fatal = null;
            ManualResetEventSlim fatalRaised = new ManualResetEventSlim();
            service.OnFatalException += e => { fatal = e; fatalRaised.Set(); };

            // Setting the variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("FUTRONIC_FINGER_FILE", null);
            Exception error = Complete<Exception>(null, done =>
            {
                // The result is the error only when no print came back; a print gives null and
                // fails NotNull.
                service.OnEnrollComplete += (print, e) => done.TrySetResult(print == null ? e : null);
                // The one-argument form, without a finger type.
                service.EnrollAndSaveFingerprint("fptest-carol");
            });
            Assert.NotNull(error);
            Assert.True(fatalRaised.Wait(TimeSpan.FromSeconds(20)));
            // The fatal event and the enrolment completion carry errors with the same message.
            Assert.Equal(error.Message, fatal.Message);
            Assert.False(service.IsEnrollingFingerprint());
            // Nothing is stored for the failed enrolment.
            Assert.False(service.FingprintStore.FingerprintExists("fptest-carol"));
        }

        [Fact]
        public void FileStoreDeletesATemplateWhoseIdThenNoLongerExists()
        {
            // Uses the shared folder directly, without a service.
            FileFingerprintStore store = new FileFingerprintStore(new FileFingerprintStoreConfig { FingerprintStoreDirectory = Store });
            store.SaveFingerprint(new FingerprintData { Id = "fptest-dave", FingerType = FingerType.LeftThumb, TemplateBytes = NewFinger() });

            // DeleteFingerprint returns true for an id it held; afterwards FingerprintExists is
            // false and GetFingerprint gives null.
            Assert.True(store.DeleteFingerprint("fptest-dave"));
            Assert.False(store.FingerprintExists("fptest-dave"));
            Assert.Null(store.GetFingerprint("fptest-dave"));
        }
    }
}
