using System;
using UnityEngine;
using ChangeTracked;

using ObdaRo;
using UnityEngine.Networking;

using LitJson;

/// <summary>
/// Holds one screening's result. Only the payload member matching CurrentScreening is created; the
/// others stay null.
/// </summary>
public class HA_VISC_Result
{

	private ObjectHandle ChangeTracker;
	private Property<HA_DataID> ResultID;

	// the patient this result belongs to
	private readonly HA_DataID PatientID;
	// the paramters id of the test to be performed to create this result
	private readonly HA_VISC_Param	Param;


	// Result Values 

	// the Date and Time the Screening was performed, the db-time will be taken from the EndDT property
	private Property<DateTime> startDT;

	// denotes the diferent screening types
	public VISCConst.VISCScreenings CurrentScreening { get; private set; }

	/*
	 *  Individual Results
	 */

	private bool ScreeningTaskWasCompleted;

	// new repeatiton number for days where no screening is taken later
	private Property<int> repetition;

	public WordPairs1Result wordPairs1Result { get; private set; }

	public WordPairs2Result wordPairs2Result { get; private set; }

	public PathFinderResult pathFinderResult { get; private set; }

	public MosaicTestResult mosaicTestResult { get; private set; }

	public WorkingMemoryResult workingMemoryResult { get; private set; }

	public WordFinderResult wordFinderResult { get; private set; }

	public TowerOfLondonResult towerOfLondonResult { get; private set; }

	public QuestionaryResult questionary1Result { get; private set; }

	public QuestionaryResult questionary2Result { get; private set; }


	public Property<float> activity; // fraction activity spend in this screening, 1.0 --> full length of planned activity time

	/// <summary>
	/// The constructor to be used to create an result instance to save
	/// </summary>
	/// <param name="aPatient"></param>
	/// <param name="aParam"></param>
	/// <param name="aSelectedScreening"></param>
	public HA_VISC_Result(HA_Patient aPatient, HA_VISC_Param aParam, VISCConst.VISCScreenings aSelectedScreening)
	{
		// Rejected before any tracked state is created.
		if (aSelectedScreening == VISCConst.VISCScreenings.unused)
		{
			throw new System.Exception("bad aSelectedScreening");
		}

		// All tracked values come from this one handle, so a change to any of them marks the whole
		// result changed and moves EndDT.
		ChangeTracker = new ObjectHandle();

		ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
		// With a null patient, PatientID keeps its default and IsAssociatedWithPatient compares
		// against that.
		if (aPatient != null)
		{
			PatientID = aPatient.patientID;
		}
		Param = aParam;

		// timestamps and counters
		startDT = ChangeTracker.CreateProperty<DateTime>(DateTime.MinValue);
		// Sentinels: -1 means no repetition set, and DateTime.MinValue for StartDT means not
		// started, which GetDurationSeconds rejects.
		repetition = ChangeTracker.CreateProperty<int>(-1);
		activity = ChangeTracker.CreateProperty<float>(0);

		// single screenngs
		CurrentScreening = aSelectedScreening;
		ScreeningTaskWasCompleted = false;
		switch (aSelectedScreening)
		{
			case VISCConst.VISCScreenings.WordPairs1:
				wordPairs1Result = new WordPairs1Result(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.WordPairs2:
				wordPairs2Result = new WordPairs2Result(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.PathFinder:
				pathFinderResult = new PathFinderResult(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.Mosaic:
				mosaicTestResult = new MosaicTestResult(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.WorkingMemory:
				workingMemoryResult = new WorkingMemoryResult(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.QuestionnaireFeelings:
				questionary1Result = new QuestionaryResult(ChangeTracker, QuestionaryResult.QuestionaryKind.QKdepression);
				break;
			case VISCConst.VISCScreenings.QuestionnaireActivity:
				questionary2Result = new QuestionaryResult(ChangeTracker, QuestionaryResult.QuestionaryKind.QKADL);
				break;
			case VISCConst.VISCScreenings.WordFinding:
				wordFinderResult = new WordFinderResult(ChangeTracker);
				break;
			case VISCConst.VISCScreenings.Planning:
				towerOfLondonResult = new TowerOfLondonResult(ChangeTracker);
				break;
			default:
				throw new Exception("got unimplemented VISC screening " + aSelectedScreening.ToString());
		}
	}

	/// <summary>
	/// 
	/// </summary>
	/// <param name="newResultID"></param>
	public void SetIDAfterSave(HA_DataID newResultID)
	{
		ResultID.Set( newResultID );
		// Called after the Set so the new ID is part of what is marked saved.
		ChangeTracker.MarkAsSaved();
	}


	public HA_DataID GetPatientID()
	{
		return PatientID;
	}

	public HA_VISC_Param GetParam()
	{
		return Param;
	}


	public DateTime StartDT
	{
		get
		{
			return startDT.Get();
		}
		set
		{
			startDT.Set(value);
		}
	}

	public DateTime EndDT
	{
		get
		{
			// Not stored separately: it is the tracker's last change time, moved by any tracked
			// change and by MarkSceeningTaskAsCompleted.
			return ChangeTracker.LastChangedTime;
		}
	}


	public int Repetition
	{
		get
		{
			return repetition.Get();
		}
		set
		{
			repetition.Set(value);
		}
	}

	/// <summary>
	/// called when results shall be transfered to the server db
	/// </summary>
	static HA_VISC_Result()
	{
		// Registered once per type by the static constructor, before any instance is serialized.
		LitJson.JsonMapper.RegisterExporter<HA_VISC_Result>((res, writer) =>
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("ResultID");
			writer.Write(res.ResultID.Get().ToJsonValue());

			writer.WritePropertyName("ParamID");
			writer.Write(res.Param.ParamID.ToJsonValue());

			writer.WritePropertyName("StartDT");
			// "o" writes the ISO 8601 round-trip form.
			writer.Write(res.startDT.Get().ToString("o"));

			writer.WritePropertyName("EndDT");
			writer.Write(res.EndDT.ToString("o"));


			writer.WritePropertyName("Repetition");
			writer.Write(res.repetition.Get());

			writer.WritePropertyName("Activity");
			writer.Write(res.activity.Get());

			writer.WritePropertyName("Screening");
			writer.Write(res.CurrentScreening.ToString());

			writer.WritePropertyName("MachineInfo");
			// Machine data is read when the export runs, not when the screening was taken.
			Resolution screenResolution = Screen.currentResolution;
			writer.WriteObjectStart();
			writer.WritePropertyName("ScreenW");
			writer.Write(screenResolution.width);

			writer.WritePropertyName("ScreenH");
			writer.Write(screenResolution.height);

			writer.WritePropertyName("ScreenFPS");
			writer.Write(screenResolution.refreshRate);

			writer.WritePropertyName("ScreenDPI");
			writer.Write(Screen.dpi);

			writer.WritePropertyName("FullScreen");
			writer.Write(Screen.fullScreen);

			writer.WritePropertyName("DeviceModel");
			writer.Write(SystemInfo.deviceModel);

			writer.WritePropertyName("DeviceType");
			writer.Write(SystemInfo.deviceType.ToString());

			writer.WritePropertyName("OS");
			writer.Write(SystemInfo.operatingSystem);

			writer.WritePropertyName("TouchSupported");
			writer.Write(Input.touchSupported);

			writer.WritePropertyName("TouchCount");
			writer.Write(VISC.TotalTouchCount);
			writer.WriteObjectEnd();


			writer.WritePropertyName("ResultPayload");
			writer.WriteObjectStart();
			// Must match the constructor switch, because only that screening's payload member is
			// non-null.
			switch (res.CurrentScreening)
			{
				case VISCConst.VISCScreenings.WordPairs1:
					res.wordPairs1Result.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.WordPairs2:
					res.wordPairs2Result.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.PathFinder:
					res.pathFinderResult.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.Mosaic:
					res.mosaicTestResult.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.WorkingMemory:
					res.workingMemoryResult.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.QuestionnaireFeelings:
					res.questionary1Result.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.QuestionnaireActivity:
					res.questionary2Result.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.WordFinding:
					res.wordFinderResult.ToJson(writer);
					break;
				case VISCConst.VISCScreenings.Planning:
					res.towerOfLondonResult.ToJson(writer);
					break;
				default:
					throw new Exception("got unimplemented VISC screening " + res.CurrentScreening.ToString());
			}
			writer.WriteObjectEnd();
			writer.WriteObjectEnd();
		});
	}


	/// <summary>
	/// marks screening result as valid and completed
	/// </summary>
	public void MarkSceeningTaskAsCompleted()
	{
		ScreeningTaskWasCompleted = true;
		// Stamps the completion time, which EndDT then reports.
		ChangeTracker.SetLastChangedTimeToNow();
	}

	/// <summary>
	/// checks if an result contains valid data, i.e. it was tried to be taken and modified since its creation
	/// </summary>
	/// <returns></returns>
	public bool NeedsSaving()
	{
		// Both conditions are required: a changed result that was never completed is not saved.
		return ChangeTracker.ParentObjectChangedState == ChangeTracked.State.IsChanged
			&& (ScreeningTaskWasCompleted == true);
	}

	/// <summary>
	/// check if this result refers to a screening done by the given patient
	/// </summary>
	/// <returns></returns>
	public bool IsAssociatedWithPatient(HA_Patient patient)
	{
		return PatientID == patient.patientID;
	}

	/// <summary>
	/// computes the duration of the screening in seconds considering last computation performed
	/// </summary>
	/// <returns></returns>
	public double GetDurationSeconds()
	{
		// Throws if the start was never set or the tracker has no change time.
		if (StartDT == DateTime.MinValue || EndDT == DateTime.MinValue)
		{
			throw new Exception();
		}
		return (EndDT - StartDT).TotalSeconds;
	}


}
