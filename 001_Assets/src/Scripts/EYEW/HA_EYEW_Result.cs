/*
 * Records the outcome of one EYEW scene: its difficulty, the seed the scene was generated from,
 * and counters of questions seen and answered, each also kept for questions with sound. The scene
 * writes the counters and the actions per minute, and the base class reads level, correct
 * percentage and whether to save through the overrides. Results are built by the factory from an
 * args object carrying difficulty and seed, and the container counts the results that saw at least
 * one question.
 */
using System;
using LitJson;

// One EYEW scene with its questions: difficulty, random seed of the scene, answer counts.
public class HA_EYEW_Result : TrainingResultBase<HA_EYEW_Param, int>
{
    int currentDifficulty;
    public int RandSeed { get; private set; }
    float activityPerMinute;
    public int NumQuestionsSeen, NumQuestionsWithSoundSeen, NumCorrectAnswers, NumCorrectAnswersWithSound,
        NumAnswersDontKnow, NumAnswersDontKnowWithSound;

    public HA_EYEW_Result(HA_Patient aPatient, HA_EYEW_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, int aDifficulty, int aRandSeed)
        : base(aPatient, aParam, dayEntry, entry)
    {
        currentDifficulty = aDifficulty;
        RandSeed = aRandSeed;
    }

    public int CurrentDifficulty { get { return currentDifficulty; } set { Set(ref currentDifficulty, value); } }
    // the EYEW scene assigns the actions per minute directly
    public new float activity { get { return activityPerMinute; } set { Set(ref activityPerMinute, value); Activity = value; } }

    /// <summary>
    /// Rounded to the nearest whole percent: 7 correct of 9 seen gives 77.8, reported as 78. With
    /// no questions seen it returns 0 rather than dividing by zero.
    /// </summary>
    public int CorrectPercent { get { return NumQuestionsSeen > 0 ? (int)Math.Round(100.0 * NumCorrectAnswers / NumQuestionsSeen) : 0; } }
    public override int GetLevel() { return currentDifficulty; }
    public override float GetCorrectPercent() { return CorrectPercent; }
    /// <summary>
    /// A result is stored only after at least one question was seen, and then only if its data
    /// changed or it has no result ID yet.
    /// </summary>
    public override bool NeedsSaving() { return NumQuestionsSeen > 0 && (DataSetChanged || ResultID.IsUnset()); }
    public override int GetSessionLevel() { return currentDifficulty; }

    static HA_EYEW_Result()
    {
        RegisterJson<HA_EYEW_Result>((r, w) =>
        {
            WriteInts(w, ("CurrentDifficulty", r.currentDifficulty), ("RandSeed", r.RandSeed), ("NumQuestionsSeen", r.NumQuestionsSeen),
                ("NumQuestionsWithSoundSeen", r.NumQuestionsWithSoundSeen), ("NumCorrectAnswers", r.NumCorrectAnswers), ("NumCorrectAnswersWithSound", r.NumCorrectAnswersWithSound),
                ("NumAnswersDontKnow", r.NumAnswersDontKnow), ("NumAnswersDontKnowWithSound", r.NumAnswersDontKnowWithSound));
        });
    }
}

public class EYEW_ResultConstructorArgs
{
    public int CurrentDifficulty { get; private set; }
    public int RandSeed { get; private set; }
    public EYEW_ResultConstructorArgs(int difficulty, int randSeed) { CurrentDifficulty = difficulty; RandSeed = randSeed; }
}

public class EYEW_ResultFactory : TrainingResultFactory<HA_EYEW_Result, HA_EYEW_Param, EYEW_ResultConstructorArgs, int>
{
    public HA_EYEW_Result BuildResult(HA_Patient aPatient, HA_EYEW_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, EYEW_ResultConstructorArgs a)
    {
        return new HA_EYEW_Result(aPatient, aParam, dayEntry, entry, a.CurrentDifficulty, a.RandSeed);
    }
}

public class HA_EYEW_Result_Container : TrainingResultContainer<HA_EYEW_Result, HA_EYEW_Param, EYEW_ResultConstructorArgs, EYEW_ResultFactory,
    ObdaRo.EYEW, int, ObdaRo.EYEWTrainNameReturner, int>
{
    /// <summary>
    /// Uses the same questions-seen condition that NeedsSaving starts with.
    /// </summary>
    public int NumWithQuestionsSeen() { return Results.FindAll(r => r.NumQuestionsSeen > 0).Count; }
}
