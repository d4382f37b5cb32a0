/// <summary>
/// Der Class VISEConst bietet ein paar Konstanten bereit, die der VISE-Train benutzt, bzw. benutzen kann.
/// </summary>
public static class VISEConst
{
    /// <summary>
    /// Number of different VISE-Trains.
    /// </summary>
    public const int NUM_PUZZ_DIFF = 5;
    /// <summary>
    /// Number of levels per train.
    /// </summary>
    public const int NUM_LEVELS_PER_DIFF = 8;
    /// <summary>
    /// Number of result levels regarding the NUM_PUZZ_DIFF and the NUM_LEVELS_PER_DIFF constants.
    /// <para>
    /// Note: Always a redundancy hazard with the the New Result-Dialog (global constants MAX_RES).
    /// </para>
    /// </summary>
    public const int NUM_RESULT_LEVELS = NUM_PUZZ_DIFF * NUM_LEVELS_PER_DIFF;

    /// <summary>
    /// Number of notes per currency.
    /// <para>
    /// Not editable, all values are final.
    /// </para>
    /// </summary>
    public static readonly int[] MAX_NUM_NOTES = { 7, 7, 6, 7 };

    /// <summary>
    /// PUZZLE_GAME_BTN_COUNT
    /// <para>
    /// Final puzzle training levels at a glance.
    /// </para>
    /// </summary>
    public static readonly int[] PUZZLE_GAME_BTN_COUNT = { 4, 6, 8, 10, 12, 14, 16, 18 };

    /// <summary>
    /// NUM_COLS
    /// <para>
    /// Final puzzle training level cols.
    /// </para>
    /// </summary>
    public static readonly int[] NUM_COLS = { 2, 3, 4, 5, 4, 5, 4, 6 };

    /// <summary>
    /// IMAGE_SPACE
    /// </summary>
    public static readonly int IMAGE_SPACE = 5;

    /// <summary>
    /// CORRECT_PERCENT_STAR_UP
    /// </summary>
    public static readonly float CORRECT_PERCENT_STAR_UP = 85.0f;     

    /// <summary>
    /// CORRECT_PERCENT_STAR_DOWN
    /// </summary>
    public static readonly float CORRECT_PERCENT_STAR_DOWN = 50.0f;  

    /// <summary>
    /// Enumeration for currencies.
    /// </summary>
    public enum Currencies { cEuro, cDollar, cWon, cZloty };

    /// <summary>
    /// noteValues array
    /// <para>
    /// Note values per currency; -1 marks an unused slot.
    /// </para>
    /// </summary>
    public static readonly int[,] noteValues = 
        {
              {100, 50, 20, 10, 5, 2, 1},  // Money list Euro
              { 100,  50, 20, 10,  5,  2,  1},  // Money list Dollar
              { 500, 100, 50, 10,  5,  1, -1},  // Money list Won
              { 100,  50, 20, 10,  5,  2,  1}   // Money list Zloty
           };

    /// <summary>
    /// Note sprite files. (Dummies..!)
    /// <para>
    /// (recommendation: do never use this in ui, only internally.)
    /// </para>
    /// </summary>
    public static readonly string[] noteSpriteFiles = { "EURO_and_DOLLAR", "EURO_and_DOLLAR", "WON_and_ZLOTY", "WON_and_ZLOTY" };

    /// <summary>
    /// spriteMidNames
    /// <para>
    /// Supposed to display note images by index.
    /// </para>
    /// </summary>
    public static readonly string[] spriteMidNames = { "EURO", "USD", "WON", "ZLO" };

    /// <summary>
    /// resultFactor for the money train.
    /// </summary>
    public static readonly int[] resultFactor = { 1, 1, 100, 1 };

    /// <summary>
    /// numTasksToCreate for the money train.
    /// </summary>
    public static readonly int[] numTasksToCreate = { 400, 400, 2000, 400 };

    /// <summary>
    /// GetMaxSpritesNeeded
    /// </summary>
    /// <returns></returns>
    public static int GetMaxSpritesNeeded()
    {
        // Index 7 is the last level, with 18 buttons, the most any level uses. It has to stay
        // NUM_LEVELS_PER_DIFF - 1.
        return PUZZLE_GAME_BTN_COUNT[7];
    }

    /// <summary>
    /// GetIndexOfNote
    /// </summary>
    /// <param name="aNote">aNote</param>
    /// <param name="curr">curr</param>
    /// <returns></returns>
    public static int GetIndexOfNote(int aNote, Currencies curr)
    {
        // GetLength(1) is the 7 note slots per currency; (int)curr selects the row and must be
        // 0..3.
        for (int i = 0; i < noteValues.GetLength(1); i++)
        {
            // The first match wins; the values within each row are distinct.
            if (noteValues[(int)curr, i] == aNote)
            {
                return i; 
            }
        }
        // -1 means "not found". Because -1 is also the unused-slot marker, GetIndexOfNote(-1,
        // cWon) returns 6.
        return -1;
    }

    /// <summary>
    /// BASICS_DOT_SIZE_PERCENT:
    ///  percentage of canvas size needed for one stack
    /// </summary>
    public static readonly float BASICS_DOT_SIZE_PERCENT = 20f;

    /// <summary>
    /// BASICS_INNER_DOT_SIZE_PERCENT
    ///  percentage of stackSize for biggerest dot
    /// </summary>
    public static readonly float BASICS_INNER_DOT_SIZE_PERCENT = 85f;

    /// <summary>
    /// BASICS_FONT_SIZE_PERCENT
    ///  percentage of stackSize for number fonts in each stude
    /// </summary>
    public static readonly float BASICS_FONT_SIZE_PERCENT = 55f;

    /// <summary>
    /// MATH_OPERANDS_MARKER
    /// </summary>
    public static readonly string MATH_OPERANDS_MARKER = "MathOperands";

    /// <summary>
    /// VISE_Difficulty
    /// </summary>
    public enum VISE_Difficulty { Basics, Easy, Medium, Hard, Crazy, Unknown, Resume = Unknown } // Resume: the startup scene's sixth difficulty button

    /// <summary>
    /// VISE_Playmode
    /// </summary>
    public enum VISE_Playmode { VPImages, VPMath, VPMoney, VPRotation, VPUnknown }
}
