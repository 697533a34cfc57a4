using System;
using System.Data.SqlClient;
using System.IO;
using CalvaZa.Globals;
using SqlServerStandIn;

namespace CalvaZa.Madl.Tests
{
    /// <summary>
    /// The one SQL Server stand-in of the test run, started in-process on a new data folder, with
    /// the site database made from sql/madl.sql and SiteInfo.dbConnection pointing at it.
    /// </summary>
    public static class StandIn
    {
        public const string Login = "madl", Password = "Madl-pw1";
        public static readonly int Port;

        static StandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "madl-tests-" + Guid.NewGuid().ToString("N"));
            Port = new TdsServer(0, folder, Login, Password).Start();
            Run("master", "CREATE DATABASE [MADL]");
            Run("MADL", Script("madl.sql"));
            Run("master", "CREATE DATABASE [MDLS]");
            SiteInfo.dbConnection = ConnectionString("MADL");
        }

        /// <summary>Starts the stand-in once, on first use.</summary>
        public static void Start()
        {
        }

        /// <summary>A MADL server entry pointing at the stand-in with the given password.</summary>
        public static MadlServer Server(string password)
        {
            return new MadlServer(0) { ServerAlias = "stand-in", ServerName = "127.0.0.1," + Port, Account = Login, Password = password, ValidateMode = 1 };
        }

        public static string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder { DataSource = "127.0.0.1," + Port, InitialCatalog = database, UserID = Login, Password = Password }.ConnectionString;
        }

        public static string Script(string name)
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "sql"))) dir = Path.GetDirectoryName(dir);
            return File.ReadAllText(Path.Combine(dir, "sql", name));
        }

        /// <summary>
        /// Runs text in a database; each argument pair is a parameter name and its value.
        /// Returns the first column of the first row, if any.
        /// </summary>
        public static object Run(string database, string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < parameters.Length; i += 2)
                    command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
                return command.ExecuteScalar();
            }
        }
    }
}
