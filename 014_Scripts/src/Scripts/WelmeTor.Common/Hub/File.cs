using Newtonsoft.Json;
using System.Collections.Generic;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// A file or directory entry in a project. When IsDirectory is true, Children can hold nested
    /// entries, and each child's FilePath is relative to its parent directory rather than absolute.
    /// </summary>
    public class FileObject
    {
        /// <summary>
        /// ID of the file
        /// </summary>
        public string ID;

        /// <summary>
        /// Project ID that the file is associated with
        /// </summary>
        public string ProjectID;

        /// <summary>
        /// true if the file is a directory
        /// </summary>
        public bool IsDirectory;

        /// <summary>
        /// The ID of the parent directory
        /// </summary>
        public string ParentID;

        /// <summary>
        /// The name fo the file including its extension
        /// </summary>
        public string FileName;

        /// <summary>
        /// File's path within its project. Absolute path if not child from any directory. Relative path to its parent directory if it is child from directory.
        /// </summary>
        public string FilePath;

        /// <summary>
        /// URL to the file in storage if requested
        /// </summary>
        public string URL;

        /// <summary>
        /// Child files from a file that is a type of directory
        /// </summary>
        public List<FileObject> Children;
    }
}
