/*
 * Keeps one patient's memory-pairs (SMEM or CMEM) training state and moves it through a session.
 * InitializeCurrentValues must run first: it loads the param, game points and stars per level from
 * the server whenever the patient data needs loading or the requested module differs from the
 * loaded one. Each task then goes through CreateAndAppendResult and, when it ends,
 * SwitchDifficulies_SaveResult, which steps stars, level and difficulty and starts saving. All of
 * these share current_SMEM_Param, difficulty, the inherited level and puzzleLevelStars, which is
 * indexed by game mode, difficulty and level. HandleLogout clears that state so the next
 * initialization reloads everything.
 */
using System;
using System.Collections;
using UnityEngine;

// SMEM/CMEM (memory pairs): param of the chosen game mode, difficulty/level, stars per level, picture pools, results.
public partial class SMEMDataSaver : ModuleDataSaver<SMEMDataSaver, HA_SMEM_Param, HA_SMEM_Result_Container>
{
    public HA_SMEM_Param current_SMEM_Param;
    public int difficulty;
    public SMEM_PuzzleLevelStars puzzleLevelStars = new SMEM_PuzzleLevelStars();
    // [0]: pictures without labels, [1]: pictures with labels
    public ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[] imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
    public bool SpeechIsOn { get; set; } = true;
    // seconds a card needs to turn or fade
    public float TurnFadeDuration = 0.4f;
    /// <summary>
    /// Records which module the held data belongs to; Unknown never equals SMEM or CMEM, so it
    /// forces a reload.
    /// </summary>
    GlobalConst.HA_TrainModule loadedModule = GlobalConst.HA_TrainModule.Unknown;

    /// <summary>
    /// Falls back to gmStandard while no param is loaded, so the star lookups below still have a
    /// valid game-mode index.
    /// </summary>
    SMEM_GameMode GameMode { get { return current_SMEM_Param != null ? current_SMEM_Param.GameMode : SMEM_GameMode.gmStandard; } }
    static GlobalConst.HA_TrainModule RequestedModule
    {
        get
        {
            // CMEM only when the user data saver exists and names CMEM; every other case, a
            // missing instance included, gives SMEM.
            return UserDataSaver.instance != null && UserDataSaver.instance.currentTrainModule == GlobalConst.HA_TrainModule.CMEM
                ? GlobalConst.HA_TrainModule.CMEM : GlobalConst.HA_TrainModule.SMEM;
        }
    }

    protected override int CurrentTrainDuration { get { return current_SMEM_Param != null ? current_SMEM_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime_SMEM_CMEM(GameMode); } }
    protected override string SaveWhenUnloaded { get { return "SMEMTrainingScene"; } }

    public int GetPuzzleLevelStars(SMEM_GameMode gameMode, int aDifficulty, int aLevel)
    {
        // Any out-of-range difficulty or level gives -1 instead of indexing the star table; for
        // example aLevel equal to NUM_LEVELS_PER_DIFF returns -1.
        if (aDifficulty < 0 || aDifficulty >= SMEMConst.NUM_PUZZ_DIFF || aLevel < 0 || aLevel >= SMEMConst.NUM_LEVELS_PER_DIFF)
            return -1;
        return puzzleLevelStars[(int)gameMode, aDifficulty, aLevel];
    }

    public int CurrentPuzzleLevelStars
    {
        get { return GetPuzzleLevelStars(GameMode, difficulty, level); }
        set
        {
            // Out-of-range positions are ignored without error, and values below -1 are stored as
            // -1, so -5 becomes -1.
            if (difficulty >= 0 && difficulty < SMEMConst.NUM_PUZZ_DIFF && level >= 0 && level < SMEMConst.NUM_LEVELS_PER_DIFF)
                puzzleLevelStars.SetValue((int)GameMode, difficulty, level, Math.Max(-1, value));
        }
    }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        var module = RequestedModule;
        // Switching from SMEM to CMEM for the same patient also reloads, because the held param
        // and stars belong to the other module.
        if (NeedsLoading() || module != loadedModule)
        {
            HA_SMEM_Param param = null;
            int points = 0;
            SMEM_PuzzleLevelStars stars = null;
            // before the first yield: the start screen loads the new patient's pictures right after starting this
            if (NeedsLoading())
            {
                imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
            }
            // The callback only fills the locals; a null param or star table from the server is
            // replaced by fresh defaults on the next lines.
            yield return ObdaRo.SMEM_CMEM.GetTrainingContinueData(patient, module, (p, gp, s) => { param = p; points = gp; stars = s; });
            current_SMEM_Param = param ?? new HA_SMEM_Param(patient, HA_SMEM_Param.TrainModule2SMEMGameMode(module));
            puzzleLevelStars = stars ?? new SMEM_PuzzleLevelStars();
            // Each reload starts with an empty result container and at difficulty 0, level 0.
            results = new HA_SMEM_Result_Container();
            difficulty = 0;
            level = 0;
            loadedModule = module;
            MarkLoaded(points);
        }
        // Covers the path without a reload where a patient exists but no param was ever set.
        if (current_SMEM_Param == null && patient != null)
            current_SMEM_Param = new HA_SMEM_Param(patient, HA_SMEM_Param.TrainModule2SMEMGameMode(module));
        // Runs on every call, reloads included, and only after a param is in place.
        yield return LoadLastSession();
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_SMEM_Param Param { get { return current_SMEM_Param; } set { current_SMEM_Param = value; } }
    /// <summary>
    /// The game mode is the extra key the param is saved under; without a param the enum's default
    /// value is passed.
    /// </summary>
    protected override IEnumerator SaveParam(HA_SMEM_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.SMEM_CMEM(), param, param != null ? param.GameMode : default(SMEM_GameMode), markActive); }
    protected override IEnumerator SaveUnsaved(HA_SMEM_Result_Container container, HA_SMEM_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), param != null ? param.GameMode : SMEM_GameMode.gmStandard); }

    public HA_SMEM_Result CreateAndAppendResult(ObdaRo.IImgSet taskImg)
    {
        // Stars of -1 mean the level was never played, so starting a task there sets them to 0.
        NoteSessionStart();
        if (CurrentPuzzleLevelStars < 0)
            CurrentPuzzleLevelStars = 0;
        var result = results.CreateAndAppendResult(CurrentPatient, current_SMEM_Param,
            new SMEM_ResultConstructorArgs(difficulty, level, taskImg, puzzleLevelStars, GameMode));
        // Lets the base read the running task's points until SwitchDifficulies_SaveResult adds
        // them to GamePoints and clears this.
        openResultPoints = () => result.GamePoints;
        return result;
    }

    public HA_LevelChangeKind SwitchDifficulies_SaveResult(HA_SMEM_Result result, bool trainingDurationIsOver, out float percentReached)
    {
        percentReached = result.GetCorrectPercent();
        var param = current_SMEM_Param;
        // StarLevelStep works on local copies, so the stored position is still the old one when it
        // is compared and written below.
        int stars = Math.Max(0, CurrentPuzzleLevelStars), lvl = level, diff = difficulty;
        var kind = StarLevelStep(ref stars, ref lvl, ref diff, param.StarsPerLevel, SMEMConst.NUM_LEVELS_PER_DIFF, result.numPuzzDiff,
            percentReached, SMEMConst.CORRECT_PERCENT_STAR_UP, SMEMConst.CORRECT_PERCENT_STAR_DOWN);
        if (lvl != level || diff != difficulty)
        {
            // This writes to the old position before difficulty and level change: after any
            // up-step the level just left keeps the full StarsPerLevel, after any other change 0.
            puzzleLevelStars.SetValue((int)GameMode, difficulty, level,
                kind == HA_LevelChangeKind.lckLevelUpNum || kind == HA_LevelChangeKind.lckDiffUp ? param.StarsPerLevel : 0);
            difficulty = diff;
            level = lvl;
            lastTimeOfLevelChange = DateTime.Now;
        }
        // Now targets the new position, so the stars StarLevelStep returned belong to the level
        // the patient moves to.
        CurrentPuzzleLevelStars = stars;
        result.SetPuzzleLevelStar(GameMode, difficulty, level, stars);
        result.IsResultBeforeLevelchange = IsLevelChange(kind);
        GamePoints += result.GamePoints;
        openResultPoints = null;
        // The save runs as its own coroutine; the kind is returned before it finishes.
        StartCoroutine(SaveResults());
        return kind;
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        difficulty = 0;
        puzzleLevelStars = new SMEM_PuzzleLevelStars();
        imgPool = new ObdaRo.ImgPool_SMEM_CMEM_ATFO_VISE[2];
        // Forces the next InitializeCurrentValues to reload, whichever module is then requested.
        loadedModule = GlobalConst.HA_TrainModule.Unknown;
        SpeechIsOn = true;
    }
}
