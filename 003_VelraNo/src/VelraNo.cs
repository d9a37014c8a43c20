/*
 * Sets up CodeSite logging for the application and offers three category loggers on top of it. The
 * static constructor of BelnoZaLogger builds one destination with the viewer off and both file and
 * HTTP output on, then makes it CodeSiteManager's default. LogErr, LogMT and LogInfo each hold a
 * single instance. LogMT and LogInfo read the Loggers flags once, when that instance is built on
 * first use, so Loggers must be set before either Instance is first touched.
 */
using System;
using System.Text;
using Microsoft.CSharp;
using Raize.CodeSiteLogging;
using Microsoft.Win32;

namespace VelraNo
{
    public class LogMsgType : CodeSiteMsgType
    {
        public LogMsgType() : base() {} 
    }

    public class BelnoZaLogger : CodeSiteLogger
    {
        protected BelnoZaLogger() { }
        /// <summary>
        /// Runs once, before any subclass instance is built or a static member is used. This puts
        /// the default destination in place ahead of the first message.
        /// </summary>
        static BelnoZaLogger()
        {
            CodeSiteDestination cs = new CodeSiteDestination();
            // Disable GUI CodeSite Viewer
            cs.Viewer.Active = false;
            // Enable file logging
            cs.LogFile.FileName = "BelnozaLog.csl";
            cs.LogFile.FilePath = "$(AppExeDir)";
            cs.LogFile.Active = true;

            // Enable sending log messages via HTTP
            cs.HTTP.Active = true;
            cs.HTTP.URL = "http://logs.example/LogDest/CSIsapiDispatcher.dll";

            CodeSiteManager.DefaultDestination = cs;
                // Send to both file and/or HTTP
            
        }

        /// <summary>
        /// Acts on whatever destination is the default at call time, which need not be the one
        /// built above.
        /// </summary>
        public static void TurnOffViewer()
        {
            CodeSiteDestination cs = CodeSiteManager.DefaultDestination;
            cs.Viewer.Active = false;
        }

        /// <summary>
        /// One lock guards both static properties, so a thread reading them sees the latest value
        /// written by another thread.
        /// </summary>
        private static readonly object padLock = new Object();

        #region // Toss An Exception at the BelnoZa
        private static ThrowAnException tossYourCookies;
        public static ThrowAnException TossYourCookies
        {
            get
            {
                ThrowAnException tmp;
                lock (padLock)
                {
                    tmp = tossYourCookies;
                }
                return tmp;
            }
            set
            {
                lock (padLock)
                {
                    tossYourCookies = value;
                }
            }
        }
        #endregion

        #region // Turn On individual Log writers
        /// <summary>
        /// Read only while LogMT or LogInfo build their instance, so a later change leaves their
        /// Enabled as it was.
        /// </summary>
        private static TurnOnLoggers loggers;
        public static TurnOnLoggers Loggers
        {
            get
            {
                TurnOnLoggers tmp;
                lock (padLock)
                {
                    tmp = loggers;
                }
                return tmp;
            }
            set
            {
                lock (padLock)
                {
                    loggers = value;
                }
            }
        }
        #endregion
        /// <summary>
        /// Opens the key read-only. If the key is absent, an Error message naming the path is sent
        /// instead of a dump. SendRegistry catches its own exceptions, so both Close calls are
        /// reached.
        /// </summary>
        public void SendBelnoZaRegistry()
        {
            // Opens the local user hive.
            RegistryKey hkcu = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Default);
            string KeyStr = @"Software\BelnoZa";
            RegistryKey regkey = hkcu.OpenSubKey(KeyStr); 
            if (regkey != null) 
            {
                SendRegistry(regkey);
                regkey.Close();
            }
            else
                Send(CodeSiteMsgType.Error, "Registry Key: " + KeyStr + " is missing");
            hkcu.Close();
        }

        /// <summary>
        /// Builds a header holding the key's full name in brackets, then one "name, value" line per
        /// value. After that it writes each direct subkey's name and values, without walking deeper
        /// subkeys. For example, Path=C:\x plus subkey Mods holding Count=3 gives
        /// [HKEY_CURRENT_USER\Software\BelnoZa], Path, C:\x, [Mods], Count, 3, one per line. A null
        /// key sends nothing.
        /// </summary>
        public void SendRegistry(Microsoft.Win32.RegistryKey KeyToLog)
        {
            int initialStringBufferCapacity = 100; // bytes
            StringBuilder RegOutput = new StringBuilder(string.Empty, initialStringBufferCapacity);
            try
            {
                if (KeyToLog != null)
                {
                    RegOutput.Append("[" + KeyToLog.ToString() + "]\r\n");
                    string Value;
                    foreach (string ValueName in KeyToLog.GetValueNames())
                    {
                        Value = KeyToLog.GetValue(ValueName).ToString();
                        RegOutput.Append(ValueName + ", " + Value + "\r\n");
                    }
                    foreach (string SubKeyName in KeyToLog.GetSubKeyNames())
                    {
                        RegOutput.Append("[" + SubKeyName + "]\r\n");
                        RegistryKey subKey = KeyToLog.OpenSubKey(SubKeyName);
                        using (subKey)
                        {
                            foreach (string ValueName in subKey.GetValueNames())
                            {
                                string subValue = subKey.GetValue(ValueName).ToString();
                                RegOutput.Append(ValueName + ", " + subValue + "\r\n");
                            }
                        }
                    }
                    SendMsgDetails(CodeSiteMsgType.Registry, "Registry Key ", RegOutput, String.Empty);
                }
            }
            catch (Exception e)
            {
                // Any exception while reading ends the dump and is logged here, so no registry
                // message goes out and the partial text is dropped.
                SendException(e);
            }
        }

        /// <summary>
        /// Sends system info, memory status and the registry dump, in that order, all under this
        /// logger's category.
        /// </summary>
        public void JustTheFacts()
        {
            SendSystemInfo();
            SendMemoryStatus();
            SendBelnoZaRegistry();
        }
    }
    /// <summary>
    /// Values combine as bits: 3 enables both LogMT and LogInfo, and 0 leaves both off.
    /// </summary>
    [Flags]
    public enum TurnOnLoggers
    {
        None = 0, LogMT = 1, LogInfo = 2,
    }
    public enum ThrowAnException
    {
        None = 0, UI, Download, MTUpgrade, CleanGame, ModMover
    }
    public sealed class LogErr : BelnoZaLogger
    {
        static readonly LogErr instance;

        static LogErr()
        {
            instance = new LogErr();
        }

        private LogErr()
        {
            Category = "Err";
        }

        public static LogErr Instance
        {
            get
            {
                return instance;
            }
        }
    }

    public sealed class LogMT : BelnoZaLogger
    {
        static readonly LogMT instance;

        static LogMT()
        {
            instance = new LogMT();
        }

        /// <summary>
        /// Starts disabled and turns on only if the LogMT bit is set now. For example, Loggers =
        /// LogInfo leaves it off.
        /// </summary>
        private LogMT()
        {
            Category = "MT";
            Enabled = false;
            if ((Loggers & TurnOnLoggers.LogMT) == TurnOnLoggers.LogMT )
                Enabled = true;
        }

        public static LogMT Instance
        {
            get
            {
                return instance;
            }
        }
    }

    public sealed class LogInfo : BelnoZaLogger
    {
        static readonly LogInfo instance;

        static LogInfo()
        {
            instance = new LogInfo();
        }

        /// <summary>
        /// Follows the same rule with the LogInfo bit: Loggers = 3 enables it, while Loggers = 1
        /// does not.
        /// </summary>
        private LogInfo()
        {
            Category = "Info";
            Enabled = false;
            if ((Loggers & TurnOnLoggers.LogInfo) == TurnOnLoggers.LogInfo)
                Enabled = true;
        }

        public static LogInfo Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
