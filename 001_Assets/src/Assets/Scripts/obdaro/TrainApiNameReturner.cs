namespace ObdaRo
{
    // Gives the name a module has in the server's URLs ("api/save" + name + "Param", ...).
    public interface TrainApiNameReturner<HintType>
    {
        string GetTrainAPIName(HintType hint);
    }

    // Body of every "api/get<X>TrainingContinueData" request.
    public class AnyTrainGetTrainingContinueDataRequestHelper
    {
        public string LoginToken;
        public string PatientID;
        public string clientVer;

        public AnyTrainGetTrainingContinueDataRequestHelper(HA_Patient patient)
        {
            LoginToken = General.LoginToken;
            PatientID = patient.patientID.ToJsonValue();
            clientVer = ClientVer.v;
        }
    }
}
