/*
 * Holds shared module, licensing and UI constants and the helpers built on them.
 * AccessibleModulesSet stores the modules a user may open as a single semicolon-separated string
 * of HA_TrainModule names. An empty string means every module is open, and Add, Sub and the access
 * checks all keep to that rule. GlobalConst's module-group tables drive GroupOfTrainModule, which
 * in turn builds the per-module colour table during static initialisation. Language tables and
 * HaPlayerPrefs-backed settings properties let callers read and store locale and per-device
 * choices.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.Events;


/// <summary>
/// Structure that holds the end datetime of a module group license.
/// Holds additional info for the license like multiple purchases or licence sharing.
/// </summary>
public struct HA_ModuleGroupLicense
{
    /// <summary>
    /// Gets if the license is considered permanent.
    /// </summary>
    public bool HasPermanentLicense()
    {
        // Any end date in year 2100 or later counts as permanent, so a far-future date stands for
        // no expiry.
        return End.Year >= 2100;
    }

    /// <summary>
    /// Gets if the user license is highly likely up for another purchase.
    /// </summary>
    public bool UserCanSubscribeToGroup()
    {
        // True once the end date is past local DateTime.Now, or while the warning flag is set,
        // even if the license is still running.
        return (End < DateTime.Now /*The license expired */) || DoShowSubscriptionEndWarning;
    }

    /// <summary>
    /// Compared against local time in UserCanSubscribeToGroup, so its Kind and time zone affect the
    /// result.
    /// </summary>
    public DateTime End;

    /// <summary>
    /// If true while <see cref="End"/> is set, the user has subscribed only once and the group's license ends on <see cref="End"/>.
    /// </summary>
    public bool DoShowSubscriptionEndWarning;

    public HA_ModuleGroupLicense(DateTime _End, bool _DoShowSubscriptionEndWarning)
    {
        this.End = _End;
        this.DoShowSubscriptionEndWarning = _DoShowSubscriptionEndWarning;
    }
}

/// <summary>
/// Matching is done by substring search on the stored text, not on parsed tokens.
/// </summary>
public class AccessibleModulesSet
{
    /// <summary>
    /// The internal container
    /// </summary>
    private string moduleListInStr;

    public AccessibleModulesSet()
    {
        // Starts empty, which ModuleIsAccessible treats as every module being accessible.
        this.moduleListInStr = "";
    }

    /// <summary>
    /// Copy constructor for the moduel set
    /// </summary>
    public AccessibleModulesSet(AccessibleModulesSet other)
    {
        this.moduleListInStr = other.moduleListInStr;
    }

    public override string ToString()
    {
        return this.moduleListInStr;
    }

    public string ToJsonVal()
    {
        return this.moduleListInStr;
    }

    public bool Add(GlobalConst.HA_TrainModule aModule)
    {
        // An empty list already grants every module, so Add leaves it unchanged and reports false.
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return false;

        string toAdd = aModule.ToString();

        if (this.moduleListInStr.IndexOf(toAdd) == -1)
        {
            // Each name is stored with a trailing ';'; Sub relies on this when it removes the name
            // plus one extra character.
            this.moduleListInStr += (toAdd + ";");
            return true;
        }
        return false;
    }

    public bool Sub(GlobalConst.HA_TrainModule aModule)
    {
        // An empty list means all modules. It must first be expanded to an explicit list before
        // one module can be removed.
        if (String.IsNullOrEmpty(this.moduleListInStr))
        {
            // Every enum value except Unknown is written, including those after Unknown such as
            // MAX and AMEM, e.g. "ATFO;EYEW;...;MAX;AMEM;".
            foreach (GlobalConst.HA_TrainModule mod in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
            {
                if (mod != GlobalConst.HA_TrainModule.Unknown)
                    this.moduleListInStr += (mod.ToString() + ";");
            }
        }

        string toSub = aModule.ToString();

        int index = this.moduleListInStr.IndexOf(toSub);
        if (index > -1)
        {
            // Removes the name and its ';'. For example, in "ATFO;EYEW;" removing EYEW finds index
            // 5 and cuts 5 characters, leaving "ATFO;".
            this.moduleListInStr = this.moduleListInStr.Remove(index, (toSub.Length + 1));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns wether the user is able to access this module as part of the subset.
    /// </summary>
    public bool ModuleIsAccessible(GlobalConst.HA_TrainModule aModule)
    {
        // If empty, all modules are accessible.
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return true;

        string toCheck = aModule.ToString();
        // A name counts as present if it appears anywhere in the stored string.
        return this.moduleListInStr.IndexOf(toCheck) > -1;
    }

    public bool AllModulesAreAccessible()
    {
        // If empty, all modules are accessible.
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return true;

        // Checks every enum value except Unknown, so the values after it (MAX, AMEM) must also be
        // listed for a non-empty set to pass.
        foreach (GlobalConst.HA_TrainModule moduleToCheck in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
        {
            if (moduleToCheck == GlobalConst.HA_TrainModule.Unknown)
            {
                continue;
            }

            if (!ModuleIsAccessible(moduleToCheck))
            {
                return false;
            }
        }

        return true;
    }

    public void MarkAllModulesAccessible()
    {
        // An empty list means all modules are accessible.
        this.moduleListInStr = "";
    }

    public static AccessibleModulesSet FromJsonVal(JsonData json)
    {
        AccessibleModulesSet tmpSet = new AccessibleModulesSet();
        // A missing "AccessibleModules" entry gives an empty string, which grants every module.
        tmpSet.moduleListInStr = ObdaRo.JSON.GetStringOrDefault(json, "AccessibleModules", string.Empty);
        return tmpSet;
    }

    #region === AccessibleModulesSet.Comparison ===

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        AccessibleModulesSet other = (AccessibleModulesSet)obj;
        // Equality compares the raw string, so "ATFO;EYEW;" and "EYEW;ATFO;" are unequal although
        // they grant the same modules.
        return this.moduleListInStr == other.moduleListInStr;
    }

    public bool Equals(AccessibleModulesSet other)
    {
        if (((object)other) == null)
        {
            return false;
        }
        return this.moduleListInStr == other.moduleListInStr;
    }

    public static bool operator ==(AccessibleModulesSet x, AccessibleModulesSet y)
    {
        // Casting to object avoids calling this operator recursively. Two nulls are equal, and one
        // null is never equal to a set.
        if (((object)x) == null && ((object)y) == null)
            return true;
        if (((object)x) == null || ((object)y) == null)
            return false;
        return x.moduleListInStr == y.moduleListInStr;
    }

    /// <summary>
    /// Mirrors == case by case, so x != y is always the negation of x == y.
    /// </summary>
    public static bool operator !=(AccessibleModulesSet x, AccessibleModulesSet y)
    {
        if (((object)x) == null && ((object)y) == null)
            return false;
        if (((object)x) == null || ((object)y) == null)
            return true;
        return x.moduleListInStr != y.moduleListInStr;
    }

    #endregion ~ AccessibleModulesSet.Comparison 
}

public static partial class GlobalConst
{
    public enum SceneName { ModuleChoiceScene, PatientEditScene, PatientListScene, UserEditScene }

    // 24 real modules first (13-23 are the NEUROvitalis pack), then Unknown as the end marker.
    public enum HA_TrainModule { ATFO, EYEW, SMEM, CMEM, VISE, ALER, MEMO, TIME, APH0, APH1, APH2, APH3, LERN, VISC, VIME, VIPL, VIAT, VISP, VISA, VIW0, VIW1, VIW2, VIW3, VIW4, Unknown, MAX, AMEM }

    /// <summary>
    /// The order must match the rows of MODULE_GROUP_MEMBERS_ALL and MODULE_GROUP_MEMBERS, because
    /// GroupOfTrainModule casts the row index straight to this enum.
    /// </summary>
    public enum HA_ModuleGroups { Attention, Aphasia, NeuroVitalis, Screening, Learning, Unknown }

    public enum ModuleFilter { ScreeningRecomOnly, Attention, Memory, WorkingMem, Language, ADL, EvnoRio, NEUROvitalis }

    public enum TIME_DifficultyLevel { ANTICIPATION, CLOCK, CALENDAR }

    public static class UserKind
    {
        /// <summary>
        /// Maps the name FlutterKind_ValuePatient onto HA_UserKind.ukPatient, so both refer to the
        /// same value.
        /// </summary>
        public const HA_UserKind FlutterKind_ValuePatient = HA_UserKind.ukPatient;
    }

    /// <summary>
    /// The difficulty levels rise by one, from 0 up to 3.
    /// </summary>
    public const int Difficulty_Easy = 0;
    public const int Difficulty_Medium = 1;
    public const int Difficulty_Hard = 2;
    public const int Difficulty_Crazy = 3;

    public const float GOLDEN_RATIO = 1.618034f;
    public const string LANG_KO_KR = "ko-KR";

    // Icon font (Font Awesome) code points; the button shows (char)icon.
    public const int CHECK_ICON = 0xf00c;
    public const int PROHIBIT_ICON = 0xf05e;
    public const int CONTINUE_ICON = 0xf054;
    public const int BACK_ICON = 0xf053;
    public const int CLOSE_ICON = 0xf00d;
    public const int CLOCK_ICON = 0xf017;
    public const int COPY_ICON = 0xf0c5;
    public const int EDIT_ICON = 0xf044;
    public const int EMPTY_FILE_ICON = 0xf15b;
    public const int EYE_ICON = 0xf06e;
    public const int EYE_SLASH_ICON = 0xf070;
    public const int HELP_ICON = 0xf059;
    public const int IMAGEFILE_ICON = 0xf1c5;
    public const int QUIT_ICON = 0xf011;
    public const int SAVE_ICON = 0xf0c7;
    public const int SYNC_ICON = 0xf021;
    public const int TRASH_ICON = 0xf1f8;
    public const int VOLUME_MUTE_ICON = 0xf6a9;
    public const int VOLUME_UP_ICON = 0xf028;
    public const int SHOPPING_BASKET_ICON = 0xf291;

    /// <summary>
    /// Code points here are all below 0x10000, so each one fits in a single char. These strings can
    /// be set directly as label text.
    /// </summary>
    public static readonly string S_ARROW_LEFT_ICON = ((char)0xf060).ToString();
    public static readonly string S_ARROW_RIGHT_ICON = ((char)0xf061).ToString();
    public static readonly string S_CHECK_ICON = ((char)CHECK_ICON).ToString();
    public static readonly string S_CONTINUE_CIRCLE_ICON = ((char)0xf138).ToString();
    public static readonly string S_FEEDBACK_ICON = ((char)0xf4ad).ToString();
    public static readonly string S_GRADING_ICON = ((char)0xf5a2).ToString();
    public static readonly string S_HELP_ICON = ((char)HELP_ICON).ToString();
    public static readonly string S_INDENT_ICON = ((char)0xf03c).ToString();
    public static readonly string S_INFORMATION_ICON = ((char)0xf05a).ToString();
    public static readonly string S_INSTRUCTION_ICON = ((char)0xf02d).ToString();
    public static readonly string S_LOCKED_ICON = ((char)0xf023).ToString();
    public static readonly string S_OUTDENT_ICON = ((char)0xf03b).ToString();
    public static readonly string S_SEARCH_MINUS_ICON = ((char)0xf010).ToString();
    public static readonly string S_SEARCH_PLUS_ICON = ((char)0xf00e).ToString();
    public static readonly string S_USERS_ICON = ((char)0xf0c0).ToString();
    public static readonly string S_VOLUME_MUTE_ICON = ((char)VOLUME_MUTE_ICON).ToString();
    public static readonly string S_VOLUME_UP_ICON = ((char)VOLUME_UP_ICON).ToString();

    /// <summary>
    /// Components are RGBA in the 0–1 range, as Unity's Color expects.
    /// </summary>
    public static readonly Color HACOLOR_GOLD = new Color(0.89f, 0.69f, 0.16f, 1f);
    public static readonly Color HACOLOR_GOLD_BTNHIGHLIGHT = new Color(0.96f, 0.80f, 0.35f, 1f);
    public static readonly Color HACOLOR_GOLD_50ALPHA = new Color(0.89f, 0.69f, 0.16f, 0.5f);
    public static readonly Color HACOLOR_GREEN = new Color(0.30f, 0.69f, 0.31f, 1f);
    public static readonly Color HACOLOR_GREEN_QUARTER = new Color(0.30f, 0.69f, 0.31f, 0.25f);
    public static readonly Color HACOLOR_RED = new Color(0.90f, 0.22f, 0.21f, 1f);
    public static readonly Color HACOLOR_BLUE = new Color(0.13f, 0.59f, 0.95f, 1f);
    public static readonly Color HACOLOR_PURPLE = new Color(0.61f, 0.15f, 0.69f, 1f);
    public static readonly Color HACOLOR_BAR_GRAY = new Color(0.75f, 0.75f, 0.75f, 1f);
    public static readonly Color HACOLOR_LIGHTGRAY = new Color(0.9f, 0.9f, 0.9f, 1f);
    public static readonly Color HACOLOR_HINT_BACKGROUND = new Color(1f, 0.98f, 0.85f, 1f);
    public static readonly Color HACOLOR_DISABLED_BUTTON = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    /// <summary>
    /// This is white with zero alpha, so it is fully invisible however it is tinted.
    /// </summary>
    public static readonly Color HACOLOR_TRANSPARENT = new Color(1f, 1f, 1f, 0f);

    /// <summary>
    /// These are the group rows used for group lookup. Unlike MODULE_GROUP_MEMBERS, the first row
    /// also contains AMEM. It must stay declared above HA_TrainModuleColor, because static
    /// initialisers run in textual order and BuildModuleColors reads this array.
    /// </summary>
    static readonly HA_TrainModule[][] MODULE_GROUP_MEMBERS_ALL =
    {
        new[] { HA_TrainModule.ATFO, HA_TrainModule.EYEW, HA_TrainModule.SMEM, HA_TrainModule.CMEM, HA_TrainModule.VISE, HA_TrainModule.ALER, HA_TrainModule.MEMO, HA_TrainModule.TIME, HA_TrainModule.AMEM },
        new[] { HA_TrainModule.APH0, HA_TrainModule.APH1, HA_TrainModule.APH2, HA_TrainModule.APH3 },
        new[] { HA_TrainModule.VIME, HA_TrainModule.VIPL, HA_TrainModule.VIAT, HA_TrainModule.VISP, HA_TrainModule.VISA, HA_TrainModule.VIW0, HA_TrainModule.VIW1, HA_TrainModule.VIW2, HA_TrainModule.VIW3, HA_TrainModule.VIW4 },
        new[] { HA_TrainModule.VISC },
        new[] { HA_TrainModule.LERN },
    };

    /// <summary>
    /// Indexed by the module's enum integer value and filled once, when the class is first
    /// initialised.
    /// </summary>
    public static readonly Color[] HA_TrainModuleColor = BuildModuleColors();

    static Color[] BuildModuleColors()
    {
        // One colour is made for every enum value, including Unknown, MAX and AMEM, so any module
        // cast to int is a valid index.
        int n = Enum.GetValues(typeof(HA_TrainModule)).Length;
        var colors = new Color[n];
        for (int i = 0; i < n; i++)
        {
            var g = GroupOfTrainModule((HA_TrainModule)i);
            // Each group has its own base hue, and groups not listed here, such as Learning, use
            // 0. Example: APH1 is index 9 in the Aphasia group, so its hue is 0.58 + (9 % 8) ×
            // 0.025 = 0.605.
            float baseHue = g == HA_ModuleGroups.Attention ? 0.08f : g == HA_ModuleGroups.Aphasia ? 0.58f : g == HA_ModuleGroups.NeuroVitalis ? 0.33f : g == HA_ModuleGroups.Screening ? 0.8f : 0f;
            // Unknown-group values such as MAX and Unknown get gray. Others vary hue in steps of
            // 0.025 over an 8-step cycle, wrapped into 0–1 by % 1.
            colors[i] = g == HA_ModuleGroups.Unknown ? Color.gray : ColorCalc.HSVToRGB((baseHue + (i % 8) * 0.025f) % 1f, 0.65f, 0.85f);
        }
        return colors;
    }

    /// <summary>
    /// Has one list for each HA_ModuleGroups value, including an empty last list for Unknown, so it
    /// can be indexed by any group value.
    /// </summary>
    public static readonly List<List<HA_TrainModule>> MODULE_GROUP_MEMBERS = new List<List<HA_TrainModule>>
    {
        new List<HA_TrainModule> { HA_TrainModule.ATFO, HA_TrainModule.EYEW, HA_TrainModule.SMEM, HA_TrainModule.CMEM, HA_TrainModule.VISE, HA_TrainModule.ALER, HA_TrainModule.MEMO, HA_TrainModule.TIME },
        new List<HA_TrainModule> { HA_TrainModule.APH0, HA_TrainModule.APH1, HA_TrainModule.APH2, HA_TrainModule.APH3 },
        new List<HA_TrainModule> { HA_TrainModule.VIME, HA_TrainModule.VIPL, HA_TrainModule.VIAT, HA_TrainModule.VISP, HA_TrainModule.VISA, HA_TrainModule.VIW0, HA_TrainModule.VIW1, HA_TrainModule.VIW2, HA_TrainModule.VIW3, HA_TrainModule.VIW4 },
        new List<HA_TrainModule> { HA_TrainModule.VISC },
        new List<HA_TrainModule> { HA_TrainModule.LERN },
        new List<HA_TrainModule>(),
    };

    // Outside the DACH countries the German-only aphasia and NEUROvitalis word modules are not offered.
    public static readonly List<List<HA_TrainModule>> MODULE_GROUP_MEMBERS_NODACH = new List<List<HA_TrainModule>>
    {
        new List<HA_TrainModule> { HA_TrainModule.ATFO, HA_TrainModule.EYEW, HA_TrainModule.SMEM, HA_TrainModule.CMEM, HA_TrainModule.VISE, HA_TrainModule.ALER, HA_TrainModule.MEMO, HA_TrainModule.TIME },
        new List<HA_TrainModule>(),
        new List<HA_TrainModule> { HA_TrainModule.VIME, HA_TrainModule.VIPL, HA_TrainModule.VIAT, HA_TrainModule.VISP, HA_TrainModule.VISA },
        new List<HA_TrainModule> { HA_TrainModule.VISC },
        new List<HA_TrainModule> { HA_TrainModule.LERN },
        new List<HA_TrainModule>(),
    };

    /// <summary>
    /// This array and LANGUAGE_IS_RTL are parallel, 11 entries each. A language added here needs a
    /// matching flag at the same index.
    /// </summary>
    public static readonly string[] AVAILABLE_LANGUAGES = { "en-US", "de-DE", "fr-FR", "it-IT", "es-ES", "pl-PL", "nl-NL", "tr-TR", "ru-RU", "ar-SA", "ko-KR" };
    /// <summary>
    /// Only index 9 (ar-SA) is right-to-left.
    /// </summary>
    public static readonly bool[] LANGUAGE_IS_RTL = { false, false, false, false, false, false, false, false, false, true, false };
    /// <summary>
    /// Lists the locales in which the aphasia content is available. The next two lists do the same
    /// for the word finder and the calendar level.
    /// </summary>
    public static readonly List<string> APHA_TRANSLATED = new List<string> { "de-DE", "en-US", "pl-PL", "ko-KR" };
    public static readonly List<string> VISC_WORDFINDER_TRANSLATED = new List<string> { "de-DE", "en-US" };
    public static readonly List<string> TIME_CALENDAR_TRANSLATED = new List<string> { "de-DE", "en-US", "pl-PL" };

    /// <summary>
    /// A mutable static shared by all callers. It starts as true until code elsewhere changes it.
    /// </summary>
    public static bool IsInternetAvailable = true;

    /// <summary>
    /// Each setting is stored in HaPlayerPrefs under its own key. The getter's default (false or
    /// true) applies only while no value has been saved.
    /// </summary>
    public static bool ReturnWithPassword { get => HaPlayerPrefs.GetBoolDefaultToFalse("Pref_ReturnWithPassword"); set => HaPlayerPrefs.SetBool("Pref_ReturnWithPassword", value); }
    public static bool UseOnlyBeautifulPictures { get => HaPlayerPrefs.GetBoolDefaultToFalse("Pref_UseOnlyBeautifulPictures"); set => HaPlayerPrefs.SetBool("Pref_UseOnlyBeautifulPictures", value); }
    public static bool Pref_New_Pat_Large_Mousecursor { get => HaPlayerPrefs.GetBoolDefaultToFalse("Pref_New_Pat_Large_Mousecursor"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_Large_Mousecursor", value); }
    public static bool Pref_New_Pat_Use_Gamepoints { get => HaPlayerPrefs.GetBoolDefaultToTrue("Pref_New_Pat_Use_Gamepoints"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_Use_Gamepoints", value); }
    public static bool Pref_New_Pat_AutoContinue { get => HaPlayerPrefs.GetBoolDefaultToTrue("Pref_New_Pat_AutoContinue"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_AutoContinue", value); }
    public static bool Pref_New_Pat_Show_Leaderboard { get => HaPlayerPrefs.GetBoolDefaultToTrue("Pref_New_Pat_Show_Leaderboard"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_Show_Leaderboard", value); }
    public static bool Pref_New_Pat_Show_Motivation { get => HaPlayerPrefs.GetBoolDefaultToTrue("Pref_New_Pat_Show_Motivation"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_Show_Motivation", value); }
    public static bool Pref_New_Pat_Speak_Texts { get => HaPlayerPrefs.GetBoolDefaultToFalse("Pref_New_Pat_Speak_Texts"); set => HaPlayerPrefs.SetBool("Pref_New_Pat_Speak_Texts", value); }

    /// <summary>
    /// Also maps the Chinese languages to zh-TW and zh-CN, which are not in AVAILABLE_LANGUAGES.
    /// </summary>
    static readonly Dictionary<SystemLanguage, string> LOCALE_OF_LANGUAGE = new Dictionary<SystemLanguage, string>
    {
        { SystemLanguage.German, "de-DE" }, { SystemLanguage.English, "en-US" }, { SystemLanguage.French, "fr-FR" },
        { SystemLanguage.Italian, "it-IT" }, { SystemLanguage.Spanish, "es-ES" }, { SystemLanguage.Polish, "pl-PL" },
        { SystemLanguage.Dutch, "nl-NL" }, { SystemLanguage.Turkish, "tr-TR" }, { SystemLanguage.Russian, "ru-RU" },
        { SystemLanguage.Arabic, "ar-SA" }, { SystemLanguage.Korean, "ko-KR" }, { SystemLanguage.ChineseTraditional, "zh-TW" },
        { SystemLanguage.ChineseSimplified, "zh-CN" }, { SystemLanguage.Chinese, "zh-CN" },
    };

    public static string GetSystemUnityLocale()
    {
        // Any system language not in the table falls back to "en-US". This means callers can
        // receive zh-CN or zh-TW, which AVAILABLE_LANGUAGES does not list.
        return LOCALE_OF_LANGUAGE.TryGetValue(Application.systemLanguage, out string loc) ? loc : "en-US";
    }

    public static int GetSystemUnityLCID(SystemLanguage lang)
    {
        if (!LOCALE_OF_LANGUAGE.TryGetValue(lang, out string loc)) loc = "en-US";
        // Uses the same fallback, then asks .NET for the culture's numeric ID. For example, en-US
        // gives 1033 and de-DE gives 1031.
        return System.Globalization.CultureInfo.GetCultureInfo(loc).LCID;
    }

    public static string GetGUIVersionString()
    {
        return "V " + Application.version;
    }

    public static void OpenInNewTab(string url)
    {
        // Passes the URL straight to Application.OpenURL, with no check here.
        Application.OpenURL(url);
    }

    public static bool IsValidEmail(string email)
    {
        return new RegexUtilities().IsValidEmail(email);
    }

    public static bool IsValidPassword(string password, string passwordRepeat)
    {
        // Null, empty, shorter than 6 characters, or different from the repeat all fail. For
        // example, "abc12"/"abc12" fails on length.
        return !string.IsNullOrEmpty(password) && password.Length >= 6 && password == passwordRepeat;
    }

    public static bool IsScreeningModule(HA_TrainModule module)
    {
        // VISC is the only module counted as a screening module.
        return module == HA_TrainModule.VISC;
    }

    public static HA_ModuleGroups GroupOfTrainModule(HA_TrainModule module)
    {
        // Returns the index of the first row that contains the module, cast to a group. Modules in
        // no row, such as MAX and Unknown, give Unknown.
        for (int g = 0; g < MODULE_GROUP_MEMBERS_ALL.Length; g++)
            if (Array.IndexOf(MODULE_GROUP_MEMBERS_ALL[g], module) >= 0) return (HA_ModuleGroups)g;
        return HA_ModuleGroups.Unknown;
    }


    public static Sprite GetModuleSprite(HA_TrainModule module)
    {
        // Loads from a Resources path built from the enum name, e.g.
        // "Sprites/Main/ModuleIcons/ATFO". If no such sprite exists, Resources.Load returns null.
        return Resources.Load<Sprite>("Sprites/Main/ModuleIcons/" + module.ToString());
    }
}
