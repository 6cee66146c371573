using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Devart.Common {
    /// <summary>
    /// A file system entry found by FastDirectoryEnumerator.
    /// </summary>
    [Serializable]
    public class FileData {
        private readonly string name;

        internal FileData(string directory, WIN32_FIND_DATA findData) {
            this.name = findData.cFileName;
        }

        public string Name {
            get { return this.name; }
        }

        public override string ToString() {
            return this.name;
        }
    }

    /// <summary>
    /// The Win32 WIN32_FIND_DATA structure filled by FindFirstFile and FindNextFile.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [BestFitMapping(false)]
    internal class WIN32_FIND_DATA {
        public FileAttributes dwFileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }
}
