/*
 * Provides one shared settings object per process. Its first creation reads the install and
 * shared-data paths from HKLM registry keys and starts with empty FTP credentials. LoadSettings
 * then replaces those credentials from an XML file, and SaveSettings writes them out. The
 * FtpUserName, FtpPassword and RemoteDirectory properties read and write the held FTPSettings
 * directly.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Win32;
using VelraNo;

namespace MTEnvironment {
    public class Settings {
        private string _settingsFile;
        private string _currentDirectory;
        private FTPSettings _ftpSettings;
        private string _dataDirectory;
        /// <summary>
        /// Backs the lazily created instance; the first read of Instance runs the private
        /// constructor and its registry lookups, and later reads reuse that object.
        /// </summary>
        private static Settings _settings;
        public static Settings Instance {
            get {
                if (_settings == null) {
                    _settings = new Settings();
                }
                return _settings;
            }
        }
        /// <summary>
        /// Gets the user data leaf name of Zero Hour
        /// </summary>
        public string GetUserDataLeafName() {
            // Throws when the key is missing; if the key exists but lacks the value, GetValue
            // returns null and so does this method.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Electronic Arts\EA Games\Command and Conquer Generals Zero Hour");
            if (key == null) {
                throw new Exception("GetUserDataLeaf: Zero Hour not installed");
            }
            using (key) {
                return (string)key.GetValue("UserDataLeafName");
            }
        }

        /// <summary>
        /// Gets the path where the game is installed to
        /// </summary>
        public string GetGamePath() {
            // When the first key exists it wins and its folder value gets a trailing backslash;
            // otherwise the second key's InstallPath is returned as stored, with no backslash
            // added.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Electronic Arts\EA Games\Command and Conquer The First Decade");

            if (key == null) {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Electronic Arts\EA Games\Command and Conquer Generals Zero Hour");
                if (key == null) {
                    throw new Exception("Zero Hour not installed");
                }
                using (key) {
                    return (string)key.GetValue("InstallPath");
                }
            }
            using (key) {
                // If zh_folder is missing, null concatenated with the backslash yields a lone
                // backslash rather than null.
                return (string)key.GetValue("zh_folder") + @"\";
            }

        }

        /// <summary>
        /// Returns the path where ModToaster2 is installed
        /// </summary>
        public string GetMtPath() {
            // The exception for a missing key is caught at once, logged through LogMT and turned
            // into an empty string, so callers see empty instead of an error; a missing value
            // still returns null.
            try {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brivivia\ModToaster25");
                if (key == null) {
                    throw new Exception("ModToaster 2 is not installed properly please reinstall the application");
                }
                using (key) {
                    return (string)key.GetValue("InstallPath");
                }
            } catch (Exception) {
                LogMT.Instance.Send("MTEnvironment.GetMTPath - MT25 not installed");
                return string.Empty;
            }
        }

        private string GetDataPath() {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brivivia\ModToaster25");
                if (key == null)
                {
                    throw new Exception("ModToaster 2 is not installed properly please reinstall the application");
                }
                using (key) {
                    return (string) key.GetValue("SharedData");
                }
            } catch (Exception)
            {
                LogMT.Instance.Send("MTEnvironment.GetDataPath - MT25 not installed");
                return string.Empty;
            }
        }

        /// <summary>
        /// Paths are read only here, once per process, so later registry changes are not seen; FTP
        /// values stay empty until LoadSettings succeeds.
        /// </summary>
        private Settings()
        {
            _ftpSettings = new FTPSettings();

            _currentDirectory = GetMtPath();
            _dataDirectory = GetDataPath();
        }
        /// <summary>
        /// Save the settings to a file
        /// </summary>
        /// <param name="filePath"></param>
        public void SaveSettings(string filePath) {
            // filePath is used exactly as given, unlike LoadSettings, which resolves it against
            // CurrentDirectory; an existing file is deleted before the new one is created.
            _settingsFile = filePath;
            if (System.IO.File.Exists(_settingsFile)) {
                try {
                    System.IO.File.Delete(_settingsFile);
                } catch (Exception) {
                    // A file that cannot be replaced is an error for the caller, not a silent skip.
                    throw;
                }
            }
            // DataContractSerializer writes FTPSettings through its ISerializable members, so the
            // file holds the encrypted entries rather than plain strings.
            DataContractSerializer serializer = new DataContractSerializer(typeof(FTPSettings));
            using (System.IO.Stream stream = new System.IO.FileStream(_settingsFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
                serializer.WriteObject(stream, _ftpSettings);
            }
        }
        /// <summary>
        /// Load the setting from a file
        /// </summary>
        /// <param name="filePath"></param>
        public void LoadSettings(string filePath) {
            // Path.Combine returns filePath itself when it is rooted, so only a relative name is
            // resolved against CurrentDirectory.
            _settingsFile = System.IO.Path.Combine(_currentDirectory, filePath);
            if (!System.IO.File.Exists(_settingsFile)) {
                throw new Exception("File: " + _settingsFile + " does not exist");
            }
            try {
                DataContractSerializer serializer = new DataContractSerializer(typeof(FTPSettings));
                using (System.IO.Stream stream = new System.IO.FileStream(_settingsFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
                    _ftpSettings = (FTPSettings)serializer.ReadObject(stream);
                }
            } catch (Exception) {
                // Any read or decrypt failure rewrites the file from the in-memory FTP values, so
                // an unreadable file is replaced rather than reported.
                this.SaveSettings(_settingsFile);
            }
        }

        /// <summary>
        /// RemoteDirectory reads and writes the Server value of the held FTPSettings.
        /// </summary>
        public string RemoteDirectory {
            get {
                return _ftpSettings.Server;
            } set {
                _ftpSettings.Server  = value;
            }
        }

        public string FtpPassword {
            get {
                return _ftpSettings.Password;
            } set {
                _ftpSettings.Password = value;
            }
        }

        public string FtpUserName {
            get {
                return _ftpSettings.UserName;
            } set {
                _ftpSettings.UserName = value;
            }
        }

        public string CurrentDirectory {
            get {
                return _currentDirectory;
            }
        }

        public string DataDirectory {
            get {
                return _dataDirectory;
            }
        }
    }

}
