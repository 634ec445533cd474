using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Basic information about a WelmeTor project.
    /// Each project belongs to one and only one <see cref="Organization">Organization</see>
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Comments regarding deliverance to clients
        /// </summary>
        public string Client;

        /// <summary>
        /// Name of project that can identify the project with a specific naming convention that is used by other applications (Do not duplicate!)
        /// </summary>
        public string CodeName;

        /// <summary>
        /// Identify when the project start datetime
        /// </summary>
        public DateTime CreationDate;

        /// <summary>
        /// Describe the main goal of the project
        /// </summary>
        public string Description;

        /// <summary>
        /// Unique ID of the project
        /// </summary>
        public string ID;

        /// <summary>
        /// Human friendly name, just like a project nickname it's visible by others and is easier to read/comunicate
        /// </summary>
        public string Name;
    }
}
