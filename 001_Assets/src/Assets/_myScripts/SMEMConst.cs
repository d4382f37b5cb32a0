/*
 * Fixed sizes and lookup tables for the puzzle game: the counts of modes, difficulties and levels,
 * plus per-mode button and column counts, spacing and star thresholds. GetMaxSpritesNeeded derives
 * from them how many images the largest game needs.
 */
using UnityEngine;

public static class SMEMConst
{
    public static readonly string[] DIFF_MARKER_NAMES = { "Easy Puzzle", "Medium Puzzle", "Hard Puzzle", "Crazy Puzzle" };

    public const int NUM_GAME_MODES = 2;        // first/follow
    public const int NUM_PUZZ_DIFF = 4;         // four difficulty levcels
    public const int NUM_LEVELS_PER_DIFF = 8;   // eight levels per difficulty
    /// <summary>
    /// Equals 4 × 8 = 32 result slots.
    /// </summary>
    public const int NUM_RESULT_LEVELS = NUM_PUZZ_DIFF * NUM_LEVELS_PER_DIFF;

    // PUZZLE_GAME_BTN_COUNT[gameMode, level]
    public static readonly int[,] PUZZLE_GAME_BTN_COUNT = {     // buttons per game
        { 2, 3, 4, 5, 6, 7, 8, 9 },
        { 4, 6, 8, 10, 12, 16, 20, 24 },
    };

    // NUM_COLS[gameMode, level]
    public static readonly int[,] NUM_COLS = {     // columns per game
        { 2, 3, 2, 3, 3, 4, 4, 3 },
        { 2, 3, 4, 5, 4, 4, 5, 6 },
    };

    public static readonly float IMAGE_SPACE = 20f;

    public static readonly float CORRECT_PERCENT_STAR_UP = 80f;
    public static readonly float CORRECT_PERCENT_STAR_DOWN = 50f;

    /// <summary>
    /// Compares the last level of mode 0, which has 9 buttons, with the last level of mode 1, whose
    /// 24 buttons are halved to 12. It returns the larger value, 12.
    /// </summary>
    public static int GetMaxSpritesNeeded()
    {
        int maxPictures = PUZZLE_GAME_BTN_COUNT[0, 7];

        int tempMax = PUZZLE_GAME_BTN_COUNT[1, 7] / 2;
        if (maxPictures < tempMax) return tempMax;

        return maxPictures;
    }
}
