using System;
using System.Collections;
using UnityEngine;

// VIWO (card games VIW0..VIW4): param of the game, game (difficulty) and level, stars, answer counts, results.
public partial class VIWODataSaver : ModuleDataSaver<VIWODataSaver, HA_VIWO_Param, HA_VIWO_Result_Container>
{
    public const int NUM_GAMES = 5;
    public HA_VIWO_Param current_VIWO_Param;
    // the game: 0..4 for VIW0..VIW4
    public int difficulty;
    public VIWO_PuzzleLevelStars puzzleLevelStars = new VIWO_PuzzleLevelStars();
    // an earlier end set by the training scene (MaxValue: none)
    public DateTime overlapTrainingEndTime = DateTime.MaxValue;
    public int numCorrectAnswers, numIncorrectAnswers, numAnswersInbetween;
    GlobalConst.HA_TrainModule loadedModule = GlobalConst.HA_TrainModule.Unknown;

    public static GlobalConst.HA_TrainModule GameModule(int game)
    {
        // The clamp maps any game outside 0..4 to the nearest valid game. For example, 7 becomes
        // "VIW4" and -1 becomes "VIW0".
        return (GlobalConst.HA_TrainModule)Enum.Parse(typeof(GlobalConst.HA_TrainModule), "VIW" + Mathf.Clamp(game, 0, NUM_GAMES - 1));
    }

    static int GameOfModule(GlobalConst.HA_TrainModule module)
    {
        string name = module.ToString();
        // The inverse of GameModule: "VIW3" gives 3. Any other module name gives -1, including
        // longer names that start with VIW.
        return name.StartsWith("VIW") && name.Length == 4 && char.IsDigit(name[3]) ? name[3] - '0' : -1;
    }

    /// <summary>
    /// 0 while no param is loaded.
    /// </summary>
    protected override int CurrentTrainDuration { get { return current_VIWO_Param != null ? current_VIWO_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }
    public override DateTime TrainingEndTime
    {
        // The earlier of the base end time and overlapTrainingEndTime. With MaxValue the base time
        // always wins.
        get { var t = base.TrainingEndTime; return overlapTrainingEndTime < t ? overlapTrainingEndTime : t; }
    }

    public int CurrentPuzzleLevelStars
    {
        get { return puzzleLevelStars[difficulty, level]; }
        set { puzzleLevelStars[difficulty, level] = value; }
    }

    // the level to go on with in the current game: the one after the highest whose row of stars was filled
    // (the startup screen marks the levels below it finished and locks those above it)
    public int CurrentFinishedLevel
    {
        get
        {
            // Without a param no level reaches int.MaxValue stars, so the result is level 0.
            int spl = current_VIWO_Param != null ? current_VIWO_Param.StarsPerLevel : int.MaxValue;
            int finished = -1;
            for (int l = 0; l < VIWO_PuzzleLevelStars.MAX_LEVELS; l++)
                if (puzzleLevelStars[difficulty, l] >= spl)
                    finished = l;
            return Math.Min(finished + 1, VIWOConst.NUM_LEVELS[difficulty] - 1);
        }
    }

    public void ResetNumAnswers() { numCorrectAnswers = numIncorrectAnswers = numAnswersInbetween = 0; }

    public float CorrectAnswersPercent()
    {
        int all = numCorrectAnswers + numIncorrectAnswers + numAnswersInbetween;
        // Returns 0 when there are no answers. For example, 3 correct, 1 wrong and 0 in between
        // give 75.
        return all > 0 ? 100f * numCorrectAnswers / all : 0f;
    }

    // newSession: a game started from its startup scene (its own session and points); otherwise the training switched games and goes on
    IEnumerator LoadModule(GlobalConst.HA_TrainModule module, bool newSession)
    {
        var patient = CurrentPatient;
        HA_VIWO_Param param = null;
        int points = 0;
        VIWO_PuzzleLevelStars stars = null;
        yield return ObdaRo.VIWO.GetTrainingContinueData(module, patient, (p, gp, s) => { param = p; points = gp; stars = s; });
        // Without stored data a default param for this patient and module is used. Stars are kept
        // when none were returned.
        current_VIWO_Param = param ?? new HA_VIWO_Param(patient, module);
        if (stars != null)
            puzzleLevelStars = stars;
        // When a training switches games, the results gathered so far stay and are saved with the
        // new game's module.
        if (newSession || NeedsLoading())
        {
            results = new HA_VIWO_Result_Container();
            MarkLoaded(points);
        }
        // the game played is the current module: after a switch the training makes the next results in it
        loadedModule = module;
        if (UserDataSaver.instance != null)
            UserDataSaver.instance.currentTrainModule = module;
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        // Any module that is not a VIW game falls back to the game given by difficulty.
        var module = UserDataSaver.instance != null ? UserDataSaver.instance.currentTrainModule : GlobalConst.HA_TrainModule.VIW0;
        if (GameOfModule(module) < 0)
            module = GameModule(difficulty);
        if (NeedsLoading() || module != loadedModule)
        {
            yield return LoadModule(module, true);
            // difficulty and level are set only after the load, because LoadModule reads neither.
            difficulty = GameOfModule(module);
            level = -1;   // the startup scene picks the start level
            ResetNumAnswers();
        }
        if (current_VIWO_Param == null && CurrentPatient != null)
            current_VIWO_Param = new HA_VIWO_Param(CurrentPatient, module);
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_VIWO_Param Param { get { return current_VIWO_Param; } set { current_VIWO_Param = value; } }
    protected override IEnumerator SaveParam(HA_VIWO_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.VIWO(), param, param != null ? param.TrainModule : default(GlobalConst.HA_TrainModule), markActive); }
    protected override IEnumerator SaveUnsaved(HA_VIWO_Result_Container container, HA_VIWO_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), param != null ? param.TrainModule : GameModule(difficulty)); }

    // a new result of the current game; the param of that game is loaded first if the game changed
    public IEnumerator CreateAndAppendResult(Action<HA_VIWO_Result> callback)
    {
        var module = GameModule(difficulty);
        // A game switch within a training reloads the param without starting a new session.
        if (current_VIWO_Param == null || current_VIWO_Param.TrainModule != module)
            yield return LoadModule(module, false);
        // The -1 set by InitializeCurrentValues becomes level 0 if the startup scene did not
        // choose a level.
        if (level < 0)
            level = 0;
        if (CurrentPuzzleLevelStars < 0)
            CurrentPuzzleLevelStars = 0;
        NoteSessionStart();
        var result = results.CreateAndAppendResult(CurrentPatient, current_VIWO_Param,
            new VIWO_ResultConstructorArgs(module, difficulty, level, puzzleLevelStars));
        if (callback != null)
            callback(result);
    }

    // the scene decides the level change; the result is kept and sent
    public void SaveResult(HA_LevelChangeKind levelChangeKind, HA_VIWO_Result result, bool trainingDurationIsOver)
    {
        result.LevelChange = levelChangeKind;
        GamePoints += result.GamePoints;
        if (IsLevelChange(levelChangeKind))
            lastTimeOfLevelChange = DateTime.Now;
        StartCoroutine(Save_VIWO_Result());
    }

    public IEnumerator Save_VIWO_Result() { return SaveResults(); }

    public override void ForceTrainingSessionRestart()
    {
        // Cleared first so the restarted session is not capped by the old end time.
        overlapTrainingEndTime = DateTime.MaxValue;
        base.ForceTrainingSessionRestart();
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = 0;
        puzzleLevelStars = new VIWO_PuzzleLevelStars();
        overlapTrainingEndTime = DateTime.MaxValue;
        // Unknown makes the next InitializeCurrentValues load again.
        loadedModule = GlobalConst.HA_TrainModule.Unknown;
        ResetNumAnswers();
    }
}
