using System;
using System.Data;
using System.IO;

namespace Logic
{
    public class Metrics : IDisposable
    {
        private DataSet _metricsInfo = new DataSet();
        private string _guid = "";

        /// <summary>
        /// Metrics class constructor
        /// </summary>
        private Metrics()
        {
            Microsoft.Win32.RegistryKey registryKey;

            registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\brivivia\\ModToaster25");
            if (registryKey == null)
            {
                throw new Exception("ModToaster is not installed!");
            }
            // The data file sits in the registry's SharedData folder and is rewritten after every
            // change.
            _dataFile = registryKey.GetValue("SharedData") + "\\system.dat";
            _guid = (string)registryKey.GetValue("comInterface");
            registryKey.Close();
            if (string.IsNullOrEmpty(_guid))
            {
                throw new Exception("ModToaster installation is corrupt, please reinstall");
            }

            ImportMetricsXML();
        }

        private string _dataFile;
        static Metrics instance = null;

        public void Dispose()
        {
            try
            {
                // Saves the current set on disposal; save errors are swallowed so Dispose never
                // throws.
                ExportMetricsXML();
            }
            catch
            {
                ;//ignore error trying to  save file
            }
        }

        /// <summary>
        /// Provide singleton access to metrics
        /// </summary>
        public static Metrics Instance
        {
            get
            {
                // Created on first access; if the constructor throws, instance stays null and the
                // next access tries again.
                if (instance == null)
                    instance = new Metrics();
                return instance;
            }
        }

        public void ReportMetrics()
        {
            // load the data in from the XML file
            ImportMetricsXML();

            // call the web service that'll accept this data
            ModToaster.WebReference.MetricsService metricsService = new ModToaster.WebReference.MetricsService();
            metricsService.LogReport(_metricsInfo);
            // Clearing happens only after LogReport returns, so if the upload throws, the local
            // records stay for the next attempt. CreateTable also writes an empty file, which the
            // delete then removes.
            CreateTable();

            File.Delete(_dataFile);
        }

        private void CreateTable()
        {
            _metricsInfo = new DataSet();

            // create the 'log data' table
            _metricsInfo.Tables.Add("MetricsData");
            _metricsInfo.Tables["MetricsData"].Columns.Add("GUID");
            _metricsInfo.Tables["MetricsData"].Columns["GUID"].DataType = typeof(System.String);

            _metricsInfo.Tables["MetricsData"].Columns.Add("DateTime");
            _metricsInfo.Tables["MetricsData"].Columns["DateTime"].DataType = typeof(System.DateTime);

            _metricsInfo.Tables["MetricsData"].Columns.Add("Region");
            _metricsInfo.Tables["MetricsData"].Columns["Region"].DataType = typeof(System.String);

            _metricsInfo.Tables["MetricsData"].Columns.Add("UserAction");
            _metricsInfo.Tables["MetricsData"].Columns["UserAction"].DataType = typeof(System.String);

            _metricsInfo.Tables["MetricsData"].Columns.Add("ModName");
            _metricsInfo.Tables["MetricsData"].Columns["ModName"].DataType = typeof(System.String);

            _metricsInfo.Tables["MetricsData"].Columns.Add("Description");
            _metricsInfo.Tables["MetricsData"].Columns["Description"].DataType = typeof(System.String);

            // write the updated table out to the file
            ExportMetricsXML();
        }

        private void ImportMetricsXML()
        {
            _metricsInfo = new DataSet();

            try
            {
                // ReadSchema restores the column types, so DateTime comes back as DateTime. Any
                // read failure, such as a missing or unreadable file, replaces the stored content
                // with a new empty table.
                _metricsInfo.ReadXml(_dataFile, XmlReadMode.ReadSchema);
            }
            catch
            {
                CreateTable();
            }
        }

        private void ExportMetricsXML()
        {
            _metricsInfo.WriteXml(_dataFile, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Store an Action to the log file
        /// </summary>
        /// <param name="description"></param>
        public void AddLogEntry(String description)
        {
        }

        /// <summary>
        /// Store an Action to the log file
        /// </summary>
        public void AddLogEntry(String description, string modName, string action)
        {
            // load the data in from the XML file
            ImportMetricsXML();

            // create a new row in the in-memory table
            DataRow newRow = _metricsInfo.Tables["MetricsData"].NewRow();
            newRow["GUID"] = _guid;
            // Local time; the zone goes in Region.
            newRow["DateTime"] = DateTime.Now;
            newRow["UserAction"] = action;
            newRow["ModName"] = modName;
            newRow["Description"] = description;
            // Always the standard-time name, even while daylight saving is in effect.
            newRow["Region"] = TimeZone.CurrentTimeZone.StandardName;
            _metricsInfo.Tables["MetricsData"].Rows.Add(newRow);

            // write the in-memory table back out to the file
            ExportMetricsXML();
        }
    }
}
