using System.Runtime.CompilerServices;

using UnityEngine;


/// <summary>
/// The VISE train's Container for VISE Results.
/// </summary>
public class HA_VISE_Result_Container : TrainingResultContainer<
    HA_VISE_Result, HA_VISE_Param, VISE_ResultConstructorArgs, VISE_ResultFactory,
    ObdaRo.VISE, int, ObdaRo.VISETrainNameReturner, int>
{
}
