/*
 * Builds VISA results for the generic result container, passing the level and level availability
 * bundled in VISA_ResultConstructorArgs as one extra-argument value.
 */
using LitJson;

using ObdaRo;

public class VISA_ResultConstructorArgs
{
    public int CurrentLevel { get; private set; }
    public VISA_LevelAvailable LevelAvailable { get; private set; }
    public VISA_ResultConstructorArgs(int _CurrentLevel, VISA_LevelAvailable _LevelAvailable)
    {
        CurrentLevel = _CurrentLevel;
        LevelAvailable = _LevelAvailable;
    }
}

public class VISA_ResultFactory : TrainingResultFactory<HA_VISA_Result, HA_VISA_Param, VISA_ResultConstructorArgs, int>
{
    public HA_VISA_Result BuildResult(HA_Patient aPatient, HA_VISA_Param aParam, TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry, TherapyPlanData.TherapyPlanEntry TherapyPlanEntry, VISA_ResultConstructorArgs extraArgs)
    {
        // The LevelAvailable object is passed on by reference, so the result and the args share
        // it.
        return new HA_VISA_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry, extraArgs.CurrentLevel, extraArgs.LevelAvailable);
    }
}
