/*
 * Holds static tables of exercises for four modules. Each module is a list of groups, and each
 * group is an array of ExDef giving target area, exercise number and points. APHAIconName runs
 * parallel to the groups with one icon name per group, and NUM_GROUPS_PER_MODULE repeats the group
 * counts. Helpers count a module's exercises and map a flat level index onto a group and an
 * exercise position by walking the tables in order. Icon sprites are loaded once from Resources
 * and looked up by name.
 */
using System.Runtime.Serialization.Formatters;
using UnityEngine;
using System;

/* APHA General */

public static class APHAConst {

	/// <summary>
	/// exerciseNo numbers the exercise within its TargetArea (for example, Sequences 19 to 22 open
	/// module 3), not its position in the group array.
	/// </summary>
	public class ExDef {
		public TargetArea area; 
		public int exerciseNo, gamePoints;
		public ExDef(TargetArea aArea, int aExerciseNo, int aGamePoints) 
		{area = aArea; exerciseNo = aExerciseNo; gamePoints = aGamePoints;}
	}

	// exercise numbers with their own layout in Area1Exercise7Script (Sequences 1: syllables, Words 7: images)
	public static class ExerciseType {
		public const int SyllablesMix = 1;
		public const int ImageAssociation = 7;
	}

	public enum TargetArea {
		Words,
		Sentences,
		Sequences,
		ConcreteReasoning,
		Unknown
	}

	public static int NUM_MODULES = 4;
	/// <summary>
	/// Must match the group counts in APHATasks and APHAIconName, which are 6, 2, 7 and 3; nothing
	/// here checks this.
	/// </summary>
	public static int[] NUM_GROUPS_PER_MODULE = { 6, 2, 7, 3 };

	static ExDef[] APHA0Diff0Ex = { new ExDef(TargetArea.Words,1,12), new ExDef(TargetArea.Words,2,14) };
	static ExDef[] APHA0Diff1Ex = { new ExDef(TargetArea.Words,4,22), new ExDef(TargetArea.Words,5,24) };
	static ExDef[] APHA0Diff2Ex = { new ExDef(TargetArea.Words,7,26), new ExDef(TargetArea.Words,8,28) };
	static ExDef[] APHA0Diff3Ex = { new ExDef(TargetArea.Words,11,58), new ExDef(TargetArea.Words,12,60), new ExDef(TargetArea.Words,13,62) };
	static ExDef[] APHA0Diff4Ex = { new ExDef(TargetArea.Words,15,92), new ExDef(TargetArea.Words,16,98) };
	static ExDef[] APHA0Diff5Ex = { new ExDef(TargetArea.Words,18,34) };
	public static ExDef[][] APHA0Groups = { APHA0Diff0Ex, APHA0Diff1Ex, APHA0Diff2Ex, APHA0Diff3Ex, APHA0Diff4Ex, APHA0Diff5Ex };
	
	static ExDef[] APHA1Diff0Ex = { new ExDef(TargetArea.Sentences,2,16), new ExDef(TargetArea.Sentences,4,14) };
	static ExDef[] APHA1Diff1Ex = { new ExDef(TargetArea.Sentences,6,18), new ExDef(TargetArea.Sentences,7,20), new ExDef(TargetArea.Sentences,8,22)
		, new ExDef(TargetArea.Sentences,9,24) };
	public static ExDef[][] APHA1Groups = { APHA1Diff0Ex, APHA1Diff1Ex };

	static ExDef[] APHA2Diff0Ex = { new ExDef(TargetArea.Sequences,1,62), new ExDef(TargetArea.Sequences,2,16), 
		new ExDef(TargetArea.Sequences,3,18), new ExDef(TargetArea.Sequences,4,20) };
	static ExDef[] APHA2Diff1Ex = { new ExDef(TargetArea.Sequences,5,22), new ExDef(TargetArea.Sequences,6,28), 
		new ExDef(TargetArea.Sequences,7,40) };
	static ExDef[] APHA2Diff2Ex = { new ExDef(TargetArea.Sequences,8,12), new ExDef(TargetArea.Sequences,9,14) };
	static ExDef[] APHA2Diff3Ex = { new ExDef(TargetArea.Sequences,10,16), new ExDef(TargetArea.Sequences,11,18), 
		new ExDef(TargetArea.Sequences,12,20), new ExDef(TargetArea.Sequences,13,98) };
	static ExDef[] APHA2Diff4Ex = { new ExDef(TargetArea.Sequences,14,24), new ExDef(TargetArea.Sequences,15,28), 
		new ExDef(TargetArea.Sequences,16,32), new ExDef(TargetArea.Sequences,17,44), new ExDef(TargetArea.Sequences,18,56) };
	static ExDef[] APHA2Diff5Ex = { new ExDef(TargetArea.Sequences,23,30), new ExDef(TargetArea.Sequences,24,54) };
	static ExDef[] APHA2Diff6Ex = { new ExDef(TargetArea.Sequences,25,38), new ExDef(TargetArea.Sequences,26,44)  };
	public static ExDef[][] APHA2Groups = { APHA2Diff0Ex, APHA2Diff1Ex, APHA2Diff2Ex, APHA2Diff3Ex, APHA2Diff4Ex, APHA2Diff5Ex
		, APHA2Diff6Ex };

	static ExDef[] APHA3Diff0Ex = { new ExDef(TargetArea.Sequences,19,18), new ExDef(TargetArea.Sequences,20,22), 
		new ExDef(TargetArea.Sequences,21,30), new ExDef(TargetArea.Sequences,22,34) };
	static ExDef[] APHA3Diff1Ex = { new ExDef(TargetArea.ConcreteReasoning,1,8), new ExDef(TargetArea.ConcreteReasoning,2,10), 
		new ExDef(TargetArea.ConcreteReasoning,3,12), new ExDef(TargetArea.ConcreteReasoning,4,14) };
	static ExDef[] APHA3Diff2Ex = { new ExDef(TargetArea.ConcreteReasoning,5,24), new ExDef(TargetArea.ConcreteReasoning,6,20) };
	public static ExDef[][] APHA3Groups = { APHA3Diff0Ex, APHA3Diff1Ex, APHA3Diff2Ex };

	/// <summary>
	/// Indexed as [module][group][exercise]; module 3 mixes Sequences and ConcreteReasoning
	/// exercises.
	/// </summary>
	public static ExDef[][][] APHATasks = { APHA0Groups, APHA1Groups, APHA2Groups, APHA3Groups };

	static string[] APH0IconName = {"Synonyms", "Antonyms", "Homonyms", "Vocabulary", "Categorizing", "Abbreviations"};
	static string[] APH1IconName = {"Grammar", "Phrases"};
	static string[] APH2IconName = {"Syllables1", "Syllables2", "Words1", "Words2", "Sentences", "Alphabethizing", "Events"};
	static string[] APH3IconName = {"Sequencing", "Properties", "Connections"};
	public static string[][] APHAIconName = { APH0IconName, APH1IconName, APH2IconName, APH3IconName };

	static Sprite[] iconSprites = null;
	/// <summary>
	/// The first call loads every sprite under Sprites/APHA/APHA_Themes and caches the array, and
	/// later calls search that cache. Returns the first sprite whose name contains spriteName
	/// anywhere, so a short name can match a longer one; returns null when none matches.
	/// </summary>
	public static Sprite GetIconSprite(string spriteName)
	{
		if(iconSprites == null)
			iconSprites = Resources.LoadAll<Sprite>("Sprites/APHA/APHA_Themes");
		foreach(Sprite s in iconSprites)
			if(s.name.IndexOf(spriteName) > -1)
				return s;
		
		return null;
	}

	/// <summary>
	/// Sums the exercises over all groups in a module, for example 2+2+2+3+2+1 = 12 for module 0.
	/// </summary>
	public static int NumResultLevels(int moduleNo)
	{
		int count = 0;
		for(int i = 0; i < APHATasks[moduleNo].Length; i++)
			count += APHATasks[moduleNo][i].Length;
		return count;
	}
	public static int NumExercisesInGroup(int moduleNo, int group)
	{
		return APHATasks[moduleNo][group].Length;
	}

	/// <summary>
	/// Subtracts each group's length from level until the level falls inside a group. For example,
	/// module 0 at level 5: group 0 (2 exercises) leaves 3, group 1 (2) leaves 1, and group 2 has
	/// 2, giving groupNo 2 and exerciseNo 1. A level at or past the module total ends with groupNo
	/// equal to the group count and exerciseNo 0. exerciseNo here is a position in the group array.
	/// </summary>
	public static void GroupExerciseFromLevel(int moduleNo, int level, out int groupNo, out int exerciseNo)
	{
		groupNo = 0;
		exerciseNo = 0;
		
		foreach(ExDef[] exDef in APHATasks[moduleNo])
		{
			if (level >= exDef.Length) {
				groupNo++;
				level -= exDef.Length;
			}
			else {
				exerciseNo = level;
				return;
			}
		}
	}

	public static readonly float CORRECT_PERCENT_THRESHOLD = 75f;
}
