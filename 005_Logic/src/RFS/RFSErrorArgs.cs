/*
 * Event data for RFS errors: an immutable error message and the name of the file it concerns.
 */
using System;

namespace RFS
{
	/// <summary>
	/// Summary description for RFSErrorArgs.
	/// </summary>
	public class RFSErrorArgs : System.EventArgs
	{
		private string _errorMsg;
		private string _fileName;

		public RFSErrorArgs(string errorMsg,string fileName)
		{
			_errorMsg=errorMsg;
			_fileName=fileName;
		}
		public string FileName
		{
			get{return _fileName;}
		}
		public string ErrorMsg
		{
			get{return _errorMsg;}
		}
	}
}
