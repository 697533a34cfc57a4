/*
 * Represents one search-log entry in MADL_Log_Query: the constructor loads an existing entry by
 * ID, and Write appends the current field values as a new row. Setting ClientIp also derives the
 * shorter ClientIp_C and ClientIp_B prefixes, which Write stores with it. Write ignores ID and
 * stamps the row with the current time instead of the Time property.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Madl
{
	/// <summary>
	/// MadlLogQuery 的摘要说明。
	/// </summary>
	public class MadlLogQuery
	{	
		long l_ID;
		int l_UserID;
		string l_ClientIp;
		string l_ClientIp_B;
		string l_ClientIp_C;
		int l_ServerID;
		string l_DatabaseCode;
		string l_QueryWord;
		DateTime l_Time;
		
		/// <summary>
		/// 检索时间
		/// </summary>
		public System.DateTime Time
		{
			get{return l_Time;}
			set{l_Time=value;}
		}

		/// <summary>
		/// 检索词
		/// </summary>
		public string QueryWord
		{
			get{return l_QueryWord;}
			set{l_QueryWord=value;}
		}

        /// <summary>
        /// 数据库代码
        /// </summary>
        public string DatabaseCode
        {
            get { return l_DatabaseCode; }
            set { l_DatabaseCode = value; }
        }

		/// <summary>
		/// MDLS服务器编号
		/// </summary>
		public int ServerID
		{
			get{return l_ServerID;}
			set{l_ServerID=value;}
		}

		/// <summary>
		/// 读者客户端ip
		/// </summary>
		public string ClientIp
		{
			get{return l_ClientIp;}
			set{
					// A part with no dot to cut at, such as an IPv6 address, gives "".
					l_ClientIp=value ?? "";
					// Cuts at the last dot: "w.x.y.z" gives ClientIp_C "w.x.y", and cutting that
					// again gives ClientIp_B "w.x".
					l_ClientIp_C=l_ClientIp.Substring(0,Math.Max(0,l_ClientIp.LastIndexOf(".")));
					l_ClientIp_B=l_ClientIp_C.Substring(0,Math.Max(0,l_ClientIp_C.LastIndexOf(".")));				   
			   }
		}

		/// <summary>
		/// 读者客户端B类ip
		/// </summary>
		public string ClientIp_B
		{
			get{return l_ClientIp_B;}
		}
		
		/// <summary>
		/// 读者客户端C类ip
		/// </summary>
		public string ClientIp_C
		{
			get{return l_ClientIp_C;}
		}

       
		/// <summary>
		/// 读者编号
		/// </summary>
		public int UserID
		{
			get{return l_UserID;}
			set{l_UserID=value;}
		}
		
		/// <summary>
		/// 编号
		/// </summary>
		public long ID
		{
			get{return l_ID;}
			set{l_ID=value;}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public MadlLogQuery(int pID)
		{
			try
			{
				// Defaults are set first, so a missing row or a failed read still leaves empty
				// values; ID then keeps its default of 0.
				l_ServerID=0;
				l_DatabaseCode="";
				l_UserID=0;
				l_QueryWord="";
				l_ClientIp="";
				l_ClientIp_B="";
				l_ClientIp_C="";
				l_Time=DateTime.Now;
				
				if(pID>0)
				{
					string queryString="SELECT * FROM MADL_Log_Query WHERE ID="+pID;
					using SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					if(sqlDataReader.Read())
					{   				
						l_ID=pID;
						l_ServerID=(System.Int32)sqlDataReader["ServerID"];
						l_DatabaseCode=(System.String)sqlDataReader["DatabaseCode"];
						l_UserID=(System.Int32)sqlDataReader["UserID"];
						l_QueryWord=(System.String)sqlDataReader["QueryWord"];
						l_ClientIp=(System.String)sqlDataReader["ClientIp"];
						// The stored prefixes are read directly, bypassing the ClientIp setter, so
						// they keep whatever the row holds.
						l_ClientIp_B=(System.String)sqlDataReader["ClientIp_B"];
						l_ClientIp_C=(System.String)sqlDataReader["ClientIp_C"];
						l_Time=(System.DateTime)sqlDataReader["Time"];
					}
					sqlDataReader.Close();
				}
			}
			catch(System.Exception caught)
			{
				// Failures are only logged; this class has no ErrorInfo, so a caller can tell a
				// missing entry only by ID staying 0.
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}		

		/// <summary>
		/// 写记录
		/// </summary>
		public bool Write()
		{
			try
			{
				using SqlConnection myConnection = new SqlConnection(Globals.SiteInfo.dbConnection);
				myConnection.Open();				

				// The always-false filter returns no rows but gives the adapter the table schema,
				// from which SqlCommandBuilder builds the INSERT.
				string queryString="SELECT * FROM MADL_Log_Query WHERE 1<>1";
 
				SqlCommand myCommand = new SqlCommand(queryString,myConnection);
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				SqlCommandBuilder myBuilder = new SqlCommandBuilder(myDataAdapter);
			
				DataTable MyDataTable=new DataTable();
				myDataAdapter.Fill(MyDataTable);

				DataRow newRow=MyDataTable.NewRow();				

				newRow["ServerID"]=l_ServerID;
				newRow["DatabaseCode"]=l_DatabaseCode;
				newRow["UserID"]=l_UserID;
				newRow["ClientIp"]=l_ClientIp;
				newRow["ClientIp_B"]=l_ClientIp_B;
				newRow["ClientIp_C"]=l_ClientIp_C;
				newRow["QueryWord"]= l_QueryWord;
				// Time is set at write time, so a value assigned to the Time property is not
				// stored.
				newRow["Time"]=DateTime.Now;
				MyDataTable.Rows.Add(newRow);
				myDataAdapter.Update(MyDataTable);
	
				return true;
			}
			catch(System.Exception caught)
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return false;
			}
		}   
	}
}
