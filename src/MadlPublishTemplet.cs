/*
 * Holds one output template: title, description, a server-side page name and an optional thumbnail
 * as bytes. A positive id given to the constructor reads the row from MADL_Publish_Templet;
 * otherwise the object starts empty with ID 0. Update inserts a stub row when ID is 0, keeps the
 * new identity, then writes all four columns through a data adapter; Delete removes the row by ID.
 * Failures are logged and their message kept in ErrorInfo, and Update and Delete also return
 * false.
 */
using System;

namespace CalvaZa.Madl
{
    /// <summary>
    /// 元数据集输出样式
    /// </summary>
    public class MadlPublishTemplet
    {
        /// <summary>
        /// Because the setter is public, assigning a nonzero value makes Update edit that existing
        /// row instead of inserting one.
        /// </summary>
        private int l_ID;
        private string l_Title;
        private string l_Description;
        private string l_PubPage;
        /// <summary>
        /// Null means no thumbnail; a NULL column loads as null.
        /// </summary>
        private byte[] l_Thumb;
        private string l_ErrorInfo;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorInfo
        {
            get { return l_ErrorInfo; }
        }
        /// <summary>
        /// OAI2.0输出时的服务器端页面
        /// </summary>
        public string PubPage
        {
            get { return l_PubPage; }
            set { l_PubPage = value; }
        }
        /// <summary>
        /// 样式缩略图
        /// </summary>
        public byte[] Thumb
        {
            get { return l_Thumb; }
            set { l_Thumb = value; }
        }
        /// <summary>
        /// 样式说明
        /// </summary>
        public string Description
        {
            get { return l_Description; }
            set { l_Description = value; }
        }
        /// <summary>
        /// 样式标题
        /// </summary>
        public string Title
        {
            get { return l_Title; }
            set { l_Title = value; }
        }
        /// <summary>
        /// 元数据集输出样式ID
        /// </summary>
        public int ID
        {
            get { return l_ID; }
            set { l_ID = value; }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public MadlPublishTemplet(int pID)
        {
            try
            {
                // Defaults come first, so an id of zero or less or a missing row leaves empty
                // strings, no thumbnail and ID 0.
                l_ID = 0;
                l_Title = "";
                l_Description = "";
                l_PubPage = "";
                l_Thumb = null;
                if (pID > 0)
                {
                    String strSQL = "SELECT * FROM MADL_Publish_Templet WHERE ID="
                                  + Convert.ToString(pID);
                    using System.Data.SqlClient.SqlDataReader rd =
                      Common.SqlHelper.ExecuteReader(
                      Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    if (rd.Read())
                    {
                        l_ID = pID;
                        l_Title = (String)rd["Title"];
                        l_Description = (String)rd["Description"];
                        l_PubPage = (String)rd["PubPage"];
                        // Only Thumb is checked for NULL; a NULL in Title, Description or PubPage
                        // fails its cast and ends in the catch, with the later fields at their
                        // defaults.
                        l_Thumb = Microsoft.VisualBasic.Information.IsDBNull(
                          rd["Thumb"]) ? null : (byte[])rd["Thumb"];
                    } // if (rd.Read())
                    rd.Close();
                } // if (pID > 0)
            } // try
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.
                    sfWriteErrorLog(ex, "");
            } // try-catch
        }
        /// <summary>
        /// 更新数据库
        /// </summary>
        public bool Update()
        {
            try
            {
                if (l_ID == 0)
                {
                    // A new template first gets a row holding only Title, and its identity is read
                    // back into l_ID so the select below can find it.
                    String strInsertSQL = "INSERT INTO MADL_Publish_Templet(Title) VALUES(" +
                                    Common.StrHelper.sfGetSqlString(l_Title) + ")" +
                                     "; SELECT CAST(@@IDENTITY AS int)";
                    System.Data.SqlClient.SqlDataReader rd_ =
                    Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strInsertSQL);
                    rd_.Read();
                    l_ID = (int)rd_[0];
                    rd_.Close();
                }
                string strSQL = "SELECT * FROM MADL_Publish_Templet WHERE ID=" +
                                Convert.ToString(l_ID);
                using System.Data.SqlClient.SqlConnection conn =
                  new System.Data.SqlClient.SqlConnection(Globals.SiteInfo.dbConnection);
                conn.Open();
                System.Data.SqlClient.SqlCommand cmd =
                  new System.Data.SqlClient.SqlCommand(strSQL);
                cmd.Connection = conn;
                System.Data.SqlClient.SqlDataAdapter da =
                  new System.Data.SqlClient.SqlDataAdapter(cmd);
                System.Data.SqlClient.SqlCommandBuilder cb =
                  new System.Data.SqlClient.SqlCommandBuilder(da);
                System.Data.DataTable dt =
                  new System.Data.DataTable();
                da.Fill(dt);
                // Rows[0] throws when no row has this ID, for example after Delete, and Update
                // returns false with the message in ErrorInfo.
                System.Data.DataRow curRow = dt.Rows[0];
                curRow["Title"] = l_Title;
                curRow["Description"] = l_Description;
                curRow["PubPage"] = l_PubPage;
                // Each save rewrites all four columns from the fields, including the Title already
                // written by the stub insert.
                curRow["Thumb"] = l_Thumb;
                da.Update(dt);
                return true;
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.
                  sfWriteErrorLog(ex, "");
                return false;
            }
        }
        /// <summary>
        /// 删除记录
        /// </summary>
        public bool Delete()
        {
            try
            {
                // Deletes by ID without resetting the object; a later Update still targets the
                // deleted ID and fails at Rows[0].
                String strSQL = "DELETE FROM MADL_Publish_Templet WHERE ID="
                              + Convert.ToString(l_ID);
                Common.SqlHelper.ExecuteNonQuery(Globals.SiteInfo.dbConnection,
                  System.Data.CommandType.Text, strSQL);
                return true;
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.
                  sfWriteErrorLog(ex, "");
                return false;
            }
        }
    }
}
