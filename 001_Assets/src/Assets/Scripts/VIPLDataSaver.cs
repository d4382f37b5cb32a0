using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VIPL (planning a day): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VIPLDataSaver : ModuleDataSaver<VIPLDataSaver>
{
    public HA_VIPL_Param current_VIPL_Param;
    public VIPL_FinishedLevel finishedLevel = new VIPL_FinishedLevel();
    HA_VIPL_Result_Container results = new HA_VIPL_Result_Container();

    public int NumLevels { get { return (current_VIPL_Param != null && !current_VIPL_Param.WithMemoryComponent ? VIPLConst.NUM_RESULT_LEVELS_WITHOUT_MEMORY : VIPLConst.NUM_RESULT_LEVELS); } }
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
            yield return ObdaRo.VIPL.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VIPL_Param = param ?? new HA_VIPL_Param(patient);
            finishedLevel = loaded ?? new VIPL_FinishedLevel();
            results = new HA_VIPL_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        if (current_VIPL_Param == null && patient != null)
            current_VIPL_Param = new HA_VIPL_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    public void UpdateCurrentParam(HA_VIPL_Param newParam) { current_VIPL_Param = newParam; }

    public void SaveParamsToDatabase(HA_VIPL_Param newParam)
    {
        current_VIPL_Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    IEnumerator SaveParam(HA_VIPL_Param param, bool markActive = false)
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (param.NeedsSaving())
            yield return new ObdaRo.VIPL().SaveParam(param, 0, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return new ObdaRo.VIPL().MarkParamAsActive(CurrentUser, param, 0, () => { });
    }

    public HA_VIPL_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VIPL_Param, new VIPL_ResultConstructorArgs(level, finishedLevel));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VIPL_Result result)
    {
        float percent = result.GetCorrectPercent();
        HA_LevelChangeKind kind = HA_LevelChangeKind.lckStay;
        if (percent >= CORRECT_PERCENT_STAR_UP)
        {
            if (level < NumLevels - 1)
            {
                level++;
                if (finishedLevel[level] < 0) finishedLevel[level] = 0;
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
        result.SetFinishedLevelValues(finishedLevel);
        GamePoints += result.GamePoints;
        if (kind != HA_LevelChangeKind.lckStay)
            lastTimeOfLevelChange = DateTime.Now;
        StartCoroutine(SaveResults());
        return kind;
    }

    public IEnumerator SaveResults()
    {
        yield return SaveParam(current_VIPL_Param);
        yield return results.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new HA_VIPL_Result_Container();
        ResetSessionStart();
        StartCoroutine(SaveOld(old));
    }

    IEnumerator SaveOld(HA_VIPL_Result_Container old)
    {
        yield return SaveParam(current_VIPL_Param);
        yield return old.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VIPL_Param = null;
        finishedLevel = new VIPL_FinishedLevel();
        results = new HA_VIPL_Result_Container();
    }
}
