namespace Ixvivik.ApplicationServicesClientHelper.DataTypes
{
    /// <summary>
    /// The application being licensed, its codes and where its licence server is.
    /// </summary>
    public class ApplicationInformation
    {
        public string ActivationCode { get; set; }
        public string AppCode { get; set; }
        public string CustomerCode { get; set; }
        public string FeatureSet { get; set; }
        public string HardwareName { get; set; }
        public string CustomData { get; set; }
        public string ServerURL { get; set; }
        public string LicenseCode { get; set; }
        /// <summary>
        /// Any value other than empty skips the hardware check of a licence code.
        /// </summary>
        public string AltHardwareID { get; set; } = "";
        public string TermsUrl { get; set; }
        public string LicenseAgreementPath { get; set; }
    }
}
