/*
 * Holds one patient's settings and training data, keeps a flag for changes since the last save,
 * and reads and writes itself as JSON. Public setters go through Change, which raises
 * dataSetChanged only when the value really differs. LoadFromJSON assigns the backing fields
 * directly and clears the flag at its end, and SetSaved clears it after a save. The static
 * constructor registers WriteJson with LitJson, so JsonMapper uses it when it writes a patient.
 * The therapy plan methods make server calls only when the owner is a patient with a set ID, and
 * saving a plan or switching its kind also needs a therapist user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using LitJson;
using UnityEngine;
using static GlobalConst;

public partial class HA_Patient
{
    /// <summary>
    /// Zero marks a missing year: YearOfBirthIsSet compares against it, and IsAllowedYOB rejects it
    /// because it lies below 1900.
    /// </summary>
    public const int YEAR_OF_BIRTH_UNSET = 0;
    /// <summary>
    /// NUM_THEMES is the minimum length of themeChoice, with one character per theme;
    /// MIN_THEMES_CHOSEN is the number of ticked themes below which ThemeChoiceShouldBeShown keeps
    /// offering the choice.
    /// </summary>
    public const int NUM_THEMES = 15;
    public const int MIN_THEMES_CHOSEN = 6;
    /// <summary>
    /// isChild compares calendar years only, so a birth year that lies 17 years before the current
    /// year counts as a child and one 18 years before does not.
    /// </summary>
    public const int ADULT_AGE = 18;

    /// <summary>
    /// pkFutureValue has no explicit value, so it is 3.
    /// </summary>
    public enum TherapyPlanKind { pkDate = 0, pkDay = 1, pkParkinsonStudy = 2, pkFutureValue }
    // In the order of the "ListOfDiseases" dropdown.
    public enum TherapyReason { TRNothing, TRStroke, TRTraumaticBrainInjury, TRTumor, TRAge, TRDementiaAlzheimer, TRDementiaOther, TRParkinson, TRMultipleSclerosis, TRHypoxia, TROther }
    public static class T_ReasonKind
    {
        public const TherapyReason Age = TherapyReason.TRAge, DementiaOther = TherapyReason.TRDementiaOther;
    }

    /// <summary>
    /// Both bounds are inclusive, and the upper bound follows the year of the local clock.
    /// </summary>
    public static bool IsAllowedYOB(int yob)
    {
        return yob >= 1900 && yob <= DateTime.Now.Year;
    }

    // The user this patient record belongs to (not serialised).
    HA_User owner;
    /// <summary>
    /// A freshly constructed patient starts with this flag true; only SetSaved and the end of
    /// LoadFromJSON clear it.
    /// </summary>
    bool dataSetChanged;

    public HA_DataID patientID = new HA_DataID();
    public string speech = "";
    public int yearOfBirth = YEAR_OF_BIRTH_UNSET;
    public HA_Gender gender = HA_Gender.gOther;
    public HA_NeglectSide neglectSide = HA_NeglectSide.nsWithout;
    public float oksSpeed;
    public TherapyReason therapyReason = TherapyReason.TRNothing;
    public bool informedConsentGDPR;
    public bool agreesOnScienceStudies;
    public DateTime latestTherapySessionAt = DateTime.MinValue;
    public int pauseCategoryIndex;

    string iCDCode = "";
    /// <summary>
    /// A null value is stored as "", so reads and WriteJson never see null.
    /// </summary>
    public string ICDCode { get => iCDCode; set => Change(ref iCDCode, value ?? ""); }

    /// <summary>
    /// These are the defaults; the parameterless constructor replaces largeMousecursor,
    /// useGamepoints, useAutoContinue, showLeaderboard, showMotivation and speakTexts with the
    /// Pref_New_Pat values, and the other four flags keep these initialisers.
    /// </summary>
    bool canChangeParams, canStartAllDifficulties, limitModuleAccess, largeMousecursor, useGamepoints = true, useAutoContinue = true,
        showLeaderboard = true, showMotivation = true, speakTexts, showVideoButton = true;
    public bool CanChangeParams { get => canChangeParams; set => Change(ref canChangeParams, value); }
    public bool CanStartAllDifficulties { get => canStartAllDifficulties; set => Change(ref canStartAllDifficulties, value); }
    public bool LimitModuleAccess { get => limitModuleAccess; set => Change(ref limitModuleAccess, value); }
    public bool LargeMousecursor { get => largeMousecursor; set => Change(ref largeMousecursor, value); }
    public bool UseGamepoints { get => useGamepoints; set => Change(ref useGamepoints, value); }
    public bool UseAutoContinue { get => useAutoContinue; set => Change(ref useAutoContinue, value); }
    public bool ShowLeaderboard { get => showLeaderboard; set => Change(ref showLeaderboard, value); }
    public bool ShowMotivation { get => showMotivation; set => Change(ref showMotivation, value); }
    public bool SpeakTexts { get => speakTexts; set => Change(ref speakTexts, value); }
    public bool ShowVideoButton { get => showVideoButton; set => Change(ref showVideoButton, value); }

    public AccessibleModulesSet AccessibleModules { get; private set; } = new AccessibleModulesSet();

    /// <summary>
    /// One character per theme, where '1' means chosen; by default every theme is chosen.
    /// </summary>
    string themeChoice = new string('1', NUM_THEMES);
    int themeChoiceSeenCount;
    public int ThemeChoiceSeenCount { get => themeChoiceSeenCount; set => Change(ref themeChoiceSeenCount, value); }

    DateTime lastLERNStartup = DateTime.MinValue;
    public DateTime LastLERNStartup { get => lastLERNStartup; set => Change(ref lastLERNStartup, value); }

    /// <summary>
    /// IADLScores, IADLScoreDates and iadlAnswers are parallel lists that AddIADL keeps in step, so
    /// index i of each belongs to the same test; WriteJson relies on this when it indexes the dates
    /// by the answer index.
    /// </summary>
    public List<int> IADLScores { get; private set; } = new List<int>();
    public List<DateTime> IADLScoreDates { get; private set; } = new List<DateTime>();
    readonly List<string> iadlAnswers = new List<string>();
    /// <summary>
    /// The newest score, or -1 when no test has been recorded.
    /// </summary>
    public int IADLScore => IADLScores.Count > 0 ? IADLScores[IADLScores.Count - 1] : -1;

    public bool UseTherapyPlan { get; private set; }
    public TherapyPlanKind UsedTherapyPlanKind { get; private set; } = TherapyPlanKind.pkDate;
    public bool repeatDayplanEndless { get; private set; }
    public TherapyPlanData therapyPlanData = new TherapyPlanData();

    static HA_Patient()
    {
        JsonMapper.RegisterExporter<HA_Patient>((p, w) => p.WriteJson(w));
    }

    public HA_Patient()
    {
        dataSetChanged = true;
        // The fields are assigned directly here rather than through Change, because the flag is
        // already true.
        speech = GetSystemUnityLocale();
        largeMousecursor = Pref_New_Pat_Large_Mousecursor;
        useGamepoints = Pref_New_Pat_Use_Gamepoints;
        useAutoContinue = Pref_New_Pat_AutoContinue;
        showLeaderboard = Pref_New_Pat_Show_Leaderboard;
        showMotivation = Pref_New_Pat_Show_Motivation;
        speakTexts = Pref_New_Pat_Speak_Texts;
    }

    /// <summary>
    /// Without an owner, the therapy plan methods skip every server call.
    /// </summary>
    public HA_Patient(HA_User user) : this()
    {
        owner = user;
    }

    /// <summary>
    /// This uses the default equality for T; for example, setting UseGamepoints to true while it is
    /// already true leaves the flag untouched.
    /// </summary>
    void Change<T>(ref T field, T value)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value)) { field = value; dataSetChanged = true; }
    }

    public bool GetDataSetChanged() { return dataSetChanged; }
    public void SetSaved() { dataSetChanged = false; }
    /// <summary>
    /// A null id becomes an empty HA_DataID, so patientID.IsSet() can be called without a null
    /// check.
    /// </summary>
    public void SetPatientID(HA_DataID id) { patientID = id ?? new HA_DataID(); }

    public void SetSpeech(string s) { Change(ref speech, s ?? ""); }
    public void SetYearOfBirth(int yob) { Change(ref yearOfBirth, yob); }
    public bool YearOfBirthIsSet() { return yearOfBirth != YEAR_OF_BIRTH_UNSET; }
    public bool isChild() { return YearOfBirthIsSet() && DateTime.Now.Year - yearOfBirth < ADULT_AGE; }
    public void SetGender(HA_Gender g) { Change(ref gender, g); }
    public void SetNeglectSide(HA_NeglectSide ns) { Change(ref neglectSide, ns); }
    public void SetOksSpeed(float f) { Change(ref oksSpeed, f); }
    public void SetTherapyReason(TherapyReason tr) { Change(ref therapyReason, tr); }
    public void SetInformedConsentGDPR(bool b) { Change(ref informedConsentGDPR, b); }
    public void SetAgreesOnScienceStudies(bool b) { Change(ref agreesOnScienceStudies, b); }
    public void SetPauseCategoryIndex(int i) { Change(ref pauseCategoryIndex, i); }
    /// <summary>
    /// latestTherapySessionAt is set only by LoadFromJSON; its default of MinValue means no
    /// session.
    /// </summary>
    public bool HasDoneAtLeastOneTraining() { return latestTherapySessionAt > DateTime.MinValue; }

    public void ReplaceAccessibleModules(AccessibleModulesSet set)
    {
        var n = new AccessibleModulesSet(set);
        // The flag is raised only when the != comparison of AccessibleModulesSet reports a
        // difference from the current set.
        if (n != AccessibleModules) { AccessibleModules = n; dataSetChanged = true; }
    }
    public bool IsInAccessibleModules(HA_TrainModule m) { return AccessibleModules.ModuleIsAccessible(m); }

    /// <summary>
    /// An index outside the string counts as not chosen.
    /// </summary>
    public bool GetThemeChoice(int i) { return i >= 0 && i < themeChoice.Length && themeChoice[i] == '1'; }
    public void SetThemeChoice(int i, bool on)
    {
        // Out-of-range indexes are ignored. Padding with '0' lets a short string grow; for
        // example, i = 3 turns fifteen '1's into "111011111111111".
        if (i < 0 || i >= NUM_THEMES) return;
        char[] c = themeChoice.PadRight(NUM_THEMES, '0').ToCharArray();
        c[i] = on ? '1' : '0';
        Change(ref themeChoice, new string(c));
    }
    // The theme choice is offered until the patient has seen it once, or while too few themes are ticked.
    public bool ThemeChoiceShouldBeShown()
    {
        int n = 0;
        for (int i = 0; i < NUM_THEMES; i++) if (GetThemeChoice(i)) n++;
        // For example, a patient who has seen the choice once and ticked 5 themes still gets it,
        // because 5 is below 6.
        return ThemeChoiceSeenCount == 0 || n < MIN_THEMES_CHOSEN;
    }

    // answer: "score;answer1;...;answerN" of one IADL test
    public void AddIADLAnswer(string answer)
    {
        AddIADL(answer, DateTime.Now);
        // The flag is raised even when AddIADL rejected the answer.
        dataSetChanged = true;
    }
    void AddIADL(string answer, DateTime at)
    {
        if (string.IsNullOrEmpty(answer)) return;
        // Only the first ';' field is parsed, as an invariant-culture integer: "12;a;b" records
        // score 12, while "x;a" or an empty answer is dropped without adding to any of the three
        // lists.
        string first = answer.Split(';')[0];
        if (!int.TryParse(first, NumberStyles.Integer, CultureInfo.InvariantCulture, out int score)) return;
        iadlAnswers.Add(answer);
        IADLScores.Add(score);
        IADLScoreDates.Add(at);
    }

    #region therapy plan
    public IEnumerator LoadTherapyPlanData(DateTime fromDT, DateTime toDT, Action callback)
    {
        // For any other owner, or for a patient without an ID, the current therapyPlanData is
        // kept.
        if (owner != null && patientID.IsSet() && owner.userKind == HA_UserKind.ukPatient)
        {
            TherapyPlanData read = null;
            yield return ObdaRo.General.ReadTherapyPlan(owner, fromDT, toDT, (tpd) => { read = tpd; });
            if (read != null)
            {
                read.MarkAsSaved();
                therapyPlanData = read;
            }
        }
        // This runs in every case, including when the server returned nothing, so every day of the
        // range has an entry.
        therapyPlanData.FillUpEmptyDays(fromDT, toDT);
        callback?.Invoke();
    }

    // Pastes a plan copied as JSON (TherapyPlanData exported with ExportForClipboard) over the same days.
    public void LoadTherapyPlanDataClipboard(DateTime fromDT, DateTime toDT, string clipboardJson)
    {
        // Empty text or JSON that is not an array leaves the plan unchanged.
        if (string.IsNullOrEmpty(clipboardJson)) return;
        JsonData days = JsonMapper.ToObject(clipboardJson);
        if (days == null || !days.IsArray) return;
        var pasted = new TherapyPlanData(days, this, null);
        foreach (var day in pasted.therapyPlanDays)
        {
            // Each pasted day replaces the entries of the same day in the current plan, and a day
            // the plan lacks is added.
            var target = therapyPlanData.GetTherapyPlanDayEntry(day.TheDay);
            if (target == null)
            {
                target = new TherapyPlanData.TherapyPlanDayEntry(day.TheDay);
                therapyPlanData.therapyPlanDays.Add(target);
            }
            target.Clear();
            // Each entry is rebuilt as a new TherapyPlanEntry from the pasted values.
            foreach (var e in day)
                target.AddTherapyPlanEntry(new TherapyPlanData.TherapyPlanEntry(e.Module, e.TrainDuration, e.LevelChoice, e.PauseAfterDuration, e.ScreeningParam));
            // Marking the day lets NeedsSaving report it, so SaveTherapyPlanData sends the pasted
            // days.
            target.MarkAsNeedsSaving();
        }
        therapyPlanData.FillUpEmptyDays(fromDT, toDT);
    }

    // Only a therapist saves a patient's plan.
    public IEnumerator SaveTherapyPlanData(HA_User user, Action callback)
    {
        // An unchanged plan is not sent; the callback runs whether or not the plan was saved.
        if (user != null && owner != null && user.userKind == HA_UserKind.ukTherapist && owner.userKind == HA_UserKind.ukPatient
            && patientID.IsSet() && therapyPlanData.NeedsSaving())
        {
            // done becomes true only if UpsertTherapyPlan calls back; otherwise an error is
            // logged.
            bool done = false;
            yield return ObdaRo.General.UpsertTherapyPlan(user, owner, () => { done = true; });
            if (!done) Debug.LogError("error: saving the therapy plan failed");
        }
        callback?.Invoke();
    }

    public IEnumerator SetUseTherapyPlan(bool use, TherapyPlanKind kind, bool endless, HA_User user, Action callback)
    {
        // This comparison has to come before UsedTherapyPlanKind is overwritten, or it would
        // always be false.
        bool kindChanged = kind != UsedTherapyPlanKind;
        // These three values change even when the user may not update the server, and they do not
        // raise dataSetChanged.
        UseTherapyPlan = use;
        UsedTherapyPlanKind = kind;
        repeatDayplanEndless = endless;
        if (user != null && owner != null && user.userKind == HA_UserKind.ukTherapist && owner.userKind == HA_UserKind.ukPatient && patientID.IsSet())
        {
            // The study plan is built and sent only when switching into that kind, so setting the
            // same kind again does not rebuild the plan.
            if (kindChanged && kind == TherapyPlanKind.pkParkinsonStudy)
            {
                therapyPlanData.CreateParkinsonStudyColognePlan();
                yield return ObdaRo.General.UpsertTherapyPlan(user, owner, () => { });
            }
            yield return ObdaRo.General.UpdatePatientUsesTherapy(user, owner, () => { });
        }
        callback?.Invoke();
    }
    #endregion

    #region JSON
    public void LoadFromJSON(JsonData json, HA_User user)
    {
        // The owner is set, and the user gets a link back to this patient.
        owner = user;
        if (user != null) user.patient = this;
        // Every field is assigned directly, bypassing Change. The Pref_New_Pat preferences are not
        // used here; missing keys fall back to the defaults given in each call, which for the four
        // flags defaulting to true match their field initialisers.
        patientID = HA_JsonRead.ID(json, "PatientID");
        speech = HA_JsonRead.Str(json, "Speech", GetSystemUnityLocale());
        yearOfBirth = HA_JsonRead.Int(json, "YearOfBirth", YEAR_OF_BIRTH_UNSET);
        gender = HA_JsonRead.Enum(json, "Gender", HA_Gender.gOther);
        neglectSide = HA_JsonRead.Enum(json, "NeglectSide", HA_NeglectSide.nsWithout);
        oksSpeed = HA_JsonRead.Float(json, "OksSpeed");
        therapyReason = HA_JsonRead.Enum(json, "TherapyReason", TherapyReason.TRNothing);
        iCDCode = HA_JsonRead.Str(json, "ICDCode");
        informedConsentGDPR = HA_JsonRead.Bool(json, "InformedConsentGDPR");
        agreesOnScienceStudies = HA_JsonRead.Bool(json, "AgreesOnScienceStudies");
        latestTherapySessionAt = HA_JsonRead.Date(json, "LatestTherapySessionAt");
        pauseCategoryIndex = HA_JsonRead.Int(json, "PauseCategoryIndex");
        canChangeParams = HA_JsonRead.Bool(json, "CanChangeParams");
        canStartAllDifficulties = HA_JsonRead.Bool(json, "CanStartAllDifficulties");
        limitModuleAccess = HA_JsonRead.Bool(json, "LimitModuleAccess");
        largeMousecursor = HA_JsonRead.Bool(json, "LargeMousecursor");
        useGamepoints = HA_JsonRead.Bool(json, "UseGamepoints", true);
        useAutoContinue = HA_JsonRead.Bool(json, "UseAutoContinue", true);
        showLeaderboard = HA_JsonRead.Bool(json, "ShowLeaderboard", true);
        showMotivation = HA_JsonRead.Bool(json, "ShowMotivation", true);
        speakTexts = HA_JsonRead.Bool(json, "SpeakTexts");
        showVideoButton = HA_JsonRead.Bool(json, "ShowVideoButton", true);
        AccessibleModules = AccessibleModulesSet.FromJsonVal(json);
        // Padding keeps GetThemeChoice valid for every theme when the stored string is short; a
        // longer string is kept as it is.
        themeChoice = HA_JsonRead.Str(json, "ThemeChoice", new string('1', NUM_THEMES)).PadRight(NUM_THEMES, '0');
        themeChoiceSeenCount = HA_JsonRead.Int(json, "ThemeChoiceSeenCount");
        lastLERNStartup = HA_JsonRead.Date(json, "LastLERNStartup");
        // The lists are cleared first, so loading twice does not duplicate answers; the scores are
        // rebuilt from the first field of each answer.
        iadlAnswers.Clear(); IADLScores.Clear(); IADLScoreDates.Clear();
        if (HA_JsonRead.Has(json, "IADLAnswers") && json["IADLAnswers"].IsArray)
            for (int i = 0; i < json["IADLAnswers"].Count; i++)
                AddIADL(HA_JsonRead.Str(json["IADLAnswers"][i], "Answer"), HA_JsonRead.Date(json["IADLAnswers"][i], "Date"));
        UseTherapyPlan = HA_JsonRead.Bool(json, "UseTherapyPlan");
        UsedTherapyPlanKind = HA_JsonRead.Enum(json, "UsedTherapyPlanKind", TherapyPlanKind.pkDate);
        repeatDayplanEndless = HA_JsonRead.Bool(json, "RepeatDayplanEndless");
        // The flag is cleared last, so a patient that was just loaded does not count as changed.
        dataSetChanged = false;
    }

    // The Patient part of the upsertUserAndPatient body. The plan goes through therapy_plan/*.
    void WriteJson(JsonWriter w)
    {
        w.WriteObjectStart();
        // An unset ID is written as an empty string.
        HA_JsonRead.Prop(w, "PatientID", patientID.IsSet() ? patientID.ToJsonValue() : "");
        HA_JsonRead.Prop(w, "Speech", speech);
        HA_JsonRead.Prop(w, "YearOfBirth", yearOfBirth);
        HA_JsonRead.Prop(w, "Gender", gender.ToString());
        HA_JsonRead.Prop(w, "NeglectSide", neglectSide.ToString());
        HA_JsonRead.Prop(w, "OksSpeed", oksSpeed);
        HA_JsonRead.Prop(w, "TherapyReason", therapyReason.ToString());
        HA_JsonRead.Prop(w, "ICDCode", iCDCode);
        HA_JsonRead.Prop(w, "InformedConsentGDPR", informedConsentGDPR);
        HA_JsonRead.Prop(w, "AgreesOnScienceStudies", agreesOnScienceStudies);
        HA_JsonRead.Prop(w, "PauseCategoryIndex", pauseCategoryIndex);
        HA_JsonRead.Prop(w, "CanChangeParams", canChangeParams);
        HA_JsonRead.Prop(w, "CanStartAllDifficulties", canStartAllDifficulties);
        HA_JsonRead.Prop(w, "LimitModuleAccess", limitModuleAccess);
        HA_JsonRead.Prop(w, "LargeMousecursor", largeMousecursor);
        HA_JsonRead.Prop(w, "UseGamepoints", useGamepoints);
        HA_JsonRead.Prop(w, "UseAutoContinue", useAutoContinue);
        HA_JsonRead.Prop(w, "ShowLeaderboard", showLeaderboard);
        HA_JsonRead.Prop(w, "ShowMotivation", showMotivation);
        HA_JsonRead.Prop(w, "SpeakTexts", speakTexts);
        HA_JsonRead.Prop(w, "ShowVideoButton", showVideoButton);
        HA_JsonRead.Prop(w, "AccessibleModules", AccessibleModules.ToJsonVal());
        HA_JsonRead.Prop(w, "ThemeChoice", themeChoice);
        HA_JsonRead.Prop(w, "ThemeChoiceSeenCount", themeChoiceSeenCount);
        HA_JsonRead.Prop(w, "LastLERNStartup", HA_JsonRead.DateOut(lastLERNStartup));
        // Each test is written as an object with Date and Answer, the shape LoadFromJSON reads;
        // the scores are not written, because loading parses them again from each answer.
        w.WritePropertyName("IADLAnswers");
        w.WriteArrayStart();
        for (int i = 0; i < iadlAnswers.Count; i++)
        {
            w.WriteObjectStart();
            HA_JsonRead.Prop(w, "Date", HA_JsonRead.DateOut(IADLScoreDates[i]));
            HA_JsonRead.Prop(w, "Answer", iadlAnswers[i]);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        HA_JsonRead.Prop(w, "UseTherapyPlan", UseTherapyPlan);
        HA_JsonRead.Prop(w, "UsedTherapyPlanKind", UsedTherapyPlanKind.ToString());
        HA_JsonRead.Prop(w, "RepeatDayplanEndless", repeatDayplanEndless);
        w.WriteObjectEnd();
    }
    #endregion
}
