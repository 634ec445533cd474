/*
 * Plain record for an attachment: file name, path, identifier and creation time.
 */
using System;

namespace WelmeTor.Common.Hub
{
    public class Attachment
    {
        public DateTime CreationDate;
        public string FileName;
        public string FilePath;
        public string ID;

    }
}
