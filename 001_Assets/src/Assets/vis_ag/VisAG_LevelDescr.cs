/*
 * Parses one semicolon-separated row of a VisAG level table into typed fields, in the column order
 * level, positions, colours, shown cards, match min and max, instruction number, memorize time,
 * maximum reaction time and game points.
 */
using System;
using System.Globalization;
using UnityEngine;

public class VisAG_LevelDescr
{
    public int level;
    public int numCardPositions;
    public int numColors;
    public int numShownCards;
    public int minCardsMatch;
    public int maxCardsMatch;
    public int instructionNo;
    public float memorizeTime;
    public float maxReacTime;
    public int gamePoints;

    public VisAG_LevelDescr(string sLevelDescr)
    {
        string[] sList = sLevelDescr.Split(';');
        // A row must split into exactly ten fields; a trailing semicolon would give eleven and
        // throw.
        if (sList.Length != 10)
        {
            throw new System.ArgumentException("Format error VisAG_SLevelDescr");
        }
        for (int i = 0; i < sList.Length; i++)
        {
            sList[i] = sList[i].Trim();
        }
        level = int.Parse(sList[0]);
        numCardPositions = int.Parse(sList[1]);
        numColors = int.Parse(sList[2]);
        numShownCards = int.Parse(sList[3]);
        minCardsMatch = int.Parse(sList[4]);
        maxCardsMatch = int.Parse(sList[5]);
        instructionNo = int.Parse(sList[6]);
        // Invariant culture makes "3.5" parse the same on devices whose locale uses a decimal
        // comma.
        memorizeTime = float.Parse(sList[7], CultureInfo.InvariantCulture);
        maxReacTime = float.Parse(sList[8], CultureInfo.InvariantCulture);
        gamePoints = int.Parse(sList[9]);
    }
}
