using System;
using Ixvivik.ApplicationServicesClientHelper.DataTypes;
using Ixvivik.ApplicationServicesClientUI;

namespace Examples
{
    /// <summary>
    /// Opens the licence dialog as a host program does, with its licence server at the URL given
    /// (the stand-in, stubs/LicenseServer, by default), and prints what the dialog hands back.
    /// </summary>
    static class LicenceExample
    {
        public static int Run(string[] args)
        {
            ApplicationInformation appInfo = new ApplicationInformation
            {
                AppCode = "EXAMPLE",
                CustomerCode = "",
                FeatureSet = "0",
                ServerURL = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/ApplicationServicesServer.asmx"
            };
            ApplicationResponse response = new ApplicationServicesClientUI().ShowClientForm(appInfo,
                new ApplicationGUIInformation { ApplicationSupportNumber = "Support: 0800 000000" }, new CustomerInformation(), Mode.DefaultLicenseMode);
            Console.WriteLine("State:            " + response.State + " (" + (ApplicationResponseStates)response.State + ")");
            Console.WriteLine("CancelledLicense: " + response.CancelledLicense);
            Console.WriteLine("LicenseCode:      " + response.LicenseCode);
            Console.WriteLine("CustomerCode:     " + response.CustomerCode);
            Console.WriteLine("ActivationCode:   " + response.ActivationCode);
            Console.WriteLine("FeatureSet:       " + response.FeatureSet);
            return response.State == 0 ? 0 : 1;
        }
    }
}
