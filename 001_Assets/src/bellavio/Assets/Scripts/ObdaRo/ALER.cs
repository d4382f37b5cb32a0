/*
 * Loads the saved state for continuing a patient's ALER training. A coroutine posts the patient to
 * the server's getALERTrainingContinueData endpoint and passes the parameters, game points and
 * finished level to the callback. ALERTrainNameReturner gives "ALER" whatever its argument.
 */
using System.Collections;

namespace ObdaRo {
	public class ALERTrainNameReturner : TrainApiNameReturner<int> {
		public string GetTrainAPIName(int ignored) {
			return "ALER";
		}
	}
	public class ALER : AnyTrain<HA_ALER_Param, HA_ALER_Result, ALERTrainNameReturner, int, int> {

		// Get GamePoints, Param, FinishedLevel
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_ALER_Param/*Param*/, int/*GamePoints*/, ALER_FinishedLevel/*FinishedLevel*/> callback) {
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getALERTrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// Missing keys give defaults: 0 points, a parameter set built from the patient
				// alone and an empty finished level. On a connection error the callback is not
				// called.
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_ALER_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_ALER_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_ALER_Param(patient);
				}
				ALER_FinishedLevel FinishedLevel_Val;
				if( jsonData.Keys.Contains("FinishedLevel") ){
					FinishedLevel_Val = new ALER_FinishedLevel(jsonData["FinishedLevel"]);
				}else{
					FinishedLevel_Val = new ALER_FinishedLevel();
				}
				callback(Param_Val, GamePoints_Val, FinishedLevel_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});
		}
	}
}
