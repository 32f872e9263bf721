using CalmeTec;

namespace AppTracker.Common.Config
{
    /// <summary>
    /// The program's configuration: read from the local config file (database connection and
    /// terminal), then section by section from the terminal's config rows, each an XML document
    /// whose root is the section's class name.
    /// </summary>
    public class AppTrackerConfig
    {
        public static AppTrackerConfig Config;

        public ApplicationNameConfig ApplicationNameConfig;
        public DatabaseConnectionConfig DatabaseConnectionConfig;
        public ApplicationTerminalConfig ApplicationTerminalConfig;
        public GeneralConfig GeneralConfig;
        public ThemeConfig ThemeConfig;
        public ApplicationSiteConfig ApplicationSiteConfig;
        public VersionConfig VersionConfig;
        public LicenseConfigs LicenseConfig;
    }

    /// <summary>
    /// The brand's folders, given relative to the data directory in the brand's
    /// Config\ApplicationNameConfig.xml; ReadConfigFile makes them full paths.
    /// </summary>
    public class ApplicationNameConfig
    {
        public string ApplicationConfigDirectory;
        public string ApplicationLogsDirectory;
        public string ApplicationBrandDirectory;
    }

    public class DatabaseConnectionConfig
    {
        public string ConnectionString;
    }

    public class ApplicationTerminalConfig
    {
        public string TerminalID;
    }

    public class GeneralConfig
    {
        public CompanyConfig CompanyConfig;
        public HardwareConfig HardwareConfig;
    }

    public class CompanyConfig
    {
        public int SiteID;
    }

    public class HardwareConfig
    {
        public TouchScreenConfig TouchScreenConfig;
    }

    public class TouchScreenConfig
    {
        public bool TouchScreenEnabled;
    }

    public class ThemeConfig
    {
        public string TouchScreenKeyboardTheme;
    }

    public class ApplicationSiteConfig
    {
        public MultiSiteConfig MultiSiteConfig;
    }

    /// <summary>Whether new records are shared with the other sites by default.</summary>
    public class MultiSiteConfig
    {
        public bool DefaultShareProduct;
        public bool DefaultShareCategory;
        public bool DefaultShareCustomer;
        public bool DefaultShareServiceMinutes;
    }

    /// <summary>The terminal's version row; this program reads nothing from it.</summary>
    public class VersionConfig
    {
    }
}
