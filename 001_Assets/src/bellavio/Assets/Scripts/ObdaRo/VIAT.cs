/*
 * Names the VIAT training for the generic train base and fetches what is needed to resume it. A
 * coroutine posts the patient request and reads GamePoints, Param and LevelAvailable from the JSON
 * reply. It replaces any missing key with a default and hands the three values to the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
        System.Action<HA_VIAT_Param, int, VIAT_LevelAvailable>
        VIAT_LevelAvailable
        VIATTrainNameReturner
        HA_VIAT_Param
        HA_VIAT_Result
        int
        int
*/
namespace ObdaRo {
	public class VIATTrainNameReturner : TrainApiNameReturner<int> {
		/// <summary>
		/// The argument is ignored because VIAT has a single API name.
		/// </summary>
		public string GetTrainAPIName(int ignored) {
            return "VIAT";
        }
    }
	public class VIAT : AnyTrain<HA_VIAT_Param, HA_VIAT_Result, VIATTrainNameReturner, int, int> {


		// Get GamePoints, Param, PuzzleLevelStars(=LevelAvailable)
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VIAT_Param/*Param*/, int/*GamePoints*/, VIAT_LevelAvailable/*PuzzleLevelStars(=LevelAvailable)*/> callback) {
			// 現在表示しているトレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVIATTrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				// A reply without GamePoints leaves the count at 0.
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VIAT_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VIAT_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VIAT_Param(patient);
				}
				VIAT_LevelAvailable PuzzleLevelStars_Val;
				// The third value comes from LevelAvailable rather than PuzzleLevelStars; without
				// that key, an empty VIAT_LevelAvailable is used.
				if( jsonData.Keys.Contains("LevelAvailable") ){
					PuzzleLevelStars_Val = new VIAT_LevelAvailable(jsonData["LevelAvailable"]);
				}else{
					PuzzleLevelStars_Val = new VIAT_LevelAvailable();
				}
				// Reached only on success, since the connection-error handler below does nothing.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
