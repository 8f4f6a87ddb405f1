/*
 * Runs SQL against one SQL Server connection string, opening a new SqlConnection on each call. The
 * two non-query methods return affected-row counts and close their connection before returning.
 * ExecDataReader hands back an open reader that owns its connection, so its caller must dispose
 * the reader to release the connection.
 */
using System.Data;
using System.Data.SqlClient;

namespace Talmevik.LinkingMedinetAdapterCore
{
    public class DatabaseHelper
    {
        private readonly string connectionString;

        public DatabaseHelper(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public int ExecNonQueryProc(string procName, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(procName, connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddRange(parameters);
                connection.Open();
                int result = command.ExecuteNonQuery();
                // Clearing detaches the caller's SqlParameter objects from this command; a
                // parameter still held by one collection cannot be added to another, so this lets
                // the same instances be reused in a later call.
                command.Parameters.Clear();
                return result;
            }
        }

        public int ExecNonQuery(string sql)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public SqlDataReader ExecDataReader(string sql)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                SqlCommand command = new SqlCommand(sql, connection);
                connection.Open();
                // CloseConnection ties the connection's lifetime to the returned reader, because a
                // using block here would close the connection before the caller could read.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // If opening or executing throws, no reader exists to close the connection, so it
                // is disposed here before rethrowing.
                connection.Dispose();
                throw;
            }
        }
    }
}
