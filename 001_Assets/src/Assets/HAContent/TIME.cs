/*
 * Models one time-training exercise: a 3-by-10 grid of star counts per puzzle and level, a result
 * record for one task, the settings used for that task, and a helper that displays clock times.
 * TIME_ResultFactory builds a result from a patient, a parameter set, therapy-plan entries and a
 * TIME_ResultConstructorArgs carrying difficulty, level and the star grid. Each result setter that
 * really changes a value moves EndDT to the current time and sets a dirty flag. NeedsSaving needs
 * that flag and an answered task, and SetIDAfterSave clears the flag. Static constructors register
 * LitJson exporters for results and parameters, and each parameter change produces a new copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.Windows.Forms;
using System.Globalization;

public class TIME_PuzzleLevelStars
{
	/// <summary>
	/// Indexed [puzzle, level]. Values start at -1 or 0, and -1 is the lowest value any setter
	/// accepts.
	/// </summary>
	private int[,] data;

	/// <summary>
	/// Only level 0 of each row starts at 0, and every other cell starts at -1. The loop bounds
	/// must match the 3-by-10 array allocated in the constructors.
	/// </summary>
	private void SetToDefault()
	{
		int numPuzzles = 3;
		int numLevels = 10;
		for(int puzzle = 0; puzzle < numPuzzles; ++puzzle)
		{
			for(int level = 0; level < numLevels; ++level)
			{
				if(level == 0)	// beim ersten Level beginnen
				{
					data[puzzle, level] = 0;
				}
				else	// bei allen anderen Leveln gibts noch nichts zu holen
				{
					data[puzzle, level] = -1;
				}
			}
		}
	}

	/// <summary>
	/// The setter clamps rather than rejects: -5 is stored as -1, and 25 is stored as 20 while
	/// MAX_STARS_PER_LEVEL is 20. Indices are not checked here, so out-of-range ones fail on the
	/// array access.
	/// </summary>
	public int this[int diffi, int level]
	{
		get
		{
			return data[diffi, level];
		}
		set
		{
			if(value < -1)
				value = -1;
			if(value > TIMEConst.MAX_STARS_PER_LEVEL)
				value = TIMEConst.MAX_STARS_PER_LEVEL;
			data[diffi, level] = value;
		}
	}

	/// <summary>
	/// Values below -1 throw, and larger values are stored as given, with no cap. The return value
	/// tells the caller whether the cell changed, which SetPuzzleLevelStar uses to decide whether
	/// to mark its result dirty.
	/// </summary>
	public bool SetValue(int diffi, int level, int value)
	{
		if(value < -1)
			throw new Exception();

		if(data[diffi, level] == value)
		{	// nichts hat sich geändert - return false
			return false;
		}
		else
		{	// Änderung erkannt
			data[diffi, level] = value;
			return true;
		}
	}

	/// <summary>
	/// Writes three inner arrays of ten numbers each, in the same row order that FillFromJsonData
	/// reads them back.
	/// </summary>
	public void ToJson(JsonWriter writer)
	{
		writer.WriteArrayStart();
		for(int x = 0; x < 3; ++x)
		{
			writer.WriteArrayStart();
			for(int y = 0; y < 10; ++y)
			{
				writer.Write(data[x, y]);
			}
			writer.WriteArrayEnd();
		}
		writer.WriteArrayEnd();

	}

	public TIME_PuzzleLevelStars()
	{
		data = new int[3, 10];
		SetToDefault();

	}

	/// <summary>
	/// Reads jsonData as [row][level] with 3 by 10 entries, the shape ToJson writes. Each element
	/// is cast to int and stored as read, without the clamping the indexer applies.
	/// </summary>
	private void FillFromJsonData(JsonData jsonData)
	{
		for(int x = 0; x < 3; ++x)
		{
			for(int y = 0; y < 10; ++y)
			{
				data[x, y] = (int)jsonData[x][y];
			}
		}
	}

	/// <summary>
	/// SetToDefault is not run, so every cell comes from the JSON data.
	/// </summary>
	public TIME_PuzzleLevelStars(JsonData jsonData)
	{
		data = new int[3, 10];

		FillFromJsonData(jsonData);
	}

	public TIME_PuzzleLevelStars(string jsonStr)
	{
		data = new int[3, 10];

		JsonData json = JsonMapper.ToObject(jsonStr);
		FillFromJsonData(json);
	}

	/// <summary>
	/// Copies every cell of other into this grid, capping each value at maxVal when maxVal is 0 or
	/// more. Returns true if any cell differed. Example: with maxVal 15, a value of 18 in other is
	/// stored as 15; with maxVal -1 it is stored as 18.
	/// </summary>
	public bool SetAllValues(TIME_PuzzleLevelStars other, int maxVal = -1)	// negativer MaxVal deaktiviert die Beschränkung
	{
		bool clearResultHandlerHere = false;
		for(int diffi = 0; diffi < 3; ++diffi)
		{
			for(int levi = 0; levi < 10; ++levi)
			{
				int otherVal = other[diffi, levi];
				if(maxVal > -1 && otherVal > maxVal)
				{
					otherVal = maxVal;
				}
				if(data[diffi, levi] != otherVal)
				{
					clearResultHandlerHere = true;
					data[diffi, levi] = otherVal;
				}
			}
		}
		return clearResultHandlerHere;
	}
}

/// <summary>
/// Holds one task result: IDs, start and end time, score, activity, difficulty and level, and the
/// star grid it was built with. Changes made through the properties keep EndDT and the dirty flag
/// current.
/// </summary>
public class HA_TIME_Result : TrainingResult<HA_TIME_Param, int>
{
	/// <summary>
	/// Dirty flag read by NeedsSaving. The constructor and every changing setter set it, and only
	/// SetIDAfterSave clears it.
	/// </summary>
	private bool DataSetChanged;
	private HA_DataID ResultID;
	private HA_DataID SessionID;
	private HA_DataID PatientID;
	private HA_TIME_Param Param;
	private DateTime startDT;
	private DateTime endDT;
	private int gamePoints;
	private float activity;
	private bool isResultBeforeLevelchange;
	/// <summary>
	/// Assigning these public fields directly skips the EndDT and DataSetChanged updates that the
	/// matching properties perform.
	/// </summary>
	public int currentDifficulty;
	public int currentLevel;
	public int pauseDuration;

	private TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
	private TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

	public bool wasCorrect;
	// the task's answer came: a result made for a task left unanswered is not sent
	public bool wasAnswered;

	/// <summary>
	/// The exporter writes dates in the round-trip "o" format and embeds the star grid as its
	/// nested array. ParamID is read from the linked parameter set, so Param must not be null when
	/// the result is exported.
	/// </summary>
	static HA_TIME_Result()
	{
		JsonMapper.RegisterExporter<HA_TIME_Result>( 
			(res, writer) =>
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("ResultID");
			writer.Write(res.ResultID.ToJsonValue());
			writer.WritePropertyName("SessionID");
			writer.Write(res.SessionID.ToJsonValue());
			writer.WritePropertyName("ParamID");
			writer.Write(res.Param.ParamID.ToJsonValue());
			writer.WritePropertyName("StartDT");
			writer.Write(res.startDT.ToString("o"));
			writer.WritePropertyName("EndDT");
			writer.Write(res.endDT.ToString("o"));

			writer.WritePropertyName("GamePoints");
			writer.Write(res.gamePoints);
			writer.WritePropertyName("Activity");
			writer.Write(res.activity);
			writer.WritePropertyName("CurrentDifficulty");
			writer.Write(res.currentDifficulty);
			writer.WritePropertyName("CurrentLevel");
			writer.Write(res.currentLevel);
			writer.WritePropertyName("PauseDuration");
			writer.Write(res.pauseDuration);
			writer.WritePropertyName("WasCorrect");
			writer.Write(res.wasCorrect);
			writer.WritePropertyName("IsResultBeforeLevelchange");
			writer.Write(res.isResultBeforeLevelchange);
			writer.WritePropertyName("PuzzleLevelStars");
			res.PuzzleLevelStars.ToJson(writer);

			writer.WriteObjectEnd();
		}
		);
	}

	//------------------------Set after Save-------------------------//
	public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
	{
		// Both IDs must exist and be set, or a plain Exception is thrown. On success the record
		// counts as saved until its next change.
		if(newResultID == null || sessionID == null || newResultID.IsUnset() || sessionID.IsUnset())
			throw new Exception();
		ResultID = newResultID;
		SessionID = sessionID;

		this.DataSetChanged = false;
	}

	//-----------------------Vergessene Datensätze Zuordnen-------------------------//

	public void SetSessionID(HA_DataID _sessionID)
	{
		// Moves the record to another session. A real change also moves EndDT to now and marks the
		// record for saving again.
		if(_sessionID == null || _sessionID.IsUnset())
			throw new Exception();
		if(this.SessionID != _sessionID)
		{
			this.SessionID = _sessionID;
			this.EndDT = DateTime.Now;
			this.DataSetChanged = true;
		}
	}

	public HA_DataID GetPatientID()
	{
		return this.PatientID;
	}

	public HA_TIME_Param GetParam()
	{
		return this.Param;
	}

	//______________public rw-Properties and Methodes________________//
	public DateTime StartDT 
	{
		get { return startDT; }
		set {
			// Changing the start time also moves EndDT to the current time.
			if(startDT != value)
			{
				startDT = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
	public System.DateTime GetStartDT()
	{
		return startDT;
	}

	/// <summary>
	/// EndDT only moves forward, because a value not later than the stored one is ignored. Example:
	/// with endDT at 10:05, assigning 10:00 leaves it at 10:05, so the setters that pass
	/// DateTime.Now keep it at the latest change time.
	/// </summary>
	public DateTime EndDT 
	{
		get { return endDT; }
		set {
			if(endDT < value)
			{
				endDT = value;	// Endedatum
				this.DataSetChanged = true;
			}
		}
	}

	public System.DateTime GetEndDT()
	{
		return endDT;
	}

	public int GamePoints 
	{
		get { return gamePoints; }
		set {
			if(gamePoints != value)
			{
				gamePoints = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
	public int GetGamePoints()
	{
		return gamePoints;
	}

	public float Activity
	{
		get { return activity; }
		set {
			if(activity != value)
			{
				activity = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public bool IsResultBeforeLevelchange
	{
		get { return this.isResultBeforeLevelchange; }
		set
		{
			if(isResultBeforeLevelchange != value)
			{
				isResultBeforeLevelchange = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public int CurrentDifficulty
	{
		get { return currentDifficulty; }
		set
		{
			// Only 0 to 2 are accepted, since numPuzzDiff is 3. Any other value throws before the
			// stored value changes.
			if(value < 0 || value >= numPuzzDiff)
				throw new Exception();
			if(currentDifficulty != value)
			{
				this.currentDifficulty = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public TIMEConst.TIME_AREAS CurrentArea
	{
		// The difficulty index is cast straight to the enum, so 0, 1 and 2 map to
		// AnticipationArea, ClockArea and CalendarArea.
		get { return (TIMEConst.TIME_AREAS)currentDifficulty; }
	}

	public int CurrentLevel
	{
		get { return currentLevel; }
		set
		{
			// The upper bound comes from the current difficulty, so set CurrentDifficulty first
			// when changing both. Example: level 7 is valid in difficulty 1 (10 levels) but throws
			// in difficulty 0 (4 levels).
			if(value < 0 || value >= TIMEConst.NUM_LEVELS[currentDifficulty])
				throw new Exception();
			if(currentLevel != value)
			{
				this.currentLevel = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
	public int GetLevel()
	{
		return currentLevel;
	}

	/// <summary>
	/// Holds the grid instance passed to the constructor, so star changes made here are seen by
	/// every other holder of that same grid.
	/// </summary>
	public TIME_PuzzleLevelStars PuzzleLevelStars
	{
		get; private set;
	}

	public int numPuzzDiff
	{
		get { return 3; }
	}

	public int numLevelsAtArea
	{
		get { return TIMEConst.NUM_LEVELS[(int)currentDifficulty]; }
	}
	
	public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry()
	{
		return this.therapyPlanDayEntry;
	}

	public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry()
	{
		return this.therapyPlanEntry;
	}

	/// <summary>
	/// Starts with default IDs and MinValue timestamps and marks the record dirty. Difficulty and
	/// level are stored without the range checks the properties apply. wasAnswered keeps its
	/// default of false, so NeedsSaving stays false until a caller sets it.
	/// </summary>
	public HA_TIME_Result(HA_Patient aPatient, HA_TIME_Param aParam, 
	                      TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
	                      int aCurrentDifficulty, int aCurrentLevel, TIME_PuzzleLevelStars aPuzzleLevelStars)
	{
		this.ResultID = new HA_DataID();

		this.SessionID = new HA_DataID();

		this.PatientID = aPatient.patientID;

		this.Param = aParam;

		this.startDT = System.DateTime.MinValue;

		this.endDT = System.DateTime.MinValue;

		this.gamePoints = 0;

		this.activity = 0.0f;

		this.currentDifficulty = aCurrentDifficulty;

		this.currentLevel = aCurrentLevel;

		this.pauseDuration = 0;

		this.wasCorrect = false;

		this.isResultBeforeLevelchange = false;

		this.PuzzleLevelStars = aPuzzleLevelStars;

		this.therapyPlanDayEntry = TherapyPlanDayEntry;
		this.therapyPlanEntry = TherapyPlanEntry;

		this.DataSetChanged = true;
	}
	
	public int GetPuzzleLevelStar(int aPuzzDiff, int aLevel)
	{
		// Indices outside 0 to 2 and 0 to 9 give 0 instead of throwing. The level bound is the
		// grid width of 10, not the current area's level count.
		if(aPuzzDiff >= 0 && aLevel >= 0 && aPuzzDiff < numPuzzDiff && aLevel < 10)
			return this.PuzzleLevelStars[aPuzzDiff, aLevel];
		else
			return 0;
	}
	public int CurrentPuzzleLevelStarCount
	{
		get { return GetPuzzleLevelStar(this.currentDifficulty, this.currentLevel); }
	}

	public void SetPuzzleLevelStar(int aPuzzDiff, int aLevel, int toValue)
	{
		// Out-of-range indices are ignored without error, while SetValue throws for values below
		// -1. Only an actual change refreshes EndDT and the dirty flag.
		if(aPuzzDiff >= 0 && aLevel >= 0 && aPuzzDiff < numPuzzDiff && aLevel < 10)
		{
			if(this.PuzzleLevelStars.SetValue(aPuzzDiff, aLevel, toValue))	// nur bei einer Änderung
			{
				EndDT = DateTime.Now;
				DataSetChanged = true;
			}
		}
	}
	
	public bool WasCorrect
	{
		get { return this.wasCorrect; }
		set
		{
			if(this.wasCorrect != value)
			{
				this.wasCorrect = value;
				this.EndDT = System.DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public float GetCorrectPercent()
	{
		// A task has a single right or wrong outcome, so the percentage is either 100 or 0.
		if(WasCorrect)
			return 100.0f;
		else
			return 0.0f;
	}

	//____________________________IHA_ResultDataSet Implementation_________________________//

	public bool NeedsSaving()
	{
		return DataSetChanged && wasAnswered;
	}
	public bool IsAssociatedWithPatient(HA_Patient patient)
	{
		return this.PatientID == patient.patientID;
	}

	public int GetSessionLevel()
	{
		// Converts (difficulty, level) into one running index across all areas. A prefix-sum table
		// is built on the first call and shared by all instances. With NUM_LEVELS {4, 10, 4} the
		// table is {0, 4, 14}, so difficulty 1, level 3 gives 4 + 3 = 7.
		// TIMEConst.CalculateDiffucultyAndLevel does the reverse.
		if(currentDifficulty < 0 || currentLevel < 0)	
			throw new Exception();

		if(GetSessionLevelHelpers == null)
		{
			GetSessionLevelHelpers = new int[TIMEConst.NUM_LEVELS.Length];
			GetSessionLevelHelpers[0] = 0;
			for(int i = 1; i < GetSessionLevelHelpers.Length; ++i)
			{
				GetSessionLevelHelpers[i] = GetSessionLevelHelpers[i-1] + TIMEConst.NUM_LEVELS[i-1];
			}
		}

		return GetSessionLevelHelpers[currentDifficulty] + currentLevel;
	}
	/// <summary>
	/// Built lazily from NUM_LEVELS on first use and then kept for all later calls.
	/// </summary>
	private static int[] GetSessionLevelHelpers = null;
}

/// <summary>
/// Bundles the result-specific values that the generic factory passes through as extraArgs.
/// </summary>
public class TIME_ResultConstructorArgs
{
	public int CurrentDifficulty
	{
		get; private set;
	}
	public int CurrentLevel
	{
		get; private set;
	}

	public TIME_PuzzleLevelStars PuzzleLevelStars
	{
		get; private set;
	}

	public TIME_ResultConstructorArgs(int _CurrentDifficulty, int _CurrentLevel, TIME_PuzzleLevelStars _PuzzleLevelStars)
	{
		this.CurrentDifficulty = _CurrentDifficulty;
		this.CurrentLevel = _CurrentLevel;
		this.PuzzleLevelStars = _PuzzleLevelStars;
	}
}

public class TIME_ResultFactory : TrainingResultFactory<HA_TIME_Result, HA_TIME_Param, TIME_ResultConstructorArgs, int>
{
	public HA_TIME_Result BuildResult(HA_Patient aPatient, HA_TIME_Param aParam, 
	                                  TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
	                                  TIME_ResultConstructorArgs extraArgs)
	{
		return new HA_TIME_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.PuzzleLevelStars);
	}
}

public class HA_TIME_Result_Container : TrainingResultContainer<
	HA_TIME_Result, HA_TIME_Param, TIME_ResultConstructorArgs, TIME_ResultFactory,
	ObdaRo.TIME, int, ObdaRo.TIMETrainNameReturner, int>
{

}

/// <summary>
/// Settings for one patient's time training. Each change goes through a CloneAndChange method that
/// returns a new copy.
/// </summary>
public class HA_TIME_Param : TrainingParam<int>
{
	private HA_DataID PatientID;

	static HA_TIME_Param()
	{
		// PatientID is not part of the exported JSON.
		JsonMapper.RegisterExporter<HA_TIME_Param>(
			(param, writer) =>
			{
				writer.WriteObjectStart();
				writer.WritePropertyName("ParamID");
				writer.Write(param.ParamID.ToJsonValue());
				writer.WritePropertyName("TrainDuration");
				writer.Write(param.TrainDuration);
				writer.WritePropertyName("StarsPerLevel");
				writer.Write(param.StarsPerLevel);
				writer.WritePropertyName("WithAnticipationTick");
				writer.Write(param.WithAnticipationTick);
				writer.WritePropertyName("WithVerbalTimeForms");
				writer.Write(param.WithVerbalTimeForms);
				writer.WritePropertyName("TimeUntilCountdownEnds");
				writer.Write(param.TimeUntilCountdownEnds);

				writer.WriteObjectEnd();
			}
		);
	}

	public HA_TIME_Param(JsonData json, HA_Patient aPatient)
	{
		// Starts from the defaults, then overrides a setting only when its key is present, so a
		// partial JSON object keeps the defaults for missing keys. ParamID is read in every case.
		// dummyJsonData refers to the same object as json, so each Contains check and the read
		// after it see the same data.
		SetAllValuesToDefault(aPatient);

		
		this.ParamID = new HA_DataID(json, "ParamID");

		JsonData dummyJsonData = json;

		if(((IDictionary)json).Contains("TrainDuration"))
		{
			this.TrainDuration = ObdaRo.JSON.GetInt(json, "TrainDuration");
		}

		if(((IDictionary)dummyJsonData).Contains("StarsPerLevel"))
		{
			this.StarsPerLevel = ObdaRo.JSON.GetInt(json, "StarsPerLevel");
		}

		if(((IDictionary)dummyJsonData).Contains("WithAnticipationTick"))
		{
			this.WithAnticipationTick = ObdaRo.JSON.GetBool(json, "WithAnticipationTick");
		}

		if(((IDictionary)dummyJsonData).Contains("WithVerbalTimeForms"))
		{
			this.WithVerbalTimeForms = ObdaRo.JSON.GetBool(json, "WithVerbalTimeForms");
		}

		if(((IDictionary)dummyJsonData).Contains("TimeUntilCountdownEnds"))
		{
			this.TimeUntilCountdownEnds = ObdaRo.JSON.GetInt(json, "TimeUntilCountdownEnds");
		}

	}

	//------------------Implementation von IHA_DataSet-------------------//

	public HA_DataID ParamID
	{
		get; private set;
	}

	public HA_DataID GetID()
	{
		return ParamID;
	}

	public bool NeedsSaving()
	{
		// The parameter set counts as unsaved until SetIDAfterSave assigns it a set ID.
		return ParamID.IsUnset();
	}

	public void SetIDAfterSave(HA_DataID newID)
	{
		this.ParamID = newID;
	}

	public int TrainDuration
	{
		get; private set;
	}
	/// <summary>
	/// Returns this same instance when the value is unchanged. Otherwise it returns a copy with the
	/// new value and a fresh default ID, so the original is never modified. The other
	/// CloneAndChange methods follow the same pattern.
	/// </summary>
	public HA_TIME_Param CloneAndChangeTrainDuration(int newTrainDuration)
	{
		if(this.TrainDuration == newTrainDuration)
			return this;
		else
			return new HA_TIME_Param(this){TrainDuration = newTrainDuration, ParamID = new HA_DataID()};
	}

	public int TimeUntilCountdownEnds
	{
		get; private set;
	}
	public HA_TIME_Param CloneAndChangeTimeUntilCountdownEnds(int newTimeUntilCountdownEnds)
	{
		if(this.TimeUntilCountdownEnds == newTimeUntilCountdownEnds)
			return this;
		else
			return new HA_TIME_Param(this){TimeUntilCountdownEnds = newTimeUntilCountdownEnds, ParamID = new HA_DataID()};
	}

	public bool WithAnticipationTick
	{
		get; private set;
	}
	public HA_TIME_Param CloneAndChangeWithAnticipationTick(bool newWithAnticipationTick)
	{
		if(this.WithAnticipationTick == newWithAnticipationTick)
			return this;
		else
			return new HA_TIME_Param(this){WithAnticipationTick = newWithAnticipationTick, ParamID = new HA_DataID()};
	}

	public bool WithVerbalTimeForms
	{
		get; private set;
	}
	public HA_TIME_Param CloneAndChangeWithVerbalTimeForms(bool newWithVerbalTimeForms)
	{
		if(this.WithVerbalTimeForms == newWithVerbalTimeForms)
			return this;
		else
			return new HA_TIME_Param(this){WithVerbalTimeForms = newWithVerbalTimeForms, ParamID = new HA_DataID()};
	}

	public int StarsPerLevel
	{
		get; private set;
	}
	public HA_TIME_Param CloneAndChangeStarsPerLevel(int newStarsPerLevel)
	{
		if(newStarsPerLevel == this.StarsPerLevel)
			return this;
		else
			return new HA_TIME_Param(this){StarsPerLevel = newStarsPerLevel, ParamID = new HA_DataID()};
	}

	/// <summary>
	/// Shared by both patient constructors. The JSON constructor overwrites only the keys it finds.
	/// </summary>
	private void SetAllValuesToDefault(HA_Patient aPatient)
	{
		ParamID = new HA_DataID();
		PatientID = aPatient.patientID;

		TrainDuration = -30;
		WithAnticipationTick = false;
		WithVerbalTimeForms = true;
		StarsPerLevel = TIMEConst.DEFAULT_STARS_PER_LEVEL;
		TimeUntilCountdownEnds = 5;
	}

	public HA_TIME_Param(HA_Patient aPatient)
	{
		SetAllValuesToDefault(aPatient);
	}

	/// <summary>
	/// The copied ParamID is replaced afterwards by the object initializers in the CloneAndChange
	/// methods.
	/// </summary>
	public HA_TIME_Param(HA_TIME_Param other)
	{	
		if(other == null)
			throw new ArgumentNullException("other");
		
		ParamID = other.ParamID;
		PatientID = other.PatientID;

		TrainDuration = other.TrainDuration;
		StarsPerLevel = other.StarsPerLevel;
		WithAnticipationTick = other.WithAnticipationTick;
		WithVerbalTimeForms = other.WithVerbalTimeForms;
		TimeUntilCountdownEnds = other.TimeUntilCountdownEnds;
	}

	/// <summary>
	/// The second argument is ignored, and matching is by patient ID only.
	/// </summary>
	public bool IsAssociatedWithPatient(HA_Patient patient, int unused)
	{
		return patient.patientID == this.PatientID;
	}
}

public class HA_TIME_Param_Factory : TrainingParamFactory<HA_TIME_Param, int>
{
	public HA_TIME_Param BuildForPatient(HA_Patient patient, int unused)
	{
		return new HA_TIME_Param(patient);
	}

	public HA_TIME_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
	{
		return new HA_TIME_Param(json, patient);
	}
}

public class HA_TIME_Param_Container : TrainingParamContainer<HA_TIME_Param, HA_TIME_Param_Factory, int>
{
	public HA_TIME_Param GetParamForPatient(HA_Patient patient)
	{
		// Passes 0 as the usage context because the int argument is ignored for this parameter
		// type.
		int dummyUsageContext = 0;
		return GetParamForPatient(patient, dummyUsageContext);
	}
}

internal static class LastValues
{
	public static char qKind = 'x';
	public static int hour = -1;
	public static int minute = -1;
	public static int timeDiffHours = -1;
	public static int timeDiffMins = -1;
	public static int calNo = -1;
	public static int qNo = -1;
}

/// <summary>
/// Stores a time of day as a DateTime on one fixed calendar day, together with the culture format
/// used to print and parse it.
/// </summary>
public class HourMinute
{
	private DateTimeFormatInfo dateTimeFormat;

	public DateTime dateTime;

	public int Hour
	{
		get { return dateTime.Hour; }
	}

	public int Minute
	{
		get { return dateTime.Minute; }
	}

	private DateTime convertToDT(int aHour, int aMinute)
	{
		return new DateTime(2000,1,1,aHour,aMinute,0);
	}

	public HourMinute(DateTimeFormatInfo aDateTimeFormat, int aHour, int aMinute)
	{
		this.dateTimeFormat = aDateTimeFormat;
		this.dateTime = convertToDT(aHour,aMinute);
	}

	public HourMinute(HourMinute other)
	{
		this.dateTimeFormat = other.dateTimeFormat;
		this.dateTime = other.dateTime;
	}

	public HourMinute(HourMinute other, int addHours, int addMinutes)
	{
		this.dateTimeFormat = other.dateTimeFormat;
		// Hours are turned into minutes and added in one step. Crossing midnight changes the date:
		// 23:30 plus one hour reads Hour 0 but no longer equals a newly built 00:30 under
		// isEqualTo.
		this.dateTime = other.dateTime.AddMinutes(addHours * 60 + addMinutes);
	}
	
	public HourMinute(DateTimeFormatInfo aDateTimeFormat, string sTime)
	{
		this.dateTimeFormat = aDateTimeFormat;
		this.sHourMinute = sTime;
	}
	
	/// <summary>
	/// The getter prints with the culture's short time pattern. The setter parses with the same
	/// culture, then rebuilds the value on the fixed day with seconds dropped, so isEqualTo
	/// compares only hour and minute.
	/// </summary>
	public string sHourMinute
	{
		get
		{
			return this.dateTime.ToString(this.dateTimeFormat.ShortTimePattern,this.dateTimeFormat);
		}
		set
		{
			this.dateTime = DateTime.Parse(value,this.dateTimeFormat);
			this.dateTime = new DateTime(2000,1,1,dateTime.Hour,dateTime.Minute,0);
		}
	}

	public string sHourMinuteLimited			// 12-Stunden-Uhr ...
	{
		// Converts to 12-hour form with the minutes zero-padded: 0 becomes 12, 13 to 23 become 1
		// to 11, and 12 stays 12. For example, 14:05 prints as "2:05" with no AM or PM marker.
		get
		{
			int hour = this.dateTime.Hour;
			if (hour==0) hour=12;
			if (hour > 12) hour -= 12;
			return String.Format("{0}:{1:D2}",hour,this.dateTime.Minute);
		}
	}

	public bool AM
	{
		get { return this.dateTime.Hour < 12; }
	}
		
	public bool PM
	{
		get { return !AM; }
	}

	/// <summary>
	/// With verbal forms on, minutes 0, 15, 30 and 45 use TextParser phrase templates filled with a
	/// 12-hour number, and other minutes fall back to digits. At 30 the "halfPast" marker is used
	/// with the current hour if present, otherwise "halfTo" with the next hour. Example: 12:30
	/// without halfPast uses 1, and 11:45 uses quarterTo with 12.
	/// </summary>
	public string sHourMinuteText(TextParser TP, bool withVerbalTimeForms)
	{
		int hour = dateTime.Hour;
		if (hour==0) hour=12;
		if (hour > 12) hour -= 12;

		if(withVerbalTimeForms)
		{
			int min = dateTime.Minute;
			switch(min)
			{
			case 0:
				return String.Format(TP.GetValue("oClock"),hour);
			case 15:
				return String.Format(TP.GetValue("quarterPast"),hour);
			case 30:
				if(TP.MarkerExists("halfPast"))
				{
					return String.Format(TP.GetValue("halfPast"),hour);
				}
				else
				{
					int halfToHour = hour+1;
					if (halfToHour > 12) halfToHour -= 12;
					
					return String.Format(TP.GetValue("halfTo"),halfToHour);
				}
			case 45:
				int nextHour = hour+1;
				if (nextHour > 12) nextHour -= 12;
				
				return String.Format(TP.GetValue("quarterTo"),nextHour);
			default:
				return sHourMinuteLimited;
			}
		}
		else
		{
			return sHourMinuteLimited;
		}
	}

	/// <summary>
	/// Compares the full DateTime, including the date, not only hour and minute.
	/// </summary>
	public bool isEqualTo(HourMinute other)
	{
		return this.dateTime == other.dateTime;
	}

	public void AddMinutes(int minutesToAdd)
	{
		this.dateTime = this.dateTime.AddMinutes(minutesToAdd);
	}
	public void AddHours(int hoursToAdd)
	{
		this.dateTime = this.dateTime.AddHours(hoursToAdd);
	}

}
