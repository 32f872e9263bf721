namespace AppTracker.Common
{
    /// <summary>The program's database queries and inserts, on MariaDB.</summary>
    public partial class AppTrackerDatabaseHelper
    {
        public static AppTrackerDatabaseHelper Instance;
    }
}
