/*
 * Builds word lists from image-caption files for two languages. For each language suffix, Start
 * reads a semicolon-separated caption file from the persistent data path, removes empty, spaced
 * and duplicate entries, and writes sorted lists of 4- to 7-letter words. It then starts
 * BuildSyllables with both cleaned lists. That coroutine requests one web page per word, cuts the
 * syllable split out of the page and writes lists grouped by syllable count. The language index
 * picks matching entries from the parallel suffix, address and marker arrays, and progress is
 * written to the text field t.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public class AnalyzeText : MonoBehaviour
{
    [SerializeField] TMP_Text t;
    /// <summary>
    /// Index 0 and 1 line up with the address and marker arrays in BuildSyllables.
    /// </summary>
    string[] languageAdd = { "Us", "De" };
    private void Start()
    {
        List<List<string>> allWordLists = new List<List<string>>();
        for (int language = 0; language < 2; language++)
        {
            var textString = ReadTextFromFile("AllImageCaptions" + languageAdd[language] + ".txt");
            // The trailing ';' written by SaveListToTextFile gives an empty last entry, which the
            // cleanup then removes.
            List<string> lines = new List<string>(textString.Split(';'));

            EraseDoublettesAndEmpty(lines);
            allWordLists.Add(lines);

            // The text is reset for each language, so the second language replaces the first one's
            // report.
            t.text = lines.Count.ToString() + " Words found\n";

            List<string> fourLetterWords = new List<string>();
            List<string> fiveLetterWords = new List<string>();
            List<string> sixLetterWords = new List<string>();
            List<string> sevenLetterWords = new List<string>();

            for (int i = 0; i < lines.Count; i++)
            {
                var str = lines[i];
                // Because of the else-if chain each word lands in at most one list, and lengths
                // outside 4 to 7 are dropped.
                if (str.Length == 4 && fourLetterWords.IndexOf(str) == -1)
                    fourLetterWords.Add(str);
                else if (str.Length == 5 && fiveLetterWords.IndexOf(str) == -1)
                    fiveLetterWords.Add(str);
                else if (str.Length == 6 && sixLetterWords.IndexOf(str) == -1)
                    sixLetterWords.Add(str);
                else if (str.Length == 7 && sevenLetterWords.IndexOf(str) == -1)
                    sevenLetterWords.Add(str);
            }

            t.text += string.Format("{0} word with 5 letters, {1} words with 6 letters, {2} words with 7 letters\n",
                fiveLetterWords.Count, sixLetterWords.Count, sevenLetterWords.Count);

            fourLetterWords.Sort();
            fiveLetterWords.Sort();
            sixLetterWords.Sort();
            sevenLetterWords.Sort();

            SaveListToTextFile(fourLetterWords, "wordsWith4Letters" + languageAdd[language] + ".txt");
            SaveListToTextFile(fiveLetterWords, "wordsWith5Letters" + languageAdd[language] + ".txt");
            SaveListToTextFile(sixLetterWords, "wordsWith6Letters" + languageAdd[language] + ".txt");
            SaveListToTextFile(sevenLetterWords, "wordsWith7Letters" + languageAdd[language] + ".txt");
        }

        StartCoroutine(BuildSyllables(allWordLists));
    }

    /// <summary>
    /// Trims every entry, drops empty ones and any containing a space, keeps the first of
    /// case-insensitive duplicates, then sorts; "Cat; cat ;dog" becomes "Cat", "dog".
    /// </summary>
    private void EraseDoublettesAndEmpty(List<string> list)
    {
        int i = 0;
        while (i < list.Count)
        {
            list[i] = list[i].Trim();

            // After a removal i is not advanced, because the next entry has shifted into position
            // i.
            if (string.IsNullOrEmpty(list[i]) || list[i].IndexOf(' ') > -1)
            {
                list.RemoveAt(i);
            }
            else
            {
                int j = i + 1;
                while (j < list.Count)
                {
                    // Later duplicates are removed in place and j is only advanced when nothing
                    // was removed, for the same reason.
                    if (list[i].ToLower() == list[j].ToLower())
                        list.RemoveAt(j);
                    else
                        j++;
                }
                i++;
            }
        }
        list.Sort();
    }

    /// <summary>
    /// Returns null when the file does not exist.
    /// </summary>
    private string ReadTextFromFile(string fileName)
    {
        string result = null;

        string filePath = System.IO.Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("ReadTextFromFile: " + filePath);

        if (System.IO.File.Exists(filePath))
        {
            var sr = System.IO.File.OpenText(filePath);
            if (sr != null)
            {
                result = sr.ReadToEnd();
                sr.Close();
            }
            else throw new System.Exception("can't open text: " + filePath);
        }

        return result;
    }

    private void SaveListToTextFile(List<string> list, string fileName)
    {
        // A null or empty list writes no file, so an earlier file of that name is kept.
        if (list == null || list.Count == 0) return;
        string textString = "";
        foreach (var item in list)
        {
            // Every item is followed by ';', so the file ends with a separator.
            textString += item + ";";
        }
        
        string filePath = System.IO.Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("SaveListToTextFile: " + filePath);
        var sw = System.IO.File.CreateText(filePath);
        sw.Write(textString);
        sw.Close();
    }

    /// <summary>
    /// Sends one GET request per word, one after another, yielding until each finishes; words whose
    /// request fails are skipped.
    /// </summary>
    private IEnumerator BuildSyllables(List<List<string>> allWordLists)
    {
        string[] URL = { "https://www.howmanysyllables.com/words/{0}", "https://www.silbentrennung24.de/?term={0}" };
        string[] searchforStart = { "into syllables: &nbsp; <span class=\"Answer_Red\">", 
                                    "Das Ergebnis der Silbentrennung\">" };
        string[] searchforEnd = { "</span>", "</div>"};
        
        for (int language = 0; language < 2; language++)
        {
            List<string> allLanguageWords = allWordLists[language];

            List<string> syllbaleWords = new List<string>();
            List<string> syllbale2Words = new List<string>();
            List<string> syllbale3Words = new List<string>();
            List<string> syllbale4Words = new List<string>();
            List<string> syllbale5Words = new List<string>();

            for (int wordNo = 0; wordNo < allLanguageWords.Count; wordNo++)
            {
                string theWord = allLanguageWords[wordNo];
                var uri = string.Format(URL[language], theWord);
                using (UnityWebRequest www = new UnityWebRequest(uri, "GET"))
                {
                    www.downloadHandler = new DownloadHandlerBuffer();
                    yield return www.SendWebRequest();

                    if (www.isNetworkError || www.isHttpError)
                    {
                        Debug.Log("Error requesting data from webserver, reponsecode: " + www.responseCode);
                        continue;
                    }
                    else
                    {
                        var text = www.downloadHandler.text;
                        if (!string.IsNullOrEmpty(text))
                        {
                            // The syllable text is the part between the start marker and the next
                            // end marker of the same language.
                            var start = text.IndexOf(searchforStart[language]);
                            if (start == -1)
                            { 
                                Debug.Log("html doesn't contains syllables"); 
                            }
                            else
                            {
                                text = text.Remove(0, start + searchforStart[language].Length);
                                var end = text.IndexOf(searchforEnd[language]);
                                // An end position of 0 would give empty text, so it counts as not
                                // found like -1.
                                if (end < 1)
                                {
                                    Debug.Log("syllables end not found");
                                }
                                else
                                {
                                    text = text.Substring(0, end);
                                    // hyphenization is different
                                    if (language == 1)
                                    {
                                        // replace allways the first one
                                        var toReplace = "<span\nclass=\"hilight\">&bull;</span>";
                                        // Each highlight fragment becomes '-', and the search
                                        // restarts from the beginning after every replacement.
                                        var toFind = text.IndexOf(toReplace);
                                        while (toFind > -1)
                                        {
                                            text = text.Remove(toFind, toReplace.Length);
                                            text = text.Insert(toFind, "-");
                                            toFind = text.IndexOf(toReplace);
                                        }
                                        // The first character is replaced by the word's own first
                                        // character.
                                        text = text.Remove(0, 1);
                                        text = text.Insert(0, theWord[0].ToString());
                                    }

                                    t.text += text + ";";

                                    syllbaleWords.Add(text);
                                    // The syllable count is the number of '-'-separated parts, so
                                    // "ba-na-na" goes to the three-syllable list; one part or more
                                    // than five parts appear only in syllbaleWords.
                                    var texts = text.Split('-');
                                    if (texts.Length == 2) syllbale2Words.Add(text);
                                    else if (texts.Length == 3) syllbale3Words.Add(text);
                                    else if (texts.Length == 4) syllbale4Words.Add(text);
                                    else if (texts.Length == 5) syllbale5Words.Add(text);
                                }
                            }
                        }
                    }
                }
                // Every 50 words the text is replaced by a progress line, which drops the syllable
                // output collected so far.
                if (wordNo > 0 && wordNo % 50 == 0)
                {
                    t.text = string.Format("word {0} of {1} requested\n", wordNo, allLanguageWords.Count);
                }
            }
            
            t.text += "\nword request finished, saving files";
            
            SaveListToTextFile(syllbaleWords, "syllbaleWords" + languageAdd[language] + ".txt");
            // Sorted longest first by character count.
            syllbale2Words.Sort((s1, s2) => s2.Length - s1.Length);
            syllbale3Words.Sort((s1, s2) => s2.Length - s1.Length);
            syllbale4Words.Sort((s1, s2) => s2.Length - s1.Length);
            syllbale5Words.Sort((s1, s2) => s2.Length - s1.Length);
            SaveListToTextFile(syllbale2Words, "syllbale2Words" + languageAdd[language] + ".txt");
            SaveListToTextFile(syllbale3Words, "syllbale3Words" + languageAdd[language] + ".txt");
            SaveListToTextFile(syllbale4Words, "syllbale4Words" + languageAdd[language] + ".txt");
            SaveListToTextFile(syllbale5Words, "syllbale5Words" + languageAdd[language] + ".txt");
        }
    }
}
