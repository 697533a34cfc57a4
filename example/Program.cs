// A site's part, in short: makes the databases, registers a MADL server, lists its catalogue
// databases, saves an access-control record and checks a download against the hourly limit.
// Usage (from the repository root): dotnet run --project example -- <server> <login> <password>
using System;
using System.Data.SqlClient;
using System.IO;
using CalvaZa.Globals;
using CalvaZa.Madl;

namespace CalvaZa.Madl.Example
{
    public static class Program
    {
        /// <summary>
        /// Server, login and password from the command line. Main sets them before the first Run,
        /// since ConnectionString reads them to build every connection.
        /// </summary>
        static string l_Server, l_Login, l_Password;

        static string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder { DataSource = l_Server, InitialCatalog = database, UserID = l_Login, Password = l_Password }.ConnectionString;
        }

        /// <summary>Runs text in a database with parameters given as name, value pairs.</summary>
        static void Run(string database, string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                // Parameters come in name, value pairs. An odd count throws on parameters[i + 1],
                // and a name that is not a string throws on the cast.
                for (int i = 0; i < parameters.Length; i += 2) command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
                command.ExecuteNonQuery();
            }
        }

        static void CreateDatabase(string name, string script)
        {
            // The new database is created from master, and then its schema script is read from the
            // sql folder under the working directory and run inside it. If the database already
            // exists, the first Run throws, so each run needs a server without these three
            // databases.
            Run("master", "CREATE DATABASE [" + name + "]");
            Run(name, File.ReadAllText(Path.Combine("sql", script)));
        }

        public static void Main(string[] args)
        {
            // Three arguments are required. With fewer, this throws IndexOutOfRangeException
            // before any database is touched.
            l_Server = args[0];
            l_Login = args[1];
            l_Password = args[2];

            CreateDatabase("MADL", "madl.sql");
            CreateDatabase("MDLS", "mdls.sql");
            CreateDatabase("POEMS", "catalogue.sql");
            Run("MDLS", "INSERT INTO CMC_DATABASE(DatabaseCode,DatabaseTitle,DatabaseType,DatabaseDescription,DatabaseOpen) VALUES(@code,@title,@type,@description,@open)",
                "@code", "POEMS", "@title", "Classical poems", "@type", "literature", "@description", "Poems of the Tang dynasty", "@open", true);
            // Adds two catalogue records, each a metadata row plus a file row, one of 204800 bytes
            // (200 KiB) and one of 1048576 bytes (1 MiB).
            foreach (long size in new[] { 204800L, 1048576L })
            {
                Run("POEMS", "INSERT INTO MDLS_Literature_Metadata DEFAULT VALUES");
                Run("POEMS", "INSERT INTO MDLS_Literature_File(SYS_FileSize) VALUES(@size)", "@size", size);
            }

            // Points the library at the MADL database created above. It is set before any library
            // object below is made.
            SiteInfo.dbConnection = ConnectionString("MADL");
            MadlServer server = new MadlServer(0) { ServerAlias = "main", ServerName = l_Server, Account = l_Login, Password = l_Password, ValidateMode = 1 };
            server.Update();
            Console.WriteLine("MADL server " + server.ID + " registered; connection " + (server.Validate() ? "works" : "fails: " + server.ErrorInfo));

            foreach (MadlDatabase database in server.GetCollection4Database())
                Console.WriteLine("database " + database.DatabaseCode + ": " + database.DatabaseTitle + ", " + database.TotalSize + " bytes, " + database.RecordNumber + " records");

            MadlAcl acl = new MadlAcl(0) { ServerID = server.ID, DatabaseCode = "POEMS", PrivilegeGroupID = 1, MaxDownloadPerHour = 1, GK = 4, NB = 2, MM = 1 };
            acl.Update();
            // Built again from the same server ID, database code and privilege group that were
            // saved just above.
            acl = new MadlAcl(server.ID, "POEMS", 1);
            // Runs levels 0 to 4 inclusive, giving five lines, each with the level's name and its
            // three rights.
            for (int level = 0; level <= 4; level++)
                Console.WriteLine(acl.GetSecurityLevelName(level) + ": view " + acl.CheckRight4ViewMetadata(level) + ", read online " + acl.CheckRight4ReadOnline(level) + ", download " + acl.CheckRight4Download(level));

            // One download by user 7 is logged before the hourly check, and the record saved above
            // allows one download per hour.
            new MadlLogDownload(0) { ServerID = server.ID, DatabaseCode = "POEMS", UserID = 7, RecTitle = "Quiet Night Thoughts", ClientIp = "127.0.0.1" }.Write();
            Console.WriteLine("user 7 may download again this hour: " + acl.IsInofHourLimit(7));
        }
    }
}
