using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIAT (attention, running items): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIATDataSaver : ModuleDataSaver<VIATDataSaver>
{
    public HA_VIAT_Param current_VIAT_Param;
    public VIAT_LevelAvailable levelAvailable = new VIAT_LevelAvailable();
    public VIATTask trainingTask;
    // distance an item runs per frame; set by the training scene from speed and level
    public float itemMoveDistancePerFrame;
    HA_VIAT_Result_Container results = new HA_VIAT_Result_Container();

    public int NumLevels { get { return VIATConst.Levels.Length; } }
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

    public void UpdateCurrentParam(HA_VIAT_Param newParam) { current_VIAT_Param = newParam; }

    public void SaveParamsToDatabase(HA_VIAT_Param newParam)
    {
        current_VIAT_Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    IEnumerator SaveParam(HA_VIAT_Param param, bool markActive = false)
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (param.NeedsSaving())
            yield return new ObdaRo.VIAT().SaveParam(param, 0, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return new ObdaRo.VIAT().MarkParamAsActive(CurrentUser, param, 0, () => { });
    }

    public HA_VIAT_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIAT_Param, new VIAT_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIAT_Result result)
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
        yield return SaveParam(current_VIAT_Param);
        yield return results.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new HA_VIAT_Result_Container();
        ResetSessionStart();
        StartCoroutine(SaveOld(old));
    }

    IEnumerator SaveOld(HA_VIAT_Result_Container old)
    {
        yield return SaveParam(current_VIAT_Param);
        yield return old.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VIAT_Param = null;
        levelAvailable = new VIAT_LevelAvailable();
        results = new HA_VIAT_Result_Container();
    }
}
