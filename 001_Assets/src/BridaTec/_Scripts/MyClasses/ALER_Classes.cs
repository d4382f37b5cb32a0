/*
 * Holds the data and statistics for one run of a reaction training. Each ALER_Stim stores the
 * sprite lists for its cards and one ALER_Reaction. HA_ALER_Result owns the stimulus list:
 * ShuffleStimList reorders it, currentStimNo walks through it, and the statistics getters
 * recompute counts, quartiles and a reaction-time slope from the finished reactions whenever
 * currentStimNo has moved. Setters move EndDT forward and raise a change flag, which
 * SetIDAfterSave clears. The static constructor registers a LitJson exporter that reads those
 * getters, so exported statistics match the list at export time. ALER_FinishedLevel keeps one
 * value per difficulty and reads and writes it as a three-element JSON array.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public static class ALERConst
{
	public const int NUM_DIFF = 3;
	public const int NUM_LEVELS_PER_DIFF = 18; //LBR53

	/// <summary>
	/// With 18 levels in each of 3 difficulties this is 54.
	/// </summary>
	public const int NUM_RESULT_LEVELS = NUM_LEVELS_PER_DIFF * NUM_DIFF;

	public enum StimDist {Const, Variable, Adaptive, Unknown};
	public static readonly float IMAGE_SPACE = 0;
	public static readonly float CORRECT_PERCENT_LEVEL_UP = 85;
	public static readonly float CORRECT_PERCENT_LEVEL_DOWN = 50;

	public static readonly int MAX_RECOGNIZED_REAC_TIME_AFTER_STIM = 200;	// in ms
	/// <summary>
	/// 200 / 2 gives 100 ms; CalcReactionValues leaves shorter reaction times out of the quartile
	/// lists.
	/// </summary>
	public static readonly int MIN_ACCEPTED_REAC_TIME = MAX_RECOGNIZED_REAC_TIME_AFTER_STIM / 2;
	public static readonly int PERCENT_IRRELEVANT_STIM = 35;

	public static readonly int REACTIONTIME_ADD_PER_LEVEL = 2;	// in ms
	public static readonly int PERCENT_STIM_DURATION = 150;	// relative to MAX_RECOGNIZED_REAC_TIME_AFTER_STIM
	public static readonly int PERCENT_NOTIFICATION_INTERSTIM = 70;	// relative to MAX_RECOGNIZED_REAC_TIME_AFTER_STIM
	public static readonly int MAX_REAC_TIME_IN_REHERSAL = 3500;	// in ms

	public static readonly int PERCENT_MAXREACTIME_AFTER_REHERSAL = 120;  //LBR51
	public static readonly int PERCENT_CHANGE_REACTIME_ADAPTIVE_MODE = 5;  //LBR59
	public static readonly int CARD_FLIP_TIME = MAX_RECOGNIZED_REAC_TIME_AFTER_STIM;  //duration of the card-animation after successful reaction

	public static readonly string SPRITE_RES_USED = "Sprites/ALER/ALER_objects";
	public static readonly int NUM_RES_SPRITES = 30;
	public static readonly int MAX_SPRITEIDX_RED = 7;
	public static readonly int FIRST_SPRITEIDX_NONRED = 17;
}

/// <summary>
/// One reaction to one stimulus; the flags are set by callers, and only reactions with wasFinished
/// enter the statistics.
/// </summary>
public class ALER_Reaction
{
	public int reacTime;
	public int numReacInterstim;
	public bool wasTooSlow, wasWrong, wasMissing, wasFinished;
	
	public ALER_Reaction()
	{
		// -1 marks "no reaction time recorded"; the quartile lists need at least
		// MIN_ACCEPTED_REAC_TIME and the slope needs a value above 0, so -1 counts in neither.
		reacTime = -1;
		numReacInterstim = 0;
		wasTooSlow = false;
		wasWrong = false;
		wasMissing = false;
		wasFinished = false;
	}
	/// <summary>
	/// A reaction that is only wasFinished, with none of the three flags set, is not an error.
	/// </summary>
	public bool ErrorReac { get { return wasTooSlow || wasWrong || wasMissing; } }
}

public class ALER_Stim
{
	public bool isIrrelevant;
	public ALER_Reaction reaction;
	public List<int>[] spritesOnCard;
	public DateTime stimWasVisibleAt;

	public ALER_Stim()
	{
		isIrrelevant = false;
		reaction = new ALER_Reaction();
		// Stays null until NumCards is set, so NumCards must be assigned before
		// FillSpritesOnCardWithSame or the NumCards getter is used.
		spritesOnCard = null;
		stimWasVisibleAt = DateTime.MinValue;
	}
	/// <summary>
	/// Replaces any list already on that card with count copies of spriteIdx; cardIdx must be below
	/// NumCards.
	/// </summary>
	public void FillSpritesOnCardWithSame( int cardIdx, int spriteIdx, int count )
	{
		spritesOnCard[cardIdx] = new List<int>();
		for (int i = 0; i < count; i++)
		{
			spritesOnCard[cardIdx].Add(spriteIdx);
		}
	}
	public int NumCards
	{
		get { return spritesOnCard.Length; }
		set
		{
			// The array is reallocated only when the size changes, so setting the same count keeps
			// the existing card lists.
			if ( spritesOnCard == null || value != spritesOnCard.Length )
				spritesOnCard = new List<int>[value];
		}
	}
	public void ShuffleCards()
	{
		if ( spritesOnCard == null || spritesOnCard.Length < 2 )
			return;
		// Makes 2 * n random pair swaps; picks where both indices match are skipped, so fewer
		// swaps may actually happen.
		for ( int i = 0; i < 2 * spritesOnCard.Length; i++ )
		{
			int firstIdx = UnityEngine.Random.Range( 0, spritesOnCard.Length );
			int secondIdx = UnityEngine.Random.Range( 0, spritesOnCard.Length );
			if ( firstIdx != secondIdx )
			{
				List<int> firstCard = spritesOnCard[firstIdx];
				spritesOnCard[firstIdx] = spritesOnCard[secondIdx];
				spritesOnCard[secondIdx] = firstCard;
			}
		}
	}
}

/// <summary>
/// One integer per difficulty, -1 meaning unset; the same instance may be held by several owners
/// because HA_ALER_Result keeps the one it is given.
/// </summary>
public class ALER_FinishedLevel
{
	private int[] data;

	private void SetToDefault()
	{
		for ( int i = 0; i < ALERConst.NUM_DIFF; i++ )
			data[i] = -1;
	}
	public ALER_FinishedLevel()
	{
		data = new int[ALERConst.NUM_DIFF];
		SetToDefault();
	}
	private void FillFromJsonData( JsonData jsonData )
	{
		// Reads only the first NUM_DIFF elements and casts each to int, in the order ToJson writes
		// them.
		for ( int i = 0; i < ALERConst.NUM_DIFF; i++ )
			data[i] = (int)jsonData[i];
	}
	public ALER_FinishedLevel( JsonData jsonData )
	{
		data = new int[ALERConst.NUM_DIFF];
		FillFromJsonData( jsonData );
	}
	public ALER_FinishedLevel( string jsonStr )
	{
		data = new int[ALERConst.NUM_DIFF];
		JsonData jsonData = JsonMapper.ToObject( jsonStr );
		FillFromJsonData( jsonData );
	}

	public int this[int diffi]
	{
		get { return data[diffi]; }
		set
		{
			// -1 is the lowest accepted value, matching the default from SetToDefault.
			if ( value < -1 )
				throw new Exception();
			data[diffi] = value;
		}
	}

	/// <summary>
	/// Copies every difficulty from other and returns true only if at least one value differed, so
	/// callers can skip marking the data as changed.
	/// </summary>
	public bool SetAllValues( ALER_FinishedLevel other )
	{
		bool DataSetChanged = false;

		for ( int i = 0; i < ALERConst.NUM_DIFF; i++ )
		{
			int otherValue = other[i];
			if ( data[i] != otherValue )
			{
				DataSetChanged = true;
				data[i] = otherValue;
			}
		}
		return DataSetChanged;
	}

	public void ToJson( JsonWriter writer )
	{
		writer.WriteArrayStart();
		for ( int i = 0; i < ALERConst.NUM_DIFF; i++ )
			writer.Write( data[i] );
		writer.WriteArrayEnd();
	}
}

public class HA_ALER_Result : TrainingResult<HA_ALER_Param,int>
{
	private bool DataSetChanged;

	// Interface for Result-Management
	private HA_DataID ResultID;
	private HA_DataID SessionID;
	private HA_DataID PatientID;
	private HA_ALER_Param Param;

	private DateTime startDT, endDT;
	private int gamePoints;
	public float activity;

	public List<ALER_Stim> stimList;
	private int reacListCalcedForStimNo;

	public int currentStimNo;
	private int numStimuli, numSlowReac, numReacInterstim, numWrongReac, numMissingReac;
	private int numErrors;
	private int q1ReactionTime, medianReactionTime, medianReactionTimeSecondHalf, q3ReactionTime, slopeRTsecondHalf;

	private int startupMaxRactiontime;

	private ALER_FinishedLevel FinishedLevel;

	public int pauseDuration;

	private TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
	private TherapyPlanData.TherapyPlanEntry therapyPlanEntry;

	static HA_ALER_Result()
	{
		// Registered once for the type. The statistics properties call CalcReactionValues, so the
		// counts written reflect stimList at export time. Dates use the "o" round-trip format, and
		// FinishedLevel is written as a nested array.
		JsonMapper.RegisterExporter<HA_ALER_Result>( ( HA_ALER_Result res, JsonWriter writer ) =>
			{
				writer.WriteObjectStart();

				// Interface for Result-Management
				writer.WritePropertyName( "ResultID" ); writer.Write( res.ResultID.ToJsonValue() );
				writer.WritePropertyName( "SessionID" ); writer.Write( res.SessionID.ToJsonValue() );
				writer.WritePropertyName( "ParamID" ); writer.Write( res.Param.ParamID.ToJsonValue() );

				writer.WritePropertyName( "StartDT" ); writer.Write( res.startDT.ToString( "o" ) );
				writer.WritePropertyName( "EndDT" ); writer.Write( res.endDT.ToString( "o" ) );
				writer.WritePropertyName( "GamePoints" ); writer.Write( res.gamePoints );
				writer.WritePropertyName( "Activity" ); writer.Write( (double)res.activity );
				writer.WritePropertyName( "CurrentDifficulty" ); writer.Write( res.CurrentDifficulty );
				writer.WritePropertyName( "CurrentLevel" ); writer.Write( res.CurrentLevel );
				// The exported key differs from the field name; it carries startupMaxRactiontime.
				writer.WritePropertyName( "CurrentMaxRactiontime" ); writer.Write( res.startupMaxRactiontime );
				writer.WritePropertyName( "PauseDuration" ); writer.Write( res.pauseDuration );

				writer.WritePropertyName( "NumStimuli" ); writer.Write( res.NumStimuli );
				writer.WritePropertyName( "NumSlowReac" ); writer.Write( res.NumSlowReac );
				writer.WritePropertyName( "NumReacInterstim" ); writer.Write( res.NumReacInterstim );
				writer.WritePropertyName( "NumWrongReac" ); writer.Write( res.NumWrongReac );
				writer.WritePropertyName( "NumMissingReac" ); writer.Write( res.NumMissingReac );
				writer.WritePropertyName( "NumErrors" ); writer.Write( res.NumErrors );
				writer.WritePropertyName( "Q1ReactionTime" ); writer.Write( res.Q1ReactionTime );
				writer.WritePropertyName( "MedianReactionTime" ); writer.Write( res.MedianReactionTime );
				writer.WritePropertyName( "MedianReactionTimeSecondHalf" ); writer.Write( res.MedianReactionTimeSecondHalf );
				writer.WritePropertyName( "Q3ReactionTime" ); writer.Write( res.Q3ReactionTime );
				writer.WritePropertyName( "SlopeRTsecondHalf" ); writer.Write( res.SlopeRTsecondHalf );
				writer.WritePropertyName( "FinishedLevel" ); res.FinishedLevel.ToJson( writer );

				writer.WriteObjectEnd();
			} );
	}

	public void SetIDAfterSave( HA_DataID newResultID, HA_DataID _sessionID )
	{
		ResultID = newResultID;
		SessionID = _sessionID;
		// Clearing the flag here is what makes NeedsSaving return false until the next change.
		DataSetChanged = false;
	}
	public void SetSessionID( HA_DataID _sessionID )
	{
		if ( SessionID != _sessionID )
		{
			SessionID = _sessionID;
			EndDT = DateTime.Now;
			DataSetChanged = true;
		}
	}
	public HA_DataID GetPatientID() { return PatientID; }
	public HA_ALER_Param GetParam() { return Param; }

	public DateTime StartDT
	{
		get { return startDT; }
		set
		{
			if ( startDT != value )
			{
				startDT = value;
				// Every tracked change also stamps EndDT with the current time through the
				// forward-only EndDT setter.
				EndDT = DateTime.Now;
				DataSetChanged = true;
			}
		}
	}
	public DateTime GetStartDT() { return startDT; }
	public DateTime EndDT
	{
		get { return endDT; }
		set
		{
			// EndDT only ever moves later; a value earlier than or equal to the stored one is
			// ignored and leaves the flag untouched.
			if ( endDT < value )
			{
				endDT = value;
				DataSetChanged = true;
			}
		}
	}
	public DateTime GetEndDT() { return endDT; }

	public int GamePoints
	{
		get { return gamePoints; }
		set
		{
			if ( gamePoints != value )
			{
				gamePoints = value;
				EndDT = DateTime.Now;
				DataSetChanged = true;
			}
		}
	}
	public int GetGamePoints() { return gamePoints; }

	public void InitializeReacResults()
	{
		// stimList must be assigned again before CurrentStim, ShuffleStimList or any statistics
		// getter is used, since they all index it.
		stimList = null;
		numStimuli = 0;
		numSlowReac = 0;
		numReacInterstim = 0;
		numWrongReac = 0;
		numMissingReac = 0;
		numErrors = 0;
		q1ReactionTime = -1;
		medianReactionTime = -1;
		medianReactionTimeSecondHalf = -1;
		q3ReactionTime = -1;
		slopeRTsecondHalf = int.MaxValue;
		currentStimNo = 0;
		// -1 differs from currentStimNo 0, so the first statistics read recalculates.
		reacListCalcedForStimNo = -1;
	}

	/// <summary>
	/// Reshuffles until the first and last stimuli are relevant, no run of four irrelevant stimuli
	/// exists, and at most one run reaches three. The list must not be empty. The loop has no retry
	/// limit; numShuffle only counts attempts for the log.
	/// </summary>
	public void ShuffleStimList()
	{
		int numShuffle = 0;
		bool MoreThan3IrrelevantAtEndOrBegin;
		bool MoreThan3IrrelevantInMiddle;
		int MoreThan3IrrelevantInMiddleCount;
		do
		{
			numShuffle++;
			for ( int i = 0; i < stimList.Count * 2; i++ )
			{
				int firstIdx = UnityEngine.Random.Range( 0, stimList.Count );
				int secondIdx = UnityEngine.Random.Range( 0, stimList.Count );
				if ( firstIdx != secondIdx )
				{
					ALER_Stim firstStim = stimList[firstIdx];
					stimList[firstIdx] = stimList[secondIdx];
					stimList[secondIdx] = firstStim;
				}
			}
			bool firstIrrelevant = stimList[0].isIrrelevant;
			bool lastIrrelevant = stimList[stimList.Count - 1].isIrrelevant;
			MoreThan3IrrelevantInMiddleCount = 0;
			MoreThan3IrrelevantInMiddle = false;
			int numLastIrrelevantInRow = 0;
			// The last element is left out of the run scan, and lastIrrelevant already rejects an
			// irrelevant last stimulus.
			for ( int i = 0; i < stimList.Count - 1; i++ )
			{
				if ( stimList[i].isIrrelevant )
				{
					numLastIrrelevantInRow++;
					// Counted once per run, when it reaches three. For example, R I I I R I I I R
					// gives a count of 2 and forces another shuffle.
					if (numLastIrrelevantInRow == 3)
						MoreThan3IrrelevantInMiddleCount++;
					if ( numLastIrrelevantInRow == 4 )
						MoreThan3IrrelevantInMiddle = true;
				}
				else
					numLastIrrelevantInRow = 0;
			}
			MoreThan3IrrelevantAtEndOrBegin = firstIrrelevant | lastIrrelevant | MoreThan3IrrelevantInMiddle;
		}
		while ( MoreThan3IrrelevantAtEndOrBegin || MoreThan3IrrelevantInMiddleCount > 1 );
		UnityEngine.Debug.Log( "num shuffle trials: " + numShuffle );
	}

	public ALER_Stim CurrentStim
	{
		get
		{
			// Returns null once currentStimNo has stepped past the last stimulus; LastStim
			// likewise returns null before the first one.
			if ( currentStimNo < 0 || currentStimNo >= stimList.Count )
				return null;
			return stimList[currentStimNo];
		}
	}
	public ALER_Stim LastStim
	{
		get
		{
			if ( currentStimNo - 1 < 0 || currentStimNo - 1 >= stimList.Count )
				return null;
			return stimList[currentStimNo - 1];
		}
	}

	/// <summary>
	/// Each getter recalculates only when currentStimNo has changed since the last calculation. A
	/// reaction edited without advancing currentStimNo is not picked up.
	/// </summary>
	public int NumStimuli { get { CalcReactionValues(); return numStimuli; } }
	public int NumSlowReac { get { CalcReactionValues(); return numSlowReac; } }
	public int NumReacInterstim { get { CalcReactionValues(); return numReacInterstim; } }
	public int NumWrongReac { get { CalcReactionValues(); return numWrongReac; } }
	public int NumMissingReac { get { CalcReactionValues(); return numMissingReac; } }
	public int NumErrors { get { CalcReactionValues(); return numErrors; } }
	public int Q1ReactionTime { get { CalcReactionValues(); return q1ReactionTime; } }
	public int MedianReactionTime { get { CalcReactionValues(); return medianReactionTime; } }
	public int MedianReactionTimeSecondHalf { get { CalcReactionValues(); return medianReactionTimeSecondHalf; } }
	public int Q3ReactionTime { get { CalcReactionValues(); return q3ReactionTime; } }
	public int SlopeRTsecondHalf { get { CalcReactionValues(); return slopeRTsecondHalf; } }

	/// <summary>
	/// Linear interpolation between two neighbours, with part clamped to 0..1; for 100, 200 and
	/// 0.25 this gives 125.
	/// </summary>
	private int CalcQuartil( int lowerValue, int higherValue, float part )
	{
		part = Mathf.Clamp01( part );
		return Mathf.RoundToInt( lowerValue * ( 1.0f - part ) + higherValue * part );
	}
	/// <summary>
	/// Returns (Q1, median, Q3), or -1 in each slot for an empty list. Two values are taken in the
	/// order given, with the median as their integer average. Three or more are sorted in place,
	/// which reorders the caller's list.
	/// </summary>
	private Vector3 CalculateQuartils( List<int> values )
	{
		Vector3 result = new Vector3( -1, -1, -1);
		if ( values.Count > 0 )
		{
			if ( values.Count == 1 )
			{
				result.x = values[0];
				result.y = values[0];
				result.z = values[0];
			}
			else if ( values.Count == 2 )
			{
				result.x = values[0];
				result.y = ( values[0] + values[1] ) / 2;
				result.z = values[1];
			}
			else
			{
				values.Sort( (x, y) => x.CompareTo(y) );

				// For 100,200,300,400,500: q1 = 0.75, giving 175; q2 = 2, giving 300; q3 = 3.25,
				// giving 425. For every count of at least 3, floor + 1 stays within the list.
				float q1 = ( values.Count - 1 ) * 0.25f - 0.25f;
				float q2 = ( values.Count - 1 ) * 0.50f;
				float q3 = ( values.Count - 1 ) * 0.75f + 0.25f;

				int q1_i = Mathf.FloorToInt( q1 );
				int q2_i = Mathf.FloorToInt( q2 );
				int q3_i = Mathf.FloorToInt( q3 );

				result.x = CalcQuartil( values[q1_i], values[q1_i + 1], q1 - q1_i );
				result.y = CalcQuartil( values[q2_i], values[q2_i + 1], q2 - q2_i );
				result.z = CalcQuartil( values[q3_i], values[q3_i + 1], q3 - q3_i );
			}
		}
		return result;
	}

	private void CalcReactionValues()
	{
		if ( reacListCalcedForStimNo == currentStimNo )
			return;
		reacListCalcedForStimNo = currentStimNo;

		numStimuli = 0;
		numSlowReac = 0;
		numReacInterstim = 0;
		numWrongReac = 0;
		numMissingReac = 0;
		numErrors = 0;
		q1ReactionTime = -1;
		medianReactionTime = -1;
		medianReactionTimeSecondHalf = -1;
		q3ReactionTime = -1;
		slopeRTsecondHalf = int.MaxValue;

		List<int> reacList = new List<int>();
		List<int> reacListSecondHalf = new List<int>();
		bool lastWasTooSlow = false;
		for ( int i = 0; i < stimList.Count; i++ )
		{
			ALER_Reaction r = stimList[i].reaction;
			// Unfinished stimuli, including those not yet reached, add nothing to any count.
			if ( r.wasFinished )
			{
				numStimuli++;
				if ( r.wasTooSlow )
					numSlowReac++;
				numReacInterstim += r.numReacInterstim;
				if ( r.wasWrong )
					numWrongReac++;
				if ( r.wasMissing )
					numMissingReac++;
				// Too-slow reactions still enter the quartile lists; only wrong, missing or
				// below-100-ms reactions are left out.
				if ( !r.wasWrong && !r.wasMissing && r.reacTime >= ALERConst.MIN_ACCEPTED_REAC_TIME )
				{
					reacList.Add( r.reacTime );
					// The second half is taken by position in stimList, not among finished
					// stimuli, so with 20 stimuli it starts at index 10.
					if ( i >= stimList.Count / 2 )
						reacListSecondHalf.Add( r.reacTime );
				}

				if( CurrentDifficulty < 2 )
				{
					if ( r.ErrorReac )
						numErrors++;
				}
				else
				{
					// From difficulty 2 up, wrong and missing reactions always count, but a
					// too-slow one counts only if the previous finished stimulus was also too
					// slow. Slow, slow, slow gives 2 errors here, against 3 at lower difficulties.
					if ( r.ErrorReac )
					{
						if( lastWasTooSlow || r.wasMissing || r.wasWrong )
							numErrors++;
					}
					lastWasTooSlow = r.wasTooSlow;
				}
			}
		}

		Vector3 quartils = CalculateQuartils( reacList );
		q1ReactionTime = (int)quartils.x;
		medianReactionTime = (int)quartils.y;
		q3ReactionTime = (int)quartils.z;

		quartils = CalculateQuartils( reacListSecondHalf );
		medianReactionTimeSecondHalf = (int)quartils.y;
		// The slope uses every stimulus with a positive reaction time, finished or not.
		// Convert.ToInt32 rounds to the nearest integer, and the int.MaxValue "no slope" result
		// survives the double round trip.
		slopeRTsecondHalf = Convert.ToInt32( CalcSlopeRTsecondHalf() );
	}

	/// <summary>
	/// Both are set only by the constructor and feed GetSessionLevel and the error rule in
	/// CalcReactionValues.
	/// </summary>
	public int CurrentDifficulty { get; private set; }
	public int CurrentLevel { get; private set; }
	public int GetLevel() { return CurrentLevel; }

	public int StartupMaxRactiontime
	{
		get { return startupMaxRactiontime; }
		set
		{
			if ( startupMaxRactiontime != value )
			{
				startupMaxRactiontime = value;
				EndDT = DateTime.Now;
				DataSetChanged = true;
			}
		}
	}

	public void SetFinishedLevelValues( ALER_FinishedLevel other )
	{
		// Writes into the FinishedLevel instance passed to the constructor, so any other holder of
		// that object sees the new values.
		if ( FinishedLevel.SetAllValues( other ) )
		{
			EndDT = DateTime.Now;
			DataSetChanged = true;
		}
	}

	public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry() { return therapyPlanDayEntry; }
	public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry() { return therapyPlanEntry; }

	public HA_ALER_Result( HA_Patient aPatient, HA_ALER_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, int aCurrentDifficulty, int aCurrentLevel, ALER_FinishedLevel aFinishedLevel )
	{
		ResultID = new HA_DataID();
		SessionID = new HA_DataID();
		PatientID = aPatient.patientID;
		Param = aParam;
		startDT = DateTime.MinValue;
		endDT = DateTime.MinValue;
		gamePoints = 0;

		activity = 0;
		CurrentDifficulty = aCurrentDifficulty;
		CurrentLevel = aCurrentLevel;
		startupMaxRactiontime = 0;
		pauseDuration = 0;

		InitializeReacResults();
		FinishedLevel = aFinishedLevel;
		therapyPlanDayEntry = TherapyPlanDayEntry;
		therapyPlanEntry = TherapyPlanEntry;

		// A new result counts as changed, but NeedsSaving still needs at least one finished
		// stimulus.
		DataSetChanged = true;
	}

	//LBR52: added method to calculate correct percent
	public float GetCorrectPercent()
	{
		float result = 0f;
		if ( NumStimuli > 0 )
			result = 100f - 100f * NumErrors / NumStimuli;
		if ( result < 0 )
			result = 0;
		return result;
	}

	public float GetPercentSlowReacTime()
	{
		float result = 0.0f;
		if ( NumStimuli > 0 )
			result = 100.0f * (float)NumSlowReac / NumStimuli;
		if ( result < 0 )
			result = 0;
		return result;
	}

	public float GetPercentWrongReac()
	{
		float result = 0.0f;
		if ( NumStimuli > 0 )
			result = 100.0f * (float)NumWrongReac / NumStimuli;
		if ( result < 0 )
			result = 0;
		return result;
	}

	public double CalcSlopeRTsecondHalf()
	{//LBR62: rtSTAT: calculate slope for second half of reaction-times

		// Starts at the middle of stimList and moves the start back one stimulus at a time until
		// at least four positive reaction times are collected or index 0 has been included.
		int lowerStimListIndex = stimList.Count / 2;
		List<int> reacList;
		//take second half of the reaction-times (stimuli list), if less than 4 do more...
		//do while-loop to avoid exception in the case that there are less than 4 reaction-times
		do
		{
			reacList = new List<int>();
			for ( int i = lowerStimListIndex; i < stimList.Count; i++ )
			{
				if ( stimList[i].reaction.reacTime > 0 )
					reacList.Add( stimList[i].reaction.reacTime );
			}
			if ( reacList.Count < 4 )
				lowerStimListIndex--; //...put another value from the front of stimuli list to the end of the reaction list
		} while ( reacList.Count < 4 && lowerStimListIndex >= 0 );

		if ( reacList.Count < 4 ) //stop if there still are less than 4 reaction-times
			return int.MaxValue;

		return LinearRegression( reacList );
	}

	/// <summary>
	/// Least-squares slope with the list position (0, 1, 2, …) as x, in milliseconds per stimulus.
	/// </summary>
	private double LinearRegression( List<int> rtWerte )
	{//LBR62: helper-funktion for CalcSlopeRTsecondhalf() above

		if ( rtWerte == null || rtWerte.Count < 2 )
			return int.MaxValue;

		// This equals (n - 1) / 2, the mean of positions 0..n-1. For 300,310,320,330: meanX 1.5,
		// meanY 315, Sxy 50, Sxx 5, slope 10.
		double meanX = rtWerte.Count / 2.0 - 0.5;
		double meanY = 0;
		foreach ( int rt in rtWerte )
		{
			meanY += rt;
		}
		meanY /= rtWerte.Count;

		double Sxy = 0;
		double Sxx = 0;
		for ( int i = 0; i < rtWerte.Count; i++ )
		{
			Sxy += ( i - meanX ) * ( rtWerte[i] - meanY );
			Sxx += Math.Pow( i - meanX, 2 );
		}
		return Sxy / Sxx;
	}

	public bool NeedsSaving()
	{
		// Reads the cached numStimuli field, so the result depends on the last CalcReactionValues
		// run, not on the list as it is now.
		return
			DataSetChanged
			&& (numStimuli > 0);
	}

	public bool IsAssociatedWithPatient( HA_Patient patient )
	{
		return PatientID == patient.patientID;
	}

	/// <summary>
	/// Flattens difficulty and level into one number; difficulty 2, level 5 gives 2 * 18 + 5 = 41.
	/// </summary>
	public int GetSessionLevel() { return CurrentDifficulty * ALERConst.NUM_LEVELS_PER_DIFF + CurrentLevel; }
}


/// <summary>
/// Carries the extra constructor values through the generic factory, which takes them as a single
/// argument.
/// </summary>
public class ALER_ResultConstructorArgs
{
	public int CurrentDifficulty { get; private set; }
	public int CurrentLevel { get; private set; }
	public ALER_FinishedLevel FinishedLevel { get; private set; }

	public ALER_ResultConstructorArgs( int _CurrentDifficulty, int _CurrentLevel, ALER_FinishedLevel _FinishedLevel )
	{
		CurrentDifficulty = _CurrentDifficulty;
		CurrentLevel = _CurrentLevel;
		FinishedLevel = _FinishedLevel;
	}
}


public class ALER_ResultFactory : TrainingResultFactory<HA_ALER_Result, HA_ALER_Param, ALER_ResultConstructorArgs, int>
{
	public HA_ALER_Result BuildResult( HA_Patient aPatient, HA_ALER_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, ALER_ResultConstructorArgs extraArgs )
	{
		return new HA_ALER_Result( aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.FinishedLevel );
	}
}

/// <summary>
/// Adds no members of its own; all behaviour comes from the generic base with these type arguments.
/// </summary>
public class HA_ALER_Result_Container : TrainingResultContainer<HA_ALER_Result, HA_ALER_Param, ALER_ResultConstructorArgs, ALER_ResultFactory, ObdaRo.ALER, int, ObdaRo.ALERTrainNameReturner, int>
{

}
