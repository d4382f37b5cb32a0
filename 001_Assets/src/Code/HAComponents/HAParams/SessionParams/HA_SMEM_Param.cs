/*
 * Holds the settings for one memory-training parameter set, tied to a patient and a game mode, and
 * maps them to and from JSON with LitJson. Every instance starts from SetAllValuesToDefault; the
 * JSON constructor then overlays whichever keys are present. Values are read-only from outside:
 * each CloneAndChange method returns either the same object or a changed copy with a fresh
 * HA_DataID. NeedsSaving reports an unset ParamID so the caller can store the set and pass the new
 * ID back through SetIDAfterSave. The factory and container plug the class into the generic
 * training-parameter framework.
 */
using System;
using System.Linq;
using UnityEngine;
using LitJson;

public class HA_SMEM_Param : TrainingParam<SMEM_GameMode>
{
	private HA_DataID		PatientID;
	/// <summary>
	/// Newline-separated list of file names kept as one string; AddFilenameDontUse appends to it
	/// and CanUseFilename searches it with IndexOf.
	/// </summary>
	private string			filenamesDontUse;

	/// <summary>
	/// Bounds for MemorizeTimelimit, where 0 means no limit; the private setters accept any int, so
	/// the 0..29 range is up to the callers.
	/// </summary>
	public const int MemorizeTimelimitMin = 1;
	public const int MemorizeTimelimitUnlimited = 0;
	public const int MemorizeTimelimitMax = 29;

	public const int DefaultStarsPerLevel = 20;

	// static
	static HA_SMEM_Param()
	{
		// Registered in the static constructor, so every JsonMapper export of this type writes
		// these six keys, the same ones the JSON constructor reads back; PatientID, GameMode and
		// the file list are not written.
		JsonMapper.RegisterExporter<HA_SMEM_Param>((param, writer) =>
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("ParamID");
			writer.Write(param.ParamID.ToJsonValue());
			writer.WritePropertyName("TrainDuration");
			writer.Write(param.TrainDuration);
			writer.WritePropertyName("AphasiaMode");
			writer.Write(param.AphasiaMode.ToString());
			// Exporting changes the object itself: for image-image and word-image modes
			// AuditiveMode is set to false before it is written, so the stored value and the
			// in-memory value agree afterwards.
			if ((param.AphasiaMode == SMEM_AphasiaMode.amImageImage) ||
			    (param.AphasiaMode == SMEM_AphasiaMode.amWordImage))
			{
				param.AuditiveMode = false;
			} 
			writer.WritePropertyName("AuditiveMode");
			writer.Write(param.AuditiveMode);
			writer.WritePropertyName("MemorizeTimelimit");
			writer.Write(param.MemorizeTimelimit);
			writer.WritePropertyName("StarsPerLevel");
			writer.Write(param.StarsPerLevel);
			writer.WriteObjectEnd();
		}
		);
	}

	/// <summary>
	/// Defaults are applied first so that every key missing from the JSON keeps its default value;
	/// gameMode and the patient come from the caller, not from the JSON.
	/// </summary>
	public HA_SMEM_Param(JsonData json, SMEM_GameMode gameMode, HA_Patient aPatient)
	{
		SetAllValuesToDefault(aPatient, gameMode);

		filenamesDontUse = "";
		ParamID = new HA_DataID(json, "ParamID");

		JsonData data = json;
		if (data.Contains("TrainDuration"))
		{
			TrainDuration = ObdaRo.JSON.GetInt(json, "TrainDuration");
		}
		if (data.Contains("AphasiaMode"))
		{
			// Enum.Parse throws ArgumentException if the stored name is not a SMEM_AphasiaMode
			// member.
			AphasiaMode = (SMEM_AphasiaMode)System.Enum.Parse(typeof(SMEM_AphasiaMode), (string)(json["AphasiaMode"]));
		}
		if (data.Contains("AuditiveMode"))
		{
			AuditiveMode = (bool)(json["AuditiveMode"]);
		}
		if (data.Contains("MemorizeTimelimit"))
		{
			MemorizeTimelimit = ObdaRo.JSON.GetInt(json, "MemorizeTimelimit");
		}
		if (data.Contains("StarsPerLevel"))
		{
			StarsPerLevel = ObdaRo.JSON.GetInt(json, "StarsPerLevel");
		}
	}

	// public

	public HA_DataID ParamID
	{
		get;
		private set;
	}
	public HA_DataID GetID() { return ParamID; }

	public bool NeedsSaving()
	{
		return (ParamID.IsUnset());
	}

	public void SetIDAfterSave(HA_DataID newID)
	{
		ParamID = newID;
	}

	/// <summary>
	/// Dauer des Trainingsabschnitts in Minuten, <0 stellt Anzahl Items pro Trainingsabschnitt dar.
	/// </summary> 
	public int TrainDuration
	{
		get;
		private set;
	}
	/// <summary>
	/// All CloneAndChange methods follow this pattern: an unchanged value returns this and keeps
	/// the existing ID, while a real change copies every field and resets ParamID, so the copy is
	/// stored as a separate set and the original stays as it was.
	/// </summary>
	public HA_SMEM_Param CloneAndChangeTrainDuration(int newTrainDuration)
	{
		if (TrainDuration == newTrainDuration)
		{
			return this;
		}
		else
		{
			// The copy shares the file-name string, but strings are immutable, so a later
			// AddFilenameDontUse on either object leaves the other unchanged.
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.TrainDuration = newTrainDuration;
			result.ParamID = new HA_DataID();
			return result;
		}
	}

	public SMEM_GameMode	GameMode
	{
		get;
		private set;
	}
	public HA_SMEM_Param CloneAndChangeGameMode(SMEM_GameMode newGameMode)
	{
		if (GameMode == newGameMode)
		{
			return this;
		}
		else
		{
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.GameMode = newGameMode;
			result.ParamID = new HA_DataID();
			return result;
		}
	}

	public SMEM_AphasiaMode AphasiaMode
	{
		get;
		private set;
	}
	public HA_SMEM_Param CloneAndChangeAphasiaMode(SMEM_AphasiaMode newAphasiaMode)
	{
		if (newAphasiaMode == this.AphasiaMode)
		{
			return this;
		}
		else
		{
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.AphasiaMode = newAphasiaMode;
			result.ParamID = new HA_DataID();
			return result;
		}
	}

	/// <summary>
	/// Auditiver Modus aktiv
	/// </summary>
	public bool AuditiveMode
	{
		get;
		private set;
	}
	public HA_SMEM_Param CloneAndChangeAuditiveMode(bool newAuditiveMode)
	{
		if (newAuditiveMode == this.AuditiveMode)
		{
			return this;
		}
		else
		{
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.AuditiveMode = newAuditiveMode;
			result.ParamID = new HA_DataID();
			return result;
		}
	}

	public HA_SMEM_Param CloneAndChangeMemorizeTimelimit(int newMemorizeTimelimit)

	{
		if (newMemorizeTimelimit == MemorizeTimelimit)
		{
			return this;
		}
		else
		{
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.MemorizeTimelimit = newMemorizeTimelimit;
			result.ParamID = new HA_DataID();
			return result;
		}
	}
	public int StarsPerLevel
	{
		get;
		private set;
	}
	public HA_SMEM_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel)

	{
		if (newStarsPerLevel == StarsPerLevel)
		{
			return this;
		}
		else
		{
			HA_SMEM_Param result = new HA_SMEM_Param(this);
			result.StarsPerLevel = newStarsPerLevel;
			result.ParamID = new HA_DataID();
			return result;
		}
	}

	public void AddFilenameDontUse(string aFileName)
	{
		// Names already present are not appended again, so repeated calls do not grow the list.
		if (filenamesDontUse.IndexOf(aFileName) < 0)
		{
			filenamesDontUse += aFileName + "\n";
		}
	}

	public bool CanUseFilename(string aFileName)
	{
		return (filenamesDontUse.IndexOf(aFileName) < 0);
	}

	// private

	private void SetAllValuesToDefault(HA_Patient aPatient, SMEM_GameMode gameMode)
	{
		ParamID = new HA_DataID();
		PatientID = aPatient.patientID;
		// Negative, so by the TrainDuration doc comment the default counts items per section
		// rather than minutes.
		TrainDuration = -30;
		GameMode = gameMode;
		AphasiaMode = SMEM_AphasiaMode.amImageImage;
		AuditiveMode = false;
		MemorizeTimelimit = MemorizeTimelimitUnlimited;
		filenamesDontUse = "";

		StarsPerLevel = DefaultStarsPerLevel;
	}

	/// <summary>
	/// Default-Konstruktor, initialisiert die Werte mit den Defaults
	/// </summary>
	public HA_SMEM_Param(HA_Patient aPatient, SMEM_GameMode gameMode)
		: base()
	{
		SetAllValuesToDefault(aPatient, gameMode);
	}

	/// <summary>
	/// Copy-Konstruktor
	/// </summary>
	public HA_SMEM_Param(HA_SMEM_Param other)
	{
		// Copies every field including ParamID; the CloneAndChange methods overwrite the ID
		// afterwards.
		if (other == null) { throw new ArgumentNullException("other"); }
		ParamID = other.ParamID;
		PatientID = other.PatientID;
		TrainDuration = other.TrainDuration;
		GameMode = other.GameMode;
		AphasiaMode = other.AphasiaMode;
		AuditiveMode = other.AuditiveMode;
		MemorizeTimelimit = other.MemorizeTimelimit;
		filenamesDontUse = other.filenamesDontUse;
		StarsPerLevel = other.StarsPerLevel;
	}

    /// <summary>
    /// Map training module to smem gamemode
    /// </summary>
    public static SMEM_GameMode TrainModule2SMEMGameMode(GlobalConst.HA_TrainModule trainModule)
    {
        // CMEM maps to gmClassic and SMEM to gmStandard; any other module throws
        // ArgumentOutOfRangeException.
        if (trainModule == GlobalConst.HA_TrainModule.CMEM)
            return SMEM_GameMode.gmClassic;
        else if (trainModule == GlobalConst.HA_TrainModule.SMEM)
            return SMEM_GameMode.gmStandard;
        else
            throw new ArgumentOutOfRangeException("trainModule");
    }

    public int MemorizeTimelimit
	{
		get;
		private set;
	}
	public bool IsAssociatedWithPatient(HA_Patient patient, SMEM_GameMode gameMode)
	{
		// Both the patient ID and the game mode must match, so a patient can hold separate
		// parameter sets for each game mode.
		return ((patient.patientID == PatientID) && (this.GameMode == gameMode));
	}
}

/// <summary>
/// Baut neue Session-Parameter-Objekte, ohne Reflections
/// </summary>
public class HA_SMEM_Param_Factory : TrainingParamFactory<HA_SMEM_Param, SMEM_GameMode>
{
	/// <summary>
	/// Both methods only forward to the matching constructor; the JSON variant reorders the
	/// arguments to fit it.
	/// </summary>
	public HA_SMEM_Param BuildForPatient(HA_Patient patient, SMEM_GameMode gameMode)
	{
		return new HA_SMEM_Param(patient, gameMode);
	}
	public HA_SMEM_Param BuildForPatientFromJSON(HA_Patient patient, SMEM_GameMode gameMode, LitJson.JsonData json)
	{
		return new HA_SMEM_Param(json, gameMode, patient);
	}
}

/// <summary>
/// The body is empty, so all storage and lookup behaviour is inherited from TrainingParamContainer.
/// </summary>
public class HA_SMEM_Param_Container : TrainingParamContainer<HA_SMEM_Param, HA_SMEM_Param_Factory, SMEM_GameMode>
{
}
