namespace Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer {
    /// <remarks/>
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.0.30319.34230")]
    [System.Xml.Serialization.XmlType(Namespace="http://tempuri.org/")]
    public enum VerifyLicenseMethodStates {
        
        /// <remarks/>
        MethodFailed,
        
        /// <remarks/>
        MethodSucceded,
        
        /// <remarks/>
        CustomerExists,
        
        /// <remarks/>
        NewCustomer,
        
        /// <remarks/>
        MethodSuccededRenewal,
    }
}
