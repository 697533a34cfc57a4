/*
 * Carries one row of the download log: user, client address and two shorter address prefixes,
 * server, database code, record title, object id and time. A positive id passed to the constructor
 * loads that row from MADL_Log_Download through Common.SqlHelper; any other id leaves an empty
 * object stamped with the current time. Write appends the current field values as a new row
 * through a data adapter. Failures in both are logged through Common.ErrorProcessor and not
 * rethrown, so callers learn of them only from the Write result.
 */
using System;

namespace CalvaZa.Madl
{
    /// <summary>
    /// 元数据集下载日志
    /// </summary>
    public class MadlLogDownload
    {
        /// <summary>
        /// Set only by the constructor when a row is found, or through the ID setter; Write does
        /// not assign it.
        /// </summary>
        private long l_ID;
        private int l_UserID;
        private string l_ClientIp;
        /// <summary>
        /// Neither prefix has a setter of its own: both are recomputed whenever ClientIp is set,
        /// and the constructor copies them straight from the row.
        /// </summary>
        private string l_ClientIp_B;
        private string l_ClientIp_C;
        private int l_ServerID;
        private string l_DatabaseCode;
        private string l_RecTitle;
        private string l_Mdoi;
        private DateTime l_Time;
        /// <summary>
        /// 日志时间
        /// </summary>
        public DateTime Time
        {
            get { return l_Time; }
            set { l_Time = value; }
        }
        /// <summary>
        /// 下载资源数字对象Id
        /// </summary>
        public string Mdoi
        {
            get { return l_Mdoi; }
            set { l_Mdoi = value; }
        }
        /// <summary>
        /// 所下载记录的题录
        /// </summary>
        public string RecTitle
        {
            get { return l_RecTitle; }
            set { l_RecTitle = value; }
        }
        /// <summary>
        /// 所下载记录所属于的数据库编码
        /// </summary>
        public string DatabaseCode
        {
            get { return l_DatabaseCode; }
            set { l_DatabaseCode = value; }
        }
        /// <summary>
        /// 所下载记录所属于的服务器ID
        /// </summary>
        public int ServerID
        {
            get { return l_ServerID; }
            set { l_ServerID = value; }
        }
        /// <summary>
        /// 用户的IP
        /// </summary>
        public string ClientIp
        {
            get
            {
                return this.l_ClientIp;
            }
            set
            {
                // A part with no dot to cut at, such as an IPv6 address, gives "".
                this.l_ClientIp = value ?? "";
                this.l_ClientIp_C = this.l_ClientIp.Substring(
                  0, Math.Max(0, this.l_ClientIp.LastIndexOf(".")));
                // Cuts from the shorter prefix, not the full address, so two parts are dropped:
                // "192.168.1" gives "192.168".
                this.l_ClientIp_B = this.l_ClientIp_C.Substring(
                  0, Math.Max(0, this.l_ClientIp_C.LastIndexOf(".")));
            }
        }
        /// <summary>
        /// 用户的IP(B段)
        /// </summary>
        public string ClientIp_B
        {
            get
            {
                return this.l_ClientIp_B;
            }
        }
        /// <summary>
        /// 用户的IP(C段)
        /// </summary>
        public string ClientIp_C
        {
            get
            {
                return this.l_ClientIp_C;
            }
        }
        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID
        {
            get { return l_UserID; }
            set { l_UserID = value; }
        }
        /// <summary>
        /// 日志ID
        /// </summary>
        public long ID
        {
            get { return l_ID; }
            set { l_ID = value; }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pID">日志ID</param>
        public MadlLogDownload(int pID)
        {
            try
            {
                // Defaults come first, so an id of zero or less or a missing row still leaves
                // non-null strings, an ID of 0 and the current time.
                l_ServerID = 0;
                l_DatabaseCode = "";
                l_UserID = 0;
                l_RecTitle = "";
                l_ClientIp = "";
                l_ClientIp_B = "";
                l_ClientIp_C = "";
                l_Time = System.DateTime.Now;
                l_Mdoi = "";
                if (pID > 0)
                {
                    String strSQL = "SELECT * FROM MADL_Log_Download WHERE ID="
                                  + Convert.ToString(pID);
                    using System.Data.SqlClient.SqlDataReader rd =
                      Common.SqlHelper.ExecuteReader(
                      Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    // Only the first row is read; with no row every field keeps its default and ID
                    // stays 0.
                    if (rd.Read())
                    {
                        l_ID = pID;
                        // Direct casts throw on a NULL column; the catch then leaves the fields
                        // read before it loaded and the rest at their defaults.
                        l_ServerID = (int)rd["ServerID"];
                        l_DatabaseCode = (string)rd["DatabaseCode"];
                        l_UserID = (int)rd["UserID"];
                        l_RecTitle = (string)rd["RecTitle"];
                        l_ClientIp = (string)rd["ClientIp"];
                        // The stored prefixes are taken as saved, not recomputed from ClientIp.
                        l_ClientIp_B = (string)rd["ClientIp_B"];
                        l_ClientIp_C = (string)rd["ClientIp_C"];
                        l_Time = (DateTime)rd["Time"];
                        l_Mdoi = (string)rd["mdoi"];
                    } // if (rd.Read()
                    rd.Close();
                }  // if (pID > 0)
            }  // try
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller gets the object in whatever
                // state it had reached.
                Common.ErrorProcessor.
                    sfWriteErrorLog(ex, "");
            }
        }
        /// <summary>
        /// 生成一条新记录并写数据库
        /// </summary>
        public bool Write()
        {
            try
            {
                using System.Data.SqlClient.SqlConnection conn =
                new System.Data.SqlClient.SqlConnection(
                Globals.SiteInfo.dbConnection);
                conn.Open();
                // The condition is never true, so Fill loads only the table's column schema,
                // giving NewRow the columns it needs without fetching any rows.
                String strSQL = "SELECT * FROM MADL_Log_Download WHERE 1<>1";
                System.Data.SqlClient.SqlCommand cmd =
                  new System.Data.SqlClient.SqlCommand(strSQL, conn);
                System.Data.SqlClient.SqlDataAdapter da =
                new System.Data.SqlClient.SqlDataAdapter(cmd);
                // Not referenced again, but the builder attaches itself to the adapter and
                // supplies the INSERT command that Update needs for the added row.
                System.Data.SqlClient.SqlCommandBuilder cb =
                new System.Data.SqlClient.SqlCommandBuilder(da);
                System.Data.DataTable dt =
                  new System.Data.DataTable();
                da.Fill(dt);
                System.Data.DataRow newRow = dt.NewRow();
                newRow["ServerID"] = l_ServerID;
                newRow["DatabaseCode"] = l_DatabaseCode;
                newRow["UserID"] = l_UserID;
                newRow["ClientIp"] = l_ClientIp;
                newRow["ClientIp_B"] = l_ClientIp_B;
                newRow["ClientIp_C"] = l_ClientIp_C;
                newRow["RecTitle"] = l_RecTitle;
                // The row gets the time of writing; the Time property is not written.
                newRow["Time"] = System.DateTime.Now;
                newRow["Mdoi"] = l_Mdoi;
                dt.Rows.Add(newRow);
                // Sends the one added row to the database as an insert.
                da.Update(dt);
                return true;
            }
            catch (Exception ex)
            {
                Common.ErrorProcessor.
                  sfWriteErrorLog(ex, "");
                // Any failure, including opening the connection, is logged and reported only as
                // false.
                return false;
            }
        }
    }
}
