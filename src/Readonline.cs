/*
 * Builds a text block of key=value lines under a [TARGET] header for online viewing. Its inputs
 * are the file's URL path, fixed command and ID values, and a storage path formed from fileName.
 * Each value is written as two lines: the converter's Getstrlen result and its EncodeN result.
 * GetDocLinearizedType on the real path decides the outcome: an empty type leaves DocLinearized
 * false and CaaContent null. Otherwise the page to jump to and the type are appended and the block
 * is stored in CaaContent.
 */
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
				CODECONVERTOLEDBLib.objectClass codeConverter=new CODECONVERTOLEDBLib.objectClass();
				//=------------文件在线查看参数-------------
				string daprview_document="[TARGET]\r\n";
				

				string view_cmdtype;
				string txtFileID;
				
				view_cmdtype="fht";
				
				txtFileID="fht";
				//文件内存标识
				string NMImemflag;
				NMImemflag="Ftp://127.0.0.1/cdmdfile/" + fileName;
				daprview_document = daprview_document + "A1=" + codeConverter.Getstrlen(fileUrlPath) + "\r\n";
				daprview_document = daprview_document + "A2=" + codeConverter.EncodeN(fileUrlPath,1) + "\r\n";
				daprview_document = daprview_document + "B1=" + codeConverter.Getstrlen(view_cmdtype ) + "\r\n";
				daprview_document = daprview_document + "B2=" + codeConverter.EncodeN(view_cmdtype ,1) + "\r\n";
				daprview_document = daprview_document + "C1=" + codeConverter.Getstrlen(txtFileID ) + "\r\n";
				daprview_document = daprview_document + "C2=" + codeConverter.EncodeN(txtFileID ,1) + "\r\n";
				daprview_document = daprview_document + "D1=" + codeConverter.Getstrlen(NMImemflag ) + "\r\n";
				daprview_document = daprview_document + "D2=" + codeConverter.EncodeN(NMImemflag ,1) + "\r\n";

				// Only this result gates the content; the lines above are built either way and
				// dropped when it is empty.
				string docType = getFile.GetDocLinearizedType(fileRealPath);
				if (docType == "")
				{
					//不符合快速查看的要求
					l_DocLinearized=false ;
				}
				else
				{
					l_DocLinearized=true;
					daprview_document = daprview_document + "jumpto=" + pageIndex + "\r\n";
					daprview_document = daprview_document + "DOCTYPE=" + docType + "\r\n";
                    l_CaaContent=daprview_document;
				}
				codeConverter=null;
				getFile = null;
			}
			catch( System.Exception caught)
			{
				// A failure in either COM object is only logged, leaving DocLinearized false and
				// CaaContent null.
				Common.ErrorProcessor.sfWriteErrorLog(caught,"");
			}
		}
	}
}
