/*
 * Keeps the VISA state of the current patient and links it to the shared ModuleDataSaver flow.
 * When NeedsLoading says so, InitializeCurrentValues loads the param, game points and unlocked
 * levels from the server, falls back to fresh objects, and resets the results and the level to 0.
 * CreateAndAppendResult builds each result from that param, level and levelAvailable. After a run,
 * SwitchDifficulies_SaveResult moves the level by the correct percentage, stores the unlocked
 * levels in the result and hands it to KeepResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VISA (city map): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VISADataSaver : ModuleDataSaver<VISADataSaver, HA_VISA_Param, HA_VISA_Result_Container>
{
    public HA_VISA_Param current_VISA_Param;
    public VISA_LevelAvailable levelAvailable = new VISA_LevelAvailable();
    // no pre-calculated maps are shipped: seed 0 and 0 steps let VISATask build and measure a new map
    public VISAPreCalcTriple GetPreCalcLevel(int aLevel, int idx)
    {
        // idx is ignored, so every call for a level returns the same triple.
        return new VISAPreCalcTriple { level = aLevel, randSeed = 0, minSteps = 0 };
    }

    public Sprite GetSightSprite(int sightIdx)
    {
        // Resources.Load returns null when no sprite exists at that path.
        return Resources.Load<Sprite>("VISA/Sights/Sight" + sightIdx);
    }

    public int NumLevels { get { return VISAConst.Levels.Length; } }
    /// <summary>
    /// The level is clamped, so an out-of-range level uses the nearest end of VISAConst.Levels.
    /// </summary>
    public VISA_LevelDescription LevelDescription { get { return new VISA_LevelDescription(VISAConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

    /// <summary>
    /// Gives 0 when there is no param yet.
    /// </summary>
    protected override int CurrentTrainDuration { get { return current_VISA_Param != null ? current_VISA_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VISA_Param param = null;
            int points = 0;
            VISA_LevelAvailable loaded = null;
            // If the server sends no param or no level data, the variables stay null, and the
            // fresh defaults below are used.
            yield return ObdaRo.VISA.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VISA_Param = param ?? new HA_VISA_Param(patient);
            levelAvailable = loaded ?? new VISA_LevelAvailable();
            results = new HA_VISA_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        // This also runs when nothing was loaded, so a param exists whenever there is a patient.
        // onLoaded runs in every case.
        if (current_VISA_Param == null && patient != null)
            current_VISA_Param = new HA_VISA_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VISA_Param Param { get { return current_VISA_Param; } set { current_VISA_Param = value; } }
    protected override IEnumerator SaveParam(HA_VISA_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VISA(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VISA_Result_Container container, HA_VISA_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_VISA_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VISA_Param, new VISA_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISA_Result result)
    {
        // The lambda sets levelAvailable at the value of level when NextOrPreviousLevel calls it.
        // The result takes the unlocked levels only afterwards, so any newly opened level is
        // included.
        var kind = NextOrPreviousLevel(result.GetCorrectPercent(), NumLevels, () => levelAvailable[level] = true);
        result.SetLevelAvailableValues(levelAvailable);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        // Clears the unlocked levels, so the next patient starts with fresh ones.
        levelAvailable = new VISA_LevelAvailable();
    }
}
