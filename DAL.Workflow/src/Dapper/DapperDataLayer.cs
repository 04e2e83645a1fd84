/*
 * Static helpers that each open a new SqlConnection from the given connection string, run one
 * Dapper statement, and dispose the connection on return; no connection or transaction spans two
 * calls.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;

namespace DALTATO.Dapper
{
    /// <summary>One-statement Dapper calls, each on its own connection.</summary>
    public static class DapperDataLayer
    {
        public static IEnumerable<T> Query<T>(string connectionString, string sql, object parameters = null)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                // Dapper buffers Query results by default, so all rows are read into memory before
                // the using block closes the connection.
                return connection.Query<T>(sql, parameters);
            }
        }

        public static int Execute(string connectionString, string sql, object parameters = null)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                // Returns the number of rows the statement affected.
                return connection.Execute(sql, parameters);
            }
        }
    }
}
