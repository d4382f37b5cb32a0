/*
 * Holds the chosen patient's VISP session: the param, the current level, the unlocked levels and
 * the results container. InitializeCurrentValues must run first: when loading is needed, it
 * fetches the param, game points and unlocked levels, and it resets the results and the level to
 * 0. CreateAndAppendResult then snapshots the level and unlocked levels into a new result.
 * SwitchDifficulies_SaveResult changes the level from that result's percentage and passes the
 * result on to KeepResult. HandleLogout clears this state and the word content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VISP (word lists, crossword): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VISPDataSaver : ModuleDataSaver<VISPDataSaver, HA_VISP_Param, HA_VISP_Result_Container>
{
    public HA_VISP_Param current_VISP_Param;
    public VISP_LevelAvailable levelAvailable = new VISP_LevelAvailable();
    public List<VISPTask> trainingTask;
    // index of the word the patient works on in the current round
    public int currentItemIndex = -1;

    public static int GetVISPNumLevels() { return VISPConst.Levels.Length; }

    public int NumLevels { get { return GetVISPNumLevels(); } }
    /// <summary>
    /// The clamp keeps an out-of-range level inside the table; with 5 levels, level 7 uses index 4
    /// and -1 uses index 0.
    /// </summary>
    public VISP_LevelDescription LevelDescription { get { return new VISP_LevelDescription(VISPConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

    protected override int CurrentTrainDuration { get { return current_VISP_Param != null ? current_VISP_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VISP_Param param = null;
            int points = 0;
            VISP_LevelAvailable loaded = null;
            // The callback only fills the locals; nulls are replaced by defaults below.
            yield return ObdaRo.VISP.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VISP_Param = param ?? new HA_VISP_Param(patient);
            levelAvailable = loaded ?? new VISP_LevelAvailable();
            results = new HA_VISP_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        // Covers the case where loading was skipped but no param exists yet.
        if (current_VISP_Param == null && patient != null)
            current_VISP_Param = new HA_VISP_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VISP_Param Param { get { return current_VISP_Param; } set { current_VISP_Param = value; } }
    protected override IEnumerator SaveParam(HA_VISP_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VISP(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VISP_Result_Container container, HA_VISP_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_VISP_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VISP_Param, new VISP_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISP_Result result)
    {
        // Runs the level change first, so the snapshot taken on the next line includes the level
        // this result opened.
        var kind = NextOrPreviousLevel(result.GetCorrectPercent(), NumLevels, () => levelAvailable[level] = true);
        result.SetLevelAvailableValues(levelAvailable);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        levelAvailable = new VISP_LevelAvailable();
        HandleLogoutContent();
    }

    partial void HandleLogoutContent();
}
