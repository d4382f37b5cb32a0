/*
 * Keeps one patient's VIPL state between scenes: the parameter set, the current level, a per-level
 * counter of good runs and the session's results. InitializeCurrentValues fetches that state from
 * the server once per patient and falls back to fresh defaults for anything the server does not
 * return. CreateAndAppendResult then starts a result at the current level.
 * SwitchDifficulies_SaveResult scores that result, moves the level and hands it to KeepResult.
 * Saving the param and any unsaved results goes through the three overrides that the generic base
 * class calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIPL (planning a day): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIPLDataSaver : ModuleDataSaver<VIPLDataSaver, HA_VIPL_Param, HA_VIPL_Result_Container>
{
    public HA_VIPL_Param current_VIPL_Param;
    public VIPL_FinishedLevel finishedLevel = new VIPL_FinishedLevel();

    /// <summary>
    /// Without a param this gives the full level count; the smaller count applies only when a param
    /// exists and has no memory component.
    /// </summary>
    public int NumLevels { get { return (current_VIPL_Param != null && !current_VIPL_Param.WithMemoryComponent ? VIPLConst.NUM_RESULT_LEVELS_WITHOUT_MEMORY : VIPLConst.NUM_RESULT_LEVELS); } }
    /// <summary>
    /// The clamp keeps the index valid, so a level of -1 reads the first table entry. A new
    /// description is built on every read.
    /// </summary>
    public VIPL_LevelDescription LevelDescription { get { return new VIPL_LevelDescription(VIPLConst.Levels[Mathf.Clamp(level, 0, VIPLConst.Levels.Length - 1)]); } }

    protected override int CurrentTrainDuration { get { return current_VIPL_Param != null ? current_VIPL_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VIPL_Param param = null;
            int points = 0;
            VIPL_FinishedLevel loaded = null;
            // The callback only fills the locals. The fields are assigned after the yield, so a
            // null answer from the server falls back to defaults below.
            yield return ObdaRo.VIPL.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VIPL_Param = param ?? new HA_VIPL_Param(patient);
            finishedLevel = loaded ?? new VIPL_FinishedLevel();
            results = new HA_VIPL_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        // This also covers a call that needed no loading but found no param yet. With no patient,
        // the param stays null.
        if (current_VIPL_Param == null && patient != null)
            current_VIPL_Param = new HA_VIPL_Param(patient);
        // onLoaded runs on every path, whether or not anything was loaded.
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VIPL_Param Param { get { return current_VIPL_Param; } set { current_VIPL_Param = value; } }
    protected override IEnumerator SaveParam(HA_VIPL_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VIPL(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VIPL_Result_Container container, HA_VIPL_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_VIPL_Result CreateAndAppendResult()
    {
        // The session start is noted before the result is made. The result is built from the
        // current level and the finishedLevel counters.
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIPL_Param, new VIPL_ResultConstructorArgs(level, finishedLevel));
    }

    // good runs count on their level; the level's repeats of them open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIPL_Result result)
    {
        // A negative counter counts as 0, so -1 becomes 1. For example, with
        // repeatsUntilLevelChange 3 and a counter at 2, a good run makes 3 and asks for the next
        // level. A score below CORRECT_PERCENT_STAR_DOWN asks for the previous level. The callback
        // given to NextOrPreviousLevel lifts a negative counter back to 0.
        float percent = result.GetCorrectPercent();
        if (percent >= CORRECT_PERCENT_STAR_UP)
            finishedLevel[level] = Math.Max(finishedLevel[level], 0) + 1;
        var kind = NextOrPreviousLevel(percent >= CORRECT_PERCENT_STAR_UP && finishedLevel[level] >= LevelDescription.repeatsUntilLevelChange,
            percent < CORRECT_PERCENT_STAR_DOWN, NumLevels, () => { if (finishedLevel[level] < 0) finishedLevel[level] = 0; });
        // The counters are copied into the result only after NextOrPreviousLevel, so the result
        // carries any reset made by the callback.
        result.SetFinishedLevelValues(finishedLevel);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        // Counters are cleared after the base logout so the next patient starts with none.
        finishedLevel = new VIPL_FinishedLevel();
    }
}
