/*
 * Defines the completion event arguments and handler delegates for the asynchronous server calls.
 * Each call's arguments derive from one generic base that keeps the call's raw results array and
 * returns its first element, cast to that call's response type, as Result. Reading Result first
 * rethrows the call's error or reports its cancellation through AsyncCompletedEventArgs. The
 * constructors are internal, so only this assembly creates these arguments.
 */
namespace Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer {
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The answer of an asynchronous call, handed to its Completed event.
    /// </summary>
    public class ServerCompletedEventArgs<T> : AsyncCompletedEventArgs {
        
        /// <summary>
        /// Only element 0 is ever read.
        /// </summary>
        private object[] results;
        
        internal ServerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <summary>
        /// Throws when Error is set or Cancelled is true, so handlers should check those before
        /// reading Result.
        /// </summary>
        public T Result {
            get {
                this.RaiseExceptionIfNecessary();
                // A null element gives null for a class T; an element of another type throws
                // InvalidCastException.
                return ((T)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// Each delegate and subclass pair below only fixes T to one call's response type and adds no
    /// members.
    /// </summary>
    public delegate void GetAuthorizationKeyCompletedEventHandler(object sender, GetAuthorizationKeyCompletedEventArgs e);
    public class GetAuthorizationKeyCompletedEventArgs : ServerCompletedEventArgs<GetAuthorizationKeyServerResponse> {
        internal GetAuthorizationKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public delegate void VerifyLicenseCompletedEventHandler(object sender, VerifyLicenseCompletedEventArgs e);
    public class VerifyLicenseCompletedEventArgs : ServerCompletedEventArgs<VerifyLicenseServerResponse> {
        internal VerifyLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    /// <summary>
    /// Result here is VerifyLicenseServerResponse2, which carries only State.
    /// </summary>
    public delegate void VerifyLicense2CompletedEventHandler(object sender, VerifyLicense2CompletedEventArgs e);
    public class VerifyLicense2CompletedEventArgs : ServerCompletedEventArgs<VerifyLicenseServerResponse2> {
        internal VerifyLicense2CompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public delegate void GetLicenseCompletedEventHandler(object sender, GetLicenseCompletedEventArgs e);
    public class GetLicenseCompletedEventArgs : ServerCompletedEventArgs<GetLicenseServerResponse> {
        internal GetLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public delegate void RegisterCustomerCompletedEventHandler(object sender, RegisterCustomerCompletedEventArgs e);
    public class RegisterCustomerCompletedEventArgs : ServerCompletedEventArgs<RegisterCustomerServerResponse> {
        internal RegisterCustomerCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public delegate void SendSMSCompletedEventHandler(object sender, SendSMSCompletedEventArgs e);
    public class SendSMSCompletedEventArgs : ServerCompletedEventArgs<SendSMSServerResponse> {
        internal SendSMSCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public delegate void DeleteSMSCompletedEventHandler(object sender, DeleteSMSCompletedEventArgs e);
    public class DeleteSMSCompletedEventArgs : ServerCompletedEventArgs<DeleteSMSServerResponse> {
        internal DeleteSMSCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    /// <summary>
    /// The response type is SMSBalanceDetailsResponse, which carries only State.
    /// </summary>
    public delegate void GetSMSBalanceDetailsCompletedEventHandler(object sender, GetSMSBalanceDetailsCompletedEventArgs e);
    public class GetSMSBalanceDetailsCompletedEventArgs : ServerCompletedEventArgs<SMSBalanceDetailsResponse> {
        internal GetSMSBalanceDetailsCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    /// <summary>
    /// Result is CheckUpdatesServerResponse, which carries only State.
    /// </summary>
    public delegate void CheckForUpdatesCompletedEventHandler(object sender, CheckForUpdatesCompletedEventArgs e);
    public class CheckForUpdatesCompletedEventArgs : ServerCompletedEventArgs<CheckUpdatesServerResponse> {
        internal CheckForUpdatesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
}
