/*
 * Holds the chosen patient's VIME param, level and unlocked levels on the shared module data
 * saver. InitializeCurrentValues loads the continue data when the patient changes.
 * CreateAndAppendResult opens a result at the current level. SwitchDifficulies_SaveResult counts
 * the result's errors, moves the level, copies the unlocked levels into the result, and adds its
 * points and sends it through KeepResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIME (memory cards): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIMEDataSaver : ModuleDataSaver<VIMEDataSaver, HA_VIME_Param, HA_VIME_Result_Container>
{
    public HA_VIME_Param current_VIME_Param;
    public VIME_LevelAvailable levelAvailable = new VIME_LevelAvailable();
    // card state shared by the VIME scene and its card scripts
    public bool cardIsRotating;
    public bool cardIsInEvaluation;
    public DateTime lastActionTime = DateTime.Now;

    public int NumLevels { get { return VIMEConst.Levels.Length; } }
    /// <summary>
    /// Clamps the level only for reading, so a level outside the table reads the nearest end.
    /// </summary>
    public VIME_LevelDescription LevelDescription { get { return new VIME_LevelDescription(VIMEConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

    protected override int CurrentTrainDuration { get { return current_VIME_Param != null ? current_VIME_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        // Only a new patient triggers the reload; there is no module check as in APHA.
        if (NeedsLoading())
        {
            HA_VIME_Param param = null;
            int points = 0;
            VIME_LevelAvailable loaded = null;
            yield return ObdaRo.VIME.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VIME_Param = param ?? new HA_VIME_Param(patient);
            levelAvailable = loaded ?? new VIME_LevelAvailable();
            results = new HA_VIME_Result_Container();
            // The level always restarts at 0 after a load; the continue data gives only param,
            // points and unlocked levels.
            level = 0;
            MarkLoaded(points);
        }
        if (current_VIME_Param == null && patient != null)
            current_VIME_Param = new HA_VIME_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VIME_Param Param { get { return current_VIME_Param; } set { current_VIME_Param = value; } }
    protected override IEnumerator SaveParam(HA_VIME_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VIME(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_VIME_Result_Container container, HA_VIME_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_VIME_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIME_Param, new VIME_ResultConstructorArgs(level, levelAvailable));
    }

    // errors up to the level's levelUpErrors open and go to the next level, levelDownErrors or more go back one level (< 0: never)
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIME_Result result)
    {
        var ld = LevelDescription;
        // These are the same three error kinds GetCorrectPercent uses.
        int errors = result.NumErrorsPlaceholder + result.NumErrorsCategoryMatch + result.NumErrorsSecondChoice;
        // With levelUpErrors 2 and levelDownErrors 5, 0 to 2 errors go up, 3 or 4 stay and 5 or
        // more go down; a negative limit turns that direction off. Up is checked first and wins if
        // both hold.
        var kind = NextOrPreviousLevel(ld.levelUpErrors >= 0 && errors <= ld.levelUpErrors, ld.levelDownErrors >= 0 && errors >= ld.levelDownErrors,
            NumLevels, () => levelAvailable[level] = true);
        // Copied after the change, so a result that opened a level carries it as open.
        result.SetLevelAvailableValues(levelAvailable);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        levelAvailable = new VIME_LevelAvailable();
        // The card flags are reset too, so a new login does not start with a card marked as
        // rotating or in evaluation.
        cardIsRotating = cardIsInEvaluation = false;
    }
}
