/*
 * Turns one semicolon-separated row of the card game's level table into typed fields. The
 * constructor trims each of the seven fields and parses them in column order, and throws on a
 * wrong field count or on a number it cannot parse.
 */
using System;
using System.Globalization;
using UnityEngine;
// Level; NoPlay; Risco ; HideC; Instr ; At

public class Game17and4_LevelDescr
{
    public int level;
    public int numPlayers;
    public int opponentRisk;
    public bool hideCards;
    public int instructionNo;
    public float acquisitionTime;
    public int gamePoints;

    public int MAX_CARDS_PER_SLOT = 6;

    public Game17and4_LevelDescr(string sLevelDescr)
    {
        string[] sList = sLevelDescr.Split(';');
        if (sList.Length != 7)
        {
            throw new System.ArgumentException("Format error Game17and4_SLevelDescr");
        }
        for (int i = 0; i < sList.Length; i++)
        {
            sList[i] = sList[i].Trim();
        }
        level = int.Parse(sList[0]);
        numPlayers = int.Parse(sList[1]);
        opponentRisk = int.Parse(sList[2]);
        hideCards = int.Parse(sList[3]) > 0;
        instructionNo = int.Parse(sList[4]);
        // Invariant culture keeps a value such as 8.0 parsing as eight on devices whose locale
        // uses a decimal comma.
        acquisitionTime = float.Parse(sList[5], CultureInfo.InvariantCulture);
        gamePoints = int.Parse(sList[6]);
    }
}
