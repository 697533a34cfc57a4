// Part of the SQL Server stand-in (see Program.cs): not SQL Server, only what the library needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The SQL types that the stand-in sends for a result column.
    /// </summary>
    internal enum ColumnKind { Int, BigInt, TinyInt, Bit, DateTime, String, Binary }

    /// <summary>
    /// One result column: its name, type and, for browse mode, its base table and key flags.
    /// </summary>
    internal class ResultColumn
    {
        public string Name;
        public ColumnKind Kind;
        public string BaseTable;
        public bool IsKey;
        public bool IsIdentity;
    }

    /// <summary>
    /// Builds the tokens of one TDS reply and sends them as tabular-result packets.
    /// </summary>
    internal class TdsWriter
    {
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        static readonly byte[] l_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        /// <summary>Day 0 of the TDS DATETIME type.</summary>
        public static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        readonly MemoryStream l_Buffer = new MemoryStream();

        public void Byte(int value) { l_Buffer.WriteByte((byte)value); }
        public void UShort(int value) { Byte(value); Byte(value >> 8); }
        public void Int(int value) { UShort(value); UShort(value >> 16); }
        public void Long(long value) { Int((int)value); Int((int)(value >> 32)); }
        public void Bytes(byte[] value) { l_Buffer.Write(value, 0, value.Length); }
        public void Unicode(string value) { Bytes(Encoding.Unicode.GetBytes(value)); }
        public void BVarChar(string value) { Byte(value.Length); Unicode(value); }
        public void UsVarChar(string value) { UShort(value.Length); Unicode(value); }

        /// <summary>
        /// Writes a token whose body starts with its length as two bytes.
        /// </summary>
        public void Token(int token, Action<TdsWriter> body)
        {
            TdsWriter l_Body = new TdsWriter();
            body(l_Body);
            Byte(token);
            UShort((int)l_Body.l_Buffer.Length);
            l_Body.l_Buffer.WriteTo(l_Buffer);
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(int token, int status, long count)
        {
            Byte(token); UShort(status); UShort(0); Long(count);
        }

        public void Error(int number, int errorClass, string message)
        {
            Token(0xAA, w => { w.Int(number); w.Byte(1); w.Byte(errorClass); w.UsVarChar(message); w.BVarChar("STANDIN"); w.BVarChar(""); w.Int(1); });
        }

        /// <summary>ENVCHANGE of a text value: 1 database, 4 packet size.</summary>
        public void EnvChange(int type, string newValue, string oldValue)
        {
            Token(0xE3, w => { w.Byte(type); w.BVarChar(newValue); w.BVarChar(oldValue); });
        }

        public void LoginAck(string database, int packetSize)
        {
            EnvChange(1, database, "master");
            Token(0xE3, w => { w.Byte(7); w.Byte(l_Collation.Length); w.Bytes(l_Collation); w.Byte(0); });
            Token(0xAD, w => { w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVarChar("SQL Server stand-in"); w.Bytes(new byte[] { 15, 0, 0, 0 }); });
            EnvChange(4, packetSize.ToString(), "4096");
            Done(0xFD, 0, 0);
        }

        /// <summary>
        /// COLMETADATA: every column is sent nullable, so as INTN, BITN, DATETIMN,
        /// NVARCHAR(MAX) or VARBINARY(MAX).
        /// </summary>
        public void ColumnMetadata(List<ResultColumn> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (ResultColumn l_Column in columns)
            {
                Int(0);
                UShort(l_Column.IsIdentity ? 0x11 : 0x05);
                switch (l_Column.Kind)
                {
                    case ColumnKind.Int: Byte(0x26); Byte(4); break;
                    case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                    case ColumnKind.TinyInt: Byte(0x26); Byte(1); break;
                    case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                    case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                    case ColumnKind.String: Byte(0xE7); UShort(0xFFFF); Bytes(l_Collation); break;
                    default: Byte(0xA5); UShort(0xFFFF); break;
                }
                BVarChar(l_Column.Name);
            }
        }

        /// <summary>
        /// Browse-mode information: TABNAME with the base tables, COLINFO with each column's
        /// table number and key (0x08) or expression (0x04) status.
        /// </summary>
        public void BrowseInfo(List<ResultColumn> columns)
        {
            List<string> l_Tables = new List<string>();
            foreach (ResultColumn l_Column in columns)
                if (l_Column.BaseTable != null && !l_Tables.Contains(l_Column.BaseTable)) l_Tables.Add(l_Column.BaseTable);
            Token(0xA4, w => { foreach (string l_Table in l_Tables) { w.Byte(1); w.UsVarChar(l_Table); } });
            Token(0xA5, w =>
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    w.Byte(i + 1);
                    w.Byte(l_Tables.IndexOf(columns[i].BaseTable) + 1);
                    w.Byte(columns[i].BaseTable == null ? 0x04 : columns[i].IsKey ? 0x08 : 0);
                }
            });
        }

        /// <summary>
        /// ROW: each value in its column's type; strings and binaries in PLP form.
        /// </summary>
        public void Row(List<ResultColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                object l_Value = values[i];
                ColumnKind l_Kind = columns[i].Kind;
                if (l_Value == null)
                {
                    if (l_Kind == ColumnKind.String || l_Kind == ColumnKind.Binary) Long(-1); else Byte(0);
                    continue;
                }
                switch (l_Kind)
                {
                    case ColumnKind.Int: Byte(4); Int((int)l_Value); break;
                    case ColumnKind.BigInt: Byte(8); Long((long)l_Value); break;
                    case ColumnKind.TinyInt: Byte(1); Byte((byte)l_Value); break;
                    case ColumnKind.Bit: Byte(1); Byte((bool)l_Value ? 1 : 0); break;
                    case ColumnKind.DateTime:
                        DateTime l_Time = (DateTime)l_Value;
                        Byte(8);
                        Int((l_Time.Date - BaseDate).Days);
                        Int((int)Math.Round(l_Time.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    default:
                        byte[] l_Bytes = l_Value as byte[] ?? Encoding.Unicode.GetBytes((string)l_Value);
                        Long(l_Bytes.Length);
                        if (l_Bytes.Length > 0) { Int(l_Bytes.Length); Bytes(l_Bytes); }
                        Int(0);
                        break;
                }
            }
        }

        /// <summary>
        /// Sends what was written as tabular-result packets (type 4) of at most packetSize bytes.
        /// </summary>
        public void Send(NetworkStream stream, int packetSize)
        {
            byte[] l_Data = l_Buffer.ToArray();
            int l_Offset = 0, l_PacketId = 1;
            do
            {
                int l_Length = Math.Min(packetSize - 8, l_Data.Length - l_Offset);
                bool l_Last = l_Offset + l_Length == l_Data.Length;
                byte[] l_Header = { 4, (byte)(l_Last ? 1 : 0), (byte)((l_Length + 8) >> 8), (byte)(l_Length + 8), 0, 0, (byte)l_PacketId++, 0 };
                stream.Write(l_Header, 0, 8);
                stream.Write(l_Data, l_Offset, l_Length);
                l_Offset += l_Length;
            } while (l_Offset < l_Data.Length);
            l_Buffer.SetLength(0);
        }
    }
}
