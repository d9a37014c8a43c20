// Stand-in for the Raize CodeSite logging library, which no package registry serves. It holds only
// the members this project calls and does the real work of the log file destination: every enabled
// logger appends one line per message to LogFile.FileName in LogFile.FilePath ("$(AppExeDir)" is the
// folder of the running program). The CodeSite viewer (a desktop program) and the HTTP collector (a
// server) are hosts and are not rebuilt: their settings are kept and nothing is sent to them.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Raize.CodeSiteLogging
{
    /// <summary>
    /// Each logger turns a message into one tab-separated line (local time to the millisecond,
    /// Category, the message type's name, then the text) and passes it to the single shared
    /// CodeSiteManager.DefaultDestination, which appends it only while LogFile.Active is set and
    /// FileName is not empty; a disabled logger or a failed assertion's absence writes nothing, and
    /// every destination's appends go through one static lock.
    /// </summary>
    public class CodeSiteMsgType
    {
        public static readonly CodeSiteMsgType Error = new CodeSiteMsgType("Error");
        public static readonly CodeSiteMsgType Warning = new CodeSiteMsgType("Warning");
        public static readonly CodeSiteMsgType Registry = new CodeSiteMsgType("Registry");
        internal static readonly CodeSiteMsgType Message = new CodeSiteMsgType("Message");

        private readonly string _name;

        public CodeSiteMsgType() : this("Message") { }

        private CodeSiteMsgType(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    public class CodeSiteDestination
    {
        public class ViewerSettings { public bool Active; }
        public class LogFileSettings { public bool Active; public string FileName = ""; public string FilePath = ""; }
        public class HttpSettings { public bool Active; public string URL = ""; }

        public readonly ViewerSettings Viewer = new ViewerSettings();
        public readonly LogFileSettings LogFile = new LogFileSettings();
        public readonly HttpSettings HTTP = new HttpSettings();

        private static readonly object fileLock = new object();

        internal void Write(string line)
        {
            if (!LogFile.Active || string.IsNullOrEmpty(LogFile.FileName))
            {
                return;
            }
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;
            string folder = LogFile.FilePath.Replace("$(AppExeDir)", exeDir);
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(folder, LogFile.FileName), line + Environment.NewLine);
            }
        }
    }

    public static class CodeSiteManager
    {
        public static CodeSiteDestination DefaultDestination = new CodeSiteDestination();
    }

    public class CodeSiteLogger
    {
        public string Category = "";
        public bool Enabled = true;

        private void Write(CodeSiteMsgType msgType, string text)
        {
            if (Enabled)
            {
                CodeSiteManager.DefaultDestination.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + Category + "\t" + msgType + "\t" + text);
            }
        }

        public void Send(string msg)
        {
            Write(CodeSiteMsgType.Message, msg);
        }

        public void Send(string msg, object value)
        {
            string text = value as string;
            if (text == null && value is System.Collections.IEnumerable)
            {
                text = string.Join(", ", ((System.Collections.IEnumerable)value).Cast<object>());
            }
            Write(CodeSiteMsgType.Message, msg + " = " + (text ?? Convert.ToString(value)));
        }

        public void Send(CodeSiteMsgType msgType, string msg)
        {
            Write(msgType, msg);
        }

        public void SendMsgDetails(CodeSiteMsgType msgType, string msg, StringBuilder details, string footer)
        {
            Write(msgType, msg + Environment.NewLine + details + footer);
        }

        public void SendException(Exception e)
        {
            Write(CodeSiteMsgType.Error, e.ToString());
        }

        public void SendException(string msg, Exception e)
        {
            Write(CodeSiteMsgType.Error, msg + Environment.NewLine + e);
        }

        public void SendWarning(string msg)
        {
            Write(CodeSiteMsgType.Warning, msg);
        }

        public void Assert(bool condition, string msg)
        {
            if (!condition)
            {
                Write(CodeSiteMsgType.Error, "Assertion failed: " + msg);
            }
        }

        public void SendSystemInfo()
        {
            Write(CodeSiteMsgType.Message, "System Info: OS " + Environment.OSVersion + ", CLR " + Environment.Version
                + ", machine " + Environment.MachineName + ", user " + Environment.UserName
                + ", processors " + Environment.ProcessorCount + ", 64-bit " + Environment.Is64BitProcess);
        }

        public void SendMemoryStatus()
        {
            Process self = Process.GetCurrentProcess();
            Write(CodeSiteMsgType.Message, "Memory Status: working set " + self.WorkingSet64 + " bytes, private "
                + self.PrivateMemorySize64 + " bytes, managed heap " + GC.GetTotalMemory(false) + " bytes");
        }
    }
}
