/*
 * Records the outcome of one memory-training session: turn counts, reaction times, points, start
 * and end times, difficulty and level, plus the puzzle-level star table. Most setters change a
 * field only when the value differs, then stamp EndDT with the current time and set
 * DataSetChanged. NeedsSaving combines that flag with at least one turn, and SetIDAfterSave clears
 * the flag once the store has assigned IDs. A static exporter writes the fields to JSON.
 * SMEM_ResultFactory builds results from SMEM_ResultConstructorArgs, and the container looks up a
 * start time for each game mode.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

using ObdaRo;

public class HA_SMEM_Result : TrainingResult<HA_SMEM_Param, SMEM_GameMode>
{
	/// <summary>
	/// Dirty flag: true from construction and after each change, false only after SetIDAfterSave.
	/// </summary>
	private bool				DataSetChanged;
	private HA_DataID			ResultID;
	private HA_DataID			SessionID;
	private HA_DataID			PatientID;
    public SMEM_AphasiaMode		currentAphasiaMode;

	private HA_SMEM_Param		Param;
	private DateTime			startDT;
	private DateTime			endDT;
	private int					gamePoints;
	private float				activity;
	private bool				isResultBeforeLevelchange;

	private	int					numTurns;
	private	int					numWrongTurns;
	private int					goodReactionTimeMs;
	/// <summary>
	/// Reaction times of wrong answers, one entry per AddWrongReactionTime call, exported as a JSON
	/// array.
	/// </summary>
	private	List<int>			wrongReactionTimeMs;

	public int CurrentDifficulty { get; private set; }
	public SMEM_GameMode GameMode { get; private set; }

	public int					CurrentLevel { get; private set; }
	public int GetLevel() { return CurrentLevel; }

	private int					acquisitionTime;
    public	int					pauseDuration;
	public string				TaskImgId { get; private set; }

	private TherapyPlanData.TherapyPlanDayEntry	therapyPlanDayEntry;
	private TherapyPlanData.TherapyPlanEntry	therapyPlanEntry;

	public SMEM_PuzzleLevelStars PuzzleLevelStars {
		get;
		private set;
	}

	/// <summary>
	/// Number of puzzle difficulties: 4 in image-image mode and 2 in any other mode. It is read
	/// from the parameter set, not from currentAphasiaMode.
	/// </summary>
	public int numPuzzDiff {
		get
		{
			if (Param.AphasiaMode == SMEM_AphasiaMode.amImageImage)
			{
				return 4;
			}
			return 2;
		}
	}

	// static

	static HA_SMEM_Result()
	{
		// Dates use the round-trip "o" format; a result whose times were never set still carries
		// DateTime.MinValue. wrongReactionTimeMs and PuzzleLevelStars must be non-null here, which
		// the constructor provides for the list.
		JsonMapper.RegisterExporter<HA_SMEM_Result>((res, writer) =>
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
			   writer.Write((double)res.activity);

			   writer.WritePropertyName("CurrentAphasiaMode");
			   writer.Write(res.currentAphasiaMode.ToString());

			   writer.WritePropertyName("NumTurns");
			   writer.Write(res.numTurns);

			   writer.WritePropertyName("NumWrongTurns");
			   writer.Write(res.numWrongTurns);

			   writer.WritePropertyName("GoodReactionTimeMs");
			   writer.Write(res.goodReactionTimeMs);
				Debug.LogFormat("GoodReactionTimeMs {0} items, WrongReactionTimeMs {1} items", res.goodReactionTimeMs, res.wrongReactionTimeMs.Count);
			   writer.WritePropertyName("WrongReactionTimeMs");
			   writer.WriteArrayStart();
			   foreach (int reacTimeMs in res.wrongReactionTimeMs)
			   {
				   writer.Write(reacTimeMs);
			   }
			   writer.WriteArrayEnd();

			   writer.WritePropertyName("CurrentDifficulty");
			   writer.Write(res.CurrentDifficulty);

			   writer.WritePropertyName("CurrentLevel");
			   writer.Write(res.CurrentLevel);

			   writer.WritePropertyName("AcquisitionTime");
			   writer.Write(res.acquisitionTime);

			   writer.WritePropertyName("TaskImgId");
			   writer.Write(res.TaskImgId);

			   writer.WritePropertyName("PauseDuration");
			   writer.Write(res.pauseDuration);

			   writer.WritePropertyName("IsResultBeforeLevelchange");
			   writer.Write(res.isResultBeforeLevelchange);

			   writer.WritePropertyName("PuzzleLevelStars");
			   // Writes its own value right after the property name, so it has to emit exactly one
			   // JSON value.
			   res.PuzzleLevelStars.ToJson(writer);
			   writer.WriteObjectEnd();
		   }
		  );
	}

	// public

	/// <summary>
	/// Setzt die UUIDs, nachdem das Result erstmals gespeichert wurde
	/// </summary>
	public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
	{
		ResultID = newResultID;
		SessionID = sessionID;
		DataSetChanged = false;
	}

	/// <summary>
	/// Setzt die SessionID, noch BEVOR das Result gespeichert wurde
	/// Danach wird NIE mehr vom Interface gesetzt, da der User nicht mehr an die Session herankommt.
	/// </summary>
	public void SetSessionID(HA_DataID _sessionID)
	{
		// Only a different ID counts as a change, so assigning the same session again leaves the
		// result clean.
		if (SessionID != _sessionID)
		{
			SessionID = _sessionID;
			this.EndDT = DateTime.Now;
			this.DataSetChanged = true;
		}
	}

	public HA_DataID GetPatientID()
	{
		return PatientID;
	}
	public HA_SMEM_Param GetParam()
	{
		return Param;
	}

	public DateTime StartDT
	{
		get
		{
			return startDT;
		}
		set
		{
			if (this.startDT != value)
			{
				this.startDT = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
	public DateTime GetStartDT() { return StartDT; }
	public DateTime EndDT
	{
		get
		{
			return endDT;
		}
		set
		{
			// The end time only moves forward: a later value replaces it and an earlier one is
			// dropped. Because the other setters assign DateTime.Now here, EndDT ends up as the
			// time of the latest change.
			if (this.endDT < value)
			{
				this.endDT = value;
				this.DataSetChanged = true;
			}
		}
	}
	public DateTime GetEndDT() { return endDT; }
	public int GamePoints
	{
		get
		{
			return gamePoints;
		}
		set
		{
			if (this.gamePoints != value)
			{
				this.gamePoints = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
	public int GetGamePoints() { return gamePoints; }
	public float Activity
	{
		get
		{
			return activity;
		}
		set
		{
			if (this.activity != value)
			{
				this.activity = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}
    public bool IsResultBeforeLevelchange
    {
        get
        {
            return isResultBeforeLevelchange;
        }
        set
        {
            if (this.isResultBeforeLevelchange != value)
            {
                this.isResultBeforeLevelchange = value;
                this.EndDT = DateTime.Now;
                this.DataSetChanged = true;
            }
        }
    }

	public int NumTurns
	{
		get
		{
			return numTurns;
		}
		set
		{
			if (numTurns != value)
			{
				numTurns = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public int NumWrongTurns
	{
		get
		{
			return numWrongTurns;
		}
		set
		{
			if (numWrongTurns != value)
			{
				numWrongTurns = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public int GoodReactionTimeMs
	{
		get
		{
			return goodReactionTimeMs;
		}
		set
		{    
			if (goodReactionTimeMs != value)
			{
				goodReactionTimeMs = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public void AddWrongReactionTime(int reacTimeMs)
	{
		// Unlike the property setters, adding a time leaves EndDT and DataSetChanged untouched.
		if (wrongReactionTimeMs == null) { wrongReactionTimeMs = new List<int>(); }
		wrongReactionTimeMs.Add(reacTimeMs);
	}

	public int AcquisitionTime
	{
		get
		{
			return acquisitionTime;
		}
		set
		{
			if (acquisitionTime != value)
			{
				acquisitionTime = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
		}
	}

	public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry()
	{
		return therapyPlanDayEntry;
	}

	public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry()
	{
		return therapyPlanEntry;
	}

	public HA_SMEM_Result(HA_Patient aPatient, HA_SMEM_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
		int aCurrentDifficulty, int aCurrentLevel, ObdaRo.IImgSet aTaskImg, 
		SMEM_PuzzleLevelStars aPuzzleLevelStars, SMEM_GameMode _GameMode)
		: base()
	{
		// The fresh IDs stay in place until SetIDAfterSave replaces them after the first store.
		this.ResultID = new HA_DataID();
		this.SessionID = new HA_DataID();
		this.PatientID = aPatient.patientID;

		this.Param = aParam;

		// Both times start at DateTime.MinValue, so the first change through any setter moves
		// EndDT to the current time.
		this.startDT = DateTime.MinValue;
		this.endDT = DateTime.MinValue;
		this.gamePoints = 0;
		this.activity = 0f;

		currentAphasiaMode = SMEM_AphasiaMode.amImageImage;

		this.numTurns = 0;
		this.numWrongTurns = 0;
		this.goodReactionTimeMs = 0;
		this.wrongReactionTimeMs = new List<int>();

		this.CurrentDifficulty = aCurrentDifficulty;
		this.CurrentLevel = aCurrentLevel;
		this.acquisitionTime = 0;
		// aTaskImg must not be null; only its ID is kept.
		TaskImgId = aTaskImg.GetId();
        this.pauseDuration = 0;
        isResultBeforeLevelchange = false;

		PuzzleLevelStars = aPuzzleLevelStars;
		this.GameMode = _GameMode;
		this.therapyPlanDayEntry = TherapyPlanDayEntry;
		this.therapyPlanEntry = TherapyPlanEntry;
		// Starts dirty, but NeedsSaving still returns false until NumTurns is above zero.
		this.DataSetChanged = true;
	}

	public int GetPuzzleLevelStar(SMEM_GameMode aGame_Mode, int aPuzzDiff, int aLevel)
	{
		// An index outside game mode 0..1, difficulty 0..3 or level 0..7 returns 0 instead of
		// indexing the table.
		if (((int)aGame_Mode >= 0) && (aPuzzDiff >= 0) && (aLevel >= 0) && ((int)aGame_Mode < 2) && (aPuzzDiff < 4) && (aLevel < 8))
		{
			return PuzzleLevelStars[(int)aGame_Mode, aPuzzDiff, aLevel];
		}
		else
		{
			return 0;
		}
	}
	public int CurrentPuzzleLevelStarCount
	{
		get
		{
			// Uses the parameter set's GameMode, not this result's own GameMode property, together
			// with the current difficulty and level.
			return GetPuzzleLevelStar(Param.GameMode, CurrentDifficulty, CurrentLevel);
		}
	}

	public void SetPuzzleLevelStar(SMEM_GameMode aGame_Mode, int aPuzzDiff, int aLevel, int toValue)
	{
		// The bounds checks short-circuit before SetValue, so the table is only touched for valid
		// indices. The result is marked changed only when SetValue returns true.
		if (((int)aGame_Mode >= 0) && (aPuzzDiff >= 0) && (aLevel >= 0) && ((int)aGame_Mode < 2) && (aPuzzDiff < 4) && (aLevel < 8) && PuzzleLevelStars.SetValue((int)aGame_Mode, aPuzzDiff, aLevel, toValue, -1))
		{
			this.EndDT = DateTime.Now;
			DataSetChanged = true;
		}
	}

	public float GetCorrectPercent()
	{
		float result = 0f;
		// Example: 10 turns with 3 wrong gives 100 - 30 = 70. Zero turns gives 0. With 12 wrong
		// out of 10 the result is -20, which is clamped to 0.
		if (NumTurns > 0f)
		{
			result = (100f - ((NumWrongTurns * 100f) / NumTurns));
		}
		if (result < 0f) { result = 0f; }
		return result;
	}

	// im Normalfall ist Session schon vorher gesaved!
	// Erst beim Back/Beenden wird Session und Result gesaved
	public bool NeedsSaving()
	{
		// A result with no turns is never stored, even if other fields changed.
		return (DataSetChanged && (numTurns > 0));
	}

	public bool IsAssociatedWithPatient(HA_Patient patient)
	{
		return (PatientID == patient.patientID);
	}

	public int GetSessionLevel()
	{
		// Flattens difficulty and level into one number, 8 levels per difficulty as in
		// GetPuzzleLevelStar's bound; difficulty 2, level 3 gives 2*8+3 = 19.
		return CurrentDifficulty * 8 + CurrentLevel;
	}
}

/// <summary>
/// Mit diesen Argumenten wird der HA_SMEM_Result-Konstruktor aufgerufen
/// </summary>
public class SMEM_ResultConstructorArgs
{
	/// <summary>
	/// Bundles the result-specific constructor values into one object, so the generic factory
	/// signature can carry them as a single argument.
	/// </summary>
	public int CurrentDifficulty { get; private set; }
	public int CurrentLevel { get; private set; }
	public ObdaRo.IImgSet TaskImg { get; private set; }
	public SMEM_PuzzleLevelStars PuzzleLevelStars { get; private set; }
	public SMEM_GameMode GameMode { get; private set; }

	public SMEM_ResultConstructorArgs(int _CurrentDifficulty,
							int _CurrentLevel,
							ObdaRo.IImgSet _TaskImg,
						    SMEM_PuzzleLevelStars _PuzzleLevelStars,
							SMEM_GameMode _GameMode)
	{
		CurrentDifficulty = _CurrentDifficulty;
		CurrentLevel = _CurrentLevel;
		TaskImg = _TaskImg;
		PuzzleLevelStars = _PuzzleLevelStars;
		GameMode = _GameMode;
	}
}

/// <summary>
/// Baut neue Result-Objekte, ohne Reflections
/// </summary>
public class SMEM_ResultFactory : TrainingResultFactory<HA_SMEM_Result, HA_SMEM_Param, SMEM_ResultConstructorArgs, SMEM_GameMode>
{

	public HA_SMEM_Result BuildResult(HA_Patient aPatient, HA_SMEM_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, SMEM_ResultConstructorArgs extraArgs)
	{
		// Unpacks the bundled arguments into the result constructor in its parameter order.
		return new HA_SMEM_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.TaskImg, extraArgs.PuzzleLevelStars, extraArgs.GameMode);
	}

}


public class HA_SMEM_Result_Container : TrainingResultContainer<HA_SMEM_Result, HA_SMEM_Param, SMEM_ResultConstructorArgs, SMEM_ResultFactory, SMEM_CMEM, SMEM_GameMode, SMEM_CMEMTrainNameReturner, SMEM_GameMode>
{
	public DateTime FirstStartTime_SMEM_CMEM(SMEM_GameMode gameMode)
	{
		// Returns the start time of the first result, in the list's order, that has the given game
		// mode. Returns DateTime.MinValue when Results is null or no result matches.
		if (Results == null) { return DateTime.MinValue; }
		foreach (HA_SMEM_Result res in Results)
		{
			if (res.GameMode == gameMode) { return res.GetStartDT(); }
		}
		return DateTime.MinValue;
	}
}
