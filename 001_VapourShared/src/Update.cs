namespace VapourShared
{
    public enum UpdateStatus
    {
        Downloading,
        Stopped
    }

    /// <summary>
    /// One download in progress: its caller stops it by setting Status to anything other than
    /// Downloading, and reads the bytes received so far from BytesComplete.
    /// </summary>
    public class Update
    {
        private UpdateStatus m_status = UpdateStatus.Downloading;
        private ulong m_bytesComplete;

        public UpdateStatus Status
        {
            get { return this.m_status; }
            set { this.m_status = value; }
        }

        public ulong BytesComplete
        {
            get { return this.m_bytesComplete; }
            set { this.m_bytesComplete = value; }
        }
    }
}
