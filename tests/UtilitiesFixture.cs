using System.Collections.Generic;
using System.Data;
using AppTracker.Common;
using AppTracker.Common.Config;
using AppTrackerBrand;
using Ixvivik.IxvivikCommon.DatabaseHelper;
using Ixvivik.IxvivikCommon.GeneralHelper;
using MySqlConnector;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The utilities program's start-up from behind its licence check: does the rest of Main as
    /// Main does, in the test output folder (where the program's shipped settings are copied),
    /// on a fresh database of its own. Tests of the program share it through this collection.
    /// </summary>
    public class UtilitiesFixture
    {
        public const string Collection = "Utilities";
        public const string TestDatabase = "apptracker_utiltest";

        public UtilitiesFixture()
        {
            AppTrackerSession.Instance = new AppTrackerStaticSession();
            AppTrackerDatabaseHelper.Instance = new AppTrackerDatabaseHelper();

            string brandName = AppTrackerConfigHelper.GetBrandName();
            string dataDirectory = AppTrackerConfigHelper.GetDataDirectory();
            BrandHelper.Initialize(brandName, dataDirectory + "Brand\\" + brandName + "\\");

            // Here Main checks IxvivikCommonLib's licence, which no key passes.
            ApplicationNameConfig appNameConfig = (ApplicationNameConfig)XmlHelper.ReadXml(BrandHelper.GetBrandFileStream(
                BrandHelper.BRAND_CONFIG_PATH + "ApplicationNameConfig.xml"), typeof(ApplicationNameConfig));
            AppTrackerConfigHelper.ReadConfigFile(brandName, appNameConfig);
            UseEmptyTestDatabase();
            AppTrackerConfigHelper.ConfigureLog4Net(AppTrackerConfig.Config.ApplicationNameConfig.ApplicationConfigDirectory + "log4net.xml",
                AppTrackerConfig.Config.ApplicationNameConfig.ApplicationLogsDirectory);
            AppTrackerConfigHelper.SetupDatabase();

            AppTrackerDatabaseHelper.Instance.CurrentUserID = AppTrackerDatabaseHelper.Instance.GetAdminUser().UserID;
            AppTrackerConfigHelper.SetGeneralConfig();
            AppTrackerConfigHelper.SetLicenseConfig();
            AppTrackerConfigHelper.SetVersionConfig();
            AppTrackerDatabaseHelper.Instance.IDConfig = new DatabaseIdsConfig()
            {
                CompanyID = 1,
                ActiveSiteID = AppTrackerConfig.Config.GeneralConfig.CompanyConfig.SiteID,
                TerminalID = int.Parse(AppTrackerConfig.Config.ApplicationTerminalConfig.TerminalID)
            };
            AppTrackerConfigHelper.SetConfig();
            CalendarConfigHelper.SetConfig();
        }

        /// <summary>
        /// Points the shipped connection at the test database, dropped and made anew. The rest of
        /// the connection string stays as shipped: the Config editor reads its Data Source.
        /// </summary>
        private static void UseEmptyTestDatabase()
        {
            DatabaseConnectionConfig shipped = AppTrackerConfig.Config.DatabaseConnectionConfig;
            MySqlConnectionStringBuilder server = new MySqlConnectionStringBuilder(shipped.ConnectionString) { Database = "" };
            new MySqlInterface().ExecuteDataset(server.ConnectionString, 30, CommandType.Text,
                "DROP DATABASE IF EXISTS " + TestDatabase + "; CREATE DATABASE " + TestDatabase, null);
            shipped.ConnectionString = shipped.ConnectionString.Replace("Database=apptracker;", "Database=" + TestDatabase + ";");
            Assert.Contains("Database=" + TestDatabase + ";", shipped.ConnectionString);
        }

        /// <summary>Runs SQL with parameters on the test database.</summary>
        public static DataTable Sql(string Sql, Dictionary<string, object> Parameters = null)
        {
            DataSet result = new MySqlInterface().ExecuteDataset(AppTrackerConfig.Config.DatabaseConnectionConfig.ConnectionString, 30, CommandType.Text, Sql, Parameters);
            return result.Tables.Count > 0 ? result.Tables[0] : null;
        }
    }

    [CollectionDefinition(UtilitiesFixture.Collection)]
    public class UtilitiesCollection : ICollectionFixture<UtilitiesFixture>
    {
    }
}
