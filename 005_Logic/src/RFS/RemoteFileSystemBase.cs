/*
 * Declares the operations a remote file system supplies and five events for creation, begin,
 * progress, end and errors. Since C# lets only the declaring class invoke an event, subclasses
 * raise them through the helper methods, which skip the call when nothing is subscribed.
 */
using MTEnvironment;

namespace RFS
{
	public abstract class RemoteFileSystemBase
	{
        public event ProgressBeginEvent OnProgressBegin;
        public event ProgressCreationEvent OnProgressCreation;
        public event ProgressEvent OnProgress;
        public event ProgressEndEvent OnProgressEnd;
        public event RFSErrorEvent NotifyErrorEvent;

		/// <summary>
		/// Invoking an event with no subscribers would throw a NullReferenceException, hence the
		/// null check in this and each helper below.
		/// </summary>
		protected void ProgressCreationEventHandler(object sender, ProgressCreationEventArgs e)
		{
			if (OnProgressCreation != null)
			{
    			OnProgressCreation(sender, e);
			}
		}

        protected void ProgressBeginEventHandler(object sender, ProgressBeginEventArgs e)
        {
            if (OnProgressBegin != null)
            {
                OnProgressBegin(sender, e);
            }
        }

        protected void ProgressEventHandler(object sender, ProgressEventArgs e)
        {
            if (OnProgress != null)
            {
                OnProgress(sender, e);
            }
        }

        protected void ProgressEndEventHandler(object sender, ProgressEndEventArgs e)
        {
            if (OnProgressEnd != null)
            {
                OnProgressEnd(sender, e);
            }
        }

        /// <summary>
        /// Unlike the protected helpers this one is public, so code outside the class hierarchy can
        /// also raise NotifyErrorEvent.
        /// </summary>
        public void ErrorEventHandler(object sender, RFSErrorArgs e)
        {
            if (NotifyErrorEvent != null)
            {
                NotifyErrorEvent(sender, e);
            }
        }

        #region Abstract Methods
        /// <summary>
        /// Subclasses implement these; RemoteFtpFileSystem runs Init and CopyFromRFS
        /// asynchronously, returning before the work completes.
        /// </summary>
        public abstract void Init();
        public abstract void Finalize();
        public abstract void CopyToRFS(string filePath);
        public abstract void CopyFromRFS(string fileNameOnRFS, string targetDirectory, bool resume);
        public abstract string[] GetFiles();
        public abstract long GetFileSize(string fileName);
        public abstract bool Terminate { get; set; }
        public abstract bool LastFile { get; set; }
        #endregion Abstract Methods
    }
}
