/*
 * Binds the VISA result, param, factory and argument types into one container type.
 */
using UnityEngine;

using LitJson;
using ObdaRo;

public class HA_VISA_Result_Container : TrainingResultContainer<HA_VISA_Result, HA_VISA_Param, VISA_ResultConstructorArgs, VISA_ResultFactory, VISA, int, VISATrainNameReturner, int>
{
}
