/*
 * Serializable record of how to launch one item: its key, executable, working directory and
 * arguments, each mapped to an XML element of the same name. The constructor sets every field to
 * empty. XmlSerializer runs it before reading, so absent elements deserialize as empty strings
 * rather than null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using System.Xml.Schema;



namespace QuaviVex
{
    [Serializable]
    [XmlRoot("LaunchInfo")]
    public class LaunchInfo
    {
        /// <summary>
        /// Empty defaults let callers compare against String.Empty without null checks, unless a
        /// setter stored null.
        /// </summary>
        public LaunchInfo()
        {
            m_key = String.Empty;
            m_exe = String.Empty;
            m_dir = String.Empty;
            m_args = String.Empty;
        }

        #region Public Properties
        /// <summary>
        /// Element names are fixed by these attributes: renaming a property keeps the XML format,
        /// but changing an attribute string does not.
        /// </summary>
        [XmlElement("Key")]
        public string Key
        {
            get
            {
                return m_key;
            }
            set
            {
                m_key = value;
            }
        }

        [XmlElement("Exe")]
        public string Exe
        {
            get
            {
                return m_exe;
            }
            set
            {
                m_exe = value;
            }
        }

        [XmlElement("Dir")]
        public string Dir
        {
            get
            {
                return m_dir;
            }
            set
            {
                m_dir = value;
            }
        }

        [XmlElement("Args")]
        public string Args
        {
            get
            {
                return m_args;
            }
            set
            {
                m_args = value;
            }
        }
        #endregion

        private System.String m_key;
        private System.String m_exe;
        private System.String m_dir;
        private System.String m_args;
    }
}
