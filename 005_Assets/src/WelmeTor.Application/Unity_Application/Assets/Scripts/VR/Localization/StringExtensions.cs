/*
 * Lets any string key be localized as key.Localize() through StringLocale.
 */
using UnityEngine;


namespace WelmeTor.UnityApp
{
    public static class StringExtensions
    {
        public static string Localize(this string key, SystemLanguage? lang = null)
        {
            return StringLocale.Localize(key, lang);
        }
    }
}
