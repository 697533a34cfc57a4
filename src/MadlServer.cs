/*
 * Holds one registered server entry from the MADL_Regist table and turns it into a connection
 * string to that server's MDLS catalog. The constructor loads the entry by ID, Update inserts a
 * stub row when ID is 0 and then writes all fields, and Delete removes the row. Validate opens and
 * closes a connection to prove the settings work. GetCollection4Database lists the server's
 * CMC_DATABASE rows as MadlDatabase objects keyed by database code. MadlMvField builds a
 * MadlServer, calls Validate, then queries through Connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace CalvaZa.Madl
{
	/// <summary>
	/// 操作MADL_Regist表的类（）
	/// </summary>
	public class MadlServer
	{   		
		int l_ID;
		string l_ServerAlias;
		string l_ServerName;
		string l_Account;
		string l_Password;
		int l_ValidateMode;
		string l_ErrorInfo;

		/// <summary>
		/// 编号
		/// </summary>
		public int ID
		{
			get{return l_ID;}
			set{l_ID=value;}
		}

		/// <summary>
		/// MADL管理服务器标识名
		/// </summary>
		public string ServerAlias
		{
			get{return l_ServerAlias;}
			set{l_ServerAlias=value;}
		}
		
		/// <summary>
		/// MADL管理服务器IP
		/// </summary>
		public string ServerName
		{
			get{return l_ServerName;}
			set{l_ServerName=value;}
		}
		
		/// <summary>
		/// MADL管理服务器用户
		/// </summary>
		public string Account
		{
			get{return l_Account;}
			set{l_Account=value;}
		}

		/// <summary>
		/// MADL管理服务器密码
		/// </summary>
		public string Password
		{
			get{return l_Password;}
			set{l_Password=value;}
		}
		
		/// <summary>
		/// MADL管理服务器连接字符串
		/// </summary>
		public string Connection
		{
			// Rebuilt from the current fields on every read, so changing ServerName or
			// ValidateMode takes effect at once.
			get{return(ExecBuildConnection());}
		}

		/// <summary>
		/// SQL Server验证方式
		/// </summary>
		public int ValidateMode
		{
			get{return l_ValidateMode;}
			set{l_ValidateMode=value;}
		}
	
		
		/// <summary>
		/// 错误提示信息
		/// </summary>
		public string ErrorInfo
		{
			get{return l_ErrorInfo;}		
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public MadlServer(int pID)
		{
			try
			{
				l_ID=0;
				l_ServerAlias="";
				l_ServerName="";
				l_Account="";
				l_Password="";
				l_ValidateMode=0;
				l_ErrorInfo="";

				// An ID of zero or less, or one with no matching row, sets no error; ID then stays
				// 0.
				if(pID>0)
				{
					string queryString="SELECT * FROM MADL_Regist WHERE ID="+pID;
					SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					if(sqlDataReader.Read())
					{   				
						l_ID=(System.Int32)sqlDataReader["ID"];
						l_ServerAlias=(System.String)sqlDataReader["ServerAlias"];
						l_ServerName=(System.String)sqlDataReader["ServerName"];
						l_Account=(System.String)sqlDataReader["Account"];
						l_Password=(System.String)sqlDataReader["Password"];
						l_ValidateMode=(System.Int32)sqlDataReader["ValidateMode"];
					}
					sqlDataReader.Close();
				}
			}
			catch( System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}

		/// <summary>
		/// 更新函数
		/// </summary>
		public bool Update()
		{
			try
			{
				string queryString="";
				if(l_ID==0)
				{
					// Inserts a row with only ServerAlias and reads its identity back, so the
					// adapter below always finds a row to update.
					queryString="INSERT INTO MADL_Regist(ServerAlias) VALUES("+Common.StrHelper.sfGetSqlString(l_ServerAlias)+
						"); SELECT CAST(@@IDENTITY AS int)";

					SqlDataReader sqlDataReader=Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					sqlDataReader.Read();
					l_ID=(int)sqlDataReader[0];
					sqlDataReader.Close();
				}

				queryString="SELECT * FROM MADL_Regist WHERE ID="+l_ID;
				using SqlConnection myConnection = new SqlConnection(Globals.SiteInfo.dbConnection);
				myConnection.Open();

				SqlCommand myCommand = new SqlCommand(queryString);
				myCommand.Connection=myConnection;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				SqlCommandBuilder myBuilder = new SqlCommandBuilder(myDataAdapter);

				DataTable MyDataTable=new DataTable();
				myDataAdapter.Fill(MyDataTable);

				// Throws when no row has this ID, so Update returns false with ErrorInfo set.
				DataRow newRow=MyDataTable.Rows[0];

				newRow["ServerAlias"]=l_ServerAlias;
				newRow["ServerName"]=l_ServerName;
				newRow["Account"]=l_Account;
				newRow["Password"]=l_Password;
				newRow["ValidateMode"]=l_ValidateMode;

				myDataAdapter.Update(MyDataTable);

				return true;
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return false;
			}
		}
   
		/// <summary>
		/// 删除函数
		/// </summary>
		public bool Delete()
		{
     		try
			{
				string queryString="DELETE FROM MADL_Regist WHERE ID="+l_ID;
				Common.SqlHelper.ExecuteNonQuery(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
				return true;
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return false;
			}
		}
		
		/// <summary>
		/// 建立连接字符串
		/// </summary>
		private string ExecBuildConnection()
		{
			string connectionString="";
			// Mode 0 uses Windows integrated authentication; any other value logs in with Account
			// and Password. Both forms always open the MDLS catalog.
			if(l_ValidateMode==0)
			{
				connectionString="Data Source="+l_ServerName+";Initial Catalog=MDLS;Integrated Security=True";
			}
			else
			{
				connectionString="Data Source="+l_ServerName+";Initial Catalog=MDLS;User ID="+l_Account+";Password="+l_Password;
			}
			return (connectionString);
		}

		/// <summary>
		/// 测试连接
		/// </summary>
		public bool Validate()
		{
		
			try
			{
				// Opening a connection is the whole test; the failure text lands in ErrorInfo.
				SqlConnection cn=new SqlConnection(ExecBuildConnection());
				cn.Open();
				cn.Close();
				return(true);
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return (false);
			}
		}

		/// <summary>
		/// 获取MADL资源库集合
		/// </summary>
		public Microsoft.VisualBasic.Collection GetCollection4Database() 
		{
			try
			{
				Microsoft.VisualBasic.Collection l_Collection = new Microsoft.VisualBasic.Collection();

				string queryString="SELECT * FROM CMC_DATABASE";
				SqlDataReader sqlDataReader=Common.SqlHelper.ExecuteReader(Connection,CommandType.Text,queryString);
				while(sqlDataReader.Read())
				{
					// Each database code is both the MadlDatabase argument and the collection key.
					// Collection.Add throws on a duplicate key, and the catch turns that into a
					// null result.
					l_Collection.Add(new MadlDatabase(this.l_ID,sqlDataReader["DatabaseCode"].ToString()),sqlDataReader["DatabaseCode"].ToString(),null,null);
				}
				sqlDataReader.Close();

				return(l_Collection);
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				// Null, not an empty collection, signals failure; an empty table yields an empty
				// collection.
				return(null);
			}
		}	


	}
}
