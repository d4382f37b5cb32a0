/*
 * Holds serialized references for a language-asset checking screen and a static check that
 * compares a translated TextPool with its source. CheckScenesForErrors walks each source scene and
 * marker, looks it up by name in the destination and collects messages prefixed with ERR_MARKER or
 * WARN_MARKER. Placeholders turns a text into its sorted set of format placeholders, so the two
 * sides can be compared as plain strings.
 */
using HAExtensionMethods;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheckLanguageAssetSceneScript : MonoBehaviour {
    [SerializeField]
    private TMP_Text sceneList;
    [SerializeField]
    private GameObject editPanel;
    [SerializeField]
    private GameObject sceneListPanel;
    [SerializeField]
    private TMP_Dropdown speechFileDropdown;
    [SerializeField]
    private TMP_Dropdown sourceSpeechDropdown;
    [SerializeField]
    private TMP_Dropdown destSpeechDropdown;
    [SerializeField]
    private TMP_Dropdown sceneDropdown;
    [SerializeField]
    private TMP_Dropdown markerDropdown;
    [SerializeField]
    private GameObject textPoolVariantEditPanelPrefab;
    [SerializeField]
    private RectTransform variantsList;
    [SerializeField]
    private TMP_Text commentText;
    [SerializeField]
    private Button savePoolButton;
    [SerializeField]
    private GameObject prevSceneButton;
    [SerializeField]
    private GameObject nextSceneButton;
    [SerializeField]
    private GameObject prevMarkerButton;
    [SerializeField]
    private GameObject nextMarkerButton;

    /// <summary>
    /// ERR_MARKER messages mean missing content or placeholder differences; WARN_MARKER messages
    /// mean a different variant count or a marker not in the source.
    /// </summary>
    public static string ERR_MARKER = "ERR:";
    public static string WARN_MARKER = "WARN:";

    // compares a translated pool with its source: missing or extra markers, variant counts, format placeholders
    public static List<string> CheckScenesForErrors(TextPool sourcePool, TextPool destPool)
    {       
        List<string> errors = new List<string>();
        if (sourcePool == null || destPool == null)
        {
            // A null pool returns an empty list, the same result as two pools with no differences.
            return errors;
        }
        foreach (TextScene sourceScene in sourcePool.scenes)
        {
            TextScene destScene = destPool.GetScene(sourceScene.sceneName);
            // A missing scene is reported once, and its markers are not checked.
            if (destScene == null)
            {
                errors.Add($"{ERR_MARKER} scene '{sourceScene.sceneName}' is missing");
                continue;
            }
            foreach (TextMarker sourceMarker in sourceScene.markers)
            {
                TextMarker destMarker = destScene.GetMarker(sourceMarker.markerName);
                if (destMarker == null)
                {
                    errors.Add($"{ERR_MARKER} scene '{sourceScene.sceneName}' marker '{sourceMarker.markerName}' is missing");
                    continue;
                }
                if (destMarker.variantsCount != sourceMarker.variantsCount)
                {
                    errors.Add($"{WARN_MARKER} scene '{sourceScene.sceneName}' marker '{sourceMarker.markerName}' has {destMarker.variantsCount} variants instead of {sourceMarker.variantsCount}");
                }
                // Only the first variant of each marker is checked for placeholders; other
                // variants are not compared.
                string sourcePlaceholders = Placeholders(sourceMarker.FirstVariant), destPlaceholders = Placeholders(destMarker.FirstVariant);
                if (sourcePlaceholders != destPlaceholders)
                {
                    errors.Add($"{ERR_MARKER} scene '{sourceScene.sceneName}' marker '{sourceMarker.markerName}' has the placeholders {destPlaceholders} instead of {sourcePlaceholders}");
                }
            }
            // This reverse pass finds markers that exist only in the destination. Scenes that
            // exist only in the destination are never reported, because the outer loop runs over
            // source scenes.
            foreach (TextMarker destMarker in destScene.markers)
            {
                if (sourceScene.GetMarker(destMarker.markerName) == null)
                {
                    errors.Add($"{WARN_MARKER} scene '{sourceScene.sceneName}' marker '{destMarker.markerName}' is not in the source");
                }
            }
        }
        return errors;
    }

    static string Placeholders(string text)
    {
        // Matches {n} and {n:format}. The set drops duplicates and order, so "{1} of {0}" and
        // "{0}, {1}, {0}" both give "[{0},{1}]", and a null text gives "[]".
        SortedSet<string> found = new SortedSet<string>();
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text ?? string.Empty, @"\{\d+(:[^}]*)?\}"))
        {
            found.Add(m.Value);
        }
        return "[" + string.Join(",", found) + "]";
    }
}
