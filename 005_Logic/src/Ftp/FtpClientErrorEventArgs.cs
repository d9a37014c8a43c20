/*
 * Carries an error message and the name of the file it concerns. Both are set once in the
 * constructor and are read-only after that. Unlike FtpClientEventArgs, the class does not derive
 * from EventArgs.
 */
namespace Ftp
{
	/// <summary>
	/// Summary description for FtpClientErrorEventArgs.
	/// </summary>
	public class FtpClientErrorEventArgs
	{
		private string _errorMsg;
		private string _fileName;

		public FtpClientErrorEventArgs(string errorMsg, string fileName)
		{
            _errorMsg = errorMsg;
            _fileName = fileName;
        }
        public string ErrorMsg
        {
            get
            {
                return _errorMsg;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
        }
    }
}
