/*
 * Holds the root FileContainer of a program's file tree. The tree is filled either from XML, as
 * nested Directory and File elements, or by scanning a local folder and hashing each file with
 * MD5. ToXmlFile writes the tree back in the same element shape the reader accepts, and the minus
 * operator diffs two trees through FileContainer. Reading appends to the existing root rather than
 * replacing it, so calling both readers, or one of them twice, merges their contents. Scanning
 * calls Application.DoEvents once per file, so a Windows Forms message loop keeps running during
 * long scans.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;

namespace VapourShared
{
    public class ProgramFileSystem
    {
        public ProgramFileSystem()
        {
            this.m_root = new FileContainer();
        }

        public ProgramFileSystem(FileContainer root)
        {
            this.m_root = root;
        }

        public FileContainer Root
        {
            get { return this.m_root; }
        }

        public void FromXmlFile(string path)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(path);
            this.FromXmlFile(xml);
        }

        /// <summary>
        /// Throws if the document has no root element or the root is empty. The root's own name is
        /// not checked here.
        /// </summary>
        public void FromXmlFile(XmlDocument xml)
        {
            if (xml.DocumentElement == null || xml.DocumentElement.ChildNodes.Count == 0)
            {
                throw new Exception("An error occured parsing the XML file.");
            }
            else
            {
                ReadContainerFromXml(xml.DocumentElement.ChildNodes, this.m_root);
            }
        }

        /// <summary>
        /// Child nodes that are neither Directory nor File, such as Name or Version, are skipped. A
        /// Directory with neither a Name nor a Filename child makes filename null, so reading
        /// InnerText throws.
        /// </summary>
        private void ReadContainerFromXml(XmlNodeList nl, FileContainer fc)
        {
            foreach (XmlNode n in nl)
            {
                if (n.LocalName == "Directory")
                {
                    // Both the "Name" and the "Filename" tags are accepted, which covers what
                    // ToXmlFile writes. The union returns whichever comes first in document order.
                    XmlNode filename = n.SelectSingleNode("Name|Filename");
                    FileContainer newFC = new FileContainer(fc, filename.InnerText);
                    fc.Containers.Add(newFC);
                    this.ReadContainerFromXml(n.ChildNodes, newFC);
                }

                if (n.LocalName == "File")
                {
                    FileData fd = new FileData();
                    XmlNode name = n.SelectSingleNode("Name|Filename");
                    XmlNode size = n.SelectSingleNode("Size|Filesize");
                    XmlNode zip = n.SelectSingleNode("CreateOnly");
                    XmlNode md5 = n.SelectSingleNode("MD5");
                    XmlNode zipName = n.SelectSingleNode("ZipName");
                    XmlNode zipSize = n.SelectSingleNode("ZipSize");

                    if (name != null)
                    {
                        fd.Name = name.InnerText;
                    }

                    if (size != null)
                    {
                        // Convert.ToUInt64 throws on non-numeric or negative text, so one
                        // malformed size aborts the whole read.
                        fd.Size = Convert.ToUInt64(size.InnerText);
                    }

                    if (zip != null)
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any case, which matches
                        // what the writer emits through bool.ToString.
                        fd.CreateOnly = Convert.ToBoolean(zip.InnerText);
                    }

                    if (md5 != null)
                    {
                        fd.MD5 = md5.InnerText;
                    }

                    if (zipName != null)
                    {
                        fd.ZipName = zipName.InnerText;
                    }

                    if (zipSize != null)
                    {
                        fd.ZipSize = Convert.ToUInt64(zipSize.InnerText);
                    }

                    fc.Files.Add(fd);
                }
            }
        }

        /// <summary>
        /// Name and Version are written only when pd is given. Without them, ProgramDescription
        /// rejects the output, though FromXmlFile can still read the tree.
        /// </summary>
        public void ToXmlFile(string path, ProgramDescription pd)
        {
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(xml.CreateElement("Application"));

            if (pd != null)
            {
                xml.DocumentElement.AppendChild(xml.CreateElement("Name")).InnerText = pd.Name;
                xml.DocumentElement.AppendChild(xml.CreateElement("Version")).InnerText = pd.Version;
                // The install path is a fixed literal and is not taken from pd.
                xml.DocumentElement.AppendChild(xml.CreateElement("Path")).InnerText = "%SourceMods%\\hl2ctf_beta";
            }

            this.WriteContainerToXml(xml, xml.DocumentElement, this.m_root);
            xml.Save(path);
        }

        private void WriteContainerToXml(XmlDocument xml, XmlNode n, FileContainer fc)
        {
            // At each level, directories are written before files, and each Directory gets its
            // Filename child before its contents.
            foreach (FileContainer container in fc.Containers)
            {
                XmlNode subNode = xml.CreateElement("Directory");
                subNode.AppendChild(xml.CreateElement("Filename")).InnerText = container.Name;
                this.WriteContainerToXml(xml, subNode, container);
                n.AppendChild(subNode);
            }

            foreach (FileData fd in fc.Files)
            {
                XmlNode subNode = xml.CreateElement("File");
                subNode.AppendChild(xml.CreateElement("Filename")).InnerText = fd.Name;
                subNode.AppendChild(xml.CreateElement("Filesize")).InnerText = fd.Size.ToString();
                subNode.AppendChild(xml.CreateElement("MD5")).InnerText = fd.MD5;

                // Optional fields are written only when set: CreateOnly when true, ZipName when
                // non-null, ZipSize when non-zero. Each matches the reader's default when absent.
                if (fd.CreateOnly == true)
                {
                    subNode.AppendChild(xml.CreateElement("CreateOnly")).InnerText = fd.CreateOnly.ToString();
                }
                if (fd.ZipName != null)
                {
                    subNode.AppendChild(xml.CreateElement("ZipName")).InnerText = fd.ZipName;
                }
                if (fd.ZipSize != 0)
                {
                    subNode.AppendChild(xml.CreateElement("ZipSize")).InnerText = fd.ZipSize.ToString();
                }

                n.AppendChild(subNode);
            }
        }

        /// <summary>
        /// A missing folder is ignored silently and the tree stays unchanged.
        /// </summary>
        public void FromLocalFileSystem(string path)
        {
            if (Directory.Exists(path) == false)
            {
                return;
            }

            this.AddFolderToContainer(path, this.m_root);
        }

        /// <summary>
        /// Recurses into subfolders first and then lists this folder's files, so child containers
        /// are added before files at every level.
        /// </summary>
        private void AddFolderToContainer(string path, FileContainer fc)
        {
            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                FileContainer newFC = new FileContainer(fc, this.GetFolderName(folder));
                fc.Containers.Add(newFC);
                this.AddFolderToContainer(folder, newFC);
            }

            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] files = di.GetFiles();

            foreach (FileInfo file in files)
            {
                FileData fd = new FileData();
                fd.Name = file.Name;
                fd.Size = (ulong)file.Length;
                Application.DoEvents();
                System.IO.FileStream inputStream = null;
                MD5CryptoServiceProvider csp = null;

                try
                {
                    inputStream = file.OpenRead();
                    csp = new MD5CryptoServiceProvider();
                    byte[] hashBytes = csp.ComputeHash(inputStream);
                    // For example, bytes 0xAB 0x01 render as "AB-01" and become "ab01", the
                    // lowercase hex form that diffs compare.
                    fd.MD5 = BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
                }
                catch
                {
                    // Unreadable files get "0", the same as FileData's default, so two unreadable
                    // copies compare as equal.
                    fd.MD5 = "0";
                }
                finally
                {
                    if (inputStream != null)
                    {
                        inputStream.Close();
                    }

                    if (csp != null)
                    {
                        csp.Clear();
                    }
                }

                fc.Files.Add(fd);
            }
        }

        /// <summary>
        /// Takes the text after the last separator, after trimming any trailing one. For example,
        /// "C:\src\bin\" trims to "C:\src\bin", the last separator sits at index 6, and
        /// Substring(7, 3) gives "bin".
        /// </summary>
        private string GetFolderName(string path)
        {
            path = path.TrimEnd(Path.DirectorySeparatorChar);
            path = path.Substring(path.LastIndexOf(Path.DirectorySeparatorChar) + 1, path.Length - path.LastIndexOf(Path.DirectorySeparatorChar) - 1);
            return path;
        }


        /// <summary>
        /// The result holds what pfs2 adds or changes compared with pfs1. For example, local -
        /// remote yields the remote entries that are absent locally or differ in MD5.
        /// </summary>
        public static ProgramFileSystem operator -(ProgramFileSystem pfs1, ProgramFileSystem pfs2)
        {
            return new ProgramFileSystem(pfs1.Root - pfs2.Root);
        }

        private FileContainer m_root;
    }
}
