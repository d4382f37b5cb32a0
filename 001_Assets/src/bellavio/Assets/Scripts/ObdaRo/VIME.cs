/*
 * Names the VIME training for the generic train base and loads its resume data. A coroutine posts
 * the patient request and turns GamePoints, Param and LevelAvailable from the JSON reply into
 * three values for the callback. A default replaces each absent key: zero points, a patient-only
 * Param, or an empty level record.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    System.Action<HA_VIME_Param, int, VIME_LevelAvailable>
    VIME_LevelAvailable
    VIMETrainNameReturner
    HA_VIME_Param
    HA_VIME_Result
    int
    int



*/
namespace ObdaRo {
	public class VIMETrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// VIME has one API name, so the hint argument is ignored.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "VIME";
        }
    }
	public class VIME : AnyTrain<HA_VIME_Param, HA_VIME_Result, VIMETrainNameReturner, int, int> {
		// Get GamePoints, Param, PuzzleLevelStars(=LevelAvailable)
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VIME_Param/*Param*/, int/*GamePoints*/, VIME_LevelAvailable/*PuzzleLevelStars=LevelAvailable*/ > callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVIMETrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				// Login data is refreshed from the reply before its payload is read.
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VIME_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VIME_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VIME_Param(patient);
				}
				VIME_LevelAvailable PuzzleLevelStars_Val;
				// Unlike the star-based trainings, the third value is read from the LevelAvailable
				// key.
				if( jsonData.Keys.Contains("LevelAvailable") ){
					PuzzleLevelStars_Val = new VIME_LevelAvailable(jsonData["LevelAvailable"]);
				}else{
					PuzzleLevelStars_Val = new VIME_LevelAvailable();
				}
				// A connection error triggers the empty handler below, and then this callback
				// never runs.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
