/*
 * Names the VISE training for the generic train base and fetches what is needed to resume it. A
 * coroutine posts the patient request and reads GamePoints, Param and PuzzleLevelStars from the
 * JSON reply. It falls back to defaults for missing keys and reports the three values through a
 * named delegate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObdaRo {
	public class VISETrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// The argument is ignored, and VISE is the only name returned.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "VISE";
        }
    }
	public class VISE : AnyTrain<HA_VISE_Param, HA_VISE_Result, VISETrainNameReturner, int, int> {
		/// <summary>
		/// A named delegate used in place of System.Action, with the same three values in the same
		/// order.
		/// </summary>
		public delegate void GetTrainingContinueDataCallback(HA_VISE_Param param, int gamePoints, VISE_PuzzleLevelStars puzzleLevelStars);
		// Get GamePoints, Param, PuzzleLevelStars
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, GetTrainingContinueDataCallback callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVISETrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// A missing GamePoints key leaves the count at 0.
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VISE_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VISE_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VISE_Param(patient);
				}
				VISE_PuzzleLevelStars PuzzleLevelStars_Val;
				// Without PuzzleLevelStars, an empty VISE_PuzzleLevelStars is passed on.
				if( jsonData.Keys.Contains("PuzzleLevelStars") ){
					PuzzleLevelStars_Val = new VISE_PuzzleLevelStars(jsonData["PuzzleLevelStars"]);
				}else{
					PuzzleLevelStars_Val = new VISE_PuzzleLevelStars();
				}
				// Only successful replies reach here, because connection errors are ignored below.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
