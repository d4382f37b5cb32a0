/*
 * Holds the outcome of one VIAT training run and turns it into JSON. Most values live in
 * change-tracked properties and a tracked list, all created from one ObjectHandle. That handle
 * supplies the saved or changed state checked before saving, and the time used as the end date. A
 * static constructor registers a LitJson exporter that writes the fields in a fixed order. After
 * storage, SetIDAfterSave records the new IDs and marks the handle saved, and from then on
 * SetLevelAvailableValues throws. VIAT_ResultFactory builds results from the level and
 * availability carried in VIAT_ResultConstructorArgs, and the container type binds the generic
 * result types to these classes.
 */
using System;

/// <summary>
/// extends TrainingResult for the VIAT training
/// </summary>
public class HA_VIAT_Result : TrainingResult<HA_VIAT_Param, int>  {

    // Exporter für JSON Convertierung
    static HA_VIAT_Result() {
        // Runs once, before the type is first used, so every HA_VIAT_Result serialised through
        // LitJson.JsonMapper goes through this writer. It emits one flat object, and its property
        // names are the keys a reader must expect.
        LitJson.JsonMapper.RegisterExporter<HA_VIAT_Result>(
          (res, writer) => {
              writer.WriteObjectStart();
              writer.WritePropertyName("ResultID");
              writer.Write(res.ResultID.Get().ToJsonValue());
              writer.WritePropertyName("SessionID");
              writer.Write(res.SessionID.Get().ToJsonValue());
              writer.WritePropertyName("ParamID");
              writer.Write(res.Param.ParamID.ToJsonValue());
              writer.WritePropertyName("StartDT");
              // Dates use the round-trip "o" format, which keeps full precision and the DateTime
              // kind information.
              writer.Write(res.startDT.Get().ToString("o"));
              writer.WritePropertyName("EndDT");
              // EndDT is not stored; it is read from the tracker's last change time at the moment
              // of export.
              writer.Write(res.EndDT.ToString("o"));
              writer.WritePropertyName("GamePoints");
              writer.Write(res.gamePoints.Get());
              writer.WritePropertyName("Activity");
              writer.Write(res.activity.Get());
              writer.WritePropertyName("CurrentLevel");
              writer.Write(res.CurrentLevel);
              writer.WritePropertyName("PauseDuration");
              writer.Write(res.pauseDuration.Get());
              writer.WritePropertyName("NumItems");
              writer.Write(res.NumItems);
              writer.WritePropertyName("NumErrorsWrongChoice");
              writer.Write(res.NumErrorsWrongChoice);
              writer.WritePropertyName("NumErrorsItemMissed");
              writer.Write(res.NumErrorsItemMissed);

              // Reaction times are written as a JSON array of ints, already rounded when they were
              // added.
              writer.WritePropertyName("ReactionTimeList");
              writer.WriteArrayStart();
              foreach (int rt in res.reactionTimeList) {
                  writer.Write(rt);
              }
              writer.WriteArrayEnd();

              writer.WritePropertyName("LevelAvailable");
              // LevelAvailable writes its own array of booleans as the value of this property, so
              // its output must be exactly one JSON value.
              res.LevelAvailable.ToJson(writer);

              writer.WriteObjectEnd();
              //End root
          }
        );
    }

    //=============================================================
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID _sessionID) {
        // Both IDs are set before MarkAsSaved, so marking the object saved is the last step and no
        // property write follows it here.
        ResultID.Set(newResultID);
        SessionID.Set(_sessionID);
        ChangeTracker.MarkAsSaved();
    }//SetIDAfterSave
    //==============================================================
    public void SetSessionID(HA_DataID _sessionID) {
        SessionID.Set(_sessionID);
    }//SetSessionID
    //=============================================================
    public HA_DataID GetPatientID() {
        return PatientID;
    }
    //=============================================================
    public HA_VIAT_Param GetParam() {
        return Param;
    }
    public DateTime StartDT {
        get { return startDT.Get(); }
        set { startDT.Set(value); }
    }//StartDT
    public DateTime GetStartDT() {
        return startDT.Get();
    }//GetStartDT
    //-----
    public DateTime EndDT {
        get { return GetEndDT(); }
    }//EndDT
    public DateTime GetEndDT() {
        // Derived, not stored: the end time is the tracker's LastChangedTime, so there is no
        // setter.
        return ChangeTracker.LastChangedTime;
    }//GetEndDT
    //-----
    public int GamePoints {
        get { return gamePoints.Get(); }
        set { gamePoints.Set(value); }
    }
    public int GetGamePoints() {
        return gamePoints.Get();
    }//GetGamePoints
    //-----
    public float Activity {
        get { return activity.Get(); }
        set { activity.Set(value); }
    }
    //---------------------------------------------------
    public int NumItems {
        get { return numItems.Get(); }
        set { numItems.Set(value); }
    }
    //----
    public int NumErrorsWrongChoice {
        get { return numErrorsWrongChoice.Get(); }
        set { numErrorsWrongChoice.Set(value); }
    }
    //----
    public int NumErrorsItemMissed {
        get { return numErrorsItemMissed.Get(); }
        set { numErrorsItemMissed.Set(value); }
    }

    public void AddReactionTime(double rt) {
        // Convert.ToInt32 rounds to the nearest integer with halves to even, so 412.5 becomes 412
        // and 413.5 becomes 414. Values outside the int range throw OverflowException.
        reactionTimeList.Add(Convert.ToInt32(rt));
    }

    public int NumErrors {
        // Both error kinds count equally, so 3 wrong choices and 2 missed items give 5.
        get { return numErrorsWrongChoice.Get() + numErrorsItemMissed.Get(); }
    }

    //================================================
    public int CurrentLevel {
        get { return currentLevel; }
    }//CurrentLevel
    //==============================================
    public int GetLevel() {
        return currentLevel;
    }//GetLevel
    //================================================
    public void SetLevelAvailableValues(VIAT_LevelAvailable other) {
        // Once the tracker reports Saved, the level flags may not change. The flags are copied
        // into the existing LevelAvailable instance rather than replacing the reference, and the
        // changed flag returned by SetAllValues is discarded.
        if (ChangeTracker.ParentObjectChangedState == ChangeTracked.State.Saved) {
            throw new Exception("Changing a saved object is not allowed.");
        }//if
        LevelAvailable.SetAllValues(other);
    }//SetLevelAvailableValues

    //-----
    public int PauseDuration {
        get { return pauseDuration.Get(); }
        set { pauseDuration.Set(value); }
    }//PauseDuration
    //-----
    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry() {
        return therapyPlanDayEntry;
    }

    public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry() {
        return therapyPlanEntry;
    }

    //=============================================================
    public HA_VIAT_Result(HA_Patient aPatient, HA_VIAT_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, int aCurrentLevel, VIAT_LevelAvailable aLevelAvailable) {
        //-----
        ChangeTracker = new ChangeTracked.ObjectHandle();
        
        // Every tracked property and the reaction time list are created from this one handle, so
        // its state and last change time cover all of them. PatientID, Param, currentLevel and
        // LevelAvailable are plain fields outside it.
        ResultID = ChangeTracker.CreateProperty(new HA_DataID());
        SessionID = ChangeTracker.CreateProperty(new HA_DataID());

        // aPatient must not be null; only its ID is kept.
        PatientID = aPatient.patientID;
        Param = aParam;
        startDT = ChangeTracker.CreateProperty(DateTime.MinValue);
        gamePoints = ChangeTracker.CreateProperty(0);
        activity = ChangeTracker.CreateProperty(0.0f);
        currentLevel = aCurrentLevel;
        pauseDuration = ChangeTracker.CreateProperty(0);
        //----
        LevelAvailable = aLevelAvailable;
        //----
        numItems = ChangeTracker.CreateProperty(0);
        numErrorsWrongChoice = ChangeTracker.CreateProperty(0);
        numErrorsItemMissed = ChangeTracker.CreateProperty(0);
        reactionTimeList = ChangeTracker.CreateList1D<int>();

        //-----
        therapyPlanDayEntry = TherapyPlanDayEntry;
        therapyPlanEntry = TherapyPlanEntry;
    }
    //===============================================================
    // returns the percent of correct choices
    public float GetCorrectPercent() {
        // ErrorPercent is not capped, so more errors than items push it above 100. With 10 items
        // and 12 errors it is 120, d becomes -20 and is clamped to 0.
        float d = 100f - ErrorPercent;
		if(d<0f) { // simple security...
			 d = 0f;
		}//if
        return(d);
	}//GetCorrectPercent
	public float ErrorPercent {
		get {
			float t = 0f;
			if (NumItems > 0) {
                // This is float division: 8 errors over 64 items give 12.5. With no items the
                // result stays 0 instead of dividing by zero.
                t = 100f * (NumErrors) / NumItems;
            }//if
			return t;
		}
	}
	//==================
    public bool NeedsSaving() {
        // currentLevel must be a valid index into VIATConst.Levels, and the level string is parsed
        // again on every call. The half uses integer division: for a level with 80 items, the
        // result needs saving only when it has changed and NumItems is at least 40; for 65 items
        // the bound is 32.
        VIAT_LevelDescription ld = new VIAT_LevelDescription(VIATConst.Levels[currentLevel]);
        // Must not be saved when the test is stopped within the first half of itens
        return ChangeTracker.ParentObjectChangedState == ChangeTracked.State.IsChanged && !(NumItems < ld.numItems / 2);
    } //NeedsSaving

    public bool IsAssociatedWithPatient(HA_Patient patient) {
        return PatientID == patient.patientID;
    }//IsAssociatedWithPatient

    public int GetSessionLevel() {
        return currentLevel;
    }//GetSessionLevel

    //=============================================================
    // Variables
    ChangeTracked.ObjectHandle ChangeTracker;

    readonly HA_DataID PatientID; //Not stored as Property, because results cannot be changed for other patients
    readonly HA_VIAT_Param Param; //Not stored as Property, because results cannot be changed for other params

    // DataIDs
    ChangeTracked.Property<HA_DataID> ResultID;
    ChangeTracked.Property<HA_DataID> SessionID;
    // ChangeTracker.Property is needed only for those data which are coming from programm
    ChangeTracked.Property<DateTime> startDT;
    ChangeTracked.Property<int> gamePoints;
    ChangeTracked.Property<float> activity;
    ChangeTracked.Property<int> numItems;        // the number of items shown on the screen
    ChangeTracked.Property<int> numErrorsWrongChoice;
    ChangeTracked.Property<int> numErrorsItemMissed;
    ChangeTracked.List1D<int> reactionTimeList;

    readonly int currentLevel;
    VIAT_LevelAvailable LevelAvailable;
    ChangeTracked.Property<int> pauseDuration;     // value of checkButton on top right - in seconds
    TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
    TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

}//HA_VIAT_Result



///==============================

public class VIAT_ResultConstructorArgs {
    /// <summary>
    /// Bundles the two values HA_VIAT_Result needs beyond what the generic factory signature
    /// passes.
    /// </summary>
    public int CurrentLevel { get; private set; }
    public VIAT_LevelAvailable LevelAvailable { get; private set; }
    //===
    public VIAT_ResultConstructorArgs(int _CurrentLevel, VIAT_LevelAvailable _LevelAvailable) {
        CurrentLevel = _CurrentLevel;
        LevelAvailable = _LevelAvailable;
    }//Constructor
}//HA_VIAT_ResultConstructorArgs

///==============================

/// <summary>
/// factory class use in the result container to create result data objects
/// </summary>
/// <param name="aPatient">the current patient</param>
/// <param name="aParam">the training parameters for the current patient</param>
/// <param name="TherapyPlanDayEntry">the current therapy plan day entry</param>
/// <returns>the result object</returns>
public class VIAT_ResultFactory : TrainingResultFactory<HA_VIAT_Result, HA_VIAT_Param, VIAT_ResultConstructorArgs, int> {
    public HA_VIAT_Result BuildResult(HA_Patient aPatient, HA_VIAT_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, VIAT_ResultConstructorArgs extraArgs) {
        // extraArgs must not be null. Its level and availability object are handed on unchanged,
        // so the result shares that VIAT_LevelAvailable instance with the caller.
        return new HA_VIAT_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentLevel, extraArgs.LevelAvailable);
    }
}

//--------------
/// <summary>
/// class for getting all training results of a patient
/// </summary>
/// 

public class HA_VIAT_Result_Container : TrainingResultContainer<HA_VIAT_Result, HA_VIAT_Param, VIAT_ResultConstructorArgs, VIAT_ResultFactory, ObdaRo.VIAT, int, ObdaRo.VIATTrainNameReturner, int> {
    // intentionally empty
}
