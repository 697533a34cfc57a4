// Part of the SQL Server stand-in (see Program.cs): not SQL Server, only what the library needs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// The stand-in server: listens on 127.0.0.1 and serves each connection on its own thread.
    /// One SQLite file per database lives in the data folder; master exists from the start.
    /// </summary>
    public class TdsServer
    {
        readonly TcpListener l_Listener;
        readonly string l_DataFolder;
        internal readonly string Login;
        internal readonly string Password;
        /// <summary>Taken while a batch runs, so no SQLite lock outlives a request.</summary>
        internal readonly object BatchLock = new object();

        /// <summary>
        /// A server on the given port (0: any free port) over the given data folder, accepting
        /// one login and password.
        /// </summary>
        public TdsServer(int port, string dataFolder, string login, string password)
        {
            l_Listener = new TcpListener(IPAddress.Loopback, port);
            l_DataFolder = dataFolder;
            Login = login;
            Password = password;
        }

        /// <summary>
        /// Creates master if needed, starts listening and returns the port.
        /// </summary>
        public int Start()
        {
            Directory.CreateDirectory(l_DataFolder);
            if (!DatabaseExists("master")) CreateDatabase("master");
            l_Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient l_Client = l_Listener.AcceptTcpClient();
                    new Thread(() => new TdsSession(this, l_Client).Run()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)l_Listener.LocalEndpoint).Port;
        }

        internal string DatabasePath(string name)
        {
            return Path.Combine(l_DataFolder, name.ToLowerInvariant() + ".db");
        }

        internal bool DatabaseExists(string name)
        {
            return File.Exists(DatabasePath(name));
        }

        internal void CreateDatabase(string name)
        {
            using (SqliteConnection l_Connection = Open(name)) { }
        }

        internal SqliteConnection Open(string name)
        {
            SqliteConnection l_Connection = new SqliteConnection("Data Source=" + DatabasePath(name) + ";Pooling=False");
            l_Connection.Open();
            return l_Connection;
        }
    }
}
