/*
 * Parses one ten-field row of this game's level table into typed fields, trimming each field and
 * reading the fields in column order. A row without exactly ten fields throws ArgumentException.
 * Both time columns are read with the invariant culture, so a dot is the decimal separator
 * regardless of the device locale.
 */
using System;
using System.Globalization;
using UnityEngine;

public class VerbVisAG_LevelDescr
{
    public int level;
    public int numCardPositions;
    public int numCards;
    public int minNumEmptyCards;
    public int maxNumEmptyCards;
    public int instructionNo;
    public float acquisitionTime;
    public float maxReacTime;
    public int sorting;
    public int gamePoints;

    public VerbVisAG_LevelDescr(string sLevelDescr)
    {
        string[] sList = sLevelDescr.Split(';');
        if (sList.Length != 10)
        {
            throw new System.ArgumentException("Format error VerbVisAG_SLevelDescr");
        }
        for (int i = 0; i < sList.Length; i++)
        {
            sList[i] = sList[i].Trim();
        }
        level = int.Parse(sList[0]);
        numCardPositions = int.Parse(sList[1]);
        numCards = int.Parse(sList[2]);
        minNumEmptyCards = int.Parse(sList[3]);
        maxNumEmptyCards = int.Parse(sList[4]);
        instructionNo = int.Parse(sList[5]);
        acquisitionTime = float.Parse(sList[6], CultureInfo.InvariantCulture);
        maxReacTime = float.Parse(sList[7], CultureInfo.InvariantCulture);
        sorting = int.Parse(sList[8]);
        gamePoints = int.Parse(sList[9]);
    }
}
