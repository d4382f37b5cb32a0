/*
 * Holds a patient's therapy plan as an ordered list of days, each with at most five training
 * entries. Day positions map to dates counted from fixPlanStartDate, so day N is that date plus N
 * days. Each entry sets its own needsSaving flag when a planned value changes, and each day keeps
 * a separate flag for removed or renumbered entries. The plan's NeedsSaving is true if any day
 * reports a change. The exporter registered in the static constructor writes only days that need
 * saving, unless ExportForClipboard is set, and the JSON constructor reads the same parallel
 * arrays back.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using LitJson;
using System.Collections;
using UnityEngine;
using static GlobalConst;
using ObdaRo;

public class TherapyPlanData
{

    /// <summary>
    /// Order matters: FillUpEmptyDays sorts this list by date, and RemoveEmptyDays renumbers days
    /// by their position in it.
    /// </summary>
    public List<TherapyPlanDayEntry> therapyPlanDays;
    /// <summary>
    /// Base date for day numbers. For example, day 3 is fixPlanStartDate.AddDays(3), which is
    /// 2000-01-04.
    /// </summary>
    public static DateTime fixPlanStartDate = new DateTime(2000, 1, 1);
    /// <summary>
    /// Number of day slots, counted from fixPlanStartDate, that GetTherapyPlanNextDayEntry scans.
    /// </summary>
    public static int DAYPLAN_NUM_ENTRIES = 30;
    /// <summary>
    /// When set, the exporter writes every non-empty day whatever its save state, writes
    /// AUTOMATIC_LEVEL_CHOICE for every level, and writes ScreeningsToUse instead of a stored
    /// parameter ID.
    /// </summary>
    public bool ExportForClipboard;

    public TherapyPlanData()
    {
        therapyPlanDays = new List<TherapyPlanDayEntry>();
    }

    /// <summary>
    /// Replaces the whole plan with 20 consecutive days of three entries each, taking the 60 codes
    /// in order. Each entry gets 15 minutes, automatic level, no pause and no screening parameter.
    /// </summary>
    public void CreateParkinsonStudyColognePlan()
    {
        therapyPlanDays = new List<TherapyPlanDayEntry>();

        string[] trainingModules = new string[] {
            "VIW0","VIAT","VISP", "VIW1","VIAT","VISA", "VIW2","VISA","VIME", "VIW3","VIME","VIPL", "VIW4","VIAT","VISA",
            "VIW0","VISA","VIME", "VIW1","VIME","VIPL", "VIW2","VIPL","VISP", "VIW3","VISA","VIME", "VIW4","VIME","VIPL",
            "VIW0","VIAT","VIPL", "VIW1","VIAT","VISP", "VIW2","VISA","VISP", "VIW3","VISA","VIME", "VIW4","VIME","VIPL",
            "VIW0","VIAT","VIPL", "VIW1","VIME","VISP", "VIW2","VIAT","VIPL", "VIW3","VIAT","VISA", "VIW4","VISA","VIPL"
        };

        int trainingModulesCounter = 0;
        for (int i = 0; i < 20; i++)
        {
            var tpde = new TherapyPlanDayEntry(fixPlanStartDate.AddDays(i));
            for (int j = 0; j < 3; j++)
            {
                // Enum.Parse throws if a code is not an HA_TrainModule name. The table holds no
                // VISC code, which matters because the constructor throws for VISC with a null
                // screening parameter.
                var module = (HA_TrainModule)Enum.Parse(typeof(HA_TrainModule), trainingModules[trainingModulesCounter]);
                var item = new TherapyPlanEntry(module,
                                                       15,
                                                       TherapyPlanEntry.AUTOMATIC_LEVEL_CHOICE,
                                                       0,
                                                       null);
                tpde.AddTherapyPlanEntry(item);
                trainingModulesCounter++;
            }
            therapyPlanDays.Add(tpde);
        }
    }

    /// <summary>
    /// Also true for a plan with no days at all.
    /// </summary>
    public bool IsPlanEmpty
    {
        get
        {
            foreach (var item2 in this.therapyPlanDays)
            {
                if (item2.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Matches the full DateTime, time of day included, by linear search and returns null when no
    /// day matches. The copy methods below use the result directly, so the days they touch must
    /// already exist.
    /// </summary>
    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry(DateTime day)
    {
        foreach (var item in therapyPlanDays)
            if (item.TheDay == day)
                return item;
        return null;
    }

    /// <summary>
    /// Makes two passes over slots 0 to DAYPLAN_NUM_ENTRIES-1 and judges each day only by its first
    /// entry; days with no entries are skipped. The first pass returns the first day whose first
    /// entry ended today, so a day already trained today is shown again. The second pass picks the
    /// day whose first entry has the earliest end date. Unexecuted entries have DateTime.MinValue
    /// as their end, so the first unexecuted day wins.
    /// </summary>
    public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanNextDayEntry()
    {
        for (int i = 0; i < DAYPLAN_NUM_ENTRIES; i++)
        {
            DateTime day = fixPlanStartDate.AddDays(i);
            var planDayEntry = GetTherapyPlanDayEntry(day);
            if (planDayEntry == null)
            {
                continue;
            }

            var item = planDayEntry.GetTherapyPlanEntry(0);
            if (item == null)
            {
                continue;
            }

            if (item.TrainingEndTime.Date == DateTime.Today)
            {
                return planDayEntry;
            }
        }

        // Null for this class type; it stays null if no slot has an entry.
        var noDatePlanEntry = default(TherapyPlanData.TherapyPlanDayEntry);
        // MaxValue as a start value, so the first end date found replaces it.
        DateTime firstNoDate = DateTime.MaxValue;
        for (int i = 0; i < DAYPLAN_NUM_ENTRIES; i++)
        {
            DateTime day = fixPlanStartDate.AddDays(i);
            var planDayEntry = GetTherapyPlanDayEntry(day);
            if (planDayEntry == null)
            {
                continue;
            }

            var item = planDayEntry.GetTherapyPlanEntry(0);
            if (item == null)
            {
                continue;
            }

            // Strict comparison: on equal dates the earlier slot is kept.
            if (firstNoDate > item.TrainingEndTime.Date)
            {
                firstNoDate = item.TrainingEndTime.Date;
                noDatePlanEntry = planDayEntry;
            }
            //this works fine as long as "day" is in ascending order through the loop.
            if (firstNoDate == DateTime.MinValue)
                break;
        }
        // When every first entry has run, the result is null unless the patient repeats the plan
        // endlessly. In that case it is the day trained longest ago: with first entries ended Mon,
        // Tue and Wed, the Mon day is returned. If no day was found, firstNoDate is still MaxValue
        // and the result is null either way. Reads the chosen user's patient, so a user must be
        // loaded.
        if (firstNoDate > DateTime.MinValue && !UserDataSaver.instance.choosenUser.patient.repeatDayplanEndless)
            noDatePlanEntry = null;
        return noDatePlanEntry;
    }

    /// <summary>
    /// Adds an empty day for each date in the inclusive range that has no day yet, matching on the
    /// date part only, then sorts all days by date.
    /// </summary>
    public void FillUpEmptyDays(DateTime fromDT, DateTime toDT)
    {
        // Inclusive count, rounded to the nearest whole day. From day 0 to day 29 gives 29 + 1 =
        // 30 iterations. If toDT is earlier than fromDT, nothing is added, but the sort still
        // runs.
        int count = System.Convert.ToInt32((toDT - fromDT).TotalDays) + 1;
        for (int i = 0; i < count; i++)
        {
            DateTime newDay = fromDT.AddDays(i);
            bool foundDay = false;
            foreach (var day in therapyPlanDays)
            {
                if (day.TheDay.Date == newDay.Date)
                {
                    foundDay = true;
                    break;
                }
            }
            if (!foundDay)
            {
                therapyPlanDays.Add(new TherapyPlanDayEntry(newDay));
            }
        }
        therapyPlanDays.Sort((a, b) => a.TheDay.CompareTo(b.TheDay));
    }

    /// <summary>
    /// Removes empty days and renumbers the remaining days from day 0. It then pads with empty days
    /// up to the old index of the last non-empty day. Example: [A, empty, B, empty] gives
    /// lastFoundDay = 2. The loop leaves [A as day 0, B as day 1], and the padding adds an empty
    /// day 2.
    /// </summary>
    public void RemoveEmptyDays()
    {
        int lastFoundDay = -1;
        for (int i = 0; i < therapyPlanDays.Count; ++i)
        {
            if (therapyPlanDays[i].Count > 0)
            {
                // Records the index in the list before any removal; the padding loop below uses
                // it.
                lastFoundDay = i;
            }
        }
        int day = 0;
        while (day < therapyPlanDays.Count)
        {
            TherapyPlanDayEntry planEntry = therapyPlanDays[day];
            // Only the remaining days are renumbered. UpdateTheDayByDayNo flags a day for saving
            // only when its date actually changes.
            if (planEntry.Count == 0)
            {
                therapyPlanDays.RemoveAt(day);
            }
            else
            {
                planEntry.UpdateTheDayByDayNo(day);
                day++;
            }
        }
        // Padding days are flagged for saving, so the exporter writes slots that used to hold
        // entries as empty days.
        for (; day <= lastFoundDay; day++)
        {
            // The default date is a placeholder; UpdateTheDayByDayNo sets the real date on the
            // next line.
            var planEntry = new TherapyPlanDayEntry(new DateTime());
            planEntry.UpdateTheDayByDayNo(day);
            planEntry.MarkAsNeedsSaving();
            therapyPlanDays.Add(planEntry);
        }
    }

    /// <summary>
    /// Replaces the entries of the plan's day with planEntry's date by copies of the previous day's
    /// entries. The copy constructor drops execution results. A fixed level (0 or higher) becomes
    /// automatic, while PAT_CHOOSES_LEVEL and AUTOMATIC_LEVEL_CHOICE are kept. The day is looked up
    /// by date, so it may be a different object from planEntry.
    /// </summary>
    public void CopyFromYesterday(TherapyPlanDayEntry planEntry)
    {
        var today = GetTherapyPlanDayEntry(planEntry.TheDay);
        var dateTime = planEntry.TheDay;
        var yesterday = GetTherapyPlanDayEntry(dateTime.AddDays(-1.0));
        // If the day had entries, Clear flags the day, so it is saved even when yesterday is
        // empty.
        today.Clear();

        foreach (TherapyPlanEntry second in yesterday)
        {
            var item = new TherapyPlanEntry(second);
            if (item.LevelChoice >= 0)
            {
                item.LevelChoice = TherapyPlanEntry.AUTOMATIC_LEVEL_CHOICE;
            }
            today.AddTherapyPlanEntry(item);
        }
    }

    /// <summary>
    /// Same as CopyFromYesterday in the other direction: the following day is cleared and refilled
    /// from this day.
    /// </summary>
    public void CopyToTomorrow(TherapyPlanDayEntry planEntry)
    {
        var today = GetTherapyPlanDayEntry(planEntry.TheDay);
        var tomorrow = GetTherapyPlanDayEntry(planEntry.TheDay.AddDays(1));
        tomorrow.Clear();

        foreach (TherapyPlanEntry second in today)
        {
            var item = new TherapyPlanEntry(second);
            if (item.LevelChoice >= 0)
            {
                item.LevelChoice = TherapyPlanEntry.AUTOMATIC_LEVEL_CHOICE;
            }
            tomorrow.AddTherapyPlanEntry(item);
        }
    }

    public void CopyFromLastWeek(TherapyPlanDayEntry planEntry)
    {
        CopyWeek(planEntry, true);
    }

    public void CopyToNextWeek(TherapyPlanDayEntry planEntry)
    {
        CopyWeek(planEntry, false);
    }

    /// <summary>
    /// Copies seven days into the seven days that follow them, for the week that holds planEntry's
    /// date. With fromLast, last week is copied into this week; otherwise this week is copied into
    /// next week. All fourteen days must exist in the plan.
    /// </summary>
    private void CopyWeek(TherapyPlanDayEntry planEntry, bool fromLast)
    {
        // Maps weekdays to 1..7 with Sunday as 7, since DayOfWeek numbers Sunday as 0.
        int dayOfWeek = (int)planEntry.TheDay.DayOfWeek;
        if (dayOfWeek == 0)
            dayOfWeek = 7;
        CultureInfo culture = CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale());
        int day = (int)culture.DateTimeFormat.FirstDayOfWeek;
        // num is the offset from planEntry's date to the culture's first day of the week. With a
        // Monday-first culture (1) and a Wednesday (3), num = 1 - 3 = -2, so the range -2..4 runs
        // from Monday to Sunday. With a Sunday-first culture (0) and a Wednesday, the range is
        // -3..3, Sunday to Saturday.
        var num = -dayOfWeek + day;
        var num2 = num + 6;
        for (int i = num; i <= num2; i++)
        {
            // Source day: shifted back a week when copying from last week.
            var day2 = GetTherapyPlanDayEntry(planEntry.TheDay.AddDays(i - (fromLast ? 7 : 0)));
            // Target day: shifted forward a week when copying to next week.
            var day3 = GetTherapyPlanDayEntry(planEntry.TheDay.AddDays(i + (fromLast ? 0 : 7)));
            // Clearing flags the target day for saving if it had entries.
            day3.Clear();
            foreach (TherapyPlanEntry second in day2)
            {
                var item = new TherapyPlanEntry(second);
                if (item.LevelChoice >= 0)
                {
                    item.LevelChoice = TherapyPlanEntry.AUTOMATIC_LEVEL_CHOICE;
                }
                day3.AddTherapyPlanEntry(item);
            }
        }
    }

    /// <summary>
    /// Goes through RemoveAt so the day is flagged for saving.
    /// </summary>
    public void DeleteTherapyPlanEntry(TherapyPlanDayEntry planEntry, int index)
    {
        planEntry.RemoveAt(index);
    }

    /// <summary>
    /// For each module index 0..23, returns the highest Activity found on any day. Module values
    /// are taken as the integers 0 to 23, and a module with no entries, or only negative
    /// activities, gets 0.
    /// </summary>
    public float[] GetMaxActivity()
    {
        var array = new float[24];
        for (int i = 0; i < 24; i++)
        {
            array[i] = 0f;
            foreach (var item in therapyPlanDays)
            {
                float maxActivity = item.GetMaxActivity((HA_TrainModule)i);
                if (array[i] < maxActivity)
                {
                    array[i] = maxActivity;
                }
            }
        }
        return array;
    }

    /// <summary>
    /// Registers the LitJson exporter once, before the type is first used. Output is an array of
    /// day objects. Each property is an array indexed by entry position, and the JSON constructor
    /// reads the arrays back by the same index.
    /// </summary>
    static TherapyPlanData()
    {
        LitJson.JsonMapper.RegisterExporter<TherapyPlanData>((plan, writer) =>
        {
            writer.WriteArrayStart();
            foreach (var planEntry in plan.therapyPlanDays)
            {
                // A normal save writes only changed days. A clipboard export writes every day and
                // skips only the empty ones on the next check.
                if (!planEntry.NeedsSaving() && !plan.ExportForClipboard)
                    continue;
                if (plan.ExportForClipboard && planEntry.Count == 0)
                    continue;
                writer.WriteObjectStart();

                // The date part only, in the format the day constructor parses with ParseExact.
                writer.WritePropertyName("Date"); writer.Write(planEntry.TheDay.ToString("yyyy-MM-dd"));

                writer.WritePropertyName("Modules"); writer.WriteArrayStart();
                foreach (var entry in planEntry) writer.Write(entry.Module.ToString());
                writer.WriteArrayEnd();

                writer.WritePropertyName("TrainDurations"); writer.WriteArrayStart();
                foreach (var entry in planEntry) writer.Write(entry.TrainDuration);
                writer.WriteArrayEnd();

                writer.WritePropertyName("LevelChoices"); writer.WriteArrayStart();
                foreach (var entry in planEntry)
                {
                    if (plan.ExportForClipboard)
                    {
                        //when copying to clipboard -> same behaviour as copy Yesterday/Tomorrow: level_choice is set to automatic
                        //this has security reasons as Patients should not copy Content that needs admin rights (custom training or custom dual n back)
                        writer.Write(TherapyPlanEntry.AUTOMATIC_LEVEL_CHOICE);
                    }
                    else
                    {
                        writer.Write(entry.LevelChoice);
                    }
                }
                writer.WriteArrayEnd();

                // Writes an empty string for entries with no parameter; on load, an empty ID on a
                // VISC entry creates a new default parameter. A clipboard export writes
                // ScreeningsToUse, which the loader passes to CloneAndChangeScreeningsToUse when
                // no preloaded dictionary is given. A normal save writes the stored ID.
                writer.WritePropertyName("ScreeningParamIDs"); writer.WriteArrayStart();
                foreach (var entry in planEntry)
                {
                    if (entry.ScreeningParam == null)
                    {
                        writer.Write("");
                    }
                    else if (plan.ExportForClipboard)
                    {
                        writer.Write(entry.ScreeningParam.ScreeningsToUse);
                    }
                    else
                    {
                        // The screening parameter must be saved and have an ID before the plan is
                        // exported, or the export throws.
                        if (entry.ScreeningParam.GetID().IsUnset())
                        {
                            throw new Exception("forgot to save VISC param before saving therapy plan");
                        }

                        writer.Write(entry.ScreeningParam.GetID().ToJsonValue());
                    }
                }
                writer.WriteArrayEnd();

                writer.WritePropertyName("Activities"); writer.WriteArrayStart();
                // LitJson writes floats as doubles, so the value is widened here.
                foreach (var entry in planEntry) writer.Write((double)entry.Activity);
                writer.WriteArrayEnd();

                writer.WritePropertyName("PauseAfterDurations"); writer.WriteArrayStart();
                foreach (var entry in planEntry) writer.Write(entry.PauseAfterDuration);
                writer.WriteArrayEnd();

                writer.WritePropertyName("TrainingStartTimes"); writer.WriteArrayStart();
                // The round-trip "o" format keeps fractional seconds and the DateTime kind.
                foreach (var entry in planEntry) writer.Write(entry.TrainingStartTime.ToString("o"));
                writer.WriteArrayEnd();

                writer.WritePropertyName("TrainingEndTimes"); writer.WriteArrayStart();
                foreach (var entry in planEntry) writer.Write(entry.TrainingEndTime.ToString("o"));
                writer.WriteArrayEnd();

                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();
        });
    }

    /// <summary>
    /// Builds one day per element of the JSON array, in array order. Entries built this way set
    /// needsSaving, so a freshly loaded plan reports NeedsSaving until MarkAsSaved is called.
    /// </summary>
    public TherapyPlanData(JsonData jsonList, HA_Patient patient, Dictionary<string, HA_VISC_Param> preloadedScreeningParams)
    {
        therapyPlanDays = new List<TherapyPlanDayEntry>();
        for (int i = 0; i < jsonList.Count; i++)
        {
            var jsonDay = jsonList[i];
            therapyPlanDays.Add(new TherapyPlanDayEntry(jsonDay, patient, preloadedScreeningParams));
        }
    }

    /// <summary>
    /// Call this after a successful save; the flags it clears decide what the next normal export
    /// writes.
    /// </summary>
    public void MarkAsSaved()
    {
        foreach (var planDayEntry in this.therapyPlanDays)
        {
            planDayEntry.MarkAsSaved();
        }
    }

    /// <summary>
    /// True if any day has a changed entry or a removed or renumbered entry list.
    /// </summary>
    public bool NeedsSaving()
    {
        foreach (var planDayEntry in this.therapyPlanDays)
        {
            if (planDayEntry.NeedsSaving())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// One planned training slot: the planned settings plus execution results (Activity and start
    /// and end times). Setters flag needsSaving only when the value really changes. A screening
    /// parameter is present exactly when Module is VISC; the constructors and the ScreeningParam
    /// setter check this.
    /// </summary>
    public class TherapyPlanEntry : IEquatable<TherapyPlanEntry>
    {
        private bool needsSaving;
        private int trainDuration;
        public enum AssessmentType { Normal, Screening }
        /// <summary>
        /// Negative values are markers; a value of 0 or more is a fixed level, which the copy
        /// methods reset to this value.
        /// </summary>
        public const int AUTOMATIC_LEVEL_CHOICE = -2;
        public const int PAT_CHOOSES_LEVEL = -1;
        private int levelChoice;
        private HA_VISC_Param screeningParam;
        private int pauseAfterDuration;

        public HA_TrainModule Module { get; private set; }
        public int TrainDuration
        {
            get { return trainDuration; }
            set { if (value != trainDuration) { trainDuration = value; needsSaving = true; } }
        }
        public int LevelChoice
        {
            get { return levelChoice; }
            set { if (value != levelChoice) { levelChoice = value; needsSaving = true; } }
        }
        public HA_VISC_Param ScreeningParam
        {
            get { return screeningParam; }
            set
            {
                // == binds tighter than !=, so this reads (Module is VISC) != (value is not null).
                // It throws for VISC without a parameter and for any other module with one.
                if (Module == HA_TrainModule.VISC != (value != null))
                {
                    throw new Exception();
                }

                if (screeningParam != value)
                {
                    screeningParam = value;
                    needsSaving = true;
                }
            }
        }
        public int PauseAfterDuration
        {
            get { return pauseAfterDuration; }
            set { if (value != pauseAfterDuration) { pauseAfterDuration = value; needsSaving = true; } }
        }
        public float Activity { get; private set; }
        public DateTime TrainingStartTime { get; private set; }
        public DateTime TrainingEndTime { get; private set; }
        public int ExecutedTrainDuration
        {
            get
            {
                // Whole minutes between start and end, rounded: 14.6 minutes gives 15. An
                // unexecuted entry, with both times at MinValue, gives 0.
                return Mathf.RoundToInt(Convert.ToSingle((TrainingEndTime - TrainingStartTime).TotalMinutes));
            }
        }
        public bool Executed
        {
            get
            {
                return TrainingStartTime > DateTime.MinValue;
            }
        }

        public bool trainingWasStarted = false;

        /// <summary>
        /// Builds a new planned entry with no execution results. MEMO, VISC and LERN always get
        /// PAT_CHOOSES_LEVEL, whatever level is passed in.
        /// </summary>
        public TherapyPlanEntry(HA_TrainModule aModule, int aTrainDuration, int aLevelChoice, int aPauseAfterDuration, HA_VISC_Param aScreeningParam)
        {
            var lernVisual = new List<HA_TrainModule> { HA_TrainModule.MEMO, HA_TrainModule.VISC, HA_TrainModule.LERN };

            Module = aModule;
            trainDuration = aTrainDuration;
            if (lernVisual.IndexOf(aModule) >= 0)
            {
                levelChoice = PAT_CHOOSES_LEVEL;
            }
            else
            {
                levelChoice = aLevelChoice;
            }

            if (Module == HA_TrainModule.VISC != (aScreeningParam != null))
            {
                throw new Exception();
            }
            screeningParam = aScreeningParam;
            pauseAfterDuration = aPauseAfterDuration;
            Activity = 0f;
            TrainingStartTime = DateTime.MinValue;
            TrainingEndTime = DateTime.MinValue;
            needsSaving = true;
        }

        /// <summary>
        /// Full constructor used when loading from JSON. It keeps the level choice and execution
        /// results exactly as given.
        /// </summary>
        public TherapyPlanEntry(HA_TrainModule aModule, int aTrainDuration, int aLevelChoice, HA_VISC_Param aScreeningParam, int aPauseAfterDuration, float aActivity, DateTime aTrainingStartTime, DateTime aTrainingEndTime)
        {
            Module = aModule;
            trainDuration = aTrainDuration;
            levelChoice = aLevelChoice;
            if (Module == HA_TrainModule.VISC != (aScreeningParam != null))
            {
                throw new Exception();
            }
            screeningParam = aScreeningParam;
            pauseAfterDuration = aPauseAfterDuration;
            Activity = aActivity;
            TrainingStartTime = aTrainingStartTime;
            TrainingEndTime = aTrainingEndTime;
            needsSaving = true; // when in doubt, set to equal condition
        }

        /// <summary>
        /// Copies only the planned settings and resets Activity and both times. Because of that, a
        /// copy counts as not executed.
        /// </summary>
        public TherapyPlanEntry(TherapyPlanEntry other)
        {
            Module = other.Module;
            trainDuration = other.TrainDuration;
            levelChoice = other.levelChoice;
            screeningParam = other.screeningParam;
            pauseAfterDuration = other.PauseAfterDuration;
            Activity = 0f;
            TrainingStartTime = DateTime.MinValue;
            TrainingEndTime = DateTime.MinValue;
            needsSaving = true; // if so, we should always save a list entry anyway, but better at least has a value here...
        }

        /// <summary>
        /// Compares all eight fields, execution results included. The screening parameter is
        /// compared with ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj == null) || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            TherapyPlanEntry p = (TherapyPlanEntry)obj;
            return (this.Module == p.Module) && (this.TrainDuration == p.TrainDuration) && (this.LevelChoice == p.LevelChoice) && (this.PauseAfterDuration == p.PauseAfterDuration) && (this.Activity == p.Activity) && (this.TrainingStartTime == p.TrainingStartTime) && (this.TrainingEndTime == p.TrainingEndTime) && (this.screeningParam == p.ScreeningParam);
        }

        public override int GetHashCode()
        {
            // Combines the same eight fields as Equals by shifting and XOR. A null screening
            // parameter adds 0.
            return ((((((((((((Module.GetHashCode() << 1) ^ TrainDuration.GetHashCode()) << 1) ^ LevelChoice.GetHashCode()) << 1) ^ PauseAfterDuration.GetHashCode()) << 1) ^ Activity.GetHashCode()) << 1) ^ TrainingStartTime.GetHashCode()) << 1) ^ TrainingEndTime.GetHashCode()) << 1 ^ ((object)screeningParam == null ? 0 : screeningParam.GetHashCode());
        }

        /// <summary>
        /// Two nulls are equal, and null never equals an instance. Otherwise, the result matches
        /// Equals field by field.
        /// </summary>
        public static bool operator ==(TherapyPlanEntry x, TherapyPlanEntry y)
        {
            if ((object)x == null && (object)y == null)
            {
                return true;
            }
            if ((object)x == null || (object)y == null)
            {
                return false;
            }
            return (x.Module == y.Module) && (x.TrainDuration == y.TrainDuration) && (x.LevelChoice == y.LevelChoice) && (x.PauseAfterDuration == y.PauseAfterDuration) && (x.Activity == y.Activity) && (x.TrainingStartTime == y.TrainingStartTime) && (x.TrainingEndTime == y.TrainingEndTime) && (x.screeningParam == y.screeningParam);
        }

        /// <summary>
        /// The exact negation of operator ==, written out field by field.
        /// </summary>
        public static bool operator !=(TherapyPlanEntry x, TherapyPlanEntry y)
        {
            if ((object)x == null && (object)y == null)
            {
                return false;
            }
            if ((object)x == null || (object)y == null)
            {
                return true;
            }
            return (x.Module != y.Module) || (x.TrainDuration != y.TrainDuration) || (x.LevelChoice != y.LevelChoice) || (x.PauseAfterDuration != y.PauseAfterDuration) || (x.Activity != y.Activity) || (x.TrainingStartTime != y.TrainingStartTime) || (x.TrainingEndTime != y.TrainingEndTime) || (x.screeningParam != y.screeningParam);
        }

        public bool Equals(TherapyPlanEntry other)
        {
            if ((object)other == null)
            {
                return false;
            }
            return (this.Module == other.Module) && (this.TrainDuration == other.TrainDuration) && (this.LevelChoice == other.LevelChoice) && (this.PauseAfterDuration == other.PauseAfterDuration) && (this.Activity == other.Activity) && (this.TrainingStartTime == other.TrainingStartTime) && (this.TrainingEndTime == other.TrainingEndTime) && (this.screeningParam == other.ScreeningParam);
        }

        public bool NeedsSaving()
        {
            return needsSaving;
        }

        public void MarkAsSaved()
        {
            needsSaving = false;
        }
    }

    /// <summary>
    /// One day of the plan: a date and at most MAX_ENTRY_COUNT entries. ListEntryWasDeleted works
    /// as the day's own change flag. Clear, RemoveAt, MarkAsNeedsSaving and a date change all set
    /// it, because removing an entry leaves no entry whose needsSaving flag is set.
    /// </summary>
    public class TherapyPlanDayEntry : IEnumerable<TherapyPlanEntry>, IEnumerable
    {
        const int MAX_ENTRY_COUNT = 5;

        public bool ListEntryWasDeleted { get; private set; }

        private DateTime theDay;
        public DateTime TheDay { get { return theDay; } }

        private List<TherapyPlanEntry> PlanEntries;

        /// <summary>
        /// Example: dayNo 2 gives 2000-01-03. The day is flagged for saving only if the date
        /// changes.
        /// </summary>
        public void UpdateTheDayByDayNo(int dayNo)
        {
            DateTime newTheDay = TherapyPlanData.fixPlanStartDate.AddDays(dayNo);
            if (newTheDay != this.theDay)
                MarkAsNeedsSaving();
            this.theDay = newTheDay;
        }

        /// <summary>
        /// Flags the day only if something was actually removed.
        /// </summary>
        public void Clear()
        {
            if (PlanEntries.Count > 0)
            {
                ListEntryWasDeleted = true;
            }
            PlanEntries.Clear();
        }

        public TherapyPlanDayEntry(DateTime aDay)
        {
            this.theDay = aDay;
            PlanEntries = new List<TherapyPlanEntry>();
            ListEntryWasDeleted = false;
        }

        /// <summary>
        /// Returns null for an index at or past Count. A negative index makes the list throw.
        /// </summary>
        public TherapyPlanEntry GetTherapyPlanEntry(int index)
        {
            if (PlanEntries.Count <= index) return null;
            return PlanEntries[index];
        }

        public bool IsScreeningPlanned()
        {
            if (PlanEntries != null)
            {
                foreach (var item in PlanEntries)
                {
                    if (item.Module == HA_TrainModule.VISC)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the day is full, the new entry overwrites the last slot instead of being added.
        /// With five entries, adding X replaces the entry at index 4.
        /// </summary>
        public void AddTherapyPlanEntry(TherapyPlanEntry aEntry)
        {
            if (PlanEntries.Count < MAX_ENTRY_COUNT)
            {
                PlanEntries.Add(aEntry);
            }
            else
            {
                PlanEntries[MAX_ENTRY_COUNT - 1] = aEntry;
            }
        }

        /// <summary>
        /// Highest Activity of this module on this day, or 0 if the module is absent.
        /// </summary>
        public float GetMaxActivity(HA_TrainModule module)
        {
            float result = 0f;
            foreach (var item in PlanEntries)
            {
                if (item.Module == module && (result < item.Activity))
                {
                    result = item.Activity;
                }
            }
            return result;
        }

        public bool NeedsSaving()
        {
            if (ListEntryWasDeleted)
            {
                return true;
            }
            foreach (var planEntry in PlanEntries)
            {
                if (planEntry.NeedsSaving())
                {
                    return true;
                }
            }
            return false;
        }

        public void MarkAsSaved()
        {
            foreach (var planEntry in PlanEntries)
            {
                planEntry.MarkAsSaved();
            }
            ListEntryWasDeleted = false;
        }

        /// <summary>
        /// Reuses the deletion flag, so MarkAsSaved clears it like any other change.
        /// </summary>
        public void MarkAsNeedsSaving()
        {
            ListEntryWasDeleted = true;
        }

        /// <summary>
        /// Reads the parallel arrays written by the exporter. The loop length comes from
        /// Activities. Entries with an unknown module are skipped, so loaded entry indices can
        /// shift compared with the JSON. The start and end time arrays are optional and default to
        /// MinValue.
        /// </summary>
        public TherapyPlanDayEntry(JsonData jsonDay, HA_Patient patient, Dictionary<string, HA_VISC_Param> preloadedScreeningParams)
        {
            theDay = DateTime.ParseExact((string)jsonDay["Date"], "yyyy-MM-dd", null);

            PlanEntries = new List<TherapyPlanEntry>();
            ListEntryWasDeleted = false;

            JsonData jsonActivities = jsonDay["Activities"];
            JsonData jsonModules = jsonDay["Modules"];
            JsonData jsonPauseAfterDurations = jsonDay["PauseAfterDurations"];
            JsonData jsonTrainDurations = jsonDay["TrainDurations"];
            JsonData jsonLevelChoices = jsonDay["LevelChoices"];
            JsonData jsonScreeningParamIDs = jsonDay["ScreeningParamIDs"];
            JsonData jsonTrainingStartTimes = null;
            JsonData jsonTrainingEndTimes = null;
            if (jsonDay.Keys.Contains("TrainingStartTimes"))
            {
                jsonTrainingStartTimes = jsonDay["TrainingStartTimes"];
            }
            if (jsonDay.Keys.Contains("TrainingEndTimes"))
            {
                jsonTrainingEndTimes = jsonDay["TrainingEndTimes"];
            }
            for (int i = 0; i < jsonActivities.Count; i++)
            {
                HA_TrainModule module = JSON.GetEnumVal(jsonModules, i, HA_TrainModule.Unknown);
                if (module == HA_TrainModule.Unknown)
                {
                    continue;
                }
                DateTime startTime = DateTime.MinValue;
                if (jsonTrainingStartTimes != null)
                {
                    startTime = JSON.GetDateTime((string)jsonTrainingStartTimes[i]);
                }
                DateTime endTime = DateTime.MinValue;
                if (jsonTrainingEndTimes != null)
                {
                    endTime = JSON.GetDateTime((string)jsonTrainingEndTimes[i]);
                }
                int trainDuration = (int)jsonTrainDurations[i];
                int levelChoice = (int)jsonLevelChoices[i];
                int pauseAfterDuration = (int)jsonPauseAfterDurations[i];
                float activity = JSON.GetFloat(jsonActivities, i);
                string tmpID = (string)jsonScreeningParamIDs[i];

                if (module == HA_TrainModule.LERN)
                {
                    DateTime lernStart = UserDataSaver.instance.choosenUser.patient.LastLERNStartup;
                    if (lernStart.Date == this.theDay.Date)
                    {
                        startTime = lernStart;
                        endTime = startTime.AddMinutes(trainDuration);
                    }
                }

                HA_VISC_Param screeningParam = null;
                if (module == HA_TrainModule.VISC)
                {
                    // A VISC entry with an empty ID gets a new parameter for the patient.
                    // Otherwise the ID is looked up in the preloaded dictionary, or used for a
                    // cloned parameter's ScreeningsToUse when there is no dictionary.
                    if (string.IsNullOrEmpty(tmpID))
                    {
                        screeningParam = new HA_VISC_Param(patient);
                    }
                    else
                    {
                        if (preloadedScreeningParams == null)
                        {
                            screeningParam = new HA_VISC_Param(patient);
                            screeningParam = screeningParam.CloneAndChangeScreeningsToUse(tmpID);
                        }
                        else
                        {
                            // The dictionary indexer throws if the ID is not present.
                            screeningParam = preloadedScreeningParams[tmpID];
                        }
                    }
                }

                PlanEntries.Add(new TherapyPlanEntry(module, trainDuration, levelChoice, screeningParam, pauseAfterDuration, activity, startTime, endTime));
            }
        }

        /// <summary>
        /// Both enumerators walk the internal list directly, so changing this day's entries during
        /// a foreach throws.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var entry in PlanEntries)
                yield return entry;
        }

        IEnumerator<TherapyPlanEntry> IEnumerable<TherapyPlanEntry>.GetEnumerator()
        {
            foreach (var entry in PlanEntries)
                yield return entry;
        }

        /// <summary>
        /// The flag is set before removal, so an index that is out of range still leaves the day
        /// flagged.
        /// </summary>
        public void RemoveAt(int index)
        {
            ListEntryWasDeleted = true;
            PlanEntries.RemoveAt(index);
        }

        public int Count { get { return PlanEntries.Count; } }
    }

}
