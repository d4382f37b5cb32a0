/*
 * Models a daily-planning exercise: a fixed level table and a plan-data text resource define up to
 * 16 difficulty levels and a pool of tasks, each with allowed hours, durations and an optional
 * partner task. VIPL_Tasks reads the pool, and then its second constructor builds one level's plan
 * from it. That constructor draws copies of tasks into a 14-slot day (one slot per hour from
 * 8:00). Each slot list entry is EMPTY_SLOT, BLOCKED_SLOT or the number of the task placed there.
 * VIPL_TaskTime turns each allowed-hours string into display text through the TextParser
 * singleton. VIPL_FinishedLevel stores one score per level and reads and writes it as a LitJson
 * array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Resources;
using LitJson;
using UnityEngine.UI;
using static HAExtensionMethods.HAExtensions;

public static class VIPLConst
{
    /// <summary>
    /// Sets the size of every VIPL_FinishedLevel score array and equals the number of entries in
    /// Levels.
    /// </summary>
    public const int NUM_RESULT_LEVELS = 16;
    public const int NUM_RESULT_LEVELS_WITHOUT_MEMORY = 12;

    public const string SPRITE_RES_USED = "Sprites/VITA/VIPLImages";

    /// <summary>
    /// Before and After mark whether a task's partner must take the slots directly before or
    /// directly after it; None means no partner.
    /// </summary>
    public enum ConnectedTaskKind
    {
        None,
        Before,
        After
    };
    /// <summary>
    /// The declaration order matters: FindTaskForEmptySlot uses timekind &gt;= Range to exclude
    /// both Range and Connected times at once.
    /// </summary>
    public enum TimeKind
    { 
        Daytime,
        NotDaytime,
        Range,
        Connected
    };

    /// <summary>
    /// Each entry holds 12 semicolon-separated integers that VIPL_LevelDescription parses in order.
    /// For example, the first entry gives complexity 1, numDates 4, allTimes false and infoStayOpen
    /// true.
    /// </summary>
    public static readonly string[] Levels = {
        "1;04;0;0;0;1;0;0;0;04;4;0",
        "2;04;1;0;0;1;0;0;0;06;4;0",
        "2;05;1;0;0;1;1;0;0;08;4;0",
        "2;06;1;0;0;1;1;0;0;08;4;0",
        "3;08;1;1;0;0;2;0;3;08;3;1",
        "3;10;1;1;0;0;2;0;3;08;3;1",
        "3;08;1;2;0;0;3;0;3;10;3;2",
        "3;10;1;2;0;0;3;0;4;10;3;2",
        "3;08;1;2;2;0;4;0;4;12;3;2",
        "3;10;1;2;2;0;4;0;4;12;3;2",
        "3;08;1;0;3;0;4;0;4;14;2;2",
        "3;10;1;0;3;0;4;0;4;14;2;2",
        "3;08;1;2;3;0;5;4;4;18;2;3",
        "3;10;1;2;3;0;5;4;4;18;2;3",
        "3;12;1;2;3;0;5;5;3;22;2;3",
        "3;12;1;2;4;0;5;6;3;22;2;3"
    };

    public static readonly string INSTR_MARKER_START = "Instr";

    public static readonly string[] InstructionsTextOrder = {
        "01;02;03;04",
        "01;02;03;04;05",
        "01;06;07;03;04;08",
        "01;06;09;04;08",
        "01;06;10;09;04;08",
        "01;06;11;10;09;04;08"
    };

    public static readonly string[] HelpOrder = {
        "01;02;03;04",
        "01;02;05;03;06;04",
        "01;02;07;03;06;04",
        "01;08;02;07;03;06;04"
    };

    /// <summary>
    /// These are slot indexes where each daytime segment begins, with the end sentinel 14. When
    /// complexity is below 3, FindTaskForEmptySlot blocks the rest of the segment that holds a
    /// placed task.
    /// </summary>
    public static readonly int[] START_OF_DAYTIME = {
        0, // Früh
        5, // Durchschnitt
        7, // Spät
        11, // Abend
        14 // Nacht
    };
}


/// <summary>
/// One parsed row of VIPLConst.Levels; its fields steer how VIPL_Tasks generates a plan.
/// </summary>
public class VIPL_LevelDescription
{
    public int complexity;
    public int numDates;
    public bool allTimes;
    public int dateDuration;
    public int numConnected;
    public bool infoStayOpen;
    public int instructionKind;
    public int numShowInfoOnce;
    public int numBlockedDestination;
    public int gamepointsPerAppointment;
    public int repeatsUntilLevelChange;
    public int helpTextNo;

    /// <summary>
    /// Traced on VIPLConst.Levels, entry 3 (complexity 2, numDates 5) yields 2, and entry 5
    /// (complexity 3, dateDuration 1) yields 1. Entry 7 (complexity 3, dateDuration 2) yields 2.
    /// </summary>
    public int NumDestinationsPerSlot
    {
        get
        {
            int retval = 1;
            if (complexity < 3)
            {
                if (numDates > 4)
                {
                    retval = 2;
                }
            }
            else
            {
                if (dateDuration == 2)
                {
                    retval = 2;
                }
            }

            return retval;
        }
    }

    /// <summary>
    /// Expects exactly 12 fields and throws otherwise. int.Parse throws on any field that is not a
    /// number.
    /// </summary>
    public VIPL_LevelDescription(string s)
    {
        string[] asString = s.Split(';');
        if (asString.Length != 12)
        {
            throw new System.ArgumentOutOfRangeException("VIPL_LevelDescription hasn't 12 parts");
        }

        complexity = int.Parse(asString[0]);
        numDates = int.Parse(asString[1]);
        // Flag fields become true for any value above zero, so "2" and "1" both mean true.
        allTimes = (int.Parse(asString[2]) > 0);
        dateDuration = int.Parse(asString[3]);
        numConnected = int.Parse(asString[4]);
        infoStayOpen = (int.Parse(asString[5]) > 0);
        instructionKind = int.Parse(asString[6]);
        numShowInfoOnce = int.Parse(asString[7]);
        numBlockedDestination = int.Parse(asString[8]);
        gamepointsPerAppointment = int.Parse(asString[9]);
        repeatsUntilLevelChange = int.Parse(asString[10]);
        helpTextNo = int.Parse(asString[11]);
    }
}


/// <summary>
/// One allowed-times option of a task: a kind plus a 14-character O/X mask, where index i stands
/// for the hour starting at i+8 o'clock.
/// </summary>
public class VIPL_TaskTime
{
    /// <summary>
    /// Used in two ways. In a day plan these mean free and unavailable. In TimeSlots output,
    /// BLOCKED_SLOT marks an hour the task may take.
    /// </summary>
    public static int EMPTY_SLOT = -1; // OOOO...
    public static int BLOCKED_SLOT = -2; // XXXX...

    public VIPLConst.TimeKind timekind;
    /// <summary>
    /// Always 14 characters after construction; AnalyzeString rejects other lengths.
    /// </summary>
    public string timeOX; // e.g. OXOOXXXXXOXOXO
    private int iTimeOX;

    private string taskTime;
    private string shortTimePattern;
    private CultureInfo patientCulture;

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    private string GetValue(string marker)
    {
        return TP.GetValue(marker, -1);
    }

    /// <summary>
    /// Built on the first read and then cached. Assigning null clears the cache, so the next read
    /// rebuilds the text, which for a Connected kind gives "connected".
    /// </summary>
    public string TaskTime
    {
        get
        {
            if (taskTime == null)
            {
                switch (timekind)
                {
                    case VIPLConst.TimeKind.Connected:
                        taskTime = "connected";
                        break;
                    case VIPLConst.TimeKind.Daytime:
                        // Only indexes 2, 5, 8 and 13 are examined, in that order, and the first X
                        // found picks the text. A mask with none of them marked throws.
                        if (timeOX[2] == 'X') taskTime = GetValue("BeforeNoon");
                        else if (timeOX[5] == 'X') taskTime = GetValue("Noon");
                        else if (timeOX[8] == 'X') taskTime = GetValue("Afternoon");
                        else if (timeOX[13] == 'X') taskTime = GetValue("Evening");
                        else throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: OX for daytime set incorrect");
                        break;
                    case VIPLConst.TimeKind.NotDaytime:
                        // Mirrors the Daytime case but picks the first of the four indexes holding
                        // an O.
                        if (timeOX[2] == 'O') taskTime = GetValue("NotBeforeNoon");
                        else if (timeOX[5] == 'O') taskTime = GetValue("NotNoon");
                        else if (timeOX[8] == 'O') taskTime = GetValue("NotAfternoon");
                        else if (timeOX[13] == 'O') taskTime = GetValue("NotEvening");
                        else throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: OX for not daytime set incorrect");
                        break;
                    // Finds the first run of X and stops at the first O after it, so a second run
                    // is ignored. For "OOXXXOOOOOOOOO", von is 10, to is 12 and len is 3.
                    case VIPLConst.TimeKind.Range:
                        int von = 0;
                        int to = 0;
                        for (int i = 0; i < 14; i++)
                        {
                            if (timeOX[i] == 'X')
                            {
                                if (von == 0)
                                {
                                    // Because hours start at 8, von is never 0 once set; this lets
                                    // 0 serve as the marker for nothing found.
                                    von = i + 8; // times start at 8:00
                                }

                                to = i + 8;
                            }
                            else
                            {
                                // Stops at the first O once a run has started, keeping the range
                                // contiguous.
                                if (to > 0)
                                {
                                    break;
                                }
                            }
                        }

                        if (von == 0)
                        {
                            throw new System.ArgumentOutOfRangeException("VIPL_TaskTime: no X found in OOOO...");
                        }

                        // The fixed calendar day only carries the hour for formatting. dtVon is
                        // one hour before von, so the earlier example prints from 9:00 to 12:00
                        // through FromToOClock.
                        int len = to - von + 1;
                        DateTime dtTo = new DateTime(1962, 06, 16, to, 0, 0);
                        DateTime dtVon = new DateTime(1962, 06, 16, von - 1, 0, 0);
                        DateTime dt21 = new DateTime(1962, 06, 16, to - len, 0, 0);
                        // A run starting at slot 0 with up to three hours uses BeforeOClock with
                        // dtTo. A run ending at slot 13 uses AfterOClock with to minus len, so
                        // slots 11 to 13 give 18:00. A single hour such as slot 5 gives AtOClock
                        // with 12:00.
                        if (von == 8 && len < 4)
                        {
                            taskTime = string.Format(GetValue("BeforeOClock"), RemoveLeading0(dtTo));
                        }
                        else if (to == 21 && len < 4)
                        {
                            taskTime = string.Format(GetValue("AfterOClock"), RemoveLeading0(dt21)); // wegen meiner nicht standarisierten Zeiten in der Datenbasis
                        }
                        else if (len == 1)
                        {
                            taskTime = string.Format(GetValue("AtOClock"), RemoveLeading0(dtVon));
                        }
                        else
                        {
                            taskTime = string.Format(GetValue("FromToOClock"), RemoveLeading0(dtVon), RemoveLeading0(dtTo));
                        }
                        break;
                }
            }

            return taskTime;
        }

        set
        {
            taskTime = value;
        }
    }
    /// <summary>
    /// Formats with the patient's culture and short time pattern, then drops a single leading zero,
    /// so "09:00" becomes "9:00".
    /// </summary>
    private string RemoveLeading0(DateTime aDT)
    {
        string retval = aDT.ToString(shortTimePattern, patientCulture);
        if (retval[0] == '0')
        {
            retval = retval.Remove(0, 1);
        }

        return retval;
    }

    /// <summary>
    /// The first character selects the kind and the remaining 14 characters form the mask.
    /// </summary>
    public VIPL_TaskTime(string s, string aShortTimePattern, CultureInfo aPatientCulture) // Zeitschema: -; dOOOOOOOOOOOOOX; rOOOOOOOOOOOOXO
    {
        shortTimePattern = aShortTimePattern;
        patientCulture = aPatientCulture;
        AnalyzeString(s);
    }

    /// <summary>
    /// Throws on null or empty input, on an unknown prefix character, and on a mask whose length is
    /// not 14.
    /// </summary>
    private void AnalyzeString(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            throw new System.ArgumentNullException("VIPL_TaskTime created with empty string");
        }

        switch (s[0])
        {
            case '-':
                timekind = VIPLConst.TimeKind.Connected;
                // A Connected time has no hours of its own, so every slot is marked and the text
                // is fixed until VIPL_Task overrides it.
                timeOX = "XXXXXXXXXXXXXX";
                taskTime = "connected";
                break;
            case 'd':
                timekind = VIPLConst.TimeKind.Daytime;
                timeOX = s.Remove(0, 1);
                break;
            case 'D':
                timekind = VIPLConst.TimeKind.NotDaytime;
                timeOX = s.Remove(0, 1);
                break;
            case 'r':
                timekind = VIPLConst.TimeKind.Range;
                timeOX = s.Remove(0, 1);
                break;
            default:
                throw new System.ArgumentOutOfRangeException("VIPL_TaskTime created with wrong timekind");
        }

        if (timeOX.Length != 14)
        {
            throw new System.ArgumentOutOfRangeException("VIPL_TaskTime created with wrong hours count");
        }

        // Stores the mask in its integer form as well.
        iTimeOX = Timeslots2Int(timeOX);
    }

    /// <summary>
    /// Builds the mask most significant bit first, shifting 13 times in total. "XOOOOOOOOOOOOO"
    /// gives 1 shifted left 13 times, which is 8192, and "OOOOOOOOOOOOOX" gives 1.
    /// </summary>
    public static int Timeslots2Int(string timeSlots)
    {
        if (timeSlots == null || timeSlots.Length != 14)
        {
            throw new System.ArgumentException("Timeslots2Int with wrong string parameter");
        }

        int retval = 0;
        for (int i = 0; i < timeSlots.Length; i++)
        {
            if (timeSlots[i] == 'X')
            {
                retval |= 1;
            }

            // Skipping the shift after the last character keeps the result within 14 bits.
            if (i < 13)
            {
                retval <<= 1;
            }
        }

        return retval;
    }

    /// <summary>
    /// The same packing for a day-plan list: any entry that is not EMPTY_SLOT sets its bit, whether
    /// it is blocked or holds a task number.
    /// </summary>
    public static int Timeslots2Int(List<int> timeSlots)
    {
        if (timeSlots == null || timeSlots.Count != 14)
        {
            throw new System.ArgumentException("Timeslots2Int with wrong List<int> parameter");
        }

        int retval = 0;
        for (int i = 0; i < timeSlots.Count; i++)
        {
            // Blocked slots and task numbers count alike, so the result shows occupancy only.
            if (timeSlots[i] != EMPTY_SLOT)
            {
                retval |= 1;
            }

            if (i < 13)
            {
                retval <<= 1;
            }
        }

        return retval;
    }

    /// <summary>
    /// Returns a new list on each read, so callers can change it without touching the mask.
    /// </summary>
    public List<int> TimeSlots
    {
        get
        {
            List<int> retval = new List<int>();
            for (int i = 0; i < timeOX.Length; i++)
            {
                if (timeOX[i] == 'O')
                {
                    retval.Add(EMPTY_SLOT);
                }
                else
                {
                    retval.Add(BLOCKED_SLOT);
                }
            }

            return retval;
        }
    }
}


/// <summary>
/// One task from the plan data, or a copy of one narrowed to a single chosen time and duration for
/// a generated plan.
/// </summary>
public class VIPL_Task
{
    public int taskNo;
    public string taskName;
    private string taskNameText;
    public string connectedTaskNameDescr;
    public List<VIPL_TaskTime> taskTimes;
    /// <summary>
    /// The parser accepts only multiples of 15 between 15 and 120. The narrowing constructor may
    /// also store -1 when durations play no part in the level.
    /// </summary>
    public List<int> taskDurations; // 15er steps from 15 to 120 minutes
    public string connectedTaskName;
    public VIPLConst.ConnectedTaskKind connectedTaskKind;
    private string imageName;
    public Sprite theSprite;
    public bool infoOpensOnce;

    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    /// <summary>
    /// The lists are new, but they hold the same VIPL_TaskTime objects, so changing a time object
    /// affects both tasks. Shuffling one list does not affect the other.
    /// </summary>
    public VIPL_Task(VIPL_Task other)
    {
        taskNo = other.taskNo;
        taskName = other.taskName;
        taskNameText = other.taskNameText;
        connectedTaskNameDescr = other.connectedTaskNameDescr;
        connectedTaskName = other.connectedTaskName;
        connectedTaskKind = other.connectedTaskKind;
        imageName = other.imageName;
        theSprite = other.theSprite;
        // Copying the lists keeps a later shuffle of the copy from reordering the source task.
        taskTimes = new List<VIPL_TaskTime>(other.taskTimes);
        taskDurations = new List<int>(other.taskDurations);
        infoOpensOnce = other.infoOpensOnce;
    }

    /// <summary>
    /// Keeps only the time at keepTaskTimeIdx and the given duration. This is what
    /// FindTaskForEmptySlot returns for the chosen placement.
    /// </summary>
    public VIPL_Task(VIPL_Task other, int keepTaskTimeIdx, int duration) : this(other)//duration in minutes
    {
        taskTimes = new List<VIPL_TaskTime>();
        taskTimes.Add(other.taskTimes[keepTaskTimeIdx]);
        taskDurations = new List<int>();
        taskDurations.Add(duration);
    }

    // example

    //Fussmassage;Fussmassage;Ambulanter Termin
    //-;d01000001;r00111100;d01000101;d11110000;r00000010
    //30;60;60;90;15;120
    //===;
    //bird
    public VIPL_Task(List<string> lines, int aTaskNo, Sprite[] sprites, string aShortTimePattern, CultureInfo aPatientCulture)
    {
        // The five lines are the names line, the times line, the durations line, the partner line
        // and the image name line, in that order.
        taskNo = aTaskNo;
        if (lines == null || lines.Count != 5)
        {
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong lines");
        }

        // The second and third fields are optional and stay null when missing.
        string[] sa = lines[0].Split(';');
        taskName = sa[0]; // sometimes taskName == taskNameText, if not taskName is an id for TextParser
        if (sa.Length > 1)
        {
            taskNameText = sa[1];
        }

        if (sa.Length > 2)
        {
            connectedTaskNameDescr = sa[2];
        }

        // One VIPL_TaskTime per semicolon-separated entry, built in file order.
        taskTimes = new List<VIPL_TaskTime>();
        sa = lines[1].Split(';');
        foreach (string s in sa)
        {
            VIPL_TaskTime tte = new VIPL_TaskTime(s, aShortTimePattern, aPatientCulture);

            // Copies the optional description from the first line into a Connected time. A null
            // description leaves that time's text to fall back to "connected".
            if (tte.timekind == VIPLConst.TimeKind.Connected)
            {
                tte.TaskTime = connectedTaskNameDescr;
            }

            taskTimes.Add(tte);
        }

        // A non-numeric entry makes int.Parse throw. Values outside 15 to 120 or not divisible by
        // 15 throw as well.
        taskDurations = new List<int>();
        sa = lines[2].Split(';');
        foreach (string s in sa)
        {
            int t = int.Parse(s);
            if (t < 15 || t > 120 || (t % 15) != 0)
            {
                throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong duration");
            }

            taskDurations.Add(t);
        }

        // Characters 1 and 2 of the partner line choose the kind. The line must therefore have at
        // least three characters.
        string connectedHintIndicator = lines[3].Substring(1, 2);
        string connectedHintValue = null;
        if (connectedHintIndicator == "==")
        {
            connectedTaskKind = VIPLConst.ConnectedTaskKind.None;
        }
        else if (connectedHintIndicator == "<<")
        {
            connectedTaskKind = VIPLConst.ConnectedTaskKind.After;
            connectedHintValue = "BeforeAppointment";
        }
        else if (connectedHintIndicator == ">>")
        {
            connectedTaskKind = VIPLConst.ConnectedTaskKind.Before;
            connectedHintValue = "AfterAppointment";
        }
        else
        {
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with wrong connectedTaskKind");
        }

        // The partner's name is whatever follows the first three characters, trimmed.
        connectedTaskName = lines[3].Remove(0, 3).Trim();
        // When the first time is Connected and a partner is named, the description becomes the
        // BeforeAppointment or AfterAppointment text filled with the partner's text. It replaces
        // any description from the first line.
        if (taskTimes[0].timekind == VIPLConst.TimeKind.Connected && connectedHintValue != null)
        {
            connectedTaskNameDescr = string.Format(TP.GetValue(connectedHintValue, -1), TP.GetValue(connectedTaskName, -1));
            taskTimes[0].TaskTime = connectedTaskNameDescr;
        }

        // An empty name is stored as null, so a task marked with << or >> but with no name throws
        // below.
        if (connectedTaskName == "")
        {
            connectedTaskName = null;
        }

        if (connectedTaskName == null && connectedTaskKind != VIPLConst.ConnectedTaskKind.None)
        {
            throw new System.ArgumentOutOfRangeException("VIPL_Task created with connectedTaskName not given");
        }

        // The sprite is found by its name "VIPLImages_" plus the image name. theSprite stays null
        // when none matches.
        imageName = lines[4];
        foreach (var sprite in sprites)
        {
            if (sprite.name == "VIPLImages_" + imageName)
            {
                theSprite = sprite;
                break;
            }
        }
    }

    /// <summary>
    /// Both lists are reordered by separate calls; callers then treat index 0 of each as the
    /// current pick.
    /// </summary>
    public void ShuffeTaskTimesAndDurations()
    {
        taskTimes.MultiListShuffle();
        taskDurations.MultiListShuffle();
    }
}


/// <summary>
/// Holds either the full task pool read from plan-data or the tasks drawn for one generated plan,
/// depending on the constructor used.
/// </summary>
public class VIPL_Tasks
{
    public List<VIPL_Task> VIPLTasks;

    /// <summary>
    /// Trimming also strips a trailing carriage return from each line. Empty lines and lines
    /// starting with ';' are dropped before grouping.
    /// </summary>
    public VIPL_Tasks(Sprite[] spritesVIPL, string aShortTimePattern, CultureInfo aPatientCulture)
    {
        TextAsset planData = Resources.Load<TextAsset>("Text/VIPL/plan-data");
        List<string> allLines = new List<string>(planData.text.Split('\n'));
        int i = 0;
        while (i < allLines.Count)
        {
            allLines[i] = allLines[i].Trim();
            if (string.IsNullOrEmpty(allLines[i]) || allLines[i][0] == ';')
            {
                allLines.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        VIPLTasks = new List<VIPL_Task>();
        int taskNo = 0;
        // Takes consecutive groups of five lines and numbers the tasks 0, 1, 2 and so on. A final
        // group of fewer than five lines is ignored.
        while (allLines.Count >= 5)
        {
            List<string> taskLines = new List<string>();
            for (int j = 0; j < 5; j++)
            {
                taskLines.Add(allLines[j]);
            }

            VIPLTasks.Add(new VIPL_Task(taskLines, taskNo++, spritesVIPL, aShortTimePattern, aPatientCulture));
            allLines.RemoveRange(0, 5);
        }

        // check connectedTasks (datafile!)
        foreach (var task in VIPLTasks)
        {
            // GetTaskByName searches the pool just built, so a partner name missing from the data
            // throws here rather than during plan generation.
            if (task.connectedTaskName != null)
            {
                if (GetTaskByName(task.connectedTaskName) == null)
                {
                    throw new System.ArgumentException(string.Format("plan-data.txt read with errors, connected task {0} not found", task.connectedTaskName));
                }
            }
        }
    }

    /// <summary>
    /// Retries up to 500 times to fill numDates tasks into a fresh 14-slot day. On success it
    /// returns the slot list and the trial count through the out parameters. The result is a list
    /// of task copies, so flags set here never reach source.
    /// </summary>
    public VIPL_Tasks(VIPL_Tasks source, VIPL_LevelDescription levelDescription, out List<int> timeSlots, out int numTrials)
    {
        if (source == null)
        {
            throw new System.ArgumentException("can't build task from empty source");
        }

        VIPLTasks = new List<VIPL_Task>();
        timeSlots = null;
        numTrials = 0;
        // Each trial starts from an all-empty day, and the tasks list is cleared again below, so
        // nothing from a failed trial is carried over.
        do
        {
            numTrials++;
            timeSlots = new List<int>(); // now I try to split the tasks into timeslots, OOOO...
            for (int i = 0; i < 14; i++)
            {
                timeSlots.Add(VIPL_TaskTime.EMPTY_SLOT); // OOOO...
            }

            int numBlocked = 0;
            // UnityEngine.Random.Range with int bounds excludes the upper bound. A value of 4
            // therefore blocks 3 or 4 distinct random slots.
            if (levelDescription.numBlockedDestination > 0)
            {
                numBlocked = UnityEngine.Random.Range(levelDescription.numBlockedDestination - 1, levelDescription.numBlockedDestination + 1);
                for (int i = 0; i < numBlocked; i++)
                {
                    int slot;
                    do
                    {
                        slot = UnityEngine.Random.Range(0, 14);
                    } while (timeSlots[slot] == VIPL_TaskTime.BLOCKED_SLOT);

                    timeSlots[slot] = VIPL_TaskTime.BLOCKED_SLOT; // XXXX...
                }
            }

            VIPLTasks.Clear();
            int numNotMatchableTasks = 0;
            // This is the number of partner tasks the plan must contain: numConnected minus one,
            // or numConnected.
            if (levelDescription.numConnected > 0)
            {
                numNotMatchableTasks = UnityEngine.Random.Range(levelDescription.numConnected - 1, levelDescription.numConnected + 1);
            }
            // FindTaskForEmptySlot writes the chosen slots into timeSlots itself. Returning null
            // means nothing else fits, which ends this trial.
            while (VIPLTasks.Count < levelDescription.numDates)
            {
                VIPL_Task matchingTask = source.FindTaskForEmptySlot(timeSlots, levelDescription);
                if (matchingTask == null)
                {
                    break;
                }

                VIPLTasks.Add(matchingTask);
                // Partners are added only while some are still owed and the chosen task has one.
                if (numNotMatchableTasks > 0 && matchingTask.connectedTaskKind != VIPLConst.ConnectedTaskKind.None)
                {
                    // Stops when the list is already full, so adding a partner can never push the
                    // count above numDates.
                    if (VIPLTasks.Count == levelDescription.numDates)
                    {
                        break;
                    }

                    // Returns a copy of the full pool task. It is shuffled so that its first
                    // duration decides whether it takes one slot or two.
                    VIPL_Task connectedTask = source.GetTaskByName(matchingTask.connectedTaskName);
                    connectedTask.ShuffeTaskTimesAndDurations(); // we want to choose the first one

                    if (connectedTask != null)
                    {
                        // A duration above 60 minutes, such as 90, needs two adjacent slots.
                        int numConnectedSlots = 1;
                        if (connectedTask.taskDurations[0] > 60)
                        {
                            numConnectedSlots = 2;
                        }

                        // if both are possible, we found a suitable new task
                        if (matchingTask.connectedTaskKind == VIPLConst.ConnectedTaskKind.After)
                        {
                            // Searches from the end, so matchingPos is the task's last slot. The
                            // task gets one slot at most of the time, or two when its duration is
                            // above 60.
                            int matchingPos = timeSlots.Count; // dummy
                            for (int i = timeSlots.Count - 1; i >= 0; i--)
                            {
                                if (timeSlots[i] == matchingTask.taskNo)
                                {
                                    matchingPos = i;
                                    break;
                                }
                            }

                            // The bounds test ensures both checked indexes exist. Any failure ends
                            // the whole filling loop, and the owed-partner check below then
                            // discards the trial.
                            if (matchingPos + numConnectedSlots >= timeSlots.Count || timeSlots[matchingPos + 1] != VIPL_TaskTime.EMPTY_SLOT || timeSlots[matchingPos + numConnectedSlots] != VIPL_TaskTime.EMPTY_SLOT)
                            {
                                break;
                            }

                            VIPLTasks.Add(connectedTask);
                            numNotMatchableTasks--;
                            for (int i = 0; i < numConnectedSlots; i++)
                            {
                                timeSlots[matchingPos + 1 + i] = connectedTask.taskNo;
                            }
                        }
                        else // VIPLConst.ConnectedTaskKind.Before
                        {
                            // Searches from the start, so the partner goes into the slots directly
                            // before the task's first slot.
                            int matchingPos = -1;
                            for (int i = 0; i < timeSlots.Count; i++)
                            {
                                if (timeSlots[i] == matchingTask.taskNo)
                                {
                                    matchingPos = i;
                                    break;
                                }
                            }

                            if (matchingPos - numConnectedSlots < 0 || timeSlots[matchingPos - 1] != VIPL_TaskTime.EMPTY_SLOT || timeSlots[matchingPos - numConnectedSlots] != VIPL_TaskTime.EMPTY_SLOT)
                            {
                                break;
                            }

                            VIPLTasks.Add(connectedTask);
                            numNotMatchableTasks--;
                            for (int i = 0; i < numConnectedSlots; i++)
                            {
                                timeSlots[matchingPos - 1 - i] = connectedTask.taskNo;
                            }
                        }
                    }
                }
            }

            // A trial that could not place all owed partners is thrown away, even if it reached
            // numDates.
            if (numNotMatchableTasks > 0)
            {
                VIPLTasks.Clear(); // start all over
            }
        } while (VIPLTasks.Count < levelDescription.numDates && numTrials < 500);

        Debug.Log(string.Format("{0} trial(s) to generate {1} tasks", numTrials, VIPLTasks.Count));

        // Throws after 500 failed trials.
        if (VIPLTasks.Count < levelDescription.numDates)
        {
            throw new System.Exception("can't build task (more than 500 trials)");
        }

        // recheck
        for (int taskNo1 = 0; taskNo1 < VIPLTasks.Count; taskNo1++)
        {
            // Every task with a description must have its named partner elsewhere in this plan.
            VIPL_Task taskObj1 = VIPLTasks[taskNo1];
            if (taskObj1.connectedTaskNameDescr == null)
            {
                continue;
            }

            bool taskFound = false;
            for (int taskNo2 = 0; taskNo2 < VIPLTasks.Count; taskNo2++)
            {
                if (taskNo1 == taskNo2)
                {
                    continue;
                }

                VIPL_Task taskObj2 = VIPLTasks[taskNo2];
                if (taskObj1.connectedTaskName == taskObj2.taskName)
                {
                    taskFound = true;
                    break;
                }
            }

            if (!taskFound)
            {
                throw new System.Exception("error recheck connected tasks found, task: " + taskObj1.taskName + " connectedTask: " + taskObj1.connectedTaskName);
            }
        }

        // determine, if some tasks open an information
        if (levelDescription.numShowInfoOnce > 0)
        {
            // Flags randomly picked tasks, skipping those already flagged, until exactly
            // numShowInfoOnce are flagged.
            int numShowInfoOnce = 0;
            do
            {
                int taskIdx = UnityEngine.Random.Range(0, VIPLTasks.Count);
                VIPL_Task taskObj = VIPLTasks[taskIdx];
                if (!taskObj.infoOpensOnce)
                {
                    taskObj.infoOpensOnce = true;
                    numShowInfoOnce++;
                }
            } while (numShowInfoOnce < levelDescription.numShowInfoOnce);
        }
    }

    /// <summary>
    /// Returns a new copy rather than the stored task, so callers may shuffle or flag it freely.
    /// </summary>
    private VIPL_Task GetTaskByName(string taskName)
    {
        if (VIPLTasks != null)
        {
            foreach (var task in VIPLTasks)
            {
                if (task.taskName == taskName)
                {
                    return new VIPL_Task(task);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike GetTaskByName, this returns the stored instance itself.
    /// </summary>
    public VIPL_Task GetTaskByNo(int taskNo)
    {
        if (VIPLTasks != null)
        {
            foreach (var task in VIPLTasks)
            {
                if (task.taskNo == taskNo)
                {
                    return task;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Reorders the pool, then returns a narrowed copy of the first task that can take a free slot,
    /// writing its number into timeSlots. It may also block the rest of that slot's daytime
    /// segment.
    /// </summary>
    private VIPL_Task FindTaskForEmptySlot(List<int> timeSlots, VIPL_LevelDescription levelDescription)
    {
        //List<int> timeSlots parameter can be altered through this method
        VIPLTasks.MultiListShuffle();
        foreach (var task in VIPLTasks)
        {
            // Tasks whose first time is Connected are placed only as partners, never on their own.
            if (task.taskTimes[0].timekind == VIPLConst.TimeKind.Connected)
            {
                continue;
            }

            // A task number already in the day means that task has been placed, so the same task
            // is never drawn twice.
            bool alreadyUsed = false;
            for (int i = 0; i < timeSlots.Count; i++) // OOOO...
            {
                if (timeSlots[i] == task.taskNo)
                {
                    alreadyUsed = true;
                    break;
                }
            }

            if (alreadyUsed)
            {
                continue;
            }

            int taskDur0;
            task.ShuffeTaskTimesAndDurations();
            // The value -1 disables the two-slot rule, so every task takes one slot at lower
            // complexity or when dateDuration is below 2.
            if (levelDescription.complexity < 3 || levelDescription.dateDuration < 2)
            {
                taskDur0 = -1;
            }
            else
            {
                taskDur0 = task.taskDurations[0];
            }

            for (int taskTimeidx = 0; taskTimeidx < task.taskTimes.Count; taskTimeidx++)
            {
                VIPL_TaskTime taskTime = task.taskTimes[taskTimeidx];
                // Without allTimes, only Daytime and NotDaytime options are tried.
                if (!levelDescription.allTimes && taskTime.timekind >= VIPLConst.TimeKind.Range)
                {
                    continue;
                }

                // In this copy BLOCKED_SLOT marks an allowed hour. Clearing hours the day already
                // uses leaves only the hours still open to this task.
                List<int> taskTimeSlots = new List<int>(taskTime.TimeSlots);
                for (int i = 0; i < timeSlots.Count; i++)
                {
                    if (timeSlots[i] != VIPL_TaskTime.EMPTY_SLOT)
                    {
                        taskTimeSlots[i] = VIPL_TaskTime.EMPTY_SLOT; // OOOO...
                    }
                }

                // Takes the earliest open hour in this time option before moving to the next
                // option.
                for (int i = 0; i < taskTimeSlots.Count; i++)
                {
                    if (taskTimeSlots[i] == VIPL_TaskTime.BLOCKED_SLOT)  // XXXX...
                    {
                        if (taskDur0 > 60)  // 30 Minutes do not require 2 Slots
                        {
                            // A long task needs slot i+1 open too, and i must be at most 11.
                            // Otherwise the search moves on to the next hour.
                            if (i >= taskTimeSlots.Count - 2 || taskTimeSlots[i + 1] != VIPL_TaskTime.BLOCKED_SLOT)
                            {
                                continue;
                            }

                            timeSlots[i] = task.taskNo;
                            timeSlots[i + 1] = task.taskNo;
                            return new VIPL_Task(task, taskTimeidx, taskDur0);
                        }

                        // One-slot placement. The returned copy still carries duration taskDur0,
                        // which may be -1.
                        timeSlots[i] = task.taskNo;
                        // Below complexity 3, the remaining free slots in the same daytime segment
                        // are blocked. Slot 6 falls between START_OF_DAYTIME values 5 and 7, so
                        // slot 5 becomes blocked if it is free.
                        if (levelDescription.complexity < 3)
                        {
                            // Slot indexes run from 0 to 13, and the table starts at 0 and ends at
                            // 14, so the search below always breaks at an index of at least 1.
                            int start = 0;
                            int end = 5;
                            for (int timesIdx = 0; timesIdx < VIPLConst.START_OF_DAYTIME.Length; timesIdx++)
                            {
                                if (i < VIPLConst.START_OF_DAYTIME[timesIdx])
                                {
                                    start = VIPLConst.START_OF_DAYTIME[timesIdx - 1];
                                    end = VIPLConst.START_OF_DAYTIME[timesIdx];
                                    break;
                                }
                            }

                            // With complexity 2 and more than four dates, the last slot of the
                            // segment is left free. In the slot 6 example, only slot 5 is blocked.
                            if (levelDescription.complexity == 2)
                            {
                                if (levelDescription.numDates > 4)
                                {
                                    end--;
                                }
                            }

                            for (int timesIdx = start; timesIdx < end; timesIdx++)
                            {
                                if (timeSlots[timesIdx] == VIPL_TaskTime.EMPTY_SLOT)
                                {
                                    timeSlots[timesIdx] = VIPL_TaskTime.BLOCKED_SLOT; // XXXX
                                }
                            }
                        }

                        return new VIPL_Task(task, taskTimeidx, taskDur0);
                    }
                }
            }
        }


        // Null tells the caller that no task fits the current day.
        return null;
    }
}

/// <summary>
/// One score per level, indexed 0 to 15, with -100 meaning no result.
/// </summary>
public class VIPL_FinishedLevel
{
    private int[] data;

    /// <summary>
    /// Fills every entry with -100, the lowest value the indexer setter allows.
    /// </summary>
    private void SetToDefault()
    {
        for (int j = 0; j < VIPLConst.NUM_RESULT_LEVELS; j++)
        {
            data[j] = -100;
        }
    }

    public int this[int diffi]
    {
        get
        {
            return data[diffi];
        }

        set
        {
            // Any value below -100 throws, so -100 stays the lowest possible value.
            if (value < -100)
            {
                throw new System.Exception();
            }
            data[diffi] = value;
        }
    }

    /// <summary>
    /// Copies each entry the other object holds and returns true only if at least one value
    /// changed.
    /// </summary>
    public bool SetAllValues(VIPL_FinishedLevel other)
    {
        bool retval = false;
        for (int j = 0; j < VIPLConst.NUM_RESULT_LEVELS; j++)
        {
            if (j < other.data.Length)
            {
                int otherValue = other[j];
                if (data[j] != otherValue)
                {
                    retval = true;
                    data[j] = otherValue;
                }
            }
        }

        return retval;
    }

    /// <summary>
    /// Writes all 16 values as one JSON array, in level order.
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int j = 0; j < VIPLConst.NUM_RESULT_LEVELS; j++)
        {
            writer.Write(data[j]);
        }
        writer.WriteArrayEnd();
    }

    public VIPL_FinishedLevel()
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];
        SetToDefault();
    }

    /// <summary>
    /// Entries missing from a shorter array keep -100, and entries beyond 16 are ignored.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int j = 0; j < VIPLConst.NUM_RESULT_LEVELS; j++)
        {
            if (j < jsonData.Count)
            {
                // Uses LitJson's explicit int conversion of each array element.
                data[j] = (int) jsonData[j];
            }
        }
    }

    public VIPL_FinishedLevel(JsonData jsonData)
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];
        SetToDefault();
        FillFromJsonData(jsonData);
    }

    /// <summary>
    /// Parses the string with JsonMapper and then fills the entries exactly as the JsonData
    /// constructor does.
    /// </summary>
    public VIPL_FinishedLevel(string jsonStr)
    {
        data = new int[VIPLConst.NUM_RESULT_LEVELS];
        SetToDefault();
        JsonData jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
