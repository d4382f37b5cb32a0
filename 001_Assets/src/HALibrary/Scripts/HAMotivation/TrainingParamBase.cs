/*
 * Holds the ID, owning patient and train duration that the module params share, plus JSON read and
 * write helpers and copy-on-change. NeedsSaving reports true while ParamID is unset, and
 * SetIDAfterSave stores the ID a save returns. CloneWith gives every changed copy a fresh ID
 * again, so each change must be saved anew. ReadCommon, WriteCommon and the Read helpers are
 * protected, for the subclasses' own JSON code.
 */
using System;
using LitJson;

// Common part of the module params written here: ID, owner, train duration (minutes; <= 0 means
// "no limit", the absolute value is the last chosen limit) and copy-on-change.
public abstract class TrainingParamBase<TSelf, ExtraArgsType> : TrainingParam<ExtraArgsType>
    where TSelf : TrainingParamBase<TSelf, ExtraArgsType>
{
    public HA_DataID ParamID { get; protected set; }
    protected HA_DataID PatientID;
    public int TrainDuration { get; protected set; }

    /// <summary>
    /// A null patient does not throw: PatientID becomes a fresh HA_DataID instead. ParamID starts
    /// fresh as well.
    /// </summary>
    protected TrainingParamBase(HA_Patient aPatient, int defaultTrainDuration)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient != null ? aPatient.patientID : new HA_DataID();
        TrainDuration = defaultTrainDuration;
    }

    protected void ReadCommon(JsonData json)
    {
        if (json == null)
            return;
        // A missing or null ParamID keeps the fresh ID from the constructor, so such a param still
        // needs saving.
        if (json.Keys.Contains("ParamID") && json["ParamID"] != null)
            ParamID = new HA_DataID(json, "ParamID");
        // A missing key keeps the current value, so the constructor's default survives partial
        // JSON.
        TrainDuration = ReadInt(json, "TrainDuration", TrainDuration);
    }

    public HA_DataID GetID() { return ParamID; }
    public bool NeedsSaving() { return ParamID.IsUnset(); }
    public void SetIDAfterSave(HA_DataID newID) { ParamID = newID; }
    /// <summary>
    /// Only the patient ID is compared and extraArgs is ignored here, so patient must not be null.
    /// Being virtual, subclasses can compare their extra arguments too.
    /// </summary>
    public virtual bool IsAssociatedWithPatient(HA_Patient patient, ExtraArgsType extraArgs) { return patient.patientID == PatientID; }

    // a changed copy is a new, unsaved param; an unchanged value keeps this one
    protected TSelf CloneWith(Action<TSelf> change)
    {
        // MemberwiseClone is shallow, so reference fields of the copy are shared with the
        // original.
        var copy = (TSelf)MemberwiseClone();
        change(copy);
        // The ID is reset after change runs, so even a change that touches ParamID yields an
        // unsaved copy.
        copy.ParamID = new HA_DataID();
        return copy;
    }

    public TSelf CloneAndChangeTrainDuration(int newTrainDuration)
    {
        // Example: with TrainDuration 20, asking for 20 returns this same instance, while asking
        // for -20 (no limit, last limit 20) returns a new unsaved copy.
        return newTrainDuration == TrainDuration ? (TSelf)this : CloneWith(p => p.TrainDuration = newTrainDuration);
    }

    protected void WriteCommon(JsonWriter writer)
    {
        writer.WritePropertyName("ParamID"); writer.Write(ParamID.ToJsonValue());
        writer.WritePropertyName("TrainDuration"); writer.Write(TrainDuration);
    }

    /// <summary>
    /// Each reader returns def when json is null, the key is absent or its value is null; a present
    /// value is cast without a type check.
    /// </summary>
    protected static int ReadInt(JsonData json, string key, int def)
    {
        return json != null && json.Keys.Contains(key) && json[key] != null ? ObdaRo.JSON.GetInt(json, key) : def;
    }
    protected static bool ReadBool(JsonData json, string key, bool def)
    {
        return json != null && json.Keys.Contains(key) && json[key] != null ? (bool)json[key] : def;
    }
    protected static string ReadString(JsonData json, string key, string def)
    {
        return json != null && json.Keys.Contains(key) && json[key] != null ? (string)json[key] : def;
    }
    protected static TEnum ReadEnum<TEnum>(JsonData json, string key, TEnum def) where TEnum : struct
    {
        if (json == null || !json.Keys.Contains(key) || json[key] == null)
            return def;
        // Enums are accepted either as a number or as a name. An unknown name falls back to def,
        // but Enum.ToObject converts any number, even one that no member has.
        if (json[key].IsInt)
            return (TEnum)Enum.ToObject(typeof(TEnum), (int)json[key]);
        TEnum val;
        return Enum.TryParse((string)json[key], out val) ? val : def;
    }
}
