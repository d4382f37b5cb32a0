/*
 * Holds one user account, patient or therapist, as the client sees it. LoadFromJSON fills every
 * field from a server answer through the HA_JsonRead helpers and leaves the record clean. Setters
 * mark the record dirty through Change, and the registered LitJson exporter writes the editable
 * fields back through WriteJson. GetDataSetChanged and SetSaved track pending edits across the
 * user and its attached HA_Patient. Licence state is computed on each call, not stored:
 * CheckLicenseState combines the server-given module group licence ends, a paid patient's own
 * licence and the therapist's patient counters into one HA_LicenseState.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using static GlobalConst;

/// <summary>
/// ukPatient is pinned to 0, so a numeric UserKind of 0 from the server reads as a patient through
/// HA_JsonRead.Enum.
/// </summary>
public enum HA_UserKind { ukPatient = 0, ukTherapist }
public enum HA_Gender { gMale, gFemale, gOther }
/// <summary>
/// nsNone has the same value as nsWithout, so the two compare equal.
/// </summary>
public enum HA_NeglectSide { nsWithout, nsLeft, nsRight, nsNone = nsWithout }
/// <summary>
/// Results of CheckLicenseState: lsTotalIsRunout and lsGroupNotLicensed come from ends that have
/// passed, the lsNumPats pair from exceeding the patient count, and lsTotalRunoutSoon from an end
/// inside the warning window.
/// </summary>
public enum HA_LicenseState { lsLicenseOK, lsNumPatsRunoutSoon, lsNumPatsIsRunout, lsTotalRunoutSoon, lsTotalIsRunout, lsGroupNotLicensed }
public enum HA_PaymentType { ptFree, ptPaid }
public enum SubscriptionCoverage { PatientAtClinicOnly, PatientAtClinicAndHome }

public static class HPTUnit
{
    /// <summary>
    /// Shorter aliases for the HA_Gender members; they are the same values, not a separate enum.
    /// </summary>
    public static class HP_GenderKind
    {
        public const HA_Gender Male = HA_Gender.gMale, Female = HA_Gender.gFemale, Other = HA_Gender.gOther;
    }
}

// Reads of the server's user/patient answers; a missing key gives the default.
static class HA_JsonRead
{
    /// <summary>
    /// A key counts as present only when j is an object that holds it and its value is non-null
    /// with a real JSON type; a null entry or one of type None reads as missing, so every reader
    /// below returns its default.
    /// </summary>
    public static bool Has(JsonData j, string k) { return j != null && j.IsObject && j.Keys.Contains(k) && j[k] != null && j[k].GetJsonType() != JsonType.None; }
    /// <summary>
    /// Non-string values come back as their JSON text, so a number 5 gives "5".
    /// </summary>
    public static string Str(JsonData j, string k, string def = "") { return Has(j, k) ? (j[k].IsString ? (string)j[k] : j[k].ToJson()) : def; }
    /// <summary>
    /// Tries the JSON number types first, rounding doubles (2.6 gives 3), then parses the string
    /// form with invariant culture; anything unparsable gives def.
    /// </summary>
    public static int Int(JsonData j, string k, int def = 0)
    {
        if (!Has(j, k)) return def;
        JsonData v = j[k];
        if (v.IsInt || v.IsLong) return (int)(long)v;
        if (v.IsDouble) return (int)Math.Round((double)v);
        return int.TryParse(Str(j, k), NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : def;
    }
    /// <summary>
    /// Same order as Int; longs convert to float, and strings parse with invariant culture, so
    /// "1.5" reads as 1.5 whatever the device locale.
    /// </summary>
    public static float Float(JsonData j, string k, float def = 0f)
    {
        if (!Has(j, k)) return def;
        JsonData v = j[k];
        if (v.IsDouble) return (float)(double)v;
        if (v.IsInt || v.IsLong) return (long)v;
        return float.TryParse(Str(j, k), NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : def;
    }
    /// <summary>
    /// Accepts a JSON boolean, a number where any nonzero value is true (2 gives true), or a string
    /// that bool.TryParse accepts such as "True"; anything else gives def.
    /// </summary>
    public static bool Bool(JsonData j, string k, bool def = false)
    {
        if (!Has(j, k)) return def;
        JsonData v = j[k];
        if (v.IsBoolean) return (bool)v;
        if (v.IsInt || v.IsLong) return (long)v != 0;
        return bool.TryParse(Str(j, k), out bool r) ? r : def;
    }
    public static DateTime Date(JsonData j, string k) { return Date(Str(j, k, null)); }
    /// <summary>
    /// Empty or unparsable text gives DateTime.MinValue, which the rest of the class treats as "no
    /// date". RoundtripKind keeps a trailing Z as UTC, and UTC values are turned into local time so
    /// they compare correctly with DateTime.Now; values with no zone are kept as they are.
    /// </summary>
    public static DateTime Date(string s)
    {
        if (string.IsNullOrEmpty(s)) return DateTime.MinValue;
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime d)
            ? (d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d) : DateTime.MinValue;
    }
    /// <summary>
    /// Numbers map straight to the enum value; strings parse by member name ignoring case, so
    /// "ukTherapist" and "uktherapist" give the same member.
    /// </summary>
    public static T Enum<T>(JsonData j, string k, T def) where T : struct
    {
        if (!Has(j, k)) return def;
        if (j[k].IsInt || j[k].IsLong) return (T)System.Enum.ToObject(typeof(T), (int)(long)j[k]);
        return System.Enum.TryParse(Str(j, k), true, out T r) ? r : def;
    }
    /// <summary>
    /// A missing or empty value gives an unset HA_DataID rather than null, so callers can call
    /// IsSet on the result.
    /// </summary>
    public static HA_DataID ID(JsonData j, string k) { string s = Str(j, k, null); return string.IsNullOrEmpty(s) ? new HA_DataID() : new HA_DataID(s); }
    /// <summary>
    /// MinValue is written as an empty string, which Date reads back as MinValue; other dates use
    /// the round-trip "o" format.
    /// </summary>
    public static string DateOut(DateTime d) { return d == DateTime.MinValue ? "" : d.ToString("o", CultureInfo.InvariantCulture); }
    /// <summary>
    /// A null string is written as "" rather than a JSON null.
    /// </summary>
    public static void Prop(JsonWriter w, string name, string v) { w.WritePropertyName(name); w.Write(v ?? ""); }
    public static void Prop(JsonWriter w, string name, int v) { w.WritePropertyName(name); w.Write(v); }
    public static void Prop(JsonWriter w, string name, bool v) { w.WritePropertyName(name); w.Write(v); }
    public static void Prop(JsonWriter w, string name, double v) { w.WritePropertyName(name); w.Write(v); }
}

public partial class HA_User
{
    public static int GRACE_DAYS_WITHOUT_EMAIL_CONFIRM = 14;
    public static int GRACE_DAYS_WITHOUT_LICENSE = 14;
    /// <summary>
    /// Days after the latest therapy session after which PatientIsOutTherapy reports the patient as
    /// out of therapy.
    /// </summary>
    public static int PAT_OUT_OF_THERAPY_DURATION = 90;
    // A licence that ends within this many days is "running out soon".
    public const int LICENSE_RUNOUT_WARNING_DAYS = 14;
    /// <summary>
    /// CheckLicenseState runs the patient count check only while maxPatientCount is at most this
    /// value, so a maxPatientCount of 60 skips it.
    /// </summary>
    public const int UNLIMITED_PATIENT_COUNT = 50;

    public static class PaymentType
    {
        public const HA_PaymentType Paid = HA_PaymentType.ptPaid;
    }
    public enum SubscriptionManager { None, ZOHO, AppleAppStore, GooglePlay }

    // The choosen patient (a patient who logs in is his own choosen user; a therapist has none until he picks one).
    public static HA_User GetChoosen
    {
        get
        {
            // Returns null while UserDataSaver.instance is null instead of throwing.
            var uds = UserDataSaver.instance;
            return uds == null ? null : uds.choosenUser;
        }
    }

    /// <summary>
    /// Set by LoadFromJSON; its dirty flag and save state are folded into this user's by
    /// GetDataSetChanged and SetSaved, and its patientID goes into WriteJson.
    /// </summary>
    public HA_Patient patient;
    public HA_DataID userID = new HA_DataID();
    public HA_UserKind userKind;
    public string userCode = "";
    public string userEmail = "";
    public string userPhone = "";
    public string userStreet = "";
    public string userZIP = "";
    public string userCity = "";
    public string userFacility = "";
    public string firstName = "";
    public string salutation = "";
    public ObdaRo.PaymentCountry userCountry;
    public DateTime userEmailConfirmDate = DateTime.MinValue;
    public bool userHasAcceptedTermsOfService;
    /// <summary>
    /// LoadFromJSON replaces it, and SetUserID fills it from a new id only while it is still unset.
    /// </summary>
    public ShortUserID ShortUserID = new ShortUserID();

    /// <summary>
    /// Comes from the server; CheckLicenseState compares it with PatientCounters.UsingLicense.
    /// </summary>
    public int maxPatientCount;
    public HA_DataID lastTreatedPatientUserID = new HA_DataID();
    /// <summary>
    /// Grace deadline: while it lies in the future, an exceeded patient count gives
    /// lsNumPatsRunoutSoon instead of lsNumPatsIsRunout.
    /// </summary>
    public DateTime morePatientsLicensePurchaseNeededUntil = DateTime.MinValue;
    /// <summary>
    /// May be null, and CheckLicenseState then skips the patient count check.
    /// </summary>
    public TherapistPatientCounters PatientCounters;

    string therapistLogoImageID = "", therapistLogoImageDisplayName = "";
    int therapistLogoWidthPercent = 100;
    /// <summary>
    /// The setters turn null into "" and go through Change, so only a real change marks the record
    /// dirty.
    /// </summary>
    public string TherapistLogoImageID { get => therapistLogoImageID; set => Change(ref therapistLogoImageID, value ?? ""); }
    public string TherapistLogoImageDisplayName { get => therapistLogoImageDisplayName; set => Change(ref therapistLogoImageDisplayName, value ?? ""); }
    public int TherapistLogoWidthPercent { get => therapistLogoWidthPercent; set => Change(ref therapistLogoWidthPercent, value); }

    List<ModuleFilter> userModuleFilter = new List<ModuleFilter>();
    public List<ModuleFilter> UserModuleFilter
    {
        get => userModuleFilter;
        // Unlike the other setters this marks the record dirty on every assignment, even of an
        // equal list, and null becomes an empty list.
        set { userModuleFilter = value ?? new List<ModuleFilter>(); dataSetChanged = true; }
    }

    bool therapistLicenseCoversHomeUsage;
    public bool TherapistLicenseCoversHomeUsage { get => therapistLicenseCoversHomeUsage; set => Change(ref therapistLicenseCoversHomeUsage, value); }

    // Licence data: only the server sets it (readUser); the client never grants itself a licence.
    readonly Dictionary<HA_ModuleGroups, HA_ModuleGroupLicense> moduleGroupLicenses = new Dictionary<HA_ModuleGroups, HA_ModuleGroupLicense>();
    /// <summary>
    /// These private setters are assigned in LoadFromJSON, and the two Create values also in the
    /// constructor; of them, WriteJson sends back only the two Create values.
    /// </summary>
    public bool HasAutoRenewingSubscription { get; private set; }
    public bool UserHasHadSubscriptionsBefore { get; private set; }
    public SubscriptionCoverage SubscriptionCoverage { get; private set; } = SubscriptionCoverage.PatientAtClinicOnly;
    public HA_PaymentType UserPaymentType { get; private set; } = HA_PaymentType.ptFree;
    public SubscriptionManager UserSubscriptionManager { get; private set; } = SubscriptionManager.None;
    public bool LoggedInViaSelfTraining { get; private set; }
    public string CreateDeviceUniqueIdentifier { get; private set; } = "";
    public string CreateRuntimePlatform { get; private set; } = "";
    public DateTime LastTrainingSessionCoveredByTherapist { get; private set; } = DateTime.MinValue;
    /// <summary>
    /// Read from StudyLabel; IsBwStudy2021Patient compares it with a fixed label.
    /// </summary>
    string studyLabel = "";

    /// <summary>
    /// Hashes from SetUserPassword that wait for the next WriteJson; null means no password change,
    /// and SetSaved and LoadFromJSON reset them.
    /// </summary>
    string newUserPass, newUserPassSASL;
    /// <summary>
    /// Dirty flag for this user's own fields; the attached patient keeps its own flag.
    /// </summary>
    bool dataSetChanged;

    static HA_User()
    {
        // With this exporter, JsonMapper.ToJson on a HA_User produces the WriteJson body instead
        // of LitJson's default member-by-member output.
        JsonMapper.RegisterExporter<HA_User>((u, w) => u.WriteJson(w));
    }

    public HA_User(HA_UserKind kind)
    {
        // A new user starts dirty so that it gets saved. It records the creating device and
        // platform and takes its country from the system locale.
        userKind = kind;
        dataSetChanged = true;
        CreateDeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        CreateRuntimePlatform = Application.platform.ToString();
        userCountry = ObdaRo.PaymentCountry.FromLangCode(GetSystemUnityLocale());
    }

    void Change<T>(ref T field, T value)
    {
        // Assigns and marks dirty only when the value differs under the type's default equality;
        // setting the same value leaves the flag alone.
        if (!EqualityComparer<T>.Default.Equals(field, value)) { field = value; dataSetChanged = true; }
    }

    // Two hashes of the password go to the server, never the password: hex SHA-256 of it, and a PBKDF2 (SASL style) key salted with the e-mail address.
    public static void PasswordHash(string email, string plainTextPassword, out string userPass, out string userPassSASL)
    {
        // A null password is hashed as the empty string.
        byte[] pw = Encoding.UTF8.GetBytes(plainTextPassword ?? "");
        using (var sha = SHA256.Create())
        {
            var sb = new StringBuilder();
            // Two lower-case hex digits per byte, so the 32-byte digest always gives 64
            // characters.
            foreach (byte b in sha.ComputeHash(pw)) sb.Append(b.ToString("x2"));
            userPass = sb.ToString();
        }
        // The salt ends with the trimmed, lower-cased e-mail, the same normalization as
        // SetUserEmail, so spaces or capitals in the address do not change the key; 4096
        // iterations, 32 bytes, Base64-encoded to 44 characters.
        using (var kdf = new Rfc2898DeriveBytes(pw, Encoding.UTF8.GetBytes("HeadApp-SASL-salt" + (email ?? "").Trim().ToLower()), 4096))
            userPassSASL = Convert.ToBase64String(kdf.GetBytes(32));
    }

    /// <summary>
    /// Stored trimmed and lower-cased.
    /// </summary>
    public void SetUserEmail(string s) { Change(ref userEmail, (s ?? "").Trim().ToLower()); }
    public void SetUserPassword(string plainText)
    {
        // Hashes with the current userEmail, so SetUserEmail must run first when both change. The
        // record is marked dirty even if the password is unchanged.
        PasswordHash(userEmail, plainText, out newUserPass, out newUserPassSASL);
        dataSetChanged = true;
    }
    public void SetUserCode(string s) { Change(ref userCode, s ?? ""); }
    public void SetUserPhone(string s) { Change(ref userPhone, s ?? ""); }
    public void SetUserStreet(string s) { Change(ref userStreet, s ?? ""); }
    public void SetUserZIP(string s) { Change(ref userZIP, s ?? ""); }
    public void SetUserCity(string s) { Change(ref userCity, s ?? ""); }
    public void SetUserFacility(string s) { Change(ref userFacility, s ?? ""); }
    public void SetFirstName(string s) { Change(ref firstName, s ?? ""); }
    public void SetSalutation(string s) { Change(ref salutation, s ?? ""); }
    public void SetUserCountry(string countryName)
    {
        var c = ObdaRo.PaymentCountry.FromNameNoFallback(countryName);
        // Unknown names are ignored: no change and no dirty flag.
        if (c != null && c != userCountry) { userCountry = c; dataSetChanged = true; }
    }
    public void SetUserHasAcceptedTermsOfService(bool b) { Change(ref userHasAcceptedTermsOfService, b); }
    public void SetUserID(HA_DataID id)
    {
        // This does not mark the record dirty; a null id becomes an unset one, and ShortUserID is
        // derived only the first time a set id arrives.
        userID = id ?? new HA_DataID();
        if (userID.IsSet() && ShortUserID.IsUnset()) ShortUserID.InitializeFromNewUserID(userID);
    }
    public void SetLastTreatedPatientUserID(HA_DataID id)
    {
        // A null id is stored as an unset id.
        if (id != lastTreatedPatientUserID) { lastTreatedPatientUserID = id ?? new HA_DataID(); dataSetChanged = true; }
    }
    public void SetMorePatientsLicensePurchaseNeededUntil(DateTime dt) { Change(ref morePatientsLicensePurchaseNeededUntil, dt); }

    public bool GetDataSetChanged() { return dataSetChanged || (patient != null && patient.GetDataSetChanged()); }
    public void SetSaved()
    {
        // Also discards the pending password hashes, so later WriteJson calls omit UserPass until
        // SetUserPassword runs again.
        dataSetChanged = false;
        newUserPass = newUserPassSASL = null;
        if (patient != null) patient.SetSaved();
    }

    // With data protection on, only the initial of the user code is shown.
    public string GetUserCode(bool hideName)
    {
        // With hideName, "Abc" gives "A***"; an empty code is returned unchanged.
        if (!hideName || string.IsNullOrEmpty(userCode)) return userCode;
        return userCode.Substring(0, 1) + "***";
    }

    public bool IsInsideDACH
    {
        get
        {
            // A known country decides. Otherwise the patient's speech setting, or failing that the
            // system locale, is checked for a language code starting with "de", such as "de-AT".
            if (userCountry != null)
                return userCountry.ApiName == "Germany" || userCountry.ApiName == "Austria" || userCountry.ApiName == "Switzerland";
            string lang = patient != null && !string.IsNullOrEmpty(patient.speech) ? patient.speech : GetSystemUnityLocale();
            return lang.StartsWith("de", StringComparison.OrdinalIgnoreCase);
        }
    }

    public bool IsBwStudy2021Patient() { return userKind == HA_UserKind.ukPatient && studyLabel == "BwStudy2021"; }

    public bool PatientIsOutTherapy()
    {
        // No recorded session (MinValue) counts as still in therapy; otherwise the patient is out
        // once more than PAT_OUT_OF_THERAPY_DURATION days have passed since the last session.
        DateTime last = patient != null ? patient.latestTherapySessionAt : DateTime.MinValue;
        return last == DateTime.MinValue ? false : last.AddDays(PAT_OUT_OF_THERAPY_DURATION) < DateTime.Now;
    }

    #region licence
    public HA_ModuleGroupLicense GetModuleGroupLicense(HA_ModuleGroups group)
    {
        // A group with no entry gets a licence that ended at MinValue, so callers never receive
        // null.
        return moduleGroupLicenses.TryGetValue(group, out var lic) ? lic : new HA_ModuleGroupLicense(DateTime.MinValue, false);
    }

    public List<HA_ModuleGroups> GetLicensedGroups()
    {
        var res = new List<HA_ModuleGroups>();
        foreach (var kv in moduleGroupLicenses)
            if (kv.Value.End >= DateTime.Now) res.Add(kv.Key);
        return res;
    }

    // The latest end of any module group licence (MinValue: never licensed).
    public DateTime SubscriptionEndDate()
    {
        DateTime end = DateTime.MinValue;
        foreach (var kv in moduleGroupLicenses)
            if (kv.Value.End > end) end = kv.Value.End;
        return end;
    }

    // Called on the logged in user; patientUser is the patient to train (or null for the overall state).
    public HA_LicenseState CheckLicenseState(HA_ModuleGroups group, HA_User patientUser)
    {
        DateTime now = DateTime.Now;
        // HA_ModuleGroups.Unknown means any group: the latest end over all groups is used.
        DateTime end = group == HA_ModuleGroups.Unknown ? SubscriptionEndDate() : GetModuleGroupLicense(group).End;
        // A paid patient's own licence can extend the end. If the therapist's group ended last
        // week and the patient's ends next month, next month counts.
        if (patientUser != null && patientUser != this && patientUser.UserPaymentType == HA_PaymentType.ptPaid)
        {
            DateTime patEnd = group == HA_ModuleGroups.Unknown ? patientUser.SubscriptionEndDate() : patientUser.GetModuleGroupLicense(group).End;
            if (patEnd > end) end = patEnd;
        }
        if (end < now)
        {
            // An expired end counts as total runout when no group at all is still active;
            // otherwise only this group lacks a licence.
            if (group == HA_ModuleGroups.Unknown || SubscriptionEndDate() < now) return HA_LicenseState.lsTotalIsRunout;
            return HA_LicenseState.lsGroupNotLicensed;
        }
        // the patient count is checked once the group is licensed: its grace days must not open an unlicensed group
        if (userKind == HA_UserKind.ukTherapist && PatientCounters != null && maxPatientCount <= UNLIMITED_PATIENT_COUNT
            && PatientCounters.UsingLicense > maxPatientCount)
        {
            // Patients with their own active paid licence bypass the limit. With maxPatientCount
            // 10 and UsingLicense 11, others get lsNumPatsRunoutSoon while the grace deadline lies
            // ahead, and lsNumPatsIsRunout after it.
            bool patientHasOwnLicense = patientUser != null && patientUser != this && patientUser.UserPaymentType == HA_PaymentType.ptPaid
                && (group == HA_ModuleGroups.Unknown ? patientUser.SubscriptionEndDate() : patientUser.GetModuleGroupLicense(group).End) >= now;
            if (!patientHasOwnLicense)
                return morePatientsLicensePurchaseNeededUntil > now ? HA_LicenseState.lsNumPatsRunoutSoon : HA_LicenseState.lsNumPatsIsRunout;
        }
        // Warns when the end lies within LICENSE_RUNOUT_WARNING_DAYS of now, unless the end's year
        // is 2100 or later.
        if (end.Year < 2100 && end < now.AddDays(LICENSE_RUNOUT_WARNING_DAYS)) return HA_LicenseState.lsTotalRunoutSoon;
        return HA_LicenseState.lsLicenseOK;
    }
    #endregion

    #region JSON
    public void LoadFromJSON(JsonData json, HA_Patient pat, bool wasSelfTrainingLogin)
    {
        // Fields are assigned directly rather than through the setters, so values are kept as the
        // server sends them (the e-mail is not lower-cased), and missing keys take the readers'
        // defaults.
        patient = pat;
        // The current kind is the default, so a missing UserKind keeps what the constructor set.
        userKind = HA_JsonRead.Enum(json, "UserKind", userKind);
        SetUserID(HA_JsonRead.ID(json, "UserID"));
        // A fresh ShortUserID replaces any that SetUserID just derived. It is filled from the JSON
        // only when an override exists or the id is set.
        ShortUserID = new ShortUserID();
        if (HA_JsonRead.Has(json, "ShortUserIDOverride") || userID.IsSet()) ShortUserID.InitializeFromJSON(json);
        userCode = HA_JsonRead.Str(json, "UserCode");
        userEmail = HA_JsonRead.Str(json, "UserEmail");
        userPhone = HA_JsonRead.Str(json, "UserPhone");
        userStreet = HA_JsonRead.Str(json, "UserStreet");
        userZIP = HA_JsonRead.Str(json, "UserZIP");
        userCity = HA_JsonRead.Str(json, "UserCity");
        userFacility = HA_JsonRead.Str(json, "UserFacility");
        firstName = HA_JsonRead.Str(json, "FirstName");
        salutation = HA_JsonRead.Str(json, "Salutation");
        string country = HA_JsonRead.Str(json, "UserCountry");
        // A missing or unknown country falls back to the system locale's country.
        userCountry = (string.IsNullOrEmpty(country) ? null : ObdaRo.PaymentCountry.FromAPINameNoFallback(country))
            ?? ObdaRo.PaymentCountry.FromLangCode(GetSystemUnityLocale());
        userEmailConfirmDate = HA_JsonRead.Date(json, "UserEmailConfirmDate");
        userHasAcceptedTermsOfService = HA_JsonRead.Bool(json, "UserHasAcceptedTermsOfService");
        maxPatientCount = HA_JsonRead.Int(json, "MaxPatientCount");
        lastTreatedPatientUserID = HA_JsonRead.ID(json, "LastTreatedPatientUserID");
        morePatientsLicensePurchaseNeededUntil = HA_JsonRead.Date(json, "MorePatientsLicensePurchaseNeededUntil");
        therapistLogoImageID = HA_JsonRead.Str(json, "TherapistLogoImageID");
        therapistLogoImageDisplayName = HA_JsonRead.Str(json, "TherapistLogoImageDisplayName");
        therapistLogoWidthPercent = HA_JsonRead.Int(json, "TherapistLogoWidthPercent", 100);
        userModuleFilter = new List<ModuleFilter>();
        // Entries that do not parse as a ModuleFilter name are skipped.
        if (HA_JsonRead.Has(json, "UserModuleFilter") && json["UserModuleFilter"].IsArray)
            for (int i = 0; i < json["UserModuleFilter"].Count; i++)
                if (Enum.TryParse((string)json["UserModuleFilter"][i], out ModuleFilter mf)) userModuleFilter.Add(mf);
        therapistLicenseCoversHomeUsage = HA_JsonRead.Bool(json, "TherapistLicenseCoversHomeUsage");
        CreateDeviceUniqueIdentifier = HA_JsonRead.Str(json, "CreateDeviceUniqueIdentifier");
        CreateRuntimePlatform = HA_JsonRead.Str(json, "CreateRuntimePlatform");
        LastTrainingSessionCoveredByTherapist = HA_JsonRead.Date(json, "LastTrainingSessionCoveredByTherapist");
        studyLabel = HA_JsonRead.Str(json, "StudyLabel");

        // licence data, as the server grants it
        moduleGroupLicenses.Clear();
        // Entries with an Unknown or unparsable group, or no parseable end, are dropped; if a
        // group is listed twice, the last entry wins.
        if (HA_JsonRead.Has(json, "ModuleGroupLicenses") && json["ModuleGroupLicenses"].IsArray)
        {
            JsonData lics = json["ModuleGroupLicenses"];
            for (int i = 0; i < lics.Count; i++)
            {
                var g = HA_JsonRead.Enum(lics[i], "Group", HA_ModuleGroups.Unknown);
                DateTime end = HA_JsonRead.Date(lics[i], "End");
                if (g != HA_ModuleGroups.Unknown && end > DateTime.MinValue)
                    moduleGroupLicenses[g] = new HA_ModuleGroupLicense(end, HA_JsonRead.Bool(lics[i], "DoShowSubscriptionEndWarning"));
            }
        }
        HasAutoRenewingSubscription = HA_JsonRead.Bool(json, "HasAutoRenewingSubscription");
        UserHasHadSubscriptionsBefore = HA_JsonRead.Bool(json, "UserHasHadSubscriptionsBefore");
        SubscriptionCoverage = HA_JsonRead.Enum(json, "SubscriptionCoverage", SubscriptionCoverage.PatientAtClinicOnly);
        UserPaymentType = HA_JsonRead.Enum(json, "PaymentType", HA_PaymentType.ptFree);
        UserSubscriptionManager = HA_JsonRead.Enum(json, "SubscriptionManager", SubscriptionManager.None);

        // Comes from the caller, not from the JSON.
        LoggedInViaSelfTraining = wasSelfTrainingLogin;
        newUserPass = newUserPassSASL = null;
        // Cleared last, after all assignments, so loaded data counts as saved.
        dataSetChanged = false;
    }

    // The upsertUser body: what the user may change. Licence data is the server's and is not sent.
    void WriteJson(JsonWriter w)
    {
        // Every key is written on each call except UserPass and UserPassSASL, which appear only
        // between SetUserPassword and SetSaved; unset ids and MinValue dates become empty strings.
        w.WriteObjectStart();
        HA_JsonRead.Prop(w, "UserID", userID.IsSet() ? userID.ToJsonValue() : "");
        // UserKind and the filters go out as member names, which HA_JsonRead.Enum and the filter
        // loop in LoadFromJSON parse back.
        HA_JsonRead.Prop(w, "UserKind", userKind.ToString());
        HA_JsonRead.Prop(w, "PatientID", patient != null && patient.patientID.IsSet() ? patient.patientID.ToJsonValue() : "");
        HA_JsonRead.Prop(w, "UserCode", userCode);
        HA_JsonRead.Prop(w, "UserEmail", userEmail);
        if (newUserPass != null)
        {
            HA_JsonRead.Prop(w, "UserPass", newUserPass);
            HA_JsonRead.Prop(w, "UserPassSASL", newUserPassSASL);
        }
        HA_JsonRead.Prop(w, "UserPhone", userPhone);
        HA_JsonRead.Prop(w, "UserStreet", userStreet);
        HA_JsonRead.Prop(w, "UserZIP", userZIP);
        HA_JsonRead.Prop(w, "UserCity", userCity);
        HA_JsonRead.Prop(w, "UserFacility", userFacility);
        HA_JsonRead.Prop(w, "FirstName", firstName);
        HA_JsonRead.Prop(w, "Salutation", salutation);
        HA_JsonRead.Prop(w, "UserCountry", userCountry != null ? userCountry.ApiName : "");
        HA_JsonRead.Prop(w, "UserHasAcceptedTermsOfService", userHasAcceptedTermsOfService);
        HA_JsonRead.Prop(w, "LastTreatedPatientUserID", lastTreatedPatientUserID.IsSet() ? lastTreatedPatientUserID.ToJsonValue() : "");
        HA_JsonRead.Prop(w, "MorePatientsLicensePurchaseNeededUntil", HA_JsonRead.DateOut(morePatientsLicensePurchaseNeededUntil));
        HA_JsonRead.Prop(w, "TherapistLogoImageID", therapistLogoImageID);
        HA_JsonRead.Prop(w, "TherapistLogoImageDisplayName", therapistLogoImageDisplayName);
        HA_JsonRead.Prop(w, "TherapistLogoWidthPercent", therapistLogoWidthPercent);
        w.WritePropertyName("UserModuleFilter");
        w.WriteArrayStart();
        foreach (var f in userModuleFilter) w.Write(f.ToString());
        w.WriteArrayEnd();
        HA_JsonRead.Prop(w, "TherapistLicenseCoversHomeUsage", therapistLicenseCoversHomeUsage);
        HA_JsonRead.Prop(w, "CreateDeviceUniqueIdentifier", CreateDeviceUniqueIdentifier);
        HA_JsonRead.Prop(w, "CreateRuntimePlatform", CreateRuntimePlatform);
        w.WriteObjectEnd();
    }
    #endregion
}
