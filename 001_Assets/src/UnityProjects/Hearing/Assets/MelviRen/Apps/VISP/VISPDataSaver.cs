using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VISP (word lists, crossword): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VISPDataSaver : ModuleDataSaver<VISPDataSaver>
{
    public HA_VISP_Param current_VISP_Param;
    public VISP_LevelAvailable levelAvailable = new VISP_LevelAvailable();
    public List<VISPTask> trainingTask;
    // index of the word the patient works on in the current round
    public int currentItemIndex = -1;

    public static int GetVISPNumLevels() { return VISPConst.Levels.Length; }
    HA_VISP_Result_Container results = new HA_VISP_Result_Container();

    public int NumLevels { get { return GetVISPNumLevels(); } }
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
            yield return ObdaRo.VISP.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VISP_Param = param ?? new HA_VISP_Param(patient);
            levelAvailable = loaded ?? new VISP_LevelAvailable();
            results = new HA_VISP_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        if (current_VISP_Param == null && patient != null)
            current_VISP_Param = new HA_VISP_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    public void UpdateCurrentParam(HA_VISP_Param newParam) { current_VISP_Param = newParam; }

    public void SaveParamsToDatabase(HA_VISP_Param newParam)
    {
        current_VISP_Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    IEnumerator SaveParam(HA_VISP_Param param, bool markActive = false)
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (param.NeedsSaving())
            yield return new ObdaRo.VISP().SaveParam(param, 0, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return new ObdaRo.VISP().MarkParamAsActive(CurrentUser, param, 0, () => { });
    }

    public HA_VISP_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VISP_Param, new VISP_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISP_Result result)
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
        
        GamePoints += result.GamePoints;
        if (kind != HA_LevelChangeKind.lckStay)
            lastTimeOfLevelChange = DateTime.Now;
        StartCoroutine(SaveResults());
        return kind;
    }

    public IEnumerator SaveResults()
    {
        yield return SaveParam(current_VISP_Param);
        yield return results.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new HA_VISP_Result_Container();
        ResetSessionStart();
        StartCoroutine(SaveOld(old));
    }

    IEnumerator SaveOld(HA_VISP_Result_Container old)
    {
        yield return SaveParam(current_VISP_Param);
        yield return old.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VISP_Param = null;
        levelAvailable = new VISP_LevelAvailable();
        results = new HA_VISP_Result_Container();
        HandleLogoutContent();
    }

    partial void HandleLogoutContent();
}
