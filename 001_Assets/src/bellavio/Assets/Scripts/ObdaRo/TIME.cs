/*
 * Names the TIME training for the generic train base and fetches the data needed to resume it. A
 * coroutine posts the patient request and reads GamePoints, Param and PuzzleLevelStars from the
 * JSON reply. It substitutes defaults for any missing key and passes all three values to the
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    System.Action<HA_TIME_Param, int>
    int
    TIMETrainNameReturner
    HA_TIME_Result
    int
    HA_TIME_Param


*/
namespace ObdaRo {
	public class TIMETrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// The interface requires the argument, but TIME has one fixed API name, so the argument is
		/// ignored.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "TIME";
        }
    }
	public class TIME : AnyTrain<HA_TIME_Param, HA_TIME_Result, TIMETrainNameReturner, int, int> {


		// Get GamePoints, Param, PuzzleLevelStars
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_TIME_Param/*Param*/, int/*GamePoints*/, TIME_PuzzleLevelStars/*PuzzleLevelStars*/> callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getTIMETrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				// This runs first on every successful reply, before any payload key is read.
				General.UpdateLoginDataAfterAPICall(jsonData);
				// A missing key gives 0 points, a patient-only Param or empty stars, so a reply
				// holding only GamePoints still produces a full callback.
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_TIME_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_TIME_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_TIME_Param(patient);
				}
				TIME_PuzzleLevelStars PuzzleLevelStars_Val;
				if( jsonData.Keys.Contains("PuzzleLevelStars") ){
					PuzzleLevelStars_Val = new TIME_PuzzleLevelStars(jsonData["PuzzleLevelStars"]);
				}else{
					PuzzleLevelStars_Val = new TIME_PuzzleLevelStars();
				}
				// Connection errors are ignored below, so this is the only path that calls back.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
