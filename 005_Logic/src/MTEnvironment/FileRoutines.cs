/*
 * Copies one file through the Windows CopyFileEx call and can report progress to a caller's
 * CopyFileCallback. Every public overload narrows to the five-argument CopyFile. That overload
 * checks its arguments, demands read and write file permissions, and wraps the callback and state
 * in a CopyProgressData whose handler serves as the native progress routine. A failed native copy
 * becomes an IOException carrying the Win32 error text.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MTEnvironment
{
    /// <summary>
    /// Provides support for low-level file operations, such as copying, in addition to those provided by .NET and the FCL.
    /// </summary>
    public sealed class FileRoutines
    {
        /// <summary>
        /// Mirrors the native progress routine signature; of its arguments only the two total
        /// counts reach the managed callback, while stream counts, reason and handles are dropped.
        /// </summary>
        private delegate int CopyProgressRoutine(long totalFileSize, long TotalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

        [DllImport("Kernel32.dll", EntryPoint = "CopyFileEx", CharSet = CharSet.Auto, SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
        private static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName, CopyProgressRoutine lpProgressRoutine, IntPtr lpData, ref bool pbCancel, int dwCopyFlags);

        public static void CopyFile(FileInfo source, FileInfo destination)
        {
            CopyFile(source, destination, CopyFileOptions.None);
        }

        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options)
        {
            CopyFile(source, destination, options, null);
        }

        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
        {
            CopyFile(source, destination, options, callback, null);
        }

        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state)
        {
            // Verify parameters.
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            // Any option bit other than the three listed flags stops the call before any file is
            // touched; accepted values pass unchanged as the native copy flags.
            if ((int) (options & ~(CopyFileOptions.FailIfDestinationExists | CopyFileOptions.Restartable | CopyFileOptions.AllowDecryptedDestination)) != 0)
                throw new ArgumentOutOfRangeException("options");

            // Demand the necessary permission.
            new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, source.FullName).Demand();
            new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Write, destination.FullName).Demand();

            CopyProgressData data = new CopyProgressData(source, destination, callback, state);
            bool cancel = false;

            // No native routine is passed when callback is null, so the CopyProgressData built
            // above is never invoked; cancel is passed by reference and nothing here changes it
            // during the copy.
            if (!CopyFileEx(source.FullName, destination.FullName, callback == null ? null : new CopyProgressRoutine(data.CallbackHandler), IntPtr.Zero, ref cancel, (int) options))
                throw new IOException(new System.ComponentModel.Win32Exception().Message);
        }

        /// <summary>
        /// Encapsulates data relating to the copy progress of a file.
        /// </summary>
        private class CopyProgressData
        {
            private FileInfo _source;
            private FileInfo _destination;
            private CopyFileCallback _callback;
            private object _state;

            public CopyProgressData(FileInfo source, FileInfo destination, CopyFileCallback callback, object state)
            {
                _source = source;
                _destination = destination;
                _callback = callback;
                _state = state;
            }

            /// <summary>
            /// The callback's result is cast to int and handed back as the native progress action,
            /// so its numeric value decides whether the copy goes on.
            /// </summary>
            public int CallbackHandler(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
            {
                return (int) _callback(_source, _destination, _state, totalFileSize, totalBytesTransferred);
            }
        }
    }
}
