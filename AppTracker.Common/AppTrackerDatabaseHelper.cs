using System.Collections.Generic;
using System.Data;
using AppTracker.Common.Config;
using AppTracker.Common.DataTypes;
using Ixvivik.IxvivikCommon.DatabaseHelper;

namespace AppTracker.Common
{
    /// <summary>The program's database queries and inserts, on MariaDB.</summary>
    public partial class AppTrackerDatabaseHelper
    {
        public static AppTrackerDatabaseHelper Instance;

        protected const int COMMAND_TIMEOUT = 30;
        private static readonly DatabaseInterface Database = new MySqlInterface();

        public string CurrentUserID;
        public DatabaseIdsConfig IDConfig;

        /// <summary>
        /// Runs SQL on the configured database with its values as parameters; gives the first
        /// result, or null when the SQL returns none.
        /// </summary>
        internal static DataTable ExecuteTable(string Sql, Dictionary<string, object> Parameters)
        {
            DataSet result = Database.ExecuteDataset(AppTrackerConfig.Config.DatabaseConnectionConfig.ConnectionString,
                COMMAND_TIMEOUT, CommandType.Text, Sql, Parameters);
            return result.Tables.Count > 0 ? result.Tables[0] : null;
        }

        public AT_User GetAdminUser()
        {
            DataTable users = ExecuteTable("SELECT UserID FROM AT_User WHERE IsAdministrator = 1 ORDER BY UserID LIMIT 1", null);
            return new AT_User { UserID = users.Rows[0]["UserID"].ToString() };
        }

        /// <summary>
        /// The config rows (ConfigName, ConfigValue) of a terminal; null or "" means this
        /// terminal.
        /// </summary>
        public DataTable GetAllConfigForTerminal(string TerminalID)
        {
            if (string.IsNullOrEmpty(TerminalID))
                TerminalID = AppTrackerConfig.Config.ApplicationTerminalConfig.TerminalID;
            return ExecuteTable("SELECT ConfigName, ConfigValue FROM AT_Config WHERE TerminalID = @TerminalID ORDER BY ConfigName",
                new Dictionary<string, object> { { "@TerminalID", TerminalID } });
        }

        public void UpdateConfigValue(string ConfigName, string ConfigValue, string TerminalID)
        {
            ExecuteTable("UPDATE AT_Config SET ConfigValue = @ConfigValue WHERE TerminalID = @TerminalID AND ConfigName = @ConfigName",
                new Dictionary<string, object> { { "@ConfigValue", ConfigValue }, { "@TerminalID", TerminalID }, { "@ConfigName", ConfigName } });
        }
    }
}
