/*
 * Shared helpers for the plugin. Deterministic GUIDs come from a SHA-1 hash of prefixed strings
 * for BIM data, meshes, mesh instances and materials. Other helpers map strings to enums and give
 * well-known folders under local app data, temp and Documents. They also read the launcher config
 * and account files, look up install paths in the registry, and measure a directory tree while
 * reporting errors through Exceptions.Write. Exceptions.Data reads the same AccountFileInfo path,
 * so moving that file affects both.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using static WelmeTor.BIM.RPC;
using WelmeTor.Json;
using WelmeTor.WebEvents;

namespace WelmeTor
{
  public static class Utils
  {
    /// <summary>
    /// Each char is cast to one byte, keeping only its low 8 bits, and the hash depends on those
    /// bits alone. The first 16 of the 20 SHA-1 bytes form the Guid. Changing this encoding changes
    /// every GUID derived below.
    /// </summary>
    public static Guid HashSha1Guid(string str)
    {
      using (SHA1CryptoServiceProvider cryptoProvider = new SHA1CryptoServiceProvider())
      {
        byte[] hash = cryptoProvider.ComputeHash(str.Select(c => (byte)c).ToArray());
        byte[] guid = hash.Take(16).ToArray();
        return new Guid(guid);
      }
    }

    /// <summary>
    /// A null or empty resourceId gives Guid.Empty instead of a hash. Otherwise the hashed text is,
    /// for example, "BimData.Element.&lt;projectId&gt;.&lt;resourceId&gt;", with the Guid in its
    /// default hyphenated form.
    /// </summary>
    public static Guid GetBimDataHashedGuid(BimDataType type, Guid projectId, string resourceId)
    {
      if (string.IsNullOrEmpty(resourceId)) return Guid.Empty;
      return HashSha1Guid($"BimData.{type}.{projectId}.{resourceId}");
    }

    public static Guid GetProjectHashedGuid(string projectFileName)
    {
      // Projects pass Guid.Empty as their project id, so the text becomes
      // "BimData.Project.00000000-0000-0000-0000-000000000000.<fileName>".
      return GetBimDataHashedGuid(BimDataType.Project, Guid.Empty, projectFileName);
    }

    public static Guid GetElementHashedGuid(Guid projectId, string elementId)
    {
      return GetBimDataHashedGuid(BimDataType.Element, projectId, elementId);
    }

    public static Guid GetMeshHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
    {
      // With the default empty modifier the text still ends in a dot, e.g.
      // "Mesh.<projectId>.<sourceId>.", so omitting the modifier equals passing "". The prefix
      // keeps these GUIDs apart from the project-less overload.
      return HashSha1Guid($"Mesh.{projectId}.{sourceId}.{subMeshModifier}");
    }

    // Without a project (the 005 viewer's legacy format converter names meshes so).
    public static Guid GetMeshHashedGuid(string sourceId, string subMeshModifier = "")
    {
      return HashSha1Guid($"Mesh.{sourceId}.{subMeshModifier}");
    }

    public static Guid GetMeshInstanceHashedGuid(string sourceId, string subMeshModifier = "")
    {
      // The "MeshInstance." prefix keeps these GUIDs distinct from mesh GUIDs for the same
      // sourceId.
      return HashSha1Guid($"MeshInstance.{sourceId}.{subMeshModifier}");
    }

    public static Guid GetMeshInstanceHashedGuid(Guid projectId, string sourceId, string subMeshModifier = "")
    {
      return HashSha1Guid($"MeshInstance.{projectId}.{sourceId}.{subMeshModifier}");
    }

    public static Guid GetMaterialHashedGuid(string sourceId, string modifier = "")
    {
      // Plain concatenation gives the same text shape as interpolation:
      // "Material.<sourceId>.<modifier>".
      return HashSha1Guid("Material." + sourceId + "." + modifier);
    }

    public static Guid GetMaterialHashedGuid(Guid projectId, string sourceId, string modifier = "")
    {
      return HashSha1Guid($"Material.{projectId}.{sourceId}.{modifier}");
    }

    /// <summary>
    /// Hides a path behind its hash while keeping the extension. For example, "C:\a\model.rvt"
    /// becomes "&lt;guid&gt;.rvt", and a path without an extension gives the bare Guid. The hash is
    /// case-sensitive, so paths that differ only in case get different names.
    /// </summary>
    public static string EncodePath(string filePath)
    {
      var encoded = HashSha1Guid(filePath);
      var ext = Path.GetExtension(filePath);
      return $"{encoded}{ext}";
    }

    /// <summary>
    /// The match is exact and case-sensitive, so "tree" or null maps to RPCTypes.None.
    /// </summary>
    public static RPCTypes GetRPCType(string str)
    {
      RPCTypes result;
      switch (str)
      {
        case "Tree":
          {
            result = RPCTypes.Tree;
            break;
          }
        case "Shrub":
          {
            result = RPCTypes.Shrub;
            break;
          }
        case "Vehicle":
          {
            result = RPCTypes.Vehicle;
            break;
          }
        case "People":
          {
            result = RPCTypes.People;
            break;
          }
        default:
          {
            result = RPCTypes.None;
            break;
          }
      }
      return result;
    }

    /// <summary>
    /// Any unmatched string, including null, which a string switch sends to default, maps to
    /// Generic.
    /// </summary>
    public static SourceType GetSourceType(string str)
    {
      SourceType result;
      switch (str)
      {
        case "Revit":
          result = SourceType.Revit;
          break;
        case "SketchUp":
          result = SourceType.SketchUp;
          break;
        case "ArchiCAD":
          result = SourceType.ArchiCAD;
          break;
        case "Navisworks":
          result = SourceType.Navisworks;
          break;
        case "Rhino":
          result = SourceType.Rhino;
          break;
        case "Obj":
          result = SourceType.Obj;
          break;
        case "FBX":
          result = SourceType.FBX;
          break;
        default:
          result = SourceType.Generic;
          break;
      }
      return result;
    }

    /// <summary>
    /// Unmatched or null strings map to BimDataType.None.
    /// </summary>
    public static BimDataType GetBimDataType(string str)
    {
      BimDataType result;
      switch (str)
      {
        case "Collection":
          {
            result = BimDataType.Collection;
            break;
          }
        case "Element":
          {
            result = BimDataType.Element;
            break;
          }
        case "Family":
          {
            result = BimDataType.Family;
            break;
          }
        case "GraphicOverride":
          {
            result = BimDataType.GraphicOverride;
            break;
          }
        case "GridLine":
          {
            result = BimDataType.GridLine;
            break;
          }
        case "Level":
          {
            result = BimDataType.Level;
            break;
          }
        case "Meta":
          {
            result = BimDataType.Meta;
            break;
          }
        case "Project":
          {
            result = BimDataType.Project;
            break;
          }
        case "Property":
          {
            result = BimDataType.Property;
            break;
          }
        case "Viewport":
          {
            result = BimDataType.Viewport;
            break;
          }
        default:
          {
            result = BimDataType.None;
            break;
          }
      }
      return result;
    }

    public static Type GetTypeFromString(string typeStr)
    {
      // Without an assembly name, Type.GetType searches only the calling assembly and mscorlib,
      // and it returns null when no type matches.
      return Type.GetType("WelmeTor.FileStream." + typeStr);
    }

    /// <summary>
    /// Each property builds a new Info object and rereads the files on every access, so nothing is
    /// cached. Only ImportLibraryDirectoryInfo tries to create a directory.
    /// </summary>
    public static class DefaultData
    {
      public static DirectoryInfo LibraryDirectoryInfo
      {
        get
        {
          var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
          var result = Path.Combine(path, "com.welmetor.library");
          return new DirectoryInfo(result);
        }
      }

      public static DirectoryInfo TempFolderDirectoryInfo
      {
        get
        {
          var path = Path.GetTempPath();
          // GetTempPath ends with a separator, so GetParent returns the temp folder itself, and
          // the result is "<temp>\welmetor".
          var parent = Directory.GetParent(path).FullName;
          var result = Path.Combine(parent, "welmetor");
          return new DirectoryInfo(result);
        }
      }

      public static DirectoryInfo LocalLowDirectoryInfo
      {
        get
        {
          var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
          // LocalApplicationData is "...\AppData\Local", whose parent is AppData, so the result is
          // "AppData\LocalLow\WelmeTor".
          var localPath = Directory.GetParent(path).FullName;
          var result = Path.Combine(localPath, "LocalLow", "WelmeTor");
          return new DirectoryInfo(result);
        }
      }

      public static DirectoryInfo DocumentDirectoryInfo
      {
        get
        {
          var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
          var result = Path.Combine(path, "WelmeTor");
          return new DirectoryInfo(result);
        }
      }

      public static DirectoryInfo SettingsDirectoryInfo
      {
        get
        {
          // The settings chain resolves to Documents\WelmeTor\settings\general, which holds
          // config.dat and account.dat.
          var path = DocumentDirectoryInfo.FullName;
          var result = Path.Combine(path, "settings");
          return new DirectoryInfo(result);
        }
      }

      public static DirectoryInfo GeneralSettingsDirectoryInfo
      {
        get
        {
          var path = SettingsDirectoryInfo.FullName;
          var result = Path.Combine(path, "general");
          return new DirectoryInfo(result);
        }
      }

      public static FileInfo LauncherConfigFileInfo
      {
        get
        {
          var path = GeneralSettingsDirectoryInfo.FullName;
          var fileName = "config.dat";
          var result = Path.Combine(path, fileName);
          return new FileInfo(result);
        }
      }

      public static FileInfo AccountFileInfo
      {
        get
        {
          var path = GeneralSettingsDirectoryInfo.FullName;
          var fileName = "account.dat";
          var result = Path.Combine(path, fileName);
          return new FileInfo(result);
        }
      }

      /// <summary>
      /// The default library comes first, even if it does not exist. Then each existing path from
      /// the config's "LibraryPaths" array is added, in order. Invalid or missing entries are
      /// skipped. Reading and parsing the config happen outside any try, so their exceptions reach
      /// the caller.
      /// </summary>
      public static System.Collections.Generic.List<DirectoryInfo> AlternateLibraryDirectoryInfos
      {
        get
        {
          var result = new System.Collections.Generic.List<DirectoryInfo>(){LibraryDirectoryInfo};
          if (!LauncherConfigFileInfo.Exists)
            return result;

          JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
          if (!json.ContainsKey("LibraryPaths"))
            return result;

          foreach (var library in json["LibraryPaths"].AsArray)
          {
            try
            {
              var alt = new DirectoryInfo(library.AsStringValue);
              if(alt.Exists)
                result.Add(alt);
            }
            catch { }
          }

          return result;
        }
      }

      /// <summary>
      /// A configured "DefaultImportLibrary" is created if it is missing. If it still doesn't exist
      /// or its path is invalid, the result falls back to the default library. As above, a config
      /// read or parse error is not caught.
      /// </summary>
      public static DirectoryInfo ImportLibraryDirectoryInfo
      {
        get
        {
          var result = LibraryDirectoryInfo;
          if (!LauncherConfigFileInfo.Exists)
            return result;

          JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
          if (!json.ContainsKey("DefaultImportLibrary"))
            return result;

          try
          {
            var defaultImportLibraryDi = new DirectoryInfo(json["DefaultImportLibrary"].AsStringValue);
            if (!defaultImportLibraryDi.Exists)
            {
              try { defaultImportLibraryDi.Create(); }
              catch { }
            }
            if (defaultImportLibraryDi.Exists)
              result = defaultImportLibraryDi;
          }
          catch { }

          return result;
        }
      }

      /// <summary>
      /// The result starts as "WelmeTor" and needs a "UserName" key to change. A non-empty
      /// UserAccount.Name then overrides it. An exception after the first assignment is caught and
      /// keeps whatever the result held.
      /// </summary>
      public static string Username
      {
        get
        {
          var result = "WelmeTor";
          if (!AccountFileInfo.Exists)
            return result;

          JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(AccountFileInfo.FullName));
          if (!json.ContainsKey("UserName"))
            return result;

          try
          {
            result = json["UserName"].AsStringValue;

            var userAccount = json["UserAccount"].AsObject;
            if (userAccount != null)
            {
              var accountName = userAccount["Name"].AsStringValue;
              if (!string.IsNullOrEmpty(accountName))
                result = accountName;
            }
          }
          catch { }

          return result;
        }
      }

      /// <summary>
      /// Reading, parsing and conversion all sit inside the try, so any failure yields false.
      /// </summary>
      public static bool BetaMode
      {
        get
        {
          var result = false;
          try
          {
            if (!LauncherConfigFileInfo.Exists)
              return result;

            JsonObject json = JsonConvert.DeserializeObject<JsonObject>(File.ReadAllText(LauncherConfigFileInfo.FullName));
            if (!json.ContainsKey("Beta"))
              return result;

            result = json["Beta"].AsBoolValue;
          }
          catch { }

          return result;
        }
      }

      /// <summary>
      /// HKLM is checked before HKCU. The result is null if neither holds a value or the lookup
      /// fails, and the returned FileInfo is not checked for existence.
      /// </summary>
      public static FileInfo LauncherFileInfo
      {
        get
        {
          FileInfo result = null;
          try
          {
            string str = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WelmeTor", "LauncherPath", null) as string;
            if (string.IsNullOrEmpty(str))
              str = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\WelmeTor", "LauncherPath", null) as string;
            if (!string.IsNullOrEmpty(str))
              result = new FileInfo(str);
          }
          catch (Exception) { }
          return result;
        }
      }

      public static FileInfo ViewerFileInfo
      {
        get
        {
          FileInfo result = null;
          try
          {
            string str = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WelmeTor", "ViewerPath", null) as string;
            if (string.IsNullOrEmpty(str))
              str = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\WelmeTor", "ViewerPath", null) as string;
            if (!string.IsNullOrEmpty(str))
              result = new FileInfo(str);
          }
          catch (Exception) { }
          return result;
        }
      }

      public static FileInfo LiveLinkViewerFileInfo
      {
        get
        {
          FileInfo result = null;
          try
          {
            string str = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WelmeTor", "LiveLinkPath", null) as string;
            if (string.IsNullOrEmpty(str))
              str = Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\WelmeTor", "LiveLinkPath", null) as string;
            if (!string.IsNullOrEmpty(str))
              result = new FileInfo(str);
          }
          catch (Exception) { }
          return result;
        }
      }
    }

    /// <summary>
    /// Recursively sums the lengths of all files in the tree. A null or missing directory is
    /// reported with status 400 and counts as 0. A failing subdirectory is reported with status 500
    /// and skipped while its siblings continue. An outer failure returns the size summed so far.
    /// </summary>
    public static long GetDirectorySize(DirectoryInfo dir)
    {
      long size = 0;
      try
      {
        if (dir == null || !dir.Exists)
        {
          // This exception is never thrown, so its StackTrace is null in the report.
          var exception = new Exception($"Directory is null or does not exist. [IsNull:{dir == null}]");
          // Frame 0 is this method, so methodName prints its signature, e.g. "Int64
          // GetDirectorySize(System.IO.DirectoryInfo)".
          var methodName = new StackTrace().GetFrame(0).GetMethod();
          Exceptions.Write(Exceptions.SourceType.plugin, $"FileStream [Utils/{methodName}]", exception.Message, exception.StackTrace, 400);
          return 0;
        }

        FileInfo[] files = dir.GetFiles();
        foreach (var file in files)
          size += file.Length;

        DirectoryInfo[] directories = dir.GetDirectories();
        foreach (var directory in directories)
        {
          if (directory != null && directory.Exists)
          {
            try
            {
              size += GetDirectorySize(directory);
            }
            catch (Exception ex)
            {
              var methodName = new StackTrace().GetFrame(0).GetMethod();
              Exceptions.Write(Exceptions.SourceType.plugin, $"FileStream [Utils/{methodName}]", $"{ex.Message} [ParentDirectory:{dir.FullName}]", ex.StackTrace, 500);
            }
          }
        }
      }
      catch (Exception ex)
      {
        var methodName = new StackTrace().GetFrame(0).GetMethod();
        Exceptions.Write(Exceptions.SourceType.plugin, $"FileStream [Utils/{methodName}]", ex.Message, ex.StackTrace, 500);
      }

      return size;
    }
  }
}
