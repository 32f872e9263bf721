using System.Collections.Generic;
using System.Data;

namespace AppTracker.Common
{
    /// <summary>Queries over every terminal of the database.</summary>
    public static class AppTrackerDatabaseAdminHelper
    {
        /// <summary>The IDs of the terminals that have config rows, in order.</summary>
        public static List<string> GetCurrentTerminalIDs()
        {
            List<string> terminalIDs = new List<string>();
            foreach (DataRow row in AppTrackerDatabaseHelper.ExecuteTable("SELECT DISTINCT TerminalID FROM AT_Config ORDER BY TerminalID", null).Rows)
                terminalIDs.Add(row["TerminalID"].ToString());
            return terminalIDs;
        }
    }
}
