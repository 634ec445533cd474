/*
 * Reads the launcher and viewer paths from string values under a current-user registry key. It
 * returns null when the key is missing, and an empty string when only the value is missing.
 */
namespace WelmeTor.Format
{
    public class Registry
    {
        private const string Root = "HKEY_CURRENT_USER\\SOFTWARE\\WelmeTor";

        public static string LauncherPath
        {
            get
            {
                return Microsoft.Win32.Registry.GetValue(Root, "LauncherPath", "") as string;
            }
        }

        public static string ViewerPath
        {
            get
            {
                return Microsoft.Win32.Registry.GetValue(Root, "ViewerPath", "") as string;
            }
        }
    }
}
