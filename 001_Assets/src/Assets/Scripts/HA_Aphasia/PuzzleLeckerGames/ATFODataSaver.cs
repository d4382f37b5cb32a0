/*
 * Holds the ATFO training state of the logged-in patient: the active param, the current difficulty
 * and level, the star table over all levels, the picture pools and the time limit.
 * InitializeCurrentValues must run first after a patient change; it reloads the continue data and
 * picks the level to resume at. Each task then goes through CreateAndAppendResult, which opens a
 * result for the current level, and SwitchDifficulies_SaveResult, which rates it, moves stars,
 * level and difficulty, and starts saving. HandleLogout clears the state again.
 */
using System;
using System.Collections;
using UnityEngine;

// ATFO (find the matching picture/word): param, difficulty/level, stars per level, time limit, picture pools, results.
public partial class ATFODataSaver : ModuleDataSaver<ATFODataSaver, HA_ATFO_Param, HA_ATFO_Result_Container>
{
    /// <summary>
    /// May be null until InitializeCurrentValues has run; CurrentTrainDuration and ResetTimeLimit
    /// read 0 or no limit in that case.
    /// </summary>
    public HA_ATFO_Param current_ATFO_Param;
    public int difficulty;
    public ATFO_PuzzleLevelStars puzzleLevelStars = new ATFO_PuzzleLevelStars();
    // [0]: pictures without labels (picture-picture mode), [1]: pictures with labels (word modes)
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[] imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
    // milliseconds allowed to find the picture; 0 = no limit
    public int timeLimit;

    protected override int CurrentTrainDuration { get { return current_ATFO_Param != null ? current_ATFO_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }
    protected override string SaveWhenUnloaded { get { return "ATFOTrainingScene"; } }

    /// <summary>
    /// Gives -1 for a difficulty or level outside the table, so a caller never indexes past it.
    /// Stored values below 0 also mean the level has not been started yet.
    /// </summary>
    public int GetPuzzleLevelStars(int aDifficulty, int aLevel)
    {
        if (aDifficulty < 0 || aDifficulty >= ATFOConst.NUM_PUZZ_DIFF || aLevel < 0 || aLevel >= ATFOConst.NUM_LEVELS_PER_DIFF)
            return -1;
        return puzzleLevelStars[aDifficulty, aLevel];
    }

    public int CurrentPuzzleLevelStars
    {
        get { return GetPuzzleLevelStars(difficulty, level); }
        // Writes outside the table are dropped without error, and any value below -1 is stored as
        // -1.
        set
        {
            if (difficulty >= 0 && difficulty < ATFOConst.NUM_PUZZ_DIFF && level >= 0 && level < ATFOConst.NUM_LEVELS_PER_DIFF)
                puzzleLevelStars.SetValue(difficulty, level, Math.Max(-1, value));
        }
    }

    // a limit of ms, or (negative) the level's default: one second per picture shown
    public void ResetTimeLimit(int ms)
    {
        // A positive ms is taken as is. Otherwise the limit is 1000 ms per button of the current
        // level, with the level clamped into the table: if that entry is 6, the limit becomes 6000
        // ms. Without WithTimelimit the limit is 0.
        if (ms > 0)
            timeLimit = ms;
        else
            timeLimit = current_ATFO_Param != null && current_ATFO_Param.WithTimelimit
                ? 1000 * ATFOConst.PUZZLE_GAME_BTN_COUNT[Mathf.Clamp(level, 0, ATFOConst.PUZZLE_GAME_BTN_COUNT.Length - 1)] : 0;
    }

    /// <summary>
    /// Coroutine; onLoaded is called only after the param, the last session and the time limit are
    /// all set.
    /// </summary>
    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        bool reloaded = NeedsLoading();
        if (reloaded)
        {
            HA_ATFO_Param param = null;
            int points = 0;
            ATFO_PuzzleLevelStars stars = null;
            // before the first yield: the start screen loads the new patient's pictures right after starting this
            imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
            // The callback fills param, points and stars. Any of them left null falls back to a
            // new default just below.
            yield return ObdaRo.ATFO.GetTrainingContinueData(patient, (p, gp, s) => { param = p; points = gp; stars = s; });
            current_ATFO_Param = param ?? new HA_ATFO_Param(patient);
            puzzleLevelStars = stars ?? new ATFO_PuzzleLevelStars();
            results = new HA_ATFO_Result_Container();
            difficulty = 0;
            level = 0;
            MarkLoaded(points);
        }
        // Covers the case with no reload, where a param may still be missing for the current
        // patient.
        if (current_ATFO_Param == null && patient != null)
            current_ATFO_Param = new HA_ATFO_Param(patient);
        yield return LoadLastSession();
        // The resume level is only recomputed after a fresh load; otherwise difficulty and level
        // stay as they are.
        var last = reloaded ? LastSessionWithLevel() : null;
        if (last != null)
        {
            // the newest result's level, or the one the same login went on at after it
            int diff = last.Level / ATFOConst.NUM_LEVELS_PER_DIFF;
            // The difficulty comes from the flat level number last.Level. The step from
            // LeftLevelStep is added, and the sum is split again. If NUM_LEVELS_PER_DIFF were 5, a
            // sum of 7 gives difficulty 1, level 2.
            int next = last.Level + LeftLevelStep(GetPuzzleLevelStars(diff, last.Step), GetPuzzleLevelStars(diff, last.Step - 1), current_ATFO_Param.StarsPerLevel);
            difficulty = next / ATFOConst.NUM_LEVELS_PER_DIFF;
            level = next % ATFOConst.NUM_LEVELS_PER_DIFF;
        }
        ResetTimeLimit(-1);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_ATFO_Param Param { get { return current_ATFO_Param; } set { current_ATFO_Param = value; } }
    /// <summary>
    /// Slot 0 is passed as the key, the same key the param container uses for ATFO.
    /// </summary>
    protected override IEnumerator SaveParam(HA_ATFO_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.ATFO(), param, 0, markActive); }
    /// <summary>
    /// The game points gathered in the session and not yet sent go out with the unsaved results.
    /// </summary>
    protected override IEnumerator SaveUnsaved(HA_ATFO_Result_Container container, HA_ATFO_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_ATFO_Result CreateAndAppendResult(ObdaRo.IImgSet taskImg)
    {
        NoteSessionStart();
        // An unstarted level (-1) is lifted to 0 before the result copies the star table.
        if (CurrentPuzzleLevelStars < 0)
            CurrentPuzzleLevelStars = 0;
        var result = results.CreateAndAppendResult(CurrentPatient, current_ATFO_Param,
            new ATFO_ResultConstructorArgs(difficulty, level, taskImg, puzzleLevelStars));
        // Lets the running points of this open result be read until SwitchDifficulies_SaveResult
        // clears it.
        openResultPoints = () => result.GamePoints;
        return result;
    }

    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_ATFO_Result result, bool trainingDurationIsOver, out float percentReached, out int currentLevelStars)
    {
        percentReached = result.GetCorrectPercent();
        var param = current_ATFO_Param;
        int stars = Math.Max(0, CurrentPuzzleLevelStars), lvl = level, diff = difficulty;
        HA_LevelChangeKind kind;
        // Too slow counts only if the answer would have earned a star. In that case the level
        // stays, and StarLevelStep is not called at all.
        bool tooSlow = param.WithTimelimit && timeLimit > 0 && result.FindtimeMS > timeLimit && percentReached >= ATFOConst.CORRECT_PERCENT_STAR_UP;
        if (tooSlow)
            kind = HA_LevelChangeKind.lckTimelimitTooSlow;
        else
            kind = StarLevelStep(ref stars, ref lvl, ref diff, param.StarsPerLevel, ATFOConst.NUM_LEVELS_PER_DIFF, result.numPuzzDiff,
                percentReached, ATFOConst.CORRECT_PERCENT_STAR_UP, ATFOConst.CORRECT_PERCENT_STAR_DOWN);
        // StarLevelStep works on copies, so the old difficulty and level are still available here
        // to store the stars of the level being left.
        if (lvl != level || diff != difficulty)
        {
            // the left level keeps a full row when passed, nothing when failed
            puzzleLevelStars.SetValue(difficulty, level, kind == HA_LevelChangeKind.lckLevelUpNum || kind == HA_LevelChangeKind.lckDiffUp ? param.StarsPerLevel : 0);
            difficulty = diff;
            level = lvl;
            lastTimeOfLevelChange = DateTime.Now;
            ResetTimeLimit(-1);
            // Reports a level-up as the time-limit kind, so the scene can show its own message for
            // the new limit.
            if (kind == HA_LevelChangeKind.lckLevelUpNum && param.WithTimelimit)
                kind = HA_LevelChangeKind.lckLevelWithTimelimit;
        }
        // The stars now belong to the level reached, which may be the new one.
        CurrentPuzzleLevelStars = stars;
        currentLevelStars = stars;
        result.SetPuzzleLevelStar(difficulty, level, stars);
        result.IsResultBeforeLevelchange = IsLevelChange(kind);
        GamePoints += result.GamePoints;
        openResultPoints = null;
        // The save runs as a coroutine, and this method returns before it finishes.
        StartCoroutine(SaveResults());
        return kind;
    }

    /// <summary>
    /// Resets the ATFO fields as well, so the next patient starts from difficulty 0, an empty star
    /// table, empty pools and no limit.
    /// </summary>
    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = 0;
        puzzleLevelStars = new ATFO_PuzzleLevelStars();
        imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
        timeLimit = 0;
    }
}
