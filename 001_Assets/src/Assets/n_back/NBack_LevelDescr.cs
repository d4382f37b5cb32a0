/*
 * Parses one nine-field row of the n-back level table into typed fields, trimming each field and
 * reading the fields in column order. A row without exactly nine fields throws ArgumentException,
 * and a non-integer field makes int.Parse throw.
 */
using System;
using UnityEngine;
//     niv; nextElem.min; nextElem.max;    nback;  Instr;  max.At; showpoints; taskKind; zPoints

public class NBack_LevelDescr
{
    public int level;
    public int nextEventMin;
    public int nextEventMax;
    public int nBack;
    public int instructionNo;
    public int maxReakTime;
    public bool showPoints;
    public int taskKind;
    public int gamePoints;

    public NBack_LevelDescr(string sLevelDescr)
    {
        string[] sList = sLevelDescr.Split(';');
        if (sList.Length != 9)
        {
            throw new System.ArgumentException("Format error NBack_LevelDescr");
        }
        for (int i = 0; i < sList.Length; i++)
        {
            sList[i] = sList[i].Trim();
        }
        level = int.Parse(sList[0]);
        nextEventMin = int.Parse(sList[1]);
        nextEventMax = int.Parse(sList[2]);
        nBack = int.Parse(sList[3]);
        instructionNo = int.Parse(sList[4]);
        maxReakTime = int.Parse(sList[5]);
        // Any positive value turns point display on; zero or a negative value turns it off.
        showPoints = int.Parse(sList[6]) > 0;
        taskKind = int.Parse(sList[7]);
        gamePoints = int.Parse(sList[8]);
    }
}
