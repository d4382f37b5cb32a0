/*
 * Keeps the chosen patient's VIAT param, current level, unlocked levels, points and session
 * results. InitializeCurrentValues loads param, points and unlocked levels once and starts at
 * level 0. Each task then calls CreateAndAppendResult and, when it is done,
 * SwitchDifficulies_SaveResult, which moves the level and keeps the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIAT (attention, running items): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIATDataSaver : ModuleDataSaver<VIATDataSaver, HA_VIAT_Param, HA_VIAT_Result_Container>
{
    public HA_VIAT_Param current_VIAT_Param;
    public VIAT_LevelAvailable levelAvailable = new VIAT_LevelAvailable();
    public VIATTask trainingTask;
    // distance an item runs per frame; set by the training scene from speed and level
    public float itemMoveDistancePerFrame;

    public int NumLevels { get { return VIATConst.Levels.Length; } }
    /// <summary>
    /// The level is clamped, so an out-of-range level still reads the first or last entry of
    /// VIATConst.Levels.
    /// </summary>
    public VIAT_LevelDescription LevelDescription { get { return new VIAT_LevelDescription(VIATConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

    protected override int CurrentTrainDuration { get { return current_VIAT_Param != null ? current_VIAT_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VIAT_Param param = null;
            int points = 0;
            VIAT_LevelAvailable loaded = null;
            yield return ObdaRo.VIAT.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VIAT_Param = param ?? new HA_VIAT_Param(patient);
            levelAvailable = loaded ?? new VIAT_LevelAvailable();
            results = new HA_VIAT_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        if (current_VIAT_Param == null && patient != null)
            current_VIAT_Param = new HA_VIAT_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VIAT_Param Param { get { return current_VIAT_Param; } set { current_VIAT_Param = value; } }
    protected override IEnumerator SaveParam(HA_VIAT_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VIAT(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VIAT_Result_Container container, HA_VIAT_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_VIAT_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIAT_Param, new VIAT_ResultConstructorArgs(level, levelAvailable));
    }

    // errors up to the level's level-up percent open and go to the next level, more than its level-down percent go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIAT_Result result)
    {
        var ld = LevelDescription;
        // Example: with a level-up percent of 10 and a level-down percent of 30, 8 % errors count
        // as up, 35 % as down and 20 % as neither; the lambda marks whichever level is current
        // when it runs.
        var kind = NextOrPreviousLevel(result.ErrorPercent <= ld.levelUpPercent, result.ErrorPercent > ld.levelDownPercent, NumLevels, () => levelAvailable[level] = true);
        // The result records the unlocked levels as they are after the change.
        result.SetLevelAvailableValues(levelAvailable);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        levelAvailable = new VIAT_LevelAvailable();
    }
}
