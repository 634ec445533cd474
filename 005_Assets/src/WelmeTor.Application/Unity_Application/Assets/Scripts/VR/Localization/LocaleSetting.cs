/*
 * Decides which language the app uses and which languages have localization tables. A supported
 * override from GlobalData wins and is cached the first time it is found; otherwise the device's
 * system language is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace WelmeTor.UnityApp
{
    public static class LocaleSetting
    {
        public static SystemLanguage CurrLanguage
        {
            get
            {
                // Until a supported override is seen, every read checks GlobalData again; once it
                // is cached, later changes to GlobalData.OverrideLanguage have no effect.
                if (_overrideLang is null)
                {
                    if (IsSupported(GlobalData.OverrideLanguage))
                    {
                        _overrideLang = GlobalData.OverrideLanguage;
                    }
                    else
                    {
                        // Returned as is, without an IsSupported check, and not cached.
                        return Application.systemLanguage;
                    }
                }

                return (SystemLanguage)_overrideLang;
            }
        }

        private static SystemLanguage? _overrideLang;

        public static bool IsSupported(SystemLanguage lang)
        {
            return SupportedLanguages.Contains(lang);
        }

        public static Action<SystemLanguage> OnLanguageChanged;

        public static List<SystemLanguage> SupportedLanguages
        {
            get
            {
                // Built once from every table under Resources/Localization. English is always
                // first and Unknown tables are skipped, so an English table or two tables of one
                // language add duplicates.
                if (_supportedLangs == null)
                {
                    var allLangSettings = Resources.LoadAll<StringLocale>("Localization");

                    _supportedLangs = new List<SystemLanguage>()
                    {
                        SystemLanguage.English
                    };

                    if (allLangSettings != null)
                    {
                        foreach (var t in allLangSettings)
                        {
                            if (t.language != SystemLanguage.Unknown)
                            {
                                _supportedLangs.Add(t.language);
                            }
                        }
                    }
                }

                return _supportedLangs;
            }
        }

        private static List<SystemLanguage> _supportedLangs;
    }
}
