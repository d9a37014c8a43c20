/*
 * Game-specific logic state that downloads a file list from a URL, fetches mods and maps from an
 * FTP folder, imports and exports them as zip archives, removes them, launches the game, moves
 * unlisted files out of the game folder and prints the file list. Installed mod archives are kept
 * renamed from .big to .mod. Play and Export rename them back to .big first and return them to
 * .mod afterwards; Export does this through a one-shot progress-end handler. Download,
 * DownloadMap, Import, ImportMap and Export each set the shared _installedNode or
 * _installedMapNode and _taskList before calling a base-class copy method that works from that
 * state. MoveAllModsWorker, created by GetModMover, copies every installed mod's files into
 * per-mod folders under a destination on a background thread, reporting progress and honouring
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.ComponentModel;

using VelraNo;
using RFS;


namespace Logic
{
    /// <summary>
    /// CnCGeneralsState Logic State
    /// </summary>
    public class CnCGeneralsState : LogicStateBase
    {
        /// <summary>
        /// A switched-off archive carries .mod and an active one carries .big. The code swaps them
        /// with string.Replace, which rewrites every occurrence of the text in the path, not only
        /// the suffix.
        /// </summary>
        private const string ModExtension = ".mod";
        private const string BigExtension = ".big"; 
        /// <summary>
        /// Stays null when the constructor cannot read the game path. File names are joined to it
        /// by plain concatenation, for example GameDir + "generals.exe", so the stored value is
        /// used exactly as the settings return it.
        /// </summary>
        private string _gameDir;
        /// <summary>
        /// These four names are handed to the base class through IndexFileName, InstalledFileName,
        /// IndexMapName and InstalledMapName.
        /// </summary>
        private readonly string _modsIndexFile = "cncgenerals.mi";
        private readonly string _installedModsDataFile = "cncgenerals.md";
        private readonly string _mapsIndexFile = "maps.mi";
        private readonly string _installedMapsDataFile = "maps.md";
        /// <summary>
        /// Signature of MoveAllModsWorker.Added, which is raised once for each mod whose
        /// destination folder exists after the move.
        /// </summary>
        public delegate void ModAdded(ModAddedEventArgs e);
        /// <summary>
        /// The mover fills both _modName and _modDir with the mod name. _modUrl comes from the mods
        /// control's recorded URL for that mod.
        /// </summary>
        public class ModAddedEventArgs : EventArgs
        {
            public string _modName;
            public string _modUrl;
            public string _modDir;
            public ModAddedEventArgs(string modName, string modUrl, string modDir)
            {
                _modName = modName;
                _modUrl = modUrl;
                _modDir = modDir;
            }
        }


        /// <summary>
        /// Construction never fails on a missing game. The settings call may throw, and in that
        /// case only a warning is logged and _gameDir remains null.
        /// </summary>
        public CnCGeneralsState()
        {
            try
            {
                _gameDir = MTEnvironment.Settings.Instance.GetGamePath();
            }
            catch
            {
                LogInfo.Instance.Send(Raize.CodeSiteLogging.CodeSiteMsgType.Warning, "CnCGeneralsState(): Game is not installed!");
            }
        }
        /// <summary>
        /// Streams the response into a file named by _gameFileList in 8192-byte chunks.
        /// FileMode.Create truncates any earlier copy.
        /// </summary>
        public override void GetGameConfig(string url)
        {
            HttpWebResponse response = null;
            Stream stream = null;
            FileStream outStream = null;
            try
            {
                // game.lst is written to the current working directory, which is not necessarily
                // the game folder. A failure, including one that leaves a partial file, is
                // reported through the error event.
                string gameDir = Directory.GetCurrentDirectory();
                //  Retrive game configuration from webserver
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();


                outStream = new FileStream(gameDir + "\\" + _gameFileList, FileMode.Create, FileAccess.Write);
                byte[] byteBuffer = new byte[8192];
                int size = 0;
                // Stream.Read returns 0 only at the end of the response, so that value ends the
                // loop. Shorter reads are written with their actual size.
                do
                {
                    // Read the file with the specified byte buffer size.
                    size = stream.Read(byteBuffer, 0, byteBuffer.Length);

                    // Continue reading until the entire file has been read.
                    if (size != 0) outStream.Write(byteBuffer, 0, size);
                } while (size > 0);
                // The finally block closes the stream again. A second Close on a FileStream does
                // nothing, so the early close only releases the file sooner.
                outStream.Close();
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs("Failed to get the game configuration: " + e.Message, url));
            }
            finally
            {
                // Streams are closed in reverse order of opening, and each one only if it was
                // created before a failure.
                if (outStream != null) outStream.Close();
                if (stream != null) stream.Close();
                if (response != null) response.Close();
            }
        }
        public override MTEnvironment.GamesEnum Game
        {
            // Identifies this state to callers and is spliced into log, error and metrics
            // messages.
            get { return MTEnvironment.GamesEnum.CnCGenerals; }
        }
        /// <summary>
        /// Builds a one-file map record whose remote path is the FTP folder plus the zip name. For
        /// example, "x.zip" becomes "Maps\\x.zip". CopyMapFromFtp reads that record and the task
        /// list target and resume flag set here, so the order matters.
        /// </summary>
        public override void DownloadMap(string displayName, bool resume)
        {
            try
            {
                string fileName = _mapsControl.GetZipFileName(displayName);
                ArrayList installedMapFiles = new ArrayList();

                // MapFTPFolder ends with a backslash, so plain concatenation gives a
                // folder-qualified remote path.
                installedMapFiles.Add(MapFTPFolder + fileName);
                _installedMapNode = new Mods.InstalledMapNode(displayName, installedMapFiles);
                _taskList.TargetDirectory = MapsDir;
                _taskList.Resume = resume;

                CopyMapFromFtp();
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs("download error! " + e.Message, _mapsControl.GetZipFileName(displayName)));
            }
        }
        /// <summary>
        /// Mod counterpart of DownloadMap. It records GameFTPFolder + zip name as the single file
        /// and targets GameDir before CopyFromFtp runs on that state.
        /// </summary>
        public override void Download(string displayName, bool resume)
        {
            try
            {
                string fileName = _modsControl.GetZipFileName(displayName);
                ArrayList installedModFiles = new ArrayList();

                installedModFiles.Add(GameFTPFolder + fileName);
                _installedNode = new Mods.InstalledNode(displayName, installedModFiles);
                _taskList.TargetDirectory = GameDir;
                _taskList.Resume = resume;

                CopyFromFtp();
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs("download error! " + e.Message, _modsControl.GetZipFileName(displayName)));
            }
        }
        /// <summary>
        /// Navigate to selected mod home url
        /// </summary>
        /// <param name="modName">mod name</param>
        public override void NavigateToModUrl(string modName)
        {
            // Starts empty so the variable has a value if the lookup throws. Any failure, in the
            // lookup or in navigation, is reported as no mod being selected.
            string modUrl = "";
            try
            {
                modUrl = _modsControl.GetModUrl(modName);
                NavigateToUrl(modUrl);
            }
            catch 
            {
                ErrorEventHandler(this, new RFSErrorArgs("No mod was selected!", modName));
            }
        }
        /// <summary>
        /// Check game version
        /// </summary>
        /// <returns><b>true</b>, if version is supported</returns>
        public override bool CheckVersion()
        {
            // Only checks that the settings can return a game path; the returned value is
            // discarded and no version number is compared. A throwing lookup yields false.
            try
            {
                string gameDir = MTEnvironment.Settings.Instance.GetGamePath();
            }
            catch
            {
                return false;
            }
           
             return true;
        }
        /// <summary>
        /// Run game
        /// </summary>
        /// <param name="displayName">mod name</param>
        public override void Play(string displayName)
        {
            try
            {
                // A false result and an exception are reported with different messages, and both
                // stop before any file is renamed.
                if (!CheckVersion())
                {
                    ErrorEventHandler(this, new RFSErrorArgs(Game + "version is not supported", "Unknown file"));
                    return;
                }
            }
            catch
            {
                ErrorEventHandler(this, new RFSErrorArgs(Game + " is not installed", "Unknown file"));
                return;
            }
            Mods.InstalledNode node = null;
            // This literal display name stands for the unmodded game. Setting it to null skips the
            // mod lookup, the renames and the metrics entry, and the executable is still launched.
            if (displayName == "C&C Zero Hour")
            {
                displayName = null;
            }
            if (displayName != null)
            {
                node = _modsControl.GetInstalledMod(displayName);
                // An unknown mod or one with no recorded files returns without launching anything
                // or raising an error.
                if (node == null || node.Files.Length == 0)
                {
                    return;
                }

                foreach (string file in node.Files)
                {
                    // Turns the mod on. For a stored path such as "C:\\Game\\foo.big", it checks
                    // "foo.mod" and renames it back to "foo.big". Replace(ModExtension,
                    // BigExtension) leaves a .big path unchanged, so the target is the stored
                    // name. Banner .jpg files are not touched.
                    if (!file.EndsWith(".jpg") && File.Exists(file.Replace(BigExtension, ModExtension)))
                    {
                        File.Move(file.Replace(BigExtension, ModExtension), file.Replace(ModExtension, BigExtension));
                    }
                }

                try
                {
                    // A metrics failure is reported but does not stop the launch.
                    Metrics.Instance.AddLogEntry("Play mod " + displayName + " ,game " + Game, displayName, "Play");
                }
                catch (Exception e)
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Failed to write metrics \n" + e.Message, ""));
                }
            }
            Process gameProcess = new Process();
            // The executable is taken directly from the game folder with no arguments. The active
            // mod is chosen only by which archives carry .big.
            ProcessStartInfo gameStartInfo = new ProcessStartInfo(GameDir + "generals.exe");

            gameProcess.StartInfo = gameStartInfo;

            try
            {
                
                gameProcess.Start();
                // WaitForExit blocks the caller until the game ends. That is what lets the renames
                // below run only after the game has closed.
                gameProcess.WaitForExit();
                gameProcess.Close();
                
            }
            catch
            {
                ErrorEventHandler(this, new RFSErrorArgs("Failed to run " + displayName, ""));
            }
            // Runs whether or not the start succeeded. Each existing non-jpg file is renamed from
            // .big back to .mod, so the archives are switched off again after play.
            if (displayName != null)
            {
                foreach (string file in node.Files)
                {
                    if (!file.EndsWith(".jpg") && File.Exists(file))
                    {
                        File.Move(file, file.Replace(BigExtension, ModExtension));
                    }
                } 
            }
        }
        /// <summary>
        /// Refresh the lists of installed and available mods and maps
        /// </summary>
        public override void Refresh()
        {
            // Gathers all four lists first and then raises the mod list event before the map list
            // event.
            string[] installed;
            installed = _modsControl.GetInstalledList();
            string[] notInstalled;
            notInstalled = _modsControl.GetNotInstalledList();

            string[] mapInstalled;
            mapInstalled = _mapsControl.GetInstalledList();
            string[] mapNotInstalled;
            mapNotInstalled = _mapsControl.GetNotInstalledList();

            FireListEvent(new LogicListEventArgs(installed, notInstalled));
            FireMapListEvent(new LogicMapListEventArgs(mapInstalled, mapNotInstalled));
        }

        /// <summary>
        /// Lists every file under the relocation folder in a temporary text file and opens it in
        /// Notepad. A missing folder returns ListEmpty, and so does a mapping failure after an
        /// error is raised. An empty existing folder still returns ListDisplayedToUser with an
        /// empty list, and so does a Notepad start failure.
        /// </summary>
        public ShowCleanedListResult ShowCleanedList(string gamePath, string FileRelocationFolder)
        {
            if (Directory.Exists(FileRelocationFolder))
            {
                // DirectoryContent is a static list that MapDirectory appends to, so it is reset
                // first to keep entries from an earlier call out of this one.
                FileSystem.ResetMap();
                try
                {
                    FileSystem.MapDirectory(FileRelocationFolder);
                }
                catch
                {
                    ErrorEventHandler(this, new RFSErrorArgs("No allocated files found", " "));
                    return ShowCleanedListResult.ListEmpty;
                }


                // GetTempFileName creates a new empty file with a unique name. The writer opens it
                // with append false, so it holds only this listing.
                string tempname = Path.GetTempFileName();
                //display list
                TextWriter tw = new StreamWriter(tempname, false);
                foreach (string fileitem in FileSystem.DirectoryContent)
                {
                    tw.WriteLine(fileitem);
                }
                tw.Close();
                //open with notepad

                Process notepadProcess = new Process();
                ProcessStartInfo notepadStartInfo = new ProcessStartInfo("notepad.exe", tempname);

                notepadProcess.StartInfo = notepadStartInfo;
                try
                {
                    // Start does not wait, so the method returns while Notepad is still open, and
                    // the temporary file is left on disk.
                    notepadProcess.Start();
                }
                catch
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Failed to open view" + tempname + "\\cleanlist.tmp", " "));
                }
                return ShowCleanedListResult.ListDisplayedToUser;
            }
            return ShowCleanedListResult.ListEmpty;
        }
        /// <summary>
        /// Prints the data directory's copy of the file list in 10-point monospace, one text line
        /// per printed line. All lines are read before printing starts, so a missing file throws
        /// here and is not reported through the error event.
        /// </summary>
        public override void PrintList()
        {
            PrintDocument doc = new PrintDocument();

            string dataDir = MTEnvironment.Settings.Instance.DataDirectory;

            doc.DocumentName = dataDir + "\\" + _gameFileList;
            string[] lines = File.ReadAllLines(doc.DocumentName);
            // Captured by the page handler, so it survives between PrintPage calls and marks where
            // the next page resumes.
            int next = 0;
            doc.PrintPage += delegate(object sender, PrintPageEventArgs e)
            {
                using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 10))
                {
                    float lineHeight = font.GetHeight(e.Graphics);
                    // A line is drawn only while it fits fully above the bottom margin. With a
                    // line height of 16 and a margin height of 800, the loop draws 50 lines,
                    // because the 50th line ends exactly at 800. A 120-line file then prints as
                    // pages of 50, 50 and 20.
                    for (float y = e.MarginBounds.Top; next < lines.Length && y + lineHeight <= e.MarginBounds.Bottom; y += lineHeight)
                    {
                        e.Graphics.DrawString(lines[next++], font, System.Drawing.Brushes.Black, e.MarginBounds.Left, y);
                    }
                }
                // Setting HasMorePages makes the print system raise PrintPage again. The loop ends
                // when every line has been drawn.
                e.HasMorePages = next < lines.Length;
            };
            doc.Print();
        }
        /// <summary>
        /// Moves every file of the game folder that game.lst does not name, and that no installed
        /// mod records, into FileRelocationFolder (keeping its relative path).
        /// </summary>
        public override void CleanGameDir()
        {
            // When BelnoZaLogger.TossYourCookies equals ThrowAnException.CleanGame, this throws
            // before anything is read or moved.
            if (BelnoZaLogger.TossYourCookies == ThrowAnException.CleanGame)
            {
                LogErr.Instance.SendWarning("Throwing a debugging exception");
                throw new ApplicationException("Clean game folder throwing a debugging exception");
            }

            // game.lst: one path a line, relative to the game folder; compared as Windows does.
            List<string> keep = new List<string>();
            foreach (string line in File.ReadAllLines(MTEnvironment.Settings.Instance.DataDirectory + "\\" + _gameFileList))
            {
                // Normalises each entry. For example, " Data\\INI\\x.ini " becomes
                // "data/ini/x.ini", which is the form of the relative paths checked below.
                keep.Add(line.Trim().Replace('\\', '/').ToLower());
            }
            // Installed mods' files, in their switched on (.big) and off (.mod) names.
            foreach (Mods.InstalledNode installedMod in _modsControl.GetInstalledListAsArrayList())
            {
                foreach (string file in installedMod.Files)
                {
                    // Mod files are stored as lower-case absolute paths with backslashes. They are
                    // matched against file.ToLower() below, not against the relative form.
                    keep.Add(Path.GetFullPath(file).ToLower());
                    keep.Add(Path.GetFullPath(file.Replace(BigExtension, ModExtension)).ToLower());
                }
            }

            // Forces exactly one trailing separator so Substring(root.Length) yields a clean
            // relative path. For example, root "C:\\Game\\" and file "C:\\Game\\Data\\a.big" give
            // "Data\\a.big".
            string root = Path.GetFullPath(GameDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string relocation = Path.GetFullPath(FileRelocationFolder);
            // GetFiles returns a complete array before the loop starts, so moving files inside the
            // loop does not change what is enumerated.
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = file.Substring(root.Length);
                if (keep.Contains(relative.Replace('\\', '/').ToLower()) || keep.Contains(file.ToLower()))
                {
                    continue;
                }
                // Keeps the folder structure under the relocation folder and creates missing
                // folders first. If File.Move throws, for instance because the target already
                // exists, the method ends and files already moved stay relocated.
                string target = Path.Combine(relocation, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Move(file, target);
                LogMT.Instance.Send("Relocated " + relative, "CleanGameDir");
            }
        }
        /// <summary>
        /// Restart download 
        /// </summary>
        /// <param name="displayName">map name</param>
        /// <returns>return true, if download will be restart, and false, if user will start new download</returns>
        public override bool CheckForMapsResume(string displayName)
        {
            // A ".swp" file marks a partial download. If only the finished zip exists, it is
            // renamed to ".swp" so the download treats it as partial. Both cases return true. For
            // example, "m.zip" becomes "m.zip.swp". With neither file present, the result is
            // false.
            string fileName = _mapsControl.GetZipFileName(displayName);

            if (File.Exists(MapsDir + fileName + ".swp"))
            {
                return true;
            }
            else
            {
                if (File.Exists(MapsDir + fileName))
                {
                    File.Move(MapsDir + fileName, MapsDir + fileName + ".swp");
                    return true;
                }
            }
            return false;
        }
                /// <summary>
        /// Restart download 
        /// </summary>
        /// <param name="displayName">mod name</param>
        /// <returns>return true, if download will be restart, and false, if user will start new download</returns>
        public override bool CheckForResume(string displayName)
        {
            // Same rule as CheckForMapsResume, applied to the game folder and the mod zip name.
            string fileName = _modsControl.GetZipFileName(displayName);

            if (File.Exists(GameDir + fileName + ".swp"))
            {
                return true;
            }
            else
            {
                if (File.Exists(GameDir + fileName))
                {
                    File.Move(GameDir + fileName , GameDir + fileName + ".swp");
                    return true;
                }
            }
            return false;
        }
        public override void Export(string modName, string targetDirectory)
        {
            try
            {
                // An unknown mod makes GetInstalledMod return something without Files. The
                // resulting exception is reported through the catch below.
                string[] installedModFiles = _modsControl.GetInstalledMod(modName).Files;
                ArrayList files = new ArrayList();
                for (int i = 0; i < installedModFiles.Length; i++)
                {
                    files.Add(installedModFiles[i]);
                }

                foreach (string file in files)
                {
                    // Renames each switched-off .mod copy to the stored .big name so the archive
                    // gets the names the game uses.
                    if (File.Exists(file.Replace(BigExtension, ModExtension)))
                    {
                        File.Move(file.Replace(BigExtension, ModExtension), file);
                    }
                }

                _installedNode = new Mods.InstalledNode(modName, files);
                _taskList.TargetDirectory = targetDirectory;
                _taskList.Resume = false;

                // The handler removes itself after one call. Each Export therefore switches the
                // files back to .mod once, after the next progress-end event.
                OnLogicProgressEnd += CnCGeneralsState_OnLogicProgressEnd;
                

                // CopyToZip works from _installedNode and _taskList, so both must be set before
                // this call.
                CopyToZip();
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs(e.Message, modName));
            }
        }

        /// <summary>
        /// Reads the entry list, rejects the whole zip if any entry would land outside its target
        /// folder, builds the planned file list, checks name and file conflicts, deletes replaced
        /// files and only then extracts. Any failure before extraction leaves the disk unchanged.
        /// </summary>
        public override void Import(string zipFilePath, string modName)
        {
            string[] fileArray = null;

            try
            {
                RemoteZipFileSystem zipfs = new RemoteZipFileSystem(zipFilePath);
                fileArray = zipfs.GetFiles();

            }
            catch (Exception)
            {
                ErrorEventHandler(this, new RFSErrorArgs("Zip corrupted! " + zipFilePath, zipFilePath));
                return;
            }

            foreach (string entryName in fileArray)
            {
                // Banner .jpg entries are checked against the data directory's Banners folder and
                // every other entry against the game folder, matching where each kind is placed
                // below.
                string entryBase = entryName.EndsWith(@".jpg")
                    ? MTEnvironment.Settings.Instance.DataDirectory + @"\Banners\"
                    : GameDir;
                if (!IsInsideFolder(entryBase, entryName))
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Zip corrupted! " + zipFilePath, zipFilePath));
                    return;
                }
            }

            ArrayList installedModFiles = new ArrayList();
            // Files the import replaces; they are deleted only once no conflict stops it.
            ArrayList replacedFiles = new ArrayList();

            foreach (string fileName in fileArray)
            {
                // Entries whose names contain no dot are left out of the planned file list.
                if (fileName.IndexOf(".") != -1)
                {
                    // The suffix test is case-insensitive. An entry ending in ".BIG" therefore
                    // counts as an archive, and its planned path is GameDir, a backslash, and the
                    // entry name.
                    if (fileName.ToLower().EndsWith(BigExtension))
                    {
                        // A leftover switched-off copy (.mod) of the same archive is removed
                        // before the copy.
                        if (File.Exists(GameDir + fileName.Replace(BigExtension, ModExtension)))
                        {
                            replacedFiles.Add(GameDir + fileName.Replace(BigExtension, ModExtension));
                        }
                        installedModFiles.Add(GameDir + "\\" + fileName);
                    }
                    else
                    {
                        string bannerImgFileName = zipFilePath.Substring(zipFilePath.LastIndexOf(@"\") + 1);
                        bannerImgFileName = bannerImgFileName.Substring(0, bannerImgFileName.LastIndexOf("."));

                        if (fileName.EndsWith(@".jpg"))
                        {
                            // An existing banner with the same name is scheduled for deletion so
                            // the new one can replace it.
                            replacedFiles.Add(MTEnvironment.Settings.Instance.DataDirectory + @"\Banners\" + fileName);
                            installedModFiles.Add(MTEnvironment.Settings.Instance.DataDirectory + @"\Banners\" + fileName);
                        }
                        else installedModFiles.Add(GameDir + "\\" + fileName);    
                    }
                }
            }
            // CopyFromZip and the conflict checks read this record and the task list, so they are
            // set before either runs.
            _installedNode = new Mods.InstalledNode(modName, installedModFiles);
            _taskList.TargetDirectory = GameDir;
            _taskList.Resume = false;
            
            // The mod-name conflict is checked before the file conflict, so a mod that hits both
            // reports ModExists. Either conflict stops the import before any file is deleted or
            // copied.
            if (_modsControl.modConflictExists(_installedNode))
            {
                // The event carries the zip path and the planned file list, so the handler can
                // retry or report without reading the archive again.
                FireModInstalledEvent(new ModInstalledEventArgs(MTEnvironment.ModInstalleEnum.ModExists, zipFilePath, _installedNode.Name, _installedNode.Files));
                return;
            }
            else if (_modsControl.filesConflictExists(_installedNode))
            {
                FireModInstalledEvent(new ModInstalledEventArgs(MTEnvironment.ModInstalleEnum.FileExists, zipFilePath, _installedNode.Name, _installedNode.Files));
                return;
            }

            foreach (string replacedFile in replacedFiles)
            {
                // The attribute is reset to Archive so a read-only flag does not make the delete
                // fail.
                if (File.Exists(replacedFile))
                {
                    // Archive replaces all other attributes, including ReadOnly.
                    File.SetAttributes(replacedFile, FileAttributes.Archive);
                    File.Delete(replacedFile);
                }
            }

            // Unlike Import, the new files are not renamed to .mod here.
            CopyFromZip(zipFilePath);        
        }

        /// <summary>
        /// Map counterpart of Import. Every entry must resolve inside MapsDir, entries with a dot
        /// in the name are planned under MapsDir, and the map-name conflict is checked before the
        /// file conflict. No existing files are deleted before CopyMapFromZip runs.
        /// </summary>
        public override void ImportMap(string zipFilePath, string mapName)
       {
            string[] fileArray = null;

            try
            {
                RemoteZipFileSystem zipfs = new RemoteZipFileSystem(zipFilePath);
                fileArray = zipfs.GetFiles();

            }
            catch (Exception)
            {
                ErrorEventHandler(this, new RFSErrorArgs("Zip corrupted! " + zipFilePath, zipFilePath));
                return;
            }

            foreach (string entryName in fileArray)
            {
                if (!IsInsideFolder(MapsDir, entryName))
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Zip corrupted! " + zipFilePath, zipFilePath));
                    return;
                }
            }

            ArrayList installedMapFiles = new ArrayList();

            foreach (string fileName in fileArray)
            {
                if (fileName.IndexOf(".") != -1)
                {

                        installedMapFiles.Add(MapsDir + "\\" + fileName);

                }
            }
            _installedMapNode = new Mods.InstalledMapNode(mapName, installedMapFiles);
            _taskList.TargetDirectory = MapsDir;
            _taskList.Resume = false;
            
            if (_mapsControl.MapConflictExists(_installedMapNode))
            {
                FireMapInstalledEvent(new MapInstalledEventArgs(MTEnvironment.MapInstalledEnum.MapExists, zipFilePath, _installedMapNode.Name, _installedMapNode.Files));
                return;
            }
            else if (_mapsControl.filesConflictExists(_installedMapNode))
            {
                FireMapInstalledEvent(new MapInstalledEventArgs(MTEnvironment.MapInstalledEnum.FileExists, zipFilePath, _installedMapNode.Name, _installedMapNode.Files));
                return;
            }

            CopyMapFromZip(zipFilePath);        
        }
        /// <summary>
        /// Change extension from .big to .mod for the installed files
        /// </summary>
        protected override void ChangeSuffix()
        {            
            // Only existing files are renamed. Attributes are reset to Archive first so a
            // read-only flag does not block the move. For example, "C:\\Game\\foo.big" becomes
            // "C:\\Game\\foo.mod".
            foreach (string file in _installedNode.Files)
            {
                LogMT.Instance.Send("check " + file + " in " + _taskList.TargetDirectory, Game + " ChangeSuffix");
                if (File.Exists(file))
                {
                    LogMT.Instance.Send(file + " found in " + _taskList.TargetDirectory, Game + " ChangeSuffix");
                    File.SetAttributes(file, FileAttributes.Archive);

                    File.Move(file, file.Replace(BigExtension, ModExtension));
                }
            }
        }
        /// <summary>
        /// Is mod installed
        /// </summary>
        /// <param name="modName">mod name</param>
        /// <returns><b>true</b>, if mod is installed</returns>
        protected override bool IsModInstalled(string modName)
        {
            // Linear scan with an exact, case-sensitive comparison of names.
            foreach (Mods.InstalledNode installedMod in _modsControl.GetInstalledListAsArrayList())
            {
                if (installedMod.Name == modName)
                {
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Same exact-name scan over installed maps.
        /// </summary>
        protected override bool IsMapInstalled(string mapName)
        {
            foreach (Mods.InstalledMapNode installedMap in _mapsControl.GetInstalledListAsArrayList())
            {
                if (installedMap.Name == mapName)
                {
                    return true;
                }
            }

            return false;

        }
        /// <summary>
        /// Remove mod
        /// </summary>
        /// <param name="modName">mod name</param>
        public override void RemoveMod(string modName)
        {
            // An unknown name returns silently with no error event.
            if (IsModInstalled(modName) == false)
            {
                return;
            }
            string[] files = _modsControl.GetInstalledMod(modName).Files;
            try
            {
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        // Both the .big and .mod forms are deleted, and banner images are kept.
                        // File.Delete does not throw for a file that is already gone, so only one
                        // form needs to exist.
                        if (!file.EndsWith(".jpg"))
                        {
                            File.Delete(file);
                            File.Delete(file.Replace(BigExtension, ModExtension));
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // The first failing delete stops the loop and skips NotifyDeleteMod, so the mod
                // stays recorded as installed with some files already removed.
                ErrorEventHandler(this, new RFSErrorArgs("Failed to delete file\n" + e.Message, modName));
                return;
            }
            try
            {
                _modsControl.NotifyDeleteMod(modName);
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs(e.Message, modName));

            }

        }

        public MoveAllModsWorker GetModMover(string destPath)
        {
            // Returns an unstarted worker. The caller starts it through the BackgroundWorker API
            // and subscribes to its progress, completion and Added events.
            return new MoveAllModsWorker(this, destPath);
        }

        /// <summary>
        /// Remove map
        /// </summary>
        /// <param name="mapName">map name</param>
        public override void RemoveMap(string mapName)
        {
            // Deletes every recorded file as stored, including images and without a .mod form. It
            // then writes a metrics entry and tells the maps control to drop the record.
            if (IsMapInstalled(mapName) == false)
            {
                return;
            }
            string[] files = _mapsControl.GetInstalledMap(mapName).Files;
            try
            {
                if (files != null)
                {
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs("Failed to delete file\n" + e.Message, mapName));
                return;
            }
            try
            {
                // A metrics failure is reported but does not stop the record from being removed.
                Metrics.Instance.AddLogEntry("Delete mod " + mapName + " ,game " + Game, mapName, "Delete");
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs("Failed to write metrics \n" + e.Message, ""));
            }
            try
            {
                _mapsControl.NotifyDeleteMap(mapName);
            }
            catch (Exception e)
            {
                ErrorEventHandler(this, new RFSErrorArgs(e.Message, mapName));
            }
        }

        /// <summary>
        /// The four file-name overrides below return the constants declared at the top of the
        /// class.
        /// </summary>
        protected override string IndexFileName
        {
            get { return _modsIndexFile; }
        }

        protected override string InstalledMapName
        {
            get { return _installedMapsDataFile; }
        }

        protected override string IndexMapName
        {
            get { return _mapsIndexFile; }
        }

        protected override string InstalledFileName
        {
            get { return _installedModsDataFile; }
        }

        protected override string GameRegKey
        {
            get { return "SOFTWARE\\Electronic Arts\\EA Games\\Command and Conquer Generals Zero Hour"; }
        }

        /// <summary>
        /// Ends with a backslash so Download can append the zip name by plain concatenation.
        /// </summary>
        protected override string GameFTPFolder
        {
            get { return "ModToaster Generals MODS\\"; }
        }

        protected override string MapFTPFolder
        {
            get { return "Maps\\"; }
        }

        /// <summary>
        /// Built from the user's documents folder, the leaf name from the settings and "Maps". For
        /// example, documents "D:\\Docs" and leaf "Game Data" give "D:\\Docs\\Game Data\\Maps\\".
        /// </summary>
        protected override string MapsDir
        {
            get
            {
                string userDataDir = "\\" + MTEnvironment.Settings.Instance.GetUserDataLeafName() + "\\";
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + userDataDir + "Maps\\";
            }
        }

        protected override string GameDir
        {
            get { return _gameDir; }
        }

        /// <summary>
        /// Every mod shares the game folder, so no per-mod subfolder is returned.
        /// </summary>
        protected override string ModDir(string modName)
        {
            return "";
        }

        public override int ModCount
        {
            // Calls the mods control on every read instead of caching the count.
            get { return _modsControl.GetInstalledList().Length; }
        }

        /// <summary>
        /// Resolves the base folder, where a null or empty base means the current directory, and
        /// adds a trailing separator. It then resolves base plus entry and requires the result to
        /// start with that prefix, ignoring case. For example, "C:\\Game\\" with "..\\x.big"
        /// resolves to "C:\\x.big" and gives false. Any exception while resolving also gives false.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string entryName)
        {
            try
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // The trailing separator stops a sibling folder such as "C:\\GameX" from
                    // matching the prefix "C:\\Game".
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(root + entryName);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        private void CnCGeneralsState_OnLogicProgressEnd(object sender, MTEnvironment.LogicProgressEventArgs e)
        {
            // Runs after the export copy so the exported mod's archives return to .mod. The
            // handler then unsubscribes so later progress ends do not repeat this.
            ChangeSuffix();
            OnLogicProgressEnd -= CnCGeneralsState_OnLogicProgressEnd;
        }

        /// <summary>
        /// Runs three steps in OnDoWork: prepare, which renames archives to .mod and sizes the job;
        /// copy to ".swp" names with progress; and rename the copies to their final names.
        /// Cancellation is checked between steps.
        /// </summary>
        public class MoveAllModsWorker : BackgroundWorker
        {
            #region Events

            /// <summary>
            /// Raised from OnDoWork, so handlers run on the worker's background thread, not on the
            /// thread that started the worker.
            /// </summary>
            public event CnCGeneralsState.ModAdded Added;

            /// <summary>
            /// Passed as the state object through FileRoutines.CopyFile to CopyProgress, so the
            /// callback can compute overall progress across files.
            /// </summary>
            private class TransferInfo
            {
                public TransferInfo(long total)
                {
                    _TotalTransferSize = total;
                    _TotalSoFar = _CurrentXferTotal = _CurrentFileSize = 0;
                
                }

                /// <summary>
                /// Sum of all file lengths found by PrepareForMove. _TotalSoFar counts bytes of
                /// finished files. _CurrentXferTotal is the largest byte count reported for the
                /// current file, and _CurrentFileSize is that file's length.
                /// </summary>
                public long _TotalTransferSize;
                public long _TotalSoFar;
                public long _CurrentXferTotal;
                public long _CurrentFileSize;

            }

            /// <summary>
            /// One planned copy: the owning mod name, the real source file, and the ".swp"
            /// destination inside that mod's folder.
            /// </summary>
            private struct FileCopyInfo
            {
                public FileCopyInfo(string mod, FileInfo source, FileInfo dest)
                {
                    _mod = mod;
                    _source = source;
                    _dest = dest;
                }
                public readonly string _mod;
                public readonly FileInfo _source;
                public readonly FileInfo _dest;
            }
            #endregion
            #region Delegates and helpers

            /// <summary>
            /// A progress snapshot. The copy constructor lets every ReportProgress call and the
            /// final result get their own instance while localProgressArgs keeps changing on the
            /// worker thread.
            /// </summary>
            public class MTCrossGradeEventArgs
            {
                public MTCrossGradeEventArgs(MTCrossGradeEventArgs copyMe)
                    : this(copyMe._stage, copyMe._currentFile, copyMe._currentFilePercent, copyMe._overallPercent, copyMe._modCount)
                {

                }
                public MTCrossGradeEventArgs(string stage)
                    : this(stage, string.Empty, 0, 0, 0)
                {
                }
                public MTCrossGradeEventArgs(string stage, string file, int curPercent, int totPercent, int count)
                {
                    _stage = stage;
                    _currentFile = file;
                    _currentFilePercent = curPercent;
                    _modCount = count;
                    _overallPercent = totPercent;
                }
                /// <summary>
                /// Allow the progress event handler to receive information about what the 
                /// erestwhile cross-gradification is up to.
                /// </summary>
                public string _stage;
                public string _currentFile;
                public int _currentFilePercent;
                public int _overallPercent;
                public int _modCount;

            }
            #endregion
            #region Implementation

            /// <summary>
            /// Running progress state that is updated in place and copied into each report.
            /// </summary>
            private MTCrossGradeEventArgs localProgressArgs = new MTCrossGradeEventArgs("Preparing to Copy Files");
            /// <summary>
            /// Enables progress reporting and cancellation. The public constructor chains here, so
            /// every worker has both flags set.
            /// </summary>
            private MoveAllModsWorker()
            {
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
            }
            /// <summary>
            /// Main constructor
            /// </summary>
            /// <param name="theGame">Game Logic State for accessing the methods on
            /// that object.</param>
            /// <param name="destPath">destination directory</param>
            public MoveAllModsWorker(CnCGeneralsState theGame, string destPath)
                : this()
            {
               
                _theGame = theGame;
                // Stored as a full path so the per-mod folders under it do not depend on the
                // current directory.
                _dest = Path.GetFullPath(destPath);
                // The mod list is captured once at construction. Mods installed later are not
                // moved by this worker.
                _mods = theGame._modsControl.GetInstalledList();

                LogMT.Instance.Send("Mods to be moved ", _mods);
            }

            protected override void OnDoWork(DoWorkEventArgs e)
            {
                // When BelnoZaLogger.TossYourCookies equals ThrowAnException.ModMover, this throws
                // before any file is touched. The exception reaches the completion event's Error.
                if (BelnoZaLogger.TossYourCookies == ThrowAnException.ModMover)
                {
                    LogErr.Instance.SendWarning("Throwing a debugging exception");
                    throw new ApplicationException("Mod mover background worker throwing a debugging exception");
                }

                // Step 0, prepare

                List<FileCopyInfo> fileMoveInfos = new List<FileCopyInfo>();

                ReportProgress(0, new MTCrossGradeEventArgs(localProgressArgs));
                // Prepare already renames archives to .mod and creates the destination folders. A
                // cancellation noticed right after it still leaves those changes in place.
                long totalByteCount = PrepareForMove(_dest, fileMoveInfos);
                int modCount = 0;
                // When Cancel is set, the completion handler must not read Result, because
                // BackgroundWorker throws InvalidOperationException on that access for a cancelled
                // run.
                if (CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    localProgressArgs._stage = "Copying Files";

                    // Step 1 - copy files and overwrite as allowed

                    CopyFilesWithCopyFileEx(totalByteCount, fileMoveInfos);
                    if (CancellationPending)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        localProgressArgs._stage = "Removing Mods from ModToaster";
                        localProgressArgs._currentFile = "Please stand by...";
                        // The new stage is reported once with zero percent before the renaming
                        // loop, which sends no further progress.
                        ReportProgress(0, new MTCrossGradeEventArgs(localProgressArgs));
                        // Step2 rename copied files and notify about moved mods
                        foreach (string mod in _mods)
                        {
                            // Only mods whose folder exists under the destination are renamed,
                            // announced and counted.
                            string thisModDir = Path.Combine(_dest, mod);
                            if (Directory.Exists(thisModDir))
                            {
                                foreach (FileCopyInfo fileInfo in fileMoveInfos)
                                {
                                    if (fileInfo._mod == mod
                                        && fileInfo._dest.Exists)
                                    {
                                        // Drops the ".swp" suffix by reusing the source file name.
                                        // For example, "D:\\Out\\ModX\\a.mod.swp" becomes
                                        // "D:\\Out\\ModX\\a.mod".
                                        string newName = Path.Combine(fileInfo._dest.DirectoryName, fileInfo._source.Name);
                                        if (File.Exists(newName))
                                        {
                                            try
                                            {
                                                File.Delete(newName);
                                            }
                                            catch
                                            {
                                                // If an old file with the final name cannot be
                                                // deleted, that copy is left with its ".swp" name
                                                // and the loop moves on.
                                                continue;
                                            }

                                        }
                                        fileInfo._dest.MoveTo(newName);
                                    }
                                }
                                if (Added != null)
                                {
                                    // The mod name doubles as the folder name in the event,
                                    // matching the folder created under the destination.
                                    ModAddedEventArgs mae = new ModAddedEventArgs(mod, _theGame._modsControl.GetInstalledModUrl(mod), mod);
                                    Added(mae);
                                }
                                modCount++;
                            }
                        }
                    }
                }
                // A cancelled run leaves modCount at 0. The result then carries the last stage
                // text and percentages.
                localProgressArgs._modCount = modCount;
                e.Result = new MTCrossGradeEventArgs(localProgressArgs);
            }

            /// <summary>
            /// Scan the filesystem information and prepare for a file-by-file copy
            /// </summary>
            /// <param name="destPath"></param>
            /// <param name="fileMoveInfos"></param>
            /// <returns></returns>
            private long PrepareForMove(string destPath, List<FileCopyInfo> fileMoveInfos)
            {
                // Sum of the lengths of all files planned for copying. It is returned as the total
                // for percentage calculations.
                long filesTotalSize = 0;
                try
                {
                    foreach (string modName in _mods)
                    {
                        // Cancellation is checked once per mod, not per file. Names no longer
                        // installed are skipped.
                        if (!CancellationPending && _theGame.IsModInstalled(modName))
                        {
                            string dest = Path.Combine(destPath, modName);
                            if (!Directory.Exists(dest))
                            {
                                Directory.CreateDirectory(dest);
                            }
                            string[] modFiles = _theGame._modsControl.GetInstalledMod(modName).Files;

                            foreach (string file in modFiles)
                            {
                                FileInfo realFile;
                                // The extension test ignores case. For a .big entry, the real file
                                // is its .mod sibling: an existing .big is renamed to .mod now,
                                // otherwise the .mod already present is used.
                                if (Path.GetExtension(file).ToLower() == BigExtension)
                                {
                                    string modFile = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ModExtension);
                                    if (File.Exists(file))
                                    {
                                        realFile = new FileInfo(file);
                                        realFile.MoveTo(modFile);
                                    }
                                    else
                                    {
                                        realFile = new FileInfo(modFile);
                                    }
                                }
                                else
                                {
                                    realFile = new FileInfo(file);
                                }

                                // Files missing on disk are skipped without an error and add
                                // nothing to the total. For example, an existing 300-byte "a.mod"
                                // for mod "ModX" adds 300 and plans "Out\\ModX\\a.mod.swp".
                                if (realFile.Exists)
                                {
                                    FileInfo destFile = new FileInfo(Path.Combine(dest, realFile.Name + ".swp"));

                                    // accumulate the length

                                    filesTotalSize += realFile.Length;
                                    fileMoveInfos.Add(new FileCopyInfo(modName, realFile, destFile));
                                }
                            }

                        }
                    }
                }
                catch
                {
                    // A file that cannot be prepared ends the move with that error, before any copy.
                    throw;
                }
                return filesTotalSize;
            }

            /// <summary>
            /// Use CopyFileEx to get the file copies with per-iteration progress - 
            /// Step 1 over all the mod files
            /// </summary>
            /// <param name="totalSize">Total number of bytes to be transferred</param>
            /// <param name="fileMoveInfos">Array of list of directory names and files</param>
            /// <returns></returns>
            private void CopyFilesWithCopyFileEx(long totalSize, List<FileCopyInfo> fileMoveInfos)
            {
                TransferInfo ti = new TransferInfo(totalSize);

                LogErr.Instance.Assert(ti._TotalTransferSize > 0, "Total transfer size <= 0");

                foreach (FileCopyInfo theCopy in fileMoveInfos)
                {
                    if (theCopy._source.Exists)
                    {
                        // Per-file counters are reset so the callback's percentages refer to this
                        // file alone.
                        ti._CurrentXferTotal = 0;
                        ti._CurrentFileSize = theCopy._source.Length;

                        // CopyProgress updates shared progress through ti, which goes in as the
                        // callback state.
                        MTEnvironment.CopyFileCallback cb = new MTEnvironment.CopyFileCallback(CopyProgress);
                        localProgressArgs._currentFile = theCopy._source.Name;
                        try
                        {
                            MTEnvironment.FileRoutines.CopyFile(theCopy._source, theCopy._dest,
                                   MTEnvironment.CopyFileOptions.Restartable, cb, ti);
                            // Adds the largest byte count seen for this file. If the callback
                            // never ran, nothing is added.
                            ti._TotalSoFar += ti._CurrentXferTotal;
                            LogErr.Instance.Assert(ti._TotalSoFar <= ti._TotalTransferSize, "Problem with transfer - size error.");
                        }
                        catch (IOException)
                        {
                            // either it won't overwrite, or there's not enough disk
                            // space. Assume the first, and simply remove the destination
                            // if it exists.
                            if (theCopy._dest.Exists)
                            {
                                // An IOException drops any partial destination and continues with
                                // the next file. That file's bytes are not added to the running
                                // total.
                                theCopy._dest.Delete();
                            }
                        }

                    }
                    // Checked after each file. The current destination is removed and the loop
                    // stops, so only fully copied ".swp" files remain.
                    if (CancellationPending)
                    {
                        if (theCopy._dest.Exists)
                        {
                            theCopy._dest.Delete();
                        }
                        break;
                    }
                }
            }
            /// <summary>
            /// Progress callback passed to MTEnvironment.FileRoutines.CopyFile.
            /// It updates the overall and per-file percentages and reports
            /// progress. The return value tells the copy to continue, or to
            /// cancel when a cancellation is pending.
            /// </summary>
            /// <param name="source"></param>
            /// <param name="destination"></param>
            /// <param name="state"></param>
            /// <param name="totalFileSize"></param>
            /// <param name="totalBytesTransferred"></param>
            /// <returns>Result code: continue or cancel (for resume)</returns>
            private MTEnvironment.CopyFileCallbackAction CopyProgress(
                FileInfo source,
                FileInfo destination,
                object state,
                long totalFileSize,
                long totalBytesTransferred)
            {
                TransferInfo ti = (TransferInfo)state;

                // Overall bytes are those of finished files plus this file's progress. For
                // example, with a total of 1000, 400 already done and 150 of a 300-byte file
                // copied, the overall figure is 55 percent and the file figure is 50 percent. The
                // casts below truncate toward zero.
                long temp = totalBytesTransferred + ti._TotalSoFar;
                // Keeps the highest count seen so the total added after the copy reflects the most
                // progress reported.
                if (ti._CurrentXferTotal < totalBytesTransferred)
                {
                    ti._CurrentXferTotal = totalBytesTransferred;
                }

                float percent = ((float)temp / ti._TotalTransferSize) * 100;
                localProgressArgs._overallPercent = (int)percent;

                percent = ((float)totalBytesTransferred / ti._CurrentFileSize) * 100;
                localProgressArgs._currentFilePercent = (int)percent;

                // Each report gets a fresh snapshot because ReportProgress hands the object to the
                // handler asynchronously.
                ReportProgress(0, new MTCrossGradeEventArgs(localProgressArgs));

                // Cancel is returned only when cancellation is pending. Otherwise the copy
                // continues.
                MTEnvironment.CopyFileCallbackAction action = MTEnvironment.CopyFileCallbackAction.Continue;
                if (CancellationPending)
                {
                    action = MTEnvironment.CopyFileCallbackAction.Cancel;
                }

                return action;
            }

            /// <summary>
            /// Calculates the MD5 hash of a file, or "0" if it cannot be read.
            /// </summary>
            /// <param name="TheFile"></param>
            /// <returns></returns>
            private string CalculateMD5Hash(FileInfo TheFile)
            {
                string retHash;
                FileStream file = null;
                MD5CryptoServiceProvider md5 = null;
                try
                {
                    file = TheFile.OpenRead();
                    md5 = new MD5CryptoServiceProvider();
                    byte[] hashBytes = md5.ComputeHash(file);
                    retHash = BitConverter.ToString(hashBytes).Replace("-",
                        string.Empty).ToLower();
                }
                catch
                {
                    retHash = "0";
                }
                finally
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                    if (md5 != null)
                    {
                        md5.Clear();
                    }
                }

                return retHash;
            }

            #endregion

            #region Fields
            /// <summary>
            /// Set once in the public constructor and only read while the worker runs.
            /// </summary>
            private CnCGeneralsState _theGame;
            private string _dest;
            private string[] _mods;
            #endregion
        }

    }
}
