using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIME (memory cards): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIMEDataSaver : ModuleDataSaver<VIMEDataSaver>
{
    public HA_VIME_Param current_VIME_Param;
    public VIME_LevelAvailable levelAvailable = new VIME_LevelAvailable();
    // card state shared by the VIME scene and its card scripts
    public bool cardIsRotating;
    public bool cardIsInEvaluation;
    public DateTime lastActionTime = DateTime.Now;
    HA_VIME_Result_Container results = new HA_VIME_Result_Container();

    public int NumLevels { get { return VIMEConst.Levels.Length; } }
    public VIME_LevelDescription LevelDescription { get { return new VIME_LevelDescription(VIMEConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

    protected override int CurrentTrainDuration { get { return current_VIME_Param != null ? current_VIME_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        if (NeedsLoading())
        {
            HA_VIME_Param param = null;
            int points = 0;
            VIME_LevelAvailable loaded = null;
            yield return ObdaRo.VIME.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VIME_Param = param ?? new HA_VIME_Param(patient);
            levelAvailable = loaded ?? new VIME_LevelAvailable();
            results = new HA_VIME_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        if (current_VIME_Param == null && patient != null)
            current_VIME_Param = new HA_VIME_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    public void UpdateCurrentParam(HA_VIME_Param newParam) { current_VIME_Param = newParam; }

    public void SaveParamsToDatabase(HA_VIME_Param newParam)
    {
        current_VIME_Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    IEnumerator SaveParam(HA_VIME_Param param, bool markActive = false)
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (param.NeedsSaving())
            yield return new ObdaRo.VIME().SaveParam(param, 0, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return new ObdaRo.VIME().MarkParamAsActive(CurrentUser, param, 0, () => { });
    }

    public HA_VIME_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIME_Param, new VIME_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIME_Result result)
    {
        float percent = result.GetCorrectPercent();
        HA_LevelChangeKind kind = HA_LevelChangeKind.lckStay;
        if (percent >= CORRECT_PERCENT_STAR_UP)
        {
            if (level < NumLevels - 1)
            {
                level++;
                levelAvailable[level] = true;
                kind = HA_LevelChangeKind.lckDiffUp;
            }
            else
                kind = HA_LevelChangeKind.lckMaxReached;
        }
        else if (percent < CORRECT_PERCENT_STAR_DOWN)
        {
            if (level > 0)
            {
                level--;
                kind = HA_LevelChangeKind.lckDiffDown;
            }
            else
                kind = HA_LevelChangeKind.lckMinReached;
        }
        result.SetLevelAvailableValues(levelAvailable);
        GamePoints += result.GamePoints;
        if (kind != HA_LevelChangeKind.lckStay)
            lastTimeOfLevelChange = DateTime.Now;
        StartCoroutine(SaveResults());
        return kind;
    }

    public IEnumerator SaveResults()
    {
        yield return SaveParam(current_VIME_Param);
        yield return results.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new HA_VIME_Result_Container();
        ResetSessionStart();
        StartCoroutine(SaveOld(old));
    }

    IEnumerator SaveOld(HA_VIME_Result_Container old)
    {
        yield return SaveParam(current_VIME_Param);
        yield return old.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VIME_Param = null;
        levelAvailable = new VIME_LevelAvailable();
        results = new HA_VIME_Result_Container();
        cardIsRotating = cardIsInEvaluation = false;
    }
}
