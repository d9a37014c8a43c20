/*
 * Manages game mods and maps by moving files between a remote FTP store, zip archives and the
 * local game folders, and reports every step to listeners through events. Each copy operation
 * fills the shared task list with file paths and attaches handlers to a freshly built remote file
 * system. It then calls its own end handler with no event arguments to start the first transfer.
 * Each later end event pops the next path, until an empty list sends the handler down its
 * completion branch. The list, the remote file system and the current installed node are shared,
 * so only one operation can run at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Deployment.Application;
using System.Reflection;
using Mods;
using RFS;
using VelraNo;
using MTEnvironment;

namespace Logic
{
	/// <summary>
	/// Base for one game's logic. Subclasses supply the folders, index file names and install,
	/// remove, import and export steps; this class supplies the transfer pumps, event relays and
	/// helpers.
	/// </summary>
	public abstract class LogicStateBase
    {
        /// <summary>
        /// Name of the settings file, kept for subclasses; nothing here reads it.
        /// </summary>
        protected readonly string _settingsFile = "modtoaster.cfg";
        /// <summary>
        /// Game file list name. CheckForUpdates downloads it from the game's FTP folder, and
        /// ViewCCZHFilesList opens a text copy of it.
        /// </summary>
        protected readonly string _gameFileList = "game.lst";
        // Where CleanGameDir moves the files that game.lst does not name, under the data folder.
        readonly string _relocationDir = "relocated";
        /// <summary>
        /// Retry count passed to every RemoteFtpFileSystem built here.
        /// </summary>
        int _retries = 5;

        /// <summary>
        /// The mod that the current import, export or download works on. Subclasses must set it
        /// before CopyFromFtp, CopyFromZip or CopyToZip runs, because those seed the task list from
        /// its Files.
        /// </summary>
        protected Mods.InstalledNode _installedNode;
        /// <summary>
        /// Remote file system for the operation in progress. Each copy method replaces it, and
        /// AbortDownload reaches the current one through this field.
        /// </summary>
        private RemoteFileSystemBase _rfs;
        protected Mods.ModsControl _modsControl;
        /// <summary>
        /// Shared queue of file paths, with target directory, progress type and resume flag, that
        /// every pump below consumes from the front.
        /// </summary>
        protected cTaskList _taskList;

        //Added for Multiple Game Services
        protected MapsControl _mapsControl;
        /// <summary>
        /// The map counterpart of _installedNode. Subclasses must set it before CopyMapFromFtp or
        /// CopyMapFromZip runs.
        /// </summary>
        protected InstalledMapNode _installedMapNode;

        //Added abstract methods
        public abstract GamesEnum Game { get; }
        public abstract void Download(string displayName, bool resume);
        public abstract void DownloadMap(string displayName, bool resume);
        public abstract void NavigateToModUrl(string modName);
        public abstract bool CheckVersion();
        public abstract void Play(string displayName);
        public abstract void Refresh();
        public abstract void CleanGameDir();
        public abstract bool CheckForResume(string displayName);
        public abstract bool CheckForMapsResume(string displayName);
        public abstract void RemoveMod( string modName );
        public abstract void RemoveMap( string modName );
        public abstract void Export( string modName, string targetDirectory );
        public abstract void Import( string zipFilePath, string modName );
        public abstract void ImportMap( string zipFilePath, string mapName );

        //Abstract properties and methods
        protected abstract string GameDir { get; }
        protected abstract string MapsDir { get; }
        protected abstract string GameFTPFolder { get; }
        protected abstract string MapFTPFolder { get; }
        protected abstract string GameRegKey { get; }
        protected abstract string ModDir( string modName );
        public abstract int ModCount { get; }
        protected abstract bool IsModInstalled(string modName);
        protected abstract bool IsMapInstalled(string mapName);
        protected abstract string IndexFileName { get; }
        protected abstract string InstalledFileName { get; }
        protected abstract string IndexMapName { get; }
        protected abstract string InstalledMapName { get; }
        protected abstract void ChangeSuffix();

        //Events
        public event ProgressBeginEvent OnProgressBegin;

        public event ProgressCreationEvent OnProgressCreation;

        public event ProgressEvent OnProgress;

        public event ProgressEndEvent OnProgressEnd;

        public event LogicProgressEvent OnLogicProgressBegin;

        public event LogicProgressEvent OnLogicProgressEnd;

        public event ModInstalledEvent OnModInstalled;

        public event MapInstalledEvent OnMapInstalled;

        public event LogicListEvent ListEvent;

        public event LogicMapListEvent MapListEvent;

        public event LogicImageEvent ImageEvent;

        public event LogicNewsEvent NewsEvent;

        public event LogicErrorEvent ErrorEvent;

        /// <summary>
        /// The property getters passed here call the abstract IndexFileName, InstalledFileName,
        /// IndexMapName and InstalledMapName during base construction. Subclass overrides therefore
        /// run before the subclass constructor body and must not depend on its fields.
        /// </summary>
        public LogicStateBase()
        {
            _modsControl = new ModsControl( GetIndexFile, GetInstallFile );
            _taskList = new cTaskList();

            //Added for Multiple Game Services
            _mapsControl = new MapsControl(GetMapsIndex, GetMapsInstall);
        }


        /// <summary>
        /// These four relays pass the remote file system's progress events to this object's
        /// subscribers with the original sender unchanged. The copy methods attach them, and the
        /// end handlers detach them once the list is drained.
        /// </summary>
        protected void ProgressCreationEventHandler(object sender, ProgressCreationEventArgs e)
        {
            if( OnProgressCreation != null )
            {
                OnProgressCreation( sender, e );
            }
        }

        protected void ProgressBeginEventHandler(object sender, ProgressBeginEventArgs e)
        {
            if( OnProgressBegin != null )
            {
                OnProgressBegin( sender, e );
            }
        }

        protected void ProgressEventHandler(object sender, ProgressEventArgs e)
        {
            if( OnProgress != null )
            {
                OnProgress( sender, e );
            }
        }

        protected void ProgressEndEventHandler(object sender, ProgressEndEventArgs e)
        {
            if( OnProgressEnd != null )
            {
                OnProgressEnd( sender, e );
            }
        }

        /// <summary>
        /// Logs the error, then clears the task list and points it back at the current directory. A
        /// pump that later gets an end event therefore finds an empty list and takes its completion
        /// branch.
        /// </summary>
        protected void ErrorEventHandler( object sender, RFSErrorArgs e )
        {
            LogMT.Instance.Send( "Fire Error Event called. " + e.ErrorMsg.ToString() + " by:" + sender.ToString(), "LogicStateBase" );
            ResetTaskList();
            if( ErrorEvent != null )
            {
                // Listeners get only the text after the first colon. For "Net: timeout" IndexOf
                // returns 3, so the text becomes " timeout". A message with no colon gives IndexOf
                // -1 and start 0, so the whole message is kept.
                ErrorEvent( sender, new LogicErrorEventArgs( e.ErrorMsg.Substring( e.ErrorMsg.IndexOf( ":" ) + 1 ) ) );
            }
        }

        protected void FireListEvent( LogicListEventArgs e )
        {
            LogMT.Instance.Send( "Fire update list Event called.", "LogicStateBase" );
            if( ListEvent != null )
            {
                ListEvent( this, e );
            }
        }

        protected void FireMapListEvent( LogicMapListEventArgs e )
        {
            LogMT.Instance.Send( "Fire update map list Event called.", "LogicStateBase" );
            if( MapListEvent != null )
            {
                MapListEvent( this, e );
            }
        }

        protected void FireImageEvent( LogicImageEventArgs e )
        {
            LogMT.Instance.Send( "Fire image Event called.", "LogicStateBase" );
            if( ImageEvent != null )
            {
                ImageEvent( this, e );
            }
        }

        protected void FireNewsEvent(LogicNewsEventArgs e)
        {
            LogMT.Instance.Send("Fire news event for URL: " + e.Url, "LogicStateBase");
            if (NewsEvent != null)
            {
                NewsEvent(this, e);
            }
        }



        /// <summary>
        /// Unlike the other Fire methods, the mod and map installed events are raised with the
        /// arguments only and no sender.
        /// </summary>
        protected void FireModInstalledEvent( ModInstalledEventArgs e )
        {
            LogMT.Instance.Send( "Fire mod installed Event called.", "LogicStateBase" );
            if( OnModInstalled != null )
            {
                OnModInstalled( e );
            }
        }

        /// <summary>
        /// Fire map installed event.
        /// </summary>
        protected void FireMapInstalledEvent(MapInstalledEventArgs e)
        {
            LogMT.Instance.Send("Fire map installed Event called.", "LogicStateBase");
            if (OnMapInstalled != null)
            {
                OnMapInstalled(e);
            }
        }

        //Added for multiple games
        public void NavigateToUrl( string url )
        {
			// Only an empty string is rejected here.
			if( url == "" )
			{
                throw new Exception( "No link found" );
			}

			// The URL is handed to the operating system to open with its default handler.
			Process p = new Process();
			ProcessStartInfo info = new ProcessStartInfo( url );
			p.StartInfo = info;
			p.Start();
        }

        #region SetUpMethods

        /// <summary>
        /// Under a ClickOnce network deployment this returns the deployment's version. Otherwise it
        /// returns the product version stored in the entry assembly's file.
        /// </summary>
        public string GetModToasterFileVersion()
        {
            string publishedVersion = "99.99.99.99";

            if ( ApplicationDeployment.IsNetworkDeployed )
            {
                ApplicationDeployment ad = ApplicationDeployment.CurrentDeployment;
                publishedVersion = ad.CurrentVersion.ToString();
            }
            else
            {
                // need the following to get the actual version attribute 
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo( Assembly.GetEntryAssembly().Location );
                publishedVersion = myFileVersionInfo.ProductVersion.ToString();
            }
            LogMT.Instance.Send( "GetModToasterFileVersion().PublishVersion: " + publishedVersion );
            return publishedVersion;
        }

        public string GetModToasterAppVersion()
        {
            string appVersion;
            System.Version myVersion = Assembly.GetEntryAssembly().GetName().Version;
            appVersion = myVersion.Major + "." + myVersion.Minor;
            LogMT.Instance.Send( "GetModToasterAppVersion().AppVersion: " + appVersion );
            return appVersion;
        }

        /// <summary>
        /// Raises ImageEvent with the banner for a mod, a null image when no banner can be read, or
        /// a false flag when the mod is not installed.
        /// </summary>
        public void SelectMod(string modName)
        {
            // Colons are stripped before any lookup, so "A:B" is handled as "AB".
            modName = modName.Replace(":", "");
            FileStream fs = null;

            // This one name is compared case-insensitively and takes its banner from the data
            // folder's banners subfolder, whether or not it is installed.
            if (modName.ToLower() == "c&c zero hour")
            {
                try
                {
                    string path = Settings.Instance.DataDirectory + "\\banners\\" + modName + ".jpg";
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    FireImageEvent(new LogicImageEventArgs(Image.FromStream(fs), true));
                    fs.Close();
                }
                catch
                {
                    if (fs != null) fs.Close();
                    //show no banner found image
                    FireImageEvent(new LogicImageEventArgs(null, true));
                }
                return;
            }

            // A mod that is not installed gets a null image with the second argument false. Every
            // other null image below passes true.
            if (!IsModInstalled(modName))
            {
                FireImageEvent(new LogicImageEventArgs(null, false));
                return;
            }

            LogErr.Instance.Assert(IsModInstalled(modName), "Mod passed to SelectMod is not installed.");

            string[] tempFiles = _modsControl.GetInstalledMod(modName).Files;

            //show banner if found
            foreach (string file in tempFiles)
            {
                // Only the first .jpg in the mod's file list is tried. If reading it fails, the
                // loop breaks and the game folder fallback below runs.
                if (file.EndsWith(".jpg"))
                {
                    try
                    {
                        fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        FireImageEvent(new LogicImageEventArgs(Image.FromStream(fs), true));
                        fs.Close();
                    }
                    catch
                    {
                        if (fs != null) fs.Close();
                        break;
                    }
                    return;
                }
            }

            //if a banner was not found
            try
            {
                // Fallback banner named after the mod in the game folder. It is added to the mod's
                // file list and the list is saved through Export, so later calls find it in the
                // loop above. If this file is also missing, no image event is raised.
                if (File.Exists(GameDir + "\\" + modName + ".jpg"))
                {
                    _modsControl.GetInstalledMod(modName).AddFile(GameDir + "\\" + modName + ".jpg");
                    _modsControl.Export();
                    fs = new FileStream(GameDir + "\\" + modName + ".jpg", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    FireImageEvent(new LogicImageEventArgs(Image.FromStream(fs), true));
                    fs.Close();
                    return;
                }
            }
            catch
            {
                if (fs != null) fs.Close();
                FireImageEvent(new LogicImageEventArgs(null, true));
            }
        }

        /// <summary>
        /// Asks the mods control directly, unlike SelectMod, which goes through the subclass's
        /// IsModInstalled.
        /// </summary>
        public bool IsModExist( string modName )
        {
            if( _modsControl.IsModInstalled( modName ) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if the specified map is installed.
        /// </summary>
        /// <param name="mapName">The map's name.</param>
        /// <returns>True if the specified map is installed.</returns>
        public bool IsMapExist( string mapName )
        {
            if( _mapsControl.IsMapInstalled( mapName ) )
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        #endregion

        #region XmlIndex
        /// <summary>
        /// Passes through the mods control's flag for the index file; this class only exposes it.
        /// </summary>
        public bool IndexFileNew
        {
            get
            {
                return _modsControl.IndexFileNew;
            }
        }

        public string GetModDisplayName(string modZipName)
        {
            return _modsControl.GetModDisplayName( modZipName );
        }

        public string GetModZipName(string displayName)
        {
            return _modsControl.GetZipFileName( displayName );
        }

        #endregion

        #region Copying to/from

        /// <summary>
        /// Like CopyFromFtp, but it seeds from the installed map node and wires
        /// DownloadMapEndEventHandler as the pump. Note that it starts the first transfer by
        /// calling DownloadEndEventHandler.
        /// </summary>
        protected void CopyMapFromFtp()
        {
            _rfs = new RemoteFtpFileSystem( Settings.Instance.RemoteDirectory, Settings.Instance.FtpUserName, Settings.Instance.FtpPassword, _retries );
            // Clears any abort left by AbortDownload on an earlier operation's object.
            _rfs.Terminate = false;
            _rfs.NotifyErrorEvent += new RFSErrorEvent( ErrorEventHandler );
            _rfs.OnProgress += new ProgressEvent( ProgressEventHandler );
            _rfs.OnProgressBegin += new ProgressBeginEvent( ProgressBeginEventHandler );
            _rfs.OnProgressCreation += new ProgressCreationEvent( ProgressCreationEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
            // Multicast handlers run in the order they were attached. Listeners therefore see each
            // end event through ProgressEndEventHandler before the pump handler starts the next
            // transfer.
            _rfs.OnProgressEnd += new ProgressEndEvent( DownloadMapEndEventHandler );

            for( int i = 0; i < _installedMapNode.Files.Length; i++ )
            {
                _taskList.TaskList.Add( _installedMapNode.Files[ i ] );
            }

            _taskList.ProgressType = ProgressTypeEnum.Download;
            DownloadEndEventHandler( null, null );
        }

        /// <summary>
        /// Downloads every file of _installedNode into the task list's target directory. When the
        /// list drains, DownloadEndEventHandler hands the resulting zip to Import. The caller sets
        /// TargetDirectory and Resume beforehand.
        /// </summary>
        protected void CopyFromFtp()
        {
            _rfs = new RemoteFtpFileSystem( Settings.Instance.RemoteDirectory, Settings.Instance.FtpUserName, Settings.Instance.FtpPassword, _retries );
            _rfs.Terminate = false;
            _rfs.NotifyErrorEvent += new RFSErrorEvent( ErrorEventHandler );
            _rfs.OnProgress += new ProgressEvent( ProgressEventHandler );
            _rfs.OnProgressBegin += new ProgressBeginEvent( ProgressBeginEventHandler );
            _rfs.OnProgressCreation += new ProgressCreationEvent( ProgressCreationEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( DownloadEndEventHandler );

            // seed the list
            for( int i = 0; i < _installedNode.Files.Length; i++ )
            {
                _taskList.TaskList.Add( _installedNode.Files[ i ] );
            }

            _taskList.ProgressType = ProgressTypeEnum.Download;
            // With null arguments the pump skips its guards and starts the first transfer.
            DownloadEndEventHandler( null, null );
        }

        /// <summary>
        /// Downloads the game's mod index, the game file list and the map index into the data
        /// folder. When all three arrive, both the mods and maps controls reload from them.
        /// </summary>
        public void CheckForUpdates( bool silentMode )
        {
            // Unlike the other copy methods, this one clears the queue before seeding, so a fresh
            // check never inherits old paths.
            _taskList.TaskList.Clear();

            _taskList.TaskList.Add( GameFTPFolder + IndexFileName );
            _taskList.TaskList.Add(GameFTPFolder + _gameFileList);
            _taskList.TaskList.Add(GameFTPFolder + IndexMapName);
            _taskList.TargetDirectory = Settings.Instance.DataDirectory;
            _taskList.ProgressType = ProgressTypeEnum.CheckForUpdates;

            _rfs = new RemoteFtpFileSystem( Settings.Instance.RemoteDirectory, Settings.Instance.FtpUserName, Settings.Instance.FtpPassword, _retries );

            // Silent mode attaches no error or progress relays, so listeners see only the final
            // end events of the check.
            if( silentMode )
            {
                _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd += new ProgressEndEvent( SilentCheckForUpdatesEndEventHandler );
                SilentCheckForUpdatesEndEventHandler( this, null );
            }
            else
            {
                _rfs.NotifyErrorEvent += new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress += new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin += new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation += new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd += new ProgressEndEvent( CheckForUpdatesEndEventHandler );
                CheckForUpdatesEndEventHandler( this, null );
            }
        }

        /// <summary>
        /// Extracts the mod's files from the given zip through ImportEndEventHandler. Progress type
        /// Import is set before the first call because the completion event reports it.
        /// </summary>
        protected void CopyFromZip( string zipFileName )
        {
            _rfs = new RemoteZipFileSystem( zipFileName );
            _rfs.Terminate = false;
            _rfs.NotifyErrorEvent += new RFSErrorEvent( ErrorEventHandler );
            _rfs.OnProgress += new ProgressEvent( ProgressEventHandler );
            _rfs.OnProgressBegin += new ProgressBeginEvent( ProgressBeginEventHandler );
            _rfs.OnProgressCreation += new ProgressCreationEvent( ProgressCreationEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ImportEndEventHandler );

            // seed the list
            for( int i = 0; i < _installedNode.Files.Length; i++ )
            {
                _taskList.TaskList.Add( _installedNode.Files[ i ] );
            }

            _taskList.ProgressType = ProgressTypeEnum.Import;
            // The catch covers only this first, direct call. It removes the partly installed mod,
            // reports the failure and refreshes.
            try
            {
                ImportEndEventHandler( this, null );
            }
            catch
            {
                RemoveMod( _installedNode.Name );
                ErrorEventHandler( this, new RFSErrorArgs( "Failed to import mod from zip file!", "zipFileName" ) );
                Refresh();
            }
        }

        /// <summary>
        /// The map version of CopyFromZip. It extracts into the task list's target directory
        /// instead of each file's own folder.
        /// </summary>
        protected void CopyMapFromZip(string zipFileName)
        {
            _rfs = new RemoteZipFileSystem(zipFileName);
            _rfs.Terminate = false;
            _rfs.NotifyErrorEvent += new RFSErrorEvent(ErrorEventHandler);
            _rfs.OnProgress += new ProgressEvent(ProgressEventHandler);
            _rfs.OnProgressBegin += new ProgressBeginEvent(ProgressBeginEventHandler);
            _rfs.OnProgressCreation += new ProgressCreationEvent(ProgressCreationEventHandler);
            _rfs.OnProgressEnd += new ProgressEndEvent(ProgressEndEventHandler);
            _rfs.OnProgressEnd += new ProgressEndEvent( ImportMapEndEventHandler );

            // seed the list
            for( int i = 0; i < _installedMapNode.Files.Length; i++ )
            {
                _taskList.TaskList.Add( _installedMapNode.Files[i] );
            }

            _taskList.ProgressType = ProgressTypeEnum.Import;
            try
            {
                ImportMapEndEventHandler( this, null );
            }
            catch
            {
                RemoveMap( _installedMapNode.Name );
                ErrorEventHandler( this, new RFSErrorArgs( "Failed to import map from zip file!", "zipFileName" ) );
                Refresh();
            }
        }

        /// <summary>
        /// Packs the mod's files into &lt;target directory&gt;\&lt;mod name&gt;.zip. For a target
        /// of "out" and a mod named "Foo", that is "out\Foo.zip".
        /// </summary>
        protected void CopyToZip()
        {
            _taskList.TaskList.Clear();
            _rfs = new RemoteZipFileSystem( _taskList.TargetDirectory + "\\" + _installedNode.Name + ".zip" );
            _rfs.Terminate = false;
            _rfs.NotifyErrorEvent += new RFSErrorEvent( ErrorEventHandler );
            _rfs.OnProgress += new ProgressEvent( ProgressEventHandler );
            _rfs.OnProgressBegin += new ProgressBeginEvent( ProgressBeginEventHandler );
            _rfs.OnProgressCreation += new ProgressCreationEvent( ProgressCreationEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ProgressEndEventHandler );
            _rfs.OnProgressEnd += new ProgressEndEvent( ExportEndEventHandler );

            // seed the list
            for( int i = 0; i < _installedNode.Files.Length; i++ )
            {
                _taskList.TaskList.Add( _installedNode.Files[ i ] );
            }

            _taskList.ProgressType = ProgressTypeEnum.Export;
            ExportEndEventHandler( this, null );
        }

        /// <summary>
        /// Only raises the Terminate flag on the current remote file system. How the transfer in
        /// progress reacts is up to that object.
        /// </summary>
        public void AbortDownload()
        {
            if( _rfs != null )
            {
                _rfs.Terminate = true;
            }
        }

        #endregion

        #region Accessors

        /// <summary>
        /// The data folder joined with the relocation folder name. For a data folder "D" this gives
        /// "D\relocated".
        /// </summary>
        public string FileRelocationFolder
        {
            get
            {
                return Settings.Instance.DataDirectory + "\\" + _relocationDir;
            }
        }

        /// <summary>
        /// Full path of the downloaded mod index in the data folder. The constructor passes it to
        /// ModsControl.
        /// </summary>
        protected string GetIndexFile
        {
            get
            {
                return Settings.Instance.DataDirectory + "\\" + IndexFileName;
            }
        }

        protected string GetInstallFile
        {
            get
            {
                return Settings.Instance.DataDirectory + "\\" + InstalledFileName;
            }
        }

        //Added for Multiple Games - full path to xml index file 
        protected string GetMapsIndex
        {
            get
            {
                return Settings.Instance.DataDirectory + "\\" + IndexMapName;
            }
        }

        //Added for Multiple Games - full path to xml install file
        protected string GetMapsInstall
        {
            get
            {
                return Settings.Instance.DataDirectory + "\\" + InstalledMapName;
            }
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Deletes dirPath's subdirectory trees, then deletes dirPath itself only if it holds no
        /// files of its own. A folder with files keeps those files and stays.
        /// </summary>
        protected void DeleteDirectory(string dirPath)
        {
            //remove subdirectories and contents
            string[] tempDirs = Directory.GetDirectories(dirPath);
            foreach (string dir in tempDirs)
            {
                // Recurses first into subfolders that have subfolders of their own. The
                // Directory.Delete with recursion below then removes whatever that call left
                // behind.
                if (Directory.GetDirectories(dir).Length != 0)
                {
                    DeleteDirectory(dir);
                }
                try
                {
                    // The recursive call above may already have removed it.
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
                }
                catch
                {
                    // A failed delete is reported through ErrorEventHandler, which also resets the
                    // shared task list.
                    ErrorEventHandler(this, new RFSErrorArgs("Failed to delete " + dir, dir));
                }
            }

            //remove this directory if it is empty
            string[] tempFiles = Directory.GetFiles(dirPath);
            if (tempFiles.Length == 0)
            {
                Directory.Delete(dirPath, true);
            }
        }

        /// <summary>
        /// Empties the queue and points its target back at the current directory. ErrorEventHandler
        /// calls it on every error.
        /// </summary>
        protected void ResetTaskList()
        {
            _taskList.TaskList.Clear();
            _taskList.TargetDirectory = Settings.Instance.CurrentDirectory;
        }

        /// <summary>
        /// Opens &lt;mod name&gt;.pdf from the game folder with the system's default handler. Both
        /// a missing file and a failed launch are reported through ErrorEventHandler.
        /// </summary>
        public void ViewModManual(string modName)
        {
            string path = GameDir + "\\" + modName + ".pdf";
            if (File.Exists(path))
            {
                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo(path);
                p.StartInfo = info;

                try
                {
                    p.Start();
                }
                catch
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Failed to run manual for " + modName, " "));
                }
            }
            else
            {
                ErrorEventHandler(this, new RFSErrorArgs(modName + ".pdf not found!", " "));
            }
        }

        /// <summary>
        /// Reads the game file list from the current directory, not the data folder. It copies the
        /// list beside itself with a .txt extension, overwriting any earlier copy, and opens that
        /// copy in Notepad.
        /// </summary>
        public void ViewCCZHFilesList()
        {
            string path = Settings.Instance.CurrentDirectory + "\\" + _gameFileList;
            if (File.Exists(path))
            {
                File.Copy(path, path.Replace(".lst", ".txt"), true);

                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo("notepad.exe", path.Replace(".lst", ".txt"));
                p.StartInfo = info;

                try
                {
                    p.Start();
                }
                catch
                {
                    ErrorEventHandler(this, new RFSErrorArgs("Failed to open  " + path + "!", " "));
                }
            }
            else
            {
                ErrorEventHandler(this, new RFSErrorArgs(path + " not found!", " "));
            }
        }

        public void ViewRelocatedFilesList()
        {
        }

        #endregion


        #region Background Event Handlers

        /// <summary>
        /// Import pump. Each Idle end event pops the next path and extracts it from the zip. When
        /// the list drains, it records the mod as installed, renames suffixes and deletes the
        /// downloaded zip.
        /// </summary>
        protected void ImportEndEventHandler( object sender, ProgressEndEventArgs e )
        {
            // Only Idle end events advance the pump; all other end states are ignored.
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if( sender != null )
            {
                LogMT.Instance.Send( "FireProgressFromRFSEndEvent called by: " + sender.ToString(), "LogicBase" );
            }

            // A failed file clears the queue, deletes that file's ".swp" under the game folder and
            // ends with an empty file name.
            if ( e != null && e.Success == false )
            {
                // error source is within rfs directory, so don't call error event
                _taskList.TaskList.Clear();
                File.Delete( GameDir + e.FileName + ".swp" );
                OnLogicProgressEnd.Invoke(this, new LogicProgressEventArgs(_taskList.ProgressType, "", true));
                return;
            }

            if( _taskList.TaskList.Count == 0 )
            {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method, so these lines detach the handlers the copy method attached.
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ImportEndEventHandler );

                try
                {
                    // File names are lower-cased before NotifyModDownload records the install. If
                    // recording throws, the error is reported and the progress still ends, with
                    // ChangeSuffix run on both paths.
                    _installedNode.FilesToLower();
                    _modsControl.NotifyModDownload( _installedNode );
                }
                catch( Exception except )
                {
                    ErrorEventHandler( this, new RFSErrorArgs( except.Message, _installedNode.Files[ 0 ] ) );
                    OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
                    ChangeSuffix();
                    return;
                }

                // The success end event carries the mod's first file path, and Files[0] must
                // exist. Each of the three index lines here needs at least one file.
                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, _installedNode.Files[ 0 ], true ) );
                ChangeSuffix();

                try
                {
                    // The zip lives in the game folder under the name the mods control maps to
                    // this mod. A failed delete is only reported.
                    string zipFile = GameDir + _modsControl.GetZipFileName(_installedNode.Name);
                    File.Delete( zipFile );
                }
                catch ( Exception )
                {
                    ErrorEventHandler( this, new RFSErrorArgs( "Unable to delete " + _modsControl.GetZipFileName(_installedNode.Name), _modsControl.GetZipFileName(_installedNode.Name) ) );
                }
                return;
            }
            string zipFilePath = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );
            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }

            // Each path is split at its last backslash into a file name and its folder with the
            // trailing backslash. "maps\a\b.big" becomes "b.big" and "maps\a\", so the file is
            // extracted back to its recorded folder.
            _rfs.CopyFromRFS( zipFilePath.Substring( zipFilePath.LastIndexOf( "\\" ) + 1 ),
                              zipFilePath.Substring( 0, zipFilePath.LastIndexOf( "\\" ) + 1 ),
                                                                    _taskList.Resume );
        }

        /// <summary>
        /// Map import pump. It follows ImportEndEventHandler, but uses the maps folder and the maps
        /// control and runs no ChangeSuffix.
        /// </summary>
        protected void ImportMapEndEventHandler( object sender, ProgressEndEventArgs e )
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if( sender != null )
            {
                LogMT.Instance.Send( "FireProgressFromRFSEndEvent called by: " + sender.ToString(), "LogicBase" );
            }

            if( e != null && e.Success == false )
            {
                // error source is within rfs directory, so don't call error event
                _taskList.TaskList.Clear();
                File.Delete( MapsDir + e.FileName + ".swp" );
                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
                return;
            }

            if( _taskList.TaskList.Count == 0 )
            {
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ImportMapEndEventHandler );

                try
                {
                    _installedMapNode.FilesToLower();
                    _mapsControl.NotifyMapDownload( _installedMapNode );
                }
                catch( Exception except )
                {
                    ErrorEventHandler( this, new RFSErrorArgs( except.Message, _installedMapNode.Files[ 0 ] ) );
                    OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
                    return;
                }

                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, _installedMapNode.Files[ 0 ], true ) );

                // delete the zip file
                try
                {
                    string zipFile = MapsDir + _mapsControl.GetZipFileName(_installedMapNode.Name);
                    File.Delete( zipFile );
                }
                catch( Exception )
                {
                    ErrorEventHandler( this, new RFSErrorArgs( "Unable to delete " + _mapsControl.GetZipFileName( _installedMapNode.Name ), _mapsControl.GetZipFileName( _installedMapNode.Name ) ) );
                }
                return;
            }
            string zipFilePath = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );
            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }

            // Unlike the mod pump, every map file goes to the single target directory, whatever
            // folder its path names.
            _rfs.CopyFromRFS( zipFilePath.Substring( zipFilePath.LastIndexOf( "\\" ) + 1 ),
                              _taskList.TargetDirectory,
                                                                    _taskList.Resume );
        }

        /// <summary>
        /// Export pump. It pops each path and writes it into the zip, then ends the progress once
        /// the list is empty.
        /// </summary>
        protected void  ExportEndEventHandler( object sender, ProgressEndEventArgs e )
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if( _taskList.TaskList.Count == 0 )
            {
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ExportEndEventHandler );
                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );

                return;
            }
            string zipFilePath = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );
            // LastFile is set true just before the final file is written, so the zip file system
            // knows this call is the last one.
            if( _taskList.TaskList.Count == 0 )
            {
                _rfs.LastFile = true;
            }
            else
            {
                _rfs.LastFile = false;
            }
            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }
            _rfs.CopyToRFS( zipFilePath );
        }

        /// <summary>
        /// Map download pump. On failure it clears the queue and ends with the failed file's ".swp"
        /// path under the game folder and a false flag.
        /// </summary>
        protected void DownloadMapEndEventHandler(object sender, ProgressEndEventArgs e)
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if ( e != null && e.Success == false )
            {
                _taskList.TaskList.Clear();
                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, GameDir + e.FileName + ".swp", false ) );
                return;
            }

            if ( _taskList.TaskList.Count == 0 )
            {
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( DownloadMapEndEventHandler );

                // Once all files are downloaded, the zip in the target directory is handed to
                // ImportMap. The metrics entry below is logged whenever the list drains this way.
                if ( e.Success == true )
                {
                    ImportMap( _taskList.TargetDirectory + "\\" + _mapsControl.GetZipFileName( _installedMapNode.Name ), _installedMapNode.Name );
                }

                Metrics.Instance.AddLogEntry( "The map " + _installedMapNode.Name + " downloaded and installed ", _installedMapNode.Name, "Download" );
                return;
            }
            string fileName = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );

            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }

            // Resume comes from the task list, so the caller decides whether a partial download
            // continues.
            _rfs.CopyFromRFS( fileName, _taskList.TargetDirectory, _taskList.Resume );
        }

        /// <summary>
        /// Mod download pump. Each Idle end pops the next remote file into the target directory.
        /// When the list drains after success, Import receives the zip at &lt;target
        /// directory&gt;\&lt;zip name&gt;.
        /// </summary>
        protected void DownloadEndEventHandler( object sender, ProgressEndEventArgs e )
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if ( e != null && e.Success == false )
            {
                _taskList.TaskList.Clear();
                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, GameDir + e.FileName + ".swp", false ) );
                return;
            }

            if ( _taskList.TaskList.Count == 0 )
            {
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( DownloadEndEventHandler );

                if ( e.Success == true )
                {
                    Import( _taskList.TargetDirectory + "\\" + _modsControl.GetZipFileName( _installedNode.Name ), _installedNode.Name );
                }

                Metrics.Instance.AddLogEntry( "The mod " + _installedNode.Name + " downloaded and installed ", _installedNode.Name, "Download" );
                return;
            }
            string fileName = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );

            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }

            _rfs.CopyFromRFS( fileName, _taskList.TargetDirectory, _taskList.Resume );
        }


        /// <summary>
        /// Pump for a visible update check. When the three downloads finish, it reports metrics,
        /// detaches its handlers, reloads both the mods and maps controls from the new files and
        /// ends the progress.
        /// </summary>
        protected void CheckForUpdatesEndEventHandler( object sender, ProgressEndEventArgs e )
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if( _taskList.TaskList.Count == 0 )
            {
                Metrics.Instance.ReportMetrics();
                _rfs.NotifyErrorEvent -= new RFSErrorEvent( ErrorEventHandler );
                _rfs.OnProgress -= new ProgressEvent( ProgressEventHandler );
                _rfs.OnProgressBegin -= new ProgressBeginEvent( ProgressBeginEventHandler );
                _rfs.OnProgressCreation -= new ProgressCreationEvent( ProgressCreationEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( CheckForUpdatesEndEventHandler );
                _modsControl.Import();

                //for multiple games
                _mapsControl.Import();

                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
                return;
            }
            string fileName = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );

            if( OnLogicProgressBegin != null )
            {
                OnLogicProgressBegin.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );
            }

            // The resume flag is always false here, so each index file is fetched whole.
            _rfs.CopyFromRFS( fileName, _taskList.TargetDirectory, false );
        }

        /// <summary>
        /// Silent check pump. It raises no begin event per file and detaches only the two end
        /// handlers that silent mode attached.
        /// </summary>
        protected void SilentCheckForUpdatesEndEventHandler(object sender, ProgressEndEventArgs e)
        {
            if( e != null && e.ProgressEndEnum != ProgressEndEnum.Idle ) return;

            if( _taskList.TaskList.Count == 0 )
            {
                Metrics.Instance.ReportMetrics();
                _rfs.OnProgressEnd -= new ProgressEndEvent( ProgressEndEventHandler );
                _rfs.OnProgressEnd -= new ProgressEndEvent( SilentCheckForUpdatesEndEventHandler );
                _modsControl.Import();

                //for multiple games
                _mapsControl.Import();

                OnLogicProgressEnd.Invoke( this, new LogicProgressEventArgs( _taskList.ProgressType, "", true ) );

                return;
            }
            string fileName = (string)_taskList.TaskList[ 0 ];
            _taskList.TaskList.RemoveAt( 0 );

            _rfs.CopyFromRFS( fileName, _taskList.TargetDirectory, false );
        }

        #endregion 

        /// <summary>
        /// Opens the fixed news page through NavigateToUrl.
        /// </summary>
        public void ShowNews()
        {
            NavigateToUrl("http://www.modsite.example/toasternews.html");
        }

        /// <summary>
        /// Overridable hooks. The defaults do nothing, and CheckGameDir reports false until a
        /// subclass overrides it.
        /// </summary>
        public virtual void GetGameConfig(string url)
        {
        }

        public virtual bool CheckGameDir()
        {
            return false;
        }

        public virtual void RestoreGameDir()
        {
        }

        public virtual void PrintList()
        {
        }

        public virtual void ShowCleanedList()
        {
        }
    }
}
