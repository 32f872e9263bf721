namespace Ixvivik.ApplicationServicesClientHelper.DataTypes
{
    /// <summary>
    /// What the licence dialog hands back: a state (ApplicationResponseStates) and the codes it obtained.
    /// </summary>
    public class ApplicationResponse
    {
        public int State { get; set; }
        public bool CancelledLicense { get; set; }
        public string LicenseCode { get; set; }
        public string CustomerCode { get; set; }
        public string ActivationCode { get; set; }
        public string FeatureSet { get; set; }
    }
}
