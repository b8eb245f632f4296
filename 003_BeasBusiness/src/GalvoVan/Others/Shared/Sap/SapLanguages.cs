/*
 * Maps SAP language codes to Service Layer names and web language tags through one fixed table,
 * which every lookup searches from the top. Some codes share a tag: 3 and 8 both give "en".
 */
using System.Linq;

namespace BeasBusiness.Others.Shared.Sap;

public static class SapLanguages
{
    private sealed record SapLanguage(int Code, string ServiceLayerName, string WebLanguage);

    /// <summary>
    /// Row order matters for the reverse lookup: ToServiceLayerName takes the first row with a
    /// matching tag, so "en" yields ln_English, not ln_English_Gb.
    /// </summary>
    private static readonly SapLanguage[] All =
    [
        new(1,  "ln_Hebrew",           "he"),
        new(3,  "ln_English",          "en"),
        new(5,  "ln_Polish",           "pl"),
        new(8,  "ln_English_Gb",       "en"),
        new(9,  "ln_German",           "de"),
        new(11, "ln_Danish",           "da"),
        new(12, "ln_Norwegian",        "no"),
        new(13, "ln_Italian",          "it"),
        new(14, "ln_Hungarian",        "hu"),
        new(15, "ln_Chinese",          "zh"),
        new(16, "ln_Dutch",            "nl"),
        new(17, "ln_Finnish",          "fi"),
        new(18, "ln_Greek",            "el"),
        new(19, "ln_Portuguese",       "pt"),
        new(20, "ln_Swedish",          "sv"),
        new(22, "ln_French",           "fr"),
        new(23, "ln_Spanish",          "es"),
        new(24, "ln_Russian",          "ru"),
        new(25, "ln_Spanish_La",       "es-419"),
        new(26, "ln_Czech_Cz",         "cs"),
        new(27, "ln_Slovak_Sk",        "sk"),
        new(28, "ln_Korean_Kr",        "ko"),
        new(29, "ln_Portuguese_Br",    "pt-BR"),
        new(30, "ln_Japanese_Jp",      "ja"),
        new(31, "ln_Turkish_Tr",       "tr"),
        new(32, "ln_Arabic",           "ar"),
        new(33, "ln_Ukrainian",        "uk"),
        new(35, "ln_TrdtnlChinese_Hk", "zh-TW"),
    ];

    /// <summary>
    /// Unknown codes, such as 2, fall back to "en".
    /// </summary>
    public static string ToWebLanguage(int code)
        => All.FirstOrDefault(l => l.Code == code)?.WebLanguage ?? "en";

    /// <summary>
    /// A null code matches no row, so the result is false.
    /// </summary>
    public static bool IsServiceLayerLanguage(int? code)
        => All.Any(l => l.Code == code);

    /// <summary>
    /// Code and tag must match on the same row: code 8 with "en" is true.
    /// </summary>
    public static bool IsWebLanguage(int? code, string webLanguage)
        => All.Any(l => l.Code == code && l.WebLanguage == webLanguage);

    /// <summary>
    /// Returns null when no row has the tag; the match is case-sensitive, so "pt-br" finds nothing.
    /// </summary>
    public static string? ToServiceLayerName(string webLanguage)
        => All.FirstOrDefault(l => l.WebLanguage == webLanguage)?.ServiceLayerName;
}
