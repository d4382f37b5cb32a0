/*
 * Holds a patient's VIAT settings, reads them from JSON and writes them back through a LitJson
 * exporter registered in the static constructor. The properties have private setters, so changes
 * go through the CloneAndChange methods, which return the same object when the value is unchanged
 * and a changed clone otherwise. The factory and container plug the class into the shared param
 * handling, and the factory ignores its second argument.
 */
using LitJson;

// VIAT settings: running direction (-1 = from the patient's neglect side, 0 = to the right, 1 = to the left),
// stopping allowed, running speed in percent, train duration.
public class HA_VIAT_Param : TrainingParamBase<HA_VIAT_Param, int>
{
    public int Direction { get; private set; }
    public bool AllowStop { get; private set; }
    public int RunningSpeed { get; private set; }
    public int RunningSpeedMin { get { return 50; } }
    public int RunningSpeedMax { get { return 150; } }

    public HA_VIAT_Param(HA_Patient aPatient) : base(aPatient, -30)
    {
        Direction = -1;
        AllowStop = true;
        RunningSpeed = 100;
    }

    /// <summary>
    /// Starts from the defaults of the patient constructor and passes each one as the fallback for
    /// its key.
    /// </summary>
    public HA_VIAT_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        Direction = ReadInt(json, "Direction", Direction);
        AllowStop = ReadBool(json, "AllowStop", AllowStop);
        RunningSpeed = ReadInt(json, "RunningSpeed", RunningSpeed);
    }

    public HA_VIAT_Param CloneAndChangeDirection(int v) { return v == Direction ? this : CloneWith(p => p.Direction = v); }
    public HA_VIAT_Param CloneAndChangeAllowStop(bool v) { return v == AllowStop ? this : CloneWith(p => p.AllowStop = v); }
    public HA_VIAT_Param CloneAndChangeRunningSpeed(int v) { return v == RunningSpeed ? this : CloneWith(p => p.RunningSpeed = v); }

    static HA_VIAT_Param()
    {
        // The common fields come first, then the three VIAT keys under the same names the JSON
        // constructor reads.
        JsonMapper.RegisterExporter<HA_VIAT_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("Direction"); w.Write(p.Direction);
            w.WritePropertyName("AllowStop"); w.Write(p.AllowStop);
            w.WritePropertyName("RunningSpeed"); w.Write(p.RunningSpeed);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VIAT_Param_Factory : TrainingParamFactory<HA_VIAT_Param, int>
{
    public HA_VIAT_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_VIAT_Param(patient); }
    public HA_VIAT_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_VIAT_Param(json, patient); }
}

public class HA_VIAT_Param_Container : TrainingParamContainer<HA_VIAT_Param, HA_VIAT_Param_Factory, int>
{
}
