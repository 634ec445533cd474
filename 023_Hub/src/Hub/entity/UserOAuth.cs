/*
 * Links a user ID to an app account: app name, app user ID, email and username.
 */
namespace WelmeTor.Common.Hub
{
    public class OAuth
    {
        public uint     UserID = 0;
        public string   AppName = null;
        public string   AppUserID = null;
        public string   AppUserEmail = null;
        public string   AppUsername = null;
    }
}
