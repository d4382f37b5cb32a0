using UnityEngine;

/// <summary>
/// Each Levels entry must hold exactly 13 semicolon-separated integers, in the column order of the
/// header row; VIAT_LevelDescription throws otherwise. The entry count, 14, must match
/// NUM_RESULT_LEVELS, because level indexes address both. ItemColors has four entries, matching the
/// color indexes 0..3 that VIATTask draws from.
/// </summary>
public static class VIATConst {
    //===============================================================
    public readonly static string[] Levels = {
                    //  Ite ScTi IoS Co Sh Pa Ta Un Kn Do Up He NC // Sum
                    "064;12;08;2;2;0;1;0;2;10;05;00;00", //  8 001
                    "064;12;08;2;2;0;1;0;2;10;05;01;01", //  2 002
                    "080;12;10;3;3;0;1;0;2;10;05;00;00", // 10 004
                    "080;12;10;3;3;0;1;0;2;10;05;01;01", //  2 005

                    "120;10;12;3;3;3;1;0;2;12;08;00;00", // 12 008
                    "120;10;12;3;3;3;1;0;2;12;08;01;02", //  4 009
                    "120;10;12;3;3;0;2;1;2;12;08;02;00", // 12 010
                    "120;10;12;3;3;0;2;1;2;12;08;03;02", //  4 011

                    "156;10;12;3;3;3;2;1;3;12;08;02;00", // 12 012
                    "156;10;12;3;3;3;2;1;3;12;08;03;03", //  6 013
                    "156;10;12;3;3;3;3;1;3;12;08;02;00", // 12 014
                    "156;10;12;3;3;3;3;1;3;12;08;03;03", //  6 015
            
                    "206;08;14;3;3;3;2;1;3;12;08;03;04", //  8 016
                    "206;08;14;3;3;3;3;1;3;12;08;03;04"  //  8 017
    };
    //===============================================================
    // Definition of instruction slides: HELP prefix in its names is used for help text slides
    public readonly static string INSTR_MARKER_START = "Instr";
    public readonly static string HELP_MARKER_START = "Help";
    // Order of the instructions text slides
    public readonly static string[] HelpOrder = {
                    "01;03",     "01;03;04", "02;03", "02;03;04"
    };
	//===============================================================
	// define item colors
	public static Color[] ItemColors = new Color[]{
		Color.blue,
        Color.magenta,
        new Color32(239, 239, 0, 255),  // alternative Yellow
		new Color32(255, 127, 0, 255)  //Orange
	};
	//===============================================================
	public const int NUM_RESULT_LEVELS = 14;
	public const int GAME_POINTS_PER_ITEM = 2;
	public const float ITEMS_PER_SCREENHEIGHT = 6f; // bei Round 1 und 2 ist der Platz 6 Items hoch
	public const float MASK_RECT_SUB =	3.5f; 		// dieser Wert muß von richtigen Maskenbreite in CreateMask abgezogen werden.
	//===============================================================
}//class
