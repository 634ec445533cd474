/*
 * Reads the startup switches, all prefixed --welmetor, into one Options object and caches the
 * first complete result. Parse returns the cached object when there is one and otherwise calls
 * ParseNew. ParseNew scans the arguments, fills fields by matching the text before the first '=',
 * and returns null unless a folder name was supplied.
 */
using System.IO;
using WelmeTor.Format;
using WelmeTor.Json;

namespace WelmeTor.Integration.Unity.CommandLine
{
    //
    // These are the command line parameters available when starting up the application
    //
    public class Options
    {
        
        /// <summary>
        /// Strips one pair of matching outer quotes, double or single: "abc" and 'abc' both become
        /// abc, while "abc' is left unchanged.
        /// </summary>
        private static string FixString(string value)
        {
            if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                value = value.Substring(1, value.Length - 2);
            }
            else
            {
                if (value.StartsWith("'") && value.EndsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2);
                }
            }

            return value;
        }

        private static Options _instance;

        /// <summary>
        /// Only a non-null result is cached, so while the required switch is missing every call
        /// parses again; once a result is cached, later args are ignored.
        /// </summary>
        public static Options Parse(string[] args = null)
        {
            if (_instance != null)
            {
                return _instance;
            }

            return _instance = ParseNew(args);
        }

        public static Options ParseNew(string[] args = null)
        {
            // Falls back to the process command line when no array is passed.
            args = args ?? System.Environment.GetCommandLineArgs();


            var options = new Options();
            foreach (var arg in args)
            {
                if (arg.ToLower().StartsWith("--welmetor"))
                {
                    // The value is everything after the first '=', so --welmetor-user-name=a=b
                    // yields a=b, and a switch with no '=' gets an empty value; switch names
                    // compare case-insensitively.
                    var items = arg.Split('=');

                    var value = items.Length <= 1 ? "" : arg.Substring(items[0].Length + 1);


                    if (items[0].ToLower() == "--welmetor-folder-name")
                    {
                        options.FolderName = FixString(value);
                        // A relative folder name is resolved against the library directory, so
                        // --welmetor-folder-name=proj becomes proj under that directory's full
                        // path.
                        if (!Path.IsPathRooted(options.FolderName))
                        {
                            options.FolderName =
                                Path.Combine(WelmeTor.Format.WelmeTor.LibraryDirectoryInfo.FullName, options.FolderName);
                        }
                    }

                    if (items[0].ToLower() == "--welmetor-server-address")
                    {
                        options.ServerAddress = FixString(value);
                    }

                    // Boolean switches are set by their presence alone; any value after '=' is
                    // ignored.
                    if (items[0].ToLower() == "--welmetor-multi-user")
                    {
                        options.MultiUser = true;
                    }

                    if (items[0].ToLower() == "--welmetor-internet")
                    {
                        options.Internet = true;
                    }

                    if (items[0].ToLower() == "--welmetor-connection-code")
                    {
                        options.ConnectionCode = FixString(value);
                    }

                    if (items[0].ToLower() == "--welmetor-user-name")
                    {
                        options.UserName = FixString(value);
                    }

                    if (items[0].ToLower() == "--welmetor-standalone")
                    {
                        options.IsStandalone = true;
                    }

                    if (items[0].ToLower() == "--welmetor-trial")
                    {
                        options.TrialDays = FixString(value);
                    }

                    if (items[0].ToLower() == "--welmetor-is-client")
                    {
                        options.IsClient = true;
                    }

                    if (items[0].ToLower() == "--welmetor-is-beta")
                    {
                        options.IsBeta = true;
                    }

                    if (items[0].ToLower() == "--welmetor-language")
                    {
                        options.Language = FixString(value);
                    }
                }
            }

            // ServerAddress starts at the loopback default and is only ever replaced with non-null
            // text, so in practice a missing --welmetor-folder-name is what makes this return
            // null.
            if (options.FolderName == null || options.ServerAddress == null)
            {
                return null;
            }

            return options;
        }

        public bool MultiUser;
        public bool Internet;
        public string ConnectionCode;
        public string ServerAddress = "127.0.0.1";
        public string FolderName;
        public string UserName;
        public string TrialDays;
        public bool IsClient;
        public bool IsBeta;
        public bool IsStandalone;
        public string Language;
    }
}
