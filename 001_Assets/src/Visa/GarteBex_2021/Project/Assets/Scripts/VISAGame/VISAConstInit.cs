/*
 * Holds the level table and instruction-index strings as constants, and turns one
 * semicolon-separated level row into a typed VISA_LevelDescription.
 */
using System;
using UnityEngine;

public static class VISAConst {
    /// <summary>
    /// CardIsOnWay in the map piece compares a piece's circle outline with this exact color, so
    /// whatever marks way cards must use this value.
    /// </summary>
    public static UnityEngine.Color WAYCOLOR = new Color32(220, 220, 220, 255);
    public const int NUM_RESULT_LEVELS = 16;
    public const int NUM_SIGHTS = 13;
    /// <summary>
    /// Sixteen rows, one per level, matching NUM_RESULT_LEVELS; each row must split into 13 fields
    /// for the VISA_LevelDescription constructor.
    /// </summary>
    public static readonly string[] Levels = new string[] {
		// idx 00
		"5;4;4;02;02;0;00;4;6;0;02;0;0",
        "5;4;4;03;03;0;00;4;6;0;02;0;0",
        "5;4;4;04;04;0;00;4;6;0;02;0;0",
        "5;4;4;05;05;0;00;2;3;0;02;0;0",
        "6;5;3;06;06;0;00;2;3;0;03;0;0",
        "6;5;3;07;07;0;00;2;2;0;03;3;0",
        "6;5;3;08;08;0;00;2;2;0;03;3;0",
        // idx 07
		"6;5;2;08;08;1;00;2;2;1;04;3;1",
        "6;5;2;09;09;1;00;2;2;1;04;3;1",
        "6;5;2;10;10;1;00;2;2;1;04;3;1",
        "8;6;2;11;11;1;02;2;2;0;05;3;2",
        "8;6;2;12;12;1;03;2;2;0;05;3;2",
        "8;6;2;08;08;1;04;2;2;0;05;3;2",
        "8;6;1;09;09;1;05;2;2;1;06;3;3",
        "8;6;1;10;10;1;06;2;2;1;06;3;3",
        "8;6;1;11;11;1;07;2;2;1;06;3;3"
    };

    #region INSTRUCTIONINDXS
    public static readonly string INSTR_MARKER_START = "Instr";
    public static readonly string HELP_MARKER_START = "Help";
    public static readonly string[] HelpOrder = new string[] {
        "01;03;05",
        "01;03;04;05",
        "01;03;05;06",
        "01;03;04;05;06" };
    
    public static readonly string[] InstructionsTextOrder = new string[] {
        "00;01;02;03;04;05;06;07;08;09;10;11",
        "00;01;02;03;04;05;06;07;08;09;10;11",
        "00;01;02;03;04;05;06;07;16;08;09;10;11",
        "00;01;02;03;04;05;06;07;16;08;09;10;11"};
    #endregion
}

public class VISA_LevelDescription {

    public int mapWidth;
    public  int mapHeigth;
    public int numTasksToComplete;
    public  int numWaypoints;
    public int numMissingCards;
    public bool userNeedsToRotate;
    public int numOneways;
    public  int levelUpErrorsNotUsed;
    public  int levelDownErrorsNotUsed;
    public bool withMemorizeNotImplemented;
    public int gamePointsPerItem;
    public   int allowedWaylengthDiff;
    public int instructionIdx;

    /// <summary>
    /// Fields are read by position: row 0, "5;4;4;02;02;0;00;4;6;0;02;0;0", gives width 5, height
    /// 4, 4 tasks, 2 waypoints, 2 missing cards, no rotation, 0 oneways, error values 4 and 6, 2
    /// points per item, length difference 0 and instruction index 0; field 9 is not read.
    /// </summary>
    public VISA_LevelDescription(string s) {
        string[] a = s.Split(';');
        // Any field count other than 13 throws here; a non-numeric field makes int.Parse throw
        // FormatException instead.
        if (a.Length != 13) {
            throw new ArgumentOutOfRangeException("VISA_LevelDescription hasn't 13 parts");
        }
        this.mapWidth = int.Parse(a[0]);
        this.mapHeigth = int.Parse(a[1]);
        this.numTasksToComplete = int.Parse(a[2]);
        this.numWaypoints = int.Parse(a[3]);
        this.numMissingCards = int.Parse(a[4]);
        // Only the value 1 gives true; 0 or any other number gives false.
        this.userNeedsToRotate = int.Parse(a[5]) == 1;
        this.numOneways = int.Parse(a[6]);
        this.levelUpErrorsNotUsed = int.Parse(a[7]);
        this.levelDownErrorsNotUsed = int.Parse(a[8]);
        this.gamePointsPerItem = int.Parse(a[10]);
        this.allowedWaylengthDiff = int.Parse(a[11]);
        this.instructionIdx = int.Parse(a[12]);
    }
}
