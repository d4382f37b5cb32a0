/*
 * Declares what every module result offers the generic result code: its therapy-plan entries, its
 * IDs after a save, its start time, level, correct percent, whether it still needs saving and
 * which patient it belongs to.
 */
using System;

// One result (one level run) of a module's training session.
public interface TrainingResult<ParamType, ExtraArgsType>
    where ParamType : TrainingParam<ExtraArgsType>
{
    TherapyPlanData.TherapyPlanDayEntry GetTherapyPlanDayEntry();
    TherapyPlanData.TherapyPlanEntry GetTherapyPlanEntry();
    /// <summary>
    /// Called once the server has stored the result and returned its ID and the session's ID.
    /// </summary>
    void SetIDAfterSave(HA_DataID newResultID, HA_DataID sessionID);
    void SetSessionID(HA_DataID sessionID);
    DateTime GetStartDT();
    int GetLevel();
    float GetCorrectPercent();
    bool NeedsSaving();
    bool IsAssociatedWithPatient(HA_Patient patient);
}

/// <summary>
/// Builds a module's result from patient, param, plan entries and module-specific constructor
/// arguments.
/// </summary>
public interface TrainingResultFactory<ResultType, ParamType, ConstructorExtraArgsType, ParamExtraArgsType>
    where ResultType : TrainingResult<ParamType, ParamExtraArgsType>
    where ParamType : TrainingParam<ParamExtraArgsType>
{
    ResultType BuildResult(HA_Patient aPatient, ParamType aParam, TherapyPlanData.TherapyPlanDayEntry therapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry therapyPlanEntry, ConstructorExtraArgsType extraArgs);
}
