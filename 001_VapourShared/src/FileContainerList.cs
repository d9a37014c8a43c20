/*
 * An ArrayList of FileContainer objects with lookups by Name. Matching is an exact, case-sensitive
 * string comparison, and the first match wins for Contains and Item.
 */
using System.Collections;

namespace VapourShared
{
    public class FileContainerList : ArrayList
    {
        public bool Contains(string name)
        {
            foreach (FileContainer fc in this)
            {
                if (fc.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When names repeat, the last match is removed. An unknown name does nothing.
        /// </summary>
        public void Remove(string name)
        {
            FileContainer removeFc = null;

            foreach (FileContainer fc in this)
            {
                if (fc.Name == name)
                {
                    removeFc = fc;
                }
            }

            if (removeFc != null)
            {
                base.Remove(removeFc);
            }
        }

        public FileContainer Item(string name)
        {
            foreach (FileContainer fc in this)
            {
                if (fc.Name == name)
                {
                    return fc;
                }
            }

            return null;
        }
    }
}
