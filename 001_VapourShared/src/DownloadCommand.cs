/*
 * Fetches one remote file into a temp file, then either moves it to the target path or, when
 * flagged as a zip, extracts the archive's first entry into the target's directory. An optional
 * Update serves as both progress counter and cancel switch: BytesComplete grows with each chunk,
 * and any status other than Downloading stops the loop and skips installing. An optional
 * UpdateOrder receives a RollbackCommand for an existing target, so that file is set aside rather
 * than deleted. The finally block always removes the temp file and closes the streams and
 * response.
 */
using System;
using System.IO;
using System.Net;

namespace VapourShared
{
    public class DownloadCommand
    {
        public DownloadCommand(string url, string path, bool isZip)
        {
            this.m_url = url;
            this.m_path = path;
            this.m_isZip = isZip;
        }

        public string RemoteUrl
        {
            get { return this.m_url; }
            set { this.m_url = value; }
        }

        public string LocalPath
        {
            get { return this.m_path; }
            set { this.m_path = value; }
        }

        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(this.m_path);
            }
        }

        /// <summary>
        /// Returns true when no Update was given or its status is still Downloading at the end.
        /// Exceptions from the request, file moves or extraction reach the caller after cleanup.
        /// </summary>
        public bool DownloadFile(Update u, UpdateOrder uo)
        {
            WebRequest request;
            WebResponse response = null;
            Stream readStream = null;
            FileStream writeStream = null;
            string tempFileName = string.Empty;
            byte[] buffer = new byte[4096];
            int count = 0;

            try
            {
                // get the stream
                request = WebRequest.Create(this.m_url);
                response = request.GetResponse();

                // create the directory if required
                if (Directory.Exists(System.IO.Path.GetDirectoryName(this.m_path)) == false)
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.m_path));
                }

                // Writing to a temp file first means a partial or cancelled transfer never
                // overwrites the target path.
                tempFileName = Path.GetTempFileName();
                writeStream = new FileStream(tempFileName, FileMode.Create);

                // download now whoa
                readStream = response.GetResponseStream();
                // Each chunk is at most 4096 bytes. The final Read returns 0, writes nothing and
                // ends the loop.
                do
                {
                    count = readStream.Read(buffer, 0, 4096);
                    writeStream.Write(buffer, 0, count);

                    if (u != null)
                    {
                        // Cancellation is checked after the chunk is written, so that last chunk
                        // is never added to BytesComplete.
                        if (u.Status != UpdateStatus.Downloading)
                        {
                            break;
                        }

                        u.BytesComplete += (ulong)count;
                    }
                } while (count > 0);

                readStream.Close();
                writeStream.Close();

                // Checked again here so that a cancelled download leaves any existing target
                // untouched and only the temp file is removed.
                if (u == null || u.Status == UpdateStatus.Downloading)
                {
                    // if the file already exists, preserve it, otherwise delete it
                    if (File.Exists(this.m_path))
                    {
                        if (uo == null)
                        {
                            File.Delete(this.m_path);
                        }
                        else
                        {
                            // The RollbackCommand moves the existing file aside at once, which
                            // frees the path for the Move or extraction below and lets the order
                            // restore it later.
                            uo.AddRollbackCommand(new RollbackCommand(this.m_path));
                        }
                    }

                    if (this.m_isZip)
                    {
                        // is it a zip file?
                        OrganicBit.Zip.ZipReader zr = null;
                        try
                        {
                            zr = new OrganicBit.Zip.ZipReader(tempFileName);

                            // Only the first archive entry is extracted. An empty archive writes
                            // nothing.
                            if (zr.MoveNext())
                            {
                                // create file on disk, inside the target directory
                                string targetDir = System.IO.Path.GetDirectoryName(this.m_path);
                                // The entry name is resolved to a full path that must start with
                                // the target directory plus a separator. For example, target dir
                                // C:\Game with entry ..\x.dll resolves to C:\x.dll, fails the
                                // prefix test and throws.
                                string entryPath = System.IO.Path.GetFullPath(targetDir + Path.DirectorySeparatorChar + zr.Current.Name);
                                string baseDir = System.IO.Path.GetFullPath(targetDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                if (!entryPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new IOException("Archive entry lies outside the target directory.");
                                }

                                writeStream = new FileStream(entryPath, FileMode.Create);

                                // uncompress data
                                do
                                {
                                    count = zr.Read(buffer, 0, 4096);
                                    writeStream.Write(buffer, 0, count);
                                } while (count > 0);

                            }
                        }
                        catch(Exception)
                        {
                            // Any failure during extraction, including the outside-directory
                            // check, is replaced by this message, which names only the file.
                            throw new Exception("An error occurred uncompressing '" + System.IO.Path.GetFileName(this.m_path) + "'.");
                        }
                        finally
                        {
                            if (zr != null)
                            {
                                zr.Close();
                            }

                            if (writeStream != null)
                            {
                                writeStream.Close();
                            }
                        }
                    }
                    else
                    {
                        // On the non-zip path the temp file becomes the target, so the finally
                        // block finds nothing left to delete.
                        File.Move(tempFileName, this.m_path);
                    }
                }
            }
            finally
            {
                // housekeeping
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }

                if (readStream != null)
                {
                    readStream.Close();
                }

                if (writeStream != null)
                {
                    writeStream.Close();
                }

                if (response != null)
                {
                    response.Close();
                }
            }

            // check and return the file download status
            if (u == null || u.Status == UpdateStatus.Downloading)
            {
                return true;
            }
            return false;
        }

        private string m_url;
        private string m_path;
        private bool m_isZip;
    }
}
