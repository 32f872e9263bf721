using System;
using System.Linq;

namespace Ixvivik.RaldeTra.Fingerprint
{
    /// <summary>
    /// Fingerprint Service Factory
    /// </summary>
    public class FingerprintServiceFactory
    {
        /// <summary>
        /// Fingerprint service for futronic
        /// </summary>
        protected static IFingerprintService FutronicFingerprintService;

        /// <summary>
        /// Will return the configured Fingerprint Service
        /// if this configuration doesn't exsist then null is returned
        /// </summary>
        public static IFingerprintService GetFingerprintService(String ConfigXml)
        {
            // The match is a case-insensitive substring test on the whole text. Any configuration
            // mentioning the word anywhere, even in a comment or value, selects this vendor. A
            // null ConfigXml throws NullReferenceException here, while any other text returns
            // null.
            if (ConfigXml.ToUpperInvariant().Contains("FUTRONIC"))
                return GetFutronicFingerprintService(ConfigXml);
            else
                return null;
        }

        /// <summary>
        /// Create a Fingerprint Service for a Futonic Device
        /// </summary>
        public static IFingerprintService GetFutronicFingerprintService(String ConfigXml)
        {
            // If the futronic fingerprint service has not been created then create it with the current config xml
            if (FutronicFingerprintService == null)
            {
                // The instance is created once and cached in a static field. Later calls return it
                // unchanged and ignore their ConfigXml, so the first configuration wins for the
                // life of the process. The check-then-create is not locked, so concurrent first
                // calls can each construct a service. Because the base constructor captures the
                // calling thread's synchronization context, the first call should come from the UI
                // thread.
                FutronicFingerprintService = new Futronic.FutronicFingerprintService(ConfigXml);
            }

            // return futronic fingerprint service
            return FutronicFingerprintService;
        }
    }
}
