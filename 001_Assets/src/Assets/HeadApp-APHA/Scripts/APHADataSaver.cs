/*
 * Keeps the chosen patient's APHA position (module, group, exercise and stars) on the shared
 * module data saver and moves it through the APHATasks table. InitializeCurrentValues loads the
 * continue data when the patient or the module has changed, then waits for the newest session.
 * CreateAndAppendResult opens a result at the current position and registers its points as open.
 * The scene changes CurrentStarsCount and then calls SwitchDifficulies_SaveResult, which steps the
 * position and closes and sends the result on a change or when time is over. HandleLogout clears
 * the position so the next login reloads.
 */
using System;
using System.Collections;
using UnityEngine;

// APHA (aphasia exercises): module APH0..APH3, group and exercise within it, stars of the exercise, param, results.
public partial class APHADataSaver : ModuleDataSaver<APHADataSaver, HA_APHA_Param, HA_APHA_Result_Container>
{
    // leaving the training sends what was trained since the last level change
    protected override string SaveWhenUnloaded { get { return "APHATrainingScene"; } }

    // indices are the message markers of the APHA training scene
    public enum APHA_LevelChangeKind
    {
        /// <summary>
        /// SwitchDifficulies_SaveResult returns only lcNoChange, lcLevelUp, lcDiffUp, lcMaxReached,
        /// lcLevelDown, lcDiffDown and lcMinReached; the star and module kinds come from nowhere in
        /// this class.
        /// </summary>
        lcNoChange = 0, lcStarUp = 1, lcStarDown = 2, lcLevelUp = 3, lcUnused = 4, lcLevelDown = 5,
        lcDiffUp = 6, lcDiffDown = 7, lcModuleUp = 8, lcModuleDown = 9, lcMaxReached = 10, lcMinReached = 11
    }

    public HA_APHA_Param current_APHA_Param;
    public GlobalConst.HA_TrainModule currentModule = GlobalConst.HA_TrainModule.APH0;
    // fields: the startup scene passes them as out arguments
    public int currentGroup = -1;
    public int currentExercise;
    public int CurrentStarsCount { get; set; }
    /// <summary>
    /// Unknown until the first load and again after logout, so InitializeCurrentValues reloads even
    /// for the same patient once the module differs or the user logged out.
    /// </summary>
    GlobalConst.HA_TrainModule loadedModule = GlobalConst.HA_TrainModule.Unknown;

    /// <summary>
    /// APH1 to APH3 map to 1 to 3, while APH0 and every other module map to 0, so any module
    /// outside APH1 to APH3 reads row 0 of APHATasks.
    /// </summary>
    public int currentModuleNo
    {
        get
        {
            switch (currentModule)
            {
                case GlobalConst.HA_TrainModule.APH1: return 1;
                case GlobalConst.HA_TrainModule.APH2: return 2;
                case GlobalConst.HA_TrainModule.APH3: return 3;
                default: return 0;
            }
        }
    }

    APHAConst.ExDef CurrentExDef
    {
        get
        {
            var groups = APHAConst.APHATasks[currentModuleNo];
            // Reading is clamped, but the fields are not: currentGroup -1 (nothing loaded yet)
            // reads group 0. In a group of 4 exercises, a stored currentExercise 7 reads index 3.
            int g = Mathf.Clamp(currentGroup, 0, groups.Length - 1);
            return groups[g][Mathf.Clamp(currentExercise, 0, groups[g].Length - 1)];
        }
    }

    public APHAConst.TargetArea area { get { return CurrentExDef.area; } }
    public int currentExerciseNo { get { return CurrentExDef.exerciseNo; } }

    protected override int CurrentTrainDuration { get { return current_APHA_Param != null ? current_APHA_Param.TrainDuration : 0; } }
    public override DateTime FirstStartTime { get { return results.FirstStartTime; } }

    public IEnumerator InitializeCurrentValues(Action onLoaded)
    {
        var patient = CurrentPatient;
        // Reloads on a new patient (NeedsLoading) or when the module chosen now differs from the
        // one whose state is held.
        if (NeedsLoading() || loadedModule != currentModule)
        {
            HA_APHA_Param param = null;
            int points = 0, group = -1, exercise = 0;
            bool answered = false;
            // If the callback never runs, answered stays false and the position falls back to
            // group -1, exercise 0; a null param falls back to a new default param.
            yield return ObdaRo.APHA.GetTrainingContinueData(patient, currentModule, (p, gp, g, e) => { param = p; points = gp; group = g; exercise = e; answered = true; });
            current_APHA_Param = param ?? new HA_APHA_Param(patient);
            results = new HA_APHA_Result_Container();
            currentGroup = answered ? group : -1;
            currentExercise = answered ? exercise : 0;
            CurrentStarsCount = 0;
            loadedModule = currentModule;
            // Resets points and level-change time to the server's points; with 0 server points it
            // adds the gift points as pending for the first session.
            MarkLoaded(points);
        }
        if (current_APHA_Param == null && patient != null)
            current_APHA_Param = new HA_APHA_Param(patient);
        // LoadLastSession first waits for a send started by leaving the training, so the newest
        // session it loads includes that send.
        yield return LoadLastSession();
        if (onLoaded != null)
            onLoaded();
    }

    protected override HA_APHA_Param Param { get { return current_APHA_Param; } set { current_APHA_Param = value; } }
    protected override IEnumerator SaveParam(HA_APHA_Param param, bool markActive) { return SaveAndActivateParam(new ObdaRo.APHA(), param, 0, markActive); }
    protected override IEnumerator SaveUnsaved(HA_APHA_Result_Container container, HA_APHA_Param param) { return container.SaveAlleUnsaved(TakePendingSessionGamePoints(), 0); }

    public HA_APHA_Result CreateAndAppendResult()
    {
        NoteSessionStart();
        // The first result after a load turns group -1 into 0, so the result and
        // SwitchDifficulies_SaveResult, which indexes groups[currentGroup] unclamped, see a valid
        // group.
        if (currentGroup < 0)
            currentGroup = 0;
        var result = results.CreateAndAppendResult(CurrentPatient, current_APHA_Param,
            new APHA_ResultConstructorArgs(currentModule, currentModuleNo, currentGroup, currentExercise));
        // The points are read when needed, so points the result gains after this call still count
        // if the training scene unloads while it is open.
        openResultPoints = () => result.GamePoints;
        return result;
    }

    // the scene counts the stars; a full row of stars goes on to the next exercise, group or module, falling below zero goes back
    public APHA_LevelChangeKind SwitchDifficulies_SaveResult(HA_APHA_Result result, bool trainingDurationIsOver)
    {
        var kind = APHA_LevelChangeKind.lcNoChange;
        var groups = APHAConst.APHATasks[currentModuleNo];
        // With NumTasksPerExercise 10, the tenth star resets the row to 0 and moves one exercise
        // on. At the last exercise of the last group it reports lcMaxReached and keeps the
        // position.
        if (CurrentStarsCount >= current_APHA_Param.NumTasksPerExercise)
        {
            CurrentStarsCount = 0;
            if (currentExercise < groups[currentGroup].Length - 1)
            {
                currentExercise++;
                kind = APHA_LevelChangeKind.lcLevelUp;
            }
            else if (currentGroup < groups.Length - 1)
            {
                currentGroup++;
                currentExercise = 0;
                kind = APHA_LevelChangeKind.lcDiffUp;
            }
            else
                kind = APHA_LevelChangeKind.lcMaxReached;
        }
        else if (CurrentStarsCount < 0)
        {
            CurrentStarsCount = 0;
            if (currentExercise > 0)
            {
                currentExercise--;
                kind = APHA_LevelChangeKind.lcLevelDown;
            }
            else if (currentGroup > 0)
            {
                currentGroup--;
                // Going back a group lands on that group's last exercise, the mirror of lcDiffUp
                // starting at exercise 0.
                currentExercise = groups[currentGroup].Length - 1;
                kind = APHA_LevelChangeKind.lcDiffDown;
            }
            else
                kind = APHA_LevelChangeKind.lcMinReached;
        }
        if (kind != APHA_LevelChangeKind.lcNoChange)
            lastTimeOfLevelChange = DateTime.Now;
        // Only a change or the end of the training closes the result. Otherwise its points stay
        // open and are added through openResultPoints when the scene unloads.
        if (kind != APHA_LevelChangeKind.lcNoChange || trainingDurationIsOver)
        {
            // the result gathers the points of all tasks of its exercise: they count once, when it is closed (the scene adds the open result's points)
            GamePoints += result.GamePoints;
            openResultPoints = null;
            // The save runs as a coroutine and is not awaited; SaveResults saves the param before
            // the unsaved results.
            StartCoroutine(Save_APHA_Result());
        }
        return kind;
    }

    public IEnumerator Save_APHA_Result() { return SaveResults(); }

    /// <summary>
    /// The base clears the patient, points, Param and results; here the position goes back to the
    /// values that force a reload.
    /// </summary>
    public override void HandleLogout()
    {
        base.HandleLogout();
        currentGroup = -1;
        currentExercise = 0;
        CurrentStarsCount = 0;
        loadedModule = GlobalConst.HA_TrainModule.Unknown;
    }
}
