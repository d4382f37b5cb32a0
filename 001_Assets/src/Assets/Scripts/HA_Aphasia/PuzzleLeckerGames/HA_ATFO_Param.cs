/*
 * Immutable ATFO settings with JSON reading and writing. Defaults are set first; the JSON
 * constructor then overrides the fields it finds. Each change goes through a CloneAndChange method
 * that returns a new instance. The static constructor registers the LitJson exporter that writes
 * the same keys the JSON constructor reads.
 */
using LitJson;

// ATFO settings: aphasia mode (pictures/words), time limit, spoken words, stars per level, train duration.
public class HA_ATFO_Param : TrainingParamBase<HA_ATFO_Param, int>
{
    public static int TrainDurationMIN = 5;
    public static int TrainDurationMAX = 60;
    public static int StarsPerLevelDEFAULT = 15;

    public bool WithTimelimit { get; private set; }
    public bool AuditiveMode { get; private set; }
    public ATFO_AphasiaMode AphasiaMode { get; private set; }
    public int StarsPerLevel { get; private set; }

    /// <summary>
    /// Defaults: no time limit, no spoken words, picture-to-picture mode, and StarsPerLevelDEFAULT
    /// stars per level.
    /// </summary>
    public HA_ATFO_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
        WithTimelimit = false;
        AuditiveMode = false;
        AphasiaMode = ATFO_AphasiaMode.amImageImage;
        StarsPerLevel = StarsPerLevelDEFAULT;
    }

    /// <summary>
    /// Chains to the default constructor, so each Read call gets the default as its fallback value
    /// for a missing key.
    /// </summary>
    public HA_ATFO_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        WithTimelimit = ReadBool(json, "WithTimelimit", WithTimelimit);
        AuditiveMode = ReadBool(json, "AuditiveMode", AuditiveMode);
        AphasiaMode = ReadEnum(json, "AphasiaMode", AphasiaMode);
        StarsPerLevel = ReadInt(json, "StarsPerLevel", StarsPerLevel);
    }

    /// <summary>
    /// Each CloneAndChange method returns this same instance when the value is already set.
    /// Otherwise it returns a copy from CloneWith with that one property changed.
    /// </summary>
    public HA_ATFO_Param CloneAndChangeWithTimelimit(bool v) { return v == WithTimelimit ? this : CloneWith(p => p.WithTimelimit = v); }
    public HA_ATFO_Param CloneAndChangeAuditiveMode(bool v) { return v == AuditiveMode ? this : CloneWith(p => p.AuditiveMode = v); }
    public HA_ATFO_Param CloneAndChangeAphasiaMode(ATFO_AphasiaMode v) { return v == AphasiaMode ? this : CloneWith(p => p.AphasiaMode = v); }
    public HA_ATFO_Param CloneAndChangeStarsPerLevel(int v) { return v == StarsPerLevel ? this : CloneWith(p => p.StarsPerLevel = v); }

    /// <summary>
    /// Runs once before the first use of the type. Any key added here must also be read in the JSON
    /// constructor.
    /// </summary>
    static HA_ATFO_Param()
    {
        JsonMapper.RegisterExporter<HA_ATFO_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("WithTimelimit"); w.Write(p.WithTimelimit);
            w.WritePropertyName("AuditiveMode"); w.Write(p.AuditiveMode);
            // Written as the enum name, matching ReadEnum on load.
            w.WritePropertyName("AphasiaMode"); w.Write(p.AphasiaMode.ToString());
            w.WritePropertyName("StarsPerLevel"); w.Write(p.StarsPerLevel);
            w.WriteObjectEnd();
        });
    }
}

public class HA_ATFO_Param_Factory : TrainingParamFactory<HA_ATFO_Param, int>
{
    /// <summary>
    /// The int key is ignored, because ATFO keeps a single param per patient.
    /// </summary>
    public HA_ATFO_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_ATFO_Param(patient); }
    public HA_ATFO_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_ATFO_Param(json, patient); }
}

public class HA_ATFO_Param_Container : TrainingParamContainer<HA_ATFO_Param, HA_ATFO_Param_Factory, int>
{
}

public class HA_ATFO_Result_Container : TrainingResultContainer<HA_ATFO_Result, HA_ATFO_Param, ATFO_ResultConstructorArgs, ATFO_ResultFactory,
    ObdaRo.ATFO, int, ObdaRo.ATFOTrainNameReturner, int>
{
}
