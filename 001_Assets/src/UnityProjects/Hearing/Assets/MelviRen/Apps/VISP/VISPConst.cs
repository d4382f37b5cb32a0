/*
 * Holds the VISP training data model: level parameters, the word groups used for the category
 * games and the crossword layouts. Each VISP_LevelDescription is parsed from one of the semicolon
 * strings in VISPConst.Levels. VISPGroupsAndWords and VISPcwPuzzles each hold a shuffled working
 * copy that they hand out one item at a time and refill when it is used up. VISPTask reads those
 * pools through VISPDataSaver.instance to build the word lists or the puzzle for one level.
 * VISP_LevelAvailable stores which of the eight levels are unlocked and reads and writes that as a
 * JSON array.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;
using HAExtensionMethods;
using UnityEngine;

public static class VISPConst
{
    /// <summary>
    /// Matches the eight Levels strings, the eight InstructionsTextOrder entries and
    /// VISP_LevelAvailable.NUMLEVELS.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 8;
    public const int GAME_POINTS_PER_ITEM = 2;
    public const int NUM_GROUPS = 24;
    /// <summary>
    /// Glyph code points that are turned into single characters, in the same way as the *_ICON
    /// strings below.
    /// </summary>
    public static readonly int[] LetterCodeIcons = { 0xF005, 0xF00A, 0xF037, 0xF039, 0xF042, 0xF065, 0xF069, 0xF074, 0xF0A3, 0xF100, 0xF101, 0xF102, 0xF103, 0xF111, 0xF140, 0xF060, 0xF061, 0xF062, 0xF063, 0xF17B, 0xF185, 0xF18B, 0xF198, 0xF1A5, 0xF1AA, 0xF1B2, 0xF1CB, 0xF1CE, 0xF24D, 0xF28D, 0xF337, 0xF338, 0xF38C, 0xF39A, 0xF3E1, 0xF490, 0xF534, 0xF58D, 0xF5BC, 0xF5CB, 0xF5D2, 0xF789, 0xF78C, 0xF791, 0xF7A5, 0xF7FB, 0xF83E, 0xF850, 0xF853 };
    public static readonly int[] FiguralLetterCodeIcons   = { 0xF5D1, 0xF77C, 0xF561, 0xF6D5, 0xF7FB, 0xF56B, 0xF79C, 0xF6E3, 0xF7AE, 0xF595, 0xF596, 0xF599, 0xF6FA, 0xF6FF, 0xF700, 0xF816, 0xF458, 0xF1B8, 0xF7C9, 0xF722, 0xF19C, 0xF03D, 0xF773, 0xF168, 0xF6AD, 0xF5C9, 0xF644, 0xF613, 0xF487, 0xF6BE, 0xF520, 0xF6D3, 0xF4BA, 0xF578, 0xF52E, 0xF6ED, 0xF6F0, 0xF535, 0xF1B0, 0xF717, 0xF188, 0xF0F9, 0xF207, 0xF1B9, 0xF21C, 0xF52F, 0xF3FD, 0xF63B, 0xF5D7, 0xF786, 0xF787, 0xF563, 0xF6D7, 0xF094, 0xF4D8, 0xF551, 0xF77D, 0xF434, 0xF2CD, 0xF0F3, 0xF030, 0xF46B, 0xF445, 0xF0F4 };
    public static readonly string TAB_BTN_ICON  = ((char)0xf101).ToString();
    public static readonly string BACK_BTN_ICON = ((char)0xf55a).ToString();
    public static readonly string SQUARE_ICON   = ((char)0xf0c8).ToString();
    /// <summary>
    /// One entry per level, indexed by level number. Each has twelve semicolon fields read by
    /// VISP_LevelDescription in order. For example "0;03;0;0;00;0;000;2;2;3;02;3" has three items,
    /// help text 3 and three must-letters.
    /// </summary>
    public static readonly string[] Levels      = { "6;50;1;0;00;0;000;4;6;0;02;0", "9;50;0;0;00;0;000;4;6;0;04;0", "9;50;0;1;03;0;000;4;6;1;06;0", "0;20;0;0;00;1;100;2;3;2;02;0", "0;20;0;0;00;1;050;2;3;2;04;0", "0;03;0;0;00;0;000;2;2;3;02;3", "0;04;0;0;00;0;000;2;2;3;02;4", "0;06;0;0;00;0;000;2;2;3;02;6" };
    public static UnityEngine.Color MARKED_KEY_BOTTOM_COLOR     = Color.gray;
    /// <summary>
    /// These colours are computed once, when the type is first initialised, from the values current
    /// at that time.
    /// </summary>
    public static UnityEngine.Color MARKED_KEY_TOP_COLOR        = ColorCalc.SetSaturation(Color.gray, 0.5f);
    public static UnityEngine.Color KEY_BOTTOM_COLOR            = HABranding.mainColor;
    public static UnityEngine.Color KEY_TOP_COLOR               = ColorCalc.SetSaturation(HABranding.mainColor, 0.5f);
    public static readonly string INSTR_MARKER_START            = "Instr";
    public static readonly string HELP_MARKER_START             = "Help";
    public static readonly int MIN_CROSSWORD_WORD_LEN           = 3;
    public static readonly int MAX_CROSSWORD_WORD_LEN           = 9;
    /// <summary>
    /// Its four entries cover the helpTextNo values 0–3 that appear in Levels.
    /// </summary>
    public static readonly string[] HelpOrder                   = { "01", "01;02", "03", "04;05;06" };
    /// <summary>
    /// One semicolon list of text numbers per level, in the same order as Levels.
    /// </summary>
    public static readonly string[] InstructionsTextOrder       = { "00;01;03", "00;02;03", "00;02;03;04", "05;06;07;08;09;10", "05;06;11;12;08;09;10", "13", "13", "13" };
}

public class VISP_LevelDescription
{
    // taskDescription sample: 9;50;0;0;00;0;000;4;6;0;04;0
    // numCategories      9
    public int numCategories;
    // numItems           50
    public int numItems;
    /// <summary>
    /// The round count is derived with integer division: 50 items give 5 rounds, and 3 items give 0
    /// rounds.
    /// </summary>
    public const int numWordsPerRound = 10;
    // numRounds          5
    public int numRounds => numItems / numWordsPerRound;
    // withExamples       0
    public bool withExamples;
    // nonMatchwordsMin   0
    public int nonMatchwordsMin;
    // nonMatchwordsMax   0
    public int nonMatchwordsMax;
    // additionalWordPool 0
    public bool additionalWordPool;
    // percentSymbols     00
    public int percentSymbols;
    // levelUpErrors      4
    public int levelUpErrors;
    // levelDownErrors    6
    public int levelDownErrors;
    // helpTextNo         0
    public int helpTextNo;
    // gamePointsPerItem  04
    public int gamePointsPerItem;
    // crosswordMustLetterCount  0
    public int crosswordMustLetterCount;
    /// <summary>
    /// Needs exactly twelve fields. Each field must parse as an integer, or Int32.Parse throws. The
    /// boolean fields are true only for the value 1.
    /// </summary>
    public VISP_LevelDescription(string s)
    {
        var parts = s.Split(';');
        if (parts.Length != 12)
        {
            throw new System.ArgumentOutOfRangeException("VISP_LevelDescription hasn't 12 parts");
        }

        numCategories = System.Int32.Parse(parts[0]);
        numItems = System.Int32.Parse(parts[1]);
        withExamples = System.Int32.Parse(parts[2]) == 1;
        nonMatchwordsMin = System.Int32.Parse(parts[3]);
        nonMatchwordsMax = System.Int32.Parse(parts[4]);
        additionalWordPool = System.Int32.Parse(parts[5]) == 1;
        percentSymbols = System.Int32.Parse(parts[6]);
        levelUpErrors = System.Int32.Parse(parts[7]);
        levelDownErrors = System.Int32.Parse(parts[8]);
        helpTextNo = System.Int32.Parse(parts[9]);
        gamePointsPerItem = System.Int32.Parse(parts[10]);
        crosswordMustLetterCount = System.Int32.Parse(parts[11]);
    }
}

/// <summary>
/// One word category, loaded from the VISPTrainingScene text module under the keys "GroupNN" and
/// "GroupNNadd".
/// </summary>
public class VISPGroupAndWords
{
    public string groupName;
    public string example;
    public List<string> baseWords;
    public List<string> allWords;
    public List<string> allWordsUpper;
    private TextParser TP => TextParser.Instance;
    public int groupNo  = -1;

    /// <summary>
    /// The first entry of GroupNN is the group name. One randomly chosen base word becomes the
    /// example and is removed. The remaining base words are appended to the add-list to form
    /// allWords. Any word containing a space or '-' is dropped and logged.
    /// </summary>
    public VISPGroupAndWords(int aGroupNo)
    {
        groupNo = aGroupNo;
        int i;
        string subkindGroup = $"Group{groupNo:00}";
        baseWords = TP.GetValueListSplitModule("VISPTrainingScene", subkindGroup, ';');
        // - trim all outer spaces
        for (i=0;i<baseWords.Count; i++)
        {
            baseWords[i] = baseWords[i].Trim();
        }
        // - remove all words which contain ' ' or '-' and add "contains whitespace" to wordsWithWhitespaces
        var wordsWithWhitespaces = new List<string>();
        // Starts at 1 so that entry 0, the group name, is never filtered out before it is taken as
        // groupName.
        i = 1;
        while(i < baseWords.Count)
        {
            if( (baseWords[i].IndexOf(' ') > -1)
                ||
                (baseWords[i].IndexOf('-') > -1))
            {
                wordsWithWhitespaces.Add(baseWords[i]);
                baseWords.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        
        subkindGroup += "add";
        allWords = TP.GetValueListSplitModule("VISPTrainingScene", subkindGroup, ';');
        for (i=0;i<allWords.Count; i++)
        {
            allWords[i] = allWords[i].Trim();
        }

        i = 0;
        while(i < allWords.Count)
        {
            if( (allWords[i].IndexOf(' ') > -1)
                ||
                (allWords[i].IndexOf('-') > -1))
            {
                wordsWithWhitespaces.Add(allWords[i]);
                allWords.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }
        
        groupName = baseWords[0];
        baseWords.RemoveAt(0);
        // The example is removed from baseWords, so it is never handed out as a task word of this
        // group.
        var choosenExample = UnityEngine.Random.Range(0, baseWords.Count);
        example = baseWords[choosenExample];
        baseWords.RemoveAt(choosenExample);

        allWords.AddRange(baseWords);
        // Built before any shuffle. After ShuffleWords its order no longer matches allWords, so it
        // is used only for membership tests.
        allWordsUpper = new List<string>();
        for ( i = 0; i < allWords.Count; i++)
        {
            allWordsUpper.Add(allWords[i].ToUpper());
        }

        if(wordsWithWhitespaces.Count > 0)
        {
            Debug.Log("Words in VISP can't contain ' ' or '-': "+ string.Join(",", wordsWithWhitespaces));
        }
    }

    /// <summary>
    /// Compares against the upper-case list, so callers must pass the word in upper case.
    /// </summary>
    public bool WordExistsInGroup(string word)
    {
        if(allWordsUpper == null)
            return false;
        return allWordsUpper.IndexOf(word) >= 0;
    }

    public void ShuffleWords()
    {
        // Debug builds skip shuffling, so word order stays the same as in the text module.
        if(!Debug.isDebugBuild)
        {
            baseWords.MultiListShuffle();
            allWords.MultiListShuffle();
        }
    }
}

/// <summary>
/// Loads groups 1 to NUM_GROUPS, builds the alphabet used by their words and deals groups out of a
/// shuffled working copy.
/// </summary>
public class VISPGroupsAndWords
{
    public List<VISPGroupAndWords> groups;
    private List<VISPGroupAndWords> groupsWorkingCopy;

    // this is needed for writing the letters in the correct monotypical font
    // arrange all letters used in the groups
    public string allUsedLetters = string.Empty;

    public VISPGroupsAndWords(string patLanguage)
    {
        groups = new List<VISPGroupAndWords>();
        // The HashSet keeps each character once across all groups.
        var hash = new HashSet<string>();
        for(int i=0; i< VISPConst.NUM_GROUPS; i++ )
        {
            var group = new VISPGroupAndWords(i + 1);
            foreach(var w in group.allWordsUpper)
            {
                for(int l=0; l<w.Length; l++)
                {
                    var c = w[l];
                    hash.Add(c.ToString());
                }
            }
            groups.Add(group);
        }
        // get all letters in the games
        var sa = new string[hash.Count];
        hash.CopyTo(sa);
        var ls = new List<string>(sa);
        var culture = new System.Globalization.CultureInfo(patLanguage);
        // Sorted by the patient's culture with case ignored, so language-specific letters such as
        // umlauts are placed by that culture's rules.
        ls.Sort(System.StringComparer.Create(culture, true));
        allUsedLetters = string.Join("", ls);
        MakeWorkingCopy();
    }

    /// <summary>
    /// The working copy refers to the same group objects as groups, so shuffling a group's words
    /// here also changes it in groups.
    /// </summary>
    public void MakeWorkingCopy()
    {
        groupsWorkingCopy = new List<VISPGroupAndWords>();
        foreach(var group in groups)
        {
            group.ShuffleWords();
            groupsWorkingCopy.Add(group);
        }
        if(!Debug.isDebugBuild)
        {
            groupsWorkingCopy.MultiListShuffle();
        }
    }

    /// <summary>
    /// Removes and returns the first group. When the copy is empty it is rebuilt and reshuffled
    /// first, so a call never runs out while groups is non-empty.
    /// </summary>
    public VISPGroupAndWords GetGroupAndWords()
    {
        if(groupsWorkingCopy.Count < 1)
        {
            MakeWorkingCopy();
        }
        var topItem = groupsWorkingCopy[0];
        groupsWorkingCopy.RemoveAt(0);
        return topItem;
    }

    public int NumAvailGroups => groupsWorkingCopy.Count;
}

public class VISPCrossword
{
    public enum WordOrientation
    {
        oHor, oVer
    }

    public WordOrientation orientation;
    public int startPosX;
    public int startPosY;
    public int numLetters;
}

/// <summary>
/// Builds one crossword layout from an int array: [0] is the level, [1] is the word count, followed
/// by four values per word: x, y, letter count and orientation (0 means horizontal).
/// </summary>
public class VISPCrosswordPuzzle
{
    public int level;
    public int numHorFields;
    public int numVerFields;
    public List<VISPCrossword> crosswords;
    public List<char> mustLetters;
    public int NumWords => crosswords == null ? 0 : crosswords.Count;
    private TextParser TP => TextParser.Instance;
    public VISPCrosswordPuzzle(int[] description, int hor, int ver)
        {
            var availChars              = TP.GetValueModule("VISPTrainingScene", "CrosswordCommonLetters").ToCharArray();
            mustLetters                 = new List<char>(availChars);
            mustLetters.MultiListShuffle();
            crosswords = new List<VISPCrossword>();

            level               = description[0];
            // Keeps only the last crosswordMustLetterCount shuffled letters; for level 5 that
            // count is 3. CrosswordCommonLetters must have at least that many characters, or
            // RemoveRange gets a negative count.
            mustLetters.RemoveRange(0, mustLetters.Count-new VISP_LevelDescription(VISPConst.Levels[level]).crosswordMustLetterCount); 

            var cwc             = description[1];
            // For example a 5×5 entry has 3 words and so 2 + 3 × 4 = 14 values.
            if(description.Length != 2 + cwc * 4)
            {
                throw new ArgumentOutOfRangeException("crossword info count doesn't match");
            }
            for(int i=0; i<cwc; i++)
            {
                var cw = new VISPCrossword();
                cw.startPosX     = description[2 + i * 4];
                cw.startPosY     = description[3 + i * 4];
                cw.numLetters    = description[4 + i * 4];
                cw.orientation   = description[5 + i * 4] == 0 
                                    ? VISPCrossword.WordOrientation.oHor
                                    : VISPCrossword.WordOrientation.oVer;
                crosswords.Add(cw);
            }
            numHorFields    = hor;
            numVerFields    = ver;
        }
}

public class VISPcwPuzzles
{
    List<VISPCrosswordPuzzle> puzzles;
    List<VISPCrosswordPuzzle> puzzlesWorkingCopy;

    /// <summary>
    /// Each row uses the VISPCrosswordPuzzle layout; the first value, 5, 6 or 7, is both the level
    /// and, minus 5, the index into areaWidth and areaHeight.
    /// </summary>
    int[][] levelWordPoss = 
    { 
        // 5 × 5
            new int[] {5,3 ,0 ,1 ,5 ,0 ,1 ,1 ,4 ,1 ,3 ,0 ,4 ,1 },
            new int[] {5,3 ,0 ,2 ,5 ,0 ,0 ,0 ,4 ,1 ,3 ,1 ,4 ,1 },
            new int[] {5,3 ,0 ,3 ,5 ,0 ,1 ,1 ,4 ,1 ,3 ,1 ,4 ,1 },
            new int[] {5,3 ,1 ,0 ,5 ,1 ,0 ,1 ,4 ,0 ,1 ,3 ,4 ,0 },
            new int[] {5,3 ,2 ,0 ,5 ,1 ,0 ,0 ,4 ,0 ,1 ,3 ,4 ,0 },
            new int[] {5,3 ,2 ,0 ,5 ,1 ,1 ,1 ,4 ,0 ,0 ,3 ,4 ,0 },
        // 8 × 6
            new int[] {6,4 ,0 ,1 ,6 ,0 ,3 ,3 ,5 ,0 ,1 ,0 ,4 ,1 ,4 ,1 ,4 ,1 },
            new int[] {6,4 ,1 ,2 ,6 ,0 ,2 ,1 ,5 ,1 ,5 ,0 ,4 ,1 ,0 ,4 ,4 ,0 },
            new int[] {6,4 ,2 ,4 ,6 ,0 ,0 ,2 ,5 ,0 ,0 ,1 ,4 ,1 ,3 ,2 ,4 ,1 },
            new int[] {6,4 ,1 ,0 ,6 ,1 ,3 ,1 ,5 ,1 ,1 ,1 ,4 ,0 ,3 ,4 ,4 ,0 },
            new int[] {6,4 ,4 ,0 ,6 ,1 ,2 ,4 ,5 ,0 ,3 ,0 ,4 ,0 ,2 ,2 ,4 ,0 },
            new int[] {6,4 ,3 ,0 ,6 ,1 ,1 ,1 ,5 ,1 ,3 ,1 ,4 ,0 ,1 ,4 ,4 ,0 },
        // 13 × 7
            new int[] {7,6 ,2 ,0 ,9 ,0 ,3 ,0 ,7 ,1 ,2 ,5 ,5 ,0 ,8 ,0 ,5 ,1 ,5 ,3 ,4 ,1 ,7 ,3 ,4 ,0 },
            new int[] {7,6 ,1 ,1 ,9 ,0 ,3 ,0 ,7 ,1 ,1 ,1 ,5 ,1 ,8 ,1 ,5 ,1 ,5 ,1 ,4 ,1 ,7 ,4 ,4 ,0 },
            new int[] {7,6 ,3 ,2 ,9 ,0 ,6 ,0 ,7 ,1 ,3 ,0 ,5 ,1 ,5 ,5 ,5 ,0 ,1 ,0 ,4 ,0 ,10,0 ,4 ,1 },
            new int[] {7,6 ,3 ,3 ,9 ,0 ,7 ,0 ,7 ,1 ,0 ,1 ,5 ,0 ,9 ,2 ,5 ,1 ,3 ,1 ,4 ,1 ,9 ,5 ,4 ,0 },
            new int[] {7,6 ,4 ,4 ,9 ,0 ,9 ,0 ,7 ,1 ,1 ,2 ,5 ,0 ,11,2 ,5 ,1 ,7 ,0 ,4 ,0 ,4 ,2 ,4 ,1 },
            new int[] {7,6 ,2 ,5 ,9 ,0 ,9 ,0 ,7 ,1 ,2 ,2 ,5 ,1 ,4 ,2 ,5 ,1 ,6 ,0 ,4 ,1 ,4 ,2 ,4 ,0 },
    };

    int[] areaWidth  = { 5,8,13};
    int[] areaHeight = {5,6, 7};

    public VISPcwPuzzles()
    {
        puzzles = new List<VISPCrosswordPuzzle>();
        for(int i=0; i < levelWordPoss.Length; i++)
        {
            // For example level 6 uses index 1 and gives an 8 × 6 grid.
            int hor     = areaWidth[levelWordPoss[i][0] - 5];
            int ver     = areaHeight[levelWordPoss[i][0] - 5];
            var puzzle  = new VISPCrosswordPuzzle(levelWordPoss[i], hor, ver);
            puzzles.Add(puzzle);
        }

        MakeWorkingCopy();
    }

    private void MakeWorkingCopy()
    {
        puzzlesWorkingCopy = new List<VISPCrosswordPuzzle>();
        foreach(var puzzle in puzzles)
        {
            puzzlesWorkingCopy.Add(puzzle);
        }

        if(!Debug.isDebugBuild)
        {
            puzzlesWorkingCopy.MultiListShuffle();
        }
    }

    /// <summary>
    /// Only crossword levels 5–7 get a puzzle. It takes the first remaining puzzle of that level.
    /// If none is left, the working copy is refilled and searched again, so each of the six puzzles
    /// per level is used before any repeats.
    /// </summary>
    public VISPCrosswordPuzzle GetcwPuzzle(int level)
    {
        if(level < 5 || level > 7)
        {
            return null;
        }
        while(puzzlesWorkingCopy.Count > 0)
        {
            for(int i=0; i < puzzlesWorkingCopy.Count; i++)
            {
                if(puzzlesWorkingCopy[i].level == level)
                {
                    var pzl = puzzlesWorkingCopy[i];
                    puzzlesWorkingCopy.RemoveAt(i);
                    return pzl;
                }
            }
            MakeWorkingCopy();
        }
        return null;
    }
}

public class GroupWordItem
{
    public int  groupNo =  -1;
    public string groupName = "";
    public string word  = "";

    public GroupWordItem(int aGroupNo, string aGroupName, string aWord)
    {
        groupNo     = aGroupNo;
        groupName   = aGroupName;
        word        = aWord;
    }
}
/// <summary>
/// Builds the content for one level: ten items per round for the word-group levels, a flat word
/// list for the assembly levels, or a crossword.
/// </summary>
public class VISPTask
{
    public enum TrainingKind
    {
        tkWordGroups    = 0
    , tkAssembleWords = 1
    , tkCrosswordPuzzle = 2
    }

    public TrainingKind trainingKind;
    public VISPCrosswordPuzzle puzzle;
    private VISP_LevelDescription levelDescription;
    public List<VISPGroupAndWords> [] groups;
    public List<GroupWordItem> [] items;
    public int roundNo;
    private VISPDataSaver DS => VISPDataSaver.instance;

    public VISPTask(int level)
    {
        // The level description is taken from the data saver, not derived from the level argument.
        levelDescription = VISPDataSaver.instance.LevelDescription;
        switch(level)
        {
            case 0:
            case 1:
            case 2:
                trainingKind    = TrainingKind.tkWordGroups;
                items           = new List<GroupWordItem>[levelDescription.numRounds];
                groups          = new List<VISPGroupAndWords>[levelDescription.numRounds];
                for(int roundNo = 0; roundNo < levelDescription.numRounds; roundNo++)
                {
                    groups[roundNo] = new List<VISPGroupAndWords>();
                    // Refills the group pool up front, so a round never takes the same group
                    // twice.
                    if( DS.groupsAndWords.NumAvailGroups < levelDescription.numCategories)
                    {
                        DS.groupsAndWords.MakeWorkingCopy();
                    }
                    for(int groupNo=0; groupNo<levelDescription.numCategories; groupNo++)
                    {
                        groups[roundNo].Add(DS.groupsAndWords.GetGroupAndWords());
                    }
                    items[roundNo]  = new List<GroupWordItem>();
                    // Deals word b of group a round-robin. With 9 categories, items 0–8 take each
                    // group's first base word and item 9 takes group 0's second. With 6
                    // categories, items 6–9 take the second word of groups 0–3.
                    for(int itemNo = 0; itemNo < 10; itemNo++)
                    {
                        var a = itemNo % groups[roundNo].Count;
                        var b  = itemNo / groups[roundNo].Count;
                        items[roundNo].Add(
                                new GroupWordItem(groups[roundNo][a].groupNo
                                                , groups[roundNo][a].groupName
                                                , groups[roundNo][a].baseWords[b]));
                    }
                    // add nonMatchwords
                    if(levelDescription.nonMatchwordsMin > 0)
                    {
                        // The upper bound is exclusive for integers, so the max + 1 makes
                        // nonMatchwordsMax reachable; for level 2 this gives 1 to 3.
                        var nonMatchwordsCount = UnityEngine.Random.Range(levelDescription.nonMatchwordsMin, levelDescription.nonMatchwordsMax + 1);
                        for(int i=0; i < nonMatchwordsCount; i++)
                        {
                            string nonMatchword = string.Empty;
                            do
                            {
                                nonMatchword = string.Empty;
                                // get random Group, which is not used
                                var possGroupNo = UnityEngine.Random.Range(0, DS.groupsAndWords.groups.Count);
                                var ok = false;
                                foreach(var g in groups[roundNo])
                                {
                                    // ok becomes true when the random group is already in this
                                    // round, which means the candidate is rejected and the loop
                                    // draws again.
                                    if( g.groupNo == DS.groupsAndWords.groups[possGroupNo].groupNo)
                                    {
                                        ok = true;
                                        break;
                                    }
                                }
                                if(!ok)
                                {
                                    var randomWordNo = UnityEngine.Random.Range(0, DS.groupsAndWords.groups[possGroupNo].baseWords.Count);
                                    nonMatchword     = DS.groupsAndWords.groups[possGroupNo].baseWords[randomWordNo];
                                    foreach(var item in items[roundNo])
                                    {
                                        if(item.word == nonMatchword)
                                        {
                                            // An empty word ends the do-while only when a word
                                            // from an unused group is not already an item.
                                            nonMatchword = string.Empty;
                                            break;
                                        }
                                    }
                                }
                            }
                            while( nonMatchword == string.Empty);
                            // Each distractor gets groupNo -1 and replaces the first item, so the
                            // round keeps exactly ten items.
                            items[roundNo].Add(new GroupWordItem(-1, "", nonMatchword));
                            items[roundNo].RemoveAt(0);
                        }
                    }
                    items[roundNo].MultiListShuffle();
                }
                break;
            case 3:
            case 4:
                trainingKind    = TrainingKind.tkAssembleWords;
                items           = new List<GroupWordItem>[1];
                items[0]        = new List<GroupWordItem>();
                for( int itemNo = 0; itemNo < levelDescription.numItems; itemNo++)
                {
                    // Groups 3 and 4 are skipped for word assembly; each rejected group is still
                    // used up from the working copy.
                    var exceptGroupNoArray = new int[] {3, 4};
                    VISPGroupAndWords group;
                    do
                    {
                        group = DS.groupsAndWords.GetGroupAndWords();
                    } while(Array.IndexOf(exceptGroupNoArray, group.groupNo) >= 0);
                    items[0].Add( new GroupWordItem(group.groupNo
                                                        , group.groupName
                                                        , group.allWords[UnityEngine.Random.Range(0, group.allWords.Count)].ToUpper()));
                }
                break;
            case 5:
            case 6:
            case 7:
                trainingKind    = TrainingKind.tkCrosswordPuzzle;
                puzzle          = DS.cwPuzzles.GetcwPuzzle(level);
            break;
            default:
            break;
        }
    }
}

/// <summary>
/// Unlock flags for the eight levels. By default only level 0 is available.
/// </summary>
public class VISP_LevelAvailable
{
    const int NUMLEVELS = 8;
    bool[] available;

    private void SetToDefault()
    {
        for(int i=0; i < NUMLEVELS; i++)
        {
            available[i] = false;  
        }
        available[0] = true;
    }

    public bool this[int diffi]
    {
        get => available[diffi];
        set => available[diffi] = value;
    }

    public int Length() => available.Length;

    /// <summary>
    /// Copies all eight flags from other and returns true if at least one flag changed.
    /// </summary>
    public bool SetAllValues(VISP_LevelAvailable other)
    {
        var hasChange = false;
        for(int i = 0; i < NUMLEVELS; i++)
        {
            var otherVal = other[i];
            if( available[i] != otherVal)
            {
                hasChange = true;
                available[i] = otherVal;
            }
        }
        return hasChange;
    } 

    /// <summary>
    /// Writes the flags as a JSON array of eight booleans in level order, the format the JSON
    /// constructors read.
    /// </summary>
    public void ToJson(LitJson.JsonWriter writer)
    {
        writer.WriteArrayStart();
        for( int i=0; i<NUMLEVELS; i++)
        {
            writer.Write(available[i]);
        }
        writer.WriteArrayEnd();
    }

    public VISP_LevelAvailable()
    {
        available = new bool[NUMLEVELS];
        SetToDefault();
    }

    private void FillFromJsonData(LitJson.JsonData jsonData)
    {
        for(int i=0; i < NUMLEVELS; i++)
        {
            // Expects at least eight elements, each of them a JSON boolean, for the cast to
            // succeed.
            available[i] = (bool)jsonData[i];
        }
    }

    public VISP_LevelAvailable(LitJson.JsonData jsonData)
    {
        available = new bool[NUMLEVELS];
        FillFromJsonData(jsonData);
    }

    public VISP_LevelAvailable(string jsonStr)
    {
        available = new bool[NUMLEVELS];
        var jsonData = LitJson.JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
