/*
 * Builds an HTML fragment of links, one for each value stored for a record in a per-field
 * multi-value table of a database on a registered MADL server. The server entry is loaded and its
 * connection tested first. If that test fails or no value exists, ValueLink stays null.
 */
using System;
using System.Web;

namespace CalvaZa.Madl
{
	/// <summary>
	/// MadlMvField 的摘要说明。
	/// </summary>
	public class MadlMvField
	{
		/// <summary>
		/// Null until the first value is read; later links are joined by two non-breaking spaces.
		/// </summary>
		string l_ValueLink;
		
		public string ValueLink
		{
			get{return l_ValueLink;}		
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MadlMvField(int pServerID,string pDbCode,int pSysID,int pFieldIndex,string pPageLink)
		{
			try
			{
				MadlServer myServer=new MadlServer(pServerID);
				if(myServer.Validate())
				{		
					//获取指定记录指定选项值对应的链接信息
					string queryString="SELECT Value FROM ["+ pDbCode.Replace("]","]]") + "].[dbo].[MDLS_MultiValue_"+pFieldIndex+"] WHERE MID="
						+pSysID;
					System.Data.SqlClient.SqlDataReader sqlDataReader= Common.SqlHelper.ExecuteReader(myServer.Connection,System.Data.CommandType.Text,queryString);
					while(sqlDataReader.Read())
					{
						// The href gets the value URL-encoded, then attribute-encoded, and the
						// link text gets it HTML-encoded; pPageLink is prepended as given.
						l_ValueLink+=string.IsNullOrEmpty(l_ValueLink)?
                            "<a href='"+pPageLink+HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(sqlDataReader[0].ToString()))+"' target='_blank'>"+HttpUtility.HtmlEncode(sqlDataReader[0].ToString())+"</a>"
                            :
                            "&nbsp;&nbsp;<a href='"+pPageLink+HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(sqlDataReader[0].ToString()))+"' target='_blank'>"+HttpUtility.HtmlEncode(sqlDataReader[0].ToString())+"</a>";
					}
					sqlDataReader.Close();
				}

			}
			catch(System.Exception caught )
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}

	}
}
