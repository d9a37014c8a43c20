/*
 * ContentInfo is a serializable record for one piece of game content: its name, key, version,
 * author, website, owning game, path, content type and six free metadata strings. Each property
 * maps to an XML element and a SOAP element of the same name. XmlSerializer runs the parameterless
 * constructor before filling the elements that are present, so absent elements keep the empty or
 * CONTENT_TYPE_OTHER defaults. ContentListReader holds a static helper that reads a child node's
 * text, giving empty for a missing node.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviVex
{
    /// <summary>
    /// When a ContentInfo is serialized as the document root, its element is named ContentInfo.
    /// </summary>
    [System.Serializable, XmlRoot("ContentInfo")]
    public class ContentInfo
    {
        /// <summary>
        /// Every string starts empty rather than null. Callers such as Game.IsModInstalled can call
        /// Key.Equals without a null check unless a setter stored null.
        /// </summary>
        public ContentInfo()
        {
            m_infoFile = String.Empty;
            m_name = String.Empty;
            m_website = String.Empty;
            m_key = String.Empty;
            m_icon = String.Empty;
            m_parentGameInternalName = String.Empty;
            m_pathFromBase = String.Empty;
            m_version = String.Empty;
            m_author = String.Empty;
            // This is the same fallback that GameContentType's lookups return for an unknown name
            // or key.
            m_contentType = GameContentType.CONTENT_TYPE.CONTENT_TYPE_OTHER;
            m_meta1 = String.Empty;
            m_meta2 = String.Empty;
            m_meta3 = String.Empty;
            m_smeta1 = String.Empty;
            m_smeta2 = String.Empty;
            m_smeta3 = String.Empty;
        }

        #region Public Properties
        [XmlElement("InfoFile")]
        [SoapElement("InfoFile")]
        public string InfoFile
        {
            get
            {
                return m_infoFile;
            }
            set
            {
                m_infoFile = value;
            }
        }

        [XmlElement("Name")]
        [SoapElement("Name")]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        [XmlElement("Website")]
        [SoapElement("Website")]
        public string Website
        {
            get
            {
                return m_website;
            }
            set
            {
                m_website = value;
            }
        }

        /// <summary>
        /// This is the identifier that Game.IsModInstalled and the DownloadManifest wrappers match
        /// on; the Game comparison is case-sensitive.
        /// </summary>
        [XmlElement("Key")]
        [SoapElement("Key")]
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

        [XmlElement("Icon")]
        [SoapElement("Icon")]
        public string Icon
        {
            get
            {
                return m_icon;
            }
            set
            {
                m_icon = value;
            }
        }

        /// <summary>
        /// The enum is written by member name, for example CONTENT_TYPE_MOD. Renaming a member
        /// breaks reading of XML that was written before the rename.
        /// </summary>
        [XmlElement("ContentType")]
        [SoapElement("ContentType")]
        public GameContentType.CONTENT_TYPE ContentType
        {
            get
            {
                return m_contentType;
            }
            set
            {
                m_contentType = value;
            }
        }

        [XmlElement("ParentGameInternalName")]
        [SoapElement("ParentGameInternalName")]
        public string ParentGameInternalName
        {
            get
            {
                return m_parentGameInternalName;
            }
            set
            {
                m_parentGameInternalName = value;
            }
        }

        [XmlElement("PathFromBase")]
        [SoapElement("PathFromBase")]
        public string PathFromBase
        {
            get
            {
                return m_pathFromBase;
            }
            set
            {
                m_pathFromBase = value;
            }
        }

        [XmlElement("Version")]
        [SoapElement("Version")]
        public string Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        [XmlElement("Author")]
        [SoapElement("Author")]
        public string Author
        {
            get
            {
                return m_author;
            }
            set
            {
                m_author = value;
            }
        }

        [XmlElement("Meta1")]
        [SoapElement("Meta1")]
        public string Meta1
        {
            get
            {
                return m_meta1;
            }
            set
            {
                m_meta1 = value;
            }
        }

        [XmlElement("Meta2")]
        [SoapElement("Meta2")]
        public string Meta2
        {
            get
            {
                return m_meta2;
            }
            set
            {
                m_meta2 = value;
            }
        }

        [XmlElement("Meta3")]
        [SoapElement("Meta3")]
        public string Meta3
        {
            get
            {
                return m_meta3;
            }
            set
            {
                m_meta3 = value;
            }
        }

        [XmlElement("SMeta1")]
        [SoapElement("SMeta1")]
        public string SMeta1
        {
            get
            {
                return m_smeta1;
            }
            set
            {
                m_smeta1 = value;
            }
        }

        [XmlElement("SMeta2")]
        [SoapElement("SMeta2")]
        public string SMeta2
        {
            get
            {
                return m_smeta2;
            }
            set
            {
                m_smeta2 = value;
            }
        }

        [XmlElement("SMeta3")]
        [SoapElement("SMeta3")]
        public string SMeta3
        {
            get
            {
                return m_smeta3;
            }
            set
            {
                m_smeta3 = value;
            }
        }
        #endregion

        /// <summary>
        /// Backing fields. They are non-null after construction, but the setters accept null.
        /// </summary>
        private System.String m_infoFile;
        private System.String m_name;
        private System.String m_website;
        private System.String m_key;
        private System.String m_icon;
        private System.String m_parentGameInternalName;
        private System.String m_pathFromBase;
        private GameContentType.CONTENT_TYPE m_contentType;
        private System.String m_version;
        private System.String m_author;
        private System.String m_meta1;
        private System.String m_meta2;
        private System.String m_meta3;
        private System.String m_smeta1;
        private System.String m_smeta2;
        private System.String m_smeta3;
    }

    public class ContentListReader
    {
        /// <summary>
        /// field is an XPath expression relative to node. For field "Name", this returns the text
        /// of the first Name child. InnerText joins the text of all descendants. A missing node and
        /// an empty one both yield String.Empty.
        /// </summary>
        static private string GetXmlNodeField(XmlNode node, string field)
        {
            XmlNode result = node.SelectSingleNode(field);

            if (result != null)
            {
                return result.InnerText;
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
