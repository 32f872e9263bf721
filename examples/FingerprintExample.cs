/*
 * Console demo of the fingerprint service. It verifies the licence, creates the service from
 * inline XML that names a file store folder, attaches console handlers to every event, then runs
 * enrol, identify and verify in that order. After starting each step, the main thread waits on one
 * AutoResetEvent that the complete handlers set, so the steps never overlap. Any error, or 30
 * seconds with no completion, ends the run with exit code 1.
 */
using System;
using System.IO;
using System.Threading;
using Ixvivik.RaldeTra;
using Ixvivik.RaldeTra.Fingerprint;

namespace Examples
{
    /// <summary>
    /// Enrols the finger on the reader under an id in a store folder, then identifies and verifies
    /// it, printing the service's events. Arguments: licence key, store folder, id.
    /// </summary>
    static class FingerprintExample
    {
        public static int Run(string[] args)
        {
            try
            {
                // If the licence is refused, the message is printed and the run exits with 1
                // before the reader is used.
                RaldeTraLib.VerifyLicense(args.Length > 0 ? args[0] : string.Empty);
            }
            catch (Exception e)
            {
                Console.WriteLine("The fingerprint licence was refused: " + e.Message);
                return 1;
            }
            // If not given, the store is a fingerprints folder under the temp directory and the id
            // is customer1.
            string store = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "fingerprints");
            string id = args.Length > 2 ? args[2] : "customer1";

            // The service captures the current synchronization context when it is made.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The store path is pasted into the XML without escaping, so it must not contain XML
            // special characters such as < or &.
            IFingerprintService service = FingerprintServiceFactory.GetFingerprintService(
                "<FutronicFingerprintServiceConfig><FileFingerprintStoreConfig><FingerprintStoreDirectory>" + store
                + "</FingerprintStoreDirectory></FileFingerprintStoreConfig></FutronicFingerprintServiceConfig>");
            // A console has no UI thread: events come in order on the reader's thread.
            service.NotifyEventsOnUIThread = false;

            AutoResetEvent done = new AutoResetEvent(false);
            bool failed = false;
            // All three complete events share this handler. It records whether the step failed and
            // releases the main thread that is waiting.
            Action<string, Exception> complete = (text, error) =>
            {
                failed = error != null;
                Console.WriteLine(error != null ? "Error: " + error.Message : text);
                done.Set();
            };
            service.OnFatalException += e => Console.WriteLine("Fatal: " + e.Message);
            service.OnFingerDown += () => Console.WriteLine("Finger down");
            service.OnFingerUp += () => Console.WriteLine("Finger up");
            service.OnFingerImageAcquired += image => Console.WriteLine("Image " + image.Width + "x" + image.Height);
            service.OnEnrollReady += () => Console.WriteLine("Enrol: put your finger on the reader");
            // The ?. operators let the message be built even when no fingerprint is passed. On an
            // error, only the error message is printed.
            service.OnEnrollComplete += (print, error) => complete("Enrolled " + print?.Id + " (quality " + print?.Qaulity + ")", error);
            service.OnIdentifyReady += () => Console.WriteLine("Identify: put your finger on the reader");
            service.OnIdentifyComplete += (print, error) => complete("Identified: " + (print != null ? print.Id : "nobody"), error);
            service.OnVerifyReady += () => Console.WriteLine("Verify: put your finger on the reader");
            service.OnVerifyComplete += (verifyId, print, error) => complete("Verified " + verifyId + ": " + (print != null), error);

            service.Initialize();
            // The three steps share one AutoResetEvent, and because it resets automatically each
            // wait uses up exactly one completion.
            foreach (Action step in new Action[] { () => service.EnrollAndSaveFingerprint(id), service.IdentifyFingerprint, () => service.VerifiyFingerprint(id) })
            {
                step();
                // A 30 second timeout or a reported error returns 1 here, without calling
                // DeInitialize.
                if (!done.WaitOne(TimeSpan.FromSeconds(30)) || failed)
                    return 1;
            }
            // This line is reached only when all three steps have completed without error.
            service.DeInitialize();
            return 0;
        }
    }
}
