/*
 * Defines the MEMO scoring constants and task kinds, plus a per-task result record that tracks
 * solved and correct counts, points, and a start and end time. Every setter that actually changes
 * a value raises a dirty flag. NeedsSaving combines that flag with a non-zero task count, and
 * SetIDAfterSave clears it once the record is stored. Results are created through a factory from
 * an args object carrying the task kind and image container. They are serialized by an exporter
 * registered in the static constructor, and the container class takes all its behaviour from its
 * generic base.
 */
using System;

using UnityEngine;

using LitJson;

using ObdaRo;
using UnityEngine.Events;

using UnityEngine.UI;

public static class MEMOConst
{
  public const int NUM_RESULT_LEVELS = 7;
  public static int SLIDE_SEEN_POINTS = 2;
  public static int FIND_CORRECT_POINTS = 6;
  /// <summary>
  /// Static initializers run in declaration order, so each wrong-answer penalty is computed once as
  /// the negative half of the reward above it: -3 here, and -4, -6 and -5 for the others. Changing
  /// a reward at runtime does not update its penalty.
  /// </summary>
  public static int FIND_WRONG_POINTS = -FIND_CORRECT_POINTS / 2;

  public static int ASK_EASY_CORRECT_POINTS = 8;
  public static int ASK_EASY_WRONG_POINTS = -ASK_EASY_CORRECT_POINTS / 2;

  public static int ASK_HARD_CORRECT_POINTS = 12;
  public static int ASK_HARD_WRONG_POINTS = -ASK_HARD_CORRECT_POINTS / 2;

  public static int SORT_CORRECT_POINTS = 10;
  public static int SORT_WRONG_POINTS = -SORT_CORRECT_POINTS / 2;

  /// <summary>
  /// Indexes the six names by session level as returned by GetSessionLevel (0 for SlideShow up to 5
  /// for SlideSort), so the array order must match that switch. A level outside 0 to 5 throws.
  /// </summary>
  public static string LevelMarkerName(int sessionLevel) { return LEVEL_MARKER_NAMES[sessionLevel] + " Button"; }
  private static readonly string[] LEVEL_MARKER_NAMES = { "SlideSow", "FindImageByTitle", "FindTitleByImage", "AskEasyQuestions", "AskAllQuestions", "SlideSort" };
  /// <summary>
  /// Each member is a distinct single bit. GetLevel returns the raw value, so it gives 8 for
  /// UsageSlideSort, while GetSessionLevel gives 5.
  /// </summary>
  public enum ContainerUsageElement
  {
    UsageSlideShow = 1 << 0,
    UsageFindImageByTitle = 1 << 1,
    UsageFindTitleByImage = 1 << 2,
    UsageSlideSort = 1 << 3,
    UsageAskEasyQuestions = 1 << 4,
    UsageAskAllQuestions = 1 << 5,
  }
}

public class HA_MEMO_Result : TrainingResult<HA_MEMO_Param, int>
{
  private int numSolvedTasks;
  private int numCorrectSolvedTasks;

  /// <summary>
  /// Set by the constructor and by every effective change made through the property setters;
  /// cleared only by SetIDAfterSave. Writes to the public activity field do not set it.
  /// </summary>
  private bool DataSetChanged = false;

  private HA_DataID ResultID;
  private HA_DataID SessionID;
  private HA_DataID PatientID;
  private HA_MEMO_Param Param;

  private DateTime startDT;
  private DateTime endDT;

  private int gamePoints;
  public float activity;

  private TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry;
  private TherapyPlanData.TherapyPlanEntry therapyPlanEntry;


  public int NumSolvedTasks
  {
    get
    { return numSolvedTasks; }
    set
    {
      if (numSolvedTasks != value)
      {
        numSolvedTasks = value;
        DataSetChanged = true;
      }
    }
  }

  public int NumCorrectSolvedTasks
  {
    get
    { return numCorrectSolvedTasks; }
    set
    {
      if (numCorrectSolvedTasks != value)
      {
        numCorrectSolvedTasks = value;
        DataSetChanged = true;
      }
    }
  }

  public int NumErrors
  {
    get { return numSolvedTasks - numCorrectSolvedTasks; }
  }

  public MEMOConst.ContainerUsageElement TaskKind { get; private set; }

  public HA_DataID TaskID { get; private set; }
  public string TaskName { get; private set; }

  public void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID)
  {
    ResultID = newResultID;
    SessionID = sessionID;
    DataSetChanged = false;
  }

  public void SetSessionID(HA_DataID _sessionID)
  {
    if (SessionID != _sessionID)
    {
      SessionID = _sessionID;
      EndDT = DateTime.Now;
      DataSetChanged = true;
    }
  }

  public HA_DataID GetPatientID()
  {
    return PatientID;
  }

  public HA_MEMO_Param GetParam()
  {
    return Param;
  }

  public DateTime StartDT
  {
    get { return startDT; }
    set
    {
      if (startDT != value)
      {
        startDT = value;
        EndDT = DateTime.Now;
        DataSetChanged = true;
      }
    }
  }

  public DateTime GetStartDT()
  {
    return startDT;
  }

  public DateTime EndDT
  {
    get { return endDT; }
    set
    {
      // The end time only ever moves forward: an earlier or equal value is ignored and does not
      // mark the record changed. The StartDT setter and SetSessionID push it to the current time
      // as a side effect.
      if (endDT < value)
      {
        endDT = value;
        DataSetChanged = true;
      }
    }
  }

  public DateTime GetEndDT()
  {
    return endDT;
  }

  public int GamePoints
  {
    get { return gamePoints; }
    set
    {
      if (gamePoints != value)
      {
        gamePoints = value;
        DataSetChanged = true;
      }
    }
  }

  public int GetGamePoints()
  {
    return gamePoints;
  }

  public int GetLevel()
  {
    return (int)TaskKind;
  }

  public TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry()
  {
    return therapyPlanDayEntry;
  }

  public TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry()
  {
    return therapyPlanEntry;
  }

  static HA_MEMO_Result()
  {
    JsonMapper.RegisterExporter<HA_MEMO_Result>((HA_MEMO_Result res, JsonWriter writer) =>
    {
      writer.WriteObjectStart();
      writer.WritePropertyName("ResultID");
      writer.Write(res.ResultID.ToJsonValue());
      writer.WritePropertyName("SessionID");
      writer.Write(res.SessionID.ToJsonValue());
      writer.WritePropertyName("ParamID");
      // ParamID is taken from the attached param, so Param must be set for export. Dates use the
      // round-trip "o" format, and TaskKind is written by name, unlike HA_MEMO_Param, which writes
      // its usage as an int.
      writer.Write(res.Param.ParamID.ToJsonValue());
      writer.WritePropertyName("StartDT");
      writer.Write(res.startDT.ToString("o"));
      writer.WritePropertyName("EndDT");
      writer.Write(res.endDT.ToString("o"));
      writer.WritePropertyName("GamePoints");
      writer.Write(res.gamePoints);
      writer.WritePropertyName("Activity");
      writer.Write(res.activity);
      writer.WritePropertyName("NumSolvedTasks");
      writer.Write(res.numSolvedTasks);
      writer.WritePropertyName("NumCorrectSolvedTasks");
      writer.Write(res.numCorrectSolvedTasks);
      writer.WritePropertyName("TaskKind");
      writer.Write(res.TaskKind.ToString());
      writer.WritePropertyName("TaskID");
      writer.Write(res.TaskID.ToJsonValue());
      writer.WritePropertyName("TaskName");
      writer.Write(res.TaskName);

      writer.WriteObjectEnd();
    });
  }

  public HA_MEMO_Result(HA_Patient aPatient, HA_MEMO_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, MEMOConst.ContainerUsageElement aCurrentTaskKind, HA_DataID aImageContainerID, string aImageContainerName)
  {
    ResultID = new HA_DataID();
    SessionID = new HA_DataID();
    PatientID = aPatient.patientID;
    this.Param = aParam;
    // Both times start at DateTime.MinValue, so the first later value given to EndDT always takes
    // effect.
    startDT = DateTime.MinValue;
    endDT = DateTime.MinValue;
    gamePoints = 0;
    activity = 0f;

    TaskKind = aCurrentTaskKind;
    numSolvedTasks = 0;
    numCorrectSolvedTasks = 0;

    TaskID = aImageContainerID;
    TaskName = aImageContainerName;

    therapyPlanDayEntry = TherapyPlanDayEntry;
    therapyPlanEntry = TherapyPlanEntry;

    // The record is marked changed from creation, but NeedsSaving still reports false until at
    // least one task has been solved.
    DataSetChanged = true;
  }

  public float GetCorrectPercent()
  {
    if (numSolvedTasks == 0)
    {
      return 0;
    }

    // Multiplying by 100.0f first makes the division a float division. For example, 3 correct of 4
    // solved gives 75.
    return 100.0f * numCorrectSolvedTasks / numSolvedTasks;
  }

  public bool NeedsSaving()
  {
    return DataSetChanged && numSolvedTasks > 0;
  }

  public bool IsAssociatedWithPatient(HA_Patient patient)
  {
    return PatientID == patient.patientID;
  }

  public int GetSessionLevel()
  {
    switch (TaskKind)
    {
      case MEMOConst.ContainerUsageElement.UsageSlideShow: return 0;
      case MEMOConst.ContainerUsageElement.UsageFindImageByTitle: return 1;
      case MEMOConst.ContainerUsageElement.UsageFindTitleByImage: return 2;
      case MEMOConst.ContainerUsageElement.UsageAskEasyQuestions: return 3;
      case MEMOConst.ContainerUsageElement.UsageAskAllQuestions: return 4;
      case MEMOConst.ContainerUsageElement.UsageSlideSort: return 5;
      // Any TaskKind outside the six defined members, such as a combination of bits, throws here.
      default: throw new Exception();
    }
  }
}

public class MEMO_ResultConstructorArgs
{
  public MEMOConst.ContainerUsageElement CurrentTaskKind { get; private set; }
  public HA_DataID ImageContainerID { get; private set; }
  public string ImageContainerName { get; private set; }
  public MEMO_ResultConstructorArgs(MEMOConst.ContainerUsageElement aTaskKind, HA_DataID aImageContainerID, string aImageContainerName)
  {
    CurrentTaskKind = aTaskKind;
    ImageContainerID = aImageContainerID;
    ImageContainerName = aImageContainerName;
  }
}
public class MEMO_ResultFactory : TrainingResultFactory<HA_MEMO_Result, HA_MEMO_Param, MEMO_ResultConstructorArgs, int>
{
  public HA_MEMO_Result BuildResult(HA_Patient aPatient, HA_MEMO_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, MEMO_ResultConstructorArgs extraArgs)
  {
    // Only unpacks the args object into the result constructor.
    return new HA_MEMO_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentTaskKind, extraArgs.ImageContainerID, extraArgs.ImageContainerName);
  }
}
public class HA_MEMO_Result_Container : TrainingResultContainer<HA_MEMO_Result, HA_MEMO_Param, MEMO_ResultConstructorArgs, MEMO_ResultFactory, ObdaRo.MEMO, int, ObdaRo.MEMOTrainNameReturner, int>
{
}
