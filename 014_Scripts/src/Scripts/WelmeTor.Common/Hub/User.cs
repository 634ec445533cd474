using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelmeTor.Common.Hub
{
    /// <summary>
    /// Basic information about any WelmeTor user.
    /// Each user may be part of various types of projects as consultant/employee or client/customer.
    /// </summary>
    public class User
    {
        /// <summary>
        /// First Name of the user
        /// </summary>
        public string FirstName;

        /// <summary>
        /// Last Name of the user
        /// </summary>
        public string LastName;

        /// <summary>
        /// Contains third party apps that can be used as alternative acccount login to WelmeTor
        /// </summary>
        public Dictionary<string, OAuth> OAuth;
    }

    /// <summary>
    /// Contains information about the permission between one user and a project for validation between
    /// projects and internal resoures.
    /// p.s. All values assumed as false by default
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Each flag defaults to false, so a JSON payload that omits a flag leaves that operation
        /// denied rather than undefined.
        /// </summary>
        public bool Create = false;

        /// <summary>
        /// Read stands alone; nothing in this class makes Create, Update or Delete imply Read, so
        /// each needed flag must be set explicitly.
        /// </summary>
        public bool Read = false;

        /// <summary>
        /// Update and Delete are separate flags, so granting one never grants the other.
        /// </summary>
        public bool Update = false;

        public bool Delete = false;
    }

    /// <summary>
    /// Contains information about the permission between one user and a project for validation between
    /// projects and internal resoures.
    /// </summary>
    public class ProjectUser
    {
        /// <summary>
        /// Project member email.
        /// </summary>
        public string Email;

        /// <summary>
        /// Person first name.
        /// </summary>
        public string FirstName;

        /// <summary>
        /// Person last name.
        /// </summary>
        public string LastName;

        /// <summary>
        /// Determines the permissions for this account regarding a project.
        /// </summary>
        public Permission Permissions;
    }

    /// <summary>
    /// Information about other accounts integrated with WelmeTor as alternative login methods and to integrate data into WelmeTor.
    /// </summary>
    public class OAuth
    {
        /// <summary>
        /// User ID on WelmeTor Accounts server - only information supplied by the WelmeTor account server
        /// </summary>
        public uint UserID;

        /// <summary>
        /// App name that was integrated with the WelmeTor Account server with oauth libraries.
        /// </summary>
        public string AppName;

        /// <summary>
        /// User ID on the external App, used to fetch any information in the future or try to lock the user account based on this access level
        /// </summary>
        public string AppUserID;

        /// <summary>
        /// User email address supplied by the other App
        /// </summary>
        public string AppUserEmail;

        /// <summary>
        /// Username, it can be any string. It's more a way to identify the user in front of the other applications.
        /// </summary>
        public string AppUsername;
    }
}
