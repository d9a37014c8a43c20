/*
 * Sets an existing file aside as soon as it is constructed, renaming it to its path plus a new
 * GUID. Commit deletes the set-aside copy. Rollback deletes whatever now sits at the path and
 * moves the copy back.
 */
using System;
using System.IO;

namespace VapourShared
{
    public class RollbackCommand
    {
        public RollbackCommand(string filePath)
        {
            this.m_originalPath = filePath;
            this.m_tempPath = filePath + Guid.NewGuid().ToString();
            File.Move(this.m_originalPath, this.m_tempPath);
        }

        public void Commit()
        {
            try
            {
                // Clearing attributes such as read-only lets the delete succeed. Access errors are
                // swallowed and leave the copy on disk.
                File.SetAttributes(this.m_tempPath, System.IO.FileAttributes.Normal);

                if (File.Exists(this.m_tempPath))
                {
                    File.Delete(this.m_tempPath);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        public void Rollback()
        {
            if (File.Exists(this.m_originalPath))
            {
                File.Delete(this.m_originalPath);
            }

            File.Move(this.m_tempPath, this.m_originalPath);
        }

        private string m_originalPath;
        private string m_tempPath;
    }
}
