using LitJson;

// A module's training settings for one patient (and, for SMEM/VIWO, one game mode / module).
public interface TrainingParam<ExtraArgsType>
{
    HA_DataID GetID();
    bool NeedsSaving();
    void SetIDAfterSave(HA_DataID newID);
    bool IsAssociatedWithPatient(HA_Patient patient, ExtraArgsType extraArgs);
}

public interface TrainingParamFactory<ParamType, ExtraArgsType>
    where ParamType : TrainingParam<ExtraArgsType>
{
    ParamType BuildForPatient(HA_Patient patient, ExtraArgsType extraArgs);
    ParamType BuildForPatientFromJSON(HA_Patient patient, ExtraArgsType extraArgs, JsonData json);
}
