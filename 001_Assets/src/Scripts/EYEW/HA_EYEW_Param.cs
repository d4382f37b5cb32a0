/*
 * Holds one patient's EYEW settings and moves them to and from JSON. A new param turns both flags
 * on and passes -4 to the base. The JSON constructor first builds those defaults, then calls
 * ReadCommon and reads each flag with its current value as the fallback. Changes go through the
 * CloneAndChange methods, and the factory and container let the generic training code create
 * params for a patient.
 */
using LitJson;

// EYEW settings: TrainDuration counts scenes (<= 0: no limit), "don't know" answer, sound.
public class HA_EYEW_Param : TrainingParamBase<HA_EYEW_Param, int>
{
    public bool AllowDontKnow { get; private set; }
    public bool WithSound { get; private set; }

    public HA_EYEW_Param(HA_Patient aPatient) : base(aPatient, -4)
    {
        AllowDontKnow = true;
        WithSound = true;
    }

    public HA_EYEW_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        AllowDontKnow = ReadBool(json, "AllowDontKnow", AllowDontKnow);
        WithSound = ReadBool(json, "WithSound", WithSound);
    }

    /// <summary>
    /// An equal value returns this same object; only a different value produces a modified clone.
    /// </summary>
    public HA_EYEW_Param CloneAndChangeAllowDontKnow(bool v) { return v == AllowDontKnow ? this : CloneWith(p => p.AllowDontKnow = v); }
    public HA_EYEW_Param CloneAndChangeWithSound(bool v) { return v == WithSound ? this : CloneWith(p => p.WithSound = v); }

    static HA_EYEW_Param()
    {
        // The exporter writes the common fields first, then both flags, under the same keys the
        // JSON constructor reads.
        JsonMapper.RegisterExporter<HA_EYEW_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("AllowDontKnow"); w.Write(p.AllowDontKnow);
            w.WritePropertyName("WithSound"); w.Write(p.WithSound);
            w.WriteObjectEnd();
        });
    }
}

public class HA_EYEW_Param_Factory : TrainingParamFactory<HA_EYEW_Param, int>
{
    public HA_EYEW_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_EYEW_Param(patient); }
    public HA_EYEW_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_EYEW_Param(json, patient); }
}

public class HA_EYEW_Param_Container : TrainingParamContainer<HA_EYEW_Param, HA_EYEW_Param_Factory, int>
{
}
