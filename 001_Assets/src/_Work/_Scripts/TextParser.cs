/*
 * Resolves text markers to display strings for every scene, as one instance kept across scene
 * loads. GetTextPool builds and caches a pool per scene file and locale. Lookup and AreaMarker
 * search these pools through FindMarker, which also follows links from one marker to another.
 * Variant and AllVariants then pick the text and strip it for the screen with
 * TextMarker.GetScreen. A marker that cannot be found comes back as its own name and is remembered
 * in missingTexts. TranslatePool builds a translated copy of a pool as a coroutine, saves it and
 * puts it into the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

// Looks texts up in the text pools (Scripts/TextPool.cs) of the scenes; speech has no voice here (a device).
public class TextParser : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; each later copy destroys its own GameObject, so callers reach the
    /// first instance and its pool cache.
    /// </summary>
    public static TextParser Instance;

    public enum TTSButtonKind { Visible, Invisible, Without }

    public const string GLOBAL_SCENE_NAME = "GlobalScene";
    public const string MULTI_LINE_START_MARKER = "<<<";
    public const string MULTI_LINE_END_MARKER = ">>>";
    public const string MULTI_VARIETY_DIVIDER = "|";
    public const string CHANGED_TEXT_MARKER = "(*)";
    public const string DO_NOT_SCREEN_START_MARKER = "[[";
    public const string DO_NOT_SCREEN_END_MARKER = "]]";
    public const string DO_NOT_SPEAK_START_MARKER = "«";
    public const string DO_NOT_SPEAK_END_MARKER = "»";
    public const string SPEECH_PAUSE_START_MARKER = "‹";
    public const string SPEECH_PAUSE_END_MARKER = "›";
    public const string BOLD_START_MARKER = "<b>";
    public const string BOLD_END_MARKER = "</b>";
    public const string SECOND_VERSION_START_MARKER = "~(";
    public const string SECOND_VERSION_END_MARKER = ")~";

    public Sprite headAppBgElements;
    public Sprite headAppBgButtonsH;
    public Sprite headAppBgButtonsL;
    public TMP_FontAsset allTMPsFont;
    public Font allTextsFont;
    public TranslationPanelScript translationPanelPrefab; // the translation overlay: F12 opens it over the current scene

    /// <summary>
    /// Cache of loaded pools, keyed by the upper-cased scene file name, a dot and the locale, e.g.
    /// "MENU.de-DE" for scene "Menu"; scene names match regardless of case, locales do not. A pool
    /// that failed to load is cached too and is not read again.
    /// </summary>
    readonly Dictionary<string, TextPool> pools = new Dictionary<string, TextPool>();
    /// <summary>
    /// Marker names that found no text; Variant and AllVariants add to it, IsMissingTranslation
    /// reads it, and nothing here clears it.
    /// </summary>
    readonly HashSet<string> missingTexts = new HashSet<string>();
    readonly List<KeyValuePair<string, Action>> speakList = new List<KeyValuePair<string, Action>>();
    string currentSceneName = string.Empty;
    string currentModuleName = string.Empty;

    public List<string> Voices = new List<string>();
    public List<string> VoiceNames => Voices;
    /// <summary>
    /// Voice settings persist in HaPlayerPrefs under fixed keys, with defaults of index 0, volume 1
    /// and rate 1.
    /// </summary>
    public int CurrentVoiceIndex { get => HaPlayerPrefs.GetInt("TTS_VOICE_INDEX", 0); set => HaPlayerPrefs.SetInt("TTS_VOICE_INDEX", value); }
    public float CurrentVoiceVolume { get => HaPlayerPrefs.GetFloat("TTS_VOICE_VOLUME", 1f); set => HaPlayerPrefs.SetFloat("TTS_VOICE_VOLUME", value); }
    public float CurrentVoiceRate { get => HaPlayerPrefs.GetFloat("TTS_VOICE_RATE", 1f); set => HaPlayerPrefs.SetFloat("TTS_VOICE_RATE", value); }
    public bool IsTTSAvailable => false;
    public bool TTSisInitialized => true;
    public bool everyThingIsSpoken => speakList.Count == 0;

    void Awake()
    {
        // A second TextParser, such as one placed in a scene loaded later, removes its whole
        // GameObject and returns before touching Instance, so the first instance and its cached
        // pools live on.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
        // Sprites not set in the Inspector are loaded from Resources; a missing resource leaves
        // the field null.
        if (headAppBgElements == null) headAppBgElements = Resources.Load<Sprite>("Sprites/Main/Elements/RoundRectMask");
        if (headAppBgButtonsH == null) headAppBgButtonsH = Resources.Load<Sprite>("Sprites/Main/Elements/RoundRectButtonH");
        if (headAppBgButtonsL == null) headAppBgButtonsL = Resources.Load<Sprite>("Sprites/Main/Elements/RoundRectButtonL");
    }

    void Update()
    {
        // F12 opens the panel only when a prefab is assigned and no active TranslationPanelScript
        // exists, so pressing the key again does not stack panels.
        if (Input.GetKeyDown(KeyCode.F12) && translationPanelPrefab != null && FindObjectOfType<TranslationPanelScript>() == null)
            Instantiate(translationPanelPrefab);
    }

    // ---------- locale ----------

    // The patient's speech (UserDataSaver.instance.choosenUser.patient.speech), else the system's language.
    public string SceneTextPoolLocale
    {
        get
        {
            var uds = UserDataSaver.instance;
            // Each link of the chain is checked, so a missing saver, user or patient falls back to
            // the system locale instead of throwing; an empty speech string does the same.
            string speech = uds != null && uds.choosenUser != null && uds.choosenUser.patient != null ? uds.choosenUser.patient.speech : null;
            return string.IsNullOrEmpty(speech) ? GlobalConst.GetSystemUnityLocale() : speech;
        }
    }

    /// <summary>
    /// A locale missing from AVAILABLE_LANGUAGES gives IndexOf -1, which Math.Max raises to 0, so
    /// it counts as the first language.
    /// </summary>
    public int SceneLocaleIdx => Math.Max(0, Array.IndexOf(GlobalConst.AVAILABLE_LANGUAGES, SceneTextPoolLocale));

    public bool IsRTLTextPool
    {
        get
        {
            int i = Array.IndexOf(GlobalConst.AVAILABLE_LANGUAGES, SceneTextPoolLocale);
            // An unknown locale, or an index beyond LANGUAGE_IS_RTL, gives false, i.e.
            // left-to-right.
            return i >= 0 && i < GlobalConst.LANGUAGE_IS_RTL.Length && GlobalConst.LANGUAGE_IS_RTL[i];
        }
    }

    // ---------- pools ----------

    public TextPool GetTextPool(string sceneFile, string locale)
    {
        // A null or empty scene name gives null, and FindMarker then treats the marker as missing.
        if (string.IsNullOrEmpty(sceneFile)) return null;
        string key = sceneFile.ToUpper() + "." + locale;
        if (!pools.TryGetValue(key, out TextPool pool))
        {
            // A constructor that throws is logged and replaced by a pool built from a null scene,
            // so lookups go on instead of failing.
            try { pool = new TextPool(sceneFile, locale); }
            catch (Exception e)
            {
                Debug.LogError($"text pool {sceneFile}.{locale}: {e.Message}");
                pool = new TextPool(null, locale);
            }
            // only en-US pools ship: a language without its own pool reads the en-US one
            if (pool.scenes.Count == 0 && locale != GlobalConst.AVAILABLE_LANGUAGES[0]) pool = GetTextPool(sceneFile, GlobalConst.AVAILABLE_LANGUAGES[0]);
            // The pool is cached under the requested key even when it is the first language's
            // pool, so a fallback is resolved once per scene and locale. The recursion ends
            // because the first language never falls back further.
            pools[key] = pool;
        }
        return pool;
    }

    /// <summary>
    /// Replaces the cached pool for that scene and locale, building the key as GetTextPool does, so
    /// later lookups read the given pool.
    /// </summary>
    public void UpdateTextPool(TextPool pool)
    {
        if (pool == null) return;
        pools[pool.sceneName.ToUpper() + "." + pool.locale] = pool;
    }

    /// <summary>
    /// Coroutine that copies the pool's scenes and markers into a new pool for translateTo. It
    /// translates the variants one Translate.Process request after another, so 3 markers of 2
    /// variants each yield 6 times. The file is written only after the last request, so stopping
    /// the coroutine early saves nothing.
    /// </summary>
    public IEnumerator TranslatePool(TextPool sourcePool, string savePath, string translateFrom, string translateTo)
    {
        if (sourcePool == null) yield break;
        var translated = new TextPool(null, translateTo);
        translated.directoryName = sourcePool.directoryName;
        translated.sceneName = sourcePool.sceneName;
        translated.locale = translateTo;
        translated.poolComment = sourcePool.poolComment;
        foreach (TextScene scene in sourcePool.scenes)
        {
            var newScene = new TextScene(scene.sceneName) { sceneComment = scene.sceneComment };
            foreach (TextMarker marker in scene.markers)
            {
                var newMarker = new TextMarker(marker);
                for (int i = 0; i < newMarker.variantsCount; i++)
                {
                    string result = null;
                    yield return Translate.Process(translateFrom, translateTo, newMarker.Variants[i], r => result = r);
                    // An empty or null answer keeps the untranslated variant in the copy.
                    if (!string.IsNullOrEmpty(result)) newMarker.UpdateVariant(i, result);
                }
                newScene.AddMarker(newMarker);
            }
            translated.AddScene(newScene);
        }
        // The target folder is created if needed and the file is overwritten. The new pool is
        // cached under its sceneName and translateTo, so lookups use it as soon as that locale is
        // active.
        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
        File.WriteAllText(savePath, translated.ExportToString());
        UpdateTextPool(translated);
    }

    /// <summary>
    /// Remembers the module and the active scene, and loads the scene's pool ahead of the first
    /// lookup. With setTextsOfScene, each active TMP_Text and Text whose trimmed content is a known
    /// marker is replaced by a random variant of it; other texts stay unchanged.
    /// </summary>
    public void InitalizeScene(string moduleName, bool setTextsOfScene = false, TTSButtonKind ttsButtonKind = TTSButtonKind.Without)
    {
        currentModuleName = moduleName ?? string.Empty;
        currentSceneName = SceneManager.GetActiveScene().name;
        GetTextPool(currentSceneName, SceneTextPoolLocale);
        if (!setTextsOfScene) return;
        foreach (TMP_Text t in FindObjectsOfType<TMP_Text>())
            if (t != null && !string.IsNullOrEmpty(t.text) && MarkerExists(t.text.Trim())) t.text = GetValue(t.text.Trim());
        foreach (Text t in FindObjectsOfType<Text>())
            if (t != null && !string.IsNullOrEmpty(t.text) && MarkerExists(t.text.Trim())) t.text = GetValue(t.text.Trim());
    }

    /// <summary>
    /// Before InitalizeScene has run, lookups use the active scene's name.
    /// </summary>
    string CurrentScene => string.IsNullOrEmpty(currentSceneName) ? SceneManager.GetActiveScene().name : currentSceneName;

    // Finds a marker in pool file `sceneFile`, section `subScene`; follows "@Module@Scene.Marker" links.
    TextMarker FindMarker(string sceneFile, string subScene, string marker, int depth = 0)
    {
        // At most four links are followed. For markers A and B that link to each other, depths 0
        // to 4 find A, B, A, B, A; depth 5 returns null, and the "?? m" below hands back the A
        // found at depth 4.
        if (string.IsNullOrEmpty(marker) || depth > 4) return null;
        TextPool pool = GetTextPool(sceneFile, SceneTextPoolLocale);
        if (pool == null) return null;
        // Without a section, the one named like the file is tried first, then each section in pool
        // order; the first match wins.
        TextMarker m = pool.GetMarker(subScene ?? sceneFile, marker);
        if (m == null && subScene == null)
            foreach (TextScene s in pool.scenes)
                if ((m = s.GetMarker(marker)) != null) break;
        if (m == null) return null;
        pool.CheckForMarkerLink(m.SceneName, m.markerName, out string otherModule, out string otherScene, out string otherMarker);
        // A scene or marker from CheckForMarkerLink that differs from the marker's own counts as a
        // link. Its target is looked up with that scene used as both pool file and section, and a
        // target that cannot be found leaves the linking marker as the result.
        if (otherScene != m.SceneName || otherMarker != m.markerName)
            return FindMarker(otherScene, otherScene, otherMarker, depth + 1) ?? m;
        return m;
    }

    // Current scene's pool, then the pool of that name (first argument a scene), then the global pool.
    TextMarker Lookup(string scene, string marker)
    {
        TextMarker m = null;
        if (scene == null)
            m = FindMarker(CurrentScene, null, marker);
        else
        {
            TextPool cur = GetTextPool(CurrentScene, SceneTextPoolLocale);
            // A given scene is first tried as a section of the current pool. Only if that section
            // is absent or lacks the marker is the scene read as a pool file name.
            if (cur != null && cur.GetScene(scene) != null) m = cur.GetMarker(scene, marker);
            if (m == null) m = FindMarker(scene, null, marker);
        }
        // The global pool is the last resort in both cases.
        return m ?? FindMarker(GLOBAL_SCENE_NAME, null, marker);
    }

    /// <summary>
    /// A missing marker, or one without variants, returns its own name and is recorded, so the
    /// screen shows the key. A negative variant picks at random, and a larger one is capped to the
    /// last: index 7 of 3 variants gives Variants[2].
    /// </summary>
    string Variant(TextMarker m, string marker, int variant)
    {
        if (m == null || m.variantsCount == 0)
        {
            missingTexts.Add(marker ?? string.Empty);
            return marker ?? string.Empty;
        }
        string v = variant < 0 ? m.RandomVariant : m.Variants[Math.Min(variant, m.variantsCount - 1)];
        return GetScreenText(v);
    }

    /// <summary>
    /// Like Variant, but returns every variant in order; a missing marker gives a one-element list
    /// holding its name.
    /// </summary>
    List<string> AllVariants(TextMarker m, string marker)
    {
        var list = new List<string>();
        if (m == null || m.variantsCount == 0)
        {
            missingTexts.Add(marker ?? string.Empty);
            list.Add(marker ?? string.Empty);
            return list;
        }
        foreach (string v in m.Variants) list.Add(GetScreenText(v));
        return list;
    }

    /// <summary>
    /// Null is read as empty; the markup rules are in TextMarker.GetScreen.
    /// </summary>
    public static string GetScreenText(string variant) => TextMarker.GetScreen(variant ?? string.Empty);

    public string GetSpeakText(string text) => TextMarker.GetSpeech(text ?? string.Empty, true);

    /// <summary>
    /// Also true for null or empty text. A missing marker comes back as its own name, so passing a
    /// result of GetValue here tells whether that result was a fallback.
    /// </summary>
    public bool IsMissingTranslation(string text) => string.IsNullOrEmpty(text) || missingTexts.Contains(text);

    // ---------- lookups ----------

    public string GetValue(string marker) => Variant(Lookup(null, marker), marker, -1);
    public string GetValue(string marker, int variant) => Variant(Lookup(null, marker), marker, variant);
    public string GetValue(string scene, string marker) => Variant(Lookup(scene, marker), marker, -1);
    public string GetValue(string scene, string marker, int variant) => Variant(Lookup(scene, marker), marker, variant);

    public List<string> GetValues(string marker) => AllVariants(Lookup(null, marker), marker);
    public List<string> GetValues(string scene, string marker) => AllVariants(Lookup(scene, marker), marker);

    /// <summary>
    /// True when the marker is found by the same search as GetValue, even if it has no variants.
    /// </summary>
    public bool MarkerExists(string marker) => Lookup(null, marker) != null;
    public bool MarkerExists(string scene, string marker) => Lookup(scene, marker) != null;

    // A marker of another scene's pool; areaMarker names the section in it (default: the scene's own section).
    public string GetValueModule(string scene, string marker, int variant = -1, string areaMarker = null)
        => Variant(AreaMarker(scene, marker, areaMarker), marker, variant);

    /// <summary>
    /// Unlike GetValues, module lookups search only the named pool file and do not fall back to the
    /// current scene or the global pool.
    /// </summary>
    public TextValueList GetValuesModule(string scene, string marker, string areaMarker = null)
        => new TextValueList(AllVariants(AreaMarker(scene, marker, areaMarker), marker));

    // a given area is looked up in that area only; without one, the scene's own section, then any section
    TextMarker AreaMarker(string scene, string marker, string areaMarker)
        => areaMarker != null ? FindMarker(scene, areaMarker, marker) : FindMarker(scene, scene, marker) ?? FindMarker(scene, null, marker);

    /// <summary>
    /// The marker comes before the scene here. Without areaMarker, only the scene's own section is
    /// searched, not every section as AreaMarker searches.
    /// </summary>
    public bool MarkerExistsModule(string marker, string scene, string areaMarker = null)
        => FindMarker(scene, areaMarker ?? scene, marker) != null;

    public string GetValueModuleGlobal(string marker, int variant = -1) => GetValueModule(GLOBAL_SCENE_NAME, marker, variant);

    /// <summary>
    /// Split lists read variant 0 unless a variant is given. Entries are trimmed and empty ones
    /// dropped, so "a; b;;c " gives a, b, c. A missing marker gives a list holding its name.
    /// </summary>
    public List<string> GetValueListSplit(string marker) => SplitList(GetValue(marker, 0), ';');
    public List<string> GetValueListSplit(string marker, char separator, int variant = 0) => SplitList(GetValue(marker, variant), separator);
    public List<string> GetValueListSplit(string scene, string marker, char separator = ';') => SplitList(GetValue(scene, marker, 0), separator);
    public List<string> GetValueListSplitModule(string scene, string marker, char separator = ';', string areaMarker = null) => SplitList(GetValueModule(scene, marker, 0, areaMarker), separator);

    public string[] GetValueArraySplit(string marker) => GetValueListSplit(marker).ToArray();
    public string[] GetValueArraySplit(string marker, char separator, int variant = 0) => GetValueListSplit(marker, separator, variant).ToArray();
    public string[] GetValueArraySplit(string scene, string marker, char separator = ';') => GetValueListSplit(scene, marker, separator).ToArray();
    public string[] GetValueArraySplitModule(string scene, string marker, char separator = ';', string areaMarker = null) => GetValueListSplitModule(scene, marker, separator, areaMarker).ToArray();

    /// <summary>
    /// A null value splits as empty, giving an empty list.
    /// </summary>
    static List<string> SplitList(string value, char separator) => TrimAndEraseEmpty(new List<string>((value ?? string.Empty).Split(separator)));

    /// <summary>
    /// Keeps the order of the entries; a null list gives an empty result, and null entries are
    /// dropped.
    /// </summary>
    public static List<string> TrimAndEraseEmpty(List<string> list)
    {
        var result = new List<string>();
        if (list == null) return result;
        foreach (string s in list)
        {
            string t = s?.Trim();
            if (!string.IsNullOrEmpty(t)) result.Add(t);
        }
        return result;
    }

    public List<string> ShortModuleNamesList
    {
        get
        {
            var list = new List<string>();
            // Walks the enum values from ATFO up to, but not including, Unknown, so the result
            // depends on their declared order. Each value forms a key such as "ATFO Module Short".
            for (var m = GlobalConst.HA_TrainModule.ATFO; m < GlobalConst.HA_TrainModule.Unknown; m++)
                list.Add(GetValueModuleGlobal(m + " Module Short", 0));
            return list;
        }
    }

    // Headline of the current training module (long name; with the short name below if asked).
    public string GetTrainStartupHeadline(bool withShortName = false)
    {
        // With withShortName the result is the long name, a newline and the short name; otherwise
        // it is the long name alone.
        GetTrainStartupHeadlines(out string big, out string small, out string pat, withShortName);
        return withShortName ? big + "\n" + small : big;
    }

    public void GetTrainStartupHeadlines(out string bigHeadline, out string smallHeadline, out string patName, bool withPatName = true)
    {
        var uds = UserDataSaver.instance;
        // Without a UserDataSaver the keys become "Unknown Module Long" and "Unknown Module
        // Short".
        string name = (uds != null ? uds.currentTrainModule : GlobalConst.HA_TrainModule.Unknown).ToString();
        bigHeadline = GetValueModuleGlobal(name + " Module Long", 0);
        smallHeadline = GetValueModuleGlobal(name + " Module Short", 0);
        // The name is empty when it is not asked for or when no user is chosen.
        patName = withPatName && uds != null && uds.choosenUser != null ? uds.choosenUser.firstName : string.Empty;
    }

    // ---------- texts on screen ----------

    public void SetTextToMarker(TMP_Text text, string marker, string scene = null)
    {
        // Without a scene, the marker goes through the current-scene, named-pool and global search
        // of GetValue(marker).
        if (text != null) text.text = scene == null ? GetValue(marker) : GetValue(scene, marker);
    }

    public void SetTextToMarker(Text text, string marker, string scene = null)
    {
        if (text != null) text.text = scene == null ? GetValue(marker) : GetValue(scene, marker);
    }

    public void SetTextToValue(TMP_Text text, string value, bool withTTSButton = true)
    {
        // value is a raw variant with its markup, not a marker; it is only stripped for the
        // screen, never looked up.
        if (text != null) text.text = GetScreenText(value);
    }

    public void SetTextToValue(Text text, string value, bool withTTSButton = true)
    {
        if (text != null) text.text = GetScreenText(value);
    }

    public void RemoveTTSButton(TMP_Text text) { }
    public void RemoveTTSButton(Text text) { }

    // ---------- speech (no voice: each text counts as spoken at once, its callback runs) ----------

    public void AddTextToSpeakList(string text, Action onSpoken = null)
    {
        onSpoken?.Invoke();
    }

    /// <summary>
    /// Joins the non-empty texts of each active TMP_Text on go and its children with line breaks,
    /// and hands them to AddTextToSpeakList without a callback.
    /// </summary>
    public void SpeakTextOfAllChilds(GameObject go)
    {
        if (go == null) return;
        var parts = new List<string>();
        foreach (TMP_Text t in go.GetComponentsInChildren<TMP_Text>())
            if (!string.IsNullOrEmpty(t.text)) parts.Add(t.text);
        AddTextToSpeakList(string.Join("\n", parts));
    }

    public void ClearSpeakList() => speakList.Clear();

    public void Silence() => speakList.Clear();

    // sound is a device: nothing is played here
    public void PlaySoundFromResource(string resourcePath, float volume)
    {
    }
}

// The variants of a marker; a list, also taken where callers want an array.
public class TextValueList : List<string>
{
    public TextValueList(IEnumerable<string> values) : base(values) { }
    /// <summary>
    /// The array is a new copy of the list; a null list gives null.
    /// </summary>
    public static implicit operator string[](TextValueList list) => list?.ToArray();
}
