/*
 * Static helpers shared by game implementations. The obsolete download-manifest wrappers forward
 * to the DownloadManifest singleton. The registry readers and the writer work under the current
 * user's program key or any hive. The process launcher runs the commands that Game's Launch
 * methods build. The registry functions never throw: failure comes back as an empty string or
 * false.
 */
using System;
using System.Diagnostics;

using Microsoft.Win32;


namespace QuaviVex
{
    public class GameInterfaceUtil
    {
        #region Public functions
        public GameInterfaceUtil()
        {
        }

        #region Registry functions

        [Obsolete("You should be using the calls in the DownloadManifest class instead")]
        static public void DownloadManifestRecordDelete(string modKey)
        {
            // Forwards unchanged to the singleton; new code is pointed at DownloadManifest by the
            // Obsolete attribute.
            DownloadManifest.GetInstance().DeleteRecord(modKey);
        }

        [Obsolete("You should be using the calls in the DownloadManifest class instead")]
        static public bool DownloadManifestRecordExists(string modKey)
        {
            return DownloadManifest.GetInstance().CheckRecordExists(modKey);
        }

        [Obsolete("You should be using the calls in the DownloadManifest class instead")]
        static public bool DownloadManifestRecordGetInfo(string modKey, ref string modAuthor, ref string modVersion, ref string modWebsite, ref string modName)
        {
            // A null record means the key is not in the manifest.
            ContentInfo mi = DownloadManifest.GetInstance().GetRecordInfo(modKey);

            if (mi == null)
            {
                // If this mod doesn't exist in the download list, then we can't do anything
                //  with it. Fail with some dummy information.
                modAuthor = "Unknown";
                modVersion = "Unknown";
                modWebsite = "http://www.game-portal.example/";
                modName = "Unknown";
                return false;
            }
            else
            {
                // A record was found, so the four real values replace the callers' strings and the
                // method returns true.
                modAuthor = mi.Author;
                modVersion = mi.Version;
                modWebsite = mi.Website;
                modName = mi.Name;
                return true;
            }
        }

        /// <summary>
        /// Reads from HKCU\Software\BelnoZa in the local hive. A missing key, a missing value or any
        /// exception gives String.Empty, so an
        /// empty value and an absent one look the same.
        /// </summary>
        static public string ReadBelnoZaRegistryKey(string key)
        {
            string tmpStr = String.Empty;

            try
            {
                // RegistryView.Default follows the process bitness, so a 32-bit process sees the
                // redirected view on 64-bit Windows.
                RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                string subkey = "Software\\BelnoZa";

                RegistryKey key1 = reg.OpenSubKey(subkey);

                if (key1 != null)
                {
                    object tmpObj = key1.GetValue(key);
                    if (tmpObj != null)
                    {
                        tmpStr = tmpObj.ToString();
                    }
                    // The subkey is closed before the base key that opened it.
                    key1.Close();
                }
                reg.Close();
            }
            catch (Exception)
            {
            }
            return tmpStr;
        }

        /// <summary>
        /// CreateSubKey opens the key writable, creating it if needed, and the value is stored as a
        /// string. True is returned only after the write and both closes succeed. Any exception,
        /// such as denied access, gives false.
        /// </summary>
        static public bool WriteBelnoZaRegistryKey(string key, string newVal)
        {
            bool ret = false;

            try
            {
                RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                string subkey = "Software\\BelnoZa";

                RegistryKey key1 = reg.CreateSubKey(subkey);
                key1.SetValue(key, newVal);
                key1.Close();
                reg.Close();
                ret = true;
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Same as ReadBelnoZaRegistryKey, but for any hive and subkey, with the same
        /// empty-on-failure rule.
        /// </summary>
        static public string ReadRegistryKey(RegistryHive tree, string subkey, string value)
        {
            string tmpStr = String.Empty;

            try
            {
                // Non-string values come back through ToString, so a DWORD of 5 reads as "5".
                RegistryKey reg = RegistryKey.OpenBaseKey(tree, RegistryView.Default);

                RegistryKey key1 = reg.OpenSubKey(subkey);
                if (key1 != null)
                {
                    object tmpObj = key1.GetValue(value);
                    if (tmpObj != null)
                    {
                        tmpStr = tmpObj.ToString();
                    }
                    key1.Close();
                }
                reg.Close();
            }
            catch (Exception)
            {
            }

            return tmpStr;
        }
        #endregion

        // A program-specific system to launch things.
        static public void LaunchExternalProgram(string workingDir, string filename, string args, bool waitForExit)
        {
            // A null filename throws NullReferenceException here instead of the ArgumentException.
            if (filename.Equals(String.Empty))
            {
                throw new System.ArgumentException("An internal error has occured in BelnoZa, trying to launch an external program. Please e-mail support@gamesupport.example");
            }

            Process proc = new Process();
            proc.EnableRaisingEvents = false;
            proc.StartInfo.FileName = filename;
            // args must not be null, since Equals is called on it. Empty arguments leave
            // StartInfo.Arguments unset.
            if (!args.Equals(String.Empty))
            {
                proc.StartInfo.Arguments = args;
            }
            if (!String.IsNullOrEmpty(workingDir))
            {
                proc.StartInfo.WorkingDirectory = workingDir;
            }
            else
            {
                // With no working directory given, the directory part is cut at the last
                // backslash: "C:\\Games\\x\\game.exe" gives "C:\\Games\\x". A path using only
                // forward slashes leaves it unset.
                int index = filename.LastIndexOf("\\");
                if (index != -1)
                {
                    proc.StartInfo.WorkingDirectory = filename.Substring(0, index);
                }
                // otherwise, cannot ascertain directory
            }

            // Start failures, such as a missing file, propagate to the caller.
            proc.Start();
            if (waitForExit)
            {
                // Blocks the calling thread until the launched program exits.
                proc.WaitForExit();
            }
            // Frees this handle only; a launched program goes on running.
            proc.Close();
        }
        #endregion
    }
}
