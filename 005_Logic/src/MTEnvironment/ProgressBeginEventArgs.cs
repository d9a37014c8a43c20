/*
 * Carries the data for the start of a progress report: file name, info text, file size, start
 * position and a success flag. All are set once in the constructor and exposed read-only.
 */
using System;

namespace MTEnvironment
{
    public class ProgressBeginEventArgs : EventArgs
    {
        private long _fileSize;
        private string _infoString;
        private long _startPosition;
        private string _file;
        private bool _success;

        public ProgressBeginEventArgs(string fileName, string infoString, long fileSize, long startPos, bool success)
        {
            _file = fileName;
            _infoString = infoString;
            _fileSize = fileSize;
            // startPos is stored as given; nothing relates it to fileSize, so a start past the
            // size is kept unchanged.
            _startPosition = startPos;
            _success = success;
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
        public long FileSize
        {
            get
            {
                return _fileSize;
            }
        }
        public long StartPosition
        {
            get
            {
                return _startPosition;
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
