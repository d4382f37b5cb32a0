using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// Common part of the fifteen module data savers: a singleton that lives across scenes, holds the
// chosen patient's module state (param, level, points, results) and forgets it on logout.
public abstract class ModuleDataSaver<TSelf> : MonoBehaviour where TSelf : ModuleDataSaver<TSelf>
{
    public static TSelf instance { get; private set; }

    // star/level rules shared by the modules
    public const float CORRECT_PERCENT_STAR_UP = 80f;
    public const float CORRECT_PERCENT_STAR_DOWN = 50f;

    public int level;
    public int GamePoints;
    public int GiftGamePoints;
    public bool showGiftPoints;
    public DateTime lastTimeOfLevelChange = DateTime.MinValue;
    // points not yet sent with a session (the gift points of the first start)
    protected int pendingSessionGamePoints;
    // patient whose data is loaded; null after logout
    protected HA_DataID loadedForPatient;
    DateTime sessionStartTime = DateTime.MinValue;

    public const int GIFT_GAME_POINTS = 100;

    protected virtual void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = (TSelf)this;
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    protected static HA_Patient CurrentPatient
    {
        get
        {
            var uds = UserDataSaver.instance;
            return uds != null && uds.choosenUser != null ? uds.choosenUser.patient : null;
        }
    }

    protected static HA_User CurrentUser
    {
        get { return UserDataSaver.instance != null ? UserDataSaver.instance.choosenUser : null; }
    }

    // true if the module data must be (re)loaded for the chosen patient
    protected bool NeedsLoading()
    {
        var p = CurrentPatient;
        return p != null && (loadedForPatient == null || loadedForPatient != p.patientID);
    }

    protected void MarkLoaded(int gamePointsFromServer)
    {
        loadedForPatient = CurrentPatient != null ? CurrentPatient.patientID : null;
        GamePoints = gamePointsFromServer;
        sessionStartTime = DateTime.MinValue;
        lastTimeOfLevelChange = DateTime.MinValue;
        GiftGamePoints = 0;
        showGiftPoints = false;
        pendingSessionGamePoints = 0;
        // a patient's first start in the module gets gift points, sent with the first session
        if (gamePointsFromServer == 0)
        {
            GiftGamePoints = GIFT_GAME_POINTS;
            GamePoints += GiftGamePoints;
            pendingSessionGamePoints += GiftGamePoints;
            showGiftPoints = true;
        }
    }

    // minutes of the current param; <= 0 means no limit
    protected abstract int CurrentTrainDuration { get; }

    // the session starts with the first result; the planned duration of a therapy-plan entry wins
    public virtual DateTime TrainingEndTime
    {
        get
        {
            int minutes = CurrentTrainDuration;
            if (UserDataSaver.instance != null && UserDataSaver.instance.startTrainingWithPlannedDuration != 0)
                minutes = UserDataSaver.instance.startTrainingWithPlannedDuration;
            if (minutes <= 0)
                return DateTime.MaxValue;
            DateTime start = FirstStartTime;
            if (start == DateTime.MinValue)
                start = sessionStartTime != DateTime.MinValue ? sessionStartTime : DateTime.Now;
            return start.AddMinutes(minutes);
        }
    }

    public virtual DateTime FirstStartTime { get { return sessionStartTime; } }

    protected void NoteSessionStart()
    {
        if (sessionStartTime == DateTime.MinValue)
            sessionStartTime = DateTime.Now;
    }

    protected void ResetSessionStart() { sessionStartTime = DateTime.MinValue; }

    // the send that leaving the training started (null: none)
    protected Coroutine unloadSend;

    // the module's newest session, once leaving the training has sent it: its start screen offers Resume once there is one
    protected IEnumerator LoadLastSession()
    {
        if (unloadSend != null)
            yield return unloadSend;
        var uds = UserDataSaver.instance;
        uds.GetListSessionResults(uds.currentTrainModule).Clear();
        yield return uds.LoadResults(uds.currentTrainModule, 1, 0);
    }

    // the newest session's overview if it holds a level (else null): after a new login Resume goes on at its level
    protected static Session_Result_Overview LastSessionWithLevel()
    {
        Session_Result_Overview last;
        var uds = UserDataSaver.instance;
        return uds.lastSessionResult.TryGetValue(uds.currentTrainModule, out last) && last.Level >= 0 ? last : null;
    }

    // after a new login, from the newest result's level to where the same login goes on: its row of stars full (passed) one up,
    // empty with the row below at half (failed) one down
    protected static int LeftLevelStep(int stars, int starsBelow, int starsPerLevel)
    {
        return stars >= starsPerLevel ? 1 : stars == 0 && starsBelow == starsPerLevel / 2 ? -1 : 0;
    }

    protected int TakePendingSessionGamePoints()
    {
        int p = pendingSessionGamePoints;
        pendingSessionGamePoints = 0;
        return p;
    }

    // Star bookkeeping: a good result adds a star, a bad one takes one; a full row of stars
    // moves a level (or difficulty) up, an empty one down.
    public static HA_LevelChangeKind StarLevelStep(ref int stars, ref int lvl, ref int diff, int starsPerLevel, int numLevels,
        int numDiffs, float correctPercent, float upPercent = CORRECT_PERCENT_STAR_UP, float downPercent = CORRECT_PERCENT_STAR_DOWN)
    {
        if (starsPerLevel < 1)
            starsPerLevel = 1;
        if (correctPercent >= upPercent)
        {
            stars++;
            if (stars < starsPerLevel)
                return HA_LevelChangeKind.lckStarUp;
            if (lvl < numLevels - 1)
            {
                lvl++;
                stars = 0;
                return HA_LevelChangeKind.lckLevelUpNum;
            }
            if (diff < numDiffs - 1)
            {
                diff++;
                lvl = 0;
                stars = 0;
                return HA_LevelChangeKind.lckDiffUp;
            }
            stars = starsPerLevel - 1;
            return HA_LevelChangeKind.lckMaxReached;
        }
        if (correctPercent < downPercent)
        {
            stars--;
            if (stars >= 0)
                return HA_LevelChangeKind.lckStarDown;
            if (lvl > 0)
            {
                lvl--;
                stars = starsPerLevel / 2;
                return HA_LevelChangeKind.lckLevelDown;
            }
            if (diff > 0)
            {
                diff--;
                lvl = numLevels - 1;
                stars = starsPerLevel / 2;
                return HA_LevelChangeKind.lckDiffDown;
            }
            stars = 0;
            return HA_LevelChangeKind.lckMinReached;
        }
        return HA_LevelChangeKind.lckStay;
    }

    public static bool IsLevelChange(HA_LevelChangeKind kind) { return kind >= HA_LevelChangeKind.lckLevelUpNum; }

    // saves a new param with the module's server calls and marks it active (also an already saved one when markActive)
    protected static IEnumerator SaveAndActivateParam<TP, TR, TN, TH, TE>(ObdaRo.AnyTrain<TP, TR, TN, TH, TE> api, TP param, TH hint, bool markActive)
        where TP : TrainingParam<TE> where TR : TrainingResult<TP, TE> where TN : ObdaRo.TrainApiNameReturner<TH>, new()
    {
        if (param == null)
            yield break;
        bool isNew = param.NeedsSaving();
        if (isNew)
            yield return api.SaveParam(param, hint, param.SetIDAfterSave);
        if ((isNew || markActive) && param.GetID().IsSet() && CurrentUser != null)
            yield return api.MarkParamAsActive(CurrentUser, param, hint, () => { });
    }

    // logout: forget everything about the patient
    public virtual void HandleLogout()
    {
        StopAllCoroutines();
        loadedForPatient = null;
        level = 0;
        GamePoints = 0;
        GiftGamePoints = 0;
        showGiftPoints = false;
        pendingSessionGamePoints = 0;
        lastTimeOfLevelChange = DateTime.MinValue;
        sessionStartTime = DateTime.MinValue;
    }
}

// A module with a param and a container of this session's results: saving the param, sending the results, restarting the session.
public abstract class ModuleDataSaver<TSelf, TParam, TResults> : ModuleDataSaver<TSelf>
    where TSelf : ModuleDataSaver<TSelf, TParam, TResults> where TParam : class where TResults : new()
{
    protected TResults results = new TResults();

    // the module's current_<X>_Param
    protected abstract TParam Param { get; set; }
    protected abstract IEnumerator SaveParam(TParam param, bool markActive);
    // sends the container's unsaved results; param is the one saved just before
    protected abstract IEnumerator SaveUnsaved(TResults container, TParam param);
    // training scene whose unloading sends the unsaved results (null: none)
    protected virtual string SaveWhenUnloaded { get { return null; } }

    public void UpdateCurrentParam(TParam newParam) { Param = newParam; }

    public void SaveParamsToDatabase(TParam newParam)
    {
        Param = newParam;
        StartCoroutine(SaveParam(newParam, true));
    }

    public IEnumerator SaveResults()
    {
        var param = Param;
        yield return SaveParam(param, false);
        yield return SaveUnsaved(results, param);
    }

    // the next result starts a new session; what is still unsaved is sent first
    public virtual void ForceTrainingSessionRestart()
    {
        var old = results;
        results = new TResults();
        ResetSessionStart();
        StartCoroutine(SaveOld(old, Param));
    }

    IEnumerator SaveOld(TResults old, TParam param)
    {
        yield return SaveParam(param, false);
        yield return SaveUnsaved(old, param);
    }

    // good runs open (openLevel) and go to the next level, bad ones go back one level
    protected HA_LevelChangeKind NextOrPreviousLevel(float percent, int numLevels, Action openLevel)
    {
        return NextOrPreviousLevel(percent >= CORRECT_PERCENT_STAR_UP, percent < CORRECT_PERCENT_STAR_DOWN, numLevels, openLevel);
    }

    // up opens (openLevel) and goes to the next level, down goes back one level
    protected HA_LevelChangeKind NextOrPreviousLevel(bool up, bool down, int numLevels, Action openLevel)
    {
        if (up)
        {
            if (level >= numLevels - 1)
                return HA_LevelChangeKind.lckMaxReached;
            level++;
            openLevel();
            return HA_LevelChangeKind.lckDiffUp;
        }
        if (down)
        {
            if (level <= 0)
                return HA_LevelChangeKind.lckMinReached;
            level--;
            return HA_LevelChangeKind.lckDiffDown;
        }
        return HA_LevelChangeKind.lckStay;
    }

    // the result's points count, a change is noted, the results are sent
    protected HA_LevelChangeKind KeepResult(HA_LevelChangeKind kind, int gamePoints)
    {
        GamePoints += gamePoints;
        if (kind != HA_LevelChangeKind.lckStay)
            lastTimeOfLevelChange = DateTime.Now;
        StartCoroutine(SaveResults());
        return kind;
    }

    protected override void Awake()
    {
        base.Awake();
        if (instance == this && SaveWhenUnloaded != null)
            SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    protected override void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        base.OnDestroy();
    }

    // points of the result the training has open (null: none): they join GamePoints when it is closed, or when the training scene unloads and sends it
    protected Func<int> openResultPoints;

    void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == SaveWhenUnloaded && openResultPoints != null)
        {
            GamePoints += openResultPoints();
            openResultPoints = null;
        }
        if (scene.name == SaveWhenUnloaded && Param != null && CurrentPatient != null)
            unloadSend = StartCoroutine(SaveResults());
    }

    public override void HandleLogout()
    {
        base.HandleLogout();
        Param = null;
        results = new TResults();
    }
}
