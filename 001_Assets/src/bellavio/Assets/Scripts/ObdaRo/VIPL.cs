/*
 * Names the VIPL training for the generic train base and retrieves the data needed to continue it.
 * A coroutine posts the patient request and reads GamePoints, Param and FinishedLevel from the
 * JSON reply. It uses defaults where a key is missing and passes the three values to the callback
 * in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    System.Action<HA_VIPL_Param, int, VIPL_FinishedLevel>
    VIPL_FinishedLevel
    VIPLTrainNameReturner
    HA_VIPL_Param
    HA_VIPL_Result
    int
    int
*/
namespace ObdaRo {
	public class VIPLTrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// The argument is unused, and the name is always VIPL.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "VIPL";
        }
    }
	public class VIPL : AnyTrain<HA_VIPL_Param, HA_VIPL_Result, VIPLTrainNameReturner, int, int> {
		// Get GamePoints, Param, PuzzleLevelStars(=FinishedLevel)
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VIPL_Param/*Param*/, int/*GamePoints*/, VIPL_FinishedLevel/*PuzzleLevelStars(=FinishedLevel)*/> callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVIPLTrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// GamePoints stays 0 when the reply lacks the key.
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VIPL_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VIPL_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VIPL_Param(patient);
				}
				VIPL_FinishedLevel PuzzleLevelStars_Val;
				// The third value is read from FinishedLevel; without it, an empty
				// VIPL_FinishedLevel is passed on.
				if( jsonData.Keys.Contains("FinishedLevel") ){
					PuzzleLevelStars_Val = new VIPL_FinishedLevel(jsonData["FinishedLevel"]);
				}else{
					PuzzleLevelStars_Val = new VIPL_FinishedLevel();
				}
				// Only successful replies get here, because connection errors are swallowed by the
				// handler below.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
