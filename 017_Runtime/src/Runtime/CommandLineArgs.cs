using System.IO;
using WelmeTor.UnityApp.Bridge;

namespace WelmeTor.UnityApp.Common
{
    /// <summary>
    /// Parsed once from the process arguments. Only arguments starting with the case-sensitive
    /// prefix "--welmetor" are considered, unknown keys are ignored, and for repeated keys the last
    /// one wins.
    /// </summary>
    public static class CommandLineArgs
    {
        public static readonly bool IsMultiUser;
        public static readonly string FolderName;
        public static readonly string ServerAddress;
        // Base address of the analytics and IP/weather services (--welmetor-analytics-address); none by default.
        public static readonly string AnalyticsAddress;
        public static readonly string UserName;
        public static readonly Language PreferredLanguage;

        static CommandLineArgs()
        {
            FolderName = string.Empty;
            ServerAddress = string.Empty;
            AnalyticsAddress = string.Empty;
            UserName = string.Empty;
            PreferredLanguage = Language.Default;

            foreach (var arg in System.Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith("--welmetor"))
                {
                    string c = arg;
                    // A flag written without "=" counts as "true".
                    string val = "true";
                    if (arg.Contains("="))
                    {
                        // The key is the text before the first '='. Every occurrence of the key is
                        // then stripped from the argument, and afterwards every '=' is removed, so
                        // values cannot contain '='. For example, "--welmetor-folder-name=a=b"
                        // gives "ab".
                        c = arg.Split('=')[0];
                        val = arg.Replace(c, "");
                    }
                    // Keys match case-insensitively; values keep their case.
                    c = c.Trim().ToLower();
                    val = val.Replace("=", "").Trim();
                    switch (c)
                    {
                        case "--welmetor-multi-user":
                            IsMultiUser = val.ToLower() == "true";
                            continue;
                        case "--welmetor-folder-name":
                            FolderName = val;
                            continue;
                        case "--welmetor-server-address":
                            ServerAddress = val;
                            continue;
                        case "--welmetor-analytics-address":
                            // Trailing slashes are removed. For example, "x/" becomes "x".
                            AnalyticsAddress = val.TrimEnd('/');
                            continue;
                        case "--welmetor-user-name":
                            UserName = val;
                            continue;
                        // Codes are case-sensitive; any value other than "en", "cn" or "pr" resets
                        // the language to Default.
                        case "--welmetor-language":
                            PreferredLanguage = Language.Default;
                            if (val == "en")
                            {
                                PreferredLanguage = Language.English;
                            }
                            if (val == "cn")
                            {
                                PreferredLanguage = Language.Chinese;
                            }
                            if (val == "pr")
                            {
                                PreferredLanguage = Language.Portuguese;
                            }
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Null when no folder name was given. Reading the property creates the subfolder if it is
        /// missing, and a relative folder name resolves against the current directory.
        /// </summary>
        public static string ProjectVideosDirPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FolderName))
                {
                    return null;
                }
                string videosDirPath = Path.Combine(FolderName, "videos");
                if (!Directory.Exists(videosDirPath))
                {
                    Directory.CreateDirectory(videosDirPath);
                }
                return videosDirPath;
            }
        }

        public static string ProjectViewportsDirPath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FolderName))
                {
                    return null;
                }
                string viewportsDirPath = Path.Combine(FolderName, "viewports");
                if (!Directory.Exists(viewportsDirPath))
                {
                    Directory.CreateDirectory(viewportsDirPath);
                }
                return viewportsDirPath;
            }
        }
    }
}
