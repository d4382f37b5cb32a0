/*
 * One result class per screening. Each class takes an ObjectHandle and creates every stored value
 * through it, with -1 or false meaning "not yet recorded". Each ToJson writes property name/value
 * pairs but no object start or end, so the caller must already have opened a JSON object. The
 * score properties and methods compute their values from these tracked fields when read. Some
 * return -1 when required values are still unset. The Planning and WordFinding scores can throw on
 * out-of-range or inconsistent lists, and so can the ADL questionnaire score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using ChangeTracked;
/**********
 * VISC Screenings Result Structs for easy instantiation
 *********************************************************************************/

public class WordPairs1Result
{
	/// <summary>
	/// Three error counts weighted 3, 2 and 1 in reachedScore; each stays -1 until recorded.
	/// </summary>
	public ChangeTracked.Array1D<int> numErrors { get; private set; }
	public WordPairs1Result(ObjectHandle changeTracker)
	{
		this.numErrors = changeTracker.CreateArray1D<int>(-1, -1, -1);
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("NumErrors");
		writer.WriteArrayStart();
		for (int i = 0; i < numErrors.Length; i++)
		{
			writer.Write(numErrors[i]);
		}
		writer.WriteArrayEnd();
	}
	public int reachedScore
	{
		get
		{
			if (numErrors[0] < 0 || numErrors[1] < 0 || numErrors[2] < 0)
			{
				return -1;
			}
			// Example: errors 1, 2, 0 give 5*3 + 4*2 + 6*1 = 15 + 8 + 6 = 29; no errors at all
			// gives 36.
			return (6 - numErrors[0]) * 3 + (6 - numErrors[1]) * 2 + (6 - numErrors[2]) * 1;
		}
	}
}

public class WordPairs2Result
{
	/// <summary>
	/// Single error count, -1 until set through NumErrors.
	/// </summary>
	ChangeTracked.Property<int> numErrors;
	public WordPairs2Result(ObjectHandle changeTracker)
	{
		this.numErrors = changeTracker.CreateProperty<int>(-1);
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("NumErrors");
		writer.Write(NumErrors);
	}

	public int NumErrors
	{
		get
		{
			return numErrors.Get();
		}
		set
		{
			numErrors.Set(value);
		}
	}
	public int reachedScore
	{
		get
		{
			if (NumErrors < 0)
			{
				return -1;
			}
			// Example: 2 errors give 4; 0 errors give 6.
			return 6 - NumErrors;
		}
	}
}

public class PathFinderResult
{
	public PathFinderResult(ObjectHandle changeTracker)
	{
		// Index 0 and 1 are the two paths. Entry [i][j] of itemPos and of msToFindItem describe
		// the same found item, and lateralScore relies on that pairing.
		numWrongClicks = changeTracker.CreateArray1D<int>(-1, -1);
		itemPos = changeTracker.CreateArray1D_List1D<Vector2>(2);
		msToFindItem = changeTracker.CreateArray1D_List1D<int>(2);
		testAborted = changeTracker.CreateArray1D<bool>(false, false);
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("NumWrongClicks");
		writer.WriteArrayStart();
		for (int i = 0; i < numWrongClicks.Length; i++)
		{
			writer.Write(numWrongClicks[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("ItemPos");
		writer.WriteArrayStart();
		for (int i = 0; i < itemPos.Length; i++)
		{
			var subArr = itemPos[i];
			writer.WriteArrayStart();
			for (int j = 0; j < subArr.Count; j++)
			{
				Vector2 val = subArr[j];
				writer.WriteArrayStart();
				// Each position becomes a two-element [x, y] array nested inside its path's array,
				// giving [[[x,y],...],[[x,y],...]].
				writer.Write(val.x);
				writer.Write(val.y);
				writer.WriteArrayEnd();
			}
			writer.WriteArrayEnd();
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("MsToFindItem");
		writer.WriteArrayStart();
		for (int i = 0; i < msToFindItem.Length; i++)
		{
			var subArr = msToFindItem[i];
			writer.WriteArrayStart();
			for (int j = 0; j < subArr.Count; j++)
			{
				int val = subArr[j];
				writer.Write(val);
			}
			writer.WriteArrayEnd();
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("TestAborted");
		writer.WriteArrayStart();
		for (int i = 0; i < testAborted.Length; i++)
		{
			writer.Write(testAborted[i]);
		}
		writer.WriteArrayEnd();
	}

	public ChangeTracked.Array1D<int> numWrongClicks { get; private set; }
	public ChangeTracked.Array1D_List1D<Vector2> itemPos { get; private set; }
	public ChangeTracked.Array1D_List1D<int> msToFindItem { get; private set; }
	public ChangeTracked.Array1D<bool> testAborted { get; private set; }

	// path 1 are point, path 2 are letters
	public int speedScore
	{
		// score computed in ms
		get
		{
			if (testAborted[0] || testAborted[1])
			{
				// Either aborted path yields this fixed value, whatever times were recorded.
				return 500000;  // 8 min + appropriate error time (not relevant, aborted)
			}
			// Path 0 times count double. Example: path 0 [1000, 2000] and path 1 [1500] give 2000
			// + 4000 + 1500 = 7500 ms.
			int time = 0;
			for (int i = 0; i < msToFindItem[0].Count; i++)
			{
				time += msToFindItem[0][i] * 2;
			}
			for (int i = 0; i < msToFindItem[1].Count; i++)
			{
				time += msToFindItem[1][i];
			}
			return time;
		}
	}
	public int dilligenceScore
	{
		get
		{
			// Example: path 0 with 20 items found and 3 wrong clicks gives 17; path 1 with 18
			// found and 2 wrong gives 16 * 2 = 32; the total is 49.
			return (msToFindItem[0].Count - numWrongClicks[0])
                + (msToFindItem[1].Count - numWrongClicks[1]) * 2; // correct letters found count double
		}
	}

	/// <summary>
	/// slope of the regression line over all found items, x being the item position
	/// and y the time needed to find it, normalized by the longest time
	/// </summary>
	public float lateralScore
	{
		get
		{
			// Gathers (item x position, find time) over both paths. maxIdx ends as the longest
			// single find time.
			var ptList = new List<Vector2>();
			int maxIdx = 0;
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < itemPos[i].Count; j++)
				{
					// Only the item's x is kept, and y is replaced by its time, so msToFindItem[i]
					// needs at least as many entries as itemPos[i].
					ptList.Add(new Vector2(itemPos[i][j].x, msToFindItem[i][j]));
					if (maxIdx < msToFindItem[i][j])
					{
						maxIdx = msToFindItem[i][j];
					}
				}

			}
			for (int i = 0; i < ptList.Count; i++)
			{
				// Component-wise division: x stays unchanged and y is scaled into 0..1. Example:
				// with a longest time of 2000, times of 500 and 2000 become 0.25 and 1.
				ptList[i] = ptList[i] / new Vector2(1, maxIdx);
			}

			return regressionY(ptList);
		}
	}

	// calculate average of given values
	Vector2 calculateMeans(List<Vector2> vectors)
	{
		// An empty list yields the zero vector.
		Vector2 means = Vector2.zero;
		if (vectors.Count > 0)
		{
			Vector2 vectorSum = Vector2.zero;
			for (int i = 0; i < vectors.Count; i++)
			{
				vectorSum += vectors[i];
			}

			means = vectorSum / vectors.Count;
		}

		return means;
	}

	/// <summary>
	/// Calc the regression line using Ordinary Least Sqares and only the Y value for the (positive or negative) slope
	/// </summary>
	/// <param name="vectors">a list of x, y values</param>
	/// <returns></returns>
	float regressionY(List<Vector2> vectors)
	{

		// nothing to regress on
		if (vectors.Count < 2)
		{
			// Fewer than two points give a slope of 0.
			return 0.0f;
		}

		Vector2 means = calculateMeans(vectors);

		// Slope = sum((x-mx)(y-my)) / sum((x-mx)^2). Example: points (0,0), (1,0.5), (2,1) have
		// means (1, 0.5), so top = 0.5 + 0 + 0.5 = 1 and bottom = 1 + 0 + 1 = 2, giving a slope of
		// 0.5.
		float slopeTop = 0, slopeBottom = 0;
		for (int i = 0; i < vectors.Count; i++)
		{
			slopeBottom += ((vectors[i].x - means.x) * (vectors[i].x - means.x));
			slopeTop += (vectors[i].x - means.x) * (vectors[i].y - means.y);
		}

		return slopeTop / slopeBottom;
	}

}

public class MosaicTestResult
{
	public MosaicTestResult(ObjectHandle changeTracker)
	{
		// Three slots per array, one per puzzle, matching NUM_MOSAICTEST_PUZZELS.
		this.correctInsertedPieces = changeTracker.CreateArray1D<int>(-1, -1, -1);
		this.wrongInsertedPieces = changeTracker.CreateArray1D<int>(-1, -1, -1);
		this.durationSeconds = changeTracker.CreateArray1D<double>(-1, -1, -1);
		this.timeRunout = changeTracker.CreateArray1D<bool>(false, false, false);
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("CorrectInsertedPieces");
		writer.WriteArrayStart();
		for (int i = 0; i < correctInsertedPieces.Length; i++)
		{
			writer.Write(correctInsertedPieces[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("WrongInsertedPieces");
		writer.WriteArrayStart();
		for (int i = 0; i < wrongInsertedPieces.Length; i++)
		{
			writer.Write(wrongInsertedPieces[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("DurationSeconds");
		writer.WriteArrayStart();
		for (int i = 0; i < durationSeconds.Length; i++)
		{
			writer.Write(durationSeconds[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("TimeRunout");
		writer.WriteArrayStart();
		for (int i = 0; i < timeRunout.Length; i++)
		{
			writer.Write(timeRunout[i]);
		}
		writer.WriteArrayEnd();
	}

	public ChangeTracked.Array1D<int> correctInsertedPieces { get; private set; }

	public ChangeTracked.Array1D<int> wrongInsertedPieces { get; private set; }

	public ChangeTracked.Array1D<double> durationSeconds { get; private set; }

	public ChangeTracked.Array1D<bool> timeRunout { get; private set; }

	public int reachedScore
	{
		get

		{
			// idea is to ensure taking more time and trying harder results in lower scores
			int[] maxSecdsPerTest = new int[] { 120, 300, 600 };
			// Weight per puzzle index. A timed-out puzzle is charged its cap times its weight
			// instead of its measured duration.
			int[] multFactorPerTest = new int[] { 5, 2, 1 };
			double retVal = 0;
			for (int iT = 0; iT < VISCConst.NUM_MOSAICTEST_PUZZELS; iT++)
			{
				if (timeRunout[iT])
				{
					// Example: durations 60 and 200 with a time-out on the third give 60*5 + 200*2
					// + 600*1 = 1300.
					retVal += maxSecdsPerTest[iT] * multFactorPerTest[iT];
				}
				else
				{
					retVal += durationSeconds[iT] * multFactorPerTest[iT];
				}
			}
			// Convert.ToInt32 rounds the double to the nearest integer, sending halves to even.
			return Convert.ToInt32(retVal);
		}
	}
}

public class WorkingMemoryResult
{
	public WorkingMemoryResult(ObjectHandle changeTracker)
	{
		// Parallel lists: entry i gives one iteration's number count and that iteration's error
		// count.
		this.numberCounts = changeTracker.CreateList1D<int>();
		this.errorCounts = changeTracker.CreateList1D<int>();
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("NumberCounts");
		writer.WriteArrayStart();
		for (int i = 0; i < numberCounts.Count; i++)
		{
			writer.Write(numberCounts[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("ErrorCounts");
		writer.WriteArrayStart();
		for (int i = 0; i < errorCounts.Count; i++)
		{
			writer.Write(errorCounts[i]);
		}
		writer.WriteArrayEnd();
	}

	public ChangeTracked.List1D<int> numberCounts { get; private set; }

	public ChangeTracked.List1D<int> errorCounts { get; private set; }

	public int maxMemorizedNumbers
	{
		get
		{
			// Empty or unequal-length lists give -1.
			if (numberCounts.Count == 0 || errorCounts.Count == 0 || numberCounts.Count != errorCounts.Count)
			{
				// should not happen
				return -1;
			}
			// start with highest number count iteration and return first iteration without error
			for (int i = errorCounts.Count - 1; i >= 0; i--)
			{
				// Example: numberCounts [3,4,5] and errorCounts [0,0,2] return 4, the last
				// error-free iteration.
				if (errorCounts[i] == 0)
				{
					return numberCounts[i];
				}
			}
			// too difficult for the patient, no iteration was without error
			return 0;
		}
	}
}

public class WordFinderResult
{
	public WordFinderResult(ObjectHandle changeTracker)
	{
		// Parallel lists: word i and its find time, where a time above 0 counts as found.
		this.wordsToFind = changeTracker.CreateList1D<string>();
		this.wordFindTime = changeTracker.CreateList1D<int>();
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("WordsToFind");
		writer.WriteArrayStart();
		for (int i = 0; i < wordsToFind.Count; i++)
		{
			writer.Write(wordsToFind[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("WordFindTime");
		writer.WriteArrayStart();
		for (int i = 0; i < wordFindTime.Count; i++)
		{
			writer.Write(wordFindTime[i]);
		}
		writer.WriteArrayEnd();
	}

	public ChangeTracked.List1D<string> wordsToFind { get; private set; }

	public ChangeTracked.List1D<int> wordFindTime { get; private set; }

	/// <summary>
	/// compute points: every found word gets its length minus 2, doubled if it is longer than the previous word
	/// </summary>
	/// <returns></returns>
	public int reachedScore
	{
		get
		{
			int retVal = 0;
			if (wordsToFind.Count != wordFindTime.Count)
			{
				throw new ArgumentOutOfRangeException("Error: WordFinder result values are inconsistent.");
			}
			// Starting at 0 makes the first found word always count double. prevNoChar also
			// advances past words that were not found.
			int prevNoChar = 0;
			for (int i = 0; i < wordsToFind.Count; i++)
			{
				int currNoChars = wordsToFind[i].Length;
				// Example: lengths 3, 5, 4, 6, with the 4-letter word not found, give 2*1 + 2*3 +
				// 0 + 2*4 = 16, since 6 is compared with 4.
				int pont = currNoChars - 2;
				if (wordFindTime[i] > 0)
				{
					if (prevNoChar < currNoChars)
					{
						retVal += 2 * pont;
					}
					else
					{
						retVal += pont;
					}
				}
				prevNoChar = currNoChars;
			}
			return retVal;
		}
	}
}

public class TowerOfLondonResult
{
	public TowerOfLondonResult(ObjectHandle changeTracker)
	{
		// Parallel per-puzzle lists of minimum moves, used moves and solution time; solutionTime
		// does not enter the score.
		this.noMinMovesToSolution = changeTracker.CreateList1D<int>();
		this.noUsedMovesToSolution = changeTracker.CreateList1D<int>();
		this.solutionTime = changeTracker.CreateList1D<int>();
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("NoMinMovesToSolution");
		writer.WriteArrayStart();
		for (int i = 0; i < noMinMovesToSolution.Count; i++)
		{
			writer.Write(noMinMovesToSolution[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("NoUsedMovesToSolution");
		writer.WriteArrayStart();
		for (int i = 0; i < noUsedMovesToSolution.Count; i++)
		{
			writer.Write(noUsedMovesToSolution[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("SolutionTime");
		writer.WriteArrayStart();
		for (int i = 0; i < solutionTime.Count; i++)
		{
			writer.Write(solutionTime[i]);
		}
		writer.WriteArrayEnd();
	}

	public ChangeTracked.List1D<int> noMinMovesToSolution { get; private set; }
	public ChangeTracked.List1D<int> noUsedMovesToSolution { get; private set; }
	public ChangeTracked.List1D<int> solutionTime { get; private set; }

	// points only for the first in line successfully solved puzzle with 4 stones start position
	// points for number of moves to solution, where the number of minimum moves equals the number of past moves
	// points range from 2 for 2 minimal moves to 12 point for 6 moves
	public int reachedScore
	{
		get
		{
			// Points indexed by a puzzle's offset from the first puzzle whose minimum is 4; there
			// are twelve entries, so up to twelve puzzles from that point can be scored.
			int[] valuePerMinMoveCnt = new int[] { 2, 1, 4, 3, 6, 5, 8, 7, 10, 9, 12, 11 };
			int retVal = 0;
			int firstStart4 = -1;
			// look for first 4 start
			for (int i = 0; i < noMinMovesToSolution.Count; i++)
			{
				// Puzzles before this index earn nothing, even when solved in the minimum.
				if (noMinMovesToSolution[i] == 4)
				{
					firstStart4 = i;
					break;
				}
			}
			// not found ?
			if (firstStart4 < 0)
			{
				return 0;
			}

			// rest of the source list should be consticient
			for (int i = firstStart4; i < noMinMovesToSolution.Count; i++)
			{
				// Example: min [3,4,4,5] and used [3,4,6,5] start at index 1; index 1 matches for
				// 2 points, index 2 fails, index 3 matches for 4, giving a total of 6.
				if (noMinMovesToSolution[i] == noUsedMovesToSolution[i])
				{
					retVal += valuePerMinMoveCnt[i - firstStart4];
				}
			}

			return retVal;
		}
	}
}

public class QuestionaryResult
{
	/*
	 * answerPoints contents
	 * QKDepression
	 * 0 - 2: 0 means text field emty during creation of result since we need 3 fields; otherwise sum should be used as score
	 * 3 - 10: actual answer points between 0 and 4 increasing severity of condition
	 * 
	 * QKADL
	 * 0: all together score
	 * 1 - 3: Cognitive Function
	 * 4 - 8: Own Care
	 * 9 - 11: Social Activity
	 * 12: all together score
	 */

	public enum QuestionaryKind { QKdepression, QKADL };
	/// <summary>
	/// Fixed at construction; selects which branch reachedScore takes.
	/// </summary>
	public QuestionaryKind questionaryKind { get; private set; }

	public QuestionaryResult(ObjectHandle changeTracker, QuestionaryKind qk)
	{
		questionaryKind = qk;
		answerPoints = changeTracker.CreateList1D<int>();
	}
	public void ToJson(JsonWriter writer)
	{
		writer.WritePropertyName("AnswerPoints");
		writer.WriteArrayStart();
		for (int i = 0; i < answerPoints.Count; i++)
		{
			writer.Write(answerPoints[i]);
		}
		writer.WriteArrayEnd();
		writer.WritePropertyName("QuestionnaireKind");
		// The kind is written as its enum name.
		writer.Write(questionaryKind.ToString());
	}

	public ChangeTracked.List1D<int> answerPoints { get; private set; }

	public int reachedScore(int normNo)
	{
		int retVal = 0;
		if (questionaryKind == QuestionaryKind.QKdepression)
		{
			// Depression: normNo 0 sums indexes 0..2; any other normNo sums from index 3 to the
			// end.
			int beg = 0, end = answerPoints.Count;
			if (normNo == 0)
			{
				end = 3;
			}
			else
			{
				beg = 3;
			}

			for (int i = beg; i < end; i++)
			{
				retVal += answerPoints[i];
			}
		}
		else
		{
			if (normNo == 0)
			{
				// all together
				for (int i = 0; i < answerPoints.Count; i++)
				{
					retVal += answerPoints[i];
				}
			} else
			{
				// normNo 1..3 reads the answer at index 1, 3 or 8 and maps an answer of 0..3 to
				// 60, 40, 15 or 2. Example: normNo 2 with an answer of 1 gives 40. Any other
				// values throw.
				int[] questionIdx = { 2, 4, 9 };
				int[] normPoints = { 60, 40, 15, 2 };
				retVal = normPoints[answerPoints[questionIdx[normNo-1]-1]];
			}
		}

		return retVal;
	}

}
