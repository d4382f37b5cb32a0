using UnityEngine;

using LitJson;

using ObdaRo;

public class HA_VISA_Param_Container : TrainingParamContainer<HA_VISA_Param, HA_VISA_Param_Factory, int>
{
    /** For backwards compatibility, when this is called for getting the param for switching to training mode, use the unused params one */
    public HA_VISA_Param GetParamForPatient(HA_Patient patient)
    {
        // The int argument is ignored by this param type, so 0 serves for every call.
        var unused = 0;
        return GetParamForPatient(patient, unused);
    }
}
