using System;
using System.Web;

namespace CalvaZa.Madl
{
	public class Readonline
	{
		bool l_DocLinearized;
		string l_CaaContent;
		
		/// <summary>
        /// 指示是否符合快速查看要求的文件
		/// </summary>
		public bool DocLinearized
		{
			get{return l_DocLinearized;}		
		}

		/// <summary>
        /// 是否在线阅读的配置信息
		/// </summary>
		public string CaaContent
		{
			get{return l_CaaContent;}		
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public Readonline(string fileName,string fileRealPath,string fileUrlPath,int pageIndex)
		{
			try
			{
				ASPFILELib.GetFile getFile=new ASPFILELib.GetFileClass();
				CODECONVERTOLEDBLib.objectClass mydata=new CODECONVERTOLEDBLib.objectClass();
				//=------------文件在线查看参数-------------
				string daprview_document="[TARGET]\r\n";
				

				string filepathaddr;
				string view_cmdtype;
				string txtFileID;
				
				filepathaddr=fileUrlPath;
				view_cmdtype="fht";
				
				txtFileID="fht";
				//文件内存标识
				string NMImemflag;
				NMImemflag="Ftp://127.0.0.1/cdmdfile/" + fileName;
				// Each parameter is written as a length line (x1) and an encoded value line (x2),
				// in the fixed order A to D.
				daprview_document = daprview_document + "A1=" + mydata.Getstrlen(filepathaddr) + "\r\n";
				daprview_document = daprview_document + "A2=" + mydata.EncodeN(filepathaddr,1) + "\r\n";
				daprview_document = daprview_document + "B1=" + mydata.Getstrlen(view_cmdtype ) + "\r\n";
				daprview_document = daprview_document + "B2=" + mydata.EncodeN(view_cmdtype ,1) + "\r\n";
				daprview_document = daprview_document + "C1=" + mydata.Getstrlen(txtFileID ) + "\r\n";
				daprview_document = daprview_document + "C2=" + mydata.EncodeN(txtFileID ,1) + "\r\n";
				daprview_document = daprview_document + "D1=" + mydata.Getstrlen(NMImemflag ) + "\r\n";
				daprview_document = daprview_document + "D2=" + mydata.EncodeN(NMImemflag ,1) + "\r\n";

				string j = getFile.GetDocLinearizedType(fileRealPath);
				// An empty type means the file does not meet the fast-view requirement. In that
				// case CaaContent stays null, and the page number and DOCTYPE are never added.
				if (j == "")
				{
					//不符合快速查看的要求
					l_DocLinearized=false ;
				}
				else
				{
					l_DocLinearized=true;
					daprview_document = daprview_document + "jumpto=" + pageIndex + "\r\n";
					daprview_document = daprview_document + "DOCTYPE=" + j + "\r\n";
                    l_CaaContent=daprview_document;
				}
				mydata=null;
				getFile = null;
			}
			catch( System.Exception caught)
			{
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}
	}
}
