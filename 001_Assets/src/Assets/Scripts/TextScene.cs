/*
 * Groups a scene's TextMarkers under a name and comment. It answers word counts, edit state and
 * case-insensitive marker lookup over them, and writes the scene as text: ';' comment lines, an
 * '@' name line, then each marker's exported block.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextScene {
    public string sceneName = string.Empty;
    public string SceneNameUpper {
        get {
            return sceneName.ToUpper();
        }
    }
    public List<TextMarker> markers = new List<TextMarker>();
    public string sceneComment = string.Empty;

    public TextScene(string aSceneName) {
        sceneName = aSceneName;
    }

    public int NumWords {
        get {
            int result = 0;
            foreach (var item in markers) {
                result += item.NumWords;
            }
            return result;
        }
    }

    /// <summary>
    /// True as soon as any marker has wasEdited set; an empty scene never counts as edited.
    /// </summary>
    public bool WasEdited {
        get {
            bool result = false;
            foreach (var item in markers) {
                if (item.wasEdited) {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }

    public void AddMarker(TextMarker aMarker) {
        markers.Add(aMarker);
    }

    /// <summary>
    /// Matches by upper-cased name and returns the first hit or null; a null name throws on
    /// ToUpper.
    /// </summary>
    public TextMarker GetMarker(string aMarkerName) {
        aMarkerName = aMarkerName.ToUpper();
        foreach (var marker in markers) {
            if (marker.MarkerNameUpper == aMarkerName) {
                return marker;
            }
        }
        return null;
    }

    public string ExportToString() {
        string result = string.Empty;

        if (!string.IsNullOrEmpty(sceneComment)) {
            result = ";" + sceneComment;
            result = result.Replace("\n", "\n;");
            result += "\n";
        }

        result += "@" + sceneName + "\n";

        foreach (var m in markers) {
            result += m.ExportToString() + "\n";
        }

        // Removes the single newline left after the last marker, or after the '@' line when there
        // are no markers.
        if (result.Length > 0 && result[result.Length - 1] == '\n') {
            result = result.Remove(result.Length - 1);
        }
        return result;
    }
}
