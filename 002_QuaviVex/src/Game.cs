/*
 * Base class that each supported game derives from, supplying its names, directories, server
 * protocol, mod handling and launch commands. The launch commands come back through ref strings,
 * and the shared Launch methods turn them into a process start through
 * GameInterfaceUtil.LaunchExternalProgram. Mod presence is decided by matching keys against
 * GetInstalledMods, which is empty unless overridden. RecursiveDeleteHelper is available to
 * subclasses for removing a content directory tree.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;


namespace QuaviVex
{
    /// <summary>
    /// Base class for each supported game. The XML root and type use the namespace
    /// "QuaviVex", which serialized Game data has to match.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "QuaviVex")]
    [XmlType(Namespace = "QuaviVex")]
    public abstract class Game
    {
        public abstract string GetGameName();
        public abstract string GetInternalName();
        public abstract string GetVersion();
        public abstract string GetBaseGameDirectory();
        public abstract string GetBaseModDirectory();
        public abstract GameServerProtocol GetGameServerProtocol();

        /// <summary>
        /// The Launch methods pass both values in as empty strings, so an override must set gameEXE
        /// to a non-empty path, or LaunchExternalProgram throws ArgumentException. gameParams must
        /// be left non-null, even if empty.
        /// </summary>
        public abstract void GetBaseGameLaunchCommand(ref string gameEXE, ref string gameParams);
        public abstract void GetModLaunchCommand(string modKey, ref string gameEXE, ref string gameParams);
        public abstract void GetModLaunchAndConnectCommand(string modKey, string ip, string port, ref string gameEXE, ref string gameParams);

        public abstract string GetAuthor();
        public abstract string GetWebsite();

        public abstract string GetNewModInstallPath(string key);
        public abstract bool IsGameInstalled();

        public abstract string GetServerBrowserCustomString(string key);

        public abstract void DeleteMod(string modKey);

        /// <summary>
        /// With this default, IsModInstalled returns false for every key.
        /// </summary>
        public virtual ArrayList GetInstalledMods()
        {
            return new ArrayList();
        }

        /// <summary>
        /// Clears attributes and deletes files level by level, then removes the directory itself
        /// with a recursive Directory.Delete. Any exception is swallowed, so a failure can leave a
        /// partly deleted tree and the caller gets no report.
        /// </summary>
        protected void RecursiveDeleteHelper(String path)
        {
            try
            {
                // Delete all files in this directory
                String[] files = Directory.GetFiles(path);
                for (int j = 0; j < files.Length; j++)
                {
                    // Resetting to Normal clears a read-only flag, which would otherwise make
                    // File.Delete throw UnauthorizedAccessException.
                    File.SetAttributes(files[j], FileAttributes.Normal);
                    File.Delete(files[j]);
                }
                // Delete all files in child directories
                String[] subdirectories = Directory.GetDirectories(path);
                for (int i = 0; i < subdirectories.Length; i++)
                {
                    String[] child = Directory.GetFiles(subdirectories[i]);
                    for (int j = 0; j < child.Length; j++)
                    {
                        File.SetAttributes(child[j], FileAttributes.Normal);
                        File.Delete(child[j]);

                    }
                    // The child's own files are already gone by this point, so the recursive call
                    // starts on the grandchildren.
                    RecursiveDeleteHelper(subdirectories[i]);
                }
                // Now delete this dir, we're good.
                Directory.Delete(path, true);
            }
            catch (Exception)
            {
                // ***
                // Exception should not happen, if it does, something is already very wrong
                // and no sane way of dealing with it
                // ***
            }
        }

        /// <summary>
        /// For an internal name "Foo" this gives "AltFooPath".
        /// </summary>
        public virtual string GetAltPathRegistryKey()
        {
            return "Alt" + this.GetInternalName() + "Path";
        }

        /// <summary>
        /// Both arguments are ignored by default: every map goes to the base game directory.
        /// </summary>
        public virtual string GetNewMapInstallPath(string key, string MapName)
        {
           return this.GetBaseGameDirectory();
        }

        public virtual bool IsModInstalled(string key)
        {
            ArrayList modlist = GetInstalledMods();
            // Each element is cast to ContentInfo, so any other element type throws
            // InvalidCastException. Keys are compared with a case-sensitive ordinal Equals, and
            // the first match returns.
            foreach (ContentInfo ci in modlist)
            {
                if (ci.Key.Equals(key))
                    return true;
            }
            return false;
        }

        public virtual void LaunchBaseGame()
        {
            string gameEXE = String.Empty;
            string gameParams = String.Empty;
            GetBaseGameLaunchCommand(ref gameEXE, ref gameParams);
            // Passing true blocks the caller until the game exits.
            GameInterfaceUtil.LaunchExternalProgram(String.Empty, gameEXE, gameParams, true);
        }

        public virtual void LaunchMod(string modKey)
        {
            string gameEXE = String.Empty;
            string gameParams = String.Empty;
            GetModLaunchCommand(modKey, ref gameEXE, ref gameParams);
            // Unlike the other two launchers, this one returns right after starting the process.
            GameInterfaceUtil.LaunchExternalProgram(String.Empty, gameEXE, gameParams, false);
        }

        public virtual void LaunchModAndConnect(string modKey, string ip, string port)
        {
            string gameEXE = String.Empty;
            string gameParams = String.Empty;
            GetModLaunchAndConnectCommand(modKey, ip, port, ref gameEXE, ref gameParams);
            GameInterfaceUtil.LaunchExternalProgram(String.Empty, gameEXE, gameParams, true);
        }

        /// <summary>
        /// Subclasses override this to return false when play time cannot be tracked.
        /// </summary>
        public virtual bool CanTrackPlayTime()
        {
            return true;
        }
    }
}
