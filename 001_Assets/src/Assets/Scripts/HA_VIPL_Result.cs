/*
 * Records one VIPL trial: the trial number, the dates to place, and three error counts, along with
 * the level and the finished-level state it was created with. A factory builds it from
 * VIPL_ResultConstructorArgs, and the container types tie it to ObdaRo.VIPL for saving. The
 * percentage correct is derived from errors per date, and a static exporter writes the counts and
 * the finished levels to JSON.
 */
using System;
using LitJson;

// One VIPL trial (plan a day): dates to place and wrong time/duration/connection errors.
public class HA_VIPL_Result : TrainingResultBase<HA_VIPL_Param, int>
{
    public int CurrentLevel { get; private set; }
    readonly VIPL_FinishedLevel FinishedLevel;
    int trialNo;
    int numDates;
    int numWrongTimeErrors;
    int numWrongDurationErrors;
    int numWrongConnectionErrors;

    /// <summary>
    /// A fresh VIPL_FinishedLevel is always created. A null aFinishedLevel leaves it as new;
    /// otherwise its values are taken over with SetAllValues.
    /// </summary>
    public HA_VIPL_Result(HA_Patient aPatient, HA_VIPL_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, int aCurrentLevel, VIPL_FinishedLevel aFinishedLevel)
        : base(aPatient, aParam, dayEntry, entry)
    {
        CurrentLevel = aCurrentLevel;
        FinishedLevel = new VIPL_FinishedLevel();
        if (aFinishedLevel != null)
            FinishedLevel.SetAllValues(aFinishedLevel);
    }

    public int TrialNo { get { return trialNo; } set { Set(ref trialNo, value); } }
    public int NumDates { get { return numDates; } set { Set(ref numDates, value); } }
    // every wrong time, duration and connection counts as an error of the trial
    public int NumErrors { get { return numWrongTimeErrors + numWrongDurationErrors + numWrongConnectionErrors; } }
    public int NumWrongTimeErrors { get { return numWrongTimeErrors; } set { Set(ref numWrongTimeErrors, value); } }
    public int NumWrongDurationErrors { get { return numWrongDurationErrors; } set { Set(ref numWrongDurationErrors, value); } }
    public int NumWrongConnectionErrors { get { return numWrongConnectionErrors; } set { Set(ref numWrongConnectionErrors, value); } }

    // the levels finished by this result, taken after the level change it caused
    public void SetFinishedLevelValues(VIPL_FinishedLevel other) { FinishedLevel.SetAllValues(other); }

    public override int GetLevel() { return CurrentLevel; }
    /// <summary>
    /// One error costs one date's share of 100: 4 dates with 1 error give 75, and more errors than
    /// dates give 0. Without dates, the result is 100 only when there are no errors.
    /// </summary>
    public override float GetCorrectPercent() { return NumDates > 0 ? Math.Max(0f, 100f - 100f * NumErrors / NumDates) : (NumErrors == 0 ? 100f : 0f); }

    static HA_VIPL_Result()
    {
        RegisterJson<HA_VIPL_Result>((r, w) =>
        {
            // NumErrors is written as the computed sum of the three counts, not as a stored field.
            WriteInts(w, ("TrialNo", r.TrialNo), ("NumDates", r.NumDates), ("NumErrors", r.NumErrors),
                ("NumWrongTimeErrors", r.NumWrongTimeErrors), ("NumWrongDurationErrors", r.NumWrongDurationErrors), ("NumWrongConnectionErrors", r.NumWrongConnectionErrors));
            w.WritePropertyName("FinishedLevel"); r.FinishedLevel.ToJson(w);
        });
    }
}

public class VIPL_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VIPL_FinishedLevel FinishedLevel { get; private set; }
    public VIPL_ResultConstructorArgs(int _CurrentLevel, VIPL_FinishedLevel _FinishedLevel) { CurrentLevel = _CurrentLevel; FinishedLevel = _FinishedLevel; }
}

public class VIPL_ResultFactory : TrainingResultFactory<HA_VIPL_Result, HA_VIPL_Param, VIPL_ResultConstructorArgs, int>
{
    public HA_VIPL_Result BuildResult(HA_Patient aPatient, HA_VIPL_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, VIPL_ResultConstructorArgs a)
    {
        // Unpacks the args; a null FinishedLevel there is handled by the constructor.
        return new HA_VIPL_Result(aPatient, aParam, dayEntry, entry, a.CurrentLevel, a.FinishedLevel);
    }
}

public class HA_VIPL_Result_Container : TrainingResultContainer<HA_VIPL_Result, HA_VIPL_Param, VIPL_ResultConstructorArgs, VIPL_ResultFactory,
    ObdaRo.VIPL, int, ObdaRo.VIPLTrainNameReturner, int>
{
}
