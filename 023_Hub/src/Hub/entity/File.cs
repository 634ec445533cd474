/*
 * FileObject describes a file or directory entry with project and parent IDs; Children nests
 * entries into a tree.
 */
using System.Collections.Generic;

namespace WelmeTor.Common.Hub
{
    public class FileObject
    {
        public string ID;
        public string ProjectID;
        public bool IsDirectory;
        public string ParentID;
        public string FileName;
        public string FilePath;
        public string URL;
        public List<FileObject> Children;
    }
}
