/*
 * Maps feature numbers to each feature's name, description and install, check and uninstall script
 * text, with a lookup that yields null for absent features.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AppTrackerFeatures
{
    public class FeatureConfig
    {   
        public Dictionary<FeatureNumber, Feature> Features { get; set; }

        /// <summary>
        /// Returns null instead of throwing when the number is not a key or Features itself is
        /// null, because the bare catch takes every exception.
        /// </summary>
        public Feature GetFeature(FeatureNumber FeatureNumber)
        {
            try
            {
                return Features[FeatureNumber];
            }
            catch
            {
                return null;
            }
        }
    }

    public class Feature
    {
        public FeatureNumber FeatureNumber { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string InstallScript { get; set; }
        public string CheckScript { get; set; }
        public string UninstallScript { get; set; }
    }

    /// <summary>
    /// Each value is a distinct power of two held in a long, so values can be ORed into one mask;
    /// the XmlEnum names make XML carry the plain number, e.g. text "512" reads as
    /// AdvancedManagement.
    /// </summary>
    public enum FeatureNumber : long
    {
        [XmlEnum("1")] Core = 1,

        [XmlEnum("2")] Calendar1 = 2,
        [XmlEnum("4")] Calendar2 = 4,
        [XmlEnum("8")] Calendar3 = 8,
        [XmlEnum("16")] Calendar4 = 16,
        [XmlEnum("32")] Calendar5 = 32,
        [XmlEnum("64")] Calendar6 = 64,
        [XmlEnum("128")] Calendar7 = 128,
        [XmlEnum("256")] Calendar8 = 256,

        [XmlEnum("512")] AdvancedManagement = 512,
        [XmlEnum("1024")] AdvancedReports = 1024,
        [XmlEnum("2048")] Marketing = 2048,
        [XmlEnum("4096")] AdvancedCRM = 4096,

        [XmlEnum("8192")] FingerprintReader = 8192,
        [XmlEnum("16384")] TimerManager = 16384,
        [XmlEnum("32768")] Loyalty = 32768,
        [XmlEnum("65536")] GiftVouchers = 65536,

        [XmlEnum("131072")] PaymentGateway = 131072,
        [XmlEnum("262144")] CallerId = 262144,
        [XmlEnum("524288")] OnlineBooking = 524288,
        [XmlEnum("1048576")] WebView = 1048576,
        [XmlEnum("2097152")] MultiSite = 2097152,
        [XmlEnum("4194304")] SignaturePad = 4194304,
        [XmlEnum("8388608")] Diary = 8388608
    }
}
