using System;

namespace DRAVEVIO.Robotics.Paint.IO.FileServices
{
    /// <summary>
    /// An entry of a folder. Sorts folders before files, then by name ignoring case.
    /// </summary>
    public class FileInfo : IComparable<FileInfo>
    {
        private string _name;
        private bool _isDirectory;
        private long _size;
        private DateTime _lastModified;
        private string _fullPath;

        /// <summary>
        /// Constructor. The full path is the name until the file services that list the entry
        /// set it.
        /// </summary>
        public FileInfo(FileServices fileServices, string name, bool isDirectory, long size, DateTime lastModified)
        {
            _name = name;
            _isDirectory = isDirectory;
            _size = size;
            _lastModified = lastModified;
            _fullPath = name;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// IsDirectory
        /// </summary>
        public bool IsDirectory
        {
            get { return _isDirectory; }
        }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long Size
        {
            get { return _size; }
        }

        /// <summary>
        /// LastModified
        /// </summary>
        public DateTime LastModified
        {
            get { return _lastModified; }
        }

        /// <summary>
        /// FullPath
        /// </summary>
        public string FullPath
        {
            internal set { _fullPath = value; }
            get { return _fullPath; }
        }

        /// <summary>
        /// Folders come before files, then names compare ignoring case.
        /// </summary>
        public int CompareTo(FileInfo other)
        {
            if (_isDirectory != other._isDirectory)
                return _isDirectory ? -1 : 1;

            return string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
