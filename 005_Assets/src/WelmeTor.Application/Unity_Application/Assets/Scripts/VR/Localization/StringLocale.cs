/*
 * Holds per-language string tables as assets and answers key lookups from one static
 * key-to-language-to-text map shared by all tables. The map is filled lazily: when a key is not in
 * it yet, every table under Resources/Localization is loaded again. Each table's CSV is parsed
 * into the map and then its items are written on top, so an item overrides a CSV entry with the
 * same key and language. Lookups return the key itself when no non-empty text exists for the
 * requested language, which defaults to LocaleSetting.CurrLanguage.
 */
using System.Collections.Generic;
using UnityEngine;


namespace WelmeTor.UnityApp
{
    [CreateAssetMenu(fileName = "StringLocale", menuName = "Localization/Create string localization table", order = 1)]
    public class StringLocale : ScriptableObject
    {
        public SystemLanguage language;
        public StringLocalizeItem[] items;

        public TextAsset csv;
        /// <summary>
        /// 0 means a two-column CSV with no header (key, value); any other n skips the first line
        /// as a header and reads the value from column n.
        /// </summary>
        public int valueColumn = 0;

        /// <summary>
        /// Static, so it keeps entries from every table for the whole run; a later write for the
        /// same key and language replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<SystemLanguage, string>> _keyToLangToValueMap = new Dictionary<string, Dictionary<SystemLanguage, string>>();

        public static bool CanLocalize(string key, out string result, SystemLanguage? specifyLang = null)
        {
            result = key;

            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            specifyLang ??= LocaleSetting.CurrLanguage;

            // Misses are not cached, so a key found in no table makes every lookup reload and
            // re-parse all tables.
            if (!_keyToLangToValueMap.TryGetValue(key, out var langToValueMap))
            {
                if (!TryLoadTableAndGetDict(key, out langToValueMap))
                {
                    return false; //Can't find language map
                }
            }

            if (langToValueMap == null)
            {
                return false;
            }

            // When there is no entry for the language, TryGetValue sets result to null, so result
            // equals key only for the earlier false returns; Localize returns key itself in every
            // false case.
            return langToValueMap.TryGetValue(specifyLang.Value, out result) && !string.IsNullOrEmpty(result);
        }

        public static string Localize(string key, SystemLanguage? specifyLang = null)
        {
            if (!CanLocalize(key, out string result, specifyLang))
            {
                return key;
            }

            return result;
        }

        private static bool TryLoadTableAndGetDict(string key, out Dictionary<SystemLanguage, string> result)
        {
            var langTables = Resources.LoadAll<StringLocale>("Localization");
            foreach (var table in langTables)
            {
                // A table marked Unknown is skipped entirely, its CSV included.
                if (table.language == SystemLanguage.Unknown)
                {
                    continue;
                }

                if (table.csv != null)
                {
                    // Writes straight into the shared map before the items below, so items win on
                    // conflicts.
                    table.LoadFromCsv();
                }

                if (table.items == null || table.items.Length == 0)
                {
                    continue;
                }

                foreach (var item in table.items)
                {
                    SetItem(item.key, table.language, item.value);
                }
            }

            return _keyToLangToValueMap.TryGetValue(key, out result);
        }

        private static void SetItem(string key, SystemLanguage lang, string value)
        {
            if (!_keyToLangToValueMap.ContainsKey(key))
            {
                _keyToLangToValueMap[key] = new Dictionary<SystemLanguage, string>();
            }

            _keyToLangToValueMap[key][lang] = value;
        }

        public void LoadFromCsv()
        {
            if (csv == null)
            {
                return;
            }

            string content = csv.text;
            if (string.IsNullOrEmpty(content))
            {
                return;
            }

            try
            {
                // Splitting on \r and \n separately turns a CRLF break into an extra empty entry,
                // which the empty-line check drops.
                string[] lines = content.Split(new[] { '\r', '\n' });
                for (int i = 0; i < lines.Length; i++)
                {
                    // First line is header
                    if (valueColumn != 0 && i == 0)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(lines[i]))
                    {
                        continue;
                    }

                    string[] columns = SplitCsvLine(lines[i]);
                    // Minimum column count: 2 for the default layout, n+1 otherwise. For example,
                    // valueColumn 3 needs 4 columns, and the row k,a,b,c stores c under k.
                    int targetColumnIndex = valueColumn == 0 ? 2 : valueColumn + 1;
                    if (columns.Length < targetColumnIndex)
                    {
                        continue;
                    }

                    string key = columns[0];
                    string value = columns[valueColumn == 0 ? 1 : valueColumn];

                    SetItem(key, this.language, value);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"Failed To load csv: {ex.Message}");
            }
        }

        /// <summary>
        /// Splits one line on commas outside double quotes. Quote marks are dropped, and a doubled
        /// quote inside quotes becomes one literal quote, so a,"b,""c""",d gives the three fields
        /// a, b,"c" and d. Fields are not trimmed.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var sb = new System.Text.StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        sb.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    fields.Add(sb.ToString());
                    sb.Clear();
                }
                else
                {
                    sb.Append(c);
                }
            }

            fields.Add(sb.ToString());
            return fields.ToArray();
        }

        [System.Serializable]
        public struct StringLocalizeItem
        {
            public string key;
            public string value;
        }
    }
}
