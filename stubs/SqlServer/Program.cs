// Stand-in for Microsoft SQL Server, which no registry serves. It speaks enough TDS on loopback
// for the real System.Data.SqlClient to run the library's own code, and hands storage and SQL
// execution on to SQLite (Microsoft.Data.Sqlite): one SQLite file per database in a data folder.
// It is not SQL Server: only the T-SQL that the library, its schema scripts, tests and example send.
using System;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Starts the stand-in: dotnet run --project stubs/SqlServer -- port dataFolder login password
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Listens until the process is ended.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: SqlServer <port> <data folder> <login> <password>");
                Environment.Exit(2);
            }
            TdsServer l_Server = new TdsServer(int.Parse(args[0]), args[1], args[2], args[3]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + l_Server.Start());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
