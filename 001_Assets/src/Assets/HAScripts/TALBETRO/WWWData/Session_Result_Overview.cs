/*
 * Holds the summary of one training session. It is built either from a fake-data object or from a
 * JSON record whose summed values are divided by NumResultsOfSession to give averages.
 * CorrectPercent packs the rounded percent and the median reaction time into one float: the
 * integer part is the percent and the fraction is the reaction time over 60000. DifficultyName and
 * Step split the stored Level into a label and a step, and the name lists are loaded through
 * TextParser only on first use. Sessions sort by start time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using static GlobalConst;

public class Session_Result_Overview : IComparable<Session_Result_Overview> {

	public int GamePoints {get; private set;}
	public DateTime StartDT{get; private set;}
	public DateTime EndDT {get; private set;}
	private float correctPercent; // en of 0 to 100 with additional decimal places as described in getter
    public float CorrectPercent {
		// median reactionTime added as scale 0..60s, visible as decimal fraction of 0..59999
		get {
			// Rounding drops any stored fraction so the reaction-time fraction can be added
			// cleanly. Example: correctPercent 83.6 and ReacTime 1500 give 84 + 1500/60000 =
			// 84.025.
			float res = Mathf.RoundToInt(correctPercent); // safety from legacy
            if (ReacTime > 0) { // exclude nonsensical -1
                float reac = ReacTime;
                // Clamping at 59999 keeps the fraction below 1, so it never carries into the
                // percent.
                if (reac > 59999) {
                    reac = 59999;
                }
                reac /= 60000;
                res += reac;
            }
            return res;
        }
		private set {correctPercent = value;}
	}
	public int Level {get; private set;}

    public HA_DataID TaskID { get; private set; }
    public string TaskName { get; private set; }

    TextParser TP {
		get {return TextParser.Instance;}
	}

	private List<string> standardDifficultyNames;
	private void LoadStandardDifficultyNames() {
		// Filled once and cached. The order of the adds sets the indices used below: 0 to 3 are
		// easy to crazy, and 4 is basics.
		if (standardDifficultyNames == null) {
			standardDifficultyNames = new List<string>();
			standardDifficultyNames.Add(TP.GetValue("ATFOStartupScene", "Easy Button", -1));
			standardDifficultyNames.Add(TP.GetValue("ATFOStartupScene", "Medium Button", -1));
			standardDifficultyNames.Add(TP.GetValue("ATFOStartupScene", "Hard Button", -1));
			standardDifficultyNames.Add(TP.GetValue("ATFOStartupScene", "Crazy Button", -1));
			standardDifficultyNames.Add(TP.GetValue("VISEStartupScene", "Basics Button", -1));
		}
	}

	private List<List<string>> aphaDifficultyNames;
	private void LoadAPHADifficultyNames() {
		if (aphaDifficultyNames == null) {
			aphaDifficultyNames = new List<List<string>>();
            int x = 0;
			// The loop assumes APH0 to APH3 are consecutive enum values, and x tracks the matching
			// zero-based module index.
			for(HA_TrainModule aph=HA_TrainModule.APH0;aph<=HA_TrainModule.APH3;aph++) {
                List<string> names = new List<string>();
				aphaDifficultyNames.Add(names);
				string marker = "APH" + x + "Members";
				// Each module's stage names come as one semicolon-separated text. Their count must
				// equal the module's group count, or loading throws.
				string[] stageNames = TP.GetValueModule("APHAStartupScene", marker, 
					-1, null).Split(';');
				if (stageNames.Length != APHAConst.NUM_GROUPS_PER_MODULE[x]) {
					throw new IndexOutOfRangeException(
                        "Element count mismatch at APHAStartupScene, marker " + marker);
				}
				foreach(string n in stageNames) {
					names.Add(n);
				}
				x++;
			}
		}
	}

	public string DifficultyName {
		get {
			LoadStandardDifficultyNames();
			int idx = 0;
			string difficulty = null;
			switch(TrainModule) {
				case HA_TrainModule.EYEW:
					idx = Level;
					if (idx >= 0 && idx < standardDifficultyNames.Count) {
						difficulty = standardDifficultyNames[idx];
					}
					break;
				case HA_TrainModule.ATFO: // 0,1,2,3 correspond to: easy, medium, hard, crazy
					// Level packs 8 steps per difficulty, so Level 19 gives idx 2 (hard) and Step
					// 3.
					idx = Level / 8;
					if (idx >= 0 && idx < standardDifficultyNames.Count) {
						difficulty = standardDifficultyNames[idx];
					}
					break;
				case HA_TrainModule.SMEM: // 0,1,2,3 correspond to: easy, medium, hard, crazy
				case HA_TrainModule.CMEM:
					idx = Level / 8;
					if (idx >= 0 && idx < standardDifficultyNames.Count) {
						difficulty = standardDifficultyNames[idx];
					}
					break;
				case HA_TrainModule.ALER: // 0,1,2 correspond to easy, medium, hard
					// ALER packs 18 steps per difficulty, so Level 40 gives idx 2 (hard) and Step
					// 4.
					idx = Level / 18;
					if (idx >= 0 && idx < standardDifficultyNames.Count) {
						difficulty = standardDifficultyNames[idx];
					}
					break;
				case HA_TrainModule.VISE:// -1:basics, 1:easy, 2:medium, 3:hard, 4:crazy
					// Levels 0 to 7 give -1, which maps to index 4 (basics). Level 12 gives 12/8 -
					// 1 = 0, which is easy.
					idx = Level / 8;
					idx -= 1;
					if (idx == -1) {
						idx = 4;
					}
					if (idx >= 0 && idx < standardDifficultyNames.Count) {
						difficulty = standardDifficultyNames[idx];
					}
					break;
				case HA_TrainModule.APH0: // language outsourced
				case HA_TrainModule.APH1:
				case HA_TrainModule.APH2:
				case HA_TrainModule.APH3:
					LoadAPHADifficultyNames();
					int diff;
					// The offset from APH0 selects both the stage-name list and the group layout
					// passed to APHAConst.
					int sidx = (int)TrainModule - (int)HA_TrainModule.APH0;
					APHAConst.GroupExerciseFromLevel(sidx, Level, out idx, out diff);
					if (idx >= 0 && idx < aphaDifficultyNames[sidx].Count) {
						difficulty = aphaDifficultyNames[sidx][idx];
					}
					break;
				case HA_TrainModule.TIME:
					difficulty = TP.GetValueModule("TIMESelectLevelScene", 
						TIMEConst.LevelMarkerName(Level), -1, null);
					break;
				case HA_TrainModule.MEMO:
					difficulty = TP.GetValueModule("MEMOStartTraining", MEMOConst.LevelMarkerName(Level),
							-1, null);
					// When a task name is present, MEMO shows it on a second line under the level
					// label.
					if (!string.IsNullOrEmpty(TaskName)) {
	                    difficulty = difficulty + "\n" + TaskName;
					}
					break;
				case HA_TrainModule.VIME: // outsourced language
				case HA_TrainModule.VIPL:
				case HA_TrainModule.VIAT:
				case HA_TrainModule.VISA:
				case HA_TrainModule.VISP:
					// These modules show the level one-based, so Level 0 appears as "1".
					difficulty = (Level + 1).ToString();
					break;
				case HA_TrainModule.VIW0:
				case HA_TrainModule.VIW1: 
				case HA_TrainModule.VIW2:
				case HA_TrainModule.VIW3:
				case HA_TrainModule.VIW4:
					// These modules get no label, so callers must handle null here.
					difficulty = null;
					break;
				default:
					difficulty = null;
					break;
			}
			return difficulty;
		}
	}

	public int Step {
		get {
			// Modules without a step split, such as EYEW, TIME and MEMO, return -1.
			switch(TrainModule) {
				case HA_TrainModule.ATFO:
					return Level % 8;
				case HA_TrainModule.SMEM:
				case HA_TrainModule.CMEM:
					return Level % 8;
				case HA_TrainModule.ALER:
					return Level % 18;
				case HA_TrainModule.VISE:
					return Level % 8;
				case HA_TrainModule.APH0:
				case HA_TrainModule.APH1:
				case HA_TrainModule.APH2:
				case HA_TrainModule.APH3:
					int tmp, level;
					APHAConst.GroupExerciseFromLevel((int)(TrainModule - HA_TrainModule.APH0), Level, out tmp, out level);
					return level;
				case HA_TrainModule.VIW0:
				case HA_TrainModule.VIW1: 
				case HA_TrainModule.VIW2:
				case HA_TrainModule.VIW3:
				case HA_TrainModule.VIW4:
					int diff,level_;
					VIWOConst.CalculateDiffucultyAndLevel(Level, out diff, out level_);
					return level_;
				default:
					return -1;
			}
		}
	}

	public TimeSpan Duration {
		get {
			// Example: a start of 10:00:00 and an end of 10:05:00 give 5 minutes 29.9 seconds.
			return EndDT.AddSeconds(29.9) - StartDT;
		}
	}

	public HA_TrainModule TrainModule {get; private set;}

	public int ReacTime {get; private set;}

	public float Activity { get; private set;}
	/// <summary>
	/// Copies the fake values directly. TaskID gets an empty HA_DataID and TaskName stays null, so
	/// MEMO labels show no task line.
	/// </summary>
	public Session_Result_Overview(Session_Result_Overview_Fake fakeData) {
		GamePoints = fakeData.gamePoints;
		StartDT = fakeData.startDT;
		EndDT = fakeData.endDT;
		CorrectPercent = fakeData.correctPercent;
		ReacTime = fakeData.reacTime;
		Level = fakeData.level;
		TrainModule = fakeData.trainModule;
		Activity = fakeData.Activity;
		TaskID = new HA_DataID();
		TaskName = null;
	}
	public Session_Result_Overview(JsonData json, HA_TrainModule aTrainModule) {
		GamePoints = ObdaRo.JSON.GetInt(json, "GamePoints");
		StartDT = ObdaRo.JSON.GetDateTime(json, "StartDT");
		EndDT = ObdaRo.JSON.GetDateTime(json, "EndDT");
		int numResults = ObdaRo.JSON.GetInt(json, "NumResultsOfSession");
		double sumCorrectPercent = ObdaRo.JSON.GetDouble(json, "SumCorrectPercent");
		// The sum of correct fractions is averaged per result and scaled to a percent. Example: a
		// sum of 4.2 over 5 results gives 84.
		double correctPercentValue = 100.0 * sumCorrectPercent / numResults;
        CorrectPercent = Convert.ToSingle(correctPercentValue);
		TrainModule = aTrainModule;
		if (json.Keys.Contains("Level")) {
			Level = ObdaRo.JSON.GetInt(json, "Level");
			// A VIW0 record encodes its difficulty in Level, so TrainModule is replaced by the VIW
			// module for that difficulty. DifficultyName and Step then see one of VIW0 to VIW4.
			if (aTrainModule == HA_TrainModule.VIW0) {
				int difficulty, level;
				VIWOConst.CalculateDiffucultyAndLevel(Level, out difficulty, out level);
				TrainModule = VIWOConst.Diff2TrainModule(difficulty);
			}
		} else {
			// -1 marks a missing level.
			Level = -1;
		}
		if (json.Keys.Contains("SumMedianReactionTime")) {
			// This is an integer average, so any remainder is truncated. -1 marks a missing value,
			// which CorrectPercent skips.
			ReacTime = ObdaRo.JSON.GetInt(json, "SumMedianReactionTime") / numResults;
		} else {
			ReacTime = -1;
		}
        if(json.Keys.Contains("TaskID"))
        {
            TaskID = new HA_DataID(json, "TaskID");
        }
		if (json.Keys.Contains("SumActivity")) {
			double y = ObdaRo.JSON.GetDouble(json, "SumActivity");
			Activity = (float)(y/(float) numResults);
		} else {
			Activity = 0f;
		}
        // Defaults to an empty string, so the MEMO label gets no extra line when the key is
        // absent.
        TaskName = ObdaRo.JSON.GetStringOrDefault(json, "TaskName", "");
	}
	public int CompareTo(Session_Result_Overview other) {
		// Ordering uses only the start time, so sessions that start at the same moment compare as
		// equal.
		return StartDT.CompareTo(other.StartDT);
	}
}
