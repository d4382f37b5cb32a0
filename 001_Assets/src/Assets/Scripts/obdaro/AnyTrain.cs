/*
 * Generic client for the save and query endpoints that the training modules share. Each URL joins
 * a fixed verb, the name that a fresh TrainApiNameReturnerType returns for the given hint, and a
 * suffix. One subclass per training therefore gets saveXParam, startNewXSession, saveNewXResult,
 * getXSessionsOverview and markXParamAsActive. Every call is a coroutine that posts a private
 * request object carrying the login token and client version. It passes the reply to
 * General.UpdateLoginDataAfterAPICall, extracts IDs or flags, and calls back, while errors go to
 * JSON.DefaultErrorHandler. SaveNewSession sends a result together with its therapy plan
 * placement; SaveResult sends a result without it.
 */
using UnityEngine;
using UnityEngine.Networking;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;


namespace ObdaRo
{
    //TrainParamType: HA_APHA_Param, etc
    //TrainResultType: HA_APHA_Result, etc
    public abstract class AnyTrain<TrainParamType, TrainResultType, TrainApiNameReturnerType, TrainAPIApiNameHintType, ParamExtraArgsType>
    where TrainParamType : TrainingParam<ParamExtraArgsType>
    where TrainResultType : TrainingResult<TrainParamType, ParamExtraArgsType>
    where TrainApiNameReturnerType : TrainApiNameReturner<TrainAPIApiNameHintType>, new()
    {
        /// <summary>
        /// Posts the param and returns the ParamID that the server assigned, read from the reply.
        /// </summary>
        public IEnumerator SaveParam(TrainParamType param, TrainAPIApiNameHintType trainAPIApiNameHint, Action<HA_DataID> callback)
        {
            var request_helper = new SaveParamRequestHelper();
            request_helper.LoginToken = General.LoginToken;
            request_helper.Param = param;
            request_helper.clientVer = ClientVer.v;

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/save" + (new TrainApiNameReturnerType()).GetTrainAPIName(trainAPIApiNameHint) + "Param",
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var paramID = new HA_DataID(jsonData, "ParamID");

                    callback(paramID);
                },
                JSON.DefaultErrorHandler);
        }
        /// <summary>
        /// Finds the result's therapy plan entry within its day so the server knows which planned
        /// unit this session belongs to. For example, if the entry is the third unit enumerated in
        /// the day, OrderingInDay is 2 and that day's date is sent. If the day or the entry is
        /// missing, or the entry is not found, OrderingInDay stays -1 and the date stays
        /// DateTime.MinValue.
        /// </summary>
        public IEnumerator SaveNewSession(TrainResultType firstResultOfSession, int additionalSessionGamePoints, HA_Patient patient, TrainAPIApiNameHintType trainAPIApiNameHint, Action<HA_DataID, HA_DataID, bool> callback)
        {
            var therapyPlanDay = DateTime.MinValue;
            int therapyPlanOrderingInDay = -1;

            var therapyPlanEntryDay = firstResultOfSession.GetTherapyPlanDayEntry();
            var therapyPlanEntry = firstResultOfSession.GetTherapyPlanEntry();

            if ((therapyPlanEntryDay != null) && (therapyPlanEntry != null))
            {
                var i = 0;
                foreach (var curr_training_unit in therapyPlanEntryDay)
                {
                    // Matches by reference identity, so a separate entry object with equal
                    // contents does not count.
                    if (ReferenceEquals(curr_training_unit, therapyPlanEntry))
                    {
                        therapyPlanOrderingInDay = i;
                        break;
                    }
                    i++;
                }

                // The day is taken only when the entry was found, which keeps the date and the
                // ordering consistent with each other.
                if (therapyPlanOrderingInDay != -1)
                {
                    therapyPlanDay = therapyPlanEntryDay.TheDay;
                }
            }
            var request_helper = new SaveNewSessionRequestHelper(firstResultOfSession, additionalSessionGamePoints, patient, therapyPlanDay, therapyPlanOrderingInDay); ;
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/startNew" + (new TrainApiNameReturnerType()).GetTrainAPIName(trainAPIApiNameHint) + "Session",
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var sessionID = new HA_DataID(jsonData, "SessionID");
                    var resultID = new HA_DataID(jsonData, "ResultID");
                    // The reply must carry BadParallelSession as a boolean; the flag is handed to
                    // the caller unchanged.
                    var isBadParallelSession = (bool)jsonData["BadParallelSession"];
                    callback(sessionID, resultID, isBadParallelSession);

                },
                JSON.DefaultErrorHandler);
        }
        private class SaveParamRequestHelper
        {
            public string LoginToken;
            public TrainParamType Param;
            public string clientVer;
        }
        private class TherapyPlanCompletionRequestHelper
        {
            public string TherapyPlanDT;
            public int OrderingInDay;

            public TherapyPlanCompletionRequestHelper(DateTime _TherapyPlanDT, int _OrderingInDay)
            {
                // Only the date part is sent. When no plan entry matched, DateTime.MinValue is
                // still formatted and sent, together with ordering -1.
                this.TherapyPlanDT = _TherapyPlanDT.ToString("yyyy-MM-dd");
                this.OrderingInDay = _OrderingInDay;
            }
        }
        private class SaveNewSessionRequestHelper
        {
            public string LoginToken;
            public string PatientID;
            public TrainResultType Result;
            public int AdditionalSessionGamePoints;
            public TherapyPlanCompletionRequestHelper TherapyPlanCompletionInfos;
            public string clientVer;

            public SaveNewSessionRequestHelper(TrainResultType firstResultOfSession, int additionalSessionGamePoints, HA_Patient patient, DateTime therapyPlanDT, int therapyPlanOrderingInDay)
            {
                LoginToken = General.LoginToken;
                Result = firstResultOfSession;
                AdditionalSessionGamePoints = additionalSessionGamePoints;
                clientVer = ClientVer.v;
                PatientID = patient.patientID.ToJsonValue();
                TherapyPlanCompletionInfos = new TherapyPlanCompletionRequestHelper(therapyPlanDT, therapyPlanOrderingInDay);
            }
        }

        private class SaveResultRequestHelper
        {
            public string LoginToken;
            public string PatientID;
            public TrainResultType Result;
            public int AdditionalSessionGamePoints;
            public string clientVer;
        }

        /// <summary>
        /// Saves one more result without therapy plan information; AdditionalSessionGamePoints is
        /// always sent as zero here.
        /// </summary>
        public IEnumerator SaveResult(TrainResultType resultToSave, HA_Patient patient, TrainAPIApiNameHintType trainAPIApiNameHint, Action<HA_DataID, bool> callback)
        {
            var request_helper = new SaveResultRequestHelper();
            request_helper.LoginToken = General.LoginToken;
            request_helper.Result = resultToSave;
            request_helper.AdditionalSessionGamePoints = 0;
            request_helper.clientVer = ClientVer.v;
            request_helper.PatientID = patient.patientID.ToJsonValue();
            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/saveNew" + (new TrainApiNameReturnerType()).GetTrainAPIName(trainAPIApiNameHint) + "Result",
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    var resultID = new HA_DataID(jsonData, "ResultID");
                    var isBadParallelSession = (bool)jsonData["BadParallelSession"];
                    callback(resultID, isBadParallelSession);
                },
                JSON.DefaultErrorHandler);
        }

        private class GetSessionsOverviewRequestHelper
        {
            public string PatientID;
            public int NumSessions;
            public int SkipSessions;
            public string LoginToken;
            public string clientVer;

            public GetSessionsOverviewRequestHelper(HA_Patient patient, int _NumSessions, int _SkipSessions)
            {
                PatientID = patient.patientID.ToJsonValue();
                NumSessions = _NumSessions;
                SkipSessions = _SkipSessions;

                LoginToken = General.LoginToken;
                clientVer = ClientVer.v;
            }
        }
        /// <summary>
        /// Static, so it can be called without an instance. The endpoint name comes from the hint,
        /// and the train module is used only to tag each overview entry. The reply yields the
        /// server's session count plus the list, which is sorted only when ClientMustSort is set.
        /// </summary>
        public static IEnumerator GetSessionsOverview(HA_Patient patient, int NumSessions, int SkipSessions, GlobalConst.HA_TrainModule train, TrainAPIApiNameHintType trainAPIApiNameHint, Action<int, List<Session_Result_Overview>> callback)
        {
            var train_name = (new TrainApiNameReturnerType()).GetTrainAPIName(trainAPIApiNameHint);

            var request_helper = new GetSessionsOverviewRequestHelper(patient, NumSessions, SkipSessions);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/get" + train_name + "SessionsOverview",
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);

                    List<Session_Result_Overview> sessions = new List<Session_Result_Overview>();
                    JsonData jsonSessions = jsonData["Sessions"];
                    for (int i = 0; i < jsonSessions.Count; i++)
                    {
                        sessions.Add(new Session_Result_Overview(jsonSessions[i], train));
                    }

                    if ((bool)jsonData["ClientMustSort"])
                    {
                        sessions.Sort();
                    }

                    callback((int)jsonData["NumSessions"], sessions);
                },
                JSON.DefaultErrorHandler);
        }

        private class MarkParamAsActiveRequestHelpers
        {
            public string LoginToken;
            public string ParamID;
            public string PatientPatID;
            public string clientVer;

            /// <summary>
            /// The patient ID is taken from the user's linked patient, so patient.patient must be
            /// set.
            /// </summary>
            public MarkParamAsActiveRequestHelpers(HA_User patient, TrainParamType param)
            {
                clientVer = ClientVer.v;
                LoginToken = General.LoginToken;
                ParamID = param.GetID().ToJsonValue();
                PatientPatID = patient.patient.patientID.ToJsonValue();
            }
        }



        /// <summary>
        /// Tells the server which stored param is the active one; the callback receives no data.
        /// </summary>
        public IEnumerator MarkParamAsActive(HA_User patient, TrainParamType param, TrainAPIApiNameHintType trainAPIApiNameHint, Action callback)
        {

            var request_helper = new MarkParamAsActiveRequestHelpers(patient, param);

            yield return JSON.wwwJSONRequestJSONResponse(
                APIServerAddrs.UserDataServer() + "api/mark" + (new TrainApiNameReturnerType()).GetTrainAPIName(trainAPIApiNameHint) + "ParamAsActive",
                request_helper,
                delegate (JsonData jsonData) {
                    General.UpdateLoginDataAfterAPICall(jsonData);
                    callback();
                },
                JSON.DefaultErrorHandler);
        }

    }

}
