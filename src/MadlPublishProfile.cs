/*
 * Holds one publish profile: the server and database it targets, a template id, a sort index,
 * three ordered lists of output fields, and a key/value map kept in the ExtreInfo column as an XML
 * fragment. The constructors taking arguments load the profile row from MADL_Publish_Profile, fill
 * the lists from MADL_Publish_Field by PublishType, and, when the MadlServer for ServerID
 * validates, read the title and fulltext column names from that database's MDLS_Database_Structure
 * table on the server's own connection. Update inserts a stub row when ID is 0 and then edits it
 * through a data adapter; Delete and ClearFields remove rows by ID. Failures are logged and either
 * returned as false or left in ErrorInfo.
 */
using System;
using System.Collections.Generic;

namespace CalvaZa.Madl
{
    /// <summary>
    /// 元数据集输出配置信息
    /// </summary>
    public class MadlPublishProfile
    {
        /// <summary>
        /// extreInfo数字对象ID正规匹配序列
        /// </summary>
        public static string extreInfo_objFilePath_match = "objFilePath_match";
        /// <summary>
        /// extreInfo数字对象ID正规替换文本
        /// </summary>
        public static string extreInfo_objFilePath_replacement = "objFilePath_replacement";
        /// <summary>
        /// A value of 0 means no stored row; Update then inserts one first and keeps its new
        /// identity here.
        /// </summary>
        private int l_ID;
        private int l_ServerID;
        private string l_DatabaseCode;
        private int l_TempletID;
        private int l_SortIndex;
        private string l_TitleField;
        private string l_FulltextField;
        /// <summary>
        /// Microsoft.VisualBasic.Collection is keyed by string; the loading constructors use
        /// FieldTitle as the key, and adding a key that is already present throws, which sends the
        /// constructor to its catch.
        /// </summary>
        private Microsoft.VisualBasic.Collection l_QueryFields;
        private Microsoft.VisualBasic.Collection l_SummerFields;
        private Microsoft.VisualBasic.Collection l_DetailFields;
        /// <summary>
        /// Stored as child elements of an XML fragment; execParseExtreInfo and
        /// execAssembleExtreInfo convert in the two directions.
        /// </summary>
        private Dictionary<string, string> l_ExtreInfo;
        /// <summary>
        /// Stays null until a load, parse or assemble step fails or a profile is not found; Update,
        /// Delete and ClearFields log their failures without setting it.
        /// </summary>
        private string l_ErrorInfo;
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorInfo
        {
            get { return l_ErrorInfo; }
        }
        /// <summary>
        /// 与元数据集对应的数据库的题名字段
        /// </summary>
        public string TiteField
        {
            // Filled by the loading constructors from the target database's structure table; it is
            // empty after the default constructor or a missing profile, and null when the target
            // server does not validate.
            get { return l_TitleField; }
        }
        /// <summary>
        /// 与元数据集对应的数据库的全文字段
        /// </summary>
        public string FulltextField
        {
            // Follows the same rules as TiteField, taken from the fulltext structure row.
            get { return l_FulltextField; }
        }
        /// <summary>
        /// 详细输出的字段集合
        /// </summary>
        public Microsoft.VisualBasic.Collection DetailFields
        {
            get { return l_DetailFields; }
        }
        /// <summary>
        /// 摘要输出的字段集合
        /// </summary>
        public Microsoft.VisualBasic.Collection SummerFields
        {
            get { return l_SummerFields; }
        }
        /// <summary>
        /// 查询结果中输出的字段集合
        /// </summary>
        public Microsoft.VisualBasic.Collection QueryFields
        {
            get { return l_QueryFields; }
        }
        /// <summary>
        /// 输出样式ID
        /// </summary>
        public int TempletID
        {
            get { return l_TempletID; }
            set { l_TempletID = value; }
        }
        /// <summary>
        /// 序号
        /// </summary>
        public int SortIndex
        {
            get { return l_SortIndex; }
            set { l_SortIndex = value; }
        }
        /// <summary>
        /// 数据实体存储的数据库编码
        /// </summary>
        public string DatabaseCode
        {
            get { return l_DatabaseCode; }
            set { l_DatabaseCode = value; }
        }
        /// <summary>
        /// 数据实体存储的数据库服务器
        /// </summary>
        public int ServerID
        {
            get { return l_ServerID; }
            set { l_ServerID = value; }
        }
        /// <summary>
        /// 元数据集输出配置ID号
        /// </summary>
        public int ID
        {
            get { return l_ID; }
        }
        /// <summary>
        /// 扩充信息
        /// </summary>
        public Dictionary<string,string> ExtreInfo
        {
            get { return l_ExtreInfo; }
            // A null map is accepted; Update then stores an empty string in the ExtreInfo column.
            set { l_ExtreInfo = value; }
        }
        /// <summary>
        /// 将ExtreInfo内容解析为Dictionary
        /// </summary>
        private Dictionary<string, string> execParseExtreInfo(string _extreInfo)
        {
            // The stored text is a bare run of sibling elements, so it is wrapped in a declaration
            // and a Record root before parsing: "<a>1</a><b>2</b>" becomes the map {a: "1", b:
            // "2"}.
            const string const_strExtreInfoTemplateFront =
                "<?xml version=\"1.0\" encoding=\"gb2312\"?><Record>";
            const string const_strExtreInfoTemplateBack =
                "</Record>";

            Dictionary<string, string> returnValue = new Dictionary<string, string>();
            try
            {
                // Callers pass the column through ToString, which turns a NULL column into an
                // empty string, so that case skips parsing and returns an empty map.
                if (_extreInfo.Length > 0)
                {
                    System.Xml.XmlDocument xmldoc =
                        new System.Xml.XmlDocument();
                    xmldoc.LoadXml(
                      const_strExtreInfoTemplateFront +
                      _extreInfo + const_strExtreInfoTemplateBack);

                    System.Xml.XmlElement xmlRootElement
                        = xmldoc.DocumentElement;

                    returnValue = new Dictionary<string, string>();
                    // Each child is cast to XmlElement; bare text between elements fails the cast,
                    // and the catch then discards any entries already gathered.
                    foreach (System.Xml.XmlElement xmlChildElement in xmlRootElement.ChildNodes)
                    {
                        // On a repeated name the first value wins: "<a>1</a><a>2</a>" gives a =
                        // "1".
                        if (!returnValue.ContainsKey(xmlChildElement.Name))
                        {
                            // InnerText flattens nested markup: "<a><b>x</b>y</a>" gives a = "xy".
                            returnValue.Add(xmlChildElement.Name, xmlChildElement.InnerText);
                        }
                    }
                }
                else
                {
                    returnValue = new Dictionary<string, string>();
                }
            }
            catch (Exception ex)
            {
                // Any parse failure yields an empty map, so loading the profile can continue, with
                // the message kept in ErrorInfo.
                this.l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.sfWriteErrorLog(ex, "");
                returnValue = new Dictionary<string, string>();
            }
            return returnValue;
        }
        /// <summary>
        /// 将Dictionary内容解析为ExtreInfo
        /// </summary>
        private string execAssembleExtreInfo(Dictionary<string, string> _extreInfo)
        {
            string returnValue = "";
            try
            {
                // A null or empty map returns an empty string, which execParseExtreInfo turns back
                // into an empty map.
                if ((_extreInfo != null) && (_extreInfo.Count > 0))
                {
                    System.Xml.XmlDocument xmldoc
                        = new System.Xml.XmlDocument();
                    xmldoc.LoadXml(
                        "<?xml version=\"1.0\" encoding=\"gb2312\"?><Record></Record>");
                    System.Xml.XmlElement xmlRootElement
                        = xmldoc.DocumentElement;
                    foreach (KeyValuePair<string, string> kvp in _extreInfo)
                    {
                        // CreateElement throws for a key that is not a valid XML name, such as one
                        // containing a space; returnValue is assigned only after the loop, so the
                        // whole result is then an empty string.
                        System.Xml.XmlElement xmlChildElement
                            = xmldoc.CreateElement(kvp.Key);
                        // Setting InnerText escapes markup characters, so values come back
                        // unchanged through execParseExtreInfo.
                        xmlChildElement.InnerText = kvp.Value;
                        xmlRootElement.AppendChild(xmlChildElement);
                    }
                    // InnerXml omits the declaration and the Record wrapper, leaving the fragment
                    // form that execParseExtreInfo expects.
                    returnValue = xmlRootElement.InnerXml;
                }
            }
            catch (Exception ex)
            {
                this.l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.sfWriteErrorLog(ex, "");
            }
            return returnValue;
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        public MadlPublishProfile()
        {
            // A new, unsaved profile: ID 0 makes the first Update insert a row, and ErrorInfo
            // stays null.
            l_ID = 0;
            l_ServerID = 0;
            l_DatabaseCode = "";
            l_TempletID = 0;
            l_SortIndex = 0;
            l_TitleField = "";
            l_FulltextField = "";
            l_QueryFields = new Microsoft.VisualBasic.Collection();
            l_SummerFields = new Microsoft.VisualBasic.Collection();
            l_DetailFields = new Microsoft.VisualBasic.Collection();
            l_ExtreInfo = new Dictionary<string, string>();
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pID">输出配置信息ID号</param>
        public MadlPublishProfile(int pID)
        {
            // Failures are logged and set ErrorInfo. Fields not yet assigned stay at their type
            // defaults, so the collections and ExtreInfo may be null.
            try
            {
                String strSQL = "SELECT * FROM MADL_Publish_Profile WHERE ID="
                              + Convert.ToString(pID);
                System.Data.SqlClient.SqlDataReader rd =
                  Common.SqlHelper.ExecuteReader(
                  Globals.SiteInfo.dbConnection,
                  System.Data.CommandType.Text, strSQL);
                // Only the first row is read; the field lists and structure lookups below run only
                // when the profile exists.
                if (rd.Read())
                {
                    l_ID = pID;
                    l_ServerID = (int)rd["ServerID"];
                    l_DatabaseCode = (String)rd["DatabaseCode"];
                    l_TempletID = (int)rd["TempletID"];
                    l_SortIndex = (int)rd["SortIndex"];
                    l_ExtreInfo = this.execParseExtreInfo(rd["ExtreInfo"].ToString());
                    l_QueryFields = new Microsoft.VisualBasic.Collection();
                    l_SummerFields = new Microsoft.VisualBasic.Collection();
                    l_DetailFields = new Microsoft.VisualBasic.Collection();
                    // PublishType 0 fills QueryFields, 1 fills SummerFields and 2 fills
                    // DetailFields; ORDER BY FieldIndex sets the order within each collection.
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=0 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    while (rd_.Read())
                    {
                        // Each listed ID becomes its own MadlPublishField, so a profile with n
                        // fields builds n such objects.
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd_["ID"]));
                        // FieldTitle is the collection key; a duplicate title within one
                        // PublishType throws, leaving the later lists empty and the structure
                        // lookups skipped.
                        l_QueryFields.Add(oField, (String)rd_["FieldTitle"], null, null);
                    }
                    rd_.Close();
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=1 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd1_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    while (rd1_.Read())
                    {
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd1_["ID"]));
                        l_SummerFields.Add(oField, (String)rd1_["FieldTitle"], null, null);
                    }
                    rd1_.Close();
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=2 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd2_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    while (rd2_.Read())
                    {
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd2_["ID"]));
                        l_DetailFields.Add(oField, (String)rd2_["FieldTitle"], null, null);
                    }
                    rd2_.Close();
                    // When Validate returns false, both structure lookups are skipped and
                    // TitleField and FulltextField stay null.
                    MadlServer oMadlServer =
                            new MadlServer(l_ServerID);
                    if (oMadlServer.Validate())
                    {
                        // The database code becomes a bracketed name with each "]" doubled, so
                        // "ab]c" is written as "[ab]]c]"; the query runs on the target server's
                        // connection, not on the site database.
                        strSQL = "SELECT * FROM " + "[" + l_DatabaseCode.Replace("]", "]]") +
                        "].[dbo].[MDLS_Database_Structure] WHERE "
                        + "Element='description_information' AND Element1='title' AND Qualifier=''";
                        rd_ =
                        Common.SqlHelper.ExecuteReader(oMadlServer.Connection,
                          System.Data.CommandType.Text, strSQL);
                        // Only the first matching row counts; no match gives an empty name.
                        if (rd_.Read())
                        {
                            l_TitleField = (String)rd_["Field"];
                        }
                        else
                        {
                            l_TitleField = "";
                        }
                        rd_.Close();
                        strSQL = "SELECT * FROM " + "[" + l_DatabaseCode.Replace("]", "]]") +
                        "].[dbo].[MDLS_Database_Structure] WHERE "
                        + "Element='description_information' AND Element1='description' AND Qualifier='fulltext'";
                        rd_ =
                        Common.SqlHelper.ExecuteReader(oMadlServer.Connection,
                          System.Data.CommandType.Text, strSQL);
                        if (rd_.Read())
                        {
                            l_FulltextField = (String)rd_["Field"];
                        }
                        else
                        {
                            l_FulltextField = "";
                        }
                        rd_.Close();
                    }
                }
                else
                {
                    // A missing profile resets everything to empty values with ID 0, so a later
                    // Update would insert a new row, and ErrorInfo receives a fixed not-found
                    // message.
                    l_ID = 0;
                    l_ServerID = 0;
                    l_DatabaseCode = "";
                    l_TempletID = 0;
                    l_SortIndex = 0;
                    l_TitleField = "";
                    l_FulltextField = "";
                    l_ExtreInfo = new Dictionary<string, string>();
                    l_QueryFields = new Microsoft.VisualBasic.Collection();
                    l_SummerFields = new Microsoft.VisualBasic.Collection();
                    l_DetailFields = new Microsoft.VisualBasic.Collection();
                    l_ErrorInfo = "程序所请求的记录在数据库并不存在！";
                }
                rd.Close();
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.
                    sfWriteErrorLog(ex, "");
            }
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="pServerID">数据服务器ID</param>
        /// <param name="pDatabaseCode">数据库编码</param>
        public MadlPublishProfile(int pServerID, string pDatabaseCode)
        {
            try
            {
                // Looks the profile up by server and database code; the code passes through
                // Common.StrHelper.sfGetSqlString before being appended, and only the first
                // matching row is used.
                String strSQL = "SELECT * FROM MADL_Publish_Profile WHERE ServerID="
                              + Convert.ToString(pServerID)
                              + " AND DatabaseCode="
                              + Common.StrHelper.sfGetSqlString(pDatabaseCode);
                System.Data.SqlClient.SqlDataReader rd =
                  Common.SqlHelper.ExecuteReader(
                  Globals.SiteInfo.dbConnection,
                  System.Data.CommandType.Text, strSQL);
                if (rd.Read())
                {
                    // The ID comes from the row, while ServerID and DatabaseCode are taken from
                    // the arguments.
                    l_ID = (int)rd["ID"];
                    l_ServerID = pServerID;
                    l_DatabaseCode = pDatabaseCode;
                    l_TempletID = (int)rd["TempletID"];
                    l_SortIndex = (int)rd["SortIndex"];
                    l_ExtreInfo = this.execParseExtreInfo(rd["ExtreInfo"].ToString());
                    l_QueryFields = new Microsoft.VisualBasic.Collection();
                    l_SummerFields = new Microsoft.VisualBasic.Collection();
                    l_DetailFields = new Microsoft.VisualBasic.Collection();
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=0 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    while (rd_.Read())
                    {
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd_["ID"]));
                        l_QueryFields.Add(oField, (String)rd_["FieldTitle"], null, null);
                    }
                    rd_.Close();
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=1 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd1_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    while (rd1_.Read())
                    {
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd1_["ID"]));
                        l_SummerFields.Add(oField, (String)rd1_["FieldTitle"], null, null);
                    }
                    rd1_.Close();
                    strSQL = "SELECT ID,FieldTitle FROM MADL_Publish_Field" +
                             " WHERE ProfileID=" + Convert.ToString(
                             l_ID) + " AND PublishType=2 ORDER BY FieldIndex";
                    System.Data.SqlClient.SqlDataReader rd2_ =
                      Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);

                    while (rd2_.Read())
                    {
                        MadlPublishField oField =
                          new MadlPublishField(Convert.ToInt32(rd2_["ID"]));
                        l_DetailFields.Add(oField, (String)rd2_["FieldTitle"], null, null);
                    }
                    rd2_.Close();
                    MadlServer oMadlServer =
                            new MadlServer(l_ServerID);
                    if (oMadlServer.Validate())
                    {
                        // Uses the argument here and l_DatabaseCode in the fulltext query below;
                        // both hold the same value after the assignment above.
                        strSQL = "SELECT * FROM " + "[" + pDatabaseCode.Replace("]", "]]") +
                        "].[dbo].[MDLS_Database_Structure] WHERE "
                        + "Element='description_information' AND Element1='title' AND Qualifier=''";
                        rd_ =
                        Common.SqlHelper.ExecuteReader(oMadlServer.Connection,
                          System.Data.CommandType.Text, strSQL);
                        if (rd_.Read())
                        {
                            l_TitleField = (String)rd_["Field"];
                        }
                        else
                        {
                            l_TitleField = "";
                        }
                        rd_.Close();
                        strSQL = "SELECT * FROM " + "[" + l_DatabaseCode.Replace("]", "]]") +
                        "].[dbo].[MDLS_Database_Structure] WHERE "
                        + "Element='description_information' AND Element1='description' AND Qualifier='fulltext'";
                        rd_ =
                        Common.SqlHelper.ExecuteReader(oMadlServer.Connection,
                          System.Data.CommandType.Text, strSQL);
                        if (rd_.Read())
                        {
                            l_FulltextField = (String)rd_["Field"];
                        }
                        else
                        {
                            l_FulltextField = "";
                        }
                        rd_.Close();
                    }
                }
                else
                {
                    // On no match the arguments are not kept: ServerID and DatabaseCode are reset
                    // along with everything else.
                    l_ID = 0;
                    l_ServerID = 0;
                    l_DatabaseCode = "";
                    l_TempletID = 0;
                    l_SortIndex = 0;
                    l_TitleField = "";
                    l_FulltextField = "";
                    l_ExtreInfo = new Dictionary<string, string>();
                    l_QueryFields = new Microsoft.VisualBasic.Collection();
                    l_SummerFields = new Microsoft.VisualBasic.Collection();
                    l_DetailFields = new Microsoft.VisualBasic.Collection();
                    l_ErrorInfo = "程序所请求的记录在数据库并不存在！";
                }
                rd.Close();
            }
            catch (Exception ex)
            {
                l_ErrorInfo = ex.Message;
                Common.ErrorProcessor.
                    sfWriteErrorLog(ex, "");
            }
        }
        /// <summary>
        /// 更新数据库
        /// </summary>
        public bool Update()
        {
            try
            {
                string strSQL = "";
                // A new profile first gets a stub row holding only TempletID; @@IDENTITY, cast to
                // int, supplies the new ID, so the select below finds that row.
                if (l_ID == 0)
                {
                    strSQL = "INSERT INTO MADL_Publish_Profile(TempletID) VALUES(" +
                                    Convert.ToString(l_TempletID) + ")" +
                                     "; SELECT CAST(@@IDENTITY AS int)";
                    System.Data.SqlClient.SqlDataReader rd_ =
                    Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,
                      System.Data.CommandType.Text, strSQL);
                    // If no value comes back, reading rd_[0] throws and Update returns false.
                    rd_.Read();
                    l_ID = (int)rd_[0];
                    rd_.Close();
                }
                strSQL = "SELECT * FROM MADL_Publish_Profile WHERE ID=" +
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
                // returns false.
                System.Data.DataRow curRow = dt.Rows[0];
                curRow["ServerID"] = l_ServerID;
                curRow["DatabaseCode"] = l_DatabaseCode;
                curRow["TempletID"] = l_TempletID;
                curRow["SortIndex"] = l_SortIndex;
                // The map is written as an XML fragment; a null or empty map, or one with a key
                // that is not a valid XML name, is written as an empty string.
                curRow["ExtreInfo"] = this.execAssembleExtreInfo(this.l_ExtreInfo);
                // The command builder supplies the UPDATE for the modified row.
                da.Update(dt);
                return true;
            }
            catch (Exception ex)
            {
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
                // Removes only the profile row; its MADL_Publish_Field rows stay until ClearFields
                // runs, and the object keeps its ID and field values.
                String strSQL = "DELETE FROM MADL_Publish_Profile WHERE ID="
                              + Convert.ToString(l_ID);
                Common.SqlHelper.ExecuteNonQuery(Globals.SiteInfo.dbConnection,
                  System.Data.CommandType.Text, strSQL);
                return true;
            }
            catch (Exception ex)
            {
                Common.ErrorProcessor.
                  sfWriteErrorLog(ex, "");
                return false;
            }
        }
        /// <summary>
        /// 清除字段集合
        /// </summary>
        public bool ClearFields()
        {
            try
            {
                String strSQL = "DELETE FROM MADL_Publish_Field WHERE ProfileID="
                              + Convert.ToString(l_ID);
                Common.SqlHelper.ExecuteNonQuery(Globals.SiteInfo.dbConnection,
                  System.Data.CommandType.Text, strSQL);
                // The in-memory lists are cleared only after the database delete succeeds; if a
                // list is null, the rows are already gone while the method returns false.
                l_QueryFields.Clear();
                l_SummerFields.Clear();
                l_DetailFields.Clear();
                return true;
            }
            catch (Exception ex)
            {
                Common.ErrorProcessor.
                  sfWriteErrorLog(ex, "");
                return false;
            }
        }
    }
}
