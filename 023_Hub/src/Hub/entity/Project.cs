/*
 * Project record: ID, name, code name, client, description and creation time.
 */
using System;

namespace WelmeTor.Common.Hub
{
    public class Project
    {
        public string Client;
        public string CodeName;
        public DateTime CreationDate;
        public string Description;
        public string ID;
        public string Name;
    }
}
