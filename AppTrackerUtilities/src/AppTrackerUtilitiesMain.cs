/*
 * Starts the utilities desktop application. It installs the session and database helper
 * singletons, sets up branding from the data directory, then loads configuration and logging. It
 * then opens the database as the admin user, sets the database IDs and optional touch-screen
 * support, and finally runs the main form. Each step relies on state set by the ones before it, so
 * the order of calls matters. Any exception during startup is logged and shown in a message box,
 * and Main returns without running the form.
 */
using System;
using System.Windows.Forms;
using AppTrackerUtilities;
using Ixvivik.TouchScreenGUI;
using Ixvivik.IxvivikCommon;
using Ixvivik.IxvivikCommon.GeneralHelper;
using AppTracker.Common;
using AppTracker.Common.Config;
using log4net;
using AppTracker.Common.DataTypes;



namespace AppTrackerUtilities
{
    public class AppTrackerUtilitiesMain
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AppTrackerUtilitiesMain));

        /// <summary>
        /// Returns true only when the component model's license usage mode is design time, that is,
        /// when the code runs inside a designer.
        /// </summary>
        public static bool DesignMode()
        {
            return System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;
        }

        /// <summary>
        /// Set in Main from the database's admin user; its UserID becomes the database helper's
        /// current user.
        /// </summary>
        public static AT_User ADMIN_USER;

        [STAThread]
        public static void Main()
        {
            try
            {
                AppTrackerSession.Instance = new AppTrackerStaticSession();
                AppTrackerDatabaseHelper.Instance = new AppTrackerDatabaseHelper();

                string brandName = AppTrackerConfigHelper.GetBrandName();
                string dataDirectory = AppTrackerConfigHelper.GetDataDirectory();
                // The path is built by plain concatenation, so the data directory must end with a
                // backslash; for example, data directory Data\ and brand B give Data\Brand\B\.
                string brandDirectory = dataDirectory + "Brand\\" + brandName + "\\";
                AppTrackerBrand.BrandHelper.Initialize(brandName, brandDirectory);

                IxvivikCommonLib.VerifyLicense("YOUR_IXVIVIK_COMMON_LICENSE_KEY");

                // The application-name config comes from the brand's files, so branding must be
                // initialized first, and it must be loaded before ReadConfigFile, which takes it
                // as an argument.
                ApplicationNameConfig appNameConfig = (ApplicationNameConfig)XmlHelper.ReadXml(AppTrackerBrand.BrandHelper.GetBrandFileStream(
                  AppTrackerBrand.BrandHelper.BRAND_CONFIG_PATH + "ApplicationNameConfig.xml"), typeof(ApplicationNameConfig));

                AppTrackerConfigHelper.ReadConfigFile(brandName, appNameConfig);
                // Logging is configured only after the config is read, because the log4net file
                // and the logs directory both come from it.
                AppTrackerConfigHelper.ConfigureLog4Net(AppTrackerConfig.Config.ApplicationNameConfig.ApplicationConfigDirectory + "log4net.xml",
                                    AppTrackerConfig.Config.ApplicationNameConfig.ApplicationLogsDirectory);
                AppTrackerConfigHelper.SetupDatabase();

                // Fetched only after SetupDatabase, since the lookup goes through the database
                // helper.
                ADMIN_USER = AppTrackerDatabaseHelper.Instance.GetAdminUser();
                AppTrackerDatabaseHelper.Instance.CurrentUserID = ADMIN_USER.UserID;

                int siteID = (AppTrackerConfig.Config.GeneralConfig == null) ? 0 :
                      AppTrackerConfig.Config.GeneralConfig.CompanyConfig.SiteID;

                AppTrackerConfigHelper.SetGeneralConfig();
                AppTrackerConfigHelper.SetLicenseConfig();
                AppTrackerConfigHelper.SetVersionConfig();

                // Built after SetGeneralConfig, because it reads GeneralConfig's SiteID together
                // with the terminal ID.
                AppTrackerDatabaseHelper.Instance.IDConfig = new DatabaseIdsConfig()
                {
                    CompanyID = 1,
                    ActiveSiteID = Convert.ToInt32(AppTrackerConfig.Config.GeneralConfig.CompanyConfig.SiteID),
                    TerminalID = Convert.ToInt32(AppTrackerConfig.Config.ApplicationTerminalConfig.TerminalID)
                };

                if (AppTrackerConfig.Config.GeneralConfig.HardwareConfig.TouchScreenConfig.TouchScreenEnabled)
                {
                    InitTouchScreen(AppTrackerConfig.Config.ThemeConfig.TouchScreenKeyboardTheme);
                }

                AppTrackerConfigHelper.SetConfig();

                CalendarConfigHelper.SetConfig();

                frmAppTrackerUtilitiesMain form = new frmAppTrackerUtilitiesMain();
                Logger.Info("Main(): " + brandName + " Utilities started.");
                // Blocks on the message loop until the main form closes.
                Application.Run(form);
            }
            catch (Exception e)
            {
                Logger.Error("Main(): Error starting application - " + e.StackTrace + e.InnerException + e.Message, e);
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }


        /// <summary>
        /// The touch-screen library's license is verified before it is initialized with the
        /// keyboard theme name.
        /// </summary>
        protected static void InitTouchScreen(string ThemeName)
        {
            TouchScreenLib.VerifyLicense("YOUR_TOUCHSCREEN_LICENSE_KEY");
            TouchScreenLib.Initialize(ThemeName);
        }


    }
}
