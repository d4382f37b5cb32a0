/*
 * Wraps PlayerPrefs so that each setter saves at once. Bools are stored as 0/1 ints and DateTimes
 * as round-trip strings.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class HaPlayerPrefs
{
    public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
    public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);
    public static void Save() => PlayerPrefs.Save();

    /// <summary>
    /// Checks HasKey so a missing key returns the given default; any nonzero stored int reads as
    /// true.
    /// </summary>
    public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key, 0) != 0 : defaultValue;
    public static bool GetBoolDefaultToTrue(string key) => GetBool(key, true);
    public static bool GetBoolDefaultToFalse(string key) => GetBool(key, false);
    public static void SetBool(string key, bool value) { PlayerPrefs.SetInt(key, value ? 1 : 0); PlayerPrefs.Save(); }

    public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); PlayerPrefs.Save(); }

    public static float GetFloat(string key, float defaultValue = 0f) => PlayerPrefs.GetFloat(key, defaultValue);
    public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); PlayerPrefs.Save(); }

    public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); PlayerPrefs.Save(); }

    /// <summary>
    /// The "o" format keeps the full ticks and the DateTimeKind, which RoundtripKind restores on
    /// reading.
    /// </summary>
    public static void SetDateTime(string key, DateTime value) => SetString(key, value.ToString("o", CultureInfo.InvariantCulture));

    public static DateTime GetDateTime(string key, DateTime defaultValue)
    {
        string s = PlayerPrefs.GetString(key, "");
        // A missing key reads as an empty string, which fails to parse and yields the default.
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dt) ? dt : defaultValue;
    }

    public static DateTime GetDateTimeOrDefaultToMinValue(string key) => GetDateTime(key, DateTime.MinValue);
}
