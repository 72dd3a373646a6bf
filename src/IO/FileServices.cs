using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// Lists the folders of this machine's file system by their "/"-separated paths. A folder
    /// that does not exist throws.
    /// </summary>
    public class FileServices
    {
        /// <summary>
        /// Returns the folders and files in the path.
        /// </summary>
        public List<FileInfo> GetDir(string path)
        {
            return ToFileInfos(new DirectoryInfo(path).GetFileSystemInfos());
        }

        /// <summary>
        /// Returns the folders in the path.
        /// </summary>
        public List<FileInfo> GetDirectories(string path)
        {
            return ToFileInfos(new DirectoryInfo(path).GetDirectories());
        }

        /// <summary>
        /// Returns the files in the path that match the pattern; an empty pattern matches all.
        /// </summary>
        public List<FileInfo> GetFiles(string path, string pattern)
        {
            return ToFileInfos(new DirectoryInfo(path).GetFiles(pattern.Length > 0 ? pattern : "*"));
        }

        private List<FileInfo> ToFileInfos(FileSystemInfo[] entries)
        {
            List<FileInfo> list = new List<FileInfo>();
            foreach (FileSystemInfo entry in entries)
            {
                System.IO.FileInfo file = entry as System.IO.FileInfo;
                FileInfo fi = new FileInfo(this, entry.Name, file == null, (file == null) ? 0 : file.Length, entry.LastWriteTime);
                fi.FullPath = entry.FullName;
                list.Add(fi);
            }
            return list;
        }
    }
}
