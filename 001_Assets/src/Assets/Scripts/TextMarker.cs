/*
 * Holds one named text entry of a scene as a list of variants, parsed from a 'name:value' line and
 * written back by ExportToString. Parsing turns backslash-n into newlines, strips the optional
 * multi-line and changed-text markers, and splits the value into variants. Export reverses this:
 * it splits variants into lines, folds blank and short lines, and restores the markers. The static
 * helpers derive screen and speech text from a variant by removing or unwrapping TextParser marker
 * spans, and the edit methods set wasEdited, which TextScene reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextMarker {
    public string markerName = string.Empty;
    public string MarkerNameUpper {
        get {
            // Culture-sensitive upper-casing; TextScene.GetMarker compares against it for
            // case-insensitive lookup.
            return markerName.ToUpper();
        }
    }
    List<string> variants = new List<string>();
    string sceneName = string.Empty;
    public string markerComment = string.Empty;
    public bool wasEdited = false;

    /// <summary>
    /// A null source yields an empty marker. Otherwise the variants are copied into this marker's
    /// own list, so edits to the copy leave the source unchanged; isChangedText keeps its default.
    /// </summary>
    public TextMarker(TextMarker other) {
        if (other != null) {
            this.wasEdited = other.wasEdited;
            this.markerName = other.markerName;
            this.sceneName = other.sceneName;
            this.markerComment = other.markerComment;
            foreach (var item in other.variants) {
                this.variants.Add(item);
            }
        }
    }

    /// <summary>
    /// Returns the live list, so changes made through it do not set wasEdited.
    /// </summary>
    public List<string> Variants {
        get {
            return variants;
        }
    }

    public int variantsCount {
        get {
            return variants.Count;
        }
    }

    public void AddVariant(string variantText) {
        variants.Add(variantText);
        wasEdited = true;
    }

    public void RemoveVariant(int variantIndex) {
        // Refuses to remove the last remaining variant and silently ignores bad indexes.
        if (variants.Count <= 1) {
            return;
        }
        if (variantIndex < 0 || variantIndex >= variants.Count) {
            return;
        }
        variants.RemoveAt(variantIndex);
        wasEdited = true;
    }

    public void UpdateVariant(int variantIndex, string newText) {
        if (variantIndex < 0 || variantIndex >= variants.Count) {
            return;
        }
        // Writing identical text leaves wasEdited untouched.
        if (variants[variantIndex] != newText) {
            variants[variantIndex] = newText;
            wasEdited = true;
        }
    }

    public int NumWords {
        get {
            int result = 0;
            foreach (var itemText in variants) {
                // Empty pieces are dropped, so "Hi  there" followed by a newline and "you" counts
                // as 3 words.
                string[] words = itemText.Split(new char[] { ' ', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
                result += words.Length;
            }
            return result;
        }
    }

    public string FirstVariant {
        get {
            if (variants.Count == 0) {
                return string.Empty;
            }
            return variants[0];
        }
    }

    public string RandomVariant {
        get {
            if (variants.Count == 0) {
                return string.Empty;
            }
            // With int bounds Random.Range excludes the upper bound, so each index from 0 to
            // Count-1 can be picked.
            return variants[Random.Range(0, variants.Count)];
        }
    }

    /// <summary>
    /// Removes each span from startMarker through endMarker, searching endMarker from the start of
    /// the string every time. E.g. "a[b]c[d]e" with [ and ] gives "ac[d]e", then "ace". Stops when
    /// endMarker is missing or first occurs before startMarker; identical markers return s
    /// unchanged.
    /// </summary>
    public static string DeleteEverythingBetween(string s, string startMarker, string endMarker) {
        string result = s;
        if (startMarker == endMarker) {
            return result;
        }
        int pos = result.IndexOf(startMarker);
        while (pos > -1) {
            int pos2 = result.IndexOf(endMarker);
            if (pos2 < pos) {
                break;
            }
            result = result.Remove(pos, (pos2 - pos) + endMarker.Length);
            pos = result.IndexOf(startMarker);
        }
        return result;
    }

    public static string GetScreen(string variant) {
        // Screen text drops do-not-screen and speech-pause spans entirely, but keeps do-not-speak
        // content and strips only its markers.
        string result = DeleteEverythingBetween(variant, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);
        result = DeleteEverythingBetween(result, TextParser.SPEECH_PAUSE_START_MARKER, TextParser.SPEECH_PAUSE_END_MARKER);
        result = result.Replace(TextParser.DO_NOT_SPEAK_START_MARKER, string.Empty);
        result = result.Replace(TextParser.DO_NOT_SPEAK_END_MARKER, string.Empty);
        return result;
    }

    public static string EraseImageTags(string s) {
        // Only do-not-screen spans are removed; every other marker stays.
        return DeleteEverythingBetween(s, TextParser.DO_NOT_SCREEN_START_MARKER, TextParser.DO_NOT_SCREEN_END_MARKER);
    }

    public static string GetSpeech(string variant, bool removeNewLineFromSpokenText = false) {
        // The mirror of GetScreen: do-not-speak spans go, while do-not-screen content stays
        // without its markers.
        string result = DeleteEverythingBetween(variant, TextParser.DO_NOT_SPEAK_START_MARKER, TextParser.DO_NOT_SPEAK_END_MARKER);
        result = result.Replace(TextParser.DO_NOT_SCREEN_START_MARKER, string.Empty);
        result = result.Replace(TextParser.DO_NOT_SCREEN_END_MARKER, string.Empty);
        if (removeNewLineFromSpokenText) {
            result = result.Replace('\n', ' ');
        }
        // Then angle-bracket tags are cut under the same stopping rules, e.g. "a <b>x</b>" becomes
        // "a <b>x" is wrong; it becomes "a x".
        result = DeleteEverythingBetween(result, "<", ">");
        return result;
    }

    public string SceneName {
        get {
            return sceneName;
        }
    }

    /// <summary>
    /// The name is everything before the first colon, so the value may itself contain colons; empty
    /// input or a missing colon throws.
    /// </summary>
    public TextMarker(string markerValuePair, string aSceneName) {
        sceneName = aSceneName;
        if (string.IsNullOrEmpty(markerValuePair)) {
            throw new System.Exception("textpool error: empty markerValuePair");
        }
        int pos = markerValuePair.IndexOf(':');
        if (pos == -1) {
            throw new System.Exception("textpool error: no marker at markerValuePair");
        }
        markerName = markerValuePair.Substring(0, pos);
        string restString = markerValuePair.Remove(0, pos+1);
        // The two characters backslash and n become a real newline before any marker checks.
        restString = restString.Replace("\\n", "\n");
        // A value starting with the multi-line start marker must end with the end marker; both are
        // stripped, and a mismatch throws naming the marker.
        if (restString.IndexOf(TextParser.MULTI_LINE_START_MARKER) == 0) {
            if (restString.IndexOf(TextParser.MULTI_LINE_END_MARKER) == restString.Length - TextParser.MULTI_LINE_END_MARKER.Length) {
                restString = restString.Substring(TextParser.MULTI_LINE_START_MARKER.Length, (restString.Length - (TextParser.MULTI_LINE_START_MARKER.Length + TextParser.MULTI_LINE_END_MARKER.Length)));
            } else {
                throw new System.Exception("textpool error: multiline markers doesn't match at " + markerName);
            }
        }

        // The changed-text marker counts only as a true suffix with at least one character before
        // it, and it is cut off before splitting.
        isChangedText = restString.Length > TextParser.CHANGED_TEXT_MARKER.Length && restString.IndexOf(TextParser.CHANGED_TEXT_MARKER) == (restString.Length - TextParser.CHANGED_TEXT_MARKER.Length);

        if (isChangedText) {
        	restString = restString.Substring(0, restString.Length - TextParser.CHANGED_TEXT_MARKER.Length);
        }

        // Splits the value into variants at each divider; a divider at index 0 is not a split, so
        // the whole remaining text becomes the last variant.
        do {
            int dividerPos = restString.IndexOf(TextParser.MULTI_VARIETY_DIVIDER);
            string variantToAdd = string.Empty;
            if (dividerPos > 0) {
                variantToAdd = restString.Substring(0, dividerPos);
                // Drops the variant text together with the one character at dividerPos.
                restString = restString.Remove(0, dividerPos + 1);
            } else {
                variantToAdd = restString;
            }
            // Trims one leading and one trailing newline from each variant, e.g. a variant that
            // starts on its own line.
            if (variantToAdd.IndexOf('\n') == 0) {
                variantToAdd = variantToAdd.Remove(0, 1);
            }
            if (variantToAdd.Length > 0 && variantToAdd[variantToAdd.Length-1] == '\n') {
                variantToAdd = variantToAdd.Remove(variantToAdd.Length - 1);
            }

            // Empty pieces are skipped, so adjacent dividers add no blank variants and a blank
            // value gives none at all.
            if (variantToAdd != string.Empty) {
                variants.Add(variantToAdd);
            }
            if (dividerPos <= 0) {
                break;
            }
        } while (true);

        // Parsing does not count as an edit.
        wasEdited = false;
    }

    bool isChangedText = false;


    public bool IsChangedText {
        get {
            return isChangedText;
        }
    }


    /// <summary>
    /// Builds the text the parsing constructor reads: optional ';' comment lines, then a tab, the
    /// name, a colon and the value, with continuation lines indented by two tabs.
    /// </summary>
    public string ExportToString() {
        List<string> linesOfMarker = new List<string>();

        for (int i = 0; i < variants.Count; i++) {
            // Each variant becomes one or more lines, and every variant but the last gets the
            // divider appended to its final line.
            var variantLinesText = variants[i].Split('\n');
            linesOfMarker.AddRange(variantLinesText);
            if (i < variants.Count - 1) {
                linesOfMarker[linesOfMarker.Count - 1] += TextParser.MULTI_VARIETY_DIVIDER;
            }
        }

        // Blank lines come from consecutive newlines. Each one is removed and a literal
        // backslash-n is added to the line before, so lines A, empty, B become A-backslash-n and
        // B. A blank first line is simply dropped.
        int j = 0;
        while (j < linesOfMarker.Count) {
            if (linesOfMarker[j] == string.Empty) {
                if (j > 0) {
                    linesOfMarker[j - 1] += "\\n";
                }
                linesOfMarker.RemoveAt(j);
            } else {
                ++j;
            }
        }

        // Folds each line into the previous one while their combined length is under 80. The
        // separator is a literal backslash-n unless the previous line ends with the divider's
        // first character, and it is not counted in the length.
        j = 1;
        while (j < linesOfMarker.Count) {
            if (linesOfMarker[j - 1].Length + linesOfMarker[j].Length < 80) {
                if (linesOfMarker[j - 1][linesOfMarker[j - 1].Length - 1] == TextParser.MULTI_VARIETY_DIVIDER[0]) {
                    linesOfMarker[j - 1] += linesOfMarker[j];
                }
                else {
                    linesOfMarker[j - 1] += "\\n" + linesOfMarker[j];
                }
                linesOfMarker.RemoveAt(j);
            } else {
                ++j;
            }
        }

        // The changed marker goes after the last line but inside the multi-line end marker,
        // matching the order in which the constructor strips them.
        if (isChangedText) {
            linesOfMarker[linesOfMarker.Count - 1] += TextParser.CHANGED_TEXT_MARKER;
        }

        // Multi-line markers are written only when more than one physical line remains.
        if (linesOfMarker.Count > 1) {
            linesOfMarker[0] = TextParser.MULTI_LINE_START_MARKER + linesOfMarker[0];
            linesOfMarker[linesOfMarker.Count - 1] += TextParser.MULTI_LINE_END_MARKER;
        }

        string result = string.Empty;

        // Every line of the comment gets a ';' prefix.
        if (!string.IsNullOrEmpty(markerComment)) {
            result = ";" + markerComment;
            result = result.Replace("\n", "\n;");
            result += "\n";
        }
        for (var k = 0; k < linesOfMarker.Count; k++) {
            if (k == 0) {
                result += "\t" + markerName + ":" + linesOfMarker[k];
            } else {
                result += "\n\t\t" + linesOfMarker[k];
            }
        }
        return result;
    }
}
