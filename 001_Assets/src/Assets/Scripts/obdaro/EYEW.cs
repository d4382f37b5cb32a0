/*
 * Fetches the state needed to resume EYEW training for a patient: the stored or default param and
 * the last game points. Saving and session history come from the AnyTrain base under the EYEW
 * name.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;


namespace ObdaRo
{
    public class EYEWTrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "EYEW";
        }
    }
    public class EYEW : AnyTrain<HA_EYEW_Param, HA_EYEW_Result, EYEWTrainNameReturner, int, int>
    {
        /// <summary>
        /// Sends the shared continue-data request. The connection-error handler is empty, so the
        /// callback is not called when the request fails.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_EYEW_Param, int> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getEYEWTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    // A reply without GamePoints leaves the score at zero, and a reply without
                    // Param gets a default built from the patient.
                    int lastGamePoints = 0;
                    if (jsonData.Keys.Contains("GamePoints"))
                    {
                        lastGamePoints = (int)jsonData["GamePoints"];
                    }

                    HA_EYEW_Param param;
                    if (jsonData.Keys.Contains("Param"))
                    {
                        param = new HA_EYEW_Param(jsonData["Param"], patient);
                    }
                    else
                    {
                        param = new HA_EYEW_Param(patient);
                    }

                    callback(param, lastGamePoints);
                },
                delegate (ConnectionError ignored) {
                });
        }
    }
}
