/*
 * Represents one row of MADL_Publish_Field in the site database reached through
 * SiteInfo.dbConnection, with read/write properties. The constructor loads a row by ID; an ID of 0
 * or less gives a blank object whose ID 0 tells Update to insert. Update creates the row if
 * needed, then rewrites all four columns through a command builder. Delete removes the row with
 * the current ID. Each method reports failure through ErrorInfo and a false result rather than
 * throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Globals;

namespace CalvaZa.Madl
{
    public class MadlPublishField
    {
        private int l_ID;
        private int l_ProfileID;
        private string l_FieldTitle;
        private int l_PublishType;
        private int l_FieldIndex;
        /// <summary>
        /// The constructor's defaults do not assign this field, so ErrorInfo reads null unless a
        /// failure stores a message.
        /// </summary>
        private string l_ErrorInfo;

        public string ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

        public int FieldIndex
        {

            get { return l_FieldIndex; }
            set { l_FieldIndex = value; }
        }

        public int PublishType
        {
            get { return l_PublishType; }
            set { l_PublishType = value; }
        }

        public string FieldTitle
        {
            get { return l_FieldTitle; }
            set { l_FieldTitle = value; }
        }

        public int ProfileID
        {
            get { return l_ProfileID; }
            set { l_ProfileID = value; }
        }

        public int ID
        {
            get { return l_ID; }
            set { l_ID = value; }
        }

        public MadlPublishField(int pID)
        {
            try
            {
                l_ID = 0;
                l_ProfileID = 0;
                l_FieldTitle = "";
                l_PublishType = 0;
                l_FieldIndex = 0;

                // IDs of 0 or below skip the query and leave a blank object ready to be inserted
                // by Update.
                if (pID > 0)
                {
                    string sSql = "SELECT * FROM MADL_Publish_Field WHERE ID=" + pID.ToString();
                    using SqlDataReader oDataReader = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sSql);
                    if (oDataReader.Read() == true)
                    {
                        l_ID = pID;
                        l_ProfileID = (int)oDataReader["ProfileID"];
                        l_FieldTitle = (string)oDataReader["FieldTitle"];
                        l_PublishType = (int)oDataReader["PublishType"];
                        l_FieldIndex = (int)oDataReader["FieldIndex"];
                    }
                    else
                    {
                        l_ErrorInfo = "获取字段发布信息失败！";
                    }
                    oDataReader.Close();
                }
            }
            catch (Exception ex)
            {
                l_ErrorInfo = "获取字段发布信息失败，错误描述：" + ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }
       

        public bool Update()
        {
            try
            {
                string sSql;
                SqlDataReader oDataReader;

                if (l_ID == 0)
                {
                    // A new row gets only ProfileID at insert time. @@IDENTITY, cast to int,
                    // supplies its ID, which is stored before the generic update below fills the
                    // other columns.
                    sSql = "INSERT INTO MADL_Publish_Field(ProfileID) VALUES(" + l_ProfileID.ToString() + "); SELECT CAST(@@IDENTITY AS int)";
                    oDataReader = SqlHelper.ExecuteReader(SiteInfo.dbConnection, CommandType.Text, sSql);
                    oDataReader.Read();
                    l_ID = (int)oDataReader[0];
                    oDataReader.Close();
                }

                // Reloading the row into a DataTable lets SqlCommandBuilder derive the UPDATE from
                // this SELECT *; that generation needs the table's key column among the selected
                // ones.
                sSql = "SELECT * FROM MADL_Publish_Field WHERE ID=" + l_ID.ToString();
                using SqlConnection sqlConn = new SqlConnection(SiteInfo.dbConnection);
                sqlConn.Open();
                SqlCommand sqlCmd = new SqlCommand(sSql);
                sqlCmd.Connection = sqlConn;
                SqlDataAdapter sqlAdp = new SqlDataAdapter(sqlCmd);
                SqlCommandBuilder sqlCb = new SqlCommandBuilder(sqlAdp);
                DataTable oDataTable = new DataTable();
                sqlAdp.Fill(oDataTable);

                // Rows[0] throws when no row has this ID, for example after Delete, and the catch
                // then returns false.
                DataRow oRow = oDataTable.Rows[0];
                oRow["ProfileID"] = l_ProfileID;
                oRow["FieldTitle"] = l_FieldTitle;
                oRow["PublishType"] = l_PublishType;
                oRow["FieldIndex"] = l_FieldIndex;

                // The adapter writes the edited row back with the generated UPDATE. If this fails
                // after an insert, l_ID keeps the new ID, so a retry updates that row instead of
                // inserting again.
                sqlAdp.Update(oDataTable);

                return true;

            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                // Returns true whenever the statement runs, whether or not any row matched; the
                // object's properties, including ID, keep their values.
                string sSql =  "DELETE FROM MADL_Publish_Field WHERE ID=" + l_ID.ToString();
                SqlHelper.ExecuteNonQuery(SiteInfo.dbConnection, CommandType.Text, sSql);
                return true;
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
                return false;
            }
        }
    }
}
