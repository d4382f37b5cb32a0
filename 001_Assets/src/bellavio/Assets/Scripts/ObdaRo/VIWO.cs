/*
 * Serves the five VIW0 to VIW4 training modules through one class. The name returner maps a train
 * module to its API name, and the continue-data coroutine uses that name to pick the endpoint. It
 * then builds Param, GamePoints and PuzzleLevelStars from the reply, with defaults for missing
 * keys. The module is also passed to Param so that the params match the endpoint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
    System.Action<HA_VIWO_Param, int, VIWO_PuzzleLevelStars>
    VIWOTrainNameReturner
    HA_VIWO_Param
    HA_VIWO_Result
    GlobalConst.HA_TrainModule
    GlobalConst.HA_TrainModule
*/
namespace ObdaRo {

	public class VIWOTrainNameReturner : TrainApiNameReturner<GlobalConst.HA_TrainModule> {
		/// <summary>
		/// The API names end in the digits zero to four, unlike the class name VIWO, which uses a
		/// letter O. Any other module throws, with the module's name in the message.
		/// </summary>
		public string GetTrainAPIName(GlobalConst.HA_TrainModule hint) {
			switch(hint) {
			case GlobalConst.HA_TrainModule.VIW0:	return "VIW0";
			case GlobalConst.HA_TrainModule.VIW1:	return "VIW1";
			case GlobalConst.HA_TrainModule.VIW2:	return "VIW2";
			case GlobalConst.HA_TrainModule.VIW3:	return "VIW3";
			case GlobalConst.HA_TrainModule.VIW4:	return "VIW4";


			default:
				throw new System.Exception(string.Format("unexpected param hint: {0}", hint.ToString()));
			}
        }
    }
	public class VIWO : AnyTrain<HA_VIWO_Param, HA_VIWO_Result, VIWOTrainNameReturner, GlobalConst.HA_TrainModule, GlobalConst.HA_TrainModule> {
		// Get GamePoints, Param, PuzzleLevelStars
		public static IEnumerator GetTrainingContinueData(GlobalConst.HA_TrainModule module, HA_Patient patient, System.Action<HA_VIWO_Param/*Param*/, int/*GamePoints*/ , VIWO_PuzzleLevelStars/*PuzzleLevelStars*/> callback) {
			// 現在表示しているトレーニングに問い合わせる(String名が微妙に異なっているので..)
			string moduleStr = new VIWOTrainNameReturner().GetTrainAPIName(module);
			// The name is resolved when the coroutine starts, so an unsupported module throws
			// before any request is made. VIW2, for example, posts to
			// api/getVIW2TrainingContinueData.
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/get"+moduleStr+"TrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VIWO_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					// Both constructors take the module, so the params belong to the same VIW
					// variant that was queried.
					Param_Val = new HA_VIWO_Param(jsonData["Param"], patient, module);
				}else{
					Param_Val = new HA_VIWO_Param(patient, module);
				}
				VIWO_PuzzleLevelStars PuzzleLevelStars_Val;
				if( jsonData.Keys.Contains("PuzzleLevelStars") ){
					PuzzleLevelStars_Val = new VIWO_PuzzleLevelStars(jsonData["PuzzleLevelStars"]);
				}else{
					PuzzleLevelStars_Val = new VIWO_PuzzleLevelStars();
				}
				// Connection errors are ignored below, so the callback runs only after a
				// successful reply.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});


		}
	}
}
