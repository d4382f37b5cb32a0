/*
 * Maps a locale code to the name shown for it: the fixed table is tried first, then the culture's
 * native name from .NET, then the code itself when the culture is unknown; null or empty gives an
 * empty string.
 */
using System.Collections.Generic;
using System.Globalization;

// Display names of the patients' speech (locale) choices.
public static class PatSpeechLabelDict
{
    static readonly Dictionary<string, string> labels = new Dictionary<string, string>
    {
        { "de-DE", "Deutsch" }, { "en-US", "English" }, { "fr-FR", "Français" }, { "it-IT", "Italiano" },
        { "es-ES", "Español" }, { "pl-PL", "Polski" }, { "nl-NL", "Nederlands" }, { "tr-TR", "Türkçe" },
        { "ru-RU", "Русский" }, { "ar-SA", "العربية" }, { "ko-KR", "한국어" },
    };

    public static string Get(string locale)
    {
        if (string.IsNullOrEmpty(locale)) return string.Empty;
        if (labels.TryGetValue(locale, out string label)) return label;
        try { return CultureInfo.GetCultureInfo(locale).NativeName; }
        catch (CultureNotFoundException) { return locale; }
    }
}
