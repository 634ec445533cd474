using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using WelmeTor.UnityApp.Simulation;

public static class LocalizationExtensions
{
	/// <summary>
	/// Translates the string if a translation is available.
	/// </summary>
	/// <param name="source">String to be translated.</param>
	/// <param name="targetLanguage">Language to translate to. Uses <see cref="GlobalSettings"/> if none is specified.</param>
	/// <returns>Translated string or original string if no translation is available.</returns>
	public static string Localize(this string source, SystemLanguage? targetLanguage = null)
	{
		return Localizer.Localize(source, targetLanguage);
	}
}

public static class Localizer
{
	private static SystemLanguage? _loadedLanguage;
	private static Dictionary<string, string> _translation = new Dictionary<string, string>();

	private static bool TryGetTranslation(string source, out string destination, SystemLanguage? targetLanguage = null)
	{
		destination = source;
		if (string.IsNullOrEmpty(source))
		{
			// Do not attempt translation of empty string
			return false;
		}

		// Use the current language if none has been specified
		targetLanguage ??= GlobalSettings.GetGlobalSettingsDefault().language.Value;

		if (targetLanguage == SystemLanguage.English)
		{
			// Do not attempt to translate into English
			return true;
		}

		// Only one language is cached, so each change of target language reloads the asset from
		// Resources.
		if (_loadedLanguage != targetLanguage)
		{
			// Load the dictionary from the file
			try
			{
				_translation = JsonConvert.DeserializeObject<Dictionary<string, string>>(
							   Resources.Load<TextAsset>($"Localization/{targetLanguage}").text) ?? new Dictionary<string, string>();
			}
			catch
			{
				// A missing asset or bad JSON leaves an empty table. The language still counts as
				// loaded, so no retry happens until the language changes.
				_translation = new Dictionary<string, string>();
			}
			_loadedLanguage = targetLanguage;
		}

		// Find the translation
		if (_translation.TryGetValue(source, out destination) && !string.IsNullOrEmpty(destination))
		{
			return true;
		}

		// Could not find translation
		return false;
	}

	public static string Localize(string source, SystemLanguage? targetLanguage = null)
	{
		// Falls back to the source here, because a failed lookup can leave the out value null.
		return TryGetTranslation(source, out var translated, targetLanguage) ? translated : source;
	}
}
