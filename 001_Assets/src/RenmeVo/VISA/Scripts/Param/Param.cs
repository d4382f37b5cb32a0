/*
 * Holds one patient's VISA training settings: a duration and two mode flags, of which at least one
 * stays true. Values change only through the constructors or the CloneAndChange methods. Those
 * methods return this when nothing changes, and otherwise a copy with a fresh unset ParamID, so
 * NeedsSaving reports it until SetIDAfterSave assigns the stored ID. The static constructor
 * registers how LitJson writes the class.
 */
using System;
using System.Linq;
using UnityEngine;

using LitJson;

using ObdaRo;

using ChangeTracked;
public class HA_VISA_Param : TrainingParam<int>
{
	private HA_DataID PatientID;

    public static int TrainDurationMIN = 10;
    public static int TrainDurationDEFAULT = 20;
    public static int TrainDurationMAX = 60;

	static HA_VISA_Param()
	{
		// PatientID is not written; on reading, it comes from the patient passed to the JSON
		// constructor.
		JsonMapper.RegisterExporter<HA_VISA_Param>((HA_VISA_Param param, JsonWriter writer) =>
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("ParamID"); writer.Write(param.ParamID.ToJsonValue());
			writer.WritePropertyName("TrainDuration"); writer.Write(param.TrainDuration);
			writer.WritePropertyName("CreateCityMap"); writer.Write(param.CreateCityMap);
			writer.WritePropertyName("UseWaylengthTask"); writer.Write(param.UseWaylengthTask);
			writer.WriteObjectEnd();
		});
	}

	/** Parse json into a new param */
	public HA_VISA_Param(JsonData json, HA_Patient aPatient) : base()
	{
		// Defaults are set first, so null JSON or a missing key keeps them; ParamID is read
		// whenever json is non-null.
		SetAllValuesToDefault(aPatient);

		if (json == null)
		{
           return;
        }

		ParamID = new HA_DataID(json, "ParamID");

        if (json.Keys.Contains("TrainDuration"))
        {
            var duration = ObdaRo.JSON.GetInt(json, "TrainDuration");
            // Clamps into 10 to 60 except for negatives: 75 becomes 60, 5 becomes 10, and -1 stays
            // -1.
            if (duration > TrainDurationMAX)
            {
                duration = TrainDurationMAX;
            }
            if (duration >= 0 && duration < TrainDurationMIN) // -1 is allowed
            {
                duration = TrainDurationMIN;
            }
            TrainDuration = duration;
        }
		if(json.Keys.Contains("CreateCityMap"))
		{
			CreateCityMap = ObdaRo.JSON.GetBool(json, "CreateCityMap");
		}
		if(json.Keys.Contains("UseWaylengthTask"))
		{
			UseWaylengthTask = ObdaRo.JSON.GetBool(json, "UseWaylengthTask");
		}

        // JSON with both flags false falls back to both true, keeping the at-least-one invariant.
        if(!CreateCityMap && !UseWaylengthTask)
        { // this is not serializable into something that the APP can use
            CreateCityMap = true;
            UseWaylengthTask = true;
        }
	}

	public HA_DataID ParamID { get; private set; }

	public HA_DataID GetID()
	{
		return ParamID;
	}

	public bool NeedsSaving()
	{
		return ParamID.IsUnset();
	}

	public void SetIDAfterSave(HA_DataID newID)
	{
		ParamID = newID;
	}


    public int TrainDuration { get; private set; }
	public bool CreateCityMap { get; private set; }
    public bool UseWaylengthTask { get; private set; }
	
	private void SetAllValuesToDefault(HA_Patient aPatient)
	{
		ParamID = new HA_DataID();
		PatientID = aPatient.patientID;
        TrainDuration = TrainDurationDEFAULT;
		CreateCityMap = true;
        UseWaylengthTask = true;
	}
	
	public HA_VISA_Param(HA_Patient aPatient) : base()
	{
		SetAllValuesToDefault(aPatient);
	}
	
	public HA_VISA_Param(HA_VISA_Param other) : base()
	{
		if (other == null) { throw new System.ArgumentNullException("other"); }
    
		ParamID = other.ParamID;
		PatientID = other.PatientID;
        TrainDuration = other.TrainDuration;
		CreateCityMap = other.CreateCityMap;
        UseWaylengthTask = other.UseWaylengthTask;
	}
	
	public HA_VISA_Param CloneAndChangeTrainDuration(int newTrainDuration)
	{
		if (TrainDuration == newTrainDuration)
		{
			return this;
		}
		// The object initializer runs after the copy constructor, so the new value and a fresh
		// unset ID replace the copied ones.
		return new HA_VISA_Param(this) { TrainDuration = newTrainDuration, ParamID = new HA_DataID() };
	}
	
	public HA_VISA_Param CloneAndChangeCreateCityMap(bool newCreateCityMap)
	{
		if (CreateCityMap == newCreateCityMap)
		{
			return this;
		}
		// Turning this flag off is refused while the other flag is already off.
		if(!newCreateCityMap && !UseWaylengthTask)
		{
			throw new Exception("can't set both CreateCityMap and UseWaylengthTask to false");
		}
		return new HA_VISA_Param(this) { CreateCityMap = newCreateCityMap, ParamID = new HA_DataID() };
	}

	public HA_VISA_Param CloneAndChangeUseWaylengthTask(bool newUseWaylengthTask)
	{
		if (UseWaylengthTask == newUseWaylengthTask)
		{
			return this;
		}
		if(!newUseWaylengthTask && !CreateCityMap)
		{
			throw new Exception("can't set both CreateCityMap and UseWaylengthTask to false");
		}
		return new HA_VISA_Param(this) { UseWaylengthTask = newUseWaylengthTask, ParamID = new HA_DataID() };
	}


	/// <summary>
	/// The int argument is ignored.
	/// </summary>
	public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
	{
		return (patient.patientID == PatientID);
	}

}
