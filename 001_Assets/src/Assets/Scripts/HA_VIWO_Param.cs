/*
 * Immutable settings for one VIWO card game, kept once per patient and game. The game is the key:
 * the factory passes it to both constructors, and IsAssociatedWithPatient matches on it, so the
 * container can hold one param for each game of a patient. Changes go through CloneAndChange
 * methods. A static LitJson exporter writes the same keys the JSON constructor reads, except the
 * game itself, which comes from the key.
 */
using LitJson;

// VIWO settings of one card game (VIW0..VIW4): stars per level, doubled times, animation, train duration.
public class HA_VIWO_Param : TrainingParamBase<HA_VIWO_Param, GlobalConst.HA_TrainModule>
{
    public GlobalConst.HA_TrainModule TrainModule { get; private set; }
    public int StarsPerLevel { get; private set; }
    public bool DoubleAcquisitiontime { get; private set; }
    public bool DoubleAnswertime { get; private set; }
    public bool Animation { get; private set; }

    /// <summary>
    /// Defaults: 10 stars per level, normal times, and animation on.
    /// </summary>
    public HA_VIWO_Param(HA_Patient aPatient, GlobalConst.HA_TrainModule module) : base(aPatient, -30)
    {
        TrainModule = module;
        StarsPerLevel = 10;
        DoubleAcquisitiontime = false;
        DoubleAnswertime = false;
        Animation = true;
    }

    /// <summary>
    /// The game is not read from the JSON; it comes from the caller's key.
    /// </summary>
    public HA_VIWO_Param(JsonData json, HA_Patient aPatient, GlobalConst.HA_TrainModule module) : this(aPatient, module)
    {
        ReadCommon(json);
        StarsPerLevel = ReadInt(json, "StarsPerLevel", StarsPerLevel);
        DoubleAcquisitiontime = ReadBool(json, "DoubleAcquisitiontime", DoubleAcquisitiontime);
        DoubleAnswertime = ReadBool(json, "DoubleAnswertime", DoubleAnswertime);
        Animation = ReadBool(json, "Animation", Animation);
    }

    /// <summary>
    /// Both the patient ID and the game must match, so a param of another game of the same patient
    /// is not taken.
    /// </summary>
    public override bool IsAssociatedWithPatient(HA_Patient patient, GlobalConst.HA_TrainModule module)
    {
        return patient.patientID == PatientID && module == TrainModule;
    }

    /// <summary>
    /// Each CloneAndChange method returns this same instance when the value is already set.
    /// Otherwise it returns a copy from CloneWith with that property changed.
    /// </summary>
    public HA_VIWO_Param CloneAndChangeStarsPerLevel(int v) { return v == StarsPerLevel ? this : CloneWith(p => p.StarsPerLevel = v); }
    public HA_VIWO_Param CloneAndChangeDoubleAcquisitiontime(bool v) { return v == DoubleAcquisitiontime ? this : CloneWith(p => p.DoubleAcquisitiontime = v); }
    public HA_VIWO_Param CloneAndChangeDoubleAnswertime(bool v) { return v == DoubleAnswertime ? this : CloneWith(p => p.DoubleAnswertime = v); }
    public HA_VIWO_Param CloneAndChangeAnimation(bool v) { return v == Animation ? this : CloneWith(p => p.Animation = v); }

    /// <summary>
    /// TrainModule is not written here; it is supplied again by the factory on load.
    /// </summary>
    static HA_VIWO_Param()
    {
        JsonMapper.RegisterExporter<HA_VIWO_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("StarsPerLevel"); w.Write(p.StarsPerLevel);
            w.WritePropertyName("DoubleAcquisitiontime"); w.Write(p.DoubleAcquisitiontime);
            w.WritePropertyName("DoubleAnswertime"); w.Write(p.DoubleAnswertime);
            w.WritePropertyName("Animation"); w.Write(p.Animation);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VIWO_Param_Factory : TrainingParamFactory<HA_VIWO_Param, GlobalConst.HA_TrainModule>
{
    /// <summary>
    /// The module key is passed through so that each game's param keeps its own TrainModule.
    /// </summary>
    public HA_VIWO_Param BuildForPatient(HA_Patient patient, GlobalConst.HA_TrainModule module) { return new HA_VIWO_Param(patient, module); }
    public HA_VIWO_Param BuildForPatientFromJSON(HA_Patient patient, GlobalConst.HA_TrainModule module, JsonData json) { return new HA_VIWO_Param(json, patient, module); }
}

public class HA_VIWO_Param_Container : TrainingParamContainer<HA_VIWO_Param, HA_VIWO_Param_Factory, GlobalConst.HA_TrainModule>
{
}
