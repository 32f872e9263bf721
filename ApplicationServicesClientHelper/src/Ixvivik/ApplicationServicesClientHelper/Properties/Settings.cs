namespace Ixvivik.ApplicationServicesClientHelper.Properties {
    using System.Configuration;

    /// <summary>
    /// The licence web service's address, read by the proxy's constructor. An application's
    /// config file may set it; by default it is the stand-in on this machine (stubs/LicenseServer).
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [ApplicationScopedSetting()]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("http://127.0.0.1:8731/ApplicationServicesServer.asmx")]
        public string ApplicationServicesClientHelper_ApplicationServicesServer_ApplicationServicesServer {
            get {
                return ((string)(this["ApplicationServicesClientHelper_ApplicationServicesServer_ApplicationServicesServer"]));
            }
        }
    }
}
