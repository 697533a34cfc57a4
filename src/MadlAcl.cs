/*
 * Loads, saves and deletes one row of the MADL_Acl table, which is keyed by ID or by server,
 * privilege group and database code, and answers permission and quota questions from the loaded
 * values. The row holds an access grade for each of five security levels and hourly and daily
 * download limits. Either constructor fills the fields from the database; when no row matches or a
 * read fails, it keeps the defaults (GK 1, others 0) and sets ErrorInfo. Update inserts a stub row
 * first when ID is 0, then writes every field back through a data adapter. The CheckRight4 methods
 * map a level to one grade and compare it with a threshold, and the IsInof methods count
 * MADL_Log_Download entries over the last hour or day.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace CalvaZa.Madl
{
	/// <summary>
	/// 操作MADL_Acl表的类（）
	/// </summary>
	public class MadlAcl
	{   		
		int l_ID;
		int l_ServerID;
		string l_DatabaseCode;
		int l_PrivilegeGroupID;
		/// <summary>
		/// Zero in either limit means no limit: the IsInof methods then return true without
		/// querying the log.
		/// </summary>
		int l_MaxDownloadPerDay;
		int l_MaxDownloadPerHour;
		/// <summary>
		/// Grades per security level, chosen by the CheckRight4 methods: GK for level 0, NB for 1,
		/// MM for 2, JiM for 3, JM for 4.
		/// </summary>
		int l_GK;
		int l_NB;
		int l_MM;
		int l_JiM;
		int l_JM;
		/// <summary>
		/// Null unless a lookup fails or a method catches an exception; successful calls do not
		/// clear an earlier message.
		/// </summary>
		string l_ErrorInfo;

		/// <summary>
		/// 错误提示信息
		/// </summary>
		public string ErrorInfo
		{
            get{return l_ErrorInfo;}		
		}
		
		
		/// <summary>
		/// 绝密访问权限
		/// </summary>
		public int JM
		{
            get{return l_JM;}
			set{l_JM=value;}
		}

		/// <summary>
		/// 机密访问权限
		/// </summary>
		public int JiM
		{
            get{return l_JiM;}
			set{l_JiM=value;}
		}

		/// <summary>
		/// 秘密访问权限
		/// </summary>
		public int MM
		{
            get{return l_MM;}
			set{l_MM=value;}
		}

		/// <summary>
		/// 内部访问权限
		/// </summary>
		public int NB
		{
            get{return l_NB;}
			set{l_NB=value;}
		}

		/// <summary>
		/// 公开访问权限
		/// </summary>
		public int GK
		{
            get{return l_GK;}
			set{l_GK=value;}
		}

		/// <summary>
		/// 每小时允许下载次数
		/// </summary>
		public int MaxDownloadPerHour
		{
            get{return l_MaxDownloadPerHour;}
			set{l_MaxDownloadPerHour=value;}
		}

		/// <summary>
		/// 每天允许下载次数
		/// </summary>
		public int MaxDownloadPerDay
		{
            get{return l_MaxDownloadPerDay;}
			set{l_MaxDownloadPerDay=value;}
		}

		/// <summary>
		/// 对应的读者权限组ID
		/// </summary>
		public int PrivilegeGroupID
		{
            get{return l_PrivilegeGroupID;}
			set{l_PrivilegeGroupID=value;}
		}
	
		/// <summary>
		/// 数据库代码
		/// </summary>
		public string DatabaseCode
		{
            get{return l_DatabaseCode;}
			set{l_DatabaseCode=value;}
		}
		
		/// <summary>
		/// 所属服务器ID
		/// </summary>
		public int ServerID
		{
            get{return l_ServerID;}
			set{l_ServerID=value;}
		}

		/// <summary>
		/// 编号
		/// </summary>
		public int ID
		{
            get{return l_ID;}
			set{l_ID=value;}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public MadlAcl (int pID)
		{
			try
			{
				l_ID=0;
				l_ServerID=0;
				l_PrivilegeGroupID=0;
				l_DatabaseCode="";
				l_MaxDownloadPerDay=0;
				l_MaxDownloadPerHour=0;
				// GK defaults to 1, so an object that found no row still passes
				// CheckRight4ViewMetadata for level 0 but fails the read-online and download
				// checks.
				l_GK=1;
				l_NB=0;
				l_MM=0;
				l_JiM=0;
				l_JM=0;

				// An ID of zero or less skips the query and yields a blank record with ID 0, which
				// Update would insert as a new row.
				if(pID>0)
				{
					string queryString="SELECT * FROM MADL_Acl WHERE ID="+pID;
					using SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					if(sqlDataReader.Read())
					{   				
						// ID is taken from the argument, not the row. The casts below throw if a
						// column is NULL or of another type; the catch then records the message
						// and keeps the fields assigned so far.
						l_ID=pID;
						l_ServerID=(System.Int32)sqlDataReader["ServerID"];
						l_PrivilegeGroupID=(System.Int32)sqlDataReader["PrivilegeGroupID"];
						l_DatabaseCode=(System.String)sqlDataReader["DatabaseCode"];
						l_MaxDownloadPerDay=(System.Int32)sqlDataReader["MaxDownloadPerDay"];
						l_MaxDownloadPerHour=(System.Int32)sqlDataReader["MaxDownloadPerHour"];
						l_GK=(System.Int32)sqlDataReader["GK"];
						l_NB=(System.Int32)sqlDataReader["NB"];
						l_MM=(System.Int32)sqlDataReader["MM"];
						l_JiM=(System.Int32)sqlDataReader["JiM"];
						l_JM=(System.Int32)sqlDataReader["JM"];
					}
					else
					{
						l_ErrorInfo="获取MADL资源库访问控制信息失败！";
					}
					sqlDataReader.Close();
				}
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo="获取MADL资源库访问控制信息失败，错误提示信息："+caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}


		/// <summary>
		/// 构造函数
		/// </summary>
		public MadlAcl(int pServerID,string pDatabaseCode,int pPgID)
		{
			try
			{
				l_ID=0;
				l_ServerID=0;
				l_PrivilegeGroupID=0;
				l_DatabaseCode="";
				l_MaxDownloadPerDay=0;
				l_MaxDownloadPerHour=0;
				l_GK=1;
				l_NB=0;
				l_MM=0;
				l_JiM=0;
				l_JM=0;
	
				// Looks the row up by server, privilege group and database code; if several rows
				// match, only the first one read is used.
				string queryString="SELECT * FROM MADL_Acl WHERE ServerID="+pServerID
					+" AND PrivilegeGroupID="+pPgID
					+" AND DatabaseCode="+Common.StrHelper.sfGetSqlString(pDatabaseCode);
				using SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
				if(sqlDataReader.Read())
				{
					// Unlike the ID constructor, ID comes from the row, so a found record can be
					// updated in place, while a missing one keeps ID 0 and Update would insert it.
					l_ID=(System.Int32)sqlDataReader["ID"];
					l_ServerID=(System.Int32)sqlDataReader["ServerID"];
					l_PrivilegeGroupID=(System.Int32)sqlDataReader["PrivilegeGroupID"];
					l_DatabaseCode=(System.String)sqlDataReader["DatabaseCode"];
					l_MaxDownloadPerDay=(System.Int32)sqlDataReader["MaxDownloadPerDay"];
					l_MaxDownloadPerHour=(System.Int32)sqlDataReader["MaxDownloadPerHour"];
					l_GK=(System.Int32)sqlDataReader["GK"];
					l_NB=(System.Int32)sqlDataReader["NB"];
					l_MM=(System.Int32)sqlDataReader["MM"];
					l_JiM=(System.Int32)sqlDataReader["JiM"];
					l_JM=(System.Int32)sqlDataReader["JM"];
				}
				else
				{
					l_ErrorInfo="获取MADL资源库访问控制信息失败！";
				}
				sqlDataReader.Close();
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo="获取MADL资源库访问控制信息失败，错误提示信息："+caught.Message;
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

				// A zero ID means the row does not exist yet, so a stub row with only
				// PrivilegeGroupID is inserted and its identity value is read back. The adapter
				// step below then always has a row to edit.
				if(l_ID==0)
				{
					string idQueryString="INSERT INTO MADL_Acl(PrivilegeGroupID)VALUES("+l_PrivilegeGroupID+
						"); SELECT CAST(@@IDENTITY AS int)";

					SqlDataReader sqlDataReader=Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,idQueryString);
					sqlDataReader.Read();
					l_ID=(int)sqlDataReader[0];
					sqlDataReader.Close();
				}

				// Reloading the row by ID lets SqlCommandBuilder derive the UPDATE command from
				// this SELECT; that needs the table to expose a primary key or unique column.
				string queryString="SELECT * FROM MADL_Acl WHERE ID="+l_ID;
				using SqlConnection myConnection = new SqlConnection(Globals.SiteInfo.dbConnection);
				myConnection.Open();

				SqlCommand myCommand = new SqlCommand(queryString);
				myCommand.Connection=myConnection;
				SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
				SqlCommandBuilder myBuilder = new SqlCommandBuilder(myDataAdapter);

				DataTable MyDataTable=new DataTable();
				myDataAdapter.Fill(MyDataTable);

				// Rows[0] throws if no row has this ID, for example after Delete; the catch then
				// sets ErrorInfo and returns false.
				DataRow newRow=MyDataTable.Rows[0];

				newRow["ServerID"]=l_ServerID;
				newRow["PrivilegeGroupID"]=l_PrivilegeGroupID;
				newRow["DatabaseCode"]=l_DatabaseCode;
				newRow["MaxDownloadPerDay"]=l_MaxDownloadPerDay;
				newRow["MaxDownloadPerHour"]=l_MaxDownloadPerHour;
				newRow["GK"]=l_GK;
				newRow["NB"]=l_NB;
				newRow["MM"]=l_MM;
				newRow["JiM"]=l_JiM;
				newRow["JM"]=l_JM;			
				// Sends the edited row back through the UPDATE command generated by myBuilder.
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
				// Returns true even when no row has this ID, since only an exception reports
				// failure. The fields are not reset, so a later Update on this object finds no row
				// and returns false.
				string queryString="DELETE FROM MADL_Acl WHERE ID="+l_ID;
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
        /// 检查是否具有访问指定信息的访问记录权限
        /// </summary>
        public bool CheckRight4ViewMetadata(int securityLevel)
        {
            try
            {
                // Levels outside 0 to 4 fall to the default branch and keep the GK grade, so level
                // 7 is judged like a public item.
                int intRight = l_GK;
                switch(securityLevel)
                {
                    case 0:
                        intRight = l_GK;
                        break;
                    case 1:
                        intRight = l_NB;
                        break;
                    case 2:
                        intRight = l_MM;
                        break;
                    case 3:
                        intRight = l_JiM;
                        break;
                    case 4:
                        intRight = l_JM;
                        break;
                    default:
                        break;
                }

                // Any positive grade passes: with NB=1 a level-1 item is viewable, and with NB=0
                // it is not.
                return (intRight >0); //无授权，0=标识记录，1-请求下载，2-在线阅读，3-下载，
            }
            catch (System.Exception caught)
            {
                l_ErrorInfo = caught.Message;
                Common.ErrorProcessor.sfWriteErrorLog(caught, "");
                return (false);
            }
        } 

		/// <summary>
		/// 检查是否具有在线浏览条目数据的权限
		/// </summary>
		public bool CheckRight4ReadOnline(int securityLevel)
		{
			try
			{
				// Uses the same level-to-grade mapping as CheckRight4ViewMetadata; only the
				// threshold below differs.
				int intRight=l_GK;
				switch(securityLevel)
				{
					case 0:
						intRight=l_GK;
						break;
					case 1:
						intRight=l_NB;
						break;
					case 2:
						intRight=l_MM;
						break;
					case 3:
						intRight=l_JiM;
						break;
					case 4:
						intRight=l_JM;
						break;
					default:
						break;
				}

                // A grant of 3 or more passes here: by the scale above, 3 adds online reading.
                return (intRight > 2); //无授权，0=标识记录，1-请求下载，2-在线阅读，3-下载，
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return(false);
			}
		}

		/// <summary>
		/// 检查是否具有下载条目数据的权限
		/// </summary>
		public bool CheckRight4Download(int securityLevel)
		{
			try
			{
				// Uses the same mapping again, so an unknown level is judged by GK here as well.
				int intRight=l_GK;
				switch(securityLevel)
				{
					case 0:
						intRight=l_GK;
						break;
					case 1:
						intRight=l_NB;
						break;
					case 2:
						intRight=l_MM;
						break;
					case 3:
						intRight=l_JiM;
						break;
					case 4:
						intRight=l_JM;
						break;
					default:
						break;
				}

                // Only a grant of 4 passes, for example GK=4 allows download of public items.
                return (intRight > 3);
			}
			catch(System.Exception caught)
			{
				l_ErrorInfo=caught.Message;
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return(false);
			}
		}

		/// <summary>
		/// 获取密级名称
		/// </summary>
		public string GetSecurityLevelName(int intSecurityLevel)
		{
			// Uses the same 0 to 4 numbering as the CheckRight4 methods; any other value gets the
			// unknown label.
			switch(intSecurityLevel)
			{
                    case 0:
						return("公开");
					case 1:
					    return("内部");
				    case 2:
				        return("秘密");
					case 3:
					    return("机密");
					case 4:
					    return("绝密");
					default:
						return("未知");
			}
		}

		/// <summary>
		/// 检查该读者一小时请求下载项目次数，true-没超过规定时间，false-超过规定时间
		/// </summary>
		public bool IsInofHourLimit(int pUserID)
		{
			try
			{
			    bool returnStatus=false;
				if(l_MaxDownloadPerHour==0)
				{
					returnStatus=true;
				}
				else
				{
					// Counts this user's download log entries newer than one hour before the
					// database server's current time, so the window follows the database clock.
					string queryString="SELECT COUNT(ID) FROM MADL_Log_Download WHERE UserID="+pUserID+
						" AND [Time]>DATEADD(hour,-1,GETDATE())";
					SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					sqlDataReader.Read();
					// The comparison is strict: with a limit of 5, a count of 5 still returns
					// true, and only 6 or more returns false.
					if((int)sqlDataReader[0]>l_MaxDownloadPerHour)
					{
						returnStatus=false;
					}
					else
					{
						returnStatus=true;
					}
					sqlDataReader.Close();
				}

				return(returnStatus);
			}
			catch (System.Exception caught)
			{
				// Any failure, such as a lost connection, returns false, so the caller treats the
				// user as over the limit.
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
				return (false);
			}    
		}

		/// <summary>
		/// 检查该IP地址一小时请求下载项目次数，true-没超过规定时间，false-超过规定时间
		/// </summary>
		public bool IsInofHourLimit(string pIpAddress)
		{
            // Declared outside the try so the catch can fall through to the single return; a
            // failure leaves it false.
            bool returnStatus = false;
			try
			{
				if(l_MaxDownloadPerHour==0)
				{
				    returnStatus=true;
				}
				else
				{
					// Counts by the full client IP string, so every entry logged from that address
					// counts against one quota, whatever the user.
					string queryString="SELECT COUNT(ID) FROM MADL_Log_Download WHERE" +
						" ClientIp="+Common.StrHelper.sfGetSqlString(pIpAddress)+
						" AND [Time]>DATEADD(hour,-1,GETDATE())";
					SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					sqlDataReader.Read();
					returnStatus=((int)sqlDataReader[0]>l_MaxDownloadPerHour)?false:true;
					sqlDataReader.Close();
				}	
			}
			catch (System.Exception caught)
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}

            return (returnStatus);
		}



		/// <summary>
		/// 检查该读者一天请求下载项目次数，true-没超过规定时间，false-超过规定时间
		/// </summary>
		public bool IsInofDayLimit(int pUserID)
		{
            // Works like the hourly user check, but over DATEADD(day,-1), a rolling 24 hours
            // rather than the calendar day, and against MaxDownloadPerDay.
            bool returnStatus = false;
			try
			{
				if(l_MaxDownloadPerDay==0)
				{
					returnStatus=true;
				}
				else
				{
					string queryString="SELECT COUNT(ID) FROM MADL_Log_Download WHERE UserID="+pUserID+
						" AND [Time]>DATEADD(day,-1,GETDATE())";
					SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					sqlDataReader.Read();
					returnStatus= ((int)sqlDataReader[0]>l_MaxDownloadPerDay)?false:true;
					sqlDataReader.Close();
				}
			}
			catch (System.Exception caught)
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}

            return (returnStatus);
		}


		/// <summary>
		/// 检查该IP地址一天请求下载项目次数，true-没超过规定时间，false-超过规定时间
		/// </summary>
		public bool IsInofDayLimit(string pIpAddress)
		{
            // Works like the hourly IP check, over a rolling 24 hours and against
            // MaxDownloadPerDay; a failure also returns false.
            bool returnStatus = false;
            try
			{
				if(l_MaxDownloadPerDay==0)
				{
					returnStatus= true;
				}
				else
				{
					string queryString="SELECT COUNT(ID) FROM MADL_Log_Download WHERE" +
						" ClientIp="+Common.StrHelper.sfGetSqlString(pIpAddress)+
						" AND [Time]>DATEADD(day,-1,GETDATE())";
					SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(Globals.SiteInfo.dbConnection,CommandType.Text,queryString);
					sqlDataReader.Read();
					returnStatus= ((int)sqlDataReader[0]>l_MaxDownloadPerDay)?false:true;
					sqlDataReader.Close();	
				}
			}
			catch (System.Exception caught)
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
            return (returnStatus);
		}
	}
}
