/*
 * Checks that the loggers write tab-separated lines to BelnozaLog.csl in the program folder, that
 * LogMT heeds BelnoZaLogger.Loggers only as set before its first use, and that JustTheFacts
 * reports system facts and the values under the current user's Software\BelnoZa key. Each check
 * finds its own lines by a fresh GUID marker, because the log file is shared and only grows across
 * tests.
 */
using System;
using System.IO;
using Microsoft.Win32;
using QuaviVex;
using VelraNo;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        private static string LogText()
        {
            // The file is read whole each time, so an assertion sees every line written so far,
            // including lines from other domains built with this domain's setup.
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelnozaLog.csl"));
        }

        [Fact]
        public void LogErrWritesItsCategoryToTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            LogErr.Instance.Send(marker);
            Assert.Contains("Err\tMessage\t" + marker, LogText());
        }

        private static void SendFromLogMT()
        {
            // This runs inside the new domain, whose statics start empty. The loggers value and
            // the marker arrive through the data slots that SendInNewDomain sets, and Loggers is
            // set before LogMT.Instance is first touched.
            BelnoZaLogger.Loggers = (TurnOnLoggers)AppDomain.CurrentDomain.GetData("loggers");
            LogMT.Instance.Send((string)AppDomain.CurrentDomain.GetData("marker"));
        }

        /// <summary>LogMT reads Loggers once, at its first use: each case gets a fresh domain.</summary>
        private static string SendInNewDomain(TurnOnLoggers loggers)
        {
            string marker = Guid.NewGuid().ToString();
            AppDomain domain = AppDomain.CreateDomain(marker, null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("loggers", loggers);
            domain.SetData("marker", marker);
            domain.DoCallBack(SendFromLogMT);
            // Unloading the domain drops its LogMT, so the next case starts without one.
            AppDomain.Unload(domain);
            return marker;
        }

        [Fact]
        public void LogMTWritesOnlyWhenEnabledBeforeItsFirstUse()
        {
            Assert.Contains("MT\tMessage\t" + SendInNewDomain(TurnOnLoggers.LogMT), LogText());
            // With only LogInfo turned on, LogMT writes nothing, so this marker appears nowhere in
            // the log.
            Assert.DoesNotContain(SendInNewDomain(TurnOnLoggers.LogInfo), LogText());
        }

        [Fact]
        public void JustTheFactsReportsSystemMemoryAndTheBelnoZaKey()
        {
            // The key is deleted first so that the missing-key line is written for certain; false
            // means no error if the key is already absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\BelnoZa", false);
            LogErr.Instance.SendBelnoZaRegistry();
            Assert.Contains(@"Err	Error	Registry Key: Software\BelnoZa is missing", LogText());

            string value = Guid.NewGuid().ToString();
            Assert.True(GameInterfaceUtil.WriteBelnoZaRegistryKey("Checked", value));
            Assert.Equal(value, GameInterfaceUtil.ReadBelnoZaRegistryKey("Checked"));
            Assert.Equal(value, GameInterfaceUtil.ReadRegistryKey(RegistryHive.CurrentUser, @"Software\BelnoZa", "Checked"));
            Assert.Equal(string.Empty, GameInterfaceUtil.ReadBelnoZaRegistryKey("Absent"));
            // A nested key with a value makes the dump walk subkeys: it is expected under a
            // "[games]" section, compared in lowercase, with a "name, value" line.
            Registry.CurrentUser.CreateSubKey(@"Software\BelnoZa\Games").SetValue("Installed", "3");

            LogErr.Instance.JustTheFacts();
            string log = LogText();
            Assert.Contains("System Info: OS", log);
            Assert.Contains("Memory Status: working set", log);
            Assert.Contains("Checked, " + value, log);
            Assert.Contains("[games]", log.ToLower());
            Assert.Contains("Installed, 3", log);
        }
    }
}
