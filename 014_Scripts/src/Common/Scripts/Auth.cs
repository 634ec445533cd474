/*
 * Reads and stores launcher tokens as strings under the current user's Software\WelmeTor registry
 * key.
 */
using Microsoft.Win32;

namespace WelmeTor.Common
{
    class Auth
    {
        public static string GetAuthToken()
        {
            // Any exception, including one from a missing key, yields an empty string; a missing
            // value instead returns null.
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    string s = key.GetValue("_Launcher.Token") as string;
                    return s;
                }
            }
            catch{}
            return "";
        }
        
        public static string GetAuthRefreshToken()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    string s = key.GetValue("_Launcher.RefreshToken") as string;
                    return s;
                }
            }
            catch{}
            return "";
        }
        
        public static void SetAuthTokens(string token, string refreshToken)
        {
            // OpenSubKey does not create the key, so it must already exist.
            using (var key = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor", writable: true))
            {
                // Null or empty tokens leave the stored value as it was, letting callers update
                // just one token.
                if(!string.IsNullOrEmpty(token))
                    key.SetValue("_Launcher.Token", token, RegistryValueKind.String);

                if(!string.IsNullOrEmpty(refreshToken))
                    key.SetValue("_Launcher.RefreshToken", refreshToken, RegistryValueKind.String);
            }
        }
    }
}
