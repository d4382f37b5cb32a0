using System.Collections.Generic;

// VISP word material of the patient's language: word groups, crossword layouts, the letter keyboard with its secret codes.
public partial class VISPDataSaver
{
    public VISPGroupsAndWords groupsAndWords;
    public VISPcwPuzzles cwPuzzles;
    // the keyboard letters and, at the same index, their code icons
    public List<string> letterList = new List<string>();
    public List<string> cryptLetterList = new List<string>();
    // words accepted in crosswords without asking the online dictionary
    public List<string> goodCrosswords = new List<string>();
    public int numCrosswordsSolved;
    string contentLanguage;

    public void LoadSpeechContent(string speech)
    {
        if (groupsAndWords != null && contentLanguage == speech)
            return;
        contentLanguage = speech;
        groupsAndWords = new VISPGroupsAndWords(speech);
        cwPuzzles = new VISPcwPuzzles();
        letterList = new List<string>();
        foreach (char c in groupsAndWords.allUsedLetters)
            letterList.Add(c.ToString());
        goodCrosswords = new List<string>();
        foreach (var group in groupsAndWords.groups)
            foreach (var w in group.allWordsUpper)
                if (w.Length >= VISPConst.MIN_CROSSWORD_WORD_LEN && w.Length <= VISPConst.MAX_CROSSWORD_WORD_LEN && !goodCrosswords.Contains(w))
                    goodCrosswords.Add(w);
        MixCryptedLetters();
    }

    // each letter gets another code icon
    public void MixCryptedLetters()
    {
        var icons = new List<int>(VISPConst.LetterCodeIcons);
        for (int i = icons.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            int t = icons[i]; icons[i] = icons[j]; icons[j] = t;
        }
        cryptLetterList = new List<string>();
        for (int i = 0; i < letterList.Count; i++)
            cryptLetterList.Add(((char)icons[i % icons.Count]).ToString());
    }

    public string GetLetterCode(char letter) { return GetLetterCode(letter.ToString()); }

    public string GetLetterCode(string letter)
    {
        int idx = letterList.IndexOf(letter.ToUpperInvariant());
        if (idx < 0)
            idx = letterList.IndexOf(letter);
        return idx >= 0 && idx < cryptLetterList.Count ? cryptLetterList[idx] : string.Empty;
    }

    // a crossword is done; solved ones are counted
    public void NewCrosswordSolution(bool solvedWithoutErrors)
    {
        if (solvedWithoutErrors)
            numCrosswordsSolved++;
    }

    partial void HandleLogoutContent()
    {
        groupsAndWords = null;
        cwPuzzles = null;
        contentLanguage = null;
        letterList = new List<string>();
        cryptLetterList = new List<string>();
        goodCrosswords = new List<string>();
        numCrosswordsSolved = 0;
    }
}
