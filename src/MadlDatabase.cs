/*
 * Loads a read-only summary of one database hosted on a server. The constructor resolves the
 * server by ID and reads the database's catalog row. It then opens a second connection switched
 * into that database to total file sizes, read the metadata row count and flatten the first
 * metadata row into XML. Results land in private fields exposed through getters and are never
 * reloaded. Failures do not throw to the caller: the failing step leaves a message in ErrorInfo,
 * so callers check it before trusting the other values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Globals;
using System.Xml;

namespace CalvaZa.Madl
{
    public class MadlDatabase
    {
        private int l_ServerID;
        private string l_DatabaseCode;
        private string l_DatabaseTitle;
        private string l_DatabaseType;
        private string l_DatabaseDescription;
        private int l_RecordNumber;
        private long l_TotalSize;
        /// <summary>
        /// Holds an XML string built from the first MDLS_Database_Metadata row, or empty when that
        /// table returns no rows.
        /// </summary>
        private string l_DbInfo;
        private bool l_Open;
        private string l_ErrorInfo;


        /// <summary>
        /// 数据库记录数
        /// </summary>
        public int RecordNumber
        {
            get { return l_RecordNumber; }
        }

        /// <summary>
        /// 数据库所占磁盘空间
        /// </summary>
        public long TotalSize
        {
            get { return l_TotalSize; }
        }

        /// <summary>
        /// 数据库所在服务器ID号
        /// </summary>
        public int ServerID
        {
            get { return l_ServerID; }
        }

        /// <summary>
        /// 数据库代码
        /// </summary>
        public string DatabaseCode
        {
            get { return l_DatabaseCode; }
        }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DatabaseTitle
        {
            get { return l_DatabaseTitle; }
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public string DatabaseType
        {
            get { return l_DatabaseType; }
        }

        /// <summary>
        /// 数据库简介
        /// </summary>
        public string DatabaseDescription
        {
            get { return l_DatabaseDescription; }
        }

        /// <summary>
        /// 数据库描述信息
        /// </summary>
        public string DbInfo
        {
            get { return l_DbInfo; }
        }

        /// <summary>
        /// 是否启用数据库
        /// </summary>
        public bool Open
        {
            get { return l_Open; }
        }

        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

        public MadlDatabase(int pServerID, string pDatabaseCode)
        {
            try
            {
                // Defaults are set first so every failure path below still leaves empty strings,
                // zeros and false rather than nulls; ServerID stays 0 unless the catalog row is
                // found.
                l_ServerID = 0;
                l_DatabaseCode = "";
                l_DatabaseTitle = "";
                l_DatabaseType = "";
                l_DatabaseDescription = "";
                l_RecordNumber = 0;
                l_TotalSize = 0;
                l_DbInfo = "";
                l_Open = false;
                l_ErrorInfo = "";

                MadlServer oServer = new MadlServer(pServerID);
                // The server object must report an empty ErrorInfo and a positive ID before
                // Validate is tried; failing either check gives the server-information message.
                if (oServer.ErrorInfo == "" && oServer.ID > 0)
                {
                    if (oServer.Validate())
                    {
                        // The catalog table is read through the server's default connection
                        // string, and only the first matching row is used.
                        string sSql = "SELECT * FROM CMC_DATABASE WHERE DatabaseCode=" + StrHelper.sfGetSqlString(pDatabaseCode);
                        using SqlDataReader oDataReader = SqlHelper.ExecuteReader(oServer.Connection, CommandType.Text, sSql);
                        if (oDataReader.Read() == true)
                        {
                            // Identity fields are filled before the size queries run, so an
                            // exception in a later query leaves a partly filled object with
                            // ErrorInfo set.
                            l_ServerID = pServerID;
                            l_DatabaseCode = pDatabaseCode;
                            // A NULL in any of these columns makes the direct cast throw, and the
                            // outer catch turns that into ErrorInfo.
                            l_DatabaseTitle = (string)oDataReader["DatabaseTitle"];
                            l_DatabaseType = (string)oDataReader["DatabaseType"];
                            l_DatabaseDescription = (string)oDataReader["DatabaseDescription"];
                            l_Open = (bool)oDataReader["DatabaseOpen"];
             

                            using SqlConnection oCon = new SqlConnection(oServer.Connection);
                            // The connection must be open before ChangeDatabase. The switch makes
                            // the three unqualified queries below run inside the database named by
                            // the code rather than the connection's default.
                            oCon.Open();
                            oCon.ChangeDatabase(pDatabaseCode);

                            // ISNULL plus the bigint cast keep the result non-null and of the type
                            // the long cast expects; an empty file table yields 0.
                            sSql = "SELECT CAST(ISNULL(SUM(SYS_FileSize),0) AS bigint) FROM MDLS_Literature_File";
                            SqlDataReader oDataReader2 = SqlHelper.ExecuteReader(oCon, CommandType.Text, sSql);
                            if (oDataReader2.Read() == true)
                            {
                                l_TotalSize = (long)oDataReader2[0];
                            }
                            oDataReader2.Close();

                            // The row count comes from the clustered index entry (indid 1) in
                            // sys.sysindexes rather than a COUNT. If the table has no clustered
                            // index, no row returns and RecordNumber stays 0.
                            sSql = "SELECT rows FROM sys.sysindexes WHERE indid=1 AND id=object_id('MDLS_Literature_Metadata') ";
                            oDataReader2 = SqlHelper.ExecuteReader(oCon, CommandType.Text, sSql);
                            if (oDataReader2.Read() == true)
                            {
                                l_RecordNumber = (int)oDataReader2[0];
                            }
                            oDataReader2.Close();

                            sSql = "SELECT Top 1 * FROM MDLS_Database_Metadata";
                            oDataReader2 = SqlHelper.ExecuteReader(oCon, CommandType.Text, sSql);
                            if (oDataReader2.Read() == true)
                            {
                                XmlDocument oDoc = new XmlDocument();
                                oDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><fields></fields>");
                                // Column 0 is skipped, and every later non-blank column becomes a
                                // child element named after the column. Whitespace-only and NULL
                                // values are left out, while kept values are stored untrimmed.
                                // Example: columns ID, Title='Atlas' and Note='' give
                                // <fields><Title>Atlas</Title></fields> after the XML declaration.
                                for (int j = 1; j <= oDataReader2.FieldCount - 1; j++)
                                {
                                    if (oDataReader2[j].ToString().Trim().Length > 0)
                                    {
                                        XmlElement oElement = oDoc.CreateElement(oDataReader2.GetName(j));
                                        oElement.InnerText = oDataReader2[j].ToString();
                                        oDoc.DocumentElement.AppendChild(oElement);
                                    }
                                }
                                l_DbInfo = oDoc.OuterXml;
                            }
                            oDataReader2.Close();

                            oCon.Close();

                        }
                        else
                        {
                            l_ErrorInfo = "无法获取数据库信息！";
                        }
                        oDataReader.Close();
                    }
                    else
                    {
                        l_ErrorInfo = "无法连接到MADL服务器！";
                    }

                }
                else
                {
                    l_ErrorInfo = "无法获取MALD服务器信息！";
                }



            }
            catch (Exception ex)
            {
                // Any exception, including cast and connection errors, replaces ErrorInfo with its
                // message and is logged, so the constructor never throws.
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }
    }
}
