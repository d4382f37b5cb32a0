/*
 * Records the counts of one VISP level run and turns them into a correct percentage. It keeps its
 * own snapshot of the unlocked levels and exports counts and snapshot through a registered JSON
 * writer. VISP_ResultFactory builds it from a VISP_ResultConstructorArgs, which carries the level
 * and unlocked levels, so the generic result container can create it.
 */
using System;
using LitJson;

// One VISP level run (word lists / crossword): items, wrong words/letters/groups, unused letters.
public class HA_VISP_Result : TrainingResultBase<HA_VISP_Param, int>
{
    public int CurrentLevel { get; private set; }
    readonly VISP_LevelAvailable LevelAvailable;
    int numItems;
    int numWrongWords;
    int numWrongLetters;
    int numWrongGroupErrors;
    int numMissedGroupErrors;
    int numUnusedLetters;

    public HA_VISP_Result(HA_Patient aPatient, HA_VISP_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, int aCurrentLevel, VISP_LevelAvailable aLevelAvailable)
        : base(aPatient, aParam, dayEntry, entry)
    {
        CurrentLevel = aCurrentLevel;
        // Keeps its own instance instead of holding the caller's reference; a null argument leaves
        // the fresh default.
        LevelAvailable = new VISP_LevelAvailable();
        if (aLevelAvailable != null)
            LevelAvailable.SetAllValues(aLevelAvailable);
    }

    public int NumItems { get { return numItems; } set { Set(ref numItems, value); } }
    /// <summary>
    /// Sums the four error kinds; NumUnusedLetters and NumItems are not errors and are left out.
    /// </summary>
    public int NumErrors { get { return NumWrongGroupErrors + NumMissedGroupErrors + NumWrongLetters + NumWrongWords; } }
    public int NumWrongWords { get { return numWrongWords; } set { Set(ref numWrongWords, value); } }
    public int NumWrongLetters { get { return numWrongLetters; } set { Set(ref numWrongLetters, value); } }
    public int NumWrongGroupErrors { get { return numWrongGroupErrors; } set { Set(ref numWrongGroupErrors, value); } }
    public int NumMissedGroupErrors { get { return numMissedGroupErrors; } set { Set(ref numMissedGroupErrors, value); } }
    public int NumUnusedLetters { get { return numUnusedLetters; } set { Set(ref numUnusedLetters, value); } }

    // the levels opened by this result, taken after the level change it caused
    public void SetLevelAvailableValues(VISP_LevelAvailable other) { LevelAvailable.SetAllValues(other); }

    public override int GetLevel() { return CurrentLevel; }
    /// <summary>
    /// With 10 items and 3 errors this gives 100 - 30 = 70; with 5 items and 8 errors it clamps to
    /// 0. With no items it is 100 only when there were no errors, else 0.
    /// </summary>
    public override float GetCorrectPercent() { return NumItems > 0 ? Math.Max(0f, 100f - 100f * NumErrors / NumItems) : (NumErrors == 0 ? 100f : 0f); }

    static HA_VISP_Result()
    {
        RegisterJson<HA_VISP_Result>((r, w) =>
        {
            // NumErrors is computed, so writing it only exports the sum; it has no backing field
            // to read back into.
            WriteInts(w, ("NumItems", r.NumItems), ("NumErrors", r.NumErrors), ("NumWrongWords", r.NumWrongWords),
                ("NumWrongLetters", r.NumWrongLetters), ("NumWrongGroupErrors", r.NumWrongGroupErrors), ("NumMissedGroupErrors", r.NumMissedGroupErrors),
                ("NumUnusedLetters", r.NumUnusedLetters));
            // The unlocked levels follow the ints as a nested JSON value.
            w.WritePropertyName("LevelAvailable"); r.LevelAvailable.ToJson(w);
        });
    }
}

/// <summary>
/// Bundles both extra constructor values, because the factory's BuildResult takes a single
/// arguments object.
/// </summary>
public class VISP_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VISP_LevelAvailable LevelAvailable { get; private set; }
    public VISP_ResultConstructorArgs(int _CurrentLevel, VISP_LevelAvailable _LevelAvailable) { CurrentLevel = _CurrentLevel; LevelAvailable = _LevelAvailable; }
}

public class VISP_ResultFactory : TrainingResultFactory<HA_VISP_Result, HA_VISP_Param, VISP_ResultConstructorArgs, int>
{
    public HA_VISP_Result BuildResult(HA_Patient aPatient, HA_VISP_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, VISP_ResultConstructorArgs a)
    {
        return new HA_VISP_Result(aPatient, aParam, dayEntry, entry, a.CurrentLevel, a.LevelAvailable);
    }
}

public class HA_VISP_Result_Container : TrainingResultContainer<HA_VISP_Result, HA_VISP_Param, VISP_ResultConstructorArgs, VISP_ResultFactory,
    ObdaRo.VISP, int, ObdaRo.VISPTrainNameReturner, int>
{
}
