/*
 * Holds one star value per game mode, difficulty and level in a 2×4×8 int array, and converts it
 * to and from nested JSON arrays with LitJson. The default state is 0 at the first level of each
 * difficulty and -1 everywhere else. The indexer writes a value directly but accepts only -1 to 3.
 * SetValue and SetAllValues can cap values and report whether anything changed, so a caller can
 * merge another instance and act only on a change. ToJson and the JSON constructors share the same
 * mode, difficulty, level nesting.
 */
using LitJson;
using UnityEngine;

// stars[gameModeIdx][thisDiffi][thisLevel]
public class SMEM_PuzzleLevelStars
{
    /// <summary>
    /// Indexed [mode, difficulty, level] and sized from SMEMConst, so every loop here covers it
    /// exactly.
    /// </summary>
    int[,,] data;

    /// <summary>
    /// Sets 2×4 = 8 cells to 0 and the other 56 to -1.
    /// </summary>
    void SetToDefault()
    {
        for (int gameModeIdx = 0; gameModeIdx < SMEMConst.NUM_GAME_MODES; ++gameModeIdx)
            for (int thisDiffi = 0; thisDiffi < SMEMConst.NUM_PUZZ_DIFF; ++thisDiffi)
                for (int thisLevel = 0; thisLevel < SMEMConst.NUM_LEVELS_PER_DIFF; ++thisLevel)
                {
                    if (thisLevel == 0) data[gameModeIdx, thisDiffi, thisLevel] = 0;
                    else data[gameModeIdx, thisDiffi, thisLevel] = -1;
                }
    }

    public int this[int gameModeIdx, int diffi, int level]
    {
        get { return data[gameModeIdx, diffi, level]; }

        set
        {
            // Throws rather than clamping, so a value outside -1..3 surfaces as a caller error.
            if (value < -1 || value > 3)
            {
                // Throw to complain to the caller. Not to be catched, because of bad calling code.
                throw new System.Exception();
            }
            data[gameModeIdx, diffi, level] = value;
        }
    }

    /// <summary>
    /// Returns true only when the stored value actually changes. A maxVal of -1 means no cap;
    /// otherwise larger values are lowered first. For example, value 3 with maxVal 2 stores 2, and
    /// returns false if 2 was already stored. Without a cap, values above 3 are accepted here.
    /// </summary>
    public bool SetValue(int gameModeIdx, int diffi, int level, int value, int maxVal = -1)
    {
        if (value < -1)
        {
            // Throw to complain to the caller. Not to be catched, because of bad calling code.
            throw new System.Exception();
        }

        if (maxVal > -1 && value > maxVal) value = maxVal;

        if (data[gameModeIdx, diffi, level] == value) return false;

        // store for this device
        data[gameModeIdx, diffi, level] = value;

        return true;
    }

    /// <summary>
    /// Passes every cell of other through SetValue, so the same cap and checks apply. The |= keeps
    /// the result true once any cell has changed, while all 64 cells are still copied.
    /// </summary>
    public bool SetAllValues(SMEM_PuzzleLevelStars other, int maxVal = -1)
    {
        bool resultsHasBeenChanged = false;

        for (int gameModeIdx = 0; gameModeIdx < SMEMConst.NUM_GAME_MODES; ++gameModeIdx)
            for (int thisDiffi = 0; thisDiffi < SMEMConst.NUM_PUZZ_DIFF; ++thisDiffi)
                for (int thisLevel = 0; thisLevel < SMEMConst.NUM_LEVELS_PER_DIFF; ++thisLevel)
                {
                    resultsHasBeenChanged |= SetValue(gameModeIdx, thisDiffi, thisLevel, other.data[gameModeIdx, thisDiffi, thisLevel], maxVal);
                }
        return resultsHasBeenChanged;
    }

    /// <summary>
    /// Writes three nested arrays: 2 modes, each holding 4 difficulties of 8 levels. This is the
    /// layout FillFromJsonData reads back.
    /// </summary>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();

        for (int gameModeIdx = 0; gameModeIdx < SMEMConst.NUM_GAME_MODES; ++gameModeIdx)
        {
            writer.WriteArrayStart();
            for (int thisDiffi = 0; thisDiffi < SMEMConst.NUM_PUZZ_DIFF; ++thisDiffi)
            {

                writer.WriteArrayStart();
                for (int thisLevel = 0; thisLevel < SMEMConst.NUM_LEVELS_PER_DIFF; ++thisLevel)
                {
                    writer.Write(data[gameModeIdx, thisDiffi, thisLevel]);
                }
                writer.WriteArrayEnd();
            }
            writer.WriteArrayEnd();
        }

        writer.WriteArrayEnd();
    }

    public SMEM_PuzzleLevelStars()
    {
        data = new int[SMEMConst.NUM_GAME_MODES, SMEMConst.NUM_PUZZ_DIFF, SMEMConst.NUM_LEVELS_PER_DIFF];
        SetToDefault();
    }

    /// <summary>
    /// Needs at least the full 2×4×8 nesting. Each leaf is cast to int and stored directly,
    /// bypassing the indexer's -1..3 check.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int gameModeIdx = 0; gameModeIdx < SMEMConst.NUM_GAME_MODES; ++gameModeIdx)
        {
            for (int thisDiffi = 0; thisDiffi < SMEMConst.NUM_PUZZ_DIFF; ++thisDiffi)
            {
                for (int thisLevel = 0; thisLevel < SMEMConst.NUM_LEVELS_PER_DIFF; ++thisLevel)
                {
                    data[gameModeIdx, thisDiffi, thisLevel] = (int)jsonData[gameModeIdx][thisDiffi][thisLevel];
                }
            }
        }
    }

    /// <summary>
    /// Skips SetToDefault, so every cell comes from the JSON.
    /// </summary>
    public SMEM_PuzzleLevelStars(JsonData jsonData)
    {
        data = new int[SMEMConst.NUM_GAME_MODES, SMEMConst.NUM_PUZZ_DIFF, SMEMConst.NUM_LEVELS_PER_DIFF];
        FillFromJsonData(jsonData);
    }

    public SMEM_PuzzleLevelStars(string jsonStr)
    {
        data = new int[SMEMConst.NUM_GAME_MODES, SMEMConst.NUM_PUZZ_DIFF, SMEMConst.NUM_LEVELS_PER_DIFF];

        // Parses the whole string into a JsonData tree before any cell is filled.
        JsonData array = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(array);
    }
}
