/*
 * Fetches the state needed to resume ATFO training for a patient: the stored param, the last game
 * points and the per-level puzzle stars. Each of these falls back to a default when the reply
 * lacks it. Saving and session history come from the generic AnyTrain base, which uses the ATFO
 * name.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;


namespace ObdaRo
{
    public class ATFOTrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "ATFO";
        }
    }
    public class ATFO : AnyTrain<HA_ATFO_Param, HA_ATFO_Result, ATFOTrainNameReturner, int, int>
    {
        /// <summary>
        /// Uses the shared AnyTrainGetTrainingContinueDataRequestHelper instead of a local request
        /// type. The connection-error handler is empty, so the callback is not invoked on that
        /// path.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, Action<HA_ATFO_Param, int, ATFO_PuzzleLevelStars> callback)
        {
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getATFOTrainingContinueData",
                new AnyTrainGetTrainingContinueDataRequestHelper(patient),
                delegate (JsonData jsonData) {

                    General.UpdateLoginDataAfterAPICall(jsonData);

                    int lastGamePoints = 0;
                    if (jsonData.Keys.Contains("GamePoints"))
                    {
                        lastGamePoints = (int)jsonData["GamePoints"];
                    }

                    HA_ATFO_Param param;
                    if (jsonData.Keys.Contains("Param"))
                    {
                        param = new HA_ATFO_Param(jsonData["Param"], patient);
                    }
                    else
                    {
                        param = new HA_ATFO_Param(patient);
                    }

                    ATFO_PuzzleLevelStars puzzleLevelStars;
                    // A reply without PuzzleLevelStars yields a default-constructed star set, so
                    // the callback always receives an object.
                    if (jsonData.Keys.Contains("PuzzleLevelStars"))
                    {
                        puzzleLevelStars = new ATFO_PuzzleLevelStars(jsonData["PuzzleLevelStars"]);
                    }
                    else
                    {
                        puzzleLevelStars = new ATFO_PuzzleLevelStars();
                    }

                    callback(param, lastGamePoints, puzzleLevelStars);
                },
                delegate (ConnectionError ignored) {
                });
        }
    }
}
