/*
 * Builds VISA params for a patient, either with defaults or parsed from JSON; both methods ignore
 * the int argument.
 */
using UnityEngine;

using LitJson;

using ObdaRo;

public class HA_VISA_Param_Factory : TrainingParamFactory<HA_VISA_Param, int>
{
	public HA_VISA_Param BuildForPatient(HA_Patient patient, int unused)
	{
		return new HA_VISA_Param(patient);
	}
	public HA_VISA_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json)
	{
		return new HA_VISA_Param(json, patient);
	}
}
