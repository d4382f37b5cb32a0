/*
 * Names the VISP training for the generic train base and adds two coroutines. The first is an
 * online dictionary check: it posts a word list with the patient's language and returns one
 * validity flag per word. The second is the continue-data fetch, which reads GamePoints, Param and
 * LevelAvailable, using a default for each missing key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/*
        System.Action<bool[]>
        VISPTrainNameReturner
        HA_VISP_Param
        HA_VISP_Result
        int
        int
*/
namespace ObdaRo {
	public class VISPTrainNameReturner : TrainApiNameReturner<int> {
		public string GetTrainAPIName(int ignored) {
            return "VISP";
        }
    }
	public class VISP : AnyTrain<HA_VISP_Param, HA_VISP_Result, VISPTrainNameReturner, int, int> {
		/// <summary>
		/// Request body for the dictionary check. The language comes from the patient's speech
		/// setting, and the word list is copied to an array.
		/// </summary>
		private class OnlineDictionaryLookupRequestHelper {
			public string[] Words;
            public string Lang;
            public string LoginToken;
			public string clientVer;
            public OnlineDictionaryLookupRequestHelper(HA_Patient patientWithLang, List<string> _Words) {
                LoginToken = General.LoginToken;
				clientVer = ClientVer.v;
                Lang = patientWithLang.speech;
                Words = _Words.ToArray();
            }
        }
		// Get results[]
		public static IEnumerator OnlineDictionaryLookup(HA_Patient patientWithLang, List<string> words, System.Action<bool[]> callback) {
			// A null patient, a null list or an empty list throws a plain Exception. Because this
			// is an iterator, the throw fires when the coroutine starts, before any request.
			if ( patientWithLang == null || words == null || words.Count < 1 ) {
				throw new System.Exception();
			}

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/dictionaryLookupVISP",
			new OnlineDictionaryLookupRequestHelper(patientWithLang, words),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// The array is sized from the words sent, not from the reply, and each reply entry
				// fills the slot with the same index. With 3 words and a reply of 2 flags, the
				// third slot stays false. The reply must not hold more entries than the number of
				// words sent.
				bool[] words_are_valid_val = new bool[ words.Count ];

				LitJson.JsonData items = jsonData["WordsAreValid"]; // { true, true, false }
                for ( int i = 0 ; i < items.Count ; i ++) {
                    words_are_valid_val[i] = (bool)items[i];
                }
                callback(words_are_valid_val);
			},
			JSON.DefaultErrorHandler);
		}

		// Get GamePoints, Param, PuzzleLevelStars(=LevelAvailable)
		public static IEnumerator GetTrainingContinueData(HA_Patient patient, System.Action<HA_VISP_Param/*Param*/, int/*GamePoints*/, VISP_LevelAvailable/*PuzzleLevelStars(=LevelAvailable)*/> callback) {
			// トレーニングに問い合わせる

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getVISPTrainingContinueData",
			new AnyTrainGetTrainingContinueDataRequestHelper(patient),
			(jsonData)=>{
				// Login data is refreshed before any payload key is read.
				General.UpdateLoginDataAfterAPICall(jsonData);
				var GamePoints_Val = 0;
				if( jsonData.Keys.Contains("GamePoints") ){
					GamePoints_Val = (int)jsonData["GamePoints"];
				}
				HA_VISP_Param Param_Val;
				if( jsonData.Keys.Contains("Param") ){
					Param_Val = new HA_VISP_Param(jsonData["Param"], patient);
				}else{
					Param_Val = new HA_VISP_Param(patient);
				}
				VISP_LevelAvailable PuzzleLevelStars_Val;
				// The third value comes from LevelAvailable, not PuzzleLevelStars, and defaults to
				// an empty VISP_LevelAvailable.
				if( jsonData.Keys.Contains("LevelAvailable") ){
					PuzzleLevelStars_Val = new VISP_LevelAvailable(jsonData["LevelAvailable"]);
				}else{
					PuzzleLevelStars_Val = new VISP_LevelAvailable();
				}
				// Connection errors are swallowed by the handler below, so this callback runs only
				// on success.
				callback(Param_Val, GamePoints_Val, PuzzleLevelStars_Val);
			},
			(ConnectionError err)=>{
				// If there is an error... do nothing
			});
		}
	}
}
