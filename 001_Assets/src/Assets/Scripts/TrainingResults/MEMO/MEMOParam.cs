/*
 * Holds one patient's MEMO training settings in an object whose properties can only be changed
 * inside the class. Each change goes through a CloneAndChange method, which returns the same
 * instance when the value is already equal, or otherwise a copy carrying a freshly constructed
 * HA_DataID. Instances are built with defaults and, when loaded, overwritten key by key from JSON.
 * The registered LitJson exporter writes those same keys back. A factory builds instances for the
 * generic container, and the container wrapper supplies the int argument its base lookup requires.
 */
using System;

using UnityEngine;
using LitJson;

using ObdaRo;

public class HA_MEMO_Param : TrainingParam<int>
{
  private HA_DataID PatientID;

  public const int TrainDurationDEFAULT = -30;

  static HA_MEMO_Param()
  {
    // Registered once per type by the static constructor. TrainingUsage is written as its int
    // value so the JSON constructor can cast it back. PatientID is not written; when loading, it
    // comes from the patient passed in.
    JsonMapper.RegisterExporter<HA_MEMO_Param>((HA_MEMO_Param param, JsonWriter writer) =>
    {
      writer.WriteObjectStart();
      writer.WritePropertyName("ParamID");
      writer.Write(param.ParamID.ToJsonValue());
      writer.WritePropertyName("TrainDuration");
      writer.Write(param.TrainDuration);
      writer.WritePropertyName("NumLearningRounds");
      writer.Write(param.NumLearningRounds);
      writer.WritePropertyName("TrainingUsage");
      writer.Write((int)param.TrainingUsage);
      writer.WritePropertyName("SortAllQuestions");
      writer.Write(param.SortAllQuestions);
      writer.WritePropertyName("SortEasyQuestions");
      writer.Write(param.SortEasyQuestions);
      writer.WriteObjectEnd();
    });
  }

  public HA_MEMO_Param(JsonData json, HA_Patient aPatient)
  {
    // Defaults are set first so that any key absent from the JSON keeps its default. For example,
    // a record without NumLearningRounds loads with 3. ParamID is read without a key check.
    SetAllValuesToDefault(aPatient);
    ParamID = new HA_DataID(json, "ParamID");
    if (json.Keys.Contains("TrainDuration")) TrainDuration = ObdaRo.JSON.GetInt(json, "TrainDuration");
    if (json.Keys.Contains("NumLearningRounds")) NumLearningRounds = ObdaRo.JSON.GetInt(json, "NumLearningRounds");
    if (json.Keys.Contains("TrainingUsage")) TrainingUsage = (MEMOConst.ContainerUsageElement)ObdaRo.JSON.GetInt(json, "TrainingUsage");
    if (json.Keys.Contains("SortAllQuestions")) SortAllQuestions = (bool)json["SortAllQuestions"];
    if (json.Keys.Contains("SortEasyQuestions")) SortEasyQuestions = (bool)json["SortEasyQuestions"];
  }

  public HA_DataID ParamID { get; private set; }

  public HA_DataID GetID()
  {
    return ParamID;
  }

  /// <summary>
  /// A param counts as unsaved while its ID is unset. SetIDAfterSave stores the ID handed back
  /// after saving.
  /// </summary>
  public bool NeedsSaving()
  {
    return ParamID.IsUnset();
  }

  public void SetIDAfterSave(HA_DataID newID)
  {
    ParamID = newID;
  }

  public int TrainDuration { get; private set; }

  private void SetAllValuesToDefault(HA_Patient aPatient)
  {
    ParamID = new HA_DataID();
    PatientID = aPatient.patientID;
    this.TrainDuration = HA_MEMO_Param.TrainDurationDEFAULT;

    TrainingUsage = MEMOConst.ContainerUsageElement.UsageSlideShow;
    NumLearningRounds = 3;
    SortEasyQuestions = true;
    SortAllQuestions = true;
  }

  public HA_MEMO_Param(HA_Patient aPatient)
  {
    SetAllValuesToDefault(aPatient);
  }

  public HA_MEMO_Param(HA_MEMO_Param other)
  {
    if (other == null)
    {
      throw new ArgumentNullException("other");
    }
    // The ParamID is copied as well; the CloneAndChange methods replace it afterwards in their
    // object initializers.
    ParamID = other.ParamID;
    PatientID = other.PatientID;
    this.TrainDuration = other.TrainDuration;
    TrainingUsage = other.TrainingUsage;
    NumLearningRounds = other.NumLearningRounds;
    SortEasyQuestions = other.SortEasyQuestions;
    SortAllQuestions = other.SortAllQuestions;
  }

  public HA_MEMO_Param CloneAndChangeTrainDuration(int newTrainDuration)
  {
    if (this.TrainDuration == newTrainDuration)
    {
      return this;
    }
    else
    {
      // The object initializer runs after the copy constructor, so it overrides the copied value
      // and gives the copy a new HA_DataID, leaving the original's ID with the original.
      return new HA_MEMO_Param(this) { TrainDuration = newTrainDuration, ParamID = new HA_DataID() };
    }
  }

  public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
  {
    return patient.patientID == PatientID;
  }

  public MEMOConst.ContainerUsageElement TrainingUsage { get; private set; }

  public HA_MEMO_Param CloneAndChangeTrainingUsage(MEMOConst.ContainerUsageElement newTrainingUsage)
  {
    if (this.TrainingUsage == newTrainingUsage)
    {
      return this;
    }
    else
    {
      return new HA_MEMO_Param(this) { TrainingUsage = newTrainingUsage, ParamID = new HA_DataID() };
    }
  }

  public int NumLearningRounds { get; private set; }

  public HA_MEMO_Param CloneAndChangeNumLearningRounds(int numLearningRounds)
  {
    // Clamping happens before the equality test. For example, 25 becomes 20, and when the current
    // value is already 20, the same instance is returned rather than a copy.
    numLearningRounds = Mathf.Clamp(numLearningRounds, 1, 20);
    if (this.NumLearningRounds == numLearningRounds)
    {
      return this;
    }
    else
    {
      return new HA_MEMO_Param(this) { NumLearningRounds = numLearningRounds, ParamID = new HA_DataID() };
    }
  }

  public bool SortEasyQuestions { get; private set; }

  public HA_MEMO_Param CloneAndChangeSortEasyQuestions(bool sortEasyQuestions)
  {
    if (this.SortEasyQuestions == sortEasyQuestions)
    {
      return this;
    }
    else
    {
      return new HA_MEMO_Param(this) { SortEasyQuestions = sortEasyQuestions, ParamID = new HA_DataID() };
    }
  }

  public bool SortAllQuestions { get; private set; }

  public HA_MEMO_Param CloneAndChangeSortAllQuestions(bool sortAllQuestions)
  {
    if (this.SortAllQuestions == sortAllQuestions)
    {
      return this;
    }
    else
    {
      return new HA_MEMO_Param(this) { SortAllQuestions = sortAllQuestions, ParamID = new HA_DataID() };
    }
  }
}

public class HA_MEMO_Param_Factory : TrainingParamFactory<HA_MEMO_Param, int>
{
  public HA_MEMO_Param BuildForPatient(HA_Patient patient, int unused)
  {
    return new HA_MEMO_Param(patient);
  }

  public HA_MEMO_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
  {
    return new HA_MEMO_Param(json, patient);
  }
}

public class HA_MEMO_Param_Container : TrainingParamContainer<HA_MEMO_Param, HA_MEMO_Param_Factory, int>
{
  public HA_MEMO_Param GetParamForPatient(HA_Patient patient)
  {
    // The base lookup takes an extra int that this parameter type does not use, so 0 is passed.
    int unused = 0;
    return GetParamForPatient(patient, unused);
  }
}
