/*
 * Defines the puzzle game's constants, a 4 by 8 grid of per-level star values that reads and
 * writes itself as nested JSON arrays, and a result record for one play of one level. Each result
 * setter changes its field only when the value differs, then pushes EndDT forward to now and
 * raises a changed flag. NeedsSaving is true only while that flag is set and the user has made a
 * choice; SetIDAfterSave clears the flag. A static constructor registers the JSON layout of a
 * result, and the factory builds results by unpacking a small argument bundle.
 */
using System;
using System.CodeDom;
using ObdaRo;
using LitJson;
using UnityEngine;
using static System.String;

public static class ATFOConst
{
    /// <summary>
    /// 4 difficulties times 8 levels gives 32, the value of NUM_RESULT_LEVELS, and GetSessionLevel
    /// maps a difficulty and level into that 0 to 31 range.
    /// </summary>
    public const int NUM_PUZZ_DIFF = 4;
    public const int NUM_LEVELS_PER_DIFF = 8;
    /// <summary>
    /// Entry 7 is 8, the largest value in the table.
    /// </summary>
    public static int GetMaxSpritesNeeded() { return PUZZLE_GAME_BTN_COUNT[7]; }
    public const int NUM_RESULT_LEVELS = 32;


    public static readonly string[] DIFF_MARKER_NAMES
        = {"Easy Puzzle", "Medium Puzzle", "Hard Puzzle", "Crazy Puzzle"};
    /// <summary>
    /// GetCorrectPercent indexes this table by level, 0 to 7, not by difficulty; entries 4 to 7
    /// repeat entries 0 to 3.
    /// </summary>
    public static readonly int[] PUZZLE_GAME_BTN_COUNT = {3, 4, 6, 8, 3, 4, 6, 8};    // number of images to choose from
    public static readonly int[] NUM_COLS = {3, 2, 3, 4, 3, 2, 3, 4};

    public static readonly float IMAGE_SPACE = 8f;
    public static readonly float DIVIDER_WIDTH = 16f;
    public static readonly float CORRECT_PERCENT_STAR_UP = 100f;
    public static readonly float CORRECT_PERCENT_STAR_DOWN = 50f;
}

public class ATFO_PuzzleLevelStars
{
    /// <summary>
    /// Indexed as [difficulty, level]; the indexer setter accepts values from -1 to 3.
    /// </summary>
    private int[,] data;

    /// <summary>
    /// Level 0 of every difficulty starts at 0, and every other level starts at -1.
    /// </summary>
    private void SetToDefault()
    {
        for(int i = 0; i < ATFOConst.NUM_PUZZ_DIFF; i++)
            for(int j = 0; j < ATFOConst.NUM_LEVELS_PER_DIFF; j++)
                data[i, j] = j == 0 ? 0 : -1;
    }

    public int this[int diffi, int level]
    {
        get { return data[diffi, level]; }
        // Values outside -1..3 throw a plain Exception here, while SetValue rejects only values
        // below -1.
        set
        {
            if(value < -1 || value > 3)
                throw new Exception();
            data[diffi, level] = value;
        }
    }

    /// <summary>
    /// Returns true only when the stored value actually changes; HA_ATFO_Result uses this to decide
    /// whether to advance EndDT and mark itself changed.
    /// </summary>
    public bool SetValue(int diffi, int level, int value)
    {
        if(value < -1)
            throw new Exception();
        if(data[diffi, level] == value)
            return false;
        data[diffi, level] = value;
        return true;
    }

    /// <summary>
    /// Writes an array of 4 arrays of 8 ints, difficulty first, the same shape FillFromJsonData
    /// reads back with jsonData[i][j].
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for(int i = 0; i < ATFOConst.NUM_PUZZ_DIFF; i++)
        {
            writer.WriteArrayStart();
            for(int j = 0; j < ATFOConst.NUM_LEVELS_PER_DIFF; j++)
                writer.Write(data[i, j]);
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }


    public ATFO_PuzzleLevelStars()
    {
        data = new int[ATFOConst.NUM_PUZZ_DIFF, ATFOConst.NUM_LEVELS_PER_DIFF];
        SetToDefault();
    }

    /// <summary>
    /// Copies cell by cell into a new array, so later changes to either grid don't affect the
    /// other.
    /// </summary>
    public ATFO_PuzzleLevelStars(ATFO_PuzzleLevelStars toCopy)
    {
        data = new int[ATFOConst.NUM_PUZZ_DIFF, ATFOConst.NUM_LEVELS_PER_DIFF];
        for(int i = 0; i < ATFOConst.NUM_PUZZ_DIFF; i++)
            for(int j = 0; j < ATFOConst.NUM_LEVELS_PER_DIFF; j++)
                data[i, j] = toCopy.data[i, j];
    }

    /// <summary>
    /// Expects the nested shape written by ToJson, at least 4 arrays of at least 8 ints each.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for(int i = 0; i < ATFOConst.NUM_PUZZ_DIFF; i++)
            for(int j = 0; j < ATFOConst.NUM_LEVELS_PER_DIFF; j++)
                data[i, j] = (int) jsonData[i][j];
    }

    public ATFO_PuzzleLevelStars(JsonData jsonData)
    {
        data = new int[ATFOConst.NUM_PUZZ_DIFF, ATFOConst.NUM_LEVELS_PER_DIFF];
        FillFromJsonData(jsonData);
    }

    /// <summary>
    /// Parses the string with JsonMapper.ToObject and then fills the grid the same way as the
    /// JsonData constructor.
    /// </summary>
    public ATFO_PuzzleLevelStars(String jsonStr)
    {
        data = new int[ATFOConst.NUM_PUZZ_DIFF, ATFOConst.NUM_LEVELS_PER_DIFF];
        JsonData jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}

public class HA_ATFO_Result : TrainingResult<HA_ATFO_Param, int>
{
    private bool DataSetChanged;
    private HA_DataID ResultID;
    private HA_DataID SessionID;
    private HA_DataID PatientID;
    private HA_ATFO_Param Param;
    private DateTime startDT;
    private DateTime endDT;
    private int gamePoints;
    private float activity;
    private bool isResultBeforeLevelchange;
    private int numWrongChoices;
    private int findtimeMS;
    private int wantedFindtimeMS;
    private bool userDidMAkeChoice;
    public int pauseDuration;
    private TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
    private TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

    /// <summary>
    /// Runs once for the type and registers a LitJson exporter, so serializing a result writes this
    /// object layout. Dates use the round-trip "o" format, the star grid goes out as nested arrays,
    /// and Param must be non-null because its ParamID is written. PatientID, the choice flag and
    /// the therapy plan entries are not written.
    /// </summary>
    static HA_ATFO_Result()
    {
        JsonMapper.RegisterExporter<HA_ATFO_Result>(delegate(HA_ATFO_Result res, JsonWriter writer) {
            writer.WriteObjectStart();
            writer.WritePropertyName("ResultID");
            writer.Write(res.ResultID.ToJsonValue());
            writer.WritePropertyName("SessionID");
            writer.Write(res.SessionID.ToJsonValue());
            writer.WritePropertyName("ParamID");
            writer.Write(res.Param.ParamID.ToJsonValue());
            writer.WritePropertyName("StartDT");
            writer.Write(res.startDT.ToString("o"));
            writer.WritePropertyName("EndDT");
            writer.Write(res.endDT.ToString("o"));
            writer.WritePropertyName("GamePoints");
            writer.Write(res.gamePoints);
            writer.WritePropertyName("Activity");
            writer.Write(res.activity);
            writer.WritePropertyName("NumWrongChoices");
            writer.Write(res.numWrongChoices);
            writer.WritePropertyName("FindtimeMS");
            writer.Write(res.FindtimeMS);
            writer.WritePropertyName("WantedFindtimeMS");
            writer.Write(res.WantedFindtimeMS);
            writer.WritePropertyName("CurrentDifficulty");
            writer.Write(res.CurrentDifficulty);
            writer.WritePropertyName("CurrentLevel");
            writer.Write(res.CurrentLevel);
            writer.WritePropertyName("TaskImgId");
            writer.Write(res.TaskImgId);
            writer.WritePropertyName("PauseDuration");
            writer.Write(res.pauseDuration);
            writer.WritePropertyName("IsResultBeforeLevelchange");
            writer.Write(res.isResultBeforeLevelchange);
            writer.WritePropertyName("PuzzleLevelStars");
            res.puzzleLevelStars.ToJson(writer);
            writer.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Stores the IDs assigned by saving and clears the changed flag, so NeedsSaving stays false
    /// until some setter changes a value again.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        ResultID = newResultID;
        SessionID = sessionID;
        DataSetChanged = false;
    }

    public void SetSessionID(HA_DataID _sessionID)
    {
        if(SessionID != _sessionID)
        {
            SessionID = _sessionID;
            EndDT = DateTime.Now;
            DataSetChanged = true;
            return;
        }
    }

    public HA_DataID GetPatientID()
    {
        return PatientID;
    }

    public HA_ATFO_Param GetParam()
    {
        return Param;
    }


    /// <summary>
    /// Like the other setters, a real change also moves EndDT to now; setting the same value does
    /// nothing.
    /// </summary>
    public DateTime StartDT
    {
        get { return startDT; }
        set
        {
            if(startDT != value)
            {
                startDT = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
                return;
            }
        }
    }

    public DateTime GetStartDT()
    {
        return startDT;
    }

    /// <summary>
    /// EndDT only moves forward: a value equal to or earlier than the current one is ignored and
    /// doesn't mark the result changed.
    /// </summary>
    public DateTime EndDT
    {
        get { return endDT; }
        set
        {
            if(endDT < value)
            {
                endDT = value;
                DataSetChanged = true;
                return;
            }
        }
    }

    public DateTime GetEndDT()
    {
        return endDT;
    }

    public int GamePoints
    {
        get { return gamePoints; }
        set
        {
            if(gamePoints != value)
            {
                gamePoints = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public int GetGamePoints()
    {
        return gamePoints;
    }

    public float Activity
    {
        get { return activity; }
        set
        {
            if(activity != value)
            {
                activity = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public bool IsResultBeforeLevelchange
    {
        get { return isResultBeforeLevelchange; }
        set
        {
            if(isResultBeforeLevelchange != value)
            {
                isResultBeforeLevelchange = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public int NumWrongChoices
    {
        get { return numWrongChoices; }
        set
        {
            if(numWrongChoices != value)
            {
                numWrongChoices = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// Values below 1000 are raised to 1000 before the comparison, so setting 250 stores 1000. The
    /// constructor's -1 doesn't go through this setter.
    /// </summary>
    public int FindtimeMS
    {
        get { return findtimeMS; }
        set
        {
            if(value < 1000)
            {
                value = 1000;
            }
            if(findtimeMS != value)
            {
                findtimeMS = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public int WantedFindtimeMS
    {
        get { return wantedFindtimeMS; }
        set
        {
            if(wantedFindtimeMS != value)
            {
                wantedFindtimeMS = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public bool UserDidMakeChoice
    {
        get { return userDidMAkeChoice; }
        set
        {
            if(userDidMAkeChoice != value)
            {
                userDidMAkeChoice = value;
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    public int CurrentDifficulty { get; private set; }

    public int CurrentLevel { get; private set; }

    public int GetLevel()
    {
        return CurrentLevel;
    }

    public ATFO_PuzzleLevelStars puzzleLevelStars { get; private set; }

    /// <summary>
    /// 4 difficulties in the image-image mode, 2 in any other mode.
    /// </summary>
    public int numPuzzDiff { get { return Param.AphasiaMode == ATFO_AphasiaMode.amImageImage ? 4 : 2; } }

    public string TaskImgId { get; private set; }

    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry()
    {
        return therapyPlanDayEntry;
    }

    public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry()
    {
        return therapyPlanEntry;
    }


    /// <summary>
    /// Starts with fresh IDs, both dates at DateTime.MinValue and DataSetChanged true. NeedsSaving
    /// still returns false until UserDidMakeChoice is set true.
    /// </summary>
    public HA_ATFO_Result(HA_Patient aPatient, HA_ATFO_Param aParam,
                             TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
                             TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
                             int aCurrentDifficulty, int aCurrentLevel,
                             IImgSet aTaskImg, ATFO_PuzzleLevelStars aPuzzleLevelStars)
    {
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;

        Param = aParam;

        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;

        gamePoints = 0;
        activity = 0; 
        numWrongChoices = 0;
        findtimeMS = -1;        // any valid value > 1000 is ok, should have been overwritten
        wantedFindtimeMS = -1;  // any valid value > 1000 is ok, should have been overwritten
        CurrentDifficulty = aCurrentDifficulty;
        CurrentLevel = aCurrentLevel;
        // aTaskImg must be non-null; only its id is kept.
        TaskImgId = aTaskImg.GetId();
        pauseDuration = 0;
        userDidMAkeChoice = false;
        // The grid object is shared with the caller, not copied, so SetPuzzleLevelStar changes the
        // caller's grid as well.
        puzzleLevelStars = aPuzzleLevelStars;
        isResultBeforeLevelchange = false;
        therapyPlanDayEntry = TherapyPlanDayEntry;
        therapyPlanEntry = TherapyPlanEntry;

        DataSetChanged = true;
    }

    /// <summary>
    /// Indices outside 0..3 and 0..7 return 0 instead of throwing.
    /// </summary>
    public int GetPuzzleLevelStar(int aPuzzDiff, int aLevel)
    {
        return 0 <= aPuzzDiff && 0 <= aLevel && aPuzzDiff < ATFOConst.NUM_PUZZ_DIFF
            && aLevel < ATFOConst.NUM_LEVELS_PER_DIFF
            ? puzzleLevelStars[aPuzzDiff, aLevel]
            : 0;
    }

    public int CurrentPuzzleLevelStarCount
    {
        get { return GetPuzzleLevelStar(CurrentDifficulty, CurrentLevel); }
        set { SetPuzzleLevelStar(CurrentDifficulty, CurrentLevel, value); }
    }

    /// <summary>
    /// Out-of-range indices are ignored without notice; in-range values below -1 make SetValue
    /// throw. EndDT and the changed flag move only when the stored value differs.
    /// </summary>
    public void SetPuzzleLevelStar(int aPuzzDiff, int aLevel, int toValue)
    {
        if(0 <= aPuzzDiff && 0 <= aLevel && aPuzzDiff < ATFOConst.NUM_PUZZ_DIFF
            && aLevel < ATFOConst.NUM_LEVELS_PER_DIFF)
        {
            if(puzzleLevelStars.SetValue(aPuzzDiff, aLevel, toValue))
            {
                EndDT = DateTime.Now;
                DataSetChanged = true;
            }
        }
    }

    /// <summary>
    /// 100 * NumWrongChoices is an int, but dividing by the float count gives a fraction. Example:
    /// level 2 has 6 buttons, and 2 wrong choices give 100 - 200 / 6 = 66.67. Seven wrong choices
    /// at that level would give a negative result, which is clamped to 0. CurrentLevel must be 0 to
    /// 7 to index the table.
    /// </summary>
    public float GetCorrectPercent()
    {
        float buttonCount = ATFOConst.PUZZLE_GAME_BTN_COUNT[CurrentLevel];
        float correctPercent = 100 - 100 * NumWrongChoices / buttonCount;
        if(correctPercent < 0)
            correctPercent = 0;
        return correctPercent;
    }

    /// <summary>
    /// A result changed only by the constructor or by setters is not saved until the user has made
    /// at least one choice.
    /// </summary>
    public bool NeedsSaving()
    {
        return DataSetChanged && userDidMAkeChoice;
    }

    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// Difficulty 2 and level 3 give 2 * 8 + 3 = 19.
    /// </summary>
    public int GetSessionLevel()
    {
        return CurrentDifficulty * ATFOConst.NUM_LEVELS_PER_DIFF + CurrentLevel;
    }
}

public class ATFO_ResultConstructorArgs
{
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public IImgSet TaskImg { get; private set; }
    public ATFO_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    public ATFO_ResultConstructorArgs(int _CurrentDifficulty, int _CurrentLevel,
                                      IImgSet _TaskImg, ATFO_PuzzleLevelStars _PuzzleLevelStars)
    {
        CurrentDifficulty = _CurrentDifficulty;
        CurrentLevel = _CurrentLevel;
        TaskImg = _TaskImg;
        PuzzleLevelStars = _PuzzleLevelStars;
    }
}


/// <summary>
/// Only unpacks ATFO_ResultConstructorArgs into the result constructor; the star grid reference is
/// handed through unchanged.
/// </summary>
public class ATFO_ResultFactory
    : TrainingResultFactory<HA_ATFO_Result, HA_ATFO_Param, ATFO_ResultConstructorArgs, int>
{
    public HA_ATFO_Result BuildResult(HA_Patient aPatient, HA_ATFO_Param aParam,
                                       TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
                                       TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
                                       ATFO_ResultConstructorArgs extraArgs)
    {
        return new HA_ATFO_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry,
                                  extraArgs.CurrentDifficulty, extraArgs.CurrentLevel,
                                  extraArgs.TaskImg, extraArgs.PuzzleLevelStars);
    }
}
