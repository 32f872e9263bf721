using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using CalmeTec;
using Ixvivik.IxvivikCommon.GeneralHelper;
using log4net.Config;

namespace AppTracker.Common.Config
{
    /// <summary>
    /// Start-up: the installation's AppConfig.ini (in the working folder) names the brand and the
    /// data directory; the data directory holds the config, logs and brand folders.
    /// </summary>
    public static class AppTrackerConfigHelper
    {
        public const string INSTALLATION_FILE = "AppConfig.ini";
        public const string LICENSE_FILE = "LicenseConfig.xml";

        public static string GetBrandName()
        {
            return ReadInstallationValue("Brand", "BrandName");
        }

        /// <summary>The data directory as a full path ending with a separator.</summary>
        public static string GetDataDirectory()
        {
            string directory = Path.GetFullPath(ReadInstallationValue("Directories", "DataDirectory"));
            return directory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directory : directory + Path.DirectorySeparatorChar;
        }

        private static string ReadInstallationValue(string Section, string Key)
        {
            string section = null;
            foreach (string line in File.ReadAllLines(Path.Combine(Environment.CurrentDirectory, INSTALLATION_FILE)))
            {
                string text = line.Trim();
                string[] pair = text.Split(new[] { '=' }, 2);
                if (text.StartsWith("["))
                    section = text.Trim('[', ']');
                else if (section == Section && pair.Length == 2 && pair[0].Trim() == Key)
                    return pair[1].Trim();
            }
            throw new Exception(INSTALLATION_FILE + " has no " + Key + " in [" + Section + "]");
        }

        /// <summary>
        /// Makes the brand's folders full paths under the data directory and reads the local
        /// config file, "&lt;BrandName&gt;Config.xml" in the config folder.
        /// </summary>
        public static void ReadConfigFile(string BrandName, ApplicationNameConfig NameConfig)
        {
            string dataDirectory = GetDataDirectory();
            NameConfig.ApplicationConfigDirectory = dataDirectory + NameConfig.ApplicationConfigDirectory;
            NameConfig.ApplicationLogsDirectory = dataDirectory + NameConfig.ApplicationLogsDirectory;
            NameConfig.ApplicationBrandDirectory = dataDirectory + NameConfig.ApplicationBrandDirectory;

            using (Stream stream = File.OpenRead(NameConfig.ApplicationConfigDirectory + BrandName + "Config.xml"))
                AppTrackerConfig.Config = (AppTrackerConfig)XmlHelper.ReadXml(stream, typeof(AppTrackerConfig));
            AppTrackerConfig.Config.ApplicationNameConfig = NameConfig;
        }

        /// <summary>Configures log4net from its file, with ##LOGDIR## standing for the logs folder.</summary>
        public static void ConfigureLog4Net(string Log4NetFile, string LogsDirectory)
        {
            Directory.CreateDirectory(LogsDirectory);
            string text = File.ReadAllText(Log4NetFile).Replace("##LOGDIR##", LogsDirectory.Replace("\\", "/"));
            XmlConfigurator.Configure(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// On a database without tables, runs the shipped SQL files (Database\*.sql beside the
        /// program) in name order: the schema and its seed rows.
        /// </summary>
        public static void SetupDatabase()
        {
            DataTable tables = AppTrackerDatabaseHelper.ExecuteTable("SELECT COUNT(*) FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()", null);
            if (Convert.ToInt32(tables.Rows[0][0]) > 0)
                return;

            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database"), "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                AppTrackerDatabaseHelper.ExecuteTable(File.ReadAllText(file), null);
        }

        /// <summary>
        /// Loads GeneralConfig, and ThemeConfig with it, as start-up sets up the touch screen from
        /// the theme before SetConfig.
        /// </summary>
        public static void SetGeneralConfig()
        {
            AppTrackerConfig.Config.GeneralConfig = ReadConfigRow<GeneralConfig>();
            AppTrackerConfig.Config.ThemeConfig = ReadConfigRow<ThemeConfig>();
        }

        /// <summary>Reads the libraries' licence keys from the licence file in the config folder.</summary>
        public static void SetLicenseConfig()
        {
            AppTrackerConfig.Config.LicenseConfig = LicenseConfigs.Load(AppTrackerConfig.Config.ApplicationNameConfig.ApplicationConfigDirectory + LICENSE_FILE);
        }

        public static void SetVersionConfig()
        {
            AppTrackerConfig.Config.VersionConfig = ReadConfigRow<VersionConfig>();
        }

        /// <summary>Loads the remaining sections.</summary>
        public static void SetConfig()
        {
            AppTrackerConfig.Config.ApplicationSiteConfig = ReadConfigRow<ApplicationSiteConfig>();
        }

        /// <summary>This terminal's config row named after T, read as a T.</summary>
        internal static T ReadConfigRow<T>()
        {
            DataRow[] rows = AppTrackerDatabaseHelper.Instance.GetAllConfigForTerminal(null).Select("ConfigName = '" + typeof(T).Name + "'");
            if (rows.Length == 0)
                throw new Exception("No " + typeof(T).Name + " row for terminal " + AppTrackerConfig.Config.ApplicationTerminalConfig.TerminalID);
            return (T)XmlHelper.ReadXml(rows[0]["ConfigValue"].ToString(), typeof(T));
        }
    }
}
