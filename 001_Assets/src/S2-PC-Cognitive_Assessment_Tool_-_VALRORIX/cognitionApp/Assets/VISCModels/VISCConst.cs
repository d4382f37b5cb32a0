/*
 * Shared screening constants: item counts, one duration in minutes per screening, the repeat
 * interval in days, and the enum of screening kinds. NUM_SCREENINGS_PAT works out to 7.
 */
using UnityEngine;

public static class VISCConst
{
    public static int NUM_SCREENINGS = 9;
    public static int NUM_SCREENINGS_PAT = NUM_SCREENINGS - 2;
    public static int NUM_WORDPAIRS = 6;
    public static int NUM_PATHFINDER_ITEMS = 20;
    public static int NUM_MOSAICTEST_PUZZELS = 3;

    public static int[] DURATION_MINS = { 4, 3, 2, 4, 3, 4, 3, 2, 4 };

    public static int SCREENING_REPEAT_DAYS = 28;

    public enum VISCScreenings {
        WordPairs1, PathFinder, Mosaic, WorkingMemory, WordFinding, Planning, WordPairs2, QuestionnaireFeelings, QuestionnaireActivity, unused
    }

}
