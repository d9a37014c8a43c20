/*
 * Immutable event data pairing a ProgressCreationEnum value with an info text and a success flag,
 * all fixed by the constructor.
 */
using System;

namespace MTEnvironment
{
    public class ProgressCreationEventArgs : EventArgs
    {
        private ProgressCreationEnum _progressCreationEnum;
        private string _infoString;
        private bool _success;

        /// <summary>
        /// Arguments are stored without checks, so a null infoString reaches handlers as null.
        /// </summary>
        public ProgressCreationEventArgs(ProgressCreationEnum progress, string infoString, bool success)
        {
            _progressCreationEnum = progress;
            _infoString = infoString;
            _success = success;
        }

        public ProgressCreationEnum ProgressCreation
        {
            get
            {
                return _progressCreationEnum;
            }
        }

        public string InfoString
        {
            get
            {
                return _infoString;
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
