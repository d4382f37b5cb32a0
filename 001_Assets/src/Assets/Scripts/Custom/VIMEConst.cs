using UnityEngine;

public static class VIMEConst {
    // general const
    public static readonly string[] Levels = new string[] {
        // numCardsOnDeck; number of cards on deck (has to fit the deckSize)
        // numCategories; number of categories / different card kinds
        // numCardsAroundDeck; number of cards around deck (if >0 overcardsround layout mode otherwise deck mode)
        // withFrame; to visualize category affiliation
        // instructionKind; kind1: "01;02;03;04;06", kind2: "01;02;03;04;07", kind3: "01;02;03;05;07", kind4: "09;10;11;02;12;13;14;15;16"
        // replaceCards; replace card that caused an error
        // deckStayAtError; deck doesn't move to next card if last choice was wrong
        // memorizeCardsUpfront; memorize phase at level start
        // secondChoiceCount; guesses before remembering next card category (0 == remember first)
        // levelDownErrors (<0: never); after x errors in a row level down
        // levelUpErrors (<0: never); after x errors in a row level up
        // gamepointsPerCard
        // levelUpInstructionNo; instruction to show when level up 
        "04;2;04;1;0;0;1;0;0; 2; 0;02;00",  // == VIME01.1 ==
        "04;3;04;1;0;0;1;0;0; 2; 0;02;00",  // == VIME01.2 ==
        "04;4;04;1;0;0;1;0;0; 3; 1;02;01",  // == VIME01.3 ==
        "08;3;08;1;0;0;1;0;0; 5; 2;04;00",  // == VIME02.1 ==
        "08;4;08;1;0;0;1;0;0; 5; 2;04;00",  // == VIME02.2 ==
        "08;5;08;1;0;0;1;0;0; 6; 3;04;01",  // == VIME02.3 ==
        "12;4;14;1;0;0;1;0;0; 7; 4;04;00",  // == VIME03.1 ==
        "12;5;14;1;0;0;1;0;0; 7; 4;04;00",  // == VIME03.2 ==
        "12;6;14;1;0;0;1;0;0; 8; 5;04;02",  // == VIME03.3 ==
        "12;4;08;0;1;0;1;0;0; 8; 5;06;00",  // == VIME04.1 ==
        "12;5;08;0;1;0;1;0;0; 9; 6;06;00",  // == VIME04.2 ==
        "12;6;08;0;1;0;1;0;0;10; 7;06;03",  // == VIME04.3 ==
        "14;5;08;0;1;0;1;0;0; 8; 5;06;00",  // == VIME05.1 ==
        "14;6;08;0;1;0;1;0;0; 9; 6;06;00",  // == VIME05.2 ==
        "14;7;08;0;1;0;1;0;0;10; 7;06;03",  // == VIME05.3 ==
        "16;6;08;0;2;0;0;0;0;12; 8;08;00",  // == VIME06.1 ==
        "16;7;08;0;2;0;0;0;0;12; 8;08;00",  // == VIME06.2 ==
        "16;8;08;0;2;0;0;0;0;12; 8;08;04",  // == VIME06.3 ==
        "14;6;14;0;3;0;0;1;4;12; 8;10;00",  // == VIME07.1 ==
        "14;7;14;0;3;0;0;1;4;12; 8;10;00",  // == VIME07.2 ==
        "14;8;14;0;3;0;0;1;4;12; 8;10;05",  // == VIME07.3 ==
        "14;6;14;0;3;0;0;1;6;12; 8;12;00",  // == VIME08.1 ==
        "14;7;14;0;3;0;0;1;6;12; 8;12;00",  // == VIME08.2 ==
        "14;8;14;0;3;0;0;1;6;12; 8;12;-1"   // == VIME08.3 ==
    };
    public static readonly string INSTR_MARKER_START = "Instr";
    /// <summary>
    /// The instructionKind values in Levels run 0 to 3, matching these four entries.
    /// </summary>
    public static readonly string[] InstructionsTextOrder = new string[] { "01;02;03;04;06", "01;02;03;04;07", "01;02;03;05;07", "09;10;11;02;12;13;14;15;16" };

    // other resources
    // attention: the GroupResNames order has to fit to textpool GroupResNames order
    public static readonly string[] GroupResNames = new string[] {
        "animals", "bodycare", "clothes", "fruits", "furniture", "professions", "sports", "vehicles"
    };


    // frame colors
    public static Color[] GroupColors = new Color[] {
        Color.blue, Color.cyan, Color.magenta, Color.yellow, Color.green, Color.red, Color.gray, new Color(1, 0.5f, 0) // orange
    };

    /// <summary>
    /// Static initializers run in textual order, so this line must stay below Levels, or Levels is
    /// still null here.
    /// </summary>
    public static readonly int NUM_RESULT_LEVELS = Levels.Length;

    /// <summary>
    /// The text pool entry holds semicolon-separated names, one per GroupResNames entry.
    /// </summary>
    public const string GROUP_RES_NAMES_MARKER = "GroupResNames";

}
