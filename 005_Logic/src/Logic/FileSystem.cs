using System.Collections;
using System.IO;
using MTEnvironment;


namespace Logic
{
    /// <summary>
    /// Static helpers for copying directories and listing their files
    /// </summary>
    public class FileSystem
    {
        /// <summary>
        /// List of files
        /// </summary>
        public static ArrayList DirectoryContent = new ArrayList();

        public FileSystem()
        {

        }
        /// <summary>
        /// Copy all files from source directory (including sub-directories) to destination directory
        /// </summary>
        /// <param name="Src">source directory</param>
        /// <param name="Dst">destination directory</param>
        public static void CopyDirectory(string Src, string Dst)
        {
            // Dst must be non-empty, because an empty string throws here. Existing files in Dst
            // are overwritten.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst)) Directory.CreateDirectory(Dst);
            string[] Files = Directory.GetFileSystemEntries(Src);
            foreach (string Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    CopyDirectory(Element, Dst + Path.GetFileName(Element));
                // Files in directory
                else
                    File.Copy(Element, Dst + Path.GetFileName(Element), true);
            }
        }
        /// <summary>
        /// Clear list of files
        /// </summary>
        public static void ResetMap()
        {
            DirectoryContent = new ArrayList();
        }
        /// <summary>
        /// Fill list of files from specified directory
        /// </summary>
        /// <param name="dir">source directory</param>
        public static void MapDirectory(string dir)
        {
            string[] Files = Directory.GetFileSystemEntries(dir);
            foreach (string Element in Files)
            {
                if (Directory.Exists(Element))
                {
                    MapDirectory(Element);
                }
                else
                {
                    DirectoryContent.Add(Element);
                }

            }

        }

    }

}
