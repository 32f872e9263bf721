namespace Ixvivik.ApplicationServicesClientHelper.DataTypes
{
    /// <summary>
    /// All the states possible within the ApplicationServicesClientHelper.
    /// </summary>
    public enum ApplicationResponseStates
    {
        /// <summary>
        /// A method completed successfully.
        /// </summary>
        MethodSucceeded,
        /// <summary>
        /// A method failed because no Internet connection was detected.
        /// </summary>
        NoInternet,
        /// <summary>
        /// The license could not be verified on the phone, and so was requested from the server.
        /// </summary>
        PhoneLicenseCheckFailed,
        /// <summary>
        /// They didn't finish the purchase they started in the configuration or changeDetails form, and so we are waiting again for them to complete it.
        /// </summary>
        InternetLicenseCheckFailed,
        /// <summary>
        /// Renewal or Reactivation failed.
        /// </summary>
        RenewLicenseFailed,
        /// <summary>
        /// The user cancelled on the GetLicense form.
        /// </summary>
        CancelledOnFirstForm,
        /// <summary>
        /// The user closed the form before completing the method. Catch-all state for closing or cancelling the form.
        /// </summary>
        ClosedTheForm = 7,
        /// <summary>
        /// The GetLicense method encountered an exception.
        /// </summary>
        GetLicenseDied,
        /// <summary>
        /// The RegisterCustomer method encountered an exception.
        /// </summary>
        RegisterCustomerDied,
        /// <summary>
        /// The VerifyLicense method encountered an exception.
        /// </summary>
        VerifyLicenseDied,
        /// <summary>
        /// The SendSMS method encountered an exception.
        /// </summary>
        SendSMSDied,
        /// <summary>
        /// The DeleteSMS method encountered an exception.
        /// </summary>
        DeleteSMSDied,
        /// <summary>
        /// The GetTopupDetails method encountered an exception.
        /// </summary>
        GetBalanceDetailsDied,
        /// <summary>
        /// The CheckUpdates method encountered an exception.
        /// </summary>
        CheckUpdatesDied
    }
}
