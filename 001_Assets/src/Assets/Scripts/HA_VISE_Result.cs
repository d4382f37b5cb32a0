using System;
using System.Runtime.CompilerServices;
using LitJson;
using UnityEngine;

/// <summary>
/// The Result that represents a level of VISE training.
/// <para>
/// For VISE Training Mode, which has many levels with varying rounds, each level has this Result.  This
/// class defines many of the details.
/// </para>
/// </summary>
public class HA_VISE_Result : TrainingResult<HA_VISE_Param, int>
{
    /// <summary>
    /// True after construction and after every effective change; only SetIDAfterSave sets it to
    /// false.
    /// </summary>
    private bool DataSetChanged;
    private HA_DataID ResultID;
    private HA_DataID SessionID;

    /// <summary>
    /// PatientID
    /// </summary>
    private HA_DataID PatientID;

    /// <summary>
    /// Param
    /// </summary>
    private HA_VISE_Param Param;

    /// <summary>
    /// StartDT
    /// </summary>
    private DateTime startDT;

    /// <summary>
    /// EndDT
    /// </summary>
    private DateTime endDT;

    /// <summary>
    /// GamePoints
    /// </summary>
    private int gamePoints;

    /// <summary>
    /// Activity shows how often the user did an action per second over all actions
    /// (high activity indicates an impulsive behaviour 
    /// and low activity indicates a reflective behaviour)
    /// The amount of activity and the amount of incorrect choice indicates the level of impulsivity
    /// (high impulsivity is shown in a high activity along with many wrong choices)
    /// </summary>
    private float activity;

    /// <summary>
    /// Indicates whether the result was created before a level change.
    /// <para>
    /// true: the result was before a level has changed (for example: the args indicate a solved level)
    /// false: the result was created NOT before a level change (prospective: level is not solved for sure, can only become)
    /// </para>
    /// <para>
    /// applies of course only for Progression trainings, useless for Basics and so on.
    /// </para>
    /// <para>
    /// If a level changes, my intension is to promote (or demote) exactly before the promotion (or demotion),
    /// but a result is designed for a particular instance of a level, by a key called "stars before the
    /// click/action".  So I have to apply the promotion next time the "next" (or another)
    /// result occurres.  To avoid this scenario is the purpose of this method.
    /// </para>
    /// <para>
    /// If the result was created when the state was unstable (no knowledge whether the threshold is reached), then
    /// this method should be called with false.  If the state was surly stable, then promotion promotion or
    /// demotion are right and you may call this method with true.
    /// </para>
    /// </summary>
    private bool isResultBeforeLevelchange;

    /// <summary>
    /// pauseDuration
    /// </summary>
    public int pauseDuration = 0;

    /// <summary>
    /// UserDidMakeChoice
    /// <para>
    /// If there are not clicks from the user, no Result shall be saved.
    /// </para>
    /// </summary>
    private bool userDidMakeChoice;

    /// <summary>
    /// CurrentDifficulty
    /// </summary>
    public VISEConst.VISE_Difficulty CurrentDifficulty { get; private set; }

    /// <summary>
    /// CurrentLevel
    /// </summary>
    public int CurrentLevel { get; private set; }

    /// <summary>
    /// TaskImgId can be null if this was a MATH task
    /// </summary>
    public string TaskImgId { get; private set; }

    /// <summary>
    /// Indexed by (int)VISE_Playmode. The four slots cover VPImages through VPRotation, so
    /// VPUnknown (4) is out of range.
    /// </summary>
    private int[] numWrongChoices = new int[4] { 0, 0, 0, 0 }; // one per VISEConst.VISE_Playmode

    /// <summary>
    /// GetTherapyPlanDayEntry
    /// </summary>
    /// <returns></returns>
    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry()
    {
        return therapyPlanDayEntry;
    }

    /// <summary>
    /// GetTherapyPlanEntry
    /// </summary>
    /// <returns></returns>
    public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry()
    {
        return therapyPlanEntry;
    }

    /// <summary>
    /// Constructor.  Do use only VISE_ResultFactory to create a new result.
    /// </summary>
    /// <param name="aPatient">aPatient</param>
    /// <param name="aParam">aParam</param>
    /// <param name="aCurrentDifficulty">aCurrentDifficulty</param>
    /// <param name="aCurrentLevel">aCurrentLevel</param>
    /// <param name="aTaskImg">aTaskImg</param>
    /// <param name="aPuzzleLevelStars">aPuzzleLevelStars</param>
    public HA_VISE_Result(HA_Patient aPatient, HA_VISE_Param aParam,
        TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
        VISEConst.VISE_Difficulty aCurrentDifficulty, int aCurrentLevel,
        ObdaRo.IImgSet aTaskImg, VISE_PuzzleLevelStars aPuzzleLevelStars)
    {
        // Both IDs stay unset until SetIDAfterSave is called.
        ResultID = new HA_DataID();
        SessionID = new HA_DataID();
        PatientID = aPatient.patientID;
        Param = aParam;
        // MinValue means "not set". The EndDT setter only moves forward, so any later time
        // replaces it.
        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;
        gamePoints = 0;
        activity = 0f;
        for (int x = 0; x < (int)VISEConst.VISE_Playmode.VPUnknown; x++)
        {
            this.numWrongChoices[x] = 0;
        }
        this.CurrentDifficulty = aCurrentDifficulty;
        this.CurrentLevel = aCurrentLevel;
        // A null image is allowed; TaskImgId then stays null and is exported as null.
        if (aTaskImg == null)
        {
            this.TaskImgId = null;
        }
        else
        {
            this.TaskImgId = aTaskImg.GetId();
        }
        this.pauseDuration = 0;
        this.userDidMakeChoice = false;
        // The star table is kept by reference, so SetPuzzleLevelStar also changes it for every
        // other holder of the same object.
        this.PuzzleLevelStars = aPuzzleLevelStars;
        // -1 marks the Basics values as not yet set.
        this.basicsNumDots = -1; this.basicsNumWrongChoicesNormal = this.basicsNumWrongChoicesMemorize = -1;
        this.basicsSolutionTimeNormal = this.basicsSolutionTimeMemorize = -1;
        this.isResultBeforeLevelchange = false;
        therapyPlanDayEntry = TherapyPlanDayEntry;
        therapyPlanEntry = TherapyPlanEntry;
        // A new result counts as changed, but NeedsSaving stays false until UserDidMakeChoice is
        // set.
        this.DataSetChanged = true;
    }

    /// <summary>
    /// Registers the JSON exporter for results.
    /// </summary>
    static HA_VISE_Result()
    {
        LitJson.JsonMapper.RegisterExporter(
            delegate(HA_VISE_Result res, JsonWriter writer) 
            {
                writer.WriteObjectStart();
                    writer.WritePropertyName("ResultID");
                    writer.Write(res.ResultID.ToJsonValue());
                    writer.WritePropertyName("SessionID");
                    writer.Write(res.SessionID.ToJsonValue());
                    writer.WritePropertyName("ParamID");
                    // The param's ID is read at export time; if the param has not been stored yet,
                    // its unset ID is written.
                    writer.Write(res.Param.ParamID.ToJsonValue());
                    writer.WritePropertyName("StartDT");
                    // The "o" round-trip format keeps full precision and the DateTimeKind.
                    writer.Write(res.startDT.ToString("o"));
                    writer.WritePropertyName("EndDT");
                    writer.Write(res.endDT.ToString("o"));
                    writer.WritePropertyName("GamePoints");
                    writer.Write(res.gamePoints);
                    writer.WritePropertyName("Activity");
                    writer.Write((double) res.activity);
                    writer.WritePropertyName("CurrentDifficulty");
                    writer.Write((int) res.CurrentDifficulty);
                    writer.WritePropertyName("CurrentLevel");
                    writer.Write(res.CurrentLevel);
                    writer.WritePropertyName("TaskImgId");
                    writer.Write(res.TaskImgId);
                    writer.WritePropertyName("PauseDuration");
                    writer.Write(res.pauseDuration);
                    writer.WritePropertyName("IsResultBeforeLevelchange");
                    writer.Write(res.isResultBeforeLevelchange);

                    writer.WritePropertyName("NumWrongChoices");
                    writer.WriteArrayStart();
                        // Four entries, written in VISE_Playmode order.
                        foreach (int iTmp in res.numWrongChoices)
                        {
                            writer.Write(iTmp);
                        }
                    writer.WriteArrayEnd();

                writer.WritePropertyName("PuzzleLevelStars");
                    // Writes a nested 5x8 array, one inner array per difficulty.
                    res.PuzzleLevelStars.ToJson(writer);

                    writer.WritePropertyName("BasicsNumDots");
                    writer.Write(res.basicsNumDots);
                    writer.WritePropertyName("BasicsNumWrongChoicesNormal");
                    writer.Write(res.basicsNumWrongChoicesNormal);
                    writer.WritePropertyName("BasicsNumWrongChoicesMemorize");
                    writer.Write(res.basicsNumWrongChoicesMemorize);
                writer.WritePropertyName("BasicsSolutionTimeNormal");
                    writer.Write(res.basicsSolutionTimeNormal);
                    writer.WritePropertyName("BasicsSolutionTimeMemorize");
                    writer.Write(res.basicsSolutionTimeMemorize);
                writer.WriteObjectEnd();
            }
            );
    }

    /// <summary>
    /// helper method gets called by LoadSave after a successful save
    /// </summary>
    /// <param name="newResultID">newResultID</param>
    /// <param name="sessionID">sessionID</param>
    public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
    {
        this.ResultID = newResultID;
        this.SessionID = sessionID;
        // Clears the change flag, so the result is saved again only after a further change.
        this.DataSetChanged = false;
    }

    /// <summary>
    /// set the session ID if it is not the current
    /// </summary>
    /// <param name="_sessionID">_sessionID</param>
    public void SetSessionID(HA_DataID _sessionID)
    {
        if (SessionID != _sessionID) 
		{
			SessionID = _sessionID;
			// Every tracked change stamps EndDT with the current time, which makes EndDT the time
			// of the last change.
			this.EndDT = DateTime.Now;
			this.DataSetChanged = true;
		}
    }

    /// <summary>
    /// GetPatientID
    /// </summary>
    /// <returns></returns>
    public HA_DataID GetPatientID()
    {
        return PatientID;
    }

    /// <summary>
    /// GetParam
    /// </summary>
    /// <returns></returns>
    public HA_VISE_Param GetParam()
    {
        return Param;
    }

    /// <summary>
    /// StartDT
    /// </summary>
    public DateTime StartDT
    {
        get
        {
            return startDT;
        }
        set
        {
            if (startDT != value) 
			{
				startDT = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// GetStartDT
    /// </summary>
    /// <returns></returns>
    public DateTime GetStartDT()
    {
        return startDT;
    }

    /// <summary>
    /// EndDT
    /// </summary>
    public DateTime EndDT
    {
        get
        {
            return endDT;
        }
        set
        {
            // Only a later time is accepted; an equal or earlier value is ignored and does not
            // mark the result as changed.
            if (endDT < value) 
			{
				endDT = value;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// GetEndDT
    /// </summary>
    /// <returns></returns>
    public DateTime GetEndDT()
    {
        return endDT;
    }

    /// <summary>
    /// GamePoints
    /// </summary>
    public int GamePoints
    {
        get
        {
            return gamePoints;
        }
        set
        {
            if (gamePoints != value) 
			{
				gamePoints = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// GetGamePoints
    /// </summary>
    /// <returns></returns>
    public int GetGamePoints()
    {
        return gamePoints;
    }

    /// <summary>
    /// Activity shows how often the user did an action per second over all actions
    /// (high activity indicates an impulsive behaviour 
    /// and low activity indicates a reflective behaviour)
    /// The amount of activity and the amount of incorrect choice indicates the level of impulsivity
    /// (high impulsivity is shown in a high activity along with many wrong choices)
    /// </summary>
    public float Activity
    {
        get
        {
            return activity;
        }
        set
        {
            if (activity != value) 
			{
				activity = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// Indicates whether the result was created before a level change.
    /// <para>
    /// true: the result was before a level has changed (for example: the args indicate a solved level)
    /// false: the result was created NOT before a level change (prospective: level is not solved for sure, can only become)
    /// </para>
    /// <para>
    /// applies of course only for Progression trainings, useless for Basics and so on.
    /// </para>
    /// <para>
    /// If a level changes, my intension is to promote (or demote) exactly before the promotion (or demotion),
    /// but a result is designed for a particular instance of a level, by a key called "stars before the
    /// click/action".  So I have to apply the promotion next time the "next" (or another)
    /// result occurres.  To avoid this scenario is the purpose of this method.
    /// </para>
    /// <para>
    /// If the result was created when the state was unstable (no knowledge whether the threshold is reached), then
    /// this method should be called with false.  If the state was surly stable, then promotion promotion or
    /// demotion are right and you may call this method with true.
    /// </para>
    /// </summary>
    public bool IsResultBeforeLevelchange
    {
        get
        {
            return isResultBeforeLevelchange;
        }
        set
        {
            if (isResultBeforeLevelchange != value) 
			{
				isResultBeforeLevelchange = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// SetNumWrongChoices
    /// </summary>
    /// <param name="numWrongChoice">numWrongChoice</param>
    /// <param name="playMode">playMode</param>
    public void SetNumWrongChoices(int numWrongChoice, VISEConst.VISE_Playmode playMode)
    {
        // playMode must lie between VPImages and VPRotation (index 0..3).
        if (this.numWrongChoices[(int)playMode] != numWrongChoice) 
		{
			this.numWrongChoices[(int)playMode] = numWrongChoice;
			this.EndDT = DateTime.Now;
			this.DataSetChanged = true;
		}
    }

    /// <summary>
    /// IncNumWrongChoices
    /// </summary>
    /// <param name="playMode">playMode</param>
    public void IncNumWrongChoices(VISEConst.VISE_Playmode playMode)
    {
        // Marks the result as changed unconditionally, because the count always changes.
        this.numWrongChoices[(int)playMode]++;
        this.EndDT = DateTime.Now;
        this.DataSetChanged = true;
    }

    /// <summary>
    /// GetNumWrongChoices
    /// </summary>
    /// <param name="playMode">playMode</param>
    /// <returns></returns>
    public int GetNumWrongChoices(VISEConst.VISE_Playmode playMode)
    {
        return this.numWrongChoices[(int)playMode];
    }

    /// <summary>
    /// NumWrongChoices
    /// </summary>
    public int NumWrongChoices
    {
        get
        {
            int sum = 0;
            // Total across all four play modes.
            foreach (int iTmp in this.numWrongChoices)
            {
                sum += iTmp;
            }
            return sum;
        }
    }

    /// <summary>
    /// UserDidMakeChoice
    /// <para>
    /// If there are not clicks from the user, no Result shall be saved.
    /// </para>
    /// </summary>
    public bool UserDidMakeChoice
    {
        get
        {
            return userDidMakeChoice;
        }
        set
        {
            if (userDidMakeChoice != value) 
			{
				userDidMakeChoice = value;
				this.EndDT = DateTime.Now;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// GetLevel
    /// </summary>
    /// <returns></returns>
    public int GetLevel()
    {
        return this.CurrentLevel;
    }

    /// <summary>
    /// VISE_Result stores a 5x8 array that stores the number of stars of all levels
    /// of all difficulties (Basics, Easy, Medium, Hard, Crazy) at the time of creation
    /// </summary>
    public VISE_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    /// <summary>
    /// GetPuzzleLevelStar
    /// </summary>
    /// <param name="aPuzzDiff">aPuzzDiff</param>
    /// <param name="aLevel">aLevel</param>
    /// <returns></returns>
    public int GetPuzzleLevelStar(VISEConst.VISE_Difficulty aPuzzDiff, int aLevel)
    {
        // Out-of-range arguments return 0 instead of throwing, and 0 is also a valid star count. A
        // stored -1 ("not available") is returned as it is.
        if (aPuzzDiff >= VISEConst.VISE_Difficulty.Basics && aLevel >= 0 
		    && aPuzzDiff < VISEConst.VISE_Difficulty.Unknown && aLevel < VISEConst.NUM_LEVELS_PER_DIFF) 
		{
			return this.PuzzleLevelStars[(int)aPuzzDiff, aLevel];
		}
        return 0;
    }

    /// <summary>
    /// CurrentPuzzleLevelStarCount
    /// </summary>
    public int CurrentPuzzleLevelStarCount
    {
        get
        {
            return GetPuzzleLevelStar(CurrentDifficulty, CurrentLevel);
        }
    }

    /// <summary>
    /// SetPuzzleLevelStar
    /// </summary>
    /// <param name="aPuzzDiff">aPuzzDiff</param>
    /// <param name="aLevel">aLevel</param>
    /// <param name="toValue">toValue</param>
    public void SetPuzzleLevelStar(VISEConst.VISE_Difficulty aPuzzDiff, int aLevel, int toValue)
    {
        // && short-circuits, so SetValue runs only with valid indices. It returns false for an
        // unchanged value, and then nothing is stamped. SetValue does not apply the Basics cap of
        // 2 that the indexer enforces.
        if (aPuzzDiff >= VISEConst.VISE_Difficulty.Basics && aLevel >= 0 
		    && aPuzzDiff < VISEConst.VISE_Difficulty.Unknown 
		    && aLevel < VISEConst.NUM_LEVELS_PER_DIFF && this.PuzzleLevelStars.SetValue((int)aPuzzDiff, aLevel, toValue)) 
		{
			this.EndDT = DateTime.Now;
			this.DataSetChanged = true;
		}
    }

    /// <summary>
    /// SetPuzzleLevelStar
    /// </summary>
    /// <param name="toValue">toValue</param>
    public void SetPuzzleLevelStar(int toValue)
    {
        SetPuzzleLevelStar(CurrentDifficulty, CurrentLevel, toValue);
    }

    /// <summary>
    /// Returns the percentage of correct choices. Used to determine level-ups and downs.
    /// </summary>
    public float GetCorrectPercent()
    { 
        // PUZZLE_GAME_BTN_COUNT is indexed before the Basics check, so CurrentLevel must be 0..7
        // even for Basics. Example: level 3 has 10 buttons, so maxWrong is 5; 2 wrong choices give
        // 100 - 100*2/5 = 60.
        float maxWrong = ((float)VISEConst.PUZZLE_GAME_BTN_COUNT[CurrentLevel]) / 2;
        float curWrong = (float)NumWrongChoices;
        if (CurrentDifficulty == VISEConst.VISE_Difficulty.Basics)
        {
            maxWrong = (float)basicsNumDots;
            // Basics is scored by the worse of its two rounds against the number of dots.
            curWrong = Mathf.Max(this.basicsNumWrongChoicesNormal, this.basicsNumWrongChoicesMemorize);
        }
        float result = 100f - 100f * curWrong / maxWrong;
        // Once the wrong choices reach maxWrong the result would go negative, so it is clamped to
        // 0.
        if (result < 0)
            result = 0;
        return result;
    }

    /// <summary>
    /// NeedSaving checks the DataSetChanged flag to prevent unnecessary saves to the database.
    /// NeedsSaving shall return false if no click was made by the user.
    /// </summary>
    /// <returns></returns>
    public bool NeedsSaving()
    {
        // Requires both a change and at least one user choice; a result without clicks is never
        // saved.
        return this.DataSetChanged && userDidMakeChoice;
    }

    /// <summary>
    /// BasicsNumDots
    /// </summary>
    private int basicsNumDots;
    public int BasicsNumDots
    {
        get
        {
            return basicsNumDots;
        }
        set
        {
            if (basicsNumDots != value) 
			{
				basicsNumDots = value;
				// Unlike the other tracked setters, the Basics setters mark the result as changed
				// but do not stamp EndDT.
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// BasicsNumWrongChoicesNormal
    /// </summary>
    private int basicsNumWrongChoicesNormal;
    public int BasicsNumWrongChoicesNormal
    {
        get
        {
            return basicsNumWrongChoicesNormal;
        }
        set
        {
            if (basicsNumWrongChoicesNormal != value) 
			{
				basicsNumWrongChoicesNormal = value;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// BasicsNumWrongChoicesMemorize
    /// </summary>
    private int basicsNumWrongChoicesMemorize;
    public int BasicsNumWrongChoicesMemorize
    {
        get
        {
            return basicsNumWrongChoicesMemorize;
        }
        set
        {
            if (basicsNumWrongChoicesMemorize != value) 
			{
				basicsNumWrongChoicesMemorize = value;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// BasicsSolutionTimeNormal
    /// </summary>
    private int basicsSolutionTimeNormal;
    public int BasicsSolutionTimeNormal
    {
        get
        {
            return basicsSolutionTimeNormal;
        }
        set
        {
            if (basicsSolutionTimeNormal != value) 
			{
				basicsSolutionTimeNormal = value;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// BasicsSolutionTimeMemorize
    /// </summary>
    private int basicsSolutionTimeMemorize;
    public int BasicsSolutionTimeMemorize
    {
        get
        {
            return basicsSolutionTimeMemorize;
        }
        set
        {
            if (basicsSolutionTimeMemorize != value) 
			{
				basicsSolutionTimeMemorize = value;
				this.DataSetChanged = true;
			}
        }
    }

    /// <summary>
    /// Checks whether the result belongs to the given patient.
    /// </summary>
    /// <param name="patient">patient</param>
    /// <returns>true if associated</returns>
    public bool IsAssociatedWithPatient(HA_Patient patient)
    {
        return PatientID == patient.patientID;
    }

    /// <summary>
    /// TherapyPlanDayEntry entry to save Result-Entry in Database
    /// </summary>
    TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;

    /// <summary>
    /// TherapyPlanEntry entry to save Result-Entry in Database
    /// </summary>
    TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

    /// <summary>
    /// Returns an integer, that increments with the same bias as the TherapyPlanExecutor moves through the levels.
    /// </summary>
    /// <returns></returns>
    public int GetSessionLevel()
    { return (int)CurrentDifficulty * VISEConst.NUM_LEVELS_PER_DIFF + CurrentLevel; }

}
