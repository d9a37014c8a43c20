/*
 * Checks that a row added through Metrics is stored in system.dat in the data folder, is kept when
 * delivery fails because no service listens, and reaches a running service as JSON lines, after
 * which the file is gone. Env.State is read first so that LogicEnvironment's setup has run before
 * Metrics is used.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Logic;
using Xunit;
using Env = Tests.LogicEnvironment;

namespace Tests
{
    public class MetricsTests
    {
        private static int RecordedRows()
        {
            DataSet record = new DataSet();
            // system.dat is read as a DataSet together with its schema, and the rows of its
            // MetricsData table are counted.
            record.ReadXml(Env.Data + "/system.dat", XmlReadMode.ReadSchema);
            return record.Tables["MetricsData"].Rows.Count;
        }

        [Fact]
        public void RowsAreRecordedDeliveredAndKeptWhileTheServiceIsDown()
        {
            Assert.NotNull(Env.State);
            string description = "checked " + Guid.NewGuid();
            Metrics.Instance.AddLogEntry(description, "alpha mod", "Test");
            Assert.True(RecordedRows() >= 1);

            Assert.ThrowsAny<Exception>(() => Metrics.Instance.ReportMetrics());
            Assert.True(RecordedRows() >= 1);

            string received = Path.Combine(Env.Root, "metrics-" + Guid.NewGuid() + ".jsonl");
            Process service = FtpTests.StartMetricsService(received);
            try
            {
                Metrics.Instance.ReportMetrics();
            }
            finally
            {
                // The service is stopped in finally, so a failed report doesn't leave it running.
                TestSupport.Stop(service);
            }
            Assert.Contains("\"Description\": \"" + description + "\"", File.ReadAllText(received));
            Assert.Contains("\"UserAction\": \"Test\"", File.ReadAllText(received));
            Assert.False(File.Exists(Env.Data + "/system.dat"));
        }
    }
}
