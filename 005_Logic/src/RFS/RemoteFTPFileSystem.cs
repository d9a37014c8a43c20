/*
 * Adapts an FtpClient to the RemoteFileSystemBase contract. The constructor creates the client and
 * subscribes to its status and error events, which are turned into the base class's progress and
 * error events. Init starts an asynchronous login and CopyFromRFS starts an asynchronous download.
 * Each finishes in a callback that calls EndInvoke and reports any exception through
 * ErrorEventHandler. IsLoggedIn holds the login outcome, and Terminate is passed straight through
 * to the client.
 */
using System;
using System.IO;

using Ftp;
using VelraNo;
using MTEnvironment;
using Raize.CodeSiteLogging;

namespace RFS
{
	/// <summary>
	/// Summary description for RemoteFTPFileSystem.
	/// </summary>
	public class RemoteFtpFileSystem : RemoteFileSystemBase
	{
		// our background routine for the async download/upload operation
		public delegate void AsyncCopyFrom();
		public delegate void AsyncCopyTo();
		public delegate void AsyncLogIn();
		/// <summary>
		/// FtpCallback matches FtpClientStatusHandler, and ErrorCallback matches ErrorEventHandler.
		/// </summary>
		public delegate void FtpCallback(object sender, FtpClientEventArgs args);
		public delegate void ErrorCallback(object sender, RFSErrorArgs args);
		private string _url;
		FtpClient _ftpClient;
		/// <summary>
		/// After AsyncLoggedIn finishes, this is true if EndInvoke returned and false if it threw.
		/// It stays false until a login result arrives.
		/// </summary>
		private bool _loggedIn;

        /// <summary>
        /// Holds no state of its own: reads and writes go to the FtpClient's Terminate flag.
        /// </summary>
        public override bool Terminate
        {
            get
            {
                return _ftpClient.Terminate;
            }
            set
            {
                _ftpClient.Terminate = value;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                return _loggedIn;
            }
        }

        /// <summary>
        /// The handlers are attached here so that status and error events raised during any later
        /// login or download reach the base-class events. The login itself starts only in Init.
        /// </summary>
        public RemoteFtpFileSystem(string url, string userName, string pass, int retries)
		{
			_url = url;
            _ftpClient = new FtpClient(url, userName, pass, retries);
			_ftpClient.FtpClientStatus += new FtpClientStatusEvent(FtpClientStatusHandler);
			_ftpClient.FtpClientError += new FtpClientErrorEvent(FtpClientErrorHandler);
		}

		#region Callback Methods
		/// <summary>
		/// Runs when BeginLogin completes. The LoginCallback is recovered from
		/// AsyncResult.AsyncDelegate because EndInvoke must be called on the delegate that began
		/// the call. An exception raised by the login comes back out of EndInvoke and reaches the
		/// catch block.
		/// </summary>
		private void AsyncLoggedIn(IAsyncResult ar)
		{
			try
			{
                CodeSiteLogger logger = LogMT.Instance;
                logger.Send("Receving log in result...");
				// Set before EndInvoke; the error path sets it back when EndInvoke throws.
				_loggedIn = true;
				FtpClient.LoginCallback lc = (FtpClient.LoginCallback)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;                            
                logger.Send("Receving value...");
				lc.EndInvoke(ar);
                logger.Send("-- notify event: Connection - Connected, Transfer - None");                
                // An empty file name and info string with -1 for both size and position signal a
                // finished connection rather than a transfer.
                ProgressBeginEventHandler(this, new ProgressBeginEventArgs("", "", -1, -1, true));                
			}
			catch (Exception e)
			{
                _loggedIn = false;
                LogErr.Instance.SendException(e);
                // No file is involved in logging in, so "Unknown file" fills the file name.
                ErrorEventHandler(this, new RFSErrorArgs("Failed to log on to the server", "Unknown file"));
			}
		}

		private void AsyncCopyFromCB(IAsyncResult ar)
		{
			try
			{
                CodeSiteLogger logger = LogMT.Instance;
                logger.Send("Receving download result...");
				// Same recovery pattern as AsyncLoggedIn. A failure inside the download is
				// rethrown by EndInvoke.
				FtpClient.DownloadFileCallback dc = (FtpClient.DownloadFileCallback)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate;
				dc.EndInvoke(ar);
                logger.Send("-- notify event: Connection - None, Transfer - End");                
            }
			catch (Exception e)
			{
                LogErr.Instance.SendException(e);
                // The callback has no access to the file name, so only the exception text, after a
                // newline, tells which download failed.
                ErrorEventHandler(this, new RFSErrorArgs("Failed to download file from the server\n" + e.Message, "Unknown file"));
            }
		}


		private void AsyncGetFilesCB(IAsyncResult ar)
		{
			// call back for GetFiles
		}

		private void AsyncGetDirectoriesCB(IAsyncResult ar)
		{
			// call back for GetDirectories
		}

		private void AsyncCopyToCB(IAsyncResult ar)
		{	
			// call back for Copy file to server.
		}

		private void AsyncRenameCB(IAsyncResult ar)
		{
			// call back for Rename
		}

		private void AsyncDeleteCB(IAsyncResult ar)
		{
			// call back for Delete
		}

		private void AsyncGetFileSizeCB(IAsyncResult ar)
		{
			// call back for GetFileSize
		}

		/// <summary>
		/// Maps each client status to one base-class event and keeps the client as sender.
		/// Connecting and Authorizing become creation events with Check and Assign. Connected
		/// becomes a begin event, Transfering a Received progress event, and Disconnecting and Idle
		/// end events. Statuses not listed raise nothing.
		/// </summary>
		private void FtpClientStatusHandler(object sender, FtpClientEventArgs e)
		{
			switch (e.FtpStatusEnum)
			{
				case FtpStatusEnum.Connecting:
					ProgressCreationEventHandler(sender, new ProgressCreationEventArgs(ProgressCreationEnum.Check, e.InfoString, e.Success));
					break;
				case FtpStatusEnum.Authorizing:
					ProgressCreationEventHandler(sender, new ProgressCreationEventArgs(ProgressCreationEnum.Assign, e.InfoString, e.Success));
					break;
				case FtpStatusEnum.Connected:
                    // ProgressBeginEventArgs takes size before position, whereas ProgressEventArgs
                    // below takes position before size.
                    ProgressBeginEventHandler(sender, new ProgressBeginEventArgs(e.FileName, e.InfoString, e.FileSize, e.DownloadPosition, e.Success));
                    break;
				case FtpStatusEnum.Transfering:
					ProgressEventHandler(sender, new ProgressEventArgs(ProgressEnum.Received, e.FileName, e.InfoString, e.DownloadPosition, e.FileSize, e.Success));
					break;
				case FtpStatusEnum.Disconnecting:
					ProgressEndEventHandler(sender, new ProgressEndEventArgs(ProgressEndEnum.Disconnecting, e.FileName, e.InfoString, e.DownloadPosition, e.Success));
					break;

				case FtpStatusEnum.Idle:
					ProgressEndEventHandler(sender, new ProgressEndEventArgs(ProgressEndEnum.Idle, e.FileName, e.InfoString, e.DownloadPosition, e.Success));
					break;
			}
		}

		/// <summary>
		/// Logs the message, then forwards the message and file name unchanged.
		/// </summary>
		private void FtpClientErrorHandler(object sender, FtpClientErrorEventArgs e)
		{
            LogMT.Instance.Send(e.ErrorMsg, "RFS file");
            ErrorEventHandler(sender, new RFSErrorArgs(e.ErrorMsg, e.FileName));
		}
		#endregion Callback Methods

		#region Interface Methods
		/// <summary>
		/// Returns at once; the outcome arrives in AsyncLoggedIn.
		/// </summary>
		public override void Init()
		{
			AsyncCallback callback = new AsyncCallback(AsyncLoggedIn);
			_ftpClient.BeginLogin(callback);
		}

		public override void CopyToRFS(string filePath)
		{
			
		}

		/// <summary>
		/// Returns at once; the result and any error arrive in AsyncCopyFromCB, and resume is
		/// passed through to the client.
		/// </summary>
		public override void CopyFromRFS(string remFileName, string targetDirectory, bool resume)
		{
			AsyncCallback callback = new AsyncCallback(AsyncCopyFromCB);
            // Keeps only the part of the remote name after the last backslash or slash; with
            // none, LastIndexOfAny gives -1 and the whole name is used. For example "a\b.txt" or
            // "a/b.txt" into "C:\t" becomes "C:\t\b.txt".
            _ftpClient.BeginDownload(remFileName, targetDirectory + "\\" + remFileName.Substring(remFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1), resume, callback);
		}

		/// <summary>
		/// Always returns null without contacting the server.
		/// </summary>
		public override string[] GetFiles()
		{
			return null;
		}

		/// <summary>
		/// Always returns 0 for any name.
		/// </summary>
		public override long GetFileSize(string fileName)
		{
			return 0;
		}

        #region Attribute Methods
        /// <summary>
        /// Always reads true, and the setter discards the value.
        /// </summary>
        public override bool LastFile
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
        #endregion

        public override void Finalize()
		{
			
		}
		#endregion Interface Methods
	}
}
