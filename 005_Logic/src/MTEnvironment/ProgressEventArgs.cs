/*
 * Immutable event data for one progress step: a ProgressEnum value, file name, info text, a
 * current Size and a TotalSize, plus a success flag. Each is set once in the constructor.
 */
using System;

namespace MTEnvironment
{
    public class ProgressEventArgs : EventArgs
    {
        private ProgressEnum _prog;
        private string _file;
        private string _infoString;
        private long _size;
        private long _total;
        private bool _success;

        public ProgressEventArgs(ProgressEnum progress, string fileName, string infoString, long size, long totalSize, bool success)
        {
            _prog = progress;
            _file = fileName;
            _infoString = infoString;
            _size = size;
            // Size and TotalSize are stored independently; a handler computing a fraction must
            // guard a zero TotalSize, since nothing here rejects it.
            _total = totalSize;
            _success = success;
        }

        public ProgressEnum ProgressEnum
        {
            get
            {
                return _prog;
            }
        }

        public string FileName
        {
            get
            {
                return _file;
            }
        }

        public string InfoString
        {
            get
            {
                return _infoString;
            }
        }
        public long Size
        {
            get
            {
                return _size;
            }
        }
        public long TotalSize
        {
            get
            {
                return _total;
            }
        }

        public bool Success
        {
            get
            {
                return _success;
            }
        }

    }
}
