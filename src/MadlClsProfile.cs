using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Madl
{
	/// <summary>
	/// MadlClsProfile 的摘要说明。
	/// </summary>
	public class MadlClsProfile
	{   		
		int l_SYSID;
		string l_CLS_Name;
		byte l_CLS_Type;
		string l_CLS_Expression;
		bool l_CLS_AheadMatch;		
		string l_ErrorInfo;

		/// <summary>
		/// 错误提示信息
		/// </summary>
		public string ErrorInfo
		{
			get{return l_ErrorInfo;}		
		}

		
		/// <summary>
		/// 指示是否该分类法表达式为左匹配详细信息。布尔类型。如果为True，表示是左匹配，如果为False，表示是右匹配表达式。
		/// </summary>
		public bool CLS_AheadMatch
		{
			get{return l_CLS_AheadMatch;}
			
		}
		/// <summary>
		/// 分类项表达式。
		/// </summary>
		public string CLS_Expression
		{
		    get{return l_CLS_Expression;}
			
		}
		/// <summary>
		/// 分类项类型。
		/// </summary>
		public byte CLS_Type
		{
			get{return l_CLS_Type;}
			
		}
		/// <summary>
		/// 分类项名称。
		/// </summary>
		public string CLS_Name
		{
			get{return l_CLS_Name;}
			
		}
		/// <summary>
		/// 编号。
		/// </summary>
		public int SYSID
		{
			get{return l_SYSID;}		
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public MadlClsProfile(int pServerID,string pDbCode,int pID)
		{
			try
			{
				MadlServer myServer=new MadlServer(pServerID);
				// On a failed connection, none of the fields are filled, and SYSID stays 0.
				if(myServer.Validate())
				{
					// The remote database name comes from pDbCode with ']' escaped. pID is an int,
					// so it is safe to concatenate.
					string queryString="SELECT * FROM ["+ pDbCode.Replace("]","]]") + "].[dbo].[MDLS_Database_CLS_Profile] WHERE SYSID="+pID;
					using SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(myServer.Connection,CommandType.Text,queryString);
					if(sqlDataReader.Read())
					{   				
						l_SYSID=pID;
						l_CLS_Name=(System.String)sqlDataReader["CLS_Name"];
						// Strict casts: CLS_Type must be tinyint and CLS_AheadMatch must be bit,
						// or this throws, ErrorInfo is set and SYSID goes back to 0.
						l_CLS_Type=(System.Byte)sqlDataReader["CLS_Type"];
						l_CLS_Expression=(System.String)sqlDataReader["CLS_Expression"];
						l_CLS_AheadMatch=(System.Boolean)sqlDataReader["CLS_AheadMatch"];
						
					}
					else
					{
						l_ErrorInfo="读取记录信息失败！";
					}
					sqlDataReader.Close();
				}
				else
				{
					l_ErrorInfo="无法建立到服务器的连接！";
				}
			}
			catch(System.Exception caught)
			{
				l_SYSID=0;
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}		
		
	}
}
