// Part of the SQL Server stand-in (see Program.cs): not SQL Server, only what the library needs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// One client connection: reads its TDS requests (PRELOGIN, LOGIN7, SQL batch, RPC,
    /// attention), runs them on SQLite and answers with TDS tokens.
    /// </summary>
    internal class TdsSession
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        readonly TdsServer l_Server;
        readonly TcpClient l_Client;
        readonly NetworkStream l_Stream;
        readonly TdsWriter l_Writer = new TdsWriter();
        int l_PacketSize = 4096;
        string l_LoginDatabase;
        string l_Database;
        SqliteConnection l_Connection;
        readonly List<string> l_Attached = new List<string>();
        bool l_FmtOnly;
        bool l_NoBrowseTable;

        public TdsSession(TdsServer server, TcpClient client)
        {
            l_Server = server;
            l_Client = client;
            l_Stream = client.GetStream();
        }

        /// <summary>
        /// Serves requests until the client goes away.
        /// </summary>
        public void Run()
        {
            try
            {
                while (true)
                {
                    byte[] l_Message = ReadMessage(out int l_Type, out int l_Status);
                    if (l_Message == null) break;
                    // Status bits 0x08 and 0x10 ask for a connection reset. Here that only returns
                    // to the login database and clears FMTONLY and NO_BROWSETABLE, far less than
                    // SQL Server resets.
                    if ((l_Status & 0x18) != 0 && l_Database != null) Reset();
                    switch (l_Type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login7(l_Message)) return; break;
                        case 0x01: Batch(Encoding.Unicode.GetString(l_Message, Headers(l_Message), l_Message.Length - Headers(l_Message))); break;
                        case 0x03: Rpc(l_Message); break;
                        // Nothing is cancelled. Requests are served one at a time, so the request
                        // before an attention has already finished when the attention is read.
                        case 0x06: l_Writer.Done(0xFD, TdsWriter.DoneAttention, 0); break;
                    }
                    l_Writer.Send(l_Stream, l_PacketSize);
                }
            }
            catch (Exception ex)
            {
                // A request that the stand-in cannot read ends the connection, not the server.
                if (!(ex is IOException)) Console.Error.WriteLine(ex);
            }
            finally
            {
                l_Connection?.Dispose();
                l_Client.Close();
            }
        }

        /// <summary>
        /// Reads packets up to the end of a message; null when the client closed the connection.
        /// </summary>
        byte[] ReadMessage(out int type, out int status)
        {
            MemoryStream l_Message = new MemoryStream();
            type = status = 0;
            byte[] l_Header = new byte[8];
            bool l_First = true;
            while (true)
            {
                if (l_Stream.ReadAtLeast(l_Header, 8, false) < 8) return null;
                if (l_First) status = l_Header[1];
                l_First = false;
                type = l_Header[0];
                byte[] l_Body = new byte[(l_Header[2] << 8 | l_Header[3]) - 8];
                l_Stream.ReadExactly(l_Body);
                l_Message.Write(l_Body);
                if ((l_Header[1] & 1) != 0) return l_Message.ToArray();
            }
        }

        /// <summary>
        /// The length of the ALL_HEADERS block at the start of a batch or RPC request.
        /// </summary>
        static int Headers(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        /// <summary>
        /// PRELOGIN answer: version 15.0, encryption not supported (0x02), instance OK, no MARS.
        /// </summary>
        void PreLogin()
        {
            byte[][] l_Options = { new byte[] { 15, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int l_Offset = l_Options.Length * 5 + 1;
            for (int i = 0; i < l_Options.Length; i++)
            {
                l_Writer.Bytes(new byte[] { (byte)i, (byte)(l_Offset >> 8), (byte)l_Offset, 0, (byte)l_Options[i].Length });
                l_Offset += l_Options[i].Length;
            }
            l_Writer.Byte(0xFF);
            foreach (byte[] l_Option in l_Options) l_Writer.Bytes(l_Option);
        }

        /// <summary>
        /// LOGIN7: checks the login, password and database; false when the login failed.
        /// </summary>
        bool Login7(byte[] message)
        {
            string Field(int at, bool password = false)
            {
                int l_Offset = BitConverter.ToUInt16(message, at), l_Length = BitConverter.ToUInt16(message, at + 2) * 2;
                byte[] l_Bytes = message.Skip(l_Offset).Take(l_Length).ToArray();
                if (password)
                    for (int i = 0; i < l_Bytes.Length; i++) { int b = l_Bytes[i] ^ 0xA5; l_Bytes[i] = (byte)(b << 4 | b >> 4); }
                return Encoding.Unicode.GetString(l_Bytes);
            }
            l_PacketSize = BitConverter.ToInt32(message, 8);
            string l_User = Field(40), l_Catalog = Field(68);
            // An empty database in LOGIN7 means master here, not the login's default database as
            // on SQL Server.
            if (l_Catalog == "") l_Catalog = "master";
            if (l_User != l_Server.Login || Field(44, true) != l_Server.Password)
            {
                l_Writer.Error(18456, 14, "Login failed for user '" + l_User + "'.");
            }
            else if (!l_Server.DatabaseExists(l_Catalog))
            {
                l_Writer.Error(4060, 11, "Cannot open database \"" + l_Catalog + "\" requested by the login. The login failed.");
            }
            else
            {
                l_LoginDatabase = l_Catalog;
                Reset();
                l_Writer.LoginAck(l_Catalog, l_PacketSize);
                return true;
            }
            l_Writer.Done(0xFD, TdsWriter.DoneError, 0);
            l_Writer.Send(l_Stream, l_PacketSize);
            return false;
        }

        /// <summary>
        /// Back to the login database with the SET options cleared, as a pooled connection is
        /// reset.
        /// </summary>
        void Reset()
        {
            Use(l_LoginDatabase);
            l_FmtOnly = l_NoBrowseTable = false;
        }

        void Use(string database)
        {
            l_Connection?.Dispose();
            l_Attached.Clear();
            l_Database = database;
            l_Connection = l_Server.Open(database);
            l_Connection.CreateFunction("object_id", (string name) => name?.ToLowerInvariant());
        }

        /// <summary>
        /// RPC: sp_executesql (proc id 10) with @stmt, @params and the parameter values.
        /// </summary>
        void Rpc(byte[] message)
        {
            int l_At = Headers(message);
            int l_NameLength = BitConverter.ToUInt16(message, l_At);
            // The procedure name or id is skipped without a check, so every RPC runs as
            // sp_executesql, unlike SQL Server, which runs the procedure named.
            l_At += l_NameLength == 0xFFFF ? 4 : 2 + l_NameLength * 2;
            l_At += 2;
            List<object> l_Values = new List<object>();
            Dictionary<string, object> l_Parameters = new Dictionary<string, object>();
            while (l_At < message.Length)
            {
                string l_Name = Encoding.Unicode.GetString(message, l_At + 1, message[l_At] * 2);
                l_At += 2 + message[l_At] * 2;
                object l_Value = ReadValue(message, ref l_At);
                l_Values.Add(l_Value);
                if (l_Values.Count > 2) l_Parameters[l_Name] = l_Value;
            }
            if (Execute((string)l_Values[0], l_Parameters, 0xFF))
            {
                l_Writer.Byte(0x79);
                l_Writer.Int(0);
                l_Writer.Done(0xFE, 0, 0);
            }
        }

        /// <summary>
        /// Reads one typed RPC parameter value: INTN, BITN, DATETIMN, (N)VARCHAR and VARBINARY,
        /// short or PLP. DateTime values become the stored text form.
        /// </summary>
        static object ReadValue(byte[] message, ref int at)
        {
            int l_Type = message[at++];
            if (l_Type == 0x26 || l_Type == 0x68 || l_Type == 0x6F)
            {
                int l_Length = message[++at];
                at++;
                long l_Number = 0;
                for (int i = l_Length - 1; i >= 0; i--) l_Number = l_Number << 8 | message[at + i];
                at += l_Length;
                if (l_Length == 0) return null;
                if (l_Type != 0x6F) return l_Type == 0x26 && l_Length == 4 ? (int)l_Number : l_Number;
                DateTime l_Time = TdsWriter.BaseDate.AddDays((int)l_Number).AddMilliseconds(Math.Round((uint)(l_Number >> 32) * 10 / 3.0));
                return l_Time.ToString(TimeFormat, CultureInfo.InvariantCulture);
            }
            bool l_Text = l_Type == 0xE7 || l_Type == 0xA7 || l_Type == 0xEF || l_Type == 0xAF;
            // Only the types above are read. Decimal, float, uniqueidentifier and others that SQL
            // Server accepts throw here, outside Execute's catch, which ends the connection.
            if (!l_Text && l_Type != 0xA5 && l_Type != 0xAD) throw new NotSupportedException("Parameter type 0x" + l_Type.ToString("X2") + " is not supported.");
            int l_MaxLength = BitConverter.ToUInt16(message, at);
            at += l_Text ? 7 : 2;
            MemoryStream l_Data = new MemoryStream();
            if (l_MaxLength == 0xFFFF)
            {
                long l_Total = BitConverter.ToInt64(message, at);
                at += 8;
                if (l_Total == -1) return null;
                for (int l_Chunk; (l_Chunk = BitConverter.ToInt32(message, at)) != 0; at += l_Chunk) l_Data.Write(message, at += 4, l_Chunk);
                at += 4;
            }
            else
            {
                int l_Length = BitConverter.ToUInt16(message, at);
                at += 2;
                if (l_Length == 0xFFFF) return null;
                l_Data.Write(message, at, l_Length);
                at += l_Length;
            }
            if (!l_Text) return l_Data.ToArray();
            return (l_Type == 0xE7 || l_Type == 0xEF ? Encoding.Unicode : Encoding.Latin1).GetString(l_Data.ToArray());
        }

        void Batch(string sql)
        {
            if (Execute(sql, new Dictionary<string, object>(), 0xFD)) l_Writer.Done(0xFD, 0, 0);
        }

        /// <summary>
        /// Runs each statement of the text under the server's batch lock, answering each with
        /// its result and a done token. On an error, answers ERROR and a final DONE with the
        /// error bit and stops; returns whether all statements ran.
        /// </summary>
        bool Execute(string sql, Dictionary<string, object> parameters, int doneToken)
        {
            // One lock covers the whole server, so batches from all connections run one at a time,
            // unlike SQL Server.
            lock (l_Server.BatchLock)
            {
                try
                {
                    foreach (List<string> l_Statement in SqlTranslator.Split(sql))
                    {
                        Statement(l_Statement, parameters, doneToken);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Every failure is reported as error 50000, severity 16, with the exception's
                    // message, not with SQL Server's own error number.
                    l_Writer.Error(50000, 16, ex.Message);
                    l_Writer.Done(doneToken == 0xFF ? 0xFE : 0xFD, TdsWriter.DoneError, 0);
                    return false;
                }
            }
        }

        void Statement(List<string> statement, Dictionary<string, object> parameters, int doneToken)
        {
            string l_Verb = statement[0].ToUpperInvariant();
            List<string> l_Words = statement.Where(t => !SqlTranslator.IsBlank(t)).Select(SqlTranslator.Unquote).ToList();
            if (l_Verb == "SET")
            {
                // Only FMTONLY and NO_BROWSETABLE are recorded. Any other SET, such as NOCOUNT,
                // gets a done token and is otherwise ignored.
                bool l_On = SqlTranslator.Is(l_Words.Last(), "ON");
                if (SqlTranslator.Is(l_Words[1], "FMTONLY")) l_FmtOnly = l_On;
                if (SqlTranslator.Is(l_Words[1], "NO_BROWSETABLE")) l_NoBrowseTable = l_On;
                l_Writer.Done(doneToken, TdsWriter.DoneMore, 0);
                return;
            }
            if (l_Verb == "USE")
            {
                string l_Old = l_Database;
                if (!l_Server.DatabaseExists(l_Words[1])) throw new InvalidOperationException(NoDatabase(l_Words[1]));
                Use(l_Words[1]);
                l_Writer.EnvChange(1, l_Words[1], l_Old);
                l_Writer.Done(doneToken, TdsWriter.DoneMore, 0);
                return;
            }
            if (l_Verb == "CREATE" && SqlTranslator.Is(l_Words[1], "DATABASE"))
            {
                // Anything after the name, such as file or collation options, is ignored.
                if (l_Server.DatabaseExists(l_Words[2])) throw new InvalidOperationException("Database '" + l_Words[2] + "' already exists. Choose a different database name.");
                l_Server.CreateDatabase(l_Words[2]);
                l_Writer.Done(doneToken, TdsWriter.DoneMore, 0);
                return;
            }
            List<string> l_Databases = new List<string>();
            string l_Sql = SqlTranslator.Translate(statement, l_Databases, out bool l_UsesSysindexes);
            foreach (string l_Name in l_Databases) Attach(l_Name);
            if (l_UsesSysindexes) FillSysindexes();
            using (SqliteCommand l_Command = new SqliteCommand(l_Sql, l_Connection))
            {
                foreach (KeyValuePair<string, object> l_Parameter in parameters)
                    l_Command.Parameters.AddWithValue(l_Parameter.Key, l_Parameter.Value ?? DBNull.Value);
                using (SqliteDataReader l_Reader = l_Command.ExecuteReader())
                {
                    if (l_Reader.FieldCount == 0)
                    {
                        // Row counts go only with INSERT, UPDATE and DELETE, and they are sent
                        // even where SQL Server would suppress them under NOCOUNT.
                        bool l_Counts = l_Verb == "INSERT" || l_Verb == "UPDATE" || l_Verb == "DELETE";
                        l_Writer.Done(doneToken, TdsWriter.DoneMore | (l_Counts ? TdsWriter.DoneCount : 0), l_Counts ? l_Reader.RecordsAffected : 0);
                        return;
                    }
                    Results(statement, l_Reader, doneToken);
                }
            }
        }

        static string NoDatabase(string name)
        {
            return "Database '" + name + "' does not exist. Make sure that the name is entered correctly.";
        }

        /// <summary>
        /// Attaches a database named in a three-part name under its own name; the current one is
        /// main already.
        /// </summary>
        void Attach(string name)
        {
            if (SqlTranslator.Is(name, l_Database) || l_Attached.Contains(name, StringComparer.OrdinalIgnoreCase)) return;
            if (!l_Server.DatabaseExists(name)) throw new InvalidOperationException(NoDatabase(name));
            using (SqliteCommand l_Command = new SqliteCommand("ATTACH DATABASE $path AS \"" + name.Replace("\"", "\"\"") + "\"", l_Connection))
            {
                l_Command.Parameters.AddWithValue("$path", l_Server.DatabasePath(name));
                l_Command.ExecuteNonQuery();
            }
            l_Attached.Add(name);
        }

        /// <summary>
        /// sys.sysindexes as a temp table: for each table of the current database, indid 1
        /// (clustered) when it has a primary key, else 0 (heap), and its row count.
        /// </summary>
        void FillSysindexes()
        {
            using (SqliteCommand l_Command = new SqliteCommand(
                "DROP TABLE IF EXISTS temp.sysindexes; CREATE TEMP TABLE sysindexes(id nvarchar, indid int, rows int);", l_Connection))
            {
                l_Command.ExecuteNonQuery();
                l_Command.CommandText = "SELECT name FROM main.sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%'";
                List<string> l_Tables = new List<string>();
                using (SqliteDataReader l_Reader = l_Command.ExecuteReader())
                    while (l_Reader.Read()) l_Tables.Add(l_Reader.GetString(0));
                foreach (string l_Table in l_Tables)
                {
                    // The table is rebuilt before each statement that reads it and holds only id,
                    // indid and rows, far fewer columns than SQL Server's view.
                    l_Command.CommandText = "INSERT INTO temp.sysindexes SELECT $id, (SELECT COUNT(*)>0 FROM pragma_table_info($id) WHERE pk>0), COUNT(*) FROM main.\"" + l_Table.Replace("\"", "\"\"") + "\"";
                    l_Command.Parameters.Clear();
                    l_Command.Parameters.AddWithValue("$id", l_Table.ToLowerInvariant());
                    l_Command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// A result set: COLMETADATA, browse information when NO_BROWSETABLE is on, the rows
        /// unless FMTONLY is on, and a done token with the row count.
        /// </summary>
        void Results(List<string> statement, SqliteDataReader reader, int doneToken)
        {
            DataTable l_Schema = reader.GetSchemaTable();
            List<string> l_CastTypes = SqlTranslator.CastTypes(statement);
            List<ResultColumn> l_Columns = new List<ResultColumn>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                DataRow l_Row = l_Schema.Rows[i];
                bool l_Expression = Equals(l_Row["IsExpression"], true);
                string l_Type = l_Expression && i < l_CastTypes.Count && l_CastTypes[i] != null ? l_CastTypes[i] : (string)l_Row["DataTypeName"];
                l_Columns.Add(new ResultColumn
                {
                    Name = reader.GetName(i),
                    Kind = Kind(l_Type),
                    BaseTable = l_Expression ? null : (string)l_Row["BaseTableName"],
                    IsKey = Equals(l_Row["IsKey"], true),
                    IsIdentity = Equals(l_Row["IsAutoIncrement"], true),
                });
            }
            l_Writer.ColumnMetadata(l_Columns);
            if (l_NoBrowseTable) l_Writer.BrowseInfo(l_Columns);
            long l_Count = 0;
            while (!l_FmtOnly && reader.Read())
            {
                object[] l_Values = new object[l_Columns.Count];
                for (int i = 0; i < l_Columns.Count; i++) l_Values[i] = Value(l_Columns[i].Kind, reader.GetValue(i));
                l_Writer.Row(l_Columns, l_Values);
                l_Count++;
            }
            l_Writer.Done(doneToken, TdsWriter.DoneMore | TdsWriter.DoneCount, l_Count);
        }

        /// <summary>
        /// The kind of a declared or cast type; SQLite's storage class names map the same way.
        /// </summary>
        static ColumnKind Kind(string type)
        {
            // Types are matched by substring, so decimal, float, money and similar names fall
            // through to String, and their values reach the client as text, unlike SQL Server.
            string l_Type = (type ?? "").ToLowerInvariant();
            if (l_Type.Contains("bigint")) return ColumnKind.BigInt;
            if (l_Type.Contains("tinyint")) return ColumnKind.TinyInt;
            if (l_Type.Contains("int")) return ColumnKind.Int;
            if (l_Type == "bit") return ColumnKind.Bit;
            if (l_Type.Contains("date")) return ColumnKind.DateTime;
            if (l_Type.Contains("binary") || l_Type == "image" || l_Type == "blob") return ColumnKind.Binary;
            return ColumnKind.String;
        }

        /// <summary>
        /// A stored SQLite value as the column's type; DBNull becomes null.
        /// </summary>
        static object Value(ColumnKind kind, object value)
        {
            if (value is DBNull) return null;
            switch (kind)
            {
                case ColumnKind.Int: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case ColumnKind.BigInt: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ColumnKind.TinyInt: return Convert.ToByte(value, CultureInfo.InvariantCulture);
                case ColumnKind.Bit: return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
                case ColumnKind.DateTime: return DateTime.Parse((string)value, CultureInfo.InvariantCulture);
                case ColumnKind.Binary: return value as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                default: return value as string ?? (value is byte[] l_Bytes ? Encoding.UTF8.GetString(l_Bytes) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
