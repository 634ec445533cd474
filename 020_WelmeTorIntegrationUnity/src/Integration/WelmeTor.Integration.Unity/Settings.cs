/*
 * Finds customization assets and stored user settings for a project. Asset lookups share one
 * pattern: a private helper searches a single directory, and the public method tries the project's
 * settings/customization folder first. If the project yields nothing, it falls back to
 * WelmeTor/settings/customization under the common application data folder. Other members read
 * JSON files for cave settings, account e-mail, proxy and backend data, and read or write two
 * token pairs under the current user's Software\WelmeTor registry key. The cave settings object is
 * cached in a static field until a refresh is forced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Registry = Microsoft.Win32.Registry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelmeTor.Format;
using WelmeTor.Json;

namespace WelmeTor.Integration.Unity
{
    public static class Settings
    {
        /// <summary>
        /// Cached result of GetCaveSettings, shared by all callers and replaced only on first load
        /// or on forceRefresh.
        /// </summary>
        private static CaveSettings _caveSettings;

        static Settings()
        {
            
        }

        /// <summary>
        /// Returns the folder only if it exists; a bad path or any exception gives null, which
        /// callers treat as no project customization.
        /// </summary>
        private static DirectoryInfo GetProjectCustomizationDirectory(string projectPath)
        {
            
            try
            {
                var dir = new DirectoryInfo(Path.Combine(Path.Combine(projectPath, "settings"), "customization"));
                if (dir.Exists)
                {
                    return dir;
                }
            }
            catch
            {
            }

            return null;
        }
        
        /// <summary>
        /// Machine-wide counterpart of GetProjectCustomizationDirectory, with the same
        /// null-when-missing rule.
        /// </summary>
        private static DirectoryInfo GetGlobalCustomizationDirectory()
        {
            try
            {

                // CommonApplicationData is not per user, so this folder serves every user and
                // project on the machine.
                var dir = new DirectoryInfo(Path.Combine(Path.Combine(Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelmeTor"), "settings"), "customization"));

                if (dir.Exists)
                {
                    return dir;
                }
            }
            catch
            {
            }
            return null;
        }
        
        /// <summary>
        /// Prefers the project folder and falls back to the global one; the result can still be
        /// null when neither exists.
        /// </summary>
        private static DirectoryInfo GetDirectoryToUse(string projectPath)
        {
            var customDir = GetProjectCustomizationDirectory(projectPath);

            if (customDir == null)
            {
                customDir = GetGlobalCustomizationDirectory();
            }

            return customDir;
        }
        
        
        
        
        /// <summary>
        /// Reads customization.dat in the given folder as JSON. A null or missing folder or file
        /// gives null, and read or parse errors are written to the console and also give null.
        /// </summary>
        private static CustomizationData GetCustomizationData(DirectoryInfo dir)
        {
            CustomizationData data = null;

            try
            {
                if (dir != null)
                {
                    if (dir.Exists)
                    {
                        var customizationData = new FileInfo(Path.Combine(dir.FullName, "customization.dat"));
                        if (customizationData != null)
                        {
                            if (customizationData.Exists)
                            {
                                data = JsonConvert.DeserializeObject<CustomizationData>(File.ReadAllText(customizationData.FullName));
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Console.WriteLine($@"[GetCustomizationData] Error getting customization data. {exception}");             
            }
            return data;
        }

        /// <summary>
        /// Keeps only the PlacedObjectProjects entries that name existing directories; the result
        /// is never null, only empty when nothing qualifies.
        /// </summary>
        private static List<DirectoryInfo> GetCustomPlacedObjects(DirectoryInfo dir)
        {
            var list = new List<DirectoryInfo>();
            try
            {
                var data=GetCustomizationData(dir);
                if (data != null)
                {
                    if (data.PlacedObjectProjects != null)
                    {
                        foreach (var item in data.PlacedObjectProjects)
                        {
                            var itemDir = new DirectoryInfo(item);
                            if (itemDir != null)
                            {
                                if (itemDir.Exists)
                                {
                                    list.Add(itemDir);
                                }
                            }
                        }
                    }
                }
                
            }
            catch
            {
            }

            return list;
        }
        
        
        /// <summary>
        /// Collects image files whose name contains custom_splash_screen. The extension test
        /// ignores case but the name test does not, so my_custom_splash_screen.PNG matches and
        /// Custom_Splash_Screen.png does not.
        /// </summary>
        private static List<string> GetCustomSplashScreensFromDir(DirectoryInfo dir)
        {
            var list = new List<string>();
            try
            {
                if (dir != null)
                {
                    if (dir.Exists)
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            var ext = file.Extension.ToLower();
                            if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                            {
                                continue;
                            }

                            if (file.Name.Contains("custom_splash_screen"))
                            {
                                list.Add(file.FullName);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // An empty result becomes null so the caller's fallback check treats no matches the
            // same as no folder.
            if (list.Count <= 0)
            {
                return null;
            }

            return list;
        }
        
        
        
        /// <summary>
        /// Falls back to the global folder when the project list is empty, which also happens when
        /// the project lists only paths that no longer exist.
        /// </summary>
        public static List<DirectoryInfo> GetCustomPlacedObjects(string projectPath)
        {
            
            try
            {
                var list = GetCustomPlacedObjects(GetProjectCustomizationDirectory(projectPath));
                // An exception anywhere here yields null, although the per-directory helper itself
                // always returns a list.
                if (list == null || list.Count == 0)
                {
                    list = GetCustomPlacedObjects(GetGlobalCustomizationDirectory());
                }

                return list;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Gives null when neither folder holds a matching image.
        /// </summary>
        public static List<string> GetCustomSplashScreens(string projectPath)
        {
            try
            {
                
                var list = GetCustomSplashScreensFromDir(GetProjectCustomizationDirectory(projectPath));
                if (list == null || list.Count == 0)
                {
                    list = GetCustomSplashScreensFromDir(GetGlobalCustomizationDirectory());
                }
                return list;
            }
            catch
            {
            }

            return null;
        }
        
        /// <summary>
        /// Returns the first file whose name starts with company_logo and has a .jpg, .jpeg or .png
        /// extension; with several matches, the winner depends on the order GetFiles returns.
        /// </summary>
        private static string GetCompanyLogoFromDir(DirectoryInfo dir)
        {
            if (dir != null)
            {
                if (dir.Exists)
                {
                    try
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            if (file.Name.StartsWith("company_logo"))
                            {


                                var ext = file.Extension.ToLower();
                                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                                {
                                    continue;
                                }

                                return file.FullName;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// A logo in the project folder hides the global one; the global folder is searched only
        /// when the project has none.
        /// </summary>
        public static string GetCompanyLogo(string projectPath)
        {
            var logo = GetCompanyLogoFromDir(GetProjectCustomizationDirectory(projectPath));
            if (logo == null || logo.Length==0)
            {
                logo = GetCompanyLogoFromDir(GetGlobalCustomizationDirectory());
            }

            return logo;
        }
        
        
        
        
        public static Cubemap GetCubemap(string projectPath)
        {
            var cubemap = new Cubemap();
            DirectoryInfo dir = null;

            if (dir != null)
            {
                if (dir.Exists)
                {
                    foreach (var file in dir.GetFiles())
                    {
                        var ext = file.Extension.ToLower();
                        if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                        {
                            continue;
                        }

                        // Sides are matched on the name before the extension, so
                        // cubemap_left_hd.jpg counts as Left, and a later file with the same
                        // prefix replaces an earlier one.
                        if (file.Name.StartsWith("cubemap"))
                        {
                            var name = Path.GetFileNameWithoutExtension(file.FullName);
                            if (name.StartsWith("cubemap_left"))
                            {
                                cubemap.Left = file.FullName;
                                continue;
                            }
                            else if (name.StartsWith("cubemap_right"))
                            {
                                cubemap.Right = file.FullName;
                                continue;
                            }
                            else if (name.StartsWith("cubemap_front"))
                            {
                                cubemap.Front = file.FullName;
                                continue;
                            }
                            else if (name.StartsWith("cubemap_back"))
                            {
                                cubemap.Back = file.FullName;
                                continue;
                            }
                            else if (name.StartsWith("cubemap_top"))
                            {
                                cubemap.Top= file.FullName;
                                continue;
                            }
                            else if (name.StartsWith("cubemap_bottom"))
                            {
                                cubemap.Bottom = file.FullName;
                                continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }

            // A cubemap that fails its own IsValid check is dropped and null is returned.
            if (cubemap.IsValid())
            {
                return cubemap;
            }
            return null;
        }
        
        
        /// <summary>
        /// Same search rule as GetCompanyLogoFromDir, using the panorama_skybox prefix.
        /// </summary>
        private static string GetPanoramaSkyboxFromDir(DirectoryInfo dir)
        {
            if (dir != null)
            {
                if (dir.Exists)
                {
                    try
                    {
                        foreach (var file in dir.GetFiles())
                        {
                            if (file.Name.StartsWith("panorama_skybox"))
                            {


                                var ext = file.Extension.ToLower();
                                if (ext != ".jpg" && ext != ".jpeg" && ext != ".png")
                                {
                                    continue;
                                }

                                return file.FullName;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }
        
        public static string GetPanoramaSkybox(string projectPath)
        {
            var cubemap = GetPanoramaSkyboxFromDir(GetProjectCustomizationDirectory(projectPath));
            if (cubemap == null || cubemap.Length==0)
            {
                cubemap = GetPanoramaSkyboxFromDir(GetGlobalCustomizationDirectory());
            }

            return cubemap;
        }

        /// <summary>
        /// Reads backend.dat from the project folder itself, not from a customization folder. A
        /// missing file gives an empty BackendData, and with no catch here, read or parse errors
        /// reach the caller.
        /// </summary>
        public static BackendData GetBackendData(string projectPath)
        {
            var data = new BackendData();
            var backendFI = new FileInfo(Path.Combine(projectPath, "backend.dat"));

            if (backendFI.Exists)
            {
                var tmp = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(backendFI.FullName));
                
                data.ReadFromJson(tmp);
                data.ReadFromJson(File.ReadAllText(backendFI.FullName));
            }
            return data;
        }
        
        /// <summary>
        /// When the cave config file does not exist, each call returns a new, uncached CaveSettings
        /// with no backing file, so its changes are never saved. Any exception also gives such an
        /// instance.
        /// </summary>
        public static CaveSettings GetCaveSettings(bool forceRefresh = false)
        {
            try
            {
                if (!WelmeTor.Format.WelmeTor.CaveConfigInfo.Exists)
                {
                    return new CaveSettings();
                }

                // Loaded once per process unless forceRefresh asks again; a reload replaces the
                // shared instance, so anyone holding the old one keeps its older values.
                if (_caveSettings == null || forceRefresh)
                {
                    _caveSettings = new CaveSettings(WelmeTor.Format.WelmeTor.CaveConfigInfo.FullName);
                }

                return _caveSettings;
            }
            catch
            {
                return new CaveSettings();
            }
        }

        /// <summary>
        /// Returns an empty string when the account file is missing, lacks UserEmail or cannot be
        /// read or parsed.
        /// </summary>
        public static string GetUserEmail()
        {
            try
            {
                if (!WelmeTor.Format.WelmeTor.AccountFileInfo.Exists)
                {
                    return "";
                }

                var data = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(WelmeTor.Format.WelmeTor.AccountFileInfo.FullName));
                if (data.ContainsKey("UserEmail"))
                {
                    return data["UserEmail"].AsStringValue;
                }
            }
            catch
            {

            }
            return "";
        }

        /// <summary>
        /// A new FileInfo is built on each access, so Exists reflects the disk at the time the
        /// property is read.
        /// </summary>
        public static FileInfo ViewerConfigInfo =>
            new FileInfo(Path.Combine(WelmeTor.Format.WelmeTor.GeneralSettingsDirectoryInfo.FullName, "viewer.dat"));

        /// <summary>
        /// Unlike GetUserEmail, a missing file, a missing key or an error gives null rather than an
        /// empty string.
        /// </summary>
        public static string GetProxy()
        {
            try
            {
                if (!ViewerConfigInfo.Exists)
                {
                    return null;
                }

                var data = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(ViewerConfigInfo.FullName));
                if (data.ContainsKey("Proxy"))
                {
                    return data["Proxy"].AsStringValue;
                }
            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// If the Software\WelmeTor key is missing, OpenSubKey returns null and the GetValue call
        /// throws into the catch, giving an empty string; if the key exists but the value is absent
        /// or not a string, the result is null. The other three token getters follow the same rule
        /// with their own value names.
        /// </summary>
        public static string GetAuthToken()
        {
            try
            {
                using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    return registry.GetValue("_Launcher.Token") as string;
                }
            }
            catch
            {
            }
            return "";
        }
        
        public static string GetAuthRefreshToken()
        {
            try
            {
                using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    return registry.GetValue("_Launcher.RefreshToken") as string;
                }
            }
            catch
            {
            }
            return "";
        }

        public static string GetFulcrumAuthToken()
        {
            try
            {
                using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    return registry.GetValue("_FulcrumPlus.Token") as string;
                }
            }
            catch
            {
            }
            return "";
        }
        
        public static string GetFulcrumAuthRefreshToken()
        {
            try
            {
                using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor"))
                {
                    return registry.GetValue("_FulcrumPlus.RefreshToken") as string;
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Opens the key for writing. A null or empty argument leaves that stored value untouched,
        /// so one token can be updated alone. Nothing here creates the key or catches errors, so
        /// failures reach the caller.
        /// </summary>
        public static void SetAuthTokens(string token, string refreshToken)
        {
            using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor", true))
            {
                if(!string.IsNullOrEmpty(token))
                {
                    registry.SetValue("_Launcher.Token", token, RegistryValueKind.String);
                }

                if (!string.IsNullOrEmpty(refreshToken))
                {
                    registry.SetValue("_Launcher.RefreshToken", refreshToken, RegistryValueKind.String);
                }
            }
        }
        
        /// <summary>
        /// Same rules as SetAuthTokens, applied to the _FulcrumPlus value pair.
        /// </summary>
        public static void SetFulcrumAuthTokens(string token, string refreshToken)
        {
            using (var registry = Registry.CurrentUser.OpenSubKey("Software\\WelmeTor", true))
            {
                if(!string.IsNullOrEmpty(token))
                {
                    registry.SetValue("_FulcrumPlus.Token", token, RegistryValueKind.String);
                }

                if (!string.IsNullOrEmpty(refreshToken))
                {
                    registry.SetValue("_FulcrumPlus.RefreshToken", refreshToken, RegistryValueKind.String);
                }
            }
        }
    }
}
