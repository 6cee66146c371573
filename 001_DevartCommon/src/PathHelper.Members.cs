/*
 * The PathHelper members that the callers in 002, 008, 010 and 011 use, written from those calls:
 * joining and splitting working-directory paths and relative file paths, canonical forms used as
 * dictionary keys (case-insensitive when lowerCase is set, as on Windows), and escaping of curly
 * braces for paths that later pass through string.Format.
 */
using System;
using System.IO;

namespace Devart.Common {
    public static partial class PathHelper {
        private static readonly char[] Separators = new char[] { '\\', '/' };

        public static string GetLastPart(string path) {
            if (string.IsNullOrEmpty(path))
                return path;
            string trimmed = path.TrimEnd(Separators);
            int index = trimmed.LastIndexOfAny(Separators);
            return index < 0 ? trimmed : trimmed.Substring(index + 1);
        }

        public static string GetFileDirectory(string filePath) {
            if (string.IsNullOrEmpty(filePath))
                return string.Empty;
            int index = filePath.TrimEnd(Separators).LastIndexOfAny(Separators);
            return index < 0 ? string.Empty : filePath.Substring(0, index);
        }

        public static string GetAbsolutePath(string directoryPath, string relativePath) {
            if (string.IsNullOrEmpty(relativePath))
                return directoryPath;
            if (string.IsNullOrEmpty(directoryPath) || Path.IsPathRooted(relativePath))
                return relativePath;
            return Path.Combine(directoryPath, relativePath.TrimStart(Separators));
        }

        public static string GetRelativePath(string directoryPath, string path) {
            if (string.IsNullOrEmpty(directoryPath) || string.IsNullOrEmpty(path))
                return path;
            string directory = directoryPath.TrimEnd(Separators);
            if (path.Length > directory.Length && path.StartsWith(directory, StringComparison.OrdinalIgnoreCase) && Array.IndexOf(Separators, path[directory.Length]) >= 0)
                return path.Substring(directory.Length + 1);
            if (string.Equals(path.TrimEnd(Separators), directory, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            return path;
        }

        public static string GetShortOldRelativeFilePath(string relativePath, string oldRelativePath) {
            if (string.IsNullOrEmpty(oldRelativePath))
                return oldRelativePath;
            if (string.Equals(GetCanonicalDirectoryPath(GetFileDirectory(relativePath), true), GetCanonicalDirectoryPath(GetFileDirectory(oldRelativePath), true), StringComparison.Ordinal))
                return GetLastPart(oldRelativePath);
            return oldRelativePath;
        }

        public static string GetCanonicalFilePath(string filePath) {
            return GetCanonicalFilePath(filePath, false);
        }

        public static string GetCanonicalFilePath(string filePath, bool lowerCase) {
            if (filePath == null)
                return null;
            string result = filePath.Trim().Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            return lowerCase ? result.ToLowerInvariant() : result;
        }

        public static string GetCanonicalDirectoryPath(string directoryPath) {
            return GetCanonicalDirectoryPath(directoryPath, false);
        }

        public static string GetCanonicalDirectoryPath(string directoryPath, bool lowerCase) {
            string result = GetCanonicalFilePath(directoryPath, lowerCase);
            if (string.IsNullOrEmpty(result))
                return result;
            string trimmed = result.TrimEnd(Separators);
            return trimmed.Length == 0 || trimmed.EndsWith(":", StringComparison.Ordinal) ? trimmed + Path.DirectorySeparatorChar : trimmed;
        }

        public static bool PathsAreEqual(string path1, string path2) {
            if (path1 == null || path2 == null)
                return path1 == path2;
            return string.Equals(GetCanonicalDirectoryPath(path1, true), GetCanonicalDirectoryPath(path2, true), StringComparison.Ordinal);
        }

        public static bool FilesAreEqual(string filePath1, string filePath2) {
            if (filePath1 == null || filePath2 == null)
                return filePath1 == filePath2;
            return string.Equals(GetCanonicalFilePath(filePath1, true), GetCanonicalFilePath(filePath2, true), StringComparison.Ordinal);
        }

        public static bool IsPathInDirectory(string path, string directoryPath) {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(directoryPath))
                return false;
            string canonicalPath = GetCanonicalDirectoryPath(path, true);
            string canonicalDirectory = GetCanonicalDirectoryPath(directoryPath, true).TrimEnd(Separators);
            return canonicalPath.Length > canonicalDirectory.Length
                && canonicalPath.StartsWith(canonicalDirectory, StringComparison.Ordinal)
                && Array.IndexOf(Separators, canonicalPath[canonicalDirectory.Length]) >= 0;
        }

        public static bool IsValidRootDirectory(string directoryPath) {
            return !string.IsNullOrEmpty(directoryPath) && directoryPath.IndexOfAny(Path.GetInvalidPathChars()) < 0
                && Path.IsPathRooted(directoryPath) && Directory.Exists(directoryPath);
        }

        public static bool IsInTempDirectory(string path) {
            return IsPathInDirectory(path, Path.GetTempPath());
        }

        public static string GetActualPathName(string path) {
            if (string.IsNullOrEmpty(path) || !(File.Exists(path) || Directory.Exists(path)))
                return path;
            string fullPath = Path.GetFullPath(path);
            string root = Path.GetPathRoot(fullPath);
            string result = root;
            foreach (string part in fullPath.Substring(root.Length).Split(Separators, StringSplitOptions.RemoveEmptyEntries)) {
                string[] entries = Directory.GetFileSystemEntries(result, part);
                result = entries.Length > 0 ? entries[0] : Path.Combine(result, part);
            }
            return result;
        }

        public static string EscapeCurlyBraces(string value) {
            return value == null ? null : value.Replace("{", "{{").Replace("}", "}}");
        }
    }
}
