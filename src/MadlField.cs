/*
 * Loads one field definition from the MDLS_Database_Structure table of a named database on a given
 * server, looked up by field name or by numeric SYSID. Both constructors run the same sequence.
 * They reset every field to an empty default, validate the server and run one SELECT against the
 * three-part table name. They then copy the first matching row and fall back to the field name
 * when the caption is empty. Values are read-only afterwards. Errors never propagate, and
 * ErrorInfo stays empty only when a row was found and copied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CalvaZa.Common;
using CalvaZa.Globals;

namespace CalvaZa.Madl
{
    public class MadlField
    {

        /// <summary>
        /// Key of the structure row; it stays 0 when no row was loaded.
        /// </summary>
        private int l_SYSID;
        private string l_Element;
        private string l_Element1;
        private string l_Element2;
        private string l_Qualifier;
        private string l_Scheme;
        private string l_Lang;
        private string l_Field;
        private string l_Caption;
        private int l_DataType;
        private int l_DataLength;
        private int l_IndexType;
        private string l_DefaultValue;
        private string l_OptionalValue;
        private int l_TextType;
        private bool l_NullEnable;
        private bool l_Required;
        private int l_SortNumber;
        private string l_ErrorInfo;

        /// <summary>
        /// 错误描述
        /// </summary>
        public string ErrorInfo
        {
            get { return l_ErrorInfo; }
        }

        /// <summary>
        /// 排序号码
        /// </summary>
        public int SortNumber
        {
            get { return l_SortNumber; }
        }

        /// <summary>
        /// 记录是否由系统自动生成
        /// </summary>
        public bool Required
        {
            get { return l_Required; }
        }

        /// <summary>
        /// 值是否可为空
        /// </summary>
        public bool NullEnable
        {
            get { return l_NullEnable; }
        }

        /// <summary>
        /// 文本类型
        /// </summary>
        public int TextType
        {
            get { return l_TextType; }
        }

        /// <summary>
        /// 值域代码
        /// </summary>
        public string OptionalValue
        {
            get { return l_OptionalValue; }
        }

        /// <summary>
        /// 首选值
        /// </summary>
        public string DefaultValue
        {
            get { return l_DefaultValue; }
        }

        /// <summary>
        /// 检索类型
        /// </summary>
        public int IndexType
        {
            get { return l_IndexType; }
        }

        /// <summary>
        /// 字段长度
        /// </summary>
        public int DataLength
        {
            get { return l_DataLength; }
        }

        /// <summary>
        /// 字段类型
        /// </summary>
        public int DataType
        {
            get { return l_DataType; }
        }

        /// <summary>
        /// 字段标题
        /// </summary>
        public string Caption
        {
            get { return l_Caption; }
        }

        /// <summary>
        /// 元素名称
        /// </summary>
        public string Field
        {
            get { return l_Field; }
        }

        /// <summary>
        /// 语种
        /// </summary>
        public string Lang
        {
            get { return l_Lang; }
        }

        /// <summary>
        /// 编码体系
        /// </summary>
        public string Scheme
        {
            get { return l_Scheme; }
        }

        /// <summary>
        /// 最具体描述
        /// </summary>
        public string Qualifier
        {
            get { return l_Qualifier; }
        }

        /// <summary>
        /// 元素的二级类目
        /// </summary>
        public string Element2
        {
            get { return l_Element2; }
        }

        /// <summary>
        /// 元素的一级类目
        /// </summary>
        public string Element1
        {
            get { return l_Element1; }
        }

        /// <summary>
        /// 元素
        /// </summary>
        public string NewProperty
        {
            // NewProperty exposes the Element column; it is the only getter here whose name
            // differs from its backing field.
            get { return l_Element; }
        }

        /// <summary>
        /// 字段编号
        /// </summary>
        public int SYSID
        {
            get { return l_SYSID; }
        }


        /// <summary>
        /// 根据字段名读取数据库结构信息，构造函数
        /// </summary>
        /// <param name="pServerID">服务器ID</param>
        /// <param name="pDbCode">数据库代码</param>
        /// <param name="pField">字段名</param>
        public MadlField(int pServerID, string pDbCode, string pField)
        {
            try
            {
                // Defaults come first so that a failed lookup or a thrown exception still leaves
                // empty strings, zeros and false rather than nulls.
                l_SYSID = 0;
                l_Element = "";
                l_Element1 = "";
                l_Element2 = "";
                l_Qualifier = "";
                l_Scheme = "";
                l_Lang = "";
                l_Field = "";
                l_Caption = "";
                l_DataType = 0;
                l_DataLength = 0;
                l_IndexType = 0;
                l_DefaultValue = "";
                l_OptionalValue = "";
                l_TextType = 0;
                l_NullEnable = false;
                l_Required = false;
                l_SortNumber = 0;
                l_ErrorInfo = "";


                MadlServer oServer = new MadlServer(pServerID);
                // Only Validate is checked here, not the server object's ErrorInfo or ID as
                // MadlDatabase does, before querying.
                if (oServer.Validate())
                {
                    // The database code is bracket-quoted with each ']' doubled, so a code a]b
                    // becomes [a]]b].[dbo].[MDLS_Database_Structure]. The query runs on the
                    // server's connection string without switching databases. The field name goes
                    // through StrHelper.sfGetSqlString before being concatenated.
                    string sSql = "SELECT * FROM [" + pDbCode.Replace("]", "]]") + "].[dbo].[MDLS_Database_Structure] WHERE Field=" + StrHelper.sfGetSqlString(pField);
                    using SqlDataReader oDataReader = SqlHelper.ExecuteReader(oServer.Connection, CommandType.Text, sSql);
                    // Only the first matching row is read; if several rows share the same Field
                    // value, the rest are ignored.
                    if (oDataReader.Read() == true)
                    {
                        // Every column is cast directly, so a NULL in any of them throws
                        // InvalidCastException and lands in the catch with the earlier fields
                        // already assigned.
                        l_SYSID = (int)oDataReader["SYSID"];
                        l_Element = (string)oDataReader["Element"];
                        l_Element1 = (string)oDataReader["Element1"];
                        l_Element2 = (string)oDataReader["Element2"];
                        l_Qualifier = (string)oDataReader["Qualifier"];
                        l_Scheme = (string)oDataReader["Scheme"];
                        l_Lang = (string)oDataReader["Lang"];
                        l_Field = (string)oDataReader["Field"];
                        l_Caption = (string)oDataReader["Caption"];
                        l_DataType = (int)oDataReader["DataType"];
                        l_DataLength = (int)oDataReader["DataLength"];
                        l_IndexType = (int)oDataReader["IndexType"];
                        l_DefaultValue = (string)oDataReader["DefaultValue"];
                        l_OptionalValue = (string)oDataReader["OptionalValue"];
                        l_TextType = (int)oDataReader["TextType"];
                        l_NullEnable = (bool)oDataReader["NullEnable"];
                        l_Required = (bool)oDataReader["Required"];
                        l_SortNumber = (int)oDataReader["SortNumber"];
                        // Caption falls back to the field name when stored empty: a Field of
                        // 'Title' with an empty Caption yields Caption 'Title'.
                        if (l_Caption == "")
                        {
                            l_Caption = l_Field;
                        }
                    }
                    else
                    {
                        l_ErrorInfo = "读取字段详细信息失败！";
                    }
                    oDataReader.Close();
                }
                else
                {
                    l_ErrorInfo = "无法建立到服务器的连接！";
                }
            }
            catch (Exception ex)
            {
                // Exception messages overwrite ErrorInfo and are logged, so no exception leaves
                // the constructor.
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }

        /// <summary>
        /// 读取数据库结构信息，构造函数
        /// </summary>
        /// <param name="pID">字段ID</param>
        public MadlField(int pServerID, string pDbCode, int pID)
        {
            // This body mirrors the name-based constructor step for step, and only the WHERE
            // clause differs. Any change to the column mapping or defaults must be made in both.
            try
            {
                l_SYSID = 0;
                l_Element = "";
                l_Element1 = "";
                l_Element2 = "";
                l_Qualifier = "";
                l_Scheme = "";
                l_Lang = "";
                l_Field = "";
                l_Caption = "";
                l_DataType = 0;
                l_DataLength = 0;
                l_IndexType = 0;
                l_DefaultValue = "";
                l_OptionalValue = "";
                l_TextType = 0;
                l_NullEnable = false;
                l_Required = false;
                l_SortNumber = 0;
                l_ErrorInfo = "";


                MadlServer oServer = new MadlServer(pServerID);
                if (oServer.Validate())
                {
                    // The integer ID is converted to a string and passed through
                    // StrHelper.sfGetSqlString, so SYSID is compared against whatever literal that
                    // helper produces.
                    string sSql = "SELECT * FROM [" + pDbCode.Replace("]", "]]") + "].[dbo].[MDLS_Database_Structure] WHERE SYSID=" + StrHelper.sfGetSqlString(pID.ToString());
                    using SqlDataReader oDataReader = SqlHelper.ExecuteReader(oServer.Connection, CommandType.Text, sSql);
                    if (oDataReader.Read() == true)
                    {
                        l_SYSID = (int)oDataReader["SYSID"];
                        l_Element = (string)oDataReader["Element"];
                        l_Element1 = (string)oDataReader["Element1"];
                        l_Element2 = (string)oDataReader["Element2"];
                        l_Qualifier = (string)oDataReader["Qualifier"];
                        l_Scheme = (string)oDataReader["Scheme"];
                        l_Lang = (string)oDataReader["Lang"];
                        l_Field = (string)oDataReader["Field"];
                        l_Caption = (string)oDataReader["Caption"];
                        l_DataType = (int)oDataReader["DataType"];
                        l_DataLength = (int)oDataReader["DataLength"];
                        l_IndexType = (int)oDataReader["IndexType"];
                        l_DefaultValue = (string)oDataReader["DefaultValue"];
                        l_OptionalValue = (string)oDataReader["OptionalValue"];
                        l_TextType = (int)oDataReader["TextType"];
                        l_NullEnable = (bool)oDataReader["NullEnable"];
                        l_Required = (bool)oDataReader["Required"];
                        l_SortNumber = (int)oDataReader["SortNumber"];
                        // Same caption fallback as the name-based constructor: an empty Caption
                        // takes the Field value.
                        if (l_Caption == "")
                        {
                            l_Caption = l_Field;
                        }
                    }
                    else
                    {
                        l_ErrorInfo = "读取字段详细信息失败！";
                    }
                    oDataReader.Close();
                }
                else
                {
                    l_ErrorInfo = "无法建立到服务器的连接！";
                }
            }
            catch (Exception ex)
            {
                // As above, the message is kept in ErrorInfo and logged instead of being rethrown.
                l_ErrorInfo = ex.Message;
                ErrorProcessor.sfWriteErrorLog(ex, "");
            }
        }


    }
}
