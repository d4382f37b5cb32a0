using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// VISA (city map): the chosen patient's param, level, unlocked levels, points and results of this session.
public partial class VISADataSaver : ModuleDataSaver<VISADataSaver>
{
    public HA_VISA_Param current_VISA_Param;
    public VISA_LevelAvailable levelAvailable = new VISA_LevelAvailable();
    // no pre-calculated maps are shipped: seed 0 and 0 steps let VISATask build and measure a new map
    public VISAPreCalcTriple GetPreCalcLevel(int aLevel, int idx)
    {
        return new VISAPreCalcTriple { level = aLevel, randSeed = 0, minSteps = 0 };
    }

    public Sprite GetSightSprite(int sightIdx)
    {
        return Resources.Load<Sprite>("VISA/Sights/Sight" + sightIdx);
    }
    HA_VISA_Result_Container results = new HA_VISA_Result_Container();

    public int NumLevels { get { return VISAConst.Levels.Length; } }
    public VISA_LevelDescription LevelDescription { get { return new VISA_LevelDescription(VISAConst.Levels[Mathf.Clamp(level, 0, NumLevels - 1)]); } }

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
            yield return ObdaRo.VISA.GetTrainingContinueData(patient, (p, gp, la) => { param = p; points = gp; loaded = la; });
            current_VISA_Param = param ?? new HA_VISA_Param(patient);
            levelAvailable = loaded ?? new VISA_LevelAvailable();
            results = new HA_VISA_Result_Container();
            level = 0;
            MarkLoaded(points);
        }
        if (current_VISA_Param == null && patient != null)
            current_VISA_Param = new HA_VISA_Param(patient);
        if (onLoaded != null)
            onLoaded();
    }

    public void UpdateCurrentParam(HA_VISA_Param newParam) { current_VISA_Param = newParam; }

    public void SaveParamsToDatabase(HA_VISA_Param newParam)
    {
        current_VISA_Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    IEnumerator SaveParam(HA_VISA_Param param, bool markActive = false)
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (param.NeedsSaving())
            yield return new ObdaRo.VISA().SaveParam(param, 0, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return new ObdaRo.VISA().MarkParamAsActive(CurrentUser, param, 0, () => { });
    }

    public HA_VISA_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        return results.CreateAndAppendResult(CurrentPatient, current_VISA_Param, new VISA_ResultConstructorArgs(level, levelAvailable));
    }

    // good runs open and go to the next level, bad ones go back one level
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_VISA_Result result)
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
        yield return SaveParam(current_VISA_Param);
        yield return results.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new HA_VISA_Result_Container();
        ResetSessionStart();
        StartCoroutine(SaveOld(old));
    }

    IEnumerator SaveOld(HA_VISA_Result_Container old)
    {
        yield return SaveParam(current_VISA_Param);
        yield return old.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        current_VISA_Param = null;
        levelAvailable = new VISA_LevelAvailable();
        results = new HA_VISA_Result_Container();
    }
}
