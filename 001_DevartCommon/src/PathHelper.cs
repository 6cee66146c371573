using System.IO;

namespace Devart.Common {
    public static partial class PathHelper {
        public static bool DirectoryExists(string path) {
            return Directory.Exists(path);
        }
    }
}
