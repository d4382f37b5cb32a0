/*
 * Fetches the data needed to continue a MEMO training session for a patient and turns it into an
 * HA_MEMO_Param and a game point count. MEMO plugs into AnyTrain through MEMOTrainNameReturner,
 * which returns the same name whatever its argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;


namespace ObdaRo
{
	public class MEMOTrainNameReturner: TrainApiNameReturner<int> {
		public string GetTrainAPIName (int ignored) {
			return "MEMO";
		}
	}

	public class MEMO: AnyTrain<HA_MEMO_Param, HA_MEMO_Result, MEMOTrainNameReturner, int, int> {

		/// <summary>
		/// POSTs the patient helper, then refreshes login data from the reply. GamePoints defaults
		/// to 0, and a default HA_MEMO_Param is built from the patient when Param is absent. The
		/// failure handler is empty, so callback never runs when the request fails.
		/// </summary>
		public static IEnumerator GetTrainingContinueData (
			HA_Patient patient,
			Action<HA_MEMO_Param, int> callback
		) {
			yield return JSON.wwwJSONRequestJSONResponse (
				url : APIServerAddrs.UserDataServer () + "api/getMEMOTrainingContinueData",

				postDataJSONObj : new AnyTrainGetTrainingContinueDataRequestHelper(patient) {

				},

				successCallback: (JsonData jsonData) => {
					General.UpdateLoginDataAfterAPICall (jsonData);

					// check GamePoints key
					int gamePoints = 0;
					if (jsonData.Keys.Contains ("GamePoints")) {
						gamePoints = (int)jsonData ["GamePoints"];
					}

					// check Param key
					HA_MEMO_Param memoParam = null;
					if (jsonData.Keys.Contains ("Param")) {
						memoParam = new HA_MEMO_Param (jsonData ["Param"], patient);
					} else { // no Param key
						memoParam = new HA_MEMO_Param (patient);
					}

					callback (memoParam, gamePoints);

				}, 
				failCallback : (ConnectionError ignored) => {
				}
			);
		}

	}
}
