/*
 * Records one VISA training session for a patient: the param used, level, card and step counts,
 * points, activity, pause time and level availability. Most values are Property fields created on
 * one ChangeTracker, so setting them makes NeedsSaving true, and the tracker's last change time
 * serves as the end time. SetIDAfterSave stores the IDs and marks everything saved. The error
 * metrics combine insert mistakes and extra steps into one percentage, and the static constructor
 * registers the JSON layout for export.
 */
using System;
using System.Linq;
using UnityEngine;

using ChangeTracked;
using LitJson;
using ObdaRo;
using static TherapyPlanData;

public class HA_VISA_Result : TrainingResult<HA_VISA_Param, int>
{
	/* ChangeTracking library */
	private ObjectHandle ChangeTracker;
	private Property<HA_DataID> ResultID;
	private Property<HA_DataID> SessionID;

	/* No need to track changes for those. They should never change once ResultID is set. */
	private readonly HA_DataID PatientID;
	private readonly HA_VISA_Param Param;

	/* ChangeTracking required */
	private Property<DateTime> startDT;
	private Property<int> gamePoints;
	public Property<float> activity;

    private Property<int> cardsOnMap;
    private Property<int> numCardsToInsert;
    private Property<int> numWrongInsertedCards;
    private Property<int> numWrongRotatedCards;
    private Property<int> numInsertChecks;
    private Property<int> numStepsShortestWay;
    private Property<int> numStepsUserNeeded;
    private Property<int> numWayChecks;

	/// <summary>
	/// Not a tracked property; it is set only in the constructor.
	/// </summary>
	private readonly int currentLevel;
	/// <summary>
	/// Changed only in place through SetLevelAvailableValues, which does not go through
	/// ChangeTracker.
	/// </summary>
	private VISA_LevelAvailable LevelAvailable;

	private Property<int> pauseDuration;

	TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
	TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

	static HA_VISA_Result()
	{
        /* Serialize this class to JSON */
		JsonMapper.RegisterExporter<HA_VISA_Result>((HA_VISA_Result res, JsonWriter writer) =>
		{
			writer.WriteObjectStart();
			writer.WritePropertyName("ResultID"); writer.Write(res.ResultID.Get().ToJsonValue());
			writer.WritePropertyName("SessionID"); writer.Write(res.SessionID.Get().ToJsonValue());
			writer.WritePropertyName("ParamID"); writer.Write(res.Param.ParamID.ToJsonValue());
			// Dates use the round-trip "o" format, and EndDT is the tracker's last change time.
			writer.WritePropertyName("StartDT"); writer.Write(res.startDT.Get().ToString("o"));
			writer.WritePropertyName("EndDT"); writer.Write(res.GetEndDT().ToString("o"));
			writer.WritePropertyName("GamePoints"); writer.Write(res.gamePoints.Get());
			writer.WritePropertyName("Activity"); writer.Write(res.activity.Get());
			writer.WritePropertyName("CurrentLevel"); writer.Write(res.CurrentLevel);
			writer.WritePropertyName("PauseDuration"); writer.Write(res.pauseDuration.Get());
            writer.WritePropertyName("CardsOnMap"); writer.Write(res.CardsOnMap);
            writer.WritePropertyName("NumCardsToInsert"); writer.Write(res.NumCardsToInsert);
            writer.WritePropertyName("NumWrongInsertedCards"); writer.Write(res.NumWrongInsertedCards);
            writer.WritePropertyName("NumWrongRotatedCards"); writer.Write(res.NumWrongRotatedCards);
            writer.WritePropertyName("NumInsertChecks"); writer.Write(res.NumInsertChecks);
            writer.WritePropertyName("NumStepsShortestWay"); writer.Write(res.NumStepsShortestWay);
            writer.WritePropertyName("NumStepsUserNeeded"); writer.Write(res.NumStepsUserNeeded);
            writer.WritePropertyName("NumWayChecks"); writer.Write(res.NumWayChecks);
			writer.WritePropertyName("LevelAvailable"); res.LevelAvailable.ToJson(writer);
			writer.WriteObjectEnd();
		});
	}

	public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID)
	{
		ResultID.Set(newResultID);
		SessionID.Set(_sessionID);
		// Both IDs are set before MarkAsSaved, so these two changes fall under the save mark.
		ChangeTracker.MarkAsSaved();
	}
	public void SetSessionID(HA_DataID _sessionID)
	{
		SessionID.Set(_sessionID);
	}

	/* Implementing TrainingResult interface */
	public HA_DataID GetPatientID()
	{
		return PatientID;
	}
	public HA_VISA_Param GetParam()
	{
		return Param;
	}
	public DateTime StartDT
	{
		get { return startDT.Get(); }
		set { startDT.Set(value); }
	}
	public DateTime GetStartDT()
	{
		return startDT.Get();
	}
	/// <summary>
	/// There is no separate end field: any later change to a tracked property also moves EndDT.
	/// </summary>
	public DateTime EndDT { get { return ChangeTracker.LastChangedTime; } }
	public DateTime GetEndDT()
	{
		return ChangeTracker.LastChangedTime; 
	}
	public int GamePoints
	{
		get { return gamePoints.Get(); }
		set { gamePoints.Set(value); }
	}
	public int GetGamePoints()
	{
		return gamePoints.Get();
	}


    public int CardsOnMap
    {
        get { return cardsOnMap.Get(); }
        set { cardsOnMap.Set(value); }
    }
    public int NumCardsToInsert
    {
        get { return numCardsToInsert.Get(); }
        set { numCardsToInsert.Set(value); }
    }
    public int NumWrongInsertedCards
    {
        get { return numWrongInsertedCards.Get(); }
        set { numWrongInsertedCards.Set(value); }
    }
    public int NumWrongRotatedCards
    {
        get { return numWrongRotatedCards.Get(); }
        set { numWrongRotatedCards.Set(value); }
    }
    public int NumInsertChecks
    {
        get { return numInsertChecks.Get(); }
        set { numInsertChecks.Set(value); }
    }
    public int NumStepsShortestWay
    {
        get { return numStepsShortestWay.Get(); }
        set { numStepsShortestWay.Set(value); }
    }
    public int NumStepsUserNeeded
    {
        get { return numStepsUserNeeded.Get(); }
        set { numStepsUserNeeded.Set(value); }
    }
    public int NumWayChecks
    {
        get { return numWayChecks.Get(); }
        set { numWayChecks.Set(value); }
    }

	public int CurrentLevel
	{
		get { return currentLevel; }
	}
	public int GetLevel()
	{
		return CurrentLevel;
	}
	public void SetLevelAvailableValues(VISA_LevelAvailable other)
	{
		// Refuses changes once the tracker reports the object as saved.
		if (ChangeTracker.ParentObjectChangedState == State.Saved)
		{
			throw new Exception("Changing a saved object is not allowed.");
		}
		// The copy goes straight into the VISA_LevelAvailable object, not through ChangeTracker,
		// and its changed flag is discarded.
		LevelAvailable.SetAllValues(other);
	}

	public int PauseDuration
	{
		get { return pauseDuration.Get(); }
		set { pauseDuration.Set(value); }
	}

	public TherapyPlanDayEntry GetTherapyPlanDayEntry()
	{
		return therapyPlanDayEntry;
	}

	public TherapyPlanEntry GetTherapyPlanEntry()
	{
		return therapyPlanEntry;
	}

	/// <summary>
	/// Every tracked value starts at zero, DateTime.MinValue or an unset ID; aLevelAvailable is
	/// kept by reference, so later SetLevelAvailableValues calls also change the caller's object.
	/// </summary>
	public HA_VISA_Result(HA_Patient aPatient, HA_VISA_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, int aCurrentLevel, VISA_LevelAvailable aLevelAvailable)
	{
		ChangeTracker = new ObjectHandle();
		ResultID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());
		SessionID = ChangeTracker.CreateProperty<HA_DataID>(new HA_DataID());

		PatientID = aPatient.patientID;
		Param = aParam;

		startDT = ChangeTracker.CreateProperty<DateTime>(DateTime.MinValue);
		gamePoints = ChangeTracker.CreateProperty<int>(0);
		activity = ChangeTracker.CreateProperty<float>(0f);

		currentLevel = aCurrentLevel;

		pauseDuration = ChangeTracker.CreateProperty<int>(0);

		LevelAvailable = aLevelAvailable;

        cardsOnMap = ChangeTracker.CreateProperty<int>(0);
        numCardsToInsert = ChangeTracker.CreateProperty<int>(0);
        numWrongInsertedCards = ChangeTracker.CreateProperty<int>(0);
        numWrongRotatedCards = ChangeTracker.CreateProperty<int>(0);
        numInsertChecks = ChangeTracker.CreateProperty<int>(0);
        numStepsShortestWay = ChangeTracker.CreateProperty<int>(0);
        numStepsUserNeeded = ChangeTracker.CreateProperty<int>(0);
        numWayChecks = ChangeTracker.CreateProperty<int>(0);


		therapyPlanDayEntry = TherapyPlanDayEntry;
		therapyPlanEntry = TherapyPlanEntry;
	}

	/// <summary>
	/// Returns 100 minus ErrorPercent, which stays within 0 to 100: with insert errors at 33.3
	/// percent and step errors at 25 percent, the result is 66.7.
	/// </summary>
	public float GetCorrectPercent()
    {
        return 100.0f - ErrorPercent;
    }

    /// <summary>
    /// Wrong inserts and wrong rotations add up but are capped at the number of cards: 3 cards with
    /// 2 wrong inserts and 2 wrong rotations give 3.
    /// </summary>
    private int InsertErrors
    {
        get
        {
            var ret = NumWrongInsertedCards + NumWrongRotatedCards;
            if(ret > NumCardsToInsert)
            {
                ret = NumCardsToInsert;
            }
            return ret;
        }
    }
    public float InsertErrorsPercent
    {
        get
        {
            // No cards to insert counts as no insert error rather than a division by zero.
            if (NumCardsToInsert == 0)
            {
                return 0;
            }
            var ret = (100.0f * (float)InsertErrors) / NumCardsToInsert;
            if(ret > 100.0f)
            {
                ret = 100.0f;
            }
            return ret;
        }
    }

    private int StepsErrors
    {
        get
        {
            // Extra steps over the shortest tour, floored at 0.
            var ret = NumStepsUserNeeded - NumStepsShortestWay;
            if(ret < 0)
            { // should not happen, only for dev purpose
                ret = 0;
            }
            return ret;
        }
    }
    public float StepsErrorsPercent
    {
        get
        {
            if (NumStepsShortestWay == 0)
            {
                return 0;
            }
            // A shortest way of 20 and 25 user steps gives 25 percent; 50 steps would give 150,
            // which is capped at 100.
            var ret = (100.0f * (float)StepsErrors) / NumStepsShortestWay;
            if(ret > 100.0f)
            {
                ret = 100.0f;
            }
            return ret;
        }
    }

    public float ErrorPercent
    {
        get
        {
            // The worse of the two error rates decides, not their sum.
            return Mathf.Max(InsertErrorsPercent, StepsErrorsPercent);
        }
    }

	public bool NeedsSaving()
	{
		// True only while the tracker reports unsaved changes.
		return (ChangeTracker.ParentObjectChangedState == State.IsChanged);
	}

	public bool IsAssociatedWithPatient(HA_Patient patient)
	{
		return PatientID == patient.patientID;
	}

	/// <summary>
	/// GetSessionLevel and GetLevel both return the level fixed at construction.
	/// </summary>
	public int GetSessionLevel()
	{
		return CurrentLevel;
	}
}
