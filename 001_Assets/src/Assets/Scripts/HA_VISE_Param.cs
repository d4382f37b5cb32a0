using LitJson;
using UnityEngine;


/// <summary>
/// Encapsulate the settings of the VISE Training.
/// </summary>
public class HA_VISE_Param : TrainingParam<int>
{
    /// <summary>
    /// PatientID
    /// </summary>
    private HA_DataID PatientID;

    /// <summary>
    /// Builds a set from stored JSON; every key except ParamID is optional, and a missing key keeps
    /// its default value.
    /// </summary>
    public HA_VISE_Param(JsonData json, HA_Patient aPatient)
    {
        // Defaults have to be set first so that keys absent from the JSON leave well-defined
        // values rather than zeros.
        this.SetAllValuesToDefault(aPatient);
        // Replaces the unset ID that SetAllValuesToDefault just created with the stored one.
        ParamID = new HA_DataID(json, "ParamID");
        // The exclusion list is neither read here nor written by the exporter, so every loaded set
        // starts with an empty list.
        this.filenamesDontUse = "";
        if ( json.Keys.Contains("TrainDuration"))
        {
            TrainDuration = (ObdaRo.JSON.GetInt(json, "TrainDuration"));
        }
        if (json.Keys.Contains("PercentageImages"))
        {
            PercentageImages = (ObdaRo.JSON.GetInt(json, "PercentageImages"));
        }
        if (json.Keys.Contains("PercentageMath"))
        {
            PercentageMath = (ObdaRo.JSON.GetInt(json, "PercentageMath"));
        }
        if (json.Keys.Contains("PercentageMoney"))
        {
            PercentageMoney = (ObdaRo.JSON.GetInt(json, "PercentageMoney"));
        }
        if (json.Keys.Contains("StarsPerLevel"))
        {
            StarsPerLevel = (ObdaRo.JSON.GetInt(json, "StarsPerLevel"));
        }
        if (json.Keys.Contains("DragMode"))
        { DragMode = (bool) json["DragMode"]; }
    }

    /// <summary>
    /// ParamID der Entität
    /// </summary>
    public HA_DataID ParamID { get; private set; }

    /// <summary>
    /// GetID
    /// </summary>
    /// <returns></returns>
    public HA_DataID GetID()
    {
        return ParamID;
    }

    /// <summary>
    /// NeedsSaving
    /// </summary>
    /// <returns></returns>
    public bool NeedsSaving()
    {
        // An unset ID means the set has not been stored yet. Every CloneAndChange method gives its
        // copy a fresh unset ID, so a changed set is saved as a new entity.
        return ParamID.IsUnset();
    }

    /// <summary>
    /// Takes the ID assigned when the set was stored.
    /// </summary>
    public void SetIDAfterSave(HA_DataID newID) 
	{
		ParamID = newID;
	}

    /// <summary>
    /// TrainDuration
    /// </summary>
    public int TrainDuration { get; private set; }

    /// <summary>
    /// StarsPerLevel
    /// </summary>
    public int StarsPerLevel { get; private set; }

    /// <summary>
    /// DragMode
    /// </summary>
    public bool DragMode { get; private set; }

    /// <summary>
    /// CloneAndChangeStarsPerLevel
    /// </summary>
    /// <param name="newStarsPerLevel">newStarsPerLevel</param>
    /// <returns></returns>
    public HA_VISE_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel)
    {
        // When the value is unchanged, the same instance is returned instead of a copy.
        if (newStarsPerLevel == StarsPerLevel) 
		{
			return this;
		}
        else
        {
            // The change goes into a copy so the original keeps its ID and values, and results
            // that reference the original keep pointing at unchanged settings.
            HA_VISE_Param newParam = new HA_VISE_Param(this);
            newParam.StarsPerLevel = newStarsPerLevel;
            // A fresh unset ID makes NeedsSaving true for the copy.
            newParam.ParamID = new HA_DataID();
            return newParam;
        }
    }

    /// <summary>
    /// CloneAndChangeDragMode
    /// </summary>
    /// <param name="newDragMode">newDragMode</param>
    /// <returns></returns>
    public HA_VISE_Param CloneAndChangeDragMode(bool newDragMode)
    {
        if (newDragMode == DragMode)
            return this;
        else
        {
            HA_VISE_Param newParam = new HA_VISE_Param(this);
            newParam.DragMode = newDragMode;
            newParam.ParamID = new HA_DataID();
            return newParam;
        }
    }

    /// <summary>
    /// Excluded file names, each one followed by "\n".
    /// </summary>
    private string filenamesDontUse;

    /// <summary>
    /// Image files for the VISE train are stored on a WWW-server that grows while time passes by.
    /// <para>
    /// This leads to the fact that a parameter set can become outdated, because newly added
    /// image files lead to some degrees to new difficulties or level changes according to
    /// the new entities related to the number of existing image files.
    /// </para>
    /// <para>
    /// If a user already shows performance and progress on a particular level selection (siz, ratio, ...)
    /// the image source shall not change to prefer the new image files as long as the Therapy Plan
    /// remains valid for the user.
    /// </para>
    /// <para>
    /// This method marks an image file as not to be used for training.
    /// </para>
    /// </summary>
    /// <param name="aFileName">aFileName</param>
    public void AddFilenameDontUse(string aFileName)
    {
        // IndexOf does a culture-sensitive substring search. A name that appears inside an entry
        // already listed counts as present and is not added; for example, with "ab.png\n" listed,
        // "b.png" is found.
        if (this.filenamesDontUse.IndexOf(aFileName) < 0)
        {
            this.filenamesDontUse = this.filenamesDontUse + aFileName + "\n";
        }
    }


    /// <summary>
    /// If a file in the WWW relates not to the list of forbidden files, it can, for example,
    /// be used to create a new Result for the train.
    /// <para>
    /// CanUseFilename queries whether the file shall be used for training or not.
    /// </para>
    /// </summary>
    /// <param name="aFileName">aFileName</param>
    /// <returns></returns>
    public bool CanUseFilename(string aFileName)
    {
        // Uses the same substring search, so any name contained in a listed entry is reported as
        // unusable.
        return (this.filenamesDontUse.IndexOf(aFileName) < 0);
    }

    /// <summary>
    /// Set default values for all fields
    /// </summary>
    /// <param name="aPatient">aPatient</param>
    private void SetAllValuesToDefault(HA_Patient aPatient)
    {
        ParamID = new HA_DataID();
        PatientID = aPatient.patientID;
        TrainDuration = -30;
        filenamesDontUse = "";
        // The defaults add up to 40 + 20 + 20 = 80, which leaves 20 for PercentageRotation.
        StarsPerLevel = 15;
        DragMode = true;
        PercentageImages = 40;
        PercentageMath = 20;
        PercentageMoney = 20;
    }

    /// <summary>
    /// Constructor that creates default parameter.
    /// </summary>
    /// <param name="aPatient">aPatient</param>
    public HA_VISE_Param(HA_Patient aPatient)
    {
        SetAllValuesToDefault(aPatient);
    }

    /// <summary>
    /// Copy-Constructor
    /// </summary>
    /// <param name="other">Parameter to copy</param>
    public HA_VISE_Param(HA_VISE_Param other)
    {
        // ParamID is copied as well; the CloneAndChange methods overwrite it on the copy
        // afterwards.
        if (other == null)
        { throw new System.ArgumentNullException("other"); }
        this.ParamID = other.ParamID;
        this.PatientID = other.PatientID;
        this.TrainDuration = other.TrainDuration;
        // Strings are immutable and AddFilenameDontUse assigns a new string, so after the next add
        // the copy and the original keep separate lists.
        this.filenamesDontUse = other.filenamesDontUse;
        this.StarsPerLevel = other.StarsPerLevel;
        this.DragMode = other.DragMode;
        this.PercentageImages = other.PercentageImages;
        this.PercentageMath = other.PercentageMath;
        this.PercentageMoney = other.PercentageMoney;
    }

    /// <summary>
    /// CloneAndChangeTrainDuration
    /// </summary>
    /// <param name="newTrainDuration">newTrainDuration</param>
    /// <returns></returns>
    public HA_VISE_Param CloneAndChangeTrainDuration(int newTrainDuration)
    {
        if (TrainDuration == newTrainDuration)
            return this;
        else
        {
            HA_VISE_Param newParam = new HA_VISE_Param(this);
            newParam.TrainDuration = newTrainDuration;
            newParam.ParamID = new HA_DataID();
            return newParam;
        }
    }

    /// <summary>
    /// PercentageImages
    /// </summary>
    public int PercentageImages { get; private set; }

    /// <summary>
    /// PercentageMath
    /// </summary>
    public int PercentageMath { get; private set; }

    /// <summary>
    /// PercentageMoney
    /// </summary>
    public int PercentageMoney { get; private set; }

    /// <summary>
    /// PercentageRotation
    /// </summary>
    public int PercentageRotation
    {
        get
        {
            // Rotation gets whatever remains of 100, e.g. 100 - 40 - 20 - 20 = 20. Only
            // CloneAndChangePercentage rescales the inputs, so values read from JSON that add up
            // to more than 100 make this negative.
            return 100 - PercentageImages - PercentageMath - PercentageMoney;
        }
    }

    /// <summary>
    /// CloneAndChangePercentage
    /// <para>
    /// If a overflow situation ocurres, the three values will be reduced by the same factor.
    /// (So integer division can lead to a few percentage loss.)
    /// </para>
    /// </summary>
    /// <param name="newPercentageImages">newPercentageImages</param>
    /// <param name="newPercentageMath">newPercentageMath</param>
    /// <param name="newPercentageMoney">newPercentageMoney</param>
    /// <returns></returns>
    public HA_VISE_Param CloneAndChangePercentage(int newPercentageImages, int newPercentageMath, int newPercentageMoney)
    {
        // Returns this only when all three values are unchanged.
        if (newPercentageImages == PercentageImages 
            && newPercentageMath == PercentageMath && newPercentageMoney == PercentageMoney) 
		{
			return this;
		}
        HA_VISE_Param newParam = new HA_VISE_Param(this);
        // A sum of 100 or less is stored as given, and the rest goes to rotation.
        int newSum = newPercentageImages + newPercentageMath + newPercentageMoney;
        if (newSum > 100)
        {
            // Each share is scaled by 100/sum with integer division. Example: 60, 40, 20 (sum 120)
            // become 50, 33, 16; these add up to 99, so rotation gets 1.
            newPercentageImages = newPercentageImages * 100 / newSum;
            newPercentageMath = newPercentageMath * 100 / newSum;
            newPercentageMoney = newPercentageMoney * 100 / newSum;
        }
        // in jedem Fall neuen Param anlegen
        newParam.PercentageImages = newPercentageImages;
        newParam.PercentageMath = newPercentageMath;
        newParam.PercentageMoney = newPercentageMoney;
        newParam.ParamID = new HA_DataID();
        return newParam;
    }

    /// <summary>
    /// IsAssociatedWithPatient
    /// </summary>
    /// <param name="patient">patient</param>
    /// <param name="unused">unused</param>
    /// <returns></returns>
    public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
    {
        // The int argument is ignored; only the patient ID decides the match.
        return patient.patientID == this.PatientID;
    }


    /// <summary>
    /// Exporter
    /// </summary>
    static HA_VISE_Param()
    {
        // Because this runs in the static constructor, it is registered before the first instance
        // exists. The keys written match the ones the JSON constructor reads; PatientID and the
        // exclusion list are not written.
        LitJson.JsonMapper.RegisterExporter(
            delegate(HA_VISE_Param param, JsonWriter writer)
            {
                writer.WriteObjectStart();
                writer.WritePropertyName("ParamID");
                // The JSON constructor reads this back through new HA_DataID(json, "ParamID").
                writer.Write(param.ParamID.ToJsonValue());
                writer.WritePropertyName("TrainDuration");
                writer.Write(param.TrainDuration);
                writer.WritePropertyName("PercentageImages");
                writer.Write(param.PercentageImages);
                writer.WritePropertyName("PercentageMath");
                writer.Write(param.PercentageMath);
                writer.WritePropertyName("PercentageMoney");
                writer.Write(param.PercentageMoney);
                writer.WritePropertyName("StarsPerLevel");
                writer.Write(param.StarsPerLevel);
                writer.WritePropertyName("DragMode");
                writer.Write(param.DragMode);
                writer.WriteObjectEnd();
            }
            );
    }
}

/// <summary>
/// A factory that creates a set of default settings for the VISE-like train.
/// </summary>
public class HA_VISE_Param_Factory : TrainingParamFactory<
    HA_VISE_Param, int>
{
    /// <summary>
    /// BuildForPatient Impl.
    /// </summary>
    /// <param name="patient">patient</param>
    /// <param name="unsued">unsued</param>
    /// <returns></returns>
    public HA_VISE_Param BuildForPatient(HA_Patient patient, int unsued)
    {
        // The int key is ignored; the patient gets the default set.
        return new HA_VISE_Param(patient);
    }

    /// <summary>
    /// BuildForPatientFromJSON Impl.
    /// </summary>
    /// <param name="patient">patient</param>
    /// <param name="unused">unused</param>
    /// <param name="json">json</param>
    /// <returns></returns>
    public HA_VISE_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
    {
        return new HA_VISE_Param(json, patient);
    }
}


/// <summary>
/// The concrete container for the VISE train's parameters.
/// <para>
/// The parameters relate to Patients.
/// </para>
/// </summary>
public class HA_VISE_Param_Container : TrainingParamContainer<
    HA_VISE_Param, HA_VISE_Param_Factory, int>
{
    /// <summary>
    /// GetParamForPatient
    /// <para>
    /// Auto fixed args variant.
    /// </para>
    /// </summary>
    /// <param name="patient">patient</param>
    /// <returns></returns>
    public HA_VISE_Param GetParamForPatient(HA_Patient patient)
    {
        // The VISE factory and IsAssociatedWithPatient both ignore the int key, so 0 only
        // satisfies the generic signature.
        int unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
