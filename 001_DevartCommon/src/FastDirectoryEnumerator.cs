/*
 * Lists files by calling the Win32 FindFirstFile and FindNextFile functions directly.
 * EnumerateFiles checks its arguments, resolves the full path and returns a lazy FileEnumerable;
 * nothing touches the disk until a caller iterates, and each iteration gets a fresh FileEnumerator
 * that skips directory entries. GetFiles drains that sequence into an array, and IsDirectoryEmpty
 * drives a FileEnumerator itself with directories included. For recursive searches the enumerator
 * walks the tree depth first on a stack of DirectoryFrame objects. The native search handle is
 * owned by FindHandle, which releases it with FindClose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Devart.Common
{
  /// <summary>
  /// Enumerates files or directories much faster than the standard .NET framework
  /// libraries because it's based on the unmanaged Win32 API.
  /// </summary>
  public static class FastDirectoryEnumerator
  {
    /// <summary>
    /// Holds only the checked arguments; every GetEnumerator call starts an independent search, so
    /// the sequence can be iterated more than once and each pass reads the disk again.
    /// </summary>
    sealed class FileEnumerable : System.Collections.Generic.IEnumerable<FileData>
    {
      string directory;
      string searchPattern;
      SearchOption searchOption;

      public FileEnumerable(string directory, string searchPattern, SearchOption searchOption)
      {
        this.directory = directory;
        this.searchOption = searchOption;
        this.searchPattern = searchPattern;
      }
      
      public IEnumerator<FileData> GetEnumerator()
      {
        // includeDirectories is false, so callers of EnumerateFiles only receive entries without
        // the directory attribute.
        return new FileEnumerator(directory, searchPattern, searchOption, false);
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return new FileEnumerator(directory, searchPattern, searchOption, false);
      }
    }

    /// <summary>
    /// Enumerates files.
    /// </summary>
    /// 
    /// <param name="path">The directory for which to enumerate files.</param>
    /// 
    /// <returns>The enumerated files.</returns>
    /// 
    /// <remarks>Enumerates the file system entries in the current directory's.</remarks>
    /// 
    /// <code>
    /// string path = AppDomain.CurrentDomain.BaseDirectory;
    ///
    /// foreach (FileData file in FastDirectoryEnumerator.EnumerateFiles(path))
    /// {
    ///   Console.WriteLine(file);
    /// }
    /// </code>   
    public static IEnumerable<FileData> EnumerateFiles(string path)
    {
      return EnumerateFiles(path, "*", SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Enumerates the files.
    /// </summary>
    /// 
    /// <param name="path">The directory for which to enumerate files.</param>
    /// <param name="searchPattern">The search string to use when enumerating file names.</param>
    /// 
    /// <returns>The enumerated files.</returns>
    /// 
    /// <remarks>Enumerates the file system entries for the specified <paramref name="path"/> which math the
    /// <paramref name="searchPattern"/> in the current directory's.</remarks>
    /// 
    /// <code>
    /// string path = AppDomain.CurrentDomain.BaseDirectory;
    /// string searchPattern = "*.txt";
    ///
    /// foreach (FileData file in FastDirectoryEnumerator.EnumerateFiles(path, searchPattern))
    /// {
    ///   Console.WriteLine(file);
    /// }
    /// </code>   
    public static IEnumerable<FileData> EnumerateFiles(string path, string searchPattern)
    {
      return EnumerateFiles(path, searchPattern, SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Enumerates the files.
    /// </summary>
    /// 
    /// <param name="path">The directory for which to enumerate files.</param>
    /// <param name="searchPattern">The search string to use when enumerating file names.</param>
    /// <param name="searchOption">Specify if all directory or just current directory shall be enumerated.</param>
    /// 
    /// <returns>The enumerated files.</returns>
    /// 
    /// <remarks>Enumerates the file system entries for the specified <paramref name="path"/> which math the
    /// <paramref name="searchPattern"/> in the current directory's.</remarks>
    /// 
    /// <code>
    /// string path = AppDomain.CurrentDomain.BaseDirectory;
    /// string searchPattern = "*.txt";
    ///	SearchOption searchOption = SearchOption.TopDirectoryOnly; 
    /// 
    /// foreach (FileData file in FastDirectoryEnumerator.EnumerateFiles(path, searchPattern, searchOption))
    /// {
    ///   Console.WriteLine(file);
    /// }
    /// </code>   
    public static IEnumerable<FileData> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
    {
      if(path == null)
        throw new ArgumentNullException("path");
      if (searchPattern == null)
        throw new ArgumentNullException("searchPattern");
      // Any value other than the two defined SearchOption members, such as a cast integer, is
      // rejected here rather than during iteration.
      if (searchOption != SearchOption.TopDirectoryOnly && searchOption != SearchOption.AllDirectories)
        throw new ArgumentOutOfRangeException("searchOption");

      // Resolving now fixes a relative path against the current directory at call time, so a later
      // change of current directory does not move the search.
      path = Path.GetFullPath(path);

      return new FileEnumerable(path, searchPattern, searchOption);
    }

    /// <summary>
    /// Returns the names of files (including their paths) that match specified
    /// search pattern in a specific directory (including subdirectories) 
    /// that satisfy specific conditions, optionally searching subdirectories.
    /// </summary>
    /// <param name="path">The directory to search in.</param>
    /// <param name="searchPattern">The search string to match against the files in path.</param>
    /// <param name="searchOption">One of the SearchOption values that specifies whether
    /// the search operation should include all subdirectories or only the current directory.</param>
    /// <returns>An Array of the full names (including paths) for the matching files
    /// or empty Array if none were found.</returns> 
    
    public static FileData[] GetFiles(string path, string searchPattern, SearchOption searchOption)
    {
      // Runs the whole search before returning; when nothing matches, the result is a zero-length
      // array, not null.
      List<FileData> files = new List<FileData>(EnumerateFiles(path, searchPattern, searchOption));

      FileData[] fileNames = new FileData[files.Count];
      files.CopyTo(fileNames);

      return fileNames;
    }

    /// <summary>
    /// Returns true if the directory exists and contains no files or subdirectories.
    /// </summary>
    internal static bool IsDirectoryEmpty(string path)
    {
      if (Directory.Exists(path))
      {
        // includeDirectories is true, so a folder that holds only subfolders counts as not empty.
        using (FileEnumerator enumerator = new FileEnumerator(path, "*", SearchOption.TopDirectoryOnly, true))
        {
        while (enumerator.MoveNext())
        {
          // FindFirstFile with "*" also reports the "." and ".." entries, which are ignored here
          // so that they do not count as contents.
          if (enumerator.Current.Name != "." && enumerator.Current.Name != "..")
            return false;
        }
        return true;
        }
      }
      // A path that does not exist gives false, not true.
      return false;
    }

    /// <summary>
    /// Lets the P/Invoke calls below skip the runtime's stack walk for the unmanaged-code
    /// permission on each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    sealed class FileEnumerator : System.Collections.Generic.IEnumerator<FileData>
    {
      /// <summary>
      /// One folder in a recursive walk. subdirectories stays null while the folder's own entries
      /// are still being read with FindFirstFile and FindNextFile. It is filled with the child
      /// folders once that scan ends, and from then on the frame only hands out those children one
      /// at a time.
      /// </summary>
      internal sealed class DirectoryFrame
      {
        public readonly string path;
        public Stack<string> subdirectories;

        public DirectoryFrame(string path)
        {
          this.path = path;
        }
      }

      /// <summary>
      /// directory is the folder being scanned at the moment and changes as the walk descends and
      /// climbs back; Current reads it, so each FileData is built with the folder of the entry just
      /// found.
      /// </summary>
      string directory;
      string searchPattern;
      SearchOption searchOption;

      // Directories that will shortly be recursed into.
      Stack<DirectoryFrame> searchStack;
      /// <summary>
      /// currentSearchData is the frame for directory; parent frames wait on searchStack, which
      /// exists only for AllDirectories and stays null otherwise.
      /// </summary>
      DirectoryFrame currentSearchData;

      FindHandle searchHandle;
      /// <summary>
      /// A single buffer reused by every native call; each FindFirstFile or FindNextFile overwrites
      /// it with the entry just found.
      /// </summary>
      WIN32_FIND_DATA win32FindData = new WIN32_FIND_DATA();

      bool includeDirectories = false;

      /// <summary>
      /// CharSet.Auto selects the Unicode entry point on Windows NT systems, and SetLastError keeps
      /// the Win32 error code readable through Marshal.GetLastWin32Error.
      /// </summary>
      [DllImport("kernel32.dll", EntryPoint = "FindFirstFile", SetLastError = true, CharSet = CharSet.Auto)]
      static extern FindHandle FindFirstFile(string lpFileName, [In, Out] WIN32_FIND_DATA lpFindFileData);

      [DllImport("kernel32.dll", EntryPoint = "FindNextFile", SetLastError = true, CharSet = CharSet.Auto)]
      static extern bool FindNextFile(FindHandle hFindFile, [In, Out, MarshalAs(UnmanagedType.LPStruct)] WIN32_FIND_DATA lpFindFileData);
      
      public FileEnumerator(string directory, string searchPattern, SearchOption searchOption, bool includeDirectories)
      {
        this.directory = directory;
        this.searchPattern = searchPattern;
        this.searchOption = searchOption;
        currentSearchData = new DirectoryFrame(directory);
        this.includeDirectories = includeDirectories;

        if (this.searchOption == SearchOption.AllDirectories)
          searchStack = new Stack<DirectoryFrame>();
      }

      public FileData Current
      {
        get
        {
          // Builds a new FileData on every read from directory and the shared buffer, so it has
          // meaning only after MoveNext has returned true.
          return new FileData(directory, win32FindData);
        }
      }

      public void Dispose()
      {
        // Closes only the handle of the folder being scanned at that moment; a null handle means
        // no search was started.
        if (searchHandle != null) searchHandle.Close();
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return new FileData(directory, win32FindData);
        }
      }

      /// <summary>
      /// Advances to the next matching entry, walking subfolders depth first for AllDirectories.
      /// Example with pattern "*.txt" and a root R holding a.txt and folders S1 and S2: the first
      /// call opens R\*.txt and returns a.txt. The next call fails FindNextFile, stores [S1, S2] in
      /// R's frame, pushes R's frame, pops S2 and restarts there. When S2 is done and has no
      /// subfolders, R's frame is popped, its search is skipped because subdirectories is set, and
      /// S1 comes next.
      /// </summary>
      public bool MoveNext()
      {
        bool retVal = false;

        //If the subdirectories are not collected yet, then this directory
        //is still being searched.
        if (currentSearchData.subdirectories == null)
        {
          if (searchHandle == null)
          {
            // Demands path-discovery permission for each folder before its search starts; if the
            // demand is denied, a SecurityException is thrown out of MoveNext.
            new FileIOPermission(FileIOPermissionAccess.PathDiscovery, directory).Demand();

            // The pattern is joined to the folder path, so it filters the names inside each
            // folder; the subfolders to descend into are read separately and are not filtered by
            // it.
            string searchDir = Path.Combine(directory, searchPattern);

            searchHandle = FindFirstFile(searchDir, win32FindData);
            // FindFirstFile returns an invalid handle when nothing matches or the folder cannot be
            // read; that ends the folder's scan without an exception.
            retVal = !searchHandle.IsInvalid;
          }
          else retVal = FindNextFile(searchHandle, win32FindData);
        }

        //If we couldn't find a file and are doing a recursive search
        //then search sub-folders.
        if (retVal)
        {
					// Directory entries are dropped by calling MoveNext again, which reads the
					// next entry from the same handle; for EnumerateFiles this also skips "." and
					// "..".
					if ((this.win32FindData.dwFileAttributes & FileAttributes.Directory) == FileAttributes.Directory && !includeDirectories)
						return MoveNext();
        }
        else if (searchOption == SearchOption.AllDirectories)
        {
          if (currentSearchData.subdirectories == null)
          {
            // Uses the standard call to list child folders without applying searchPattern; any
            // exception it throws, such as for an unreadable folder, propagates out of MoveNext.
            string[] subDirsArray = System.IO.Directory.GetDirectories(directory);

            currentSearchData.subdirectories = new Stack<string>(subDirsArray);
          }

          if (currentSearchData.subdirectories.Count > 0)
          {
            // A Stack built from the array pops the last folder first, so children are visited in
            // reverse of the order GetDirectories returned them.
            string subDir = currentSearchData.subdirectories.Pop();

            //Recurse into sub-folder.

            searchStack.Push(currentSearchData);

            // The parent frame was pushed before switching, so the walk can resume its remaining
            // children later; clearing searchHandle makes the recursive call start a fresh
            // FindFirstFile in the child.
            directory = subDir;

            if (searchHandle != null) searchHandle.Close();
            searchHandle = null;
            currentSearchData = new DirectoryFrame(directory);

            //Call ourselves again, now with the new searchPath.
            return MoveNext();
          }

          // No children are left here, so the walk climbs back to the parent frame; that frame's
          // subdirectories is already set, so the recursive call skips the search and goes
          // straight to its next child.
          if (searchStack.Count > 0)
          {
            currentSearchData = searchStack.Pop();
            directory = currentSearchData.path;

            // The handle still belongs to the finished child folder and is released before the
            // walk continues in the parent.
            if (searchHandle != null)
            {
              searchHandle.Close();
              searchHandle = null;
            }

            //Make a recursive call to self.
            return MoveNext();
          }
        }

        // False only when the current folder is exhausted and, for a recursive search, no frames
        // remain.
        return retVal;
      }

      #region Reset

      /// <summary>
      /// Closes and drops the current handle; a later MoveNext in a folder whose scan has not finished
      /// then calls FindFirstFile again for the current directory.
      /// </summary>
      public void Reset()
      {
        if (searchHandle != null) searchHandle.Close();
        searchHandle = null;
      }

      #endregion
    }

    /// <summary>
    /// Owns a native find handle: base(true) marks it as owned, so Close, Dispose or finalization
    /// calls ReleaseHandle, and the base class treats zero and INVALID_HANDLE_VALUE as invalid.
    /// </summary>
    sealed class FindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
      /// <summary>
      /// The ReliabilityContract is needed because ReleaseHandle runs in a constrained execution
      /// region and may only call methods that promise not to corrupt state.
      /// </summary>
      [DllImport("kernel32.dll", EntryPoint = "FindClose")]
      [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
      static extern bool FindClose(IntPtr hFindFile);

      /// <summary>
      /// The parameterless constructor lets the interop marshaller create the handle object when
      /// FindFirstFile returns.
      /// </summary>
      internal FindHandle() : base(true)
      {
      }

      protected override bool ReleaseHandle()
      {
        return FindClose(this.handle);
      }
    }
  }
}
