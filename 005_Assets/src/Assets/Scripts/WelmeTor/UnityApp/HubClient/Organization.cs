/*
 * Plain data records for hub organizations, issue types and statuses, users, and the highlighted
 * elements attached to an issue.
 */
namespace WelmeTor.UnityApp
{
    public class HubOrganization
    {
        public string AccountName;
        public string Name;
    }

    public class HubIssueType
    {
        public string ID;
        public string Name;
        public int OrderIndex;
        public string ColorCode;
        public bool IsAllowed;
        /// <summary>
        /// Starts as an empty object, so callers can add entries without checking for null.
        /// </summary>
        public WelmeTor.Json.JsonObject Extensions = new WelmeTor.Json.JsonObject();
    }
    
    public class HubIssueStatus
    {
        public string ID;
        public string Name;
        public int OrderIndex;
        public string ColorCode;
        public bool IsDefaultActive;
    }

    public class HubUsers
    {
        public string Email;
        public string FirstName;
        public string LastName;
    }

    public class HubUGC
    {
        /// <summary>
        /// Starts as an empty list, so callers can add highlights without checking for null.
        /// </summary>
        public System.Collections.Generic.List<HubHighlightElement> HighlightedElements = new System.Collections.Generic.List<HubHighlightElement>();
    }
}
