using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Common
{
    /// <summary>
    /// Runs T-SQL text on SQL Server for the library's classes.
    /// </summary>
    public class SqlHelper
    {
        /// <summary>
        /// Opens a new connection and runs the text. Closing the returned reader closes the
        /// connection; if running fails, the connection is closed and the exception goes on.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            SqlConnection l_Connection = new SqlConnection(connectionString);
            try
            {
                l_Connection.Open();
                SqlCommand l_Command = new SqlCommand(commandText, l_Connection);
                l_Command.CommandType = commandType;
                return l_Command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                l_Connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Runs the text on the caller's open connection, which stays open.
        /// </summary>
        public static SqlDataReader ExecuteReader(SqlConnection connection, CommandType commandType, string commandText)
        {
            SqlCommand l_Command = new SqlCommand(commandText, connection);
            l_Command.CommandType = commandType;
            return l_Command.ExecuteReader();
        }

        /// <summary>
        /// Opens a new connection, runs the text, closes the connection and returns the rows
        /// affected.
        /// </summary>
        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection l_Connection = new SqlConnection(connectionString))
            {
                l_Connection.Open();
                SqlCommand l_Command = new SqlCommand(commandText, l_Connection);
                l_Command.CommandType = commandType;
                return l_Command.ExecuteNonQuery();
            }
        }
    }
}
