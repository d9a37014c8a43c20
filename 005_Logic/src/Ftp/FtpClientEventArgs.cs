using System;

namespace Ftp
{
	/// <summary>
	/// Status notification from the FTP client, translated by RemoteFtpFileSystem into progress
	/// events for the host.
	/// </summary>
	public class FtpClientEventArgs : EventArgs
	{
		/// <summary>
		/// Selects which progress event RemoteFtpFileSystem raises for this notification.
		/// </summary>
		private FtpStatusEnum _ftpStatusEnum;	// enum to identify the event
		private string _infoString;				// additional info
        private string _file;                   // current remote file
        private long _size;                     // size of remote file
        private long _position;                 // download position
        private bool _success;                  // true for success, false indicates an error

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ftpStatusEnum">Enum for the status of the ftp module</param>
        /// <param name="infoString">Additional info for the event</param>
        /// <param name="fileName">Name of the current remote file</param>
        /// <param name="fileSize">Size of the current remote file</param>
        /// <param name="downloadPosition">Current download position</param>
        /// <param name="success">True if no error has occured</param>
		public FtpClientEventArgs(FtpStatusEnum ftpStatusEnum, string infoString, string fileName, long fileSize, long downloadPosition, bool success)
		{
			_ftpStatusEnum = ftpStatusEnum;
			_file = fileName;
			_infoString = infoString;
            _size = fileSize;
            _position = downloadPosition;
            _success = success;
		}

        #region Properties
        public FtpStatusEnum FtpStatusEnum
        {
            get
            {
                return _ftpStatusEnum;
            }
        }

        public bool Success
        {
            get
            {
                return _success;
            }
        }

        public string InfoString
        {
            get
            {
                return _infoString;
            }
        }

        public string FileName
        {
            get
            {
                return _file;
            }
        }

        public long FileSize
        {
            get
            {
                return _size;
            }
        }

        public long DownloadPosition
        {
            get
            {
                return _position;
            }
        }
        #endregion Properties
    }
}
