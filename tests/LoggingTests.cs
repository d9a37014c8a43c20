using System;
using System.IO;
using Microsoft.Win32;
using VelraNo;
using Xunit;

namespace Tests
{
    public class LoggingTests
    {
        private static string LogText()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelnozaLog.csl"));
        }

        [Fact]
        public void LogErrWritesItsCategoryToTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            LogErr.Instance.Send(marker);
            Assert.Contains("Err\tMessage\t" + marker, LogText());
        }
    }
}
