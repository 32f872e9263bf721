/*
 * Runs one SQL statement or stored procedure and returns every result set it yields as a DataSet.
 * The abstract base builds the command, binds the parameters and fills the set. Each subclass
 * supplies only a provider's connection and the matching data adapter, so one call shape serves
 * SQL Server, MySQL and ODBC. A connection and command are made fresh for each call and disposed
 * before it returns, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using MySqlConnector;

namespace Ixvivik.IxvivikCommon.DatabaseHelper
{
    /// <summary>
    /// Runs SQL on one kind of database. Values go in as command parameters (name, value), never
    /// into the SQL text.
    /// </summary>
    public abstract class DatabaseInterface
    {
        /// <summary>
        /// The connection returned here must be unopened, because ExecuteDataset opens it itself
        /// just before the fill.
        /// </summary>
        protected abstract DbConnection CreateConnection(string ConnectionString);

        protected abstract DbDataAdapter CreateDataAdapter(DbCommand Command);

        /// <summary>
        /// Parameters may be null for SQL without placeholders. Timeout is in seconds, since it
        /// goes to DbCommand.CommandTimeout.
        /// </summary>
        public DataSet ExecuteDataset(string ConnectionString, int Timeout, CommandType Type, string Sql, IDictionary<string, object> Parameters)
        {
            using (DbConnection connection = CreateConnection(ConnectionString))
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = Sql;
                command.CommandType = Type;
                command.CommandTimeout = Timeout;
                if (Parameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in Parameters)
                    {
                        DbParameter dbParameter = command.CreateParameter();
                        dbParameter.ParameterName = parameter.Key;
                        // A null entry is sent as DBNull.Value, so the database receives SQL NULL
                        // and not a parameter with no value set.
                        dbParameter.Value = parameter.Value ?? DBNull.Value;
                        command.Parameters.Add(dbParameter);
                    }
                }

                DataSet dataSet = new DataSet();
                // The connection is opened before Fill, and Fill leaves an already open connection
                // open. The using block then closes it.
                connection.Open();
                // The adapter takes the command as its select command. Each subclass casts the
                // command back to its own provider's type, which works because the command was
                // created from that provider's connection.
                using (DbDataAdapter adapter = CreateDataAdapter(command))
                {
                    adapter.Fill(dataSet);
                }
                return dataSet;
            }
        }
    }

    public class SqlServerInterface : DatabaseInterface
    {
        protected override DbConnection CreateConnection(string ConnectionString)
        {
            return new SqlConnection(ConnectionString);
        }

        protected override DbDataAdapter CreateDataAdapter(DbCommand Command)
        {
            // This cast succeeds because the command came from the SqlConnection built in
            // CreateConnection.
            return new SqlDataAdapter((SqlCommand)Command);
        }
    }

    public class MySqlInterface : DatabaseInterface
    {
        protected override DbConnection CreateConnection(string ConnectionString)
        {
            return new MySqlConnection(ConnectionString);
        }

        protected override DbDataAdapter CreateDataAdapter(DbCommand Command)
        {
            return new MySqlDataAdapter((MySqlCommand)Command);
        }
    }

    public class OdbcInterface : DatabaseInterface
    {
        protected override DbConnection CreateConnection(string ConnectionString)
        {
            return new OdbcConnection(ConnectionString);
        }

        protected override DbDataAdapter CreateDataAdapter(DbCommand Command)
        {
            return new OdbcDataAdapter((OdbcCommand)Command);
        }
    }
}
