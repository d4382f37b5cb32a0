/*
 * Immutable VIPL settings: one flag on top of the common fields. There is a LitJson exporter, a
 * JSON constructor reading the same key, and a factory and container, keyed by int, that build it
 * per patient.
 */
using LitJson;

// VIPL settings: memory component (the plan is hidden while solving), train duration.
public class HA_VIPL_Param : TrainingParamBase<HA_VIPL_Param, int>
{
    public bool WithMemoryComponent { get; private set; }

    public HA_VIPL_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
        WithMemoryComponent = false;
    }

    /// <summary>
    /// Defaults come first; the stored flag replaces them only when the key is present.
    /// </summary>
    public HA_VIPL_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        WithMemoryComponent = ReadBool(json, "WithMemoryComponent", WithMemoryComponent);
    }

    /// <summary>
    /// Returns this same instance when nothing changes, otherwise a copy from CloneWith.
    /// </summary>
    public HA_VIPL_Param CloneAndChangeWithMemoryComponent(bool v) { return v == WithMemoryComponent ? this : CloneWith(p => p.WithMemoryComponent = v); }

    static HA_VIPL_Param()
    {
        JsonMapper.RegisterExporter<HA_VIPL_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("WithMemoryComponent"); w.Write(p.WithMemoryComponent);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VIPL_Param_Factory : TrainingParamFactory<HA_VIPL_Param, int>
{
    public HA_VIPL_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_VIPL_Param(patient); }
    public HA_VIPL_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_VIPL_Param(json, patient); }
}

public class HA_VIPL_Param_Container : TrainingParamContainer<HA_VIPL_Param, HA_VIPL_Param_Factory, int>
{
}
