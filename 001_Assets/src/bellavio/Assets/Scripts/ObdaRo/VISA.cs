/*
 * Names the VISA training for the generic train base and fetches its continue data. A coroutine
 * posts the patient request and reads GamePoints, Param and LevelAvailable from the JSON reply. It
 * substitutes a default for each absent key and gives the three values to the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
        System.Action<HA_VISA_Param, int, VISA_LevelAvailable>
        VISA_LevelAvailable
        VISATrainNameReturner
        HA_VISA_Param
        HA_VISA_Result
        int
        int
*/
namespace ObdaRo {
	public class VISATrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// The parameter is ignored, and the returned name is fixed.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "VISA";
        }
    }
	public class VISA : AnyTrain<HA_VISA_Param, HA_VISA_Result, VISATrainNameReturner, int, int> {


		// Get GamePoints, Param, PuzzleLevelStars(=LevelAvailable)
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VISA_Param/*Param*/, int/*GamePoints*/, VISA_LevelAvailable/*PuzzleLevelStars(=LevelAvailable)*/> callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVISATrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					// The cast assumes GamePoints holds an integer value; a missing key leaves 0.
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VISA_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VISA_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VISA_Param(patient);
				}
				VISA_LevelAvailable PuzzleLevelStars_Val;
				// The third value comes from LevelAvailable; when that key is absent, an empty
				// VISA_LevelAvailable is used.
				if( jsonData.Keys.Contains("LevelAvailable") ){
					PuzzleLevelStars_Val = new VISA_LevelAvailable(jsonData["LevelAvailable"]);
				}else{
					PuzzleLevelStars_Val = new VISA_LevelAvailable();
				}
				// The handler below ignores connection errors, so the callback fires only on
				// success.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
