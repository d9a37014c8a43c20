// Stand-in for the OrganicBit.Zip reader, which no package registry serves: only the members that
// VapourShared.DownloadCommand calls, handing the work on to SharpZipLib.
using ICSharpCode.SharpZipLib.Zip;

namespace OrganicBit.Zip
{
    public class ZipReader
    {
        private readonly ZipInputStream m_stream;
        private ZipEntry m_current;

        public ZipReader(string fileName)
        {
            m_stream = new ZipInputStream(System.IO.File.OpenRead(fileName));
        }

        public ZipEntry Current
        {
            get { return m_current; }
        }

        public bool MoveNext()
        {
            m_current = m_stream.GetNextEntry();
            return m_current != null;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return m_stream.Read(buffer, offset, count);
        }

        public void Close()
        {
            m_stream.Close();
        }
    }
}
