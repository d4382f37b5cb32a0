using System;
using UnityEngine;
using LitJson;

/// <summary>
/// Stars Array for a VISE_Result-Object.
/// </summary>
public class VISE_PuzzleLevelStars
{
    /// <summary>
    /// data array
    /// <para>
    /// Is default initialized as a 5x8 array (one row per difficulty, one column per level):
    /// the first level of each difficulty gets 0 stars, every other level -1 (not available).
    /// </para>
    /// <para>
    /// We initialize it with "not available" (-1) so there is no problem with writing some stars each time if
    /// we move along the levels.
    /// </para>
    /// </summary>
    private int[,] data;

    /// <summary>
    /// Set all fields the default value.
    /// </summary>
    private void SetToDefault()
    {
        // (int)Unknown is 5, so the rows cover Basics through Crazy.
        for (int i = 0; i < (int)VISEConst.VISE_Difficulty.Unknown; i++)
        {
            for (int j = 0; j < VISEConst.NUM_LEVELS_PER_DIFF; j++)
            {
                // Level 0 of every difficulty starts with 0 stars; all other levels start at -1
                // (not available).
                if (j == 0) 
				{
					data[i, j] = 0;
				}
                else 
				{
					data[i, j] = -1;
				}
            }
        }
    }

    /// <summary>
    /// Index operator
    /// </summary>
    /// <param name="diffi">VISE_Difficulty</param>
    /// <param name="level">Level</param>
    /// <returns></returns>
    public int this[int diffi, int level]
    {
        get { return (data[diffi, level]); }
        set
        {
            // Allowed values are -1 and up, and Basics is capped at 2; anything else throws a
            // plain Exception. Example: writing 3 for Basics throws, writing 3 for Easy is
            // accepted.
            if (value < -1 || (diffi == (int)VISEConst.VISE_Difficulty.Basics && value > 2)) 
			{
				throw new Exception();
			}
            data[diffi, level] = value;
        }
    }

    /// <summary>
    /// Index operator method
    /// </summary>
    /// <param name="diffi">VISE_Difficulty</param>
    /// <param name="level">Level</param>
    /// <param name="value">Value</param>
    /// <returns></returns>
    public bool SetValue(int diffi, int level, int value)
    {
        // Only the lower bound is checked here. The return value tells the caller whether anything
        // changed, so unchanged writes are not marked.
        if (value < -1)
        { throw new Exception(); }
        if ( this.data[diffi, level] == value )
        { return false; }
        this.data[diffi, level] = value;
        return true;
    }

    /// <summary>
    /// Set all values to the same corresponding value of the given one
    /// </summary>
    /// <param name="other">other</param>
    /// <returns></returns>
    public bool SetAllValues(VISE_PuzzleLevelStars other)
    {
        bool anyValueChanged = false;
        for (int i = 0; i < (int)VISEConst.VISE_Difficulty.Unknown; i++)
        {
            for (int j = 0; j < VISEConst.NUM_LEVELS_PER_DIFF; j++)
            {
                // other must not be null; its cells are copied without validation.
                int otherValue = other.data[i, j];
                if (this.data[i, j] != otherValue)
                {
                    anyValueChanged = true;
                    this.data[i, j] = otherValue;
                }
            }
        }
        return anyValueChanged;
    }

    /// <summary>
    /// ToJson
    /// </summary>
    /// <param name="writer">writer</param>
    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
            for (int i = 0; i < (int)VISEConst.VISE_Difficulty.Unknown; i++)
            {
                writer.WriteArrayStart();
                    for (int j = 0; j < VISEConst.NUM_LEVELS_PER_DIFF; j++)
                    {
                        writer.Write(data[i, j]);
                    }
                writer.WriteArrayEnd();
            }
        writer.WriteArrayEnd();
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public VISE_PuzzleLevelStars()
    {
        data = new int[(int)VISEConst.VISE_Difficulty.Unknown, VISEConst.NUM_LEVELS_PER_DIFF];
        SetToDefault();
    }

    /// <summary>
    /// Fills the data from a LitJson object.
    /// </summary>
    /// <param name="jsonData">LitJSon object</param>
    private void FillFromJsonData(JsonData jsonData)
    {
        // The outer array needs at least one row, and the first row needs at least one column.
        int iAmount = jsonData.Count;
        if (iAmount < 1)
        { throw new Exception(); } // invalid array
        int jAmount = jsonData[0].Count;
        if (jAmount < 1)
        { throw new Exception(); } // invalid array
        // Rows beyond 5 and columns beyond 8 are ignored.
        iAmount = Mathf.Min(iAmount, (int)VISEConst.VISE_Difficulty.Unknown);
        jAmount = Mathf.Min(jAmount, VISEConst.NUM_LEVELS_PER_DIFF);
        // Reset first, so cells missing from the input keep their defaults.
        this.SetToDefault();
        int offset = 0;
        // An input with exactly 4 rows is shifted down by one: input row 0 goes to Easy and Basics
        // keeps its default.
        if ( iAmount == 4 )
        { offset = 1; }
        for (int i = 0; i < iAmount; i++ )
        {
            for (int j = 0; j < jAmount; j++)
            {
                // Every cell must be a JSON integer for the cast to succeed.
                this.data[i + offset, j] = (int)jsonData[i][j];
            }
        }
    }

    /// <summary>
    /// Constructor of JsonData-LitJson-Object
    /// </summary>
    /// <param name="jsonData"></param>
    public VISE_PuzzleLevelStars(JsonData jsonData)
    {
        this.data = new int[(int)VISEConst.VISE_Difficulty.Unknown, VISEConst.NUM_LEVELS_PER_DIFF];
        this.FillFromJsonData(jsonData);
    }

    /// <summary>
    /// Constructor that accepts a JSON String.
    /// </summary>
    /// <param name="jsonStr">jsonStr</param>
    public VISE_PuzzleLevelStars(string jsonStr)
    {
        this.data = new int[(int)VISEConst.VISE_Difficulty.Unknown, VISEConst.NUM_LEVELS_PER_DIFF];
        // Parsing throws on malformed JSON, before any data is filled in.
        JsonData jsonObj = LitJson.JsonMapper.ToObject(jsonStr);
        this.FillFromJsonData(jsonObj);
    }
}
