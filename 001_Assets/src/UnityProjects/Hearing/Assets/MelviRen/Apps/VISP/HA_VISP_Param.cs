/*
 * Holds a patient's VISP training settings, built either fresh or from JSON, and registers a
 * LitJson exporter that writes only the common fields. The factory and container plug the type
 * into the generic training-param machinery, and the factory ignores its int argument.
 */
using LitJson;

// VISP settings: train duration (minutes, <= 0: no limit).
public class HA_VISP_Param : TrainingParamBase<HA_VISP_Param, int>
{
    public static int TrainDurationMIN = 5;
    public static int TrainDurationMAX = 60;

    public HA_VISP_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
    }

    /// <summary>
    /// Chains to the patient constructor first, so ReadCommon runs on an object that is already
    /// initialised.
    /// </summary>
    public HA_VISP_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
    }

    /// <summary>
    /// Runs once before the type is first used, so the exporter is registered before any instance
    /// reaches JsonMapper.
    /// </summary>
    static HA_VISP_Param()
    {
        JsonMapper.RegisterExporter<HA_VISP_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VISP_Param_Factory : TrainingParamFactory<HA_VISP_Param, int>
{
    public HA_VISP_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_VISP_Param(patient); }
    public HA_VISP_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_VISP_Param(json, patient); }
}

public class HA_VISP_Param_Container : TrainingParamContainer<HA_VISP_Param, HA_VISP_Param_Factory, int>
{
}
