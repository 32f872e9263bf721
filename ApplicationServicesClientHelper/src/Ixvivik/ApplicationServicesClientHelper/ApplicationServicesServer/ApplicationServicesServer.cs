namespace Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ApplicationServicesServerSoap", Namespace="http://tempuri.org/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(BaseServerResponse))]
    public class ApplicationServicesServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetAuthorizationKeyOperationCompleted;
        
        private System.Threading.SendOrPostCallback VerifyLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback VerifyLicense2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegisterCustomerOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetSMSBalanceDetailsOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckForUpdatesOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public ApplicationServicesServer() {
            this.Url = global::Ixvivik.ApplicationServicesClientHelper.Properties.Settings.Default.ApplicationServicesClientHelper_ApplicationServicesServer_ApplicationServicesServer;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetAuthorizationKeyCompletedEventHandler GetAuthorizationKeyCompleted;
        
        /// <remarks/>
        public event VerifyLicenseCompletedEventHandler VerifyLicenseCompleted;
        
        /// <remarks/>
        public event VerifyLicense2CompletedEventHandler VerifyLicense2Completed;
        
        /// <remarks/>
        public event GetLicenseCompletedEventHandler GetLicenseCompleted;
        
        /// <remarks/>
        public event RegisterCustomerCompletedEventHandler RegisterCustomerCompleted;
        
        /// <remarks/>
        public event SendSMSCompletedEventHandler SendSMSCompleted;
        
        /// <remarks/>
        public event DeleteSMSCompletedEventHandler DeleteSMSCompleted;
        
        /// <remarks/>
        public event GetSMSBalanceDetailsCompletedEventHandler GetSMSBalanceDetailsCompleted;
        
        /// <remarks/>
        public event CheckForUpdatesCompletedEventHandler CheckForUpdatesCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetAuthorizationKey", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetAuthorizationKeyServerResponse GetAuthorizationKey(ClientRequest clientRequest) {
            object[] results = this.Invoke("GetAuthorizationKey", new object[] {
                        clientRequest});
            return ((GetAuthorizationKeyServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAuthorizationKey(ClientRequest clientRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAuthorizationKey", new object[] {
                        clientRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public GetAuthorizationKeyServerResponse EndGetAuthorizationKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetAuthorizationKeyServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetAuthorizationKeyAsync(ClientRequest clientRequest) {
            this.GetAuthorizationKeyAsync(clientRequest, null);
        }
        
        /// <remarks/>
        public void GetAuthorizationKeyAsync(ClientRequest clientRequest, object userState) {
            if ((this.GetAuthorizationKeyOperationCompleted == null)) {
                this.GetAuthorizationKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAuthorizationKeyOperationCompleted);
            }
            this.InvokeAsync("GetAuthorizationKey", new object[] {
                        clientRequest}, this.GetAuthorizationKeyOperationCompleted, userState);
        }
        
        private void OnGetAuthorizationKeyOperationCompleted(object arg) {
            if ((this.GetAuthorizationKeyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAuthorizationKeyCompleted(this, new GetAuthorizationKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerifyLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VerifyLicenseServerResponse VerifyLicense(ClientRequest clientRequest) {
            object[] results = this.Invoke("VerifyLicense", new object[] {
                        clientRequest});
            return ((VerifyLicenseServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginVerifyLicense(ClientRequest clientRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyLicense", new object[] {
                        clientRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public VerifyLicenseServerResponse EndVerifyLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((VerifyLicenseServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void VerifyLicenseAsync(ClientRequest clientRequest) {
            this.VerifyLicenseAsync(clientRequest, null);
        }
        
        /// <remarks/>
        public void VerifyLicenseAsync(ClientRequest clientRequest, object userState) {
            if ((this.VerifyLicenseOperationCompleted == null)) {
                this.VerifyLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnVerifyLicenseOperationCompleted);
            }
            this.InvokeAsync("VerifyLicense", new object[] {
                        clientRequest}, this.VerifyLicenseOperationCompleted, userState);
        }
        
        private void OnVerifyLicenseOperationCompleted(object arg) {
            if ((this.VerifyLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.VerifyLicenseCompleted(this, new VerifyLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/VerifyLicense2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public VerifyLicenseServerResponse2 VerifyLicense2(ClientRequest clientRequest) {
            object[] results = this.Invoke("VerifyLicense2", new object[] {
                        clientRequest});
            return ((VerifyLicenseServerResponse2)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginVerifyLicense2(ClientRequest clientRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("VerifyLicense2", new object[] {
                        clientRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public VerifyLicenseServerResponse2 EndVerifyLicense2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((VerifyLicenseServerResponse2)(results[0]));
        }
        
        /// <remarks/>
        public void VerifyLicense2Async(ClientRequest clientRequest) {
            this.VerifyLicense2Async(clientRequest, null);
        }
        
        /// <remarks/>
        public void VerifyLicense2Async(ClientRequest clientRequest, object userState) {
            if ((this.VerifyLicense2OperationCompleted == null)) {
                this.VerifyLicense2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnVerifyLicense2OperationCompleted);
            }
            this.InvokeAsync("VerifyLicense2", new object[] {
                        clientRequest}, this.VerifyLicense2OperationCompleted, userState);
        }
        
        private void OnVerifyLicense2OperationCompleted(object arg) {
            if ((this.VerifyLicense2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.VerifyLicense2Completed(this, new VerifyLicense2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetLicense", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public GetLicenseServerResponse GetLicense(ClientRequest clientRequest) {
            object[] results = this.Invoke("GetLicense", new object[] {
                        clientRequest});
            return ((GetLicenseServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetLicense(ClientRequest clientRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetLicense", new object[] {
                        clientRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public GetLicenseServerResponse EndGetLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((GetLicenseServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetLicenseAsync(ClientRequest clientRequest) {
            this.GetLicenseAsync(clientRequest, null);
        }
        
        /// <remarks/>
        public void GetLicenseAsync(ClientRequest clientRequest, object userState) {
            if ((this.GetLicenseOperationCompleted == null)) {
                this.GetLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseOperationCompleted);
            }
            this.InvokeAsync("GetLicense", new object[] {
                        clientRequest}, this.GetLicenseOperationCompleted, userState);
        }
        
        private void OnGetLicenseOperationCompleted(object arg) {
            if ((this.GetLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseCompleted(this, new GetLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RegisterCustomer", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RegisterCustomerServerResponse RegisterCustomer(ClientRequest clientRequest, ClientRequestCustomer customer) {
            object[] results = this.Invoke("RegisterCustomer", new object[] {
                        clientRequest,
                        customer});
            return ((RegisterCustomerServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginRegisterCustomer(ClientRequest clientRequest, ClientRequestCustomer customer, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterCustomer", new object[] {
                        clientRequest,
                        customer}, callback, asyncState);
        }
        
        /// <remarks/>
        public RegisterCustomerServerResponse EndRegisterCustomer(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((RegisterCustomerServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void RegisterCustomerAsync(ClientRequest clientRequest, ClientRequestCustomer customer) {
            this.RegisterCustomerAsync(clientRequest, customer, null);
        }
        
        /// <remarks/>
        public void RegisterCustomerAsync(ClientRequest clientRequest, ClientRequestCustomer customer, object userState) {
            if ((this.RegisterCustomerOperationCompleted == null)) {
                this.RegisterCustomerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterCustomerOperationCompleted);
            }
            this.InvokeAsync("RegisterCustomer", new object[] {
                        clientRequest,
                        customer}, this.RegisterCustomerOperationCompleted, userState);
        }
        
        private void OnRegisterCustomerOperationCompleted(object arg) {
            if ((this.RegisterCustomerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterCustomerCompleted(this, new RegisterCustomerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendSMS", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SendSMSServerResponse SendSMS(ClientRequest clientRequest, SMSMessage smsMessage) {
            object[] results = this.Invoke("SendSMS", new object[] {
                        clientRequest,
                        smsMessage});
            return ((SendSMSServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSendSMS(ClientRequest clientRequest, SMSMessage smsMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendSMS", new object[] {
                        clientRequest,
                        smsMessage}, callback, asyncState);
        }
        
        /// <remarks/>
        public SendSMSServerResponse EndSendSMS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SendSMSServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void SendSMSAsync(ClientRequest clientRequest, SMSMessage smsMessage) {
            this.SendSMSAsync(clientRequest, smsMessage, null);
        }
        
        /// <remarks/>
        public void SendSMSAsync(ClientRequest clientRequest, SMSMessage smsMessage, object userState) {
            if ((this.SendSMSOperationCompleted == null)) {
                this.SendSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendSMSOperationCompleted);
            }
            this.InvokeAsync("SendSMS", new object[] {
                        clientRequest,
                        smsMessage}, this.SendSMSOperationCompleted, userState);
        }
        
        private void OnSendSMSOperationCompleted(object arg) {
            if ((this.SendSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendSMSCompleted(this, new SendSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DeleteSMS", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DeleteSMSServerResponse DeleteSMS(ClientRequest clientRequest, string MessageID, string MessageReference) {
            object[] results = this.Invoke("DeleteSMS", new object[] {
                        clientRequest,
                        MessageID,
                        MessageReference});
            return ((DeleteSMSServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDeleteSMS(ClientRequest clientRequest, string MessageID, string MessageReference, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DeleteSMS", new object[] {
                        clientRequest,
                        MessageID,
                        MessageReference}, callback, asyncState);
        }
        
        /// <remarks/>
        public DeleteSMSServerResponse EndDeleteSMS(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((DeleteSMSServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void DeleteSMSAsync(ClientRequest clientRequest, string MessageID, string MessageReference) {
            this.DeleteSMSAsync(clientRequest, MessageID, MessageReference, null);
        }
        
        /// <remarks/>
        public void DeleteSMSAsync(ClientRequest clientRequest, string MessageID, string MessageReference, object userState) {
            if ((this.DeleteSMSOperationCompleted == null)) {
                this.DeleteSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteSMSOperationCompleted);
            }
            this.InvokeAsync("DeleteSMS", new object[] {
                        clientRequest,
                        MessageID,
                        MessageReference}, this.DeleteSMSOperationCompleted, userState);
        }
        
        private void OnDeleteSMSOperationCompleted(object arg) {
            if ((this.DeleteSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteSMSCompleted(this, new DeleteSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetSMSBalanceDetails", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SMSBalanceDetailsResponse GetSMSBalanceDetails(ClientRequest clientRequest) {
            object[] results = this.Invoke("GetSMSBalanceDetails", new object[] {
                        clientRequest});
            return ((SMSBalanceDetailsResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSMSBalanceDetails(ClientRequest clientRequest, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetSMSBalanceDetails", new object[] {
                        clientRequest}, callback, asyncState);
        }
        
        /// <remarks/>
        public SMSBalanceDetailsResponse EndGetSMSBalanceDetails(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SMSBalanceDetailsResponse)(results[0]));
        }
        
        /// <remarks/>
        public void GetSMSBalanceDetailsAsync(ClientRequest clientRequest) {
            this.GetSMSBalanceDetailsAsync(clientRequest, null);
        }
        
        /// <remarks/>
        public void GetSMSBalanceDetailsAsync(ClientRequest clientRequest, object userState) {
            if ((this.GetSMSBalanceDetailsOperationCompleted == null)) {
                this.GetSMSBalanceDetailsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetSMSBalanceDetailsOperationCompleted);
            }
            this.InvokeAsync("GetSMSBalanceDetails", new object[] {
                        clientRequest}, this.GetSMSBalanceDetailsOperationCompleted, userState);
        }
        
        private void OnGetSMSBalanceDetailsOperationCompleted(object arg) {
            if ((this.GetSMSBalanceDetailsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetSMSBalanceDetailsCompleted(this, new GetSMSBalanceDetailsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/CheckForUpdates", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public CheckUpdatesServerResponse CheckForUpdates(ClientRequest clientRequest, ApplicationVersionInformation AppVer) {
            object[] results = this.Invoke("CheckForUpdates", new object[] {
                        clientRequest,
                        AppVer});
            return ((CheckUpdatesServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCheckForUpdates(ClientRequest clientRequest, ApplicationVersionInformation AppVer, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckForUpdates", new object[] {
                        clientRequest,
                        AppVer}, callback, asyncState);
        }
        
        /// <remarks/>
        public CheckUpdatesServerResponse EndCheckForUpdates(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((CheckUpdatesServerResponse)(results[0]));
        }
        
        /// <remarks/>
        public void CheckForUpdatesAsync(ClientRequest clientRequest, ApplicationVersionInformation AppVer) {
            this.CheckForUpdatesAsync(clientRequest, AppVer, null);
        }
        
        /// <remarks/>
        public void CheckForUpdatesAsync(ClientRequest clientRequest, ApplicationVersionInformation AppVer, object userState) {
            if ((this.CheckForUpdatesOperationCompleted == null)) {
                this.CheckForUpdatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckForUpdatesOperationCompleted);
            }
            this.InvokeAsync("CheckForUpdates", new object[] {
                        clientRequest,
                        AppVer}, this.CheckForUpdatesOperationCompleted, userState);
        }
        
        private void OnCheckForUpdatesOperationCompleted(object arg) {
            if ((this.CheckForUpdatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckForUpdatesCompleted(this, new CheckForUpdatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
