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

        public void Remove(string name)
        {
            FileContainer removeFiD = null;

            foreach (FileContainer fd2 in this)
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

        public FileContainer Item(string name)
        {
            foreach (FileContainer fd in this)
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
