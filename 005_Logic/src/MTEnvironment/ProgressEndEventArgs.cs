/*
 * Immutable event data for the end of a progress sequence: a ProgressEndEnum value, file name,
 * info text, total transferred and a success flag, all fixed when constructed.
 */
using System;

namespace MTEnvironment
{
    public class ProgressEndEventArgs : EventArgs
    {
        private ProgressEndEnum _progress;
        private string _file;
        private string _infoString;
        private long _totalTransferd;
        private bool _success;

        public ProgressEndEventArgs(ProgressEndEnum progressEnum, string fileName, string infoString, long totalTransferd, bool success)
        {
            _progress = progressEnum;
            _file = fileName;
            _infoString = infoString;
            // totalTransferd is kept exactly as passed; no bound against a file size is enforced,
            // and the string arguments may be null.
            _totalTransferd = totalTransferd;
            _success = success;
        }

        public ProgressEndEnum ProgressEndEnum
        {
            get
            {
                return _progress;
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
        
        public long TotalTransferd
        {
            get
            {
                return _totalTransferd;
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
