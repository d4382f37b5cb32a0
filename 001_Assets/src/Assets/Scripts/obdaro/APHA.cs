/*
 * Network calls for the APHA training module: loading where a patient left off, paging through
 * past session summaries, and sending a problem report about a task. Each method is a coroutine.
 * It fills a small request object with the login token, client version and patient ID, posts it
 * through a JSON helper, and hands the parsed reply to the caller's callback. Replies from the
 * user-data server go through General.UpdateLoginDataAfterAPICall before anything else is read.
 * Saving params, sessions and results is inherited from the generic AnyTrain base.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;


namespace ObdaRo
{
    /// <summary>
    /// Supplies the fixed name segment that the AnyTrain base puts into its endpoint URLs; the int
    /// hint is ignored.
    /// </summary>
    public class APHATrainNameReturner : TrainApiNameReturner<int>
    {
        public string GetTrainAPIName(int ignored)
        {
            return "APHA";
        }
    }
    /// <summary>
    /// Binds the generic training API to the APHA param and result types, with plain ints as both
    /// the name hint and the extra param argument.
    /// </summary>
    public class APHA : AnyTrain<HA_APHA_Param, HA_APHA_Result, APHATrainNameReturner, int, int>
    {
        private class GetTrainingContinueDatRequestHelper
        {
            public string LoginToken;
            public string clientVer;
            public string PatientID;
            public string Module;
        }
        /// <summary>
        /// Loads the resume state for one module and passes on the param, the last game points, and
        /// the group and exercise indexes. The connection-error handler is empty, so a failed
        /// request reaches no callback from this method.
        /// </summary>
        public static IEnumerator GetTrainingContinueData(HA_Patient patient, GlobalConst.HA_TrainModule aModule, Action<HA_APHA_Param, int, int, int> callback)
        {
            var request_helper = new GetTrainingContinueDatRequestHelper();
            request_helper.LoginToken = General.LoginToken;
            request_helper.clientVer = ClientVer.v;
            request_helper.PatientID = patient.patientID.ToJsonValue();
            request_helper.Module = aModule.ToString();
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/getAPHATrainingContinueData",
                request_helper,
                delegate (JsonData jsonData) {

                    General.UpdateLoginDataAfterAPICall(jsonData);

                    // A reply without GamePoints leaves the score at zero.
                    int lastGamePoints = 0;
                    if (jsonData.Keys.Contains("GamePoints"))
                    {
                        lastGamePoints = (int)jsonData["GamePoints"];
                    }

                    HA_APHA_Param param;
                    // Without a stored Param, a default param is built from the patient alone.
                    if (jsonData.Keys.Contains("Param"))
                    {
                        param = new HA_APHA_Param(jsonData["Param"], patient);
                    }
                    else
                    {
                        param = new HA_APHA_Param(patient);
                    }

                    int group = 0;
                    int exercise = 0;
                    // Both reads share one try block. If reading Group fails, both values stay 0.
                    // If only Exercise fails, group keeps the value it read and exercise stays 0.
                    // In every case the failure is only logged and the callback still runs.
                    try
                    {
                        group = (int)jsonData["Group"];
                        exercise = (int)jsonData["Exercise"];
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.Log("old, incompatible APHA dataset found " + e.Message);
                    }
                    callback(param, lastGamePoints, group, exercise);
                },
                delegate (ConnectionError ignored) {
                });
        }
        private class GetSessionsOverviewRequestHelper
        {
            public string PatientID;
            public int NumSessions;
            public int SkipSessions;
            public string LoginToken;
            public string clientVer;
        }

        /// <summary>
        /// Chooses the endpoint name from the module. APH0 uses APHA, and APH1 to APH3 use their
        /// own enum names, so APH2 asks getAPH2SessionsOverview. Any other module gives an empty
        /// segment, which yields getSessionsOverview.
        /// </summary>
        public static IEnumerator GetSessionsOverview(HA_Patient patient, int NumSessions, int SkipSessions, GlobalConst.HA_TrainModule aModule, Action<int, List<Session_Result_Overview>> callback)
        {
            string train;
            switch (aModule)
            {
                case GlobalConst.HA_TrainModule.APH0:
                    train = "APHA";
                    break;
                case GlobalConst.HA_TrainModule.APH1:
                case GlobalConst.HA_TrainModule.APH2:
                case GlobalConst.HA_TrainModule.APH3:
                    train = aModule.ToString();
                    break;
                default:
                    train = string.Empty;
                    break;
            }

            var request_helper = new GetSessionsOverviewRequestHelper();
            request_helper.PatientID = patient.patientID.ToJsonValue();
            request_helper.NumSessions = NumSessions;
            request_helper.SkipSessions = SkipSessions;

            request_helper.LoginToken = General.LoginToken;
            request_helper.clientVer = ClientVer.v;

            var overview_url = "api/get" + train + "SessionsOverview";

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + overview_url,
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    List<Session_Result_Overview> sessions = new List<Session_Result_Overview>();
                    // The reply must contain Sessions, ClientMustSort and NumSessions, because
                    // they are indexed without a key check.
                    JsonData jsonSessions = jsonData["Sessions"];
                    for (int i = 0; i < jsonSessions.Count; i++)
                    {
                        sessions.Add(new Session_Result_Overview(jsonSessions[i], aModule));
                    }

                    // Sorting uses Session_Result_Overview's own ordering and happens only when
                    // the server sets the flag.
                    if ((bool)jsonData["ClientMustSort"])
                    {
                        sessions.Sort();
                    }

                    // The server's NumSessions is passed alongside this page of entries, so the
                    // caller can page further with SkipSessions.
                    callback((int)jsonData["NumSessions"], sessions);
                },
                JSON.DefaultErrorHandler);
        }
        private class ReportProblemInAPHATaskRequestHelper
        {
            public int errorKind;
            public int targetArea;
            public int exerciseNo;
            public string variantText;
            public string comment;
            public string user;
            public string auth;
            public string clientVer;
        }

        /// <summary>
        /// Posts a problem report for one exercise to the image server and expects a text reply,
        /// which is discarded. The target area goes out as its int value, and the reporting user is
        /// identified by the email address.
        /// </summary>
        public static IEnumerator ReportProblemInAPHATask(int errorKind, APHAConst.TargetArea currentArea, int currentExerciseNo, string variantText, string comment, HA_User user)
        {

            var request_helper = new ReportProblemInAPHATaskRequestHelper();
            request_helper.errorKind = errorKind;
            request_helper.targetArea = (int)currentArea;
            request_helper.exerciseNo = currentExerciseNo;
            request_helper.variantText = variantText;
            request_helper.comment = comment;
            request_helper.user = user.userEmail;
            request_helper.auth = ImgHelper.APHA_REPORT_PROBLEM_AUTH;
            request_helper.clientVer = ClientVer.v;

            yield return JSON.wwwJSONRequestTxtResponse(
                APIServerAddrs.ImageServer() + "api/reportProblemInAPHATask",
                request_helper,
                delegate (string result) {

                },
                JSON.DefaultErrorHandler, "POST", null);
        }

    }
}
