/*
 * Records one VIME level run: the level, the card counters the scene sets through Set, and the
 * levels unlocked, which are serialised with the result. GetCorrectPercent turns the error count
 * into a share of the deck. The factory builds results from a VIME_ResultConstructorArgs bundle.
 */
using System;
using LitJson;

// One VIME level run (memory cards): cards, turns and the errors per kind.
public class HA_VIME_Result : TrainingResultBase<HA_VIME_Param, int>
{
    public int CurrentLevel { get; private set; }
    /// <summary>
    /// A separate copy: the constructor fills a new instance, so later changes to the saver's
    /// levelAvailable reach it only through SetLevelAvailableValues. With a null argument only
    /// level 0 is open.
    /// </summary>
    readonly VIME_LevelAvailable LevelAvailable;
    int numCardsOnDeck;
    int numRotates;
    int numErrorsPlaceholder;
    int numErrorsCategoryMatch;
    int numSecondChoices;
    int numErrorsSecondChoice;

    public HA_VIME_Result(HA_Patient aPatient, HA_VIME_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, int aCurrentLevel, VIME_LevelAvailable aLevelAvailable)
        : base(aPatient, aParam, dayEntry, entry)
    {
        CurrentLevel = aCurrentLevel;
        LevelAvailable = new VIME_LevelAvailable();
        if (aLevelAvailable != null)
            LevelAvailable.SetAllValues(aLevelAvailable);
    }

    public int NumCardsOnDeck { get { return numCardsOnDeck; } set { Set(ref numCardsOnDeck, value); } }
    public int NumRotates { get { return numRotates; } set { Set(ref numRotates, value); } }
    public int NumErrorsPlaceholder { get { return numErrorsPlaceholder; } set { Set(ref numErrorsPlaceholder, value); } }
    public int NumErrorsCategoryMatch { get { return numErrorsCategoryMatch; } set { Set(ref numErrorsCategoryMatch, value); } }
    public int NumSecondChoices { get { return numSecondChoices; } set { Set(ref numSecondChoices, value); } }
    public int NumErrorsSecondChoice { get { return numErrorsSecondChoice; } set { Set(ref numErrorsSecondChoice, value); } }

    // the levels opened by this result, taken after the level change it caused
    public void SetLevelAvailableValues(VIME_LevelAvailable other) { LevelAvailable.SetAllValues(other); }

    public override int GetLevel() { return CurrentLevel; }
    /// <summary>
    /// The three error kinds together are subtracted as a share of the deck. With 20 cards and 3 +
    /// 2 + 1 = 6 errors it gives 100 - 30 = 70; 25 errors would give -25, clamped to 0. An empty
    /// deck gives 0.
    /// </summary>
    public override float GetCorrectPercent() { return NumCardsOnDeck > 0 ? Math.Max(0f, 100f - 100f * (NumErrorsPlaceholder + NumErrorsCategoryMatch + NumErrorsSecondChoice) / NumCardsOnDeck) : 0f; }

    static HA_VIME_Result()
    {
        RegisterJson<HA_VIME_Result>((r, w) =>
        {
            WriteInts(w, ("NumCardsOnDeck", r.NumCardsOnDeck), ("NumRotates", r.NumRotates), ("NumErrorsPlaceholder", r.NumErrorsPlaceholder),
                ("NumErrorsCategoryMatch", r.NumErrorsCategoryMatch), ("NumSecondChoices", r.NumSecondChoices), ("NumErrorsSecondChoice", r.NumErrorsSecondChoice));
            // The unlocked levels are written as a JSON array of booleans, one per level slot.
            w.WritePropertyName("LevelAvailable"); r.LevelAvailable.ToJson(w);
        });
    }
}

public class VIME_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VIME_LevelAvailable LevelAvailable { get; private set; }
    public VIME_ResultConstructorArgs(int _CurrentLevel, VIME_LevelAvailable _LevelAvailable) { CurrentLevel = _CurrentLevel; LevelAvailable = _LevelAvailable; }
}

public class VIME_ResultFactory : TrainingResultFactory<HA_VIME_Result, HA_VIME_Param, VIME_ResultConstructorArgs, int>
{
    public HA_VIME_Result BuildResult(HA_Patient aPatient, HA_VIME_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, VIME_ResultConstructorArgs a)
    {
        return new HA_VIME_Result(aPatient, aParam, dayEntry, entry, a.CurrentLevel, a.LevelAvailable);
    }
}

public class HA_VIME_Result_Container : TrainingResultContainer<HA_VIME_Result, HA_VIME_Param, VIME_ResultConstructorArgs, VIME_ResultFactory,
    ObdaRo.VIME, int, ObdaRo.VIMETrainNameReturner, int>
{
}
