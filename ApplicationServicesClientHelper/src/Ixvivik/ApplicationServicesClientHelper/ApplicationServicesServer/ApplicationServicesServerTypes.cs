/*
 * Holds the XML-serializable request and response classes for the licence server calls. Every
 * response derives from BaseServerResponse, so a caller checks State the same way for any call;
 * subclasses add only what a call returns, and several add nothing. ClientRequest and
 * ClientRequestCustomer are the data sent to the server. XmlType puts every one of these types in
 * the same XML namespace.
 */
namespace Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer {
    using System.Xml.Serialization;
    using Ixvivik.ApplicationServicesClientHelper.DataTypes;

    /// <summary>
    /// What every server call answers. State 0 is success; any other value is the reason it failed.
    /// </summary>
    [XmlType(Namespace="http://tempuri.org/")]
    public class BaseServerResponse {
        
        /// <summary>
        /// An answer without a State element leaves it at 0.
        /// </summary>
        public int State { get; set; }
        
        /// <summary>
        /// The states the dialog reports back to its caller, the same numbers as ApplicationResponseStates.
        /// </summary>
        public static class ServerStates {
            /// <summary>
            /// These are compile-time copies of the enum values, so renumbering
            /// ApplicationResponseStates changes them; compare State against these names rather
            /// than literals.
            /// </summary>
            public const int Success = (int)ApplicationResponseStates.MethodSucceeded;
            public const int NoInternetAccess = (int)ApplicationResponseStates.NoInternet;
            public const int EmptyResults = (int)ApplicationResponseStates.PhoneLicenseCheckFailed;
            public const int Failure = (int)ApplicationResponseStates.InternetLicenseCheckFailed;
            public const int LicenseVerificationFailed = (int)ApplicationResponseStates.RenewLicenseFailed;
            public const int LicensingCancelled = (int)ApplicationResponseStates.CancelledOnFirstForm;
            public const int LicensingClosed = (int)ApplicationResponseStates.ClosedTheForm;
        }
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class GetAuthorizationKeyServerResponse : BaseServerResponse {
        public string AuthorizationKey { get; set; }
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class VerifyLicenseServerResponse : BaseServerResponse {
        /// <summary>
        /// XmlSerializer maps this enum by member name, so a name the enum lacks makes reading the
        /// answer fail.
        /// </summary>
        public VerifyLicenseMethodStates MethodState { get; set; }
        public string CustomerCode { get; set; }
    }
    
    /// <summary>
    /// Carries only State.
    /// </summary>
    [XmlType(Namespace="http://tempuri.org/")]
    public class VerifyLicenseServerResponse2 : BaseServerResponse {
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class RegisterCustomerServerResponse : BaseServerResponse {
        public string CustomerCode { get; set; }
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class GetLicenseServerResponse : BaseServerResponse {
        /// <summary>
        /// Same four codes as ApplicationResponse, so a successful answer can be copied across by
        /// name.
        /// </summary>
        public string LicenseCode { get; set; }
        public string CustomerCode { get; set; }
        public string ActivationCode { get; set; }
        public string FeatureSet { get; set; }
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class SendSMSServerResponse : BaseServerResponse {
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class DeleteSMSServerResponse : BaseServerResponse {
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class SMSBalanceDetailsResponse : BaseServerResponse {
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class CheckUpdatesServerResponse : BaseServerResponse {
    }
    
    /// <summary>
    /// Sent with every call: the application's codes, the machine, and the key from GetAuthorizationKey.
    /// </summary>
    [XmlType(Namespace="http://tempuri.org/")]
    public class ClientRequest {
        /// <summary>
        /// Besides values named as in ApplicationInformation, it carries HardwareID and AuthKey,
        /// which that class lacks.
        /// </summary>
        public string ActivationCode { get; set; }
        public string AppCode { get; set; }
        public string CustomerCode { get; set; }
        public string FeatureSet { get; set; }
        public string HardwareID { get; set; }
        public string HardwareName { get; set; }
        public string CustomData { get; set; }
        public string AuthKey { get; set; }
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class ClientRequestCustomer {
        /// <summary>
        /// Same eight properties as CustomerInformation.
        /// </summary>
        public string Address { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Postcode { get; set; }
        public string HardwareName { get; set; }
    }
    
    /// <summary>
    /// This and ApplicationVersionInformation have no properties, so they serialize as empty
    /// elements.
    /// </summary>
    [XmlType(Namespace="http://tempuri.org/")]
    public class SMSMessage {
    }
    
    [XmlType(Namespace="http://tempuri.org/")]
    public class ApplicationVersionInformation {
    }
}
