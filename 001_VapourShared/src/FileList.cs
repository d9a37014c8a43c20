/*
 * An ArrayList of FileData objects searched by Name with exact, case-sensitive comparison.
 * Contains and Item return the first match, or false and null when there is none.
 */
using System.Collections;

namespace VapourShared
{
    public class FileList : ArrayList
    {
        public bool Contains(string name)
        {
            foreach (FileData fd in this)
            {
                if (fd.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With duplicate names the last match is removed. An unknown name leaves the list
        /// unchanged.
        /// </summary>
        public void Remove(string name)
        {
            FileData removeFiD = null;

            foreach (FileData fd2 in this)
            {
                if (fd2.Name == name)
                {
                    removeFiD = fd2;
                }
            }

            if (removeFiD != null)
            {
                base.Remove(removeFiD);
            }
        }

        public FileData Item(string name)
        {
            foreach (FileData fd in this)
            {
                if (fd.Name == name)
                {
                    return fd;
                }
            }

            return null;
        }
    }
}
