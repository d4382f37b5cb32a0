/*
 * Constants for the time training: sprite names, enums naming the three areas and their levels,
 * per-area level counts and star limits. Helpers convert between one running session level and an
 * (area, level) pair, and give the level's enum name.
 */
using UnityEngine;

public static class TIMEConst  {
	public const string SPRITE_NAME_PREFIX = "TIME_Icons";
	public const string SPRITE_ATLAS_NAME = "Sprites/TIME/TIME_Icons";

	/// <summary>
	/// The entry counts of these arrays match the level counts of the anticipation, clock and
	/// calendar areas.
	/// </summary>
	public static string[] ANTICIPATION_SPRITE_NAME_SUFFIX = {"0", "1", "2", "3"};
	public static string[] CLOCK_SPRITE_NAME_SUFFIX = {"4", "4", "5", "5", "5", "6", "7", "7", "7", "6"};
	public static string[] CALENDAR_SPRITE_NAME_SUFFIX = {"8", "9", "10", "11"};

	public enum TIME_AREAS{
		AnticipationArea,
		ClockArea,
		CalendarArea,
		unknown
	};
	public enum TIME_ANTICIPATION_AREA_LEVELS{
		StoppSeconds,			// 00...59
		StoppTenth,				// 0.0...59.9 
		StoppSecondsHidden,		// 00...59
		StoppTenthHidden,		// 0.0...59.9 
		unknown
	};
	public enum TIME_CLOCK_AREA_LEVELS{
		RecognizeTimeValue,
		RecognizeTimeEvent,
		RecognizeTimeValueAddEasy,
		RecognizeTimeValueAddHard,
		RecognizeTimeEventAdd,
		RecognizeTimezone,
		SetTime12,
		SetTime24,
		SetTimeEvent,
		SetTimezone,
		unknown
	};
	public enum TIME_CALENDAR_AREA_LEVELS{
		MonthCalendarEasy,			// 00-30
		MonthCalendarHard,			// 27-30
		WeekCalendarEasy,			// dd, dd-ddd, d.Monat-d.Monat
		WeekCalendarHard, 			// dd, dd-ddd, d.Monat-d.Monat
		unknown
	};

	/// <summary>
	/// Entries follow the TIME_AREAS order and must stay in step with the NUM_*_LEVELS constants
	/// and the level enums. NUM_RESULT_LEVELS sums to 18.
	/// </summary>
	public static int[] NUM_LEVELS = { 4, 10, 4 };
	public const int NUM_ANTICIPATION_LEVELS = 4;
	public const int NUM_CLOCK_LEVELS = 10;
	public const int NUM_CALENDAR_LEVELS = 4;

	public static int NUM_RESULT_LEVELS = NUM_LEVELS[(int)TIME_AREAS.AnticipationArea]+NUM_LEVELS[(int)TIME_AREAS.ClockArea]+NUM_LEVELS[(int)TIME_AREAS.CalendarArea];

	public const int MAX_LEVELS_PER_AREA = 10;
	public static int MIN_STARS_PER_LEVEL = 5;
	public static int MAX_STARS_PER_LEVEL = 20;
	public static int DEFAULT_STARS_PER_LEVEL = 15;

	/// <summary>
	/// Subtracts each area's count until the remainder fits. Example: 7 minus 4 leaves 3, and 3 is
	/// below 10, so the result is difficulty 1, level 3. Values of 18 or more leave both outputs at
	/// -1.
	/// </summary>
	public static void CalculateDiffucultyAndLevel(int sessionLevel, out int diff, out int level)
	{
		diff = level = -1;
		for(int i = 0; i < NUM_LEVELS.Length; ++i)
		{
			if(sessionLevel < NUM_LEVELS[i])
			{
				diff = i;
				level = sessionLevel;
				return;
			}
			else
			{
				sessionLevel -= NUM_LEVELS[i];
			}
		}
	}

	/// <summary>
	/// Example: session level 7 gives "RecognizeTimeValueAddHard". An out-of-range level gives
	/// difficulty -1, which falls to default and returns null.
	/// </summary>
	public static string LevelMarkerName(int sessionLevel)
	{
		int diff, level;
		CalculateDiffucultyAndLevel(sessionLevel, out diff, out level);

		switch(diff)
		{
		case (int)TIME_AREAS.AnticipationArea:
			return ((TIME_ANTICIPATION_AREA_LEVELS)level).ToString();

		case (int)TIME_AREAS.ClockArea:
			return ((TIME_CLOCK_AREA_LEVELS)level).ToString();

		case (int)TIME_AREAS.CalendarArea:
			return ((TIME_CALENDAR_AREA_LEVELS)level).ToString();

		default:
			return null;
		}
	}
}
