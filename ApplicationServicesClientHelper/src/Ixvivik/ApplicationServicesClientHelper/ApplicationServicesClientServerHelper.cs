/*
 * Client side of the licensing web service. Each public method builds a ClientRequest from the
 * application information and a hardware ID, obtains an authorization key from the server,
 * attaches that key, and then makes one service call such as license verification, customer
 * registration, SMS handling or an update check. Every operation needs AppInfo.ServerURL to be
 * set; a null URL throws inside the try and ends as that operation's "Died" state. A non-zero
 * State from the key request is copied into the operation's response and returned without making
 * the second call. Exceptions raised inside the try blocks become a per-operation failure state on
 * the response object instead of reaching the caller.
 */
using System;
using Ixvivik.ApplicationServicesClientHelper.ApplicationServicesServer;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;
using System.Security.Cryptography;

namespace Ixvivik.ApplicationServicesClientHelper
{
    public class ApplicationServicesClientServerHelper
    {
        /// <summary>
        /// Copies the request fields from AppInfo and adds the given hardware ID. AuthKey stays
        /// unset here and is filled in after GetAuthKey succeeds.
        /// </summary>
        protected static ClientRequest CreateRequest(ApplicationInformation AppInfo, string HardwareID)
        {
            ClientRequest clientRequest = new ClientRequest();

            clientRequest.ActivationCode = AppInfo.ActivationCode;
            clientRequest.AppCode = AppInfo.AppCode;
            clientRequest.CustomerCode = AppInfo.CustomerCode;
            clientRequest.FeatureSet = AppInfo.FeatureSet;
            clientRequest.HardwareID = HardwareID;
            clientRequest.HardwareName = AppInfo.HardwareName;
            clientRequest.CustomData = AppInfo.CustomData;
            
            return clientRequest;
        }

        /// <summary>
        /// Copies the customer details field by field into the service's request type for
        /// RegisterCustomer.
        /// </summary>
        protected static ClientRequestCustomer CreateClientRequestCustomer(CustomerInformation CustInfo)
        {
            ClientRequestCustomer clientrequestcustomer = new ClientRequestCustomer();

            clientrequestcustomer.Address = CustInfo.Address;
            clientrequestcustomer.CompanyName = CustInfo.CompanyName;
            clientrequestcustomer.ContactName = CustInfo.ContactName;
            clientrequestcustomer.Country = CustInfo.Country;
            clientrequestcustomer.Email = CustInfo.Email;
            clientrequestcustomer.Phone = CustInfo.Phone;
            clientrequestcustomer.Postcode = CustInfo.Postcode;
            clientrequestcustomer.HardwareName = CustInfo.HardwareName;
            
            return clientrequestcustomer;
        }

        /// <summary>
        /// Uses its own server proxy pointed at ServerURL and copies State and AuthorizationKey
        /// into the caller's object, so callers read the outcome from getAuthKeyResponse rather
        /// than from a return value. A null URL or a failing service call throws, and every caller
        /// in this class makes the call inside a try.
        /// </summary>
        protected static void GetAuthKey(string ServerURL, ClientRequest clientRequest, GetAuthorizationKeyServerResponse getAuthKeyResponse)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();

            if (ServerURL != null)
            {
                Server.Url = ServerURL;
            }
            else
            {
                throw new Exception("No Server URL Defined");
            }

            GetAuthorizationKeyServerResponse KeyResponse = new GetAuthorizationKeyServerResponse();

            KeyResponse = Server.GetAuthorizationKey(clientRequest);
            
            getAuthKeyResponse.State = KeyResponse.State;
            getAuthKeyResponse.AuthorizationKey = KeyResponse.AuthorizationKey;
        }

        /// <summary>
        /// Makes two round trips: the authorization key first, then VerifyLicense with that key.
        /// Returns the server's response on success, the key request's State if that is non-zero,
        /// or VerifyLicenseDied on any exception.
        /// </summary>
        public static ApplicationServicesServer.VerifyLicenseServerResponse VerifyLicense(ApplicationInformation AppInfo, string HardwareID)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            VerifyLicenseServerResponse VerifyLicenseResponse = new VerifyLicenseServerResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                clientRequest = CreateRequest(AppInfo, HardwareID);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                // The key request must come first, because the server calls below receive the key
                // through clientRequest.AuthKey.
                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                // State 0 is treated as success; any other value is handed back as the State of
                // the license result.
                if (getauthkey.State != 0)
                {
                    VerifyLicenseResponse.State = getauthkey.State;
                    return VerifyLicenseResponse;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;
                
                // Replaces the preset response with the server's object. If this call throws, the
                // catch below sets VerifyLicenseDied on the original empty object.
                VerifyLicenseResponse = Server.VerifyLicense(clientRequest);

                return VerifyLicenseResponse;
            }
            catch
            {
                VerifyLicenseResponse.State = (int)ApplicationResponseStates.VerifyLicenseDied;
                return VerifyLicenseResponse;
            }
        }

        /// <summary>
        /// Follows the same sequence as VerifyLicense but calls the server's VerifyLicense2 and
        /// returns its response type; failures use the same VerifyLicenseDied state.
        /// </summary>
        public static ApplicationServicesServer.VerifyLicenseServerResponse2 VerifyLicense2(ApplicationInformation AppInfo, string HardwareID)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            VerifyLicenseServerResponse2 VerifyLicenseResponse = new VerifyLicenseServerResponse2();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                clientRequest = CreateRequest(AppInfo, HardwareID);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    VerifyLicenseResponse.State = getauthkey.State;
                    return VerifyLicenseResponse;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                VerifyLicenseResponse = Server.VerifyLicense2(clientRequest);

                return VerifyLicenseResponse;
            }
            catch
            {
                VerifyLicenseResponse.State = (int)ApplicationResponseStates.VerifyLicenseDied;
                return VerifyLicenseResponse;
            }
        }

        /// <summary>
        /// This overload computes the hardware ID from WMI data through
        /// ApplicationServicesHardwareIDHelper before verifying. The ID is generated outside any
        /// try, so WMI errors at that step reach the caller.
        /// </summary>
        public static ApplicationServicesServer.VerifyLicenseServerResponse VerifyLicense(ApplicationInformation AppInfo)
        {
            string strHWID = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);
            
            return VerifyLicense(AppInfo, strHWID);
        }

        /// <summary>
        /// This overload of VerifyLicense2 derives the hardware ID first, and errors from that step
        /// reach the caller in the same way.
        /// </summary>
        public static ApplicationServicesServer.VerifyLicenseServerResponse2 VerifyLicense2(ApplicationInformation AppInfo)
        {
            string strHWID = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);

            return VerifyLicense2(AppInfo, strHWID);
        }

        /// <summary>
        /// Registers the customer details together with the usual authorized request. The customer
        /// object is built before the try, so a failure while copying CustInfo, such as a null
        /// CustInfo, reaches the caller instead of becoming RegisterCustomerDied.
        /// </summary>
        public static ApplicationServicesServer.RegisterCustomerServerResponse RegisterCustomer(CustomerInformation CustInfo, ApplicationInformation AppInfo, string HardwareID)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            RegisterCustomerServerResponse RSR = new RegisterCustomerServerResponse();

            ClientRequestCustomer clientRequestCustomer = new ClientRequestCustomer();

            clientRequestCustomer = CreateClientRequestCustomer(CustInfo);

            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                clientRequest = CreateRequest(AppInfo, HardwareID);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    RSR.State = getauthkey.State;
                    return RSR;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                RSR = Server.RegisterCustomer(clientRequest, clientRequestCustomer);

                return RSR;
            }
            catch
            {
                RSR.State = (int)ApplicationResponseStates.RegisterCustomerDied;
                return RSR;
            }
        }

        /// <summary>
        /// Fetches the license for the given hardware ID after the key step. A non-zero key State
        /// is returned as it stands, and an exception becomes GetLicenseDied.
        /// </summary>
        public static ApplicationServicesServer.GetLicenseServerResponse GetLicense(ApplicationInformation AppInfo, string HardwareID)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            GetLicenseServerResponse GetLicenseResponse = new GetLicenseServerResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                clientRequest = CreateRequest(AppInfo, HardwareID);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    GetLicenseResponse.State = getauthkey.State;
                    return GetLicenseResponse;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                GetLicenseResponse = Server.GetLicense(clientRequest);
            }
            catch
            {
                GetLicenseResponse.State = (int)ApplicationResponseStates.GetLicenseDied;
                return GetLicenseResponse;
            }
            
            return GetLicenseResponse;
        }

        /// <summary>
        /// Unlike the license methods, this takes no hardware ID and computes it inside the try, so
        /// a failure of the hardware lookup also ends as SendSMSDied.
        /// </summary>
        public static SendSMSServerResponse SendSMS(ApplicationInformation AppInfo, SMSMessage smsMessage)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            SendSMSServerResponse SMSS = new SendSMSServerResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                string strHWC = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);
                
                clientRequest = CreateRequest(AppInfo, strHWC);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    SMSS.State = getauthkey.State;
                    return SMSS;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                SMSS = Server.SendSMS(clientRequest, smsMessage);
            }
            catch
            {
                // There is no return here: control falls through to the shared return below with
                // the failure state set.
                SMSS.State = (int)ApplicationResponseStates.SendSMSDied;
            }
            
            return SMSS;

        }

        /// <summary>
        /// Deletes the message identified by MessageID and MessageReference, following the same
        /// key-then-call pattern and reporting DeleteSMSDied on an exception.
        /// </summary>
        public static DeleteSMSServerResponse DeleteSMS(ApplicationInformation AppInfo, string MessageID, string MessageReference)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            DeleteSMSServerResponse DSS = new DeleteSMSServerResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                string strHWC = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);

                clientRequest = CreateRequest(AppInfo, strHWC);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    DSS.State = getauthkey.State;
                    return DSS;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                DSS = Server.DeleteSMS(clientRequest, MessageID, MessageReference);
            }
            catch
            {
                DSS.State = (int)ApplicationResponseStates.DeleteSMSDied;
            }

            return DSS;

        }

        /// <summary>
        /// Queries the SMS balance with the same key-then-call pattern; an exception becomes
        /// GetBalanceDetailsDied.
        /// </summary>
        public static SMSBalanceDetailsResponse GetSMSBalanceDetails(ApplicationInformation AppInfo)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            SMSBalanceDetailsResponse SMSS = new SMSBalanceDetailsResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                string strHWC = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);

                clientRequest = CreateRequest(AppInfo, strHWC);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    SMSS.State = getauthkey.State;
                    return SMSS;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;

                SMSS = Server.GetSMSBalanceDetails(clientRequest);
            }
            catch
            {
                SMSS.State = (int)ApplicationResponseStates.GetBalanceDetailsDied;
            }

            return SMSS;

        }

        /// <summary>
        /// Sends the caller's version details to the server's CheckForUpdates after the key step;
        /// an exception becomes CheckUpdatesDied.
        /// </summary>
        public static CheckUpdatesServerResponse CheckUpdates(ApplicationInformation AppInfo, ApplicationVersionInformation AppVer)
        {
            ApplicationServicesServer.ApplicationServicesServer Server = new ApplicationServicesServer.ApplicationServicesServer();
            CheckUpdatesServerResponse CUR = new CheckUpdatesServerResponse();
            try
            {
                if (AppInfo.ServerURL != null)
                {
                    Server.Url = AppInfo.ServerURL;
                }
                else
                {
                    throw new Exception("No Server URL Defined");
                }

                ClientRequest clientRequest = new ClientRequest();

                string strHWC = ApplicationServicesHardwareIDHelper.GetHardwareID(AppInfo);

                clientRequest = CreateRequest(AppInfo, strHWC);

                GetAuthorizationKeyServerResponse getauthkey = new GetAuthorizationKeyServerResponse();

                GetAuthKey(AppInfo.ServerURL, clientRequest, getauthkey);
                if (getauthkey.State != 0)
                {
                    CUR.State = getauthkey.State;
                    return CUR;
                }

                clientRequest.AuthKey = getauthkey.AuthorizationKey;
                
                CUR = Server.CheckForUpdates(clientRequest, AppVer);
            }
            catch
            {
                CUR.State = (int)ApplicationResponseStates.CheckUpdatesDied;
            }

            return CUR;
        }

        /// <summary>
        /// WinINet must report a connection first; only then, because of short-circuit evaluation,
        /// are the two sites probed, and a response from either one is enough.
        /// </summary>
        public static bool CheckInternetAccess()
        {
            if (ApplicationServicesOnlineConnectivityHelper.IsConnected() && ApplicationServicesOnlineConnectivityHelper.CheckWebsites(new string[] { "http://www.google.com", "http://www.microsoft.com" }, false))
                return true;

            return false;
        }

    }
}
