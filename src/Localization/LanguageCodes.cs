using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenteVik.DirectConnect.Localization;

/// <summary>
/// Converts every spelling of a language into one translation key.
///
/// A language may arrive as an enum name (e.g. "PortugueseBrazil"), a full name or an ISO code;
/// all of them are reduced to a single normalized key before lookup.
/// </summary>
internal static class LanguageCodes
{
    private static readonly Dictionary<string, string> Names = new()
    {
        ["english"] = "en", ["polish"] = "pl", ["german"] = "de", ["french"] = "fr",
        ["spanish"] = "es", ["italian"] = "it", ["portuguese"] = "pt",
        ["brazilianportuguese"] = "pt", ["portuguesebrazil"] = "pt",
        ["russian"] = "ru", ["ukrainian"] = "uk", ["czech"] = "cs", ["turkish"] = "tr",
        ["japanese"] = "ja", ["korean"] = "ko",
        ["chinese"] = "zh-Hans", ["chinesesimplified"] = "zh-Hans", ["schinese"] = "zh-Hans",
        ["chinesetraditional"] = "zh-Hant", ["tchinese"] = "zh-Hant",
    };

    /// <summary>
    /// Reduces a full name, an enum name or an ISO code to a translation key.
    /// Names are matched by their letters only; anything else is treated as a code.
    /// </summary>
    public static string? Normalize(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;

        // Letters only, lowercased: "Portuguese (Brazil)" becomes "portuguesebrazil" and maps to
        // "pt"; "pt-BR" becomes "ptbr", misses the table and falls through to code handling.
        string letters = new string(raw.Where(char.IsLetter).ToArray()).ToLowerInvariant();
        if (Names.TryGetValue(letters, out string? code)) return code;

        // An ISO code or a locale such as "pt-BR", "zh-CN", "zh-Hant".
        string codeOnly = raw.Trim().Replace('_', '-').ToLowerInvariant();
        // Chinese keeps its script: "zh_TW" becomes "zh-tw" and then "zh-Hant"; "zh-CN" and a bare
        // "zh" give "zh-Hans".
        if (codeOnly.StartsWith("zh"))
            return codeOnly.Contains("hant") || codeOnly.Contains("tw") || codeOnly.Contains("hk") || codeOnly.Contains("mo")
                ? "zh-Hant" : "zh-Hans";

        // Only a dash after the first character splits: "pt-br" gives "pt", "en" stays "en".
        int dash = codeOnly.IndexOf('-');
        return dash > 0 ? codeOnly[..dash] : codeOnly;
    }

    /// <summary>Unity's own language of the running machine, as a translation key.</summary>
    public static string FromSystemLanguage(SystemLanguage lang)
    {
        // Any language not listed falls back to "en".
        return lang switch
        {
            SystemLanguage.Polish => "pl",
            SystemLanguage.German => "de",
            SystemLanguage.French => "fr",
            SystemLanguage.Spanish => "es",
            SystemLanguage.Italian => "it",
            SystemLanguage.Portuguese => "pt",
            SystemLanguage.Russian => "ru",
            SystemLanguage.Ukrainian => "uk",
            SystemLanguage.Czech => "cs",
            SystemLanguage.Turkish => "tr",
            SystemLanguage.Japanese => "ja",
            SystemLanguage.Korean => "ko",
            SystemLanguage.ChineseTraditional => "zh-Hant",
            SystemLanguage.ChineseSimplified or SystemLanguage.Chinese => "zh-Hans",
            _ => "en",
        };
    }
}
