/*
 * Keeps app-wide state about who is logged in, which user is being worked on, and that user's
 * training and screening results, in one component that survives scene loads. Awake registers the
 * first instance as the shared one and destroys later copies, then builds generated sample results
 * and empty user and patient containers. Login and save methods start server coroutines, show the
 * loading panel while they run and update the local user objects in their success callbacks.
 * Result loading fills one list per module index in arrays of 24 slots, which LoadResults, the
 * paging loop in LoadAllResults and the mixed view in GetResultsMixed share. Professional version,
 * remember-me, the stored email and login token, and per-module result visibility live in player
 * preferences.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections;
using static GlobalConst;
using Random = UnityEngine.Random;


public class UserDataSaver : MonoBehaviour
{

    /// <summary>
    /// Set by MakeSingleton in the first Awake, so anything that reads instance before any Awake
    /// has run gets null.
    /// </summary>
    static UserDataSaver _instance;
    public static UserDataSaver instance
    {
        get { return _instance; }
    }
    /// <summary>
    /// Reads the plan entry chosen for the next training; 0 means no plan entry was set.
    /// </summary>
    public int startTrainingWithPlannedDuration
    {
        get
        {
            if (startPlanEntry == null)
            {
                return 0;
            }
            return startPlanEntry.TrainDuration;
        }
    }

    public HA_User_Container hA_User_Collection;
    public HA_Patient_Container hA_Patient_Collection;

    public HA_User loggedinUser;
    public HA_User choosenUser;

    [NonSerialized] public List<HA_User> currentPatList; // not serialized in Unity (HA_User is no [Serializable]): null until read from the server

    /// <summary>
    /// Unknown until a screen sets it; UseScreeningRecommendation uses it as the key into both
    /// lastSessionResult and trainRecommendations.
    /// </summary>
    public GlobalConst.HA_TrainModule currentTrainModule = HA_TrainModule.Unknown;

    /// <summary>
    /// Scans the per-module summaries stored by CheckChoosenPatForResults for the latest
    /// LastTraining and skips null entries. Returns DateTime.MinValue when no summary is loaded or
    /// no entry is later, so callers can compare with MinValue to detect that nothing was trained.
    /// </summary>
    public System.DateTime GetLastTrainingTime()
    {
        System.DateTime res = System.DateTime.MinValue;
        if (trainingResultsSummary != null)
        {
            foreach (var r in trainingResultsSummary)
            {
                if (r != null && r.LastTraining > res)
                {
                    res = r.LastTraining;
                }
            }
        }
        return res;
    }


    /// <summary>
    /// Tells whether the screening-based recommendation for the current module is newer than the
    /// end of that module's last loaded session. Example: last session ended on the 3rd and
    /// MaxScreeningDate is the 5th, so true; with no loaded session the end stays MinValue and any
    /// later date wins. Returns false when recommendations are not loaded or have no entry for the
    /// module.
    /// </summary>
    public bool UseScreeningRecommendation()
    {
        DateTime LastSessionEnd = DateTime.MinValue;
        if (lastSessionResult.ContainsKey(currentTrainModule))
        {
            LastSessionEnd = lastSessionResult[currentTrainModule].EndDT;
        }
        if (instance.trainRecommendations != null && instance.trainRecommendations.ContainsKey(currentTrainModule))
        {
            return (instance.trainRecommendations[currentTrainModule].MaxScreeningDate > LastSessionEnd);
        }
        return false;
    }

    /// <summary>
    /// Uses the EndDT of the last overview in each entry's list as that entry's end and keeps the
    /// latest of them; returns MinValue when nothing is loaded. Each list needs at least one
    /// element, because the index is Count - 1.
    /// </summary>
    public System.DateTime GetLastScreeningTime()
    {
        System.DateTime res = System.DateTime.MinValue;
        if (screeningResultsSummary != null)
        {
            foreach (var s in screeningResultsSummary)
            {
                List<VISC_SessionOverview> o = s.Value;
                System.DateTime end = o[o.Count - 1].EndDT;
                if (end > res)
                {
                    res = end;
                }
            }
        }
        return res;
    }
    /// <summary>
    /// True only once CheckChoosenPatForResults has stored a non-empty screening overview.
    /// </summary>
    public bool HasScreeningResult()
    {
        return (screeningResultsSummary != null && screeningResultsSummary.Count > 0);
    }
    public DateTime lastTrainingEndTime = DateTime.MinValue;
    /// <summary>
    /// Latest session per module. LoadResults sets it from the first page of a download (skip 0)
    /// and removes the entry when that page is empty; later pages leave it alone.
    /// </summary>
    public Dictionary<GlobalConst.HA_TrainModule, Session_Result_Overview> lastSessionResult = new Dictionary<GlobalConst.HA_TrainModule, Session_Result_Overview>();

    public bool startTrainingWithScreeningParams = false;
    public TherapyPlanData.TherapyPlanDayEntry startPlanDayEntry = null;
    /// <summary>
    /// Read by startTrainingWithPlannedDuration; null means no plan entry has been chosen.
    /// </summary>
    public TherapyPlanData.TherapyPlanEntry startPlanEntry = null;

    /// <summary>
    /// AtleastOneResult and AtleastOneHighscore index this by module number 0 to 23, so the array
    /// stored here needs at least 24 slots; individual slots may be null.
    /// </summary>
    public ObdaRo.General.PredictGamePointsResult[] trainingResultsSummary;

    /// <summary>
    /// CheckChoosenPatForResults resets this to null whenever a patient is checked again.
    /// </summary>
    public Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation> trainRecommendations;

    /// <summary>
    /// Each value is a list of session overviews; CheckChoosenPatForResults fills it, and
    /// GetLastScreeningTime and HasScreeningResult read it.
    /// </summary>
    public VISC_AllSessionsOverview screeningResultsSummary;

    [HideInInspector]
    public string sceneToShowAfterThemeChoice = "ModuleChoiceScene";

    [HideInInspector]
    public DateTime themeChoiceCloseTime = DateTime.MinValue;

    /// <summary>
    /// MakeSingleton runs first, but the following lines still run on a duplicate, because Destroy
    /// only takes effect at the end of the frame. Callers reach the first object through instance
    /// either way. Each new object starts with no logged-in user and empty containers.
    /// </summary>
    private void Awake()
    {
        MakeSingleton();
        MakeFakeResults();
        loggedinUser = null;
        hA_User_Collection = new HA_User_Container();
        hA_Patient_Collection = new HA_Patient_Container();

    }

    /// <summary>
    /// Keeps the first object as the shared instance and marks it to survive scene loads. Any later
    /// object, for example one created when a scene holding this component is loaded again,
    /// destroys its whole GameObject.
    /// </summary>
    void MakeSingleton()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Consumed by the first read of DoAutoLogin.
    /// </summary>
    private bool doAutoLogin = true;
    /// <summary>
    /// Loads the user for a login token, taking the token passed in first and the remembered one
    /// otherwise; with neither it ends without calling either callback. On success it hides the
    /// loading panel, hands the token to UseLoginDataFromLastTime, merges user and patient into the
    /// containers by ID, then calls successCallback. errCallback goes straight to the server call,
    /// so this code does not hide the panel in that case.
    /// </summary>
    public IEnumerator LoadUserDataFromLastTime(Action<ObdaRo.ReadUserSuccessResult> successCallback, Action errCallback, string useThisLoginToken = null)
    {
        string loginTokenFromLastTime = string.IsNullOrEmpty(useThisLoginToken) ? this.MemorizedLoginToken : useThisLoginToken;
        if (string.IsNullOrEmpty(loginTokenFromLastTime))
        {
            Debug.Log("No initial users to load.");
            yield break;
        }
        SceneFader.instance.ShowLoadingPanel();
        yield return ObdaRo.General.ReadUserByLoginToken(loginTokenFromLastTime,
            (readUserRes) =>
            {
                SceneFader.instance.HideLoadingPanel();
                ObdaRo.General.UseLoginDataFromLastTime(loginTokenFromLastTime);
                hA_User_Collection.AddOrReplaceByID(readUserRes.user);
                hA_Patient_Collection.AddOrReplaceByID(readUserRes.pat);
                Debug.Log("Loaded initial user.");
                successCallback(readUserRes);
            },
            errCallback
        );

    }

    /// <summary>
    /// Saves only when a user is logged in and reports changed data; otherwise doneCallback gets
    /// null right away, so callers must accept a null result. On success a user without an ID takes
    /// the one from the result, and the user is marked saved before doneCallback runs. The second
    /// handler is for an email that is already in use: it hides the panel and notifies.
    /// </summary>
    public void SaveLoggedinUser(bool applyLicenseCode = false, System.Action<ObdaRo.SaveUserSuccessResult> doneCallback = null, System.Action emailAlreadyInUseCallback = null)
    {
        if (loggedinUser != null && loggedinUser.GetDataSetChanged())
        {

            // The logged-in user saves their own record, so no therapist is passed.
            HA_User therapistToUse = null;
            SceneFader.instance.ShowLoadingPanel();
            StartCoroutine(ObdaRo.General.SaveUser(loggedinUser, therapistToUse, applyLicenseCode, this,
                (saveResult) =>
                {
                    SceneFader.instance.HideLoadingPanel();
                    if (loggedinUser.userID.IsUnset())
                    {
                        loggedinUser.SetUserID(saveResult.userID);
                    }
                    loggedinUser.SetSaved();
                    Debug.Log("Saved User/Pat [" + loggedinUser.userID + "]");
                    if (doneCallback != null)
                    {
                        doneCallback(saveResult);
                    }
                },
                () => {
                    SceneFader.instance.HideLoadingPanel();
                    if (emailAlreadyInUseCallback != null)
                    {
                        emailAlreadyInUseCallback();
                    }
                }
                )
            );
        }
        else
        {
            if (doneCallback != null)
            {
                doneCallback(null);
            }
        }
    }

    /// <summary>
    /// Null-safe; SaveChoosenUser uses it to decide whether a server save is needed.
    /// </summary>
    public bool ChoosenUserNeedsSaving()
    {
        return (choosenUser != null && choosenUser.GetDataSetChanged());
    }

    /// <summary>
    /// Saves the chosen user when it has changes; otherwise only noSaveNeededCallback runs and
    /// doneCallback is not called, unlike in SaveLoggedinUser. On success the user and, if present,
    /// its patient take their IDs from the result and are marked saved before doneCallback runs.
    /// </summary>
    public void SaveChoosenUser(bool applyLicenseCode = false, System.Action<ObdaRo.SaveUserSuccessResult> doneCallback = null, System.Action emailAlreadyInUseCallback = null, System.Action noSaveNeededCallback = null, bool doShowLoadingPanel = true)
    {
        if (ChoosenUserNeedsSaving())
        {
            // A logged-in therapist saves the chosen patient on their own behalf; any other user
            // passes no therapist.
            HA_User therapistToUse = UserIsTherapist ? instance.loggedinUser : null;
            if (doShowLoadingPanel)
            {
                SceneFader.instance.ShowLoadingPanel();
            }
            StartCoroutine(ObdaRo.General.SaveUser(choosenUser, therapistToUse, applyLicenseCode, this,
                (saveResult) =>
                {
                    SceneFader.instance.HideLoadingPanel();
                    // Here the ID is taken from the result on every save, while SaveLoggedinUser
                    // sets it only when unset.
                    choosenUser.SetUserID(saveResult.userID);
                    if (choosenUser.patient != null)
                    {
                        choosenUser.patient.SetPatientID(saveResult.patientID);
                        choosenUser.patient.SetSaved();
                    }
                    choosenUser.SetSaved();
                    Debug.Log("Saved User/Pat [" + choosenUser.userID + "]");
                    if (doneCallback != null)
                    {
                        doneCallback(saveResult);
                    }

                },
                () => {
                    if (doShowLoadingPanel)
                    {
                        SceneFader.instance.HideLoadingPanel();
                    }
                    if (emailAlreadyInUseCallback != null)
                    {
                        emailAlreadyInUseCallback();
                    }
                }
                )
            );
        }
        else
        {
            if (noSaveNeededCallback != null)
            {
                noSaveNeededCallback();
            }
        }
    }
    /** Professional Kind    **/
    private const string PREF_PROFESSIONALVERSION = "ProfVerPref";
    /// <summary>
    /// Kept in player preferences. Reads as true when the key was never written; VersionKindIsKnown
    /// tells that case apart from an explicit true.
    /// </summary>
    public bool ProfessionalVersion
    {
        set { HaPlayerPrefs.SetBool(PREF_PROFESSIONALVERSION, value); }
        get { return HaPlayerPrefs.GetBoolDefaultToTrue(PREF_PROFESSIONALVERSION); }
    }
    /// <summary>
    /// Any non-zero userKind counts as therapist; false when nobody is logged in.
    /// </summary>
    public bool UserIsTherapist
    {
        get
        {
            return (loggedinUser != null && (int)loggedinUser.userKind != 0);
        }
    }
    /// <summary>
    /// Throws when no user is chosen, so check choosenUser first. The message points to the sign-up
    /// country hint for the case without a chosen user.
    /// </summary>
    public bool PatientIsOutsideEU
    {
        get
        {
            if (choosenUser == null)
            {
                throw new Exception("Only implemented for logged in users. Use ObdaRo.General.SignupCountryHint((countryHint) => { if (countryHint != null) { countryHint.IsEU } }) instead");
            }
            return !choosenUser.userCountry.IsEU;
        }
    }
    /// <summary>
    /// Negation of PatientIsOutsideEU, so it throws in the same case.
    /// </summary>
    public bool PatientIsInsideEU
    {
        get
        {
            return !PatientIsOutsideEU;
        }
    }

    /// <summary>
    /// Requires choosenUser to be set. True only for a therapist whose patient may start all
    /// difficulties and has no therapy plan.
    /// </summary>
    public bool TherapistCanStartAllDifficulties
    {
        get
        {
            return UserIsTherapist && choosenUser.patient != null && choosenUser.patient.CanStartAllDifficulties && !choosenUser.patient.UseTherapyPlan;
        }
    }
    /// <summary>
    /// Therapists always see module parameters, and then choosenUser is not read at all. For other
    /// users the patient must allow changing parameters and must not follow a therapy plan.
    /// </summary>
    public bool ShowModuleParams
    {
        get
        {
            return UserIsTherapist || (choosenUser.patient != null && choosenUser.patient.CanChangeParams && !choosenUser.patient.UseTherapyPlan);
        }
    }

    /// <summary>
    /// True once ProfessionalVersion has been written; before that its getter falls back to true.
    /// </summary>
    public bool VersionKindIsKnown
    {
        get
        {
            return HaPlayerPrefs.HasKey(PREF_PROFESSIONALVERSION);
        }
    }


    /** Login last user  **/
    private const string PREF_REMEMBER_ME = "RememberMePref";
    private const string PREF_EMAIL = "EmailPref";
    private const string PREF_LOGIN_TOKEN = "LoginTokenPref";
    /// <summary>
    /// Returns true on the first read and false on every later read. Because the object survives
    /// scene loads, auto-login is tried only once per app run, even if the login scene is shown
    /// again.
    /// </summary>
    public bool DoAutoLogin
    {
        get
        {
            if (doAutoLogin)
            {
                doAutoLogin = false;
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Reads as false when never set.
    /// </summary>
    public bool MemorizeLogin
    {
        set { HaPlayerPrefs.SetBool(PREF_REMEMBER_ME, value); }
        get { return HaPlayerPrefs.GetBoolDefaultToFalse(PREF_REMEMBER_ME); }
    }
    /// <summary>
    /// Stored trimmed and in lower case, so ' ABC ' is stored as 'abc'. Null, empty or all-blank
    /// input deletes the key instead.
    /// </summary>
    public string MemorizedEmail
    {
        set
        {
            string val = value ?? "";
            val = val.Trim().ToLower();
            if (string.IsNullOrEmpty(val))
            {
                HaPlayerPrefs.DeleteKey(PREF_EMAIL);
            }
            else
            {
                HaPlayerPrefs.SetString(PREF_EMAIL, val);
            }
        }
        get { return HaPlayerPrefs.GetString(PREF_EMAIL); }
    }
    /// <summary>
    /// Null or empty clears the stored token, so LoadUserDataFromLastTime then finds nothing to
    /// load; other values are stored trimmed.
    /// </summary>
    public string MemorizedLoginToken
    {
        set
        {
            if (string.IsNullOrEmpty(value))
            {
                HaPlayerPrefs.DeleteKey(PREF_LOGIN_TOKEN);
            }
            else
            {
                HaPlayerPrefs.SetString(PREF_LOGIN_TOKEN, value.Trim());
            }
        }
        get { return HaPlayerPrefs.GetString(PREF_LOGIN_TOKEN); }
    }

    public string earlierEnteredLicensecode = null;


    /// <summary>
    /// Prefix joined with the module name, which gives one visibility key per module.
    /// </summary>
    private const string SHOW_RESULT_KIND_PREF = "SHOW_RESULT_KIND_PREF";

    /// <summary>
    /// One result list per module index 0 to 23. Slots stay null until GetListSessionResults
    /// creates one or LoadAllResults resets it. LoadResults appends to the slot, so the slot must
    /// exist before LoadResults runs.
    /// </summary>
    private List<Session_Result_Overview>[] listSessionResults = new List<Session_Result_Overview>[24];
    /// <summary>
    /// Creates the module's list on first access, so callers of this method never get null.
    /// </summary>
    public List<Session_Result_Overview> GetListSessionResults(HA_TrainModule whichModule)
    {
        if (listSessionResults[(int)whichModule] == null)
        {
            listSessionResults[(int)whichModule] = new List<Session_Result_Overview>();
        }
        return listSessionResults[(int)whichModule];
    }

    /// <summary>
    /// Total sessions the server reports per module, and how many of them have not been fetched
    /// yet; LoadAllResults compares both with the list lengths to decide on further pages.
    /// </summary>
    int[] numSessionsOnServer = new int[24];
    int[] numRemainingSessionsOnServer = new int[24];
    public int NumSessionsOnServer(HA_TrainModule module)
    {
        return numSessionsOnServer[(int)module];
    }

    public bool useFakeResults = false;
    List<Session_Result_Overview> fakeResults;
    /// <summary>
    /// Appends one page of a module's sessions to its list: it skips skipSessions older sessions
    /// and asks for numSessions. In fake mode it copies the matching generated results instead and
    /// reports their count as the server total. Lists are never cleared here, so a fresh first page
    /// needs a reset list first, as LoadAllResults does.
    /// </summary>
    public IEnumerator LoadResults(GlobalConst.HA_TrainModule whichModule, int numSessions, int skipSessions)
    {
        if (useFakeResults)
        {
            foreach (var r in fakeResults)
            {
                if (r.TrainModule == whichModule)
                {
                    listSessionResults[(int)whichModule].Add(r);
                }
            }
            numSessionsOnServer[(int)whichModule] = listSessionResults[(int)whichModule].Count;
            yield return null;
            yield break;
        }
        // Records the server total and appends the page. For the first page only, it stores the
        // largest element by the type's own ordering as lastSessionResult, or removes that entry
        // when the page is empty.
        Action<int, List<Session_Result_Overview>> fillList = (numOnServer, sessionList) =>
        {
            numSessionsOnServer[(int)whichModule] = numOnServer;
            listSessionResults[(int)whichModule].AddRange(sessionList);
            if (skipSessions == 0 && sessionList.Count > 0) lastSessionResult[whichModule] = sessionList.Max();
            else if (skipSessions == 0) lastSessionResult.Remove(whichModule);
        };

        // Chooses the server endpoint per module. Both memory modules share one endpoint and
        // differ by game mode; the aphasia and VIW variants share endpoints and pass their own
        // module. A module not listed throws.
        switch (whichModule)
        {
            case HA_TrainModule.ATFO:
                yield return ObdaRo.ATFO.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.EYEW:
                yield return ObdaRo.EYEW.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.SMEM:
                yield return ObdaRo.SMEM_CMEM.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, SMEM_GameMode.gmStandard, fillList);
                break;
            case HA_TrainModule.CMEM:
                yield return ObdaRo.SMEM_CMEM.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, SMEM_GameMode.gmClassic, fillList);
                break;
            case HA_TrainModule.VISE:
                yield return ObdaRo.VISE.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.ALER:
                yield return ObdaRo.ALER.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.MEMO:
                yield return ObdaRo.MEMO.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.TIME:
                yield return ObdaRo.TIME.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.APH0:
            case HA_TrainModule.APH1:
            case HA_TrainModule.APH2:
            case HA_TrainModule.APH3:
                yield return ObdaRo.APHA.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, fillList);
                break;
            case HA_TrainModule.LERN:
                // LERN makes no request, so fillList never runs and its count and list stay as
                // they were.
                yield return null;
                break;
            case HA_TrainModule.VIME:
                yield return ObdaRo.VIME.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.VIPL:
                yield return ObdaRo.VIPL.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.VIAT:
                yield return ObdaRo.VIAT.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.VISP:
                yield return ObdaRo.VISP.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.VISA:
                yield return ObdaRo.VISA.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, 0, fillList);
                break;
            case HA_TrainModule.VIW0:
            case HA_TrainModule.VIW1:
            case HA_TrainModule.VIW2:
            case HA_TrainModule.VIW3:
            case HA_TrainModule.VIW4:
                yield return ObdaRo.VIWO.GetSessionsOverview(choosenUser.patient, numSessions, skipSessions, whichModule, whichModule, fillList);
                break;
            default:
                throw new NotImplementedException("No handler implemented for " + whichModule);
        }
    }

    /// <summary>
    /// Downloads every non-screening module in rounds. The first round resets each list and fetches
    /// up to numSessionsPerStep sessions, then FristPartIsFinished runs so a first view can be
    /// shown. Later rounds fetch the next page for every module with sessions left, until none
    /// remain, and then AllDataAreFinished runs. Example with step 20 and 45 sessions on the
    /// server: the list grows to 20, 40, then 45, leaving 25, 5 and 0.
    /// </summary>
    public IEnumerator LoadAllResults(int numSessionsPerStep, Action FristPartIsFinished, Action AllDataAreFinished)
    {
        bool continueDownload = false;
        for (int i = 0; i < 24; i++)
        {
            GlobalConst.HA_TrainModule module = (GlobalConst.HA_TrainModule)i;
            if (GlobalConst.IsScreeningModule(module))
            {
                // Screening modules are skipped and marked as having nothing left, so the later
                // rounds pass over them.
                numRemainingSessionsOnServer[i] = 0;
                continue;
            }

            listSessionResults[i] = new List<Session_Result_Overview>();

            yield return LoadResults(module, numSessionsPerStep, 0);
            // Remaining is the server total minus the sessions held, so it drops by whatever a
            // page actually returned.
            numRemainingSessionsOnServer[i] = numSessionsOnServer[i] - listSessionResults[i].Count;
            if (numRemainingSessionsOnServer[i] > 0)
            {
                continueDownload = true;
            }
        }
        FristPartIsFinished();
        while (continueDownload)
        {
            // Reset at the start of each round; any module that still has sessions left sets it
            // again.
            continueDownload = false;
            for (int i = 0; i < 24; i++)
            {
                if (numRemainingSessionsOnServer[i] <= 0)
                {
                    continue;
                }
                GlobalConst.HA_TrainModule module = (GlobalConst.HA_TrainModule)i;
                // The current list length is the skip count, so each page continues where the
                // previous page ended.
                yield return LoadResults(module, numSessionsPerStep, listSessionResults[i].Count);
                numRemainingSessionsOnServer[i] = numSessionsOnServer[i] - listSessionResults[i].Count;
                if (numRemainingSessionsOnServer[i] > 0)
                {
                    continueDownload = true;
                }
            }
        }
        AllDataAreFinished();

    }

    /// <summary>
    /// Per-module visibility in the mixed result view; it defaults to shown.
    /// </summary>
    public void SetShowResultKind(GlobalConst.HA_TrainModule module, bool toValue)
    {
        HaPlayerPrefs.SetBool(SHOW_RESULT_KIND_PREF + module.ToString(), toValue);
    }
    public bool GetShowResultKind(GlobalConst.HA_TrainModule module)
    {
        return HaPlayerPrefs.GetBoolDefaultToTrue(SHOW_RESULT_KIND_PREF + module.ToString());
    }

    /// <summary>
    /// Joins the loaded lists of every visible non-screening module below Unknown and sorts them by
    /// start time, oldest first, and logs how long the sort took. It reads the slots directly, so
    /// each of those lists must already exist, as it does after LoadAllResults.
    /// </summary>
    public List<Session_Result_Overview> GetResultsMixed()
    {
        List<Session_Result_Overview> res = new List<Session_Result_Overview>();
        for (var module = HA_TrainModule.ATFO; module < HA_TrainModule.Unknown; module++)
        {
            if (GlobalConst.IsScreeningModule(module))
            {
                continue;
            }
            if (GetShowResultKind(module))
            {
                res.AddRange(listSessionResults[(int)module]);
            }
        }
        System.DateTime start = System.DateTime.Now;
        res.Sort((x, y) => x.StartDT.CompareTo(y.StartDT));
        Debug.Log(string.Format("Dataset of {0} elements sorted in {1}ms", res.Count, System.Convert.ToInt32(System.DateTime.Now.Subtract(start).TotalMilliseconds)));
        return res;
    }


    /// <summary>
    /// Builds sample sessions for the 90 days before today, with up to two sessions a day at 10:00
    /// and 15:00, each lasting 10 to 30 minutes. Points and correct percent grow with the day index
    /// d and then get up to 20% and 10% random extra on top. The level scales the module's level
    /// count by (d+1)/90 and is drawn near the top of that count.
    /// </summary>
    private void MakeFakeResults()
    {
        int numDays = 90;
        System.DateTime curDay = System.DateTime.Now;
        curDay = curDay.AddDays(-1 * numDays);
        System.DateTime fd = curDay.Date;
        fakeResults = new List<Session_Result_Overview>();
        for (int d = 0; d < numDays; d++)
        {
            // Integer Random.Range excludes the upper bound, so each day gets 0, 1 or 2 sessions.
            int numWorkingSessionsADay = Random.Range(0, 3);
            for (int s = 0; s < numWorkingSessionsADay; s++)
            {
                Session_Result_Overview_Fake sf = new Session_Result_Overview_Fake();
                if (s == 0)
                {
                    sf.startDT = fd.AddHours(10);
                }
                else
                {
                    sf.startDT = fd.AddHours(15);
                }
                sf.endDT = sf.startDT.AddMinutes(Random.Range(10f, 30f));

                HA_TrainModule randomModule;
                do
                {
                    // Draws among all module values below Unknown and draws again on LERN, which
                    // LoadResults never fetches.
                    randomModule = (HA_TrainModule)Random.Range(0, (int)HA_TrainModule.Unknown);
                } while (randomModule == HA_TrainModule.LERN);
                sf.trainModule = randomModule;

                int numLevels;
                // Adds the levels of all lower VIW difficulties, so each VIW variant's levels
                // follow on from the variants below it.
                int levelGap = 0;
                switch (sf.trainModule)
                {
                    case HA_TrainModule.ATFO:
                        sf.gamePoints = (45 + d) * 50;
                        sf.correctPercent = (90f + d) / 2f;
                        numLevels = 32;
                        break;
                    case HA_TrainModule.EYEW:
                        sf.gamePoints = (45 + d) * 47;
                        sf.correctPercent = (85f + d) / 2f;
                        numLevels = 3;
                        break;
                    case HA_TrainModule.CMEM:
                        sf.gamePoints = (45 + d) * 44;
                        sf.correctPercent = (80f + d) / 2f;
                        numLevels = 32;
                        break;
                    case HA_TrainModule.VISE:
                        sf.gamePoints = (45 + d) * 41;
                        sf.correctPercent = (75f + d) / 2f;
                        numLevels = 40;
                        break;
                    case HA_TrainModule.SMEM:
                    case HA_TrainModule.ALER:
                        sf.gamePoints = (45 + d) * 38;
                        sf.correctPercent = (70f + d) / 2f;
                        if (sf.trainModule == HA_TrainModule.ALER)
                        {
                            sf.reacTime = Random.Range(500, 1000);
                        }
                        numLevels = 32;
                        break;
                    case HA_TrainModule.MEMO:
                        sf.gamePoints = (45 + d) * 35;
                        sf.correctPercent = (65f + d) / 2f;
                        numLevels = 1;
                        break;
                    case HA_TrainModule.APH0:
                    case HA_TrainModule.APH1:
                    case HA_TrainModule.APH2:
                    case HA_TrainModule.APH3:
                        sf.gamePoints = (45 + d) * 32;
                        sf.correctPercent = (60f + d) / 2f;
                        numLevels = APHAConst.NumResultLevels((int)sf.trainModule - (int)HA_TrainModule.APH0);
                        break;
                    case HA_TrainModule.TIME:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = TIMEConst.NUM_RESULT_LEVELS;
                        break;
                    case HA_TrainModule.VISC:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = VISCConst.NUM_SCREENINGS;
                        break;
                    case HA_TrainModule.VIME:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = VIMEConst.NUM_RESULT_LEVELS;
                        break;
                    case HA_TrainModule.VIPL:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = 16;
                        break;
                    case HA_TrainModule.VIAT:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = 14;
                        break;
                    case HA_TrainModule.VISA:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = 16;
                        break;
                    case HA_TrainModule.VISP:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        numLevels = 8;
                        break;
                    case HA_TrainModule.VIW0:
                    case HA_TrainModule.VIW1:
                    case HA_TrainModule.VIW2:
                    case HA_TrainModule.VIW3:
                    case HA_TrainModule.VIW4:
                        sf.gamePoints = (45 + d) * 29;
                        sf.correctPercent = (55f + d) / 2f;
                        int diff = VIWOConst.TrainModule2Diff(sf.trainModule);
                        numLevels = VIWOConst.NUM_LEVELS[diff];
                        // Example: difficulty 2 gives levelGap = NUM_LEVELS[0] + NUM_LEVELS[1].
                        for (int dd = 1; dd <= diff; dd++)
                        {
                            levelGap += VIWOConst.NUM_LEVELS[dd - 1];
                        }
                        break;
                    default:
                        throw new NotImplementedException("No handler implemented for " + sf.trainModule);
                }
                // Example for ATFO on d = 44: 89 * 50 = 4450 points plus 0 to 889, and a correct
                // percent of 67 plus up to 6.7.
                sf.gamePoints += Random.Range(0, sf.gamePoints / 5);
                sf.correctPercent += Random.Range(0f, sf.correctPercent / 10f);
                // Example for ATFO on d = 44: round(32 * 45 / 90) = 16 levels, round(12.8) = 13,
                // so the level is 13, 14 or 15. On early days the count can round to 0, and the
                // level is then just levelGap.
                numLevels = Mathf.RoundToInt((numLevels * (d + 1)) / (float)numDays);
                sf.level = levelGap + Random.Range(Mathf.RoundToInt(numLevels * 0.8f), numLevels);

                sf.Activity = Random.Range(2f, 10f);
                fakeResults.Add(new Session_Result_Overview(sf));
            }
            fd = fd.AddDays(1);
        }
    }


    /// <summary>
    /// Stays -1 until CheckChoosenPatForResults receives the thresholds; AtleastOneHighscore passes
    /// them out unchanged.
    /// </summary>
    int highscoreSessionDurationThreshold = -1;
    int highscoreNumSessionThreshold = -1;

    /// <summary>
    /// Reloads the summaries for the chosen patient. It clears recommendations and thresholds
    /// first, then waits for the points prediction and after that for the screening overview.
    /// Summary and screening fields change only inside the callbacks, so if a callback does not run
    /// they keep the values from before.
    /// </summary>
    public IEnumerator CheckChoosenPatForResults()
    {
        trainRecommendations = null;
        highscoreSessionDurationThreshold = -1;
        highscoreNumSessionThreshold = -1;
        yield return ObdaRo.General.PredictGamePointsForPatient(choosenUser.patient,
            (resultInfo, sessionDurationThreshold, numSessionThreshold) =>
            {
                this.trainingResultsSummary = resultInfo;
                highscoreSessionDurationThreshold = sessionDurationThreshold;
                highscoreNumSessionThreshold = numSessionThreshold;
            }
            );
        yield return ObdaRo.VISC.GetSessionsOverview(choosenUser.patient, (screeningResults) =>
        {
            screeningResultsSummary = screeningResults;
        });
    }

    /// <summary>
    /// Checks slots 0 to 23 by module number and stops at the first module with sessions; false
    /// when no summary is loaded.
    /// </summary>
    public bool AtleastOneResult()
    {
        if (trainingResultsSummary == null)
        {
            return false;
        }
        for (int module = 0; module < 24; module++)
        {
            if (trainingResultsSummary[module] != null && trainingResultsSummary[module].NumSessions > 0)
            {
                return true;
            }
        }
        return false;

    }

    /// <summary>
    /// Writes the thresholds out even when it returns false, so callers get -1 if no prediction has
    /// arrived.
    /// </summary>
    public bool AtleastOneHighscore(out int sessionDurationThreshold, out int numSessionThreshold)
    {
        sessionDurationThreshold = highscoreSessionDurationThreshold;
        numSessionThreshold = highscoreNumSessionThreshold;

        if (trainingResultsSummary == null)
        {
            return false;
        }

        for (int module = 0; module < 24; module++)
        {
            if (trainingResultsSummary[module] != null && trainingResultsSummary[module].HighestGamePointsAchieved > 0)
            {
                return true;
            }
        }
        return false;

    }



    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Passes the chosen patient to the server call. The callback receives a flag, the per-module
    /// recommendations, the screenings and the hemianopsia setting recommendations; this method
    /// stores none of them.
    /// </summary>
    public IEnumerator GetRecommendations(Action<bool, Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>, List<VISCConst.VISCScreenings>, List<HemianopsiaSettingRecommendation>> callback)
    {
        yield return ObdaRo.General.GetTrainingRecommendations(choosenUser.patient, callback);
    }


    /// <summary>
    /// Needs a logged-in user. True when that user has no subscription manager or has the one this
    /// app handles itself.
    /// </summary>
    public bool ShouldShowHeadAppSubsscriptionManager()
    {
        HA_User.SubscriptionManager ourSubscriptionManager = HA_User.SubscriptionManager.ZOHO;
        return (loggedinUser.UserSubscriptionManager == HA_User.SubscriptionManager.None || loggedinUser.UserSubscriptionManager == ourSubscriptionManager);
    }
}
