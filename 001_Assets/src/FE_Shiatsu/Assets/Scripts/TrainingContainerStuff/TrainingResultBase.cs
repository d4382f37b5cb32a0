/*
 * Holds what every module result shares and writes it to JSON ahead of the module's own fields.
 * Each setter goes through Set or the activity callback into Changed, which marks the result dirty
 * and moves the end time up to now, so the end time follows the last change. SetIDAfterSave clears
 * the dirty mark after a server save, and NeedsSaving reports true only for a dirty result whose
 * start time has been set. Subclasses supply the level and percent and register their exporter
 * through RegisterJson.
 */
using System;
using LitJson;

// Common part of the module results written here: IDs, owner, param, start/end time, points,
// activity, pause; any change marks the result as unsaved until the server gave it an ID.
public abstract class TrainingResultBase<ParamType, ExtraArgsType> : TrainingResult<ParamType, ExtraArgsType>
    where ParamType : TrainingParamBase<ParamType, ExtraArgsType>
{
    /// <summary>
    /// Replaced by the server's IDs in SetIDAfterSave.
    /// </summary>
    protected HA_DataID ResultID = new HA_DataID();
    protected HA_DataID SessionID = new HA_DataID();
    protected readonly HA_DataID PatientID;
    protected readonly ParamType Param;
    readonly TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
    readonly TherapyPlanData.TherapyPlanEntry therapyPlanEntry;
    protected bool DataSetChanged;

    /// <summary>
    /// MinValue means the task has not started; NeedsSaving stays false until StartDT is set.
    /// </summary>
    DateTime startDT = DateTime.MinValue;
    DateTime endDT = DateTime.MinValue;
    int gamePoints;
    int pause;
    // scenes call activity.Set(actionsPerMinute)
    public readonly ChangeTracked.Property<float> activity;

    protected TrainingResultBase(HA_Patient aPatient, ParamType aParam, TherapyPlanData.TherapyPlanDayEntry aTherapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry aTherapyPlanEntry)
    {
        PatientID = aPatient.patientID;
        Param = aParam;
        therapyPlanDayEntry = aTherapyPlanDayEntry;
        therapyPlanEntry = aTherapyPlanEntry;
        // Every activity change calls Changed, so it marks the result dirty like the other
        // setters.
        activity = new ChangeTracked.Property<float>(0f, Changed);
    }

    protected void Changed()
    {
        DataSetChanged = true;
        // The end time only moves forward; changes never set it back.
        if (DateTime.Now > endDT)
            endDT = DateTime.Now;
    }

    protected void Set<T>(ref T field, T value)
    {
        // Equals is object.Equals, so an unchanged value neither marks the result dirty nor moves
        // the end time.
        if (Equals(field, value))
            return;
        field = value;
        Changed();
    }

    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        ResultID = newResultID;
        SessionID = sessionID;
        // A later change marks the result dirty again, so it is sent once more with its new ID.
        DataSetChanged = false;
    }
    /// <summary>
    /// Unlike SetIDAfterSave, this leaves the dirty mark as it is.
    /// </summary>
    public void SetSessionID(HA_DataID sessionID) { SessionID = sessionID; }
    public HA_DataID GetPatientID() { return PatientID; }
    public ParamType GetParam() { return Param; }
    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry() { return therapyPlanDayEntry; }
    public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry() { return therapyPlanEntry; }
    public bool IsAssociatedWithPatient(HA_Patient patient) { return PatientID == patient.patientID; }

    public DateTime StartDT { get { return startDT; } set { Set(ref startDT, value); } }
    public DateTime GetStartDT() { return startDT; }
    /// <summary>
    /// No setter: the end time is moved only by Changed.
    /// </summary>
    public DateTime EndDT { get { return endDT; } }
    public DateTime GetEndDT() { return endDT; }
    public int GamePoints { get { return gamePoints; } set { Set(ref gamePoints, value); } }
    public int GetGamePoints() { return gamePoints; }
    public float Activity { get { return activity.Get(); } set { activity.Set(value); } }
    public int PauseDuration { get { return pause; } set { Set(ref pause, value); } }

    public abstract int GetLevel();
    // level counted over all difficulties of the module, as the results overview shows it
    public virtual int GetSessionLevel() { return GetLevel(); }
    public abstract float GetCorrectPercent();
    // a result is sent when something happened in it
    public virtual bool NeedsSaving() { return DataSetChanged && startDT != DateTime.MinValue; }

    // the result's JSON: the common part, then the module's own fields
    protected static void RegisterJson<T>(Action<T, JsonWriter> writeOwn) where T : TrainingResultBase<ParamType, ExtraArgsType>
    {
        // The exporter is registered for the concrete result type T, so each module calls this
        // once for its own class.
        JsonMapper.RegisterExporter<T>((r, w) =>
        {
            w.WriteObjectStart();
            r.WriteCommon(w);
            writeOwn(r, w);
            w.WriteObjectEnd();
        });
    }

    /// <summary>
    /// Writes each name and value pair in the order given.
    /// </summary>
    protected static void WriteInts(JsonWriter w, params (string name, int value)[] fields)
    {
        foreach (var f in fields)
        {
            w.WritePropertyName(f.name);
            w.Write(f.value);
        }
    }

    protected void WriteCommon(JsonWriter writer)
    {
        writer.WritePropertyName("ResultID"); writer.Write(ResultID.ToJsonValue());
        writer.WritePropertyName("SessionID"); writer.Write(SessionID.ToJsonValue());
        writer.WritePropertyName("ParamID"); writer.Write(Param.ParamID.ToJsonValue());
        // The "o" format writes a round-trip ISO 8601 timestamp, for example
        // 2020-01-31T14:05:00.0000000+01:00 for a local time.
        writer.WritePropertyName("StartDT"); writer.Write(startDT.ToString("o"));
        writer.WritePropertyName("EndDT"); writer.Write(endDT.ToString("o"));
        writer.WritePropertyName("GamePoints"); writer.Write(gamePoints);
        writer.WritePropertyName("Activity"); writer.Write(activity.Get());
        writer.WritePropertyName("PauseDuration"); writer.Write(pause);
        // These three are computed by the subclass when the JSON is written, not stored.
        writer.WritePropertyName("CurrentLevel"); writer.Write(GetLevel());
        writer.WritePropertyName("SessionLevel"); writer.Write(GetSessionLevel());
        writer.WritePropertyName("CorrectPercent"); writer.Write(GetCorrectPercent());
    }
}
