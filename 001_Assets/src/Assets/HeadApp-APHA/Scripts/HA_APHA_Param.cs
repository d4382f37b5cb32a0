/*
 * Holds the APHA settings per patient, starting from the static defaults. The JSON constructor
 * reads stored values over those defaults, and the exporter registered in the static constructor
 * writes the same keys back. Setters are private, so the two Clone methods are the way to change a
 * value. The factory and container plug the type into the generic param handling.
 */
using LitJson;

// APHA settings: exercises per session, whether pictures are shown, train duration.
public class HA_APHA_Param : TrainingParamBase<HA_APHA_Param, int>
{
    public static int NumTasksPerExerciseMIN = 5;
    public static int NumTasksPerExerciseMAX = 30;
    public static int NumTasksPerExerciseDEFAULT = 10;
    public static int TrainDurationMIN = 5;
    public static int TrainDurationMAX = 60;
    /// <summary>
    /// Negative, and TrainingEndTime treats minutes &lt;= 0 as no limit, so a default param has no
    /// end time unless the therapy plan supplies a planned duration.
    /// </summary>
    public static int TrainDurationDEFAULT = -30;
    public static bool ShowImagesDEFAULT = true;

    public bool ShowImages { get; private set; }
    public int NumTasksPerExercise { get; private set; }

    public HA_APHA_Param(HA_Patient aPatient) : base(aPatient, TrainDurationDEFAULT)
    {
        ShowImages = ShowImagesDEFAULT;
        NumTasksPerExercise = NumTasksPerExerciseDEFAULT;
    }

    /// <summary>
    /// Starts from the patient constructor's defaults, then reads the common fields and the two
    /// APHA keys, passing the value just set as the third argument of each read.
    /// </summary>
    public HA_APHA_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        ShowImages = ReadBool(json, "ShowImages", ShowImages);
        NumTasksPerExercise = ReadInt(json, "NumTasksPerExercise", NumTasksPerExercise);
    }

    /// <summary>
    /// An unchanged value returns this instance; otherwise CloneWith gives a copy with just that
    /// value changed, and the original stays as it was.
    /// </summary>
    public HA_APHA_Param CloneAndChangeShowImages(bool v) { return v == ShowImages ? this : CloneWith(p => p.ShowImages = v); }
    public HA_APHA_Param CloneAndChangeNumTasksPerExercise(int v) { return v == NumTasksPerExercise ? this : CloneWith(p => p.NumTasksPerExercise = v); }

    static HA_APHA_Param()
    {
        // Writes the common fields, then the two keys the JSON constructor reads, so a saved param
        // reads back with the same values.
        JsonMapper.RegisterExporter<HA_APHA_Param>((p, w) =>
        {
            w.WriteObjectStart();
            p.WriteCommon(w);
            w.WritePropertyName("ShowImages"); w.Write(p.ShowImages);
            w.WritePropertyName("NumTasksPerExercise"); w.Write(p.NumTasksPerExercise);
            w.WriteObjectEnd();
        });
    }
}

public class HA_APHA_Param_Factory : TrainingParamFactory<HA_APHA_Param, int>
{
    /// <summary>
    /// The int argument is not used; every patient gets the same kind of APHA param.
    /// </summary>
    public HA_APHA_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_APHA_Param(patient); }
    public HA_APHA_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_APHA_Param(json, patient); }
}

public class HA_APHA_Param_Container : TrainingParamContainer<HA_APHA_Param, HA_APHA_Param_Factory, int>
{
}
