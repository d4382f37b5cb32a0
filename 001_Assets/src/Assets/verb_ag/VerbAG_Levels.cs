/*
 * Parses one ten-field row of this game's level table into typed fields, trimming each field and
 * reading the fields in column order. A wrong field count throws ArgumentException, and
 * memorizeTime is read with the invariant culture so that a dot is the decimal separator
 * everywhere.
 */
using System;
using System.Globalization;
using UnityEngine;

public class VerbAG_LevelDescr
{
    public int level;
    public int cardstacks;
    public int cardsOnStack;
    public int minShownElements;
    public int maxShownElements;
    public int cardsPerSlot;
    public int instructionNo;
    public float memorizeTime;
    /// <summary>
    /// A constant shared by every level rather than a table column, so the ten parsed fields do not
    /// include it.
    /// </summary>
    public const float maxAnswerTime = 10f;
    public int taskKind;
    public int gamePoints;

    public VerbAG_LevelDescr(string sLevelDescr)
    {
        string[] sList = sLevelDescr.Split(';');
        if (sList.Length != 10)
        {
            throw new System.ArgumentException("Format error VerbAG_SLevelDescr");
        }
        for (int i = 0; i < sList.Length; i++)
        {
            sList[i] = sList[i].Trim();
        }
        level = int.Parse(sList[0]);
        cardstacks = int.Parse(sList[1]);
        cardsOnStack = int.Parse(sList[2]);
        minShownElements = int.Parse(sList[3]);
        maxShownElements = int.Parse(sList[4]);
        cardsPerSlot = int.Parse(sList[5]);
        instructionNo = int.Parse(sList[6]);
        memorizeTime = float.Parse(sList[7], CultureInfo.InvariantCulture);
        taskKind = int.Parse(sList[8]);
        gamePoints = int.Parse(sList[9]);
    }
}
