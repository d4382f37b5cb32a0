/*
 * Holds the TIME training's state for the chosen patient: param, current area (difficulty) and
 * level, and a star count for each area and level. InitializeCurrentValues loads param, points and
 * stars from the server the first time they are needed, and after that load it resumes at the area
 * and level of the last session's newest answer. Each answer goes through CreateAndAppendResult
 * and then SwitchDifficulies_SaveResult, which moves stars and level and sends the results on a
 * level change or at the end of the training time.
 */
using System;
using System.Collections;
using UnityEngine;

// TIME (anticipation, clock, calendar): param, area (difficulty) and level, stars per level, results.
public partial class TIMEDataSaver : ModuleDataSaver<TIMEDataSaver, HA_TIME_Param, HA_TIME_Result_Container>
{
    public HA_TIME_Param current_TIME_Param;
    // field: the startup scene passes it as out argument
    public int difficulty;
    public TIME_PuzzleLevelStars puzzleLevelStars = new TIME_PuzzleLevelStars();

    protected override int CurrentTrainDuration { get { return current_TIME_Param != null ? current_TIME_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }
    protected override string SaveWhenUnloaded { get { return "TIMETrainingScene"; } }

    /// <summary>
    /// The area must index TIMEConst.NUM_LEVELS and the level must be below that area's level
    /// count; an out-of-range pair reads as -1 stars and ignores writes.
    /// </summary>
    static bool Valid(int aDifficulty, int aLevel)
    {
        return aDifficulty >= 0 && aDifficulty < TIMEConst.NUM_LEVELS.Length && aLevel >= 0 && aLevel < TIMEConst.NUM_LEVELS[aDifficulty];
    }

    public int GetPuzzleLevelStars(int aDifficulty, int aLevel)
    {
        return Valid(aDifficulty, aLevel) ? puzzleLevelStars[aDifficulty, aLevel] : -1;
    }

    public int CurrentPuzzleLevelStars
    {
        get { return GetPuzzleLevelStars(difficulty, level); }
        set { if (Valid(difficulty, level)) puzzleLevelStars[difficulty, level] = value; }
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        // Only a fresh load resets area, level and stars, and only then does the code resume from
        // the last session.
        bool reloaded = NeedsLoading();
        if (reloaded)
        {
            HA_TIME_Param param = null;
            int points = 0;
            TIME_PuzzleLevelStars stars = null;
            yield return ObdaRo.TIME.GetTrainingContinueData(patient, (p, gp, s) => { param = p; points = gp; stars = s; });
            current_TIME_Param = param ?? new HA_TIME_Param(patient);
            puzzleLevelStars = stars ?? new TIME_PuzzleLevelStars();
            results = new HA_TIME_Result_Container();
            difficulty = 0;
            level = 0;
            MarkLoaded(points);
        }
        if (current_TIME_Param == null && patient != null)
            current_TIME_Param = new HA_TIME_Param(patient);
        yield return LoadLastSession();
        var last = reloaded ? LastSessionWithLevel() : null;
        if (last != null)
        {
            // Splits the stored combined level into area and level; the next line can ask for
            // level - 1 = -1, which reads as -1 stars.
            TIMEConst.CalculateDiffucultyAndLevel(last.Level, out difficulty, out level);
            // the newest answer's level, or the one the same login went on at after it
            level += LeftLevelStep(CurrentPuzzleLevelStars, GetPuzzleLevelStars(difficulty, level - 1), current_TIME_Param.StarsPerLevel);
        }
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_TIME_Param Param { get { return current_TIME_Param; } set { current_TIME_Param = value; } }
    protected override IEnumerator SaveParam(HA_TIME_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.TIME(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_TIME_Result_Container container, HA_TIME_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_TIME_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        // A negative count is raised to 0 before the result gets the star table.
        if (CurrentPuzzleLevelStars < 0)
            CurrentPuzzleLevelStars = 0;
        var result = results.CreateAndAppendResult(CurrentPatient, current_TIME_Param, new TIME_ResultConstructorArgs(difficulty, level, puzzleLevelStars));
        result.StartDT = DateTime.Now;
        return result;
    }

    // a right answer adds a star, a wrong one takes one; a full row opens the next level of the same area
    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_TIME_Result result, bool trainingDurationIsOver)
    {
        int stars = Math.Max(0, CurrentPuzzleLevelStars), lvl = level, sameArea = 0;
        // Falls back to one level when the area is out of range.
        int numLevels = Valid(difficulty, 0) ? TIMEConst.NUM_LEVELS[difficulty] : 1;
        var kind = StarLevelStep(ref stars, ref lvl, ref sameArea, current_TIME_Param.StarsPerLevel, numLevels, 1, result.GetCorrectPercent());
        // The first write goes to the level being left (full stars on a level up, else 0) because
        // level still holds that level. Only then does level move, and the stars are written to
        // the new level.
        if (lvl != level)
        {
            CurrentPuzzleLevelStars = kind == HA_LevelChangeKind.lckLevelUpNum ? current_TIME_Param.StarsPerLevel : 0;
            level = lvl;
            lastTimeOfLevelChange = DateTime.Now;
        }
        CurrentPuzzleLevelStars = stars;
        result.IsResultBeforeLevelchange = IsLevelChange(kind);
        GamePoints += result.GamePoints;
        // Otherwise the results wait; the save coroutine is started here and not awaited.
        if (IsLevelChange(kind) || trainingDurationIsOver)
            StartCoroutine(SaveResults());
        return kind;
    }

    public IEnumerator Save_TIME_Result()
    {
        yield return SaveResults();
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = 0;
        puzzleLevelStars = new TIME_PuzzleLevelStars();
    }
}
