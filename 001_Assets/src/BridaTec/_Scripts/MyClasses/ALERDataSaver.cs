/*
 * Keeps one patient's ALER training state: the param, the current difficulty and level, and per
 * difficulty the highest level passed. InitializeCurrentValues loads these from the server when
 * needed and, only after such a load, resumes at the level after the last stored session.
 * CreateAndAppendResult starts each task, and SwitchDifficulies_SaveResult grades it, moves level
 * and difficulty one step and hands the result to KeepResult. HandleLogout resets the state to
 * "nothing chosen".
 */
using System;
using System.Collections;
using UnityEngine;

// ALER (alertness, reaction): param, difficulty/level, highest finished level per difficulty, results.
public partial class ALERDataSaver : ModuleDataSaver<ALERDataSaver, HA_ALER_Param, HA_ALER_Result_Container>
{
    public HA_ALER_Param current_ALER_Param;
    /// <summary>
    /// -1 means no difficulty chosen yet; CreateAndAppendResult turns it into 0.
    /// </summary>
    public int difficulty = -1;
    public ALER_FinishedLevel finishedLevel = new ALER_FinishedLevel();

    protected override int CurrentTrainDuration { get { return current_ALER_Param != null ? current_ALER_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    // highest finished level of the current difficulty, -1 if none
    public int CurrentFinishedLevel
    {
        get { return difficulty >= 0 && difficulty < ALERConst.NUM_DIFF ? finishedLevel[difficulty] : -1; }
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        // Taken before loading, so the resume step below runs only after a fresh load and not on a
        // later call for the same login.
        bool reloaded = NeedsLoading();
        if (reloaded)
        {
            HA_ALER_Param param = null;
            int points = 0;
            ALER_FinishedLevel finished = null;
            yield return ObdaRo.ALER.GetTrainingContinueData(patient, (p, gp, f) => { param = p; points = gp; finished = f; });
            current_ALER_Param = param ?? new HA_ALER_Param(patient);
            finishedLevel = finished ?? new ALER_FinishedLevel();
            results = new HA_ALER_Result_Container();
            difficulty = -1;
            level = -1;   // the startup scene picks the start level
            MarkLoaded(points);
        }
        if (current_ALER_Param == null && patient != null)
            current_ALER_Param = new HA_ALER_Param(patient);
        yield return LoadLastSession();
        var last = reloaded ? LastSessionWithLevel() : null;
        if (last != null)
        {
            // the newest result's level, or the next one if it was finished (passed), as the same login goes on
            int next = Math.Min(last.Level + (finishedLevel[last.Level / ALERConst.NUM_LEVELS_PER_DIFF] >= last.Step ? 1 : 0), ALERConst.NUM_RESULT_LEVELS - 1);
            difficulty = next / ALERConst.NUM_LEVELS_PER_DIFF;
            level = next % ALERConst.NUM_LEVELS_PER_DIFF;
        }
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_ALER_Param Param { get { return current_ALER_Param; } set { current_ALER_Param = value; } }
    protected override IEnumerator SaveParam(HA_ALER_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.ALER(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_ALER_Result_Container container, HA_ALER_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_ALER_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        // A task started before the startup scene picked a level runs at difficulty 0, level 0.
        if (difficulty < 0)
            difficulty = 0;
        if (level < 0)
            level = 0;
        return results.CreateAndAppendResult(CurrentPatient, current_ALER_Param, new ALER_ResultConstructorArgs(difficulty, level, finishedLevel));
    }

    // a good task finishes the level and moves up, a bad one moves down
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_ALER_Result result)
    {
        float percent = result.GetCorrectPercent();
        HA_LevelChangeKind kind = HA_LevelChangeKind.lckStay;
        if (percent >= CORRECT_PERCENT_STAR_UP)
        {
            // Keeps the highest finished level, so passing a lower level again never lowers the
            // record.
            if (finishedLevel[difficulty] < level)
                finishedLevel[difficulty] = level;
            // Passing the last level of a difficulty moves to level 0 of the next; at the last
            // difficulty the position stays and lckMaxReached is reported.
            if (level < ALERConst.NUM_LEVELS_PER_DIFF - 1)
            {
                level++;
                kind = HA_LevelChangeKind.lckLevelUpNum;
            }
            else if (difficulty < ALERConst.NUM_DIFF - 1)
            {
                difficulty++;
                level = 0;
                kind = HA_LevelChangeKind.lckDiffUp;
            }
            else
                kind = HA_LevelChangeKind.lckMaxReached;
        }
        else if (percent < CORRECT_PERCENT_STAR_DOWN)
        {
            // Failing level 0 drops to the last level of the difficulty below; at difficulty 0 the
            // position stays. A percent between the two thresholds keeps lckStay.
            if (level > 0)
            {
                level--;
                kind = HA_LevelChangeKind.lckLevelDown;
            }
            else if (difficulty > 0)
            {
                difficulty--;
                level = ALERConst.NUM_LEVELS_PER_DIFF - 1;
                kind = HA_LevelChangeKind.lckDiffDown;
            }
            else
                kind = HA_LevelChangeKind.lckMinReached;
        }
        // The result stores the finished levels after this task's update.
        result.SetFinishedLevelValues(finishedLevel);
        return KeepResult(kind, result.GamePoints);
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = -1;
        finishedLevel = new ALER_FinishedLevel();
    }
}
