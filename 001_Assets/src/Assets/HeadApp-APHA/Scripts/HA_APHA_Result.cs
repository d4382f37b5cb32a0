/*
 * Records one APHA exercise run: its fixed position (module, module number, group, exercise) and
 * the counters the scene sets. Counters go through the base's Set, and NeedsSaving only allows a
 * changed result with at least one task. The static constructor registers the JSON writer. The
 * factory builds results from an APHA_ResultConstructorArgs bundle for the container.
 */
using System;
using LitJson;

// One APHA exercise run: which module/group/exercise, tasks done, last correctness.
public class HA_APHA_Result : TrainingResultBase<HA_APHA_Param, int>
{
    public int ResultModuleNo { get; private set; }
    public int ResultGroup { get; private set; }
    public int ResultExercise { get; private set; }
    public GlobalConst.HA_TrainModule ResultModule { get; private set; }
    int NumTasks;
    float correctPercent;

    public HA_APHA_Result(HA_Patient aPatient, HA_APHA_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, GlobalConst.HA_TrainModule module, int moduleNo, int group, int exercise)
        : base(aPatient, aParam, dayEntry, entry)
    {
        ResultModule = module;
        ResultModuleNo = moduleNo;
        ResultGroup = group;
        ResultExercise = exercise;
    }

    public int numTasks { get { return NumTasks; } set { Set(ref NumTasks, value); } }
    public float CorrectPercent { get { return correctPercent; } set { Set(ref correctPercent, value); } }
    /// <summary>
    /// Unlike the counters above, this writes the base's PauseDuration directly, without Set.
    /// </summary>
    public int pauseDuration { get { return PauseDuration; } set { PauseDuration = value; } }

    /// <summary>
    /// The reported level is the group; GetSessionLevel gives the position across groups.
    /// </summary>
    public override int GetLevel() { return ResultGroup; }
    public override float GetCorrectPercent() { return correctPercent; }
    /// <summary>
    /// A result without a task is never sent, however much else changed.
    /// </summary>
    public override bool NeedsSaving() { return DataSetChanged && NumTasks > 0; }
    public override int GetSessionLevel()
    {
        // Adds the exercise counts of all earlier groups to the exercise index. With groups 0 and
        // 1 holding 4 and 5 exercises, group 2, exercise 1 gives 4 + 5 + 1 = 10.
        int lvl = ResultExercise;
        for (int g = 0; g < ResultGroup; g++)
            lvl += APHAConst.NumExercisesInGroup(ResultModuleNo, g);
        return lvl;
    }

    static HA_APHA_Result()
    {
        RegisterJson<HA_APHA_Result>((r, w) =>
        {
            // The module is written as its enum name, next to its number under ModuleNo.
            w.WritePropertyName("Module"); w.Write(r.ResultModule.ToString());
            WriteInts(w, ("ModuleNo", r.ResultModuleNo), ("Group", r.ResultGroup), ("Exercise", r.ResultExercise),
                ("NumTasks", r.NumTasks));
            w.WritePropertyName("CorrectPercent"); w.Write(r.correctPercent);
        });
    }
}

/// <summary>
/// Bundles the position so the container can pass it to the factory as a single constructor
/// argument.
/// </summary>
public class APHA_ResultConstructorArgs
{
    public GlobalConst.HA_TrainModule Module { get; private set; }
    public int ModuleNo { get; private set; }
    public int Group { get; private set; }
    public int Exercise { get; private set; }

    public APHA_ResultConstructorArgs(GlobalConst.HA_TrainModule module, int moduleNo, int group, int exercise)
    {
        Module = module; ModuleNo = moduleNo; Group = group; Exercise = exercise;
    }
}

public class APHA_ResultFactory : TrainingResultFactory<HA_APHA_Result, HA_APHA_Param, APHA_ResultConstructorArgs, int>
{
    public HA_APHA_Result BuildResult(HA_Patient aPatient, HA_APHA_Param aParam, TherapyPlanData.TherapyPlanDayEntry dayEntry,
        TherapyPlanData.TherapyPlanEntry entry, APHA_ResultConstructorArgs a)
    {
        return new HA_APHA_Result(aPatient, aParam, dayEntry, entry, a.Module, a.ModuleNo, a.Group, a.Exercise);
    }
}

public class HA_APHA_Result_Container : TrainingResultContainer<HA_APHA_Result, HA_APHA_Param, APHA_ResultConstructorArgs, APHA_ResultFactory,
    ObdaRo.APHA, int, ObdaRo.APHATrainNameReturner, int>
{
}
