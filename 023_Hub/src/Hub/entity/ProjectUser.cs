/*
 * A project member's email, first and last names, and Permission flags.
 */
namespace WelmeTor.Common.Hub
{
    public class ProjectUser
    {
        public string Email;
        public string FirstName;
        public string LastName;
        public Permission Permissions;
    }
}
