/*
 * Holds a patient's ALER settings with fixed default, minimum and maximum values per setting. A
 * new param starts from the defaults; the JSON constructor then overwrites only the keys present.
 * The properties have private setters, so changes are made through the CloneAndChange methods,
 * which return a modified copy, or the same instance when every value is unchanged. The static
 * constructor registers the LitJson exporter that writes the common part and then the same keys
 * the reader uses. The factory and the empty container plug this type into the generic param
 * storage, with an int extra argument that ALER does not use.
 */
using LitJson;

// ALER settings: stimuli per task, reaction limits (ms; a negative MaxReactiontime means "set automatically"), sound, train duration.
public class HA_ALER_Param : TrainingParamBase<HA_ALER_Param, int>
{
    public static int NumStimPerTaskMIN = 10;
    public static int NumStimPerTaskMAX = 60;
    public static int NumStimPerTaskDEFAULT = 20;
    public static int TrainDurationMIN = 5;
    public static int TrainDurationMAX = 60;
    public static int MaxReactiontimeMIN = 500;
    public static int MaxReactiontimeMAX = 3000;
    public static int MaxReactiontimeDEFAULT = -1500;
    public static int InterstimDistMIN = 500;
    public static int InterstimDistMAX = 3000;
    public static int InterstimDistDEFAULT = 1500;
    public static int MinReactionTimeAdaptiveMIN = 100;
    public static int MinReactionTimeAdaptiveMAX = 1000;
    public static int MinReactionTimeAdaptiveDEFAULT = 250;

    /// <summary>
    /// Set only in the constructors and inside the CloneWith callbacks below.
    /// </summary>
    public int NumStimPerTask { get; private set; }
    public int MaxReactiontime { get; private set; }
    public int InterstimDist { get; private set; }
    public int MinReactionTimeAdaptive { get; private set; }
    public bool UseNotificationSound { get; private set; }

    public HA_ALER_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
        NumStimPerTask = NumStimPerTaskDEFAULT;
        MaxReactiontime = MaxReactiontimeDEFAULT;
        InterstimDist = InterstimDistDEFAULT;
        MinReactionTimeAdaptive = MinReactionTimeAdaptiveDEFAULT;
        UseNotificationSound = true;
    }

    /// <summary>
    /// Chaining to the patient constructor sets the defaults first, and each ReadInt gets the
    /// current value as its fallback, so a missing key keeps its default.
    /// </summary>
    public HA_ALER_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        NumStimPerTask = ReadInt(json, "NumStimPerTask", NumStimPerTask);
        MaxReactiontime = ReadInt(json, "MaxReactiontime", MaxReactiontime);
        InterstimDist = ReadInt(json, "InterstimDist", InterstimDist);
        MinReactionTimeAdaptive = ReadInt(json, "MinReactionTimeAdaptive", MinReactionTimeAdaptive);
        UseNotificationSound = ReadBool(json, "UseNotificationSound", UseNotificationSound);
    }

    /// <summary>
    /// Returns this when v already matches, so no copy is made for a no-op change.
    /// </summary>
    public HA_ALER_Param CloneAndChangeNumStimPerTask(int v) { return v == NumStimPerTask ? this : CloneWith(p => p.NumStimPerTask = v); }
    public HA_ALER_Param CloneAndChangeUseNotificationSound(bool v) { return v == UseNotificationSound ? this : CloneWith(p => p.UseNotificationSound = v); }
    /// <summary>
    /// All three reaction values change in one copy; only when all three match is the same instance
    /// returned.
    /// </summary>
    public HA_ALER_Param CloneAndChangeReactionParams(int maxReactiontime, int interstimDist, int minReactionTimeAdaptive)
    {
        if (maxReactiontime == MaxReactiontime && interstimDist == InterstimDist && minReactionTimeAdaptive == MinReactionTimeAdaptive)
            return this;
        return CloneWith(p => { p.MaxReactiontime = maxReactiontime; p.InterstimDist = interstimDist; p.MinReactionTimeAdaptive = minReactionTimeAdaptive; });
    }

    /// <summary>
    /// A static constructor runs before the first instance exists, so the exporter is registered
    /// before any HA_ALER_Param can be serialized.
    /// </summary>
    static HA_ALER_Param()
    {
        JsonMapper.RegisterExporter<HA_ALER_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            // These keys match those read in the JSON constructor, so a written param reads back
            // with the same values.
            w.WritePropertyName("NumStimPerTask"); w.Write(p.NumStimPerTask);
            w.WritePropertyName("MaxReactiontime"); w.Write(p.MaxReactiontime);
            w.WritePropertyName("InterstimDist"); w.Write(p.InterstimDist);
            w.WritePropertyName("MinReactionTimeAdaptive"); w.Write(p.MinReactionTimeAdaptive);
            w.WritePropertyName("UseNotificationSound"); w.Write(p.UseNotificationSound);
            w.WriteObjectEnd();
        });
    }
}

public class HA_ALER_Param_Factory : TrainingParamFactory<HA_ALER_Param, int>
{
    /// <summary>
    /// The int extra argument is ignored; ALER has one param per patient.
    /// </summary>
    public HA_ALER_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_ALER_Param(patient); }
    public HA_ALER_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_ALER_Param(json, patient); }
}

/// <summary>
/// All behaviour comes from the generic container with the ALER factory.
/// </summary>
public class HA_ALER_Param_Container : TrainingParamContainer<HA_ALER_Param, HA_ALER_Param_Factory, int>
{
}
