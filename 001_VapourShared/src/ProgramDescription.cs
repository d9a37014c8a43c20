/*
 * Loads a program's description from an XML document fetched at a URL. The document needs an
 * Application root with non-empty Name and Version children, and the same document is passed to a
 * ProgramFileSystem to build the file tree. Download and parse failures surface as
 * ArgumentException with a short message. The URL that was read becomes the only entry in the
 * download URL list.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Collections;

namespace VapourShared
{
    public class ProgramDescription
    {
        public ProgramDescription(string url)
        {
            XmlDocument xml = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities that the
            // document references.
            xml.XmlResolver = null;

            WebRequest wr = null;
            WebResponse resp = null;

            try
            {
                wr = WebRequest.Create(url);
                resp = wr.GetResponse();
                xml.Load(resp.GetResponseStream());
            }
            catch (XmlException)
            {
                throw new ArgumentException("An error occured parsing the XML file.");
            }
            catch (WebException)
            {
                throw new ArgumentException("An error occured downloading the Mod description XML file.");
            }
            finally
            {
                if (resp != null)
                {
                    resp.Close();
                }
            }

            // The SelectSingleNode calls below are relative to this root, so Name and Version must
            // be direct children of Application.
            XmlNode root = xml.DocumentElement;

            if (root == null || root.ChildNodes.Count == 0 || root.LocalName != "Application")
            {
                throw new ArgumentException("Missing or empty <Application/> element in XML file.");
            }
            else
            {
                XmlNode name = root.SelectSingleNode("Name");
                XmlNode version = root.SelectSingleNode("Version");
                root.SelectNodes("Url ");

                if (name == null || name.InnerText == string.Empty)
                {
                    throw new ArgumentException("Missing or empty <Name/> element in XML file.");
                }

                if (version == null || version.InnerText == string.Empty)
                {
                    throw new ArgumentException("Missing or empty <Version/> element in XML file.");
                }

                this.m_name = name.InnerText;
                this.m_version = version.InnerText;
                this.m_urls.Add(new Uri(url));
                // FromXmlFile walks every child of the root, builds the tree from Directory and
                // File elements, and skips Name and Version.
                this.m_pfs.FromXmlFile(xml);
            }
        }

        public ProgramDescription() { }

        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public string Version
        {
            get { return this.m_version; }
            set { this.m_version = value; }
        }

        public Uri DownloadUrl
        {
            get { return (Uri)this.m_urls[new Random().Next(0, this.m_urls.Count - 1)]; }
        }

        public ProgramFileSystem FileSystem
        {
            get { return this.m_pfs; }
        }

        private string m_name;
        private string m_version;
        private ArrayList m_urls = new ArrayList();
        private ProgramFileSystem m_pfs = new ProgramFileSystem();
    }
}
