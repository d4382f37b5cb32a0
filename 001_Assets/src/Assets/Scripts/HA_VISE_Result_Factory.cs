using LitJson;

using UnityEngine;

/// <summary>
/// The concrete Factory for HA_VISE_Results.
/// </summary>
public class VISE_ResultFactory : TrainingResultFactory<
    HA_VISE_Result, HA_VISE_Param, VISE_ResultConstructorArgs, int>
{
    /// <summary>
    /// Concrete impl. Constructs a new Result populated with the constructorArgs.
    /// </summary>
    /// <param name="aPatient">aPatient</param>
    /// <param name="aParam">aParam</param>
    /// <param name="TherapyPlanDayEntry">TherapyPlanDayEntry</param>
    /// <param name="TherapyPlanEntry">TherapyPlanEntry</param>
    /// <param name="extraArgs">extraArgs</param>
    /// <returns></returns>
    public HA_VISE_Result BuildResult(HA_Patient aPatient, HA_VISE_Param aParam,
        TherapyPlanData.TherapyPlanDayEntry TherapyPlanDayEntry,
        TherapyPlanData.TherapyPlanEntry TherapyPlanEntry,
        VISE_ResultConstructorArgs extraArgs)
    {
        // TaskImg may be null. The star table is passed by reference, so the args and the result
        // share one object.
        return new HA_VISE_Result(aPatient, aParam, TherapyPlanDayEntry, TherapyPlanEntry,
            extraArgs.CurrentDifficulty, extraArgs.CurrentLevel, extraArgs.TaskImg,
            extraArgs.PuzzleLevelStars);
    }
}

/// <summary>
/// Argument container for HA_VISE_Result Constructors.
/// <para>
/// Concrete Result-Subclasses require more Constructor Arguments than the most general subclass
/// "TrainingResult".  Thus, to be aware of a general Result-Producer interface
/// (see TrainingResultFactory), certain general constructor-args (see BasicTrainingResultConstructorArgs)
/// have to be treated in a generic manner.
/// </para>
/// <para>
/// Additional constructor args for a concrete result subclass can be encapsulated as ConstructorArgs.  The
/// Result-Factories require to produce a Result from additional args, so the constructor has to be invoked.
/// Therefore the concrete factory which helds direct access to the result class can have
/// the additional knowledge about how to treat the combination of generic args and the contents of the args container.
/// </para>
/// </summary>
public class VISE_ResultConstructorArgs
{
    /// <summary>
    /// CurrentDifficulty
    /// </summary>
    public VISEConst.VISE_Difficulty CurrentDifficulty { get; private set; }

    /// <summary>
    /// CurrentLevel
    /// </summary>
    public int CurrentLevel { get; private set; }

    /// <summary>
    /// TaskImg
    /// </summary>
    public ObdaRo.IImgSet TaskImg { get; private set; }

    /// <summary>
    /// PuzzleLevelStars: 5x8 array
    /// </summary>
    public VISE_PuzzleLevelStars PuzzleLevelStars { get; private set; }

    /// <summary>
    /// Args container to create a result as basis for levels in training mode VISE (VISE-TRAIN-Mode).
    /// </summary>
    /// <param name="_CurrentDifficulty">_CurrentDifficulty</param>
    /// <param name="_CurrentLevel">_CurrentLevel</param>
    /// <param name="_TaskImg">_TaskImg</param>
    /// <param name="_PuzzleLevelStars">_PuzzleLevelStars</param>
    public VISE_ResultConstructorArgs(VISEConst.VISE_Difficulty _CurrentDifficulty, int _CurrentLevel,
        ObdaRo.IImgSet _TaskImg,
        VISE_PuzzleLevelStars _PuzzleLevelStars)
    {
        // Stores the values without checking them; CurrentLevel must be 0..7 for
        // HA_VISE_Result.GetCorrectPercent to work.
        this.CurrentDifficulty = _CurrentDifficulty;
        this.CurrentLevel = _CurrentLevel;
        this.TaskImg = _TaskImg;
        this.PuzzleLevelStars = _PuzzleLevelStars;
    }
}
