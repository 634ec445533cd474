using System;
using System.Collections.Generic;
using System.IO;

namespace UMod.Shared
{
    /// <summary>
    /// Static path helpers. Path comparisons first turn '\\' into '/', so paths with mixed
    /// separators compare equal.
    /// </summary>
    public static class FileSystemUtil
    {
        /// <summary>
        /// NormalizeFile and NormalizeDirectory replace every occurrence of this separator with
        /// unixPathSeparator.
        /// </summary>
        public static char windowsPathSeparator = '\\';
        public static char unixPathSeparator = '/';

        /// <summary>
        /// The root directory of the project
        /// </summary>
        public static DirectoryInfo ProjectDirectory { get { return new DirectoryInfo(UnityEngine.Application.dataPath); } }

        /// <summary>
        /// Safely deletes all files in directory and optionally (reccursive) in sub-directories and the directory itself if all files are deleted.
        /// </summary>
        /// <param name="directory">The directory info to delete.</param>
        /// <param name="reccursive">Should the system reccursively delete all files in sub-directories.</param>
        /// <param name="deleteReadOnlyFiles">Should the system delete read-only files.</param>
        public static void SafeDeleteFolder(DirectoryInfo directory, bool reccursive = true, bool deleteReadOnlyFiles = true)
        {
            // A null or missing directory does nothing and throws nothing.
            if (directory == null) return;
            if (!directory.Exists) return;

            // handle sub-directories first
            if(reccursive)
            {
                // Sub-directories are emptied and removed before this directory's own files. The
                // parameterless Delete below only succeeds on an empty directory.
                DirectoryInfo[] subdir = directory.GetDirectories();
                foreach(DirectoryInfo dir in subdir)
                {
                    SafeDeleteFolder(dir, reccursive, deleteReadOnlyFiles);
                }
            }

            // then handle the files in the directory
            FileInfo[] childFiles = directory.GetFiles();
            foreach(FileInfo file in childFiles)
            {
                SafeDeleteFile(file, deleteReadOnlyFiles);
            }

            // Failures are swallowed. If any file or sub-directory survived, for example a
            // read-only file kept because deleteReadOnlyFiles is false, the directory stays and no
            // error is reported.
            try
            {
                // the delete directory itself. This will fail if some files were not deleted.
                directory.Delete();
            }
            catch { }
        }

        /// <summary>
        /// Safely deletes a file.
        /// </summary>
        /// <param name="file">The file to be deleted.</param>
        /// <param name="deleteReadOnlyFile">Should the system delete read-only files.</param>
        /// <returns>True if the file was deleted, false if the file could not be deleted.</returns>
        public static bool SafeDeleteFile(FileInfo file, bool deleteReadOnlyFile = true)
        {
            // Null and missing files both return false, the same result as a failed delete.
            if (file == null) return false;
            if (!file.Exists) return false;

            if(deleteReadOnlyFile)
            {
                // The read-only attribute is cleared before deleting, because the attribute can
                // block Delete. This step sits outside the try, so exceptions from changing the
                // attribute are not caught.
                if(file.IsReadOnly)
                {
                    file.IsReadOnly = false;
                }
            }

            // Any exception from Delete is reported as false rather than thrown.
            try
            {
                file.Delete();
            }
            catch  
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Safely copies all files in a directory reccursively (sub-directories) to the specified destination.
        /// </summary>
        /// <param name="directory">The source directory.</param>
        /// <param name="to">The destination.</param>
        /// <param name="OnCopyFile">Copy callback. Triggered when a file is copied.</param>
        /// <param name="reccursive">Should the system copy files in sub-directories.</param>
        /// <param name="overwrite">Should the system overwrite existing files.</param>
        /// <param name="copyReadOnlyFiles">Should the system copy read-only files.</param>
        public static void SafeCopyDirectory(DirectoryInfo directory, DirectoryInfo to, Action<FileInfo> OnCopyFile = null, bool reccursive = true, bool overwrite = true, bool copyReadOnlyFiles = true)
        {
            // A null source or destination, or a missing source, does nothing.
            if (directory == null || to == null) return;
            if (!directory.Exists) return;

            // The destination is created on demand, so callers may pass a target that does not
            // exist yet.
            if (!to.Exists) to.Create();

            // copy sub-directories first
            if (reccursive)
            {
                DirectoryInfo[] subdir = directory.GetDirectories();
                foreach (DirectoryInfo dir in subdir)
                {
                    // CreateSubdirectory returns the existing directory when one is already there,
                    // so repeated copies merge into the same tree.
                    var next = to.CreateSubdirectory(dir.Name);
                    SafeCopyDirectory(dir, next, OnCopyFile, reccursive, overwrite, copyReadOnlyFiles);
                }
            }

            // copy files in the current directory
            FileInfo[] childFiles = directory.GetFiles();
            foreach(FileInfo childFile in childFiles)
            {
                var dest = Path.Combine(to.FullName, childFile.Name);

                // copy the file
                var result = SafeCopyFile(childFile, dest, overwrite, copyReadOnlyFiles);
                // The callback fires only for files that were actually copied. It receives the
                // source FileInfo, not the destination.
                if(result)
                {
                    // trigger callback to notify event
                    if(OnCopyFile != null)
                        OnCopyFile(childFile);
                }
            }
        }

        /// <summary>
        /// Safely copy a file to a destination.
        /// </summary>
        /// <param name="file">The file to be copied.</param>
        /// <param name="destination">The destination path.</param>
        /// <param name="overwrite">Should the system overwrite an existing file.</param>
        /// <param name="copyReadOnlyFile">Should the system copy read-only files.</param>
        /// <returns>True if the file was copied, false if the file could not be copied.</returns>
        public static bool SafeCopyFile(FileInfo file, string destination, bool overwrite = true, bool copyReadOnlyFile = true)
        {
            if (file == null) return false;
            if (!file.Exists) return false;

            try
            {
                // With copyReadOnlyFile false, a read-only source is skipped and returns false,
                // the same as a failed copy.
                if (file.IsReadOnly)
                    if(!copyReadOnlyFile) return false;

                // With overwrite false, an existing destination makes CopyTo throw, and that is
                // returned as false.
                file.CopyTo(destination, overwrite);
            }
            catch 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same contract as SafeCopyFile, but with no overwrite option. An existing destination
        /// makes MoveTo throw, which returns false.
        /// </summary>
        public static bool SafeMoveFile(FileInfo file, string destination, bool moveReadOnlyFile = true)
        {
            if (file == null) return false;
            if (!file.Exists) return false;

            try
            {
                if (file.IsReadOnly)
                    if (!moveReadOnlyFile) return false;

                file.MoveTo(destination);
            }
            catch 
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts files only, not directories. A null or missing directory counts as 0. Example: 2
        /// files plus a sub-directory holding 3 files gives 5 when recursive and 2 when not.
        /// </summary>
        public static int GetFileCount(DirectoryInfo directory, bool reccursive = true)
        {
            if (directory == null) return 0;
            if (!directory.Exists) return 0;

            int fileCount = 0;

            // handle sub-directories first
            if (reccursive)
            {
                DirectoryInfo[] subdir = directory.GetDirectories();
                foreach (DirectoryInfo dir in subdir)
                {
                    fileCount += GetFileCount(dir, reccursive);
                }
            }

            // then handle the files in the directory
            FileInfo[] childFiles = directory.GetFiles();
            foreach (FileInfo file in childFiles)
            {
                fileCount++;
            }

            return fileCount;
        }

        /// <summary>
        /// Checks if a child directory is a decenendant of the project's Assets folder.
        /// </summary>
        /// <param name="child">The directory being evaluated.</param>
        /// <returns>True if the child is a decenendant otherwise false if not.</returns>
        public static bool IsSubDirectoryOfAssets(DirectoryInfo child)
        {
            // The Assets root is Application.dataPath, the same directory as ProjectDirectory.
            var root = new DirectoryInfo(UnityEngine.Application.dataPath);
            return IsSubDirectoryOf(root, child);
        }

        /// <summary>
        /// Checks if a child directory is a decenendant of the root directory.
        /// </summary>
        /// <param name="root">The root directory.</param>
        /// <param name="child">The directory being evaluated.</param>
        /// <returns>True if the child is a decenendant otherwise false if not.</returns>
        public static bool IsSubDirectoryOf(DirectoryInfo root, DirectoryInfo child)
        {
            // Tests for a strict descendant only. Passing the root itself returns false, because
            // only the child's ancestors are compared with the root. Names are compared with
            // ordinal ==, so case matters. Example: root "P/Assets" and child "P/Assets/Mods/A"
            // returns true.
            if (root == null || child == null) return false;

            root = NormalizeDirectory(root);
            child = NormalizeDirectory(child);

            var parent = child;
            // The loop breaks with parent non-null only when parent.Parent equals the root.
            // Otherwise it climbs to null.
            while(parent != null)
            {
                // check if this parent is the root
                if(parent.Parent != null)
                {
                    if (parent.Parent.FullName == root.FullName)
                    {
                        break;
                    }
                }

                // go to the next parent
                parent = parent.Parent;
            }

            return parent != null;
        }

        /// <summary>
        /// Checks if a directory name is a part of the path.
        /// </summary>
        /// <param name="info">Info containing path.</param>
        /// <param name="directoryName">Directory name.</param>
        /// <returns>True if directory name exists in path otherwise false.</returns>
        public static bool IsDirectoryNameInPath(FileInfo info, string directoryName)
        {
            // Only the file's containing directory and its ancestors are searched, never the file
            // name itself.
            if (info == null) return false;
            var dirInfo = info.Directory;

            return IsDirectoryNameInPath(dirInfo, directoryName);
        }

        /// <summary>
        /// Checks if a directory name is a part of the path.
        /// </summary>
        /// <param name="path">Info containing path.</param>
        /// <param name="directoryName">Directory name.</param>
        /// <returns>True if directory name exists in path otherwise false.</returns>
        public static bool IsDirectoryNameInPath(DirectoryInfo path, string directoryName)
        {
            if (path == null) return false;

            bool found = false;

            var parent = path;
            // Matching is case-insensitive through invariant upper-casing. directoryName must be
            // non-null, or ToUpperInvariant throws.
            string directory = directoryName.ToUpperInvariant();

            while (parent != null)
            {
                // The filesystem root has no Parent, so its name is never matched.
                if (parent.Parent != null)
                {
                    string currentLevelDirectory = parent.Name.ToUpperInvariant();
                    if (string.Compare(currentLevelDirectory, directory) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                parent = parent.Parent;
            }

            return found;
        }

        /// <summary>
        /// Remvoves a directory name from the path.
        /// </summary>
        /// <param name="info">Info containing path.</param>
        /// <param name="directoryName">Directory name.</param>
        /// <returns>A new FileInfo without the specified directory name.</returns>
        public static FileInfo StripDirectoryNameInPath(FileInfo info, string directoryName)
        {
            if (info == null) return null;

            // The number of segments in the path as written limits how far the walk climbs.
            // Example: "Assets/Mods/a.txt" gives 2 segments, so only "Mods" and "Assets" are
            // visited. Stripping "Mods" then yields "Assets/a.txt" instead of an absolute path.
            string full = Path.GetDirectoryName(info.ToString());
            string[] sections = full.Split('/', '\\');

            var parent = info.Directory;
            var pathStack = new Stack<DirectoryInfo>();

            int iterations = 0;
            while(parent != null && iterations < sections.Length)
            {
                // Names are compared case-sensitively here, unlike IsDirectoryNameInPath. Every
                // matching segment is removed, not just the first.
                if (parent.Name != directoryName)
                    pathStack.Push(parent);

                parent = parent.Parent;
                iterations++;
            }

            // If every visited segment was stripped, only the bare file name remains.
            if (pathStack.Count == 0)
                return new FileInfo(info.Name);

            // The stack pops the outermost directory first, which rebuilds the path in
            // root-to-leaf order.
            string partial = pathStack.Pop().Name;
            while(pathStack.Count  > 0)
            {
                partial = Path.Combine(partial, pathStack.Pop().Name);
            }

            var path = new FileInfo(Path.Combine(partial, info.Name));
            return NormalizeFile(path);
        }

        /// <summary>
        /// Remvoves a directory name from the path.
        /// </summary>
        /// <param name="info">Info containing path.</param>
        /// <param name="directoryName">Directory name.</param>
        /// <returns>A new DirectoryInfo without the specified directory name.</returns>
        public static DirectoryInfo StripDirectoryNameInPath(DirectoryInfo info, string directoryName)
        {
            if (info == null) return null;

            var parent = info;
            var pathStack = new Stack<DirectoryInfo>();

            // Unlike the FileInfo overload, this walks all the way to the filesystem root, so the
            // full ancestry is kept minus each segment named directoryName.
            while (parent != null)
            {
                if (parent.Name != directoryName)
                    pathStack.Push(parent);

                parent = parent.Parent;
            }

            // Returns null when every segment was stripped.
            if (pathStack.Count == 0)
                return null;

            string partial = pathStack.Pop().Name;
            while (pathStack.Count > 0)
            {
                partial = Path.Combine(partial, pathStack.Pop().Name);
            }

            var path = new DirectoryInfo(partial);
            return NormalizeDirectory(path);
        }

        /// <summary>
        /// Full paths are compared ignoring case and separator style. Example: "C:\\A\\b.txt"
        /// equals "c:/a/B.TXT".
        /// </summary>
        public static bool CheckFileEquality(FileInfo a, FileInfo b)
        {
            if (a == null || b == null) return false;

            a = NormalizeFile(a);
            b = NormalizeFile(b);

            string path1 = a.FullName.ToUpperInvariant();
            string path2 = b.FullName.ToUpperInvariant();

            return string.Compare(path1, path2) == 0;
        }

        /// <summary>
        /// NormalizeDirectory trims trailing separators, so "X/" and "X" compare equal.
        /// </summary>
        public static bool CheckDirectoryEquality(DirectoryInfo a, DirectoryInfo b)
        {
            if (a == null || b == null) return false;

            a = NormalizeDirectory(a);
            b = NormalizeDirectory(b);

            string path1 = a.FullName.ToUpperInvariant();
            string path2 = b.FullName.ToUpperInvariant();

            return string.Compare(path1, path2) == 0;
        }

        public static FileInfo NormalizeFile(FileInfo info)
        {
            if (info == null) return null;
            // ToString returns the path as it was given, not FullName, so relative paths stay
            // relative after normalizing.
            string path = info.ToString();
            if (string.IsNullOrEmpty(path)) return info;

            path = path.Replace(windowsPathSeparator, unixPathSeparator);
            return new FileInfo(path);
        }

        public static DirectoryInfo NormalizeDirectory(DirectoryInfo info)
        {
            if (info == null) return null;
            string path = info.ToString();
            if (string.IsNullOrEmpty(path)) return info;

            path = path.Replace(windowsPathSeparator, unixPathSeparator);
            // Trims trailing separators, so "Assets/Mods/" and "Assets/Mods" yield the same
            // DirectoryInfo.
            path = path.TrimEnd(unixPathSeparator);

            return new DirectoryInfo(path);
        }
    }
}
