using System.Collections.Generic;
using UnityEngine;

public static class LocationHelper
{
    /// <summary>
    /// Values are two-letter codes. All three Chinese entries map to "zh", so simplified and
    /// traditional cannot be told apart from the result.
    /// </summary>
    private static readonly Dictionary<SystemLanguage, string> languageCodes = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.Afrikaans, "af" }, { SystemLanguage.Arabic, "ar" }, { SystemLanguage.Basque, "eu" },
        { SystemLanguage.Belarusian, "be" }, { SystemLanguage.Bulgarian, "bg" }, { SystemLanguage.Catalan, "ca" },
        { SystemLanguage.Chinese, "zh" }, { SystemLanguage.ChineseSimplified, "zh" }, { SystemLanguage.ChineseTraditional, "zh" },
        { SystemLanguage.Czech, "cs" }, { SystemLanguage.Danish, "da" }, { SystemLanguage.Dutch, "nl" },
        { SystemLanguage.English, "en" }, { SystemLanguage.Estonian, "et" }, { SystemLanguage.Faroese, "fo" },
        { SystemLanguage.Finnish, "fi" }, { SystemLanguage.French, "fr" }, { SystemLanguage.German, "de" },
        { SystemLanguage.Greek, "el" }, { SystemLanguage.Hebrew, "he" }, { SystemLanguage.Hungarian, "hu" },
        { SystemLanguage.Icelandic, "is" }, { SystemLanguage.Indonesian, "id" }, { SystemLanguage.Italian, "it" },
        { SystemLanguage.Japanese, "ja" }, { SystemLanguage.Korean, "ko" }, { SystemLanguage.Latvian, "lv" },
        { SystemLanguage.Lithuanian, "lt" }, { SystemLanguage.Norwegian, "no" }, { SystemLanguage.Polish, "pl" },
        { SystemLanguage.Portuguese, "pt" }, { SystemLanguage.Romanian, "ro" }, { SystemLanguage.Russian, "ru" },
        { SystemLanguage.SerboCroatian, "sh" }, { SystemLanguage.Slovak, "sk" }, { SystemLanguage.Slovenian, "sl" },
        { SystemLanguage.Spanish, "es" }, { SystemLanguage.Swedish, "sv" }, { SystemLanguage.Thai, "th" },
        { SystemLanguage.Turkish, "tr" }, { SystemLanguage.Ukrainian, "uk" }, { SystemLanguage.Vietnamese, "vi" }
    };

    public static string GetLanguageCode(SystemLanguage language)
    {
        string code;
        // Languages not listed, such as SystemLanguage.Unknown, give null, which callers must
        // handle.
        return languageCodes.TryGetValue(language, out code) ? code : null;
    }
}
