using System;
using System.Data.SqlClient;
using System.IO;
using CalvaZa.Globals;
using SqlServerStandIn;

// SiteInfo.dbConnection is one setting for the whole process, which SavesTwiceOnOnePooledConnection changes.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CalvaZa.Madl.Tests
{
    /// <summary>
    /// The one SQL Server stand-in of the test run, started in-process on a new data folder, with
    /// the site database made from sql/madl.sql and SiteInfo.dbConnection pointing at it, and a
    /// MADL server registered on it: database MDLS and the catalogue databases CAT1 (with data)
    /// and CAT2 (empty).
    /// </summary>
    public static class StandIn
    {
        public const string Login = "madl", Password = "Madl-pw1";
        public static readonly int Port;
        public static readonly int ServerId;

        static StandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "madl-tests-" + Guid.NewGuid().ToString("N"));
            Port = new TdsServer(0, folder, Login, Password).Start();
            Run("master", "CREATE DATABASE [MADL]");
            Run("MADL", Script("madl.sql"));
            Run("master", "CREATE DATABASE [MDLS]");
            SiteInfo.dbConnection = ConnectionString("MADL");
            MadlServer server = Server(Password);
            server.Update();
            ServerId = server.ID;

            Run("MDLS", Script("mdls.sql"));
            string insert = "INSERT INTO CMC_DATABASE(DatabaseCode,DatabaseTitle,DatabaseType,DatabaseDescription,DatabaseOpen) VALUES(@code,@title,@type,@description,@open)";
            Run("MDLS", insert, "@code", "CAT1", "@title", "Poems", "@type", "literature", "@description", "Classical poems", "@open", true);
            Run("MDLS", insert, "@code", "CAT2", "@title", "Maps", "@type", "map", "@description", "", "@open", false);
            foreach (string code in new[] { "CAT1", "CAT2" })
            {
                Run("master", "CREATE DATABASE [" + code + "]");
                Run(code, Script("catalogue.sql"));
            }
            foreach (long size in new[] { 1000L, 2500000000L }) Run("CAT1", "INSERT INTO MDLS_Literature_File(SYS_FileSize) VALUES(@size)", "@size", size);
            for (int i = 0; i < 3; i++) Run("CAT1", "INSERT INTO MDLS_Literature_Metadata DEFAULT VALUES");
            Run("CAT1", "INSERT INTO MDLS_Database_Metadata(Title,Creator,Subject) VALUES(@title,@creator,@subject)", "@title", "Poems", "@creator", " ", "@subject", "poetry & song");
            string field = "INSERT INTO MDLS_Database_Structure(Element,Element1,Qualifier,Field,Caption,DataType,DataLength,NullEnable,Required,SortNumber) VALUES(@e,@e1,@q,@field,@caption,1,200,@null,@required,@sort)";
            Run("CAT1", field, "@e", "description_information", "@e1", "title", "@q", "", "@field", "DC_Title", "@caption", "", "@null", false, "@required", true, "@sort", 1);
            Run("CAT1", field, "@e", "description_information", "@e1", "description", "@q", "fulltext", "@field", "DC_Fulltext", "@caption", "Full text", "@null", true, "@required", false, "@sort", 2);
            Run("CAT1", "INSERT INTO MDLS_Database_CLS_Profile(CLS_Name,CLS_Type,CLS_Expression,CLS_AheadMatch) VALUES(@name,@type,@expression,@ahead)",
                "@name", "Literature", "@type", (byte)2, "@expression", "I2*", "@ahead", false);
            Run("CAT1", "CREATE TABLE MDLS_MultiValue_3 (MID int NOT NULL, Value nvarchar(400) NOT NULL)");
            foreach (string value in new[] { "war & peace", "<b>\"x\"" }) Run("CAT1", "INSERT INTO MDLS_MultiValue_3(MID,Value) VALUES(1,@value)", "@value", value);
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

        /// <summary>
        /// Runs save twice with the site database limited to one pooled connection, so a save that
        /// leaves its connection open makes the second one time out.
        /// </summary>
        public static bool SavesTwiceOnOnePooledConnection(Func<bool> save)
        {
            string site = SiteInfo.dbConnection;
            SiteInfo.dbConnection = new SqlConnectionStringBuilder(site) { MaxPoolSize = 1, ConnectTimeout = 1 }.ConnectionString;
            try
            {
                return save() && save();
            }
            finally
            {
                SiteInfo.dbConnection = site;
            }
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
