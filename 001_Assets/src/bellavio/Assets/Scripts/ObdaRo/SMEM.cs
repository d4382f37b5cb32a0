/*
 * Fetches the saved state needed to resume a SMEM or CMEM training for one patient, as a
 * coroutine. It picks the endpoint from the train module and posts the patient request. It then
 * turns the JSON reply into a parameter object, a game-point count and a puzzle-level-star record,
 * and hands all three to the callback. A key missing from the reply falls back to a default built
 * from the patient or to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/*
 *         System.Action<HA_SMEM_Param, int, SMEM_PuzzleLevelStars>
        SMEM_CMEMTrainNameReturner
        GlobalConst.HA_TrainModule

*/
namespace ObdaRo {
	public class SMEM_CMEM : AnyTrain<HA_SMEM_Param, HA_SMEM_Result, SMEM_CMEMTrainNameReturner, SMEM_GameMode, SMEM_GameMode> {
		// Get GamePoints, Param, PuzzleLevelStars
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, GlobalConst.HA_TrainModule train, System.Action<HA_SMEM_Param/*Param*/, int/*GamePoints*/, SMEM_PuzzleLevelStars/*PuzzleLevelStars*/> callback) {
			// train : SMEM, CMEM
			string trainStr;
			// Only CMEM and SMEM are accepted, and any other module throws before a request is
			// sent. Because this is an iterator, the throw happens when the coroutine first runs,
			// not at the call.
			if (train == GlobalConst.HA_TrainModule.CMEM) {
				trainStr = "CMEM";
			} else if (train == GlobalConst.HA_TrainModule.SMEM) {
				trainStr = "SMEM";
			} else {
				throw new System.NotImplementedException();
			}

			// The module name is spliced into the path, so CMEM posts to
			// api/getCMEMTrainingContinueData.
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/get" + trainStr + "TrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_SMEM_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					// Both Param constructors take the game mode derived from the same train
					// module, so the mode matches the endpoint that was queried.
					Param_Val = new HA_SMEM_Param(jsonData["Param"], HA_SMEM_Param.TrainModule2SMEMGameMode(train), patient);
				}else{
					Param_Val = new HA_SMEM_Param(patient, HA_SMEM_Param.TrainModule2SMEMGameMode(train));
				}
				SMEM_PuzzleLevelStars PuzzleLevelStars_Val;
				if( jsonData.Keys.Contains("PuzzleLevelStars") ){
					PuzzleLevelStars_Val = new SMEM_PuzzleLevelStars(jsonData["PuzzleLevelStars"]);
				}else{
					PuzzleLevelStars_Val = new SMEM_PuzzleLevelStars();
				}
				// The connection-error handler below does nothing, so this callback runs only
				// after a successful reply.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});
		}
	}
}
