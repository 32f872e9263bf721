namespace AppTracker.Common
{
    /// <summary>The company, site and terminal the database work is done for.</summary>
    public class DatabaseIdsConfig
    {
        public int CompanyID;
        public int ActiveSiteID;
        public int TerminalID;
    }
}
