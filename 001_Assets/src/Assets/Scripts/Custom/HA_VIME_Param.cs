/*
 * Holds the VIME settings: only the common fields, with a default train duration of -30, which
 * TrainingEndTime reads as no limit. The JSON constructor reads the common fields over those
 * defaults, and the exporter writes them back. The factory ignores its int argument.
 */
using LitJson;

// VIME settings: train duration (minutes, <= 0: no limit).
public class HA_VIME_Param : TrainingParamBase<HA_VIME_Param, int>
{
    public static int TrainDurationMIN = 5;
    public static int TrainDurationMAX = 60;

    public HA_VIME_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
    }

    public HA_VIME_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
    }

    static HA_VIME_Param()
    {
        JsonMapper.RegisterExporter<HA_VIME_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VIME_Param_Factory : TrainingParamFactory<HA_VIME_Param, int>
{
    public HA_VIME_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_VIME_Param(patient); }
    public HA_VIME_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_VIME_Param(json, patient); }
}

public class HA_VIME_Param_Container : TrainingParamContainer<HA_VIME_Param, HA_VIME_Param_Factory, int>
{
}
