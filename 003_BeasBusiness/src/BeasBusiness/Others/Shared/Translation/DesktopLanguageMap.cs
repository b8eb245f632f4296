/*
 * Maps a .NET culture to the desktop language codes used by the translation tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BeasBusiness.Others.Shared.Translation
{
    internal static class DesktopLanguageMap
    {
        private static readonly Dictionary<string, string> ByCulture =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["pt-BR"] = "PTB",
                ["pt"] = "PTG",
                ["zh-TW"] = "ZHH",
                ["zh-HK"] = "ZHH",
                ["zh-Hant"] = "ZHH",
                ["zh"] = "CH",
                ["es-419"] = "ES",
                ["en"] = "E",
                ["de"] = "D",
                ["fr"] = "FR",
                ["es"] = "ES",
                ["it"] = "IT",
                ["cs"] = "CS",
                ["da"] = "DAN",
                ["nl"] = "NDL",
                ["fi"] = "FIN",
                ["no"] = "NOR",
                ["nb"] = "NOR",
                ["pl"] = "PLK",
                ["sv"] = "SVE",
                ["hu"] = "HU",
                ["ja"] = "JP",
                ["ko"] = "KOR",
                ["he"] = "HEB",
                ["el"] = "E",
                ["ru"] = "RUS",
                ["tr"] = "TR",
                ["uk"] = "UA",
                ["sk"] = "SK",
                ["vi"] = "VI",
            };

        /// <summary>
        /// The full culture name is tried first, then the two-letter language code. For example,
        /// pt-BR gives PTB directly, while pt-PT is not listed, falls back to "pt" and gives PTG,
        /// which DictionaryAsync then loads as PTB. A culture with no match returns null, which
        /// leaves the interface untranslated.
        /// </summary>
        public static string FromCulture(CultureInfo culture) =>
            ByCulture.TryGetValue(culture.Name, out var language) ? language
                : ByCulture.TryGetValue(culture.TwoLetterISOLanguageName, out language) ? language
                : null;
    }
}
