/*
 * Keeps simulation-wide settings as one lazily made copy of a Resources asset, whose reactive
 * language starts from the command-line preference and can be saved as JSON under the user's
 * Documents folder.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using System;
using System.IO;
using WelmeTor.UnityApp.Bridge;


namespace WelmeTor.UnityApp.Simulation
{
  [CreateAssetMenu(menuName = "WelmeTor/Simulation/Global Settings", fileName = "Global Settings")]
  public class GlobalSettings : ScriptableObject
  {
    /// <summary>
    /// Shared copy returned by GetGlobalSettingsDefault; null until its first call.
    /// </summary>
    private static GlobalSettings _instance;
    public ReactiveProperty<SystemLanguage> language = new(SystemLanguage.English);
    public bool loadFromJson;
    public List<SystemLanguage> languages;

    private string JsonPath
    {
      get
      {
        // Resolves to Documents/WelmeTor/Simulation/GlobalSettings.json for the current user.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "WelmeTor", "Simulation", "GlobalSettings.json");
      }
    }

    public void SaveLanguageToJsonFile()
    {
      string contents = JsonConvert.SerializeObject(new GlobalSettingsData
      {
        language = this.language.Value
      });
      // WriteAllText fails when the folder is missing, so the path is created first.
      Directory.CreateDirectory(Path.GetDirectoryName(this.JsonPath));
      File.WriteAllText(this.JsonPath, contents);
    }

    public static GlobalSettings GetGlobalSettingsDefault()
    {
      if (_instance != null)
      {
        return _instance;
      }

      // A runtime copy, so changing language leaves the loaded asset untouched.
      _instance = Instantiate(Resources.Load<GlobalSettings>("Global Settings"));
      
      
      // Other preferences keep the asset's serialized language.
      if (CommandLineArgs.PreferredLanguage == Language.English)
      {
        _instance.language.Value = SystemLanguage.English;
      }
      if (CommandLineArgs.PreferredLanguage == Language.Chinese)
      {
        _instance.language.Value = SystemLanguage.Chinese;
      }
      if (CommandLineArgs.PreferredLanguage == Language.Portuguese)
      {
        _instance.language.Value = SystemLanguage.Portuguese;
      }
      
      Debug.Log(CommandLineArgs.PreferredLanguage);
      return _instance;
    }
  }
}
