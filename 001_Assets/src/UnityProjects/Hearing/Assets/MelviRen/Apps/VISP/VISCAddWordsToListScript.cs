/*
 * Loads a word-list file, normalises it to one candidate word per line and keeps only those that
 * pass a length and character filter, with duplicates removed. The list lives in workList.
 * OnLoadButtonClicked must run first to create it. OnAddButtonClicked then merges a second file
 * into it, and OnSaveButtonClicked sorts it and overwrites the file named in allInputField. All
 * three handlers append progress lines to the protocoll text.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;


public class VISCAddWordsToListScript : MonoBehaviour
{
    [SerializeField] private TMP_InputField allInputField = null;
    [SerializeField] private TMP_InputField addInputField = null;
    [SerializeField] private TextMeshProUGUI protocoll    = null;
    /// <summary>
    /// Null until OnLoadButtonClicked runs, so Save or Add before Load has no list to work on.
    /// </summary>
    private List<string> workList;

    public void OnLoadButtonClicked()
    {
        protocoll.text = "OnLoadButtonClicked\n";
        string readedText = ReadStringfromFile(allInputField.text);

        // German transliteration is switched on only when the path itself contains "de-DE"; the
        // file contents are not inspected.
        bool deutsch = (allInputField.text.IndexOf("de-DE") > -1);
        workList = RemoveUnwanted(readedText, deutsch);
        protocoll.text += $"orig file has {workList.Count} entries\n";

        // Distinct keeps the first occurrence of each word, so the two counts show how many
        // duplicates were dropped.
        workList = workList.Distinct().ToList();
        protocoll.text += $"cleaned file has {workList.Count} entries\n";
    }

    public void OnSaveButtonClicked()
    {
        protocoll.text += "OnSaveButtonClicked\n";
        // Sorts in place, so the in-memory list stays sorted after saving.
        workList.Sort();
        var text = string.Join("\n", workList);
        WriteStringToFile( allInputField.text, text);
    }

    /// <summary>
    /// Turns raw text into filtered lines: it unifies line breaks, turns tabs into spaces and
    /// collapses runs of spaces. For German it then turns ae/oe/ue into umlauts, splits on newlines
    /// and drops every line that fails RemoveStringsWith for any of the listed characters.
    /// </summary>
    private List<string> RemoveUnwanted(string t, bool deutsch)
    {
        // CRLF must be replaced before lone CR, otherwise each Windows line break would become two
        // newlines and produce empty lines.
        t = t.Replace("\r\n", "\n");
        t = t.Replace('\r', '\n');
        t = t.Replace('\t', ' ');
        t = t.Replace("    ", " ");
        t = t.Replace("   ", " ");
        t = t.Replace("  ", " ");
        if (deutsch)
        {
            t = t.Replace("ae", "ä");
            t = t.Replace("oe", "ö");
            t = t.Replace("ue", "ü");
            // Rewrites some sequences in which the new ü follows a vowel, q or z; for example
            // "bauer" becomes "baür" above and is restored to "bauer" here.
            t = t.Replace("aü", "aue");
            t = t.Replace("eü", "eue");
            t = t.Replace("iü", "eue");
            t = t.Replace("oü", "eue");
            t = t.Replace("uü", "eue");
            t = t.Replace("qü", "que");
            t = t.Replace("zü", "zue");

            // Restores ü after "zue" before g, n, c or r; for example "zuerst" becomes "zürst",
            // then "zuerst" above, then "zürst" again here.
            t = t.Replace("zueg", "züg");
            t = t.Replace("zuen", "zün");
            t = t.Replace("zuec", "züc");
            t = t.Replace("zuer", "zür");
        }

        var lines  = new List<string>(t.Split( '\n'));
        lines = RemoveStringsWith(lines, " ");
        lines = RemoveStringsWith(lines, ".");
        lines = RemoveStringsWith(lines, ",");
        lines = RemoveStringsWith(lines, ";");
        lines = RemoveStringsWith(lines, "-");
        lines = RemoveStringsWith(lines, "_");
        lines = RemoveStringsWith(lines, "'");
        lines = RemoveStringsWith(lines, "#");
        lines = RemoveStringsWith(lines, "*");
        lines = RemoveStringsWith(lines, "/");
        lines = RemoveStringsWith(lines, "+");

        return lines;
    }

    /// <summary>
    /// Trims and lowercases every entry on each pass, then removes it in place if its length is not
    /// 4–7 or 9, or if it contains removeContent. The same list instance is returned.
    /// </summary>
    private List<string> RemoveStringsWith(List<string> l, string removeContent)
    {
        var i =0;
        while (i < l.Count)
        {
            l[i] = l[i].Trim().ToLower();
            var len = l[i].Length;
            // && binds tighter than ||, so lengths 8 and above 9 are removed: length 8 gives 8 > 7
            // && 8 != 9, which is true, while length 9 gives false and is kept.
            if (   ( len < 4 || len > 7 && len != 9) 
                || (l[i].IndexOf(removeContent) > -1))
            {
                l.RemoveAt(i);
            }
            else
            {
                // The index advances only when nothing was removed, because RemoveAt shifts the
                // next entry into slot i.
                i++;
            }
        }

        return l;
    }

    public void OnAddButtonClicked()
    {
        protocoll.text += "OnAddButtonClicked";
        string readedText = ReadStringfromFile(addInputField.text);

        bool deutsch = (addInputField.text.IndexOf("de-DE") > -1);
        List<string> addList = RemoveUnwanted(readedText, deutsch);
        protocoll.text += $"add file has {addList.Count} entries\n";

        var c = workList.Count;
        workList.AddRange(addList);
        workList = workList.Distinct().ToList();
        // Because Distinct runs after AddRange, the difference counts only words that were not
        // already in the list.
        protocoll.text += $"{workList.Count-c} entries added\n";
    }



    private void WriteStringToFile(string path, string s)
    {
        // append is false, so the file is overwritten; WriteLine adds one trailing newline after
        // the last word.
        StreamWriter file = new StreamWriter(path, false);
        file.WriteLine(s);
        file.Close();
    }

    private string ReadStringfromFile(string path)
    {
        var file = new StreamReader(path);
        string s = file.ReadToEnd();
        file.Close();
        return s;
    }
}
