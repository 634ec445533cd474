using Newtonsoft.Json;
using System;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Information aboyt an Attachment
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// UTC Datetime of creation
        /// </summary>
        public DateTime CreationDate;

        /// <summary>
        /// The filename includes extension
        /// </summary>
        public string FileName;

        /// <summary>
        /// The relative file path on hub server
        /// </summary>
        public string FilePath;

        /// <summary>
        /// Unique ID of the attachment
        /// </summary>
        public string ID;
    }
}
