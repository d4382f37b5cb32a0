/*
 * Records one VIWO card-game task, with its game, difficulty, level and answer. It also carries
 * the star table of all five games, which is written with the result. VIWO_PuzzleLevelStars stores
 * that table as a 5×20 grid with bounds-checked access and JSON reading and writing. The factory
 * and container types build these results from VIWO_ResultConstructorArgs and tie them to
 * ObdaRo.VIWO. A result is saved only after its LevelChange has been set.
 */
using System;
using LitJson;

// One VIWO card-game task: game (VIW0..VIW4), difficulty and level, stars before, answer correct or not.
public class HA_VIWO_Result : TrainingResultBase<HA_VIWO_Param, GlobalConst.HA_TrainModule>
{
    public GlobalConst.HA_TrainModule TrainModule { get; private set; }
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    // stars of the level when the result was started
    public int CurrentPuzzleLevelStars { get; private set; }
    // the stars of all games and levels (kept by the data saver; sent with the result for the continue data)
    readonly VIWO_PuzzleLevelStars puzzleLevelStars;
    bool wasCorrect;
    HA_LevelChangeKind levelChange = HA_LevelChangeKind.lckStay;

    /// <summary>
    /// A null star table is replaced by an empty one. The level's starting stars are read right
    /// away; for an out-of-range difficulty or level they are 0.
    /// </summary>
    public HA_VIWO_Result(HA_Patient aPatient, HA_VIWO_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, GlobalConst.HA_TrainModule module, int difficulty, int level, VIWO_PuzzleLevelStars stars)
        : base(aPatient, aParam, dayEntry, entry)
    {
        TrainModule = module;
        CurrentDifficulty = difficulty;
        CurrentLevel = level;
        puzzleLevelStars = stars ?? new VIWO_PuzzleLevelStars();
        CurrentPuzzleLevelStars = puzzleLevelStars[difficulty, level];
    }

    public bool WasCorrect { get { return wasCorrect; } set { Set(ref wasCorrect, value); } }
    public HA_LevelChangeKind LevelChange { get { return levelChange; } set { Set(ref levelChange, value); } }
    public int pauseDuration { get { return PauseDuration; } set { PauseDuration = value; } }

    public override int GetLevel() { return CurrentLevel; }
    public override float GetCorrectPercent() { return wasCorrect ? 100f : 0f; }
    // a task left without an answer is not sent
    public override bool NeedsSaving() { return levelChange != HA_LevelChangeKind.lckStay && base.NeedsSaving(); }
    /// <summary>
    /// Turns difficulty and level into one running number: the level counts of all easier
    /// difficulties are added to the level. If NUM_LEVELS began with 4 and 6, difficulty 2, level 3
    /// would give 3+4+6=13. Difficulties beyond the NUM_LEVELS array add nothing.
    /// </summary>
    public override int GetSessionLevel()
    {
        int lvl = CurrentLevel;
        for (int d = 0; d < CurrentDifficulty && d < VIWOConst.NUM_LEVELS.Length; d++)
            lvl += VIWOConst.NUM_LEVELS[d];
        return lvl;
    }

    static HA_VIWO_Result()
    {
        // The game is written by name, and LevelChange is written as its int value.
        RegisterJson<HA_VIWO_Result>((r, w) =>
        {
            w.WritePropertyName("Module"); w.Write(r.TrainModule.ToString());
            WriteInts(w, ("CurrentDifficulty", r.CurrentDifficulty), ("CurrentPuzzleLevelStars", r.CurrentPuzzleLevelStars));
            w.WritePropertyName("PuzzleLevelStars"); r.puzzleLevelStars.ToJson(w);
            w.WritePropertyName("WasCorrect"); w.Write(r.wasCorrect);
            w.WritePropertyName("LevelChange"); w.Write((int)r.levelChange);
        });
    }
}

public class VIWO_ResultConstructorArgs
{
    public GlobalConst.HA_TrainModule Module { get; private set; }
    public int CurrentDifficulty { get; private set; }
    public int CurrentLevel { get; private set; }
    public VIWO_PuzzleLevelStars PuzzleLevelStars { get; private set; }
    public VIWO_ResultConstructorArgs(GlobalConst.HA_TrainModule module, int difficulty, int level, VIWO_PuzzleLevelStars stars)
    {
        Module = module; CurrentDifficulty = difficulty; CurrentLevel = level; PuzzleLevelStars = stars;
    }
}

public class VIWO_ResultFactory : TrainingResultFactory<HA_VIWO_Result, HA_VIWO_Param, VIWO_ResultConstructorArgs, GlobalConst.HA_TrainModule>
{
    public HA_VIWO_Result BuildResult(HA_Patient aPatient, HA_VIWO_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, VIWO_ResultConstructorArgs a)
    {
        return new HA_VIWO_Result(aPatient, aParam, dayEntry, entry, a.Module, a.CurrentDifficulty, a.CurrentLevel, a.PuzzleLevelStars);
    }
}

public class HA_VIWO_Result_Container : TrainingResultContainer<HA_VIWO_Result, HA_VIWO_Param, VIWO_ResultConstructorArgs, VIWO_ResultFactory,
    ObdaRo.VIWO, GlobalConst.HA_TrainModule, ObdaRo.VIWOTrainNameReturner, GlobalConst.HA_TrainModule>
{
}

// Stars per level of the five VIWO games (rows VIW0..VIW4), from "PuzzleLevelStars" of the continue data.
public class VIWO_PuzzleLevelStars
{
    /// <summary>
    /// One row per game, VIW0 to VIW4, with room for 20 levels each. Cells never set stay 0.
    /// </summary>
    public const int NUM_AREAS = 5;
    public const int MAX_LEVELS = 20;
    readonly int[,] data = new int[NUM_AREAS, MAX_LEVELS];

    public VIWO_PuzzleLevelStars() { }

    /// <summary>
    /// Reads only as far as both the JSON and the grid reach. Extra rows or levels are ignored,
    /// missing ones stay 0, and a null json leaves the grid at 0.
    /// </summary>
    public VIWO_PuzzleLevelStars(JsonData json)
    {
        for (int a = 0; a < NUM_AREAS && json != null && a < json.Count; a++)
            for (int l = 0; l < MAX_LEVELS && json[a] != null && l < json[a].Count; l++)
                data[a, l] = (int)json[a][l];
    }

    /// <summary>
    /// Out-of-range reads give 0 and out-of-range writes are dropped, so callers need no bounds
    /// checks.
    /// </summary>
    public int this[int area, int level]
    {
        get { return area >= 0 && area < NUM_AREAS && level >= 0 && level < MAX_LEVELS ? data[area, level] : 0; }
        set { if (area >= 0 && area < NUM_AREAS && level >= 0 && level < MAX_LEVELS) data[area, level] = value; }
    }

    /// <summary>
    /// Always writes the full 5×20 grid, including unset zeros, in the same nested-array shape the
    /// JSON constructor reads.
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int a = 0; a < NUM_AREAS; a++)
        {
            writer.WriteArrayStart();
            for (int l = 0; l < MAX_LEVELS; l++)
                writer.Write(data[a, l]);
            writer.WriteArrayEnd();
        }
        writer.WriteArrayEnd();
    }
}
