/*
 * Wraps the VISC screening web calls as coroutines: saving params and results, reading the session
 * overview, continue data and params, and fetching the report token. That token then unlocks the
 * result image and the PDF e-mail. Each call builds a private request helper, posts it, refreshes
 * login data from the reply and passes the parsed value to the callback. Unlike the training
 * modules, failures go to JSON.DefaultErrorHandler. The image and e-mail calls run the token
 * request first and feed its token into the second request.
 */
using System.Collections;
using UnityEngine;

namespace ObdaRo {
	public class VISC {
		public static int TotalTouchCount;

		/// <summary>
		/// Captures the login token and client version at construction, so their values are those
		/// current when the helper is built.
		/// </summary>
		private class SaveParamRequestHelper {
            public string LoginToken;
            public HA_VISC_Param Param;
			public string clientVer;
            public SaveParamRequestHelper(HA_VISC_Param _Param) {
                LoginToken = General.LoginToken;
                Param = _Param;
 				clientVer = ClientVer.v;
           }
        }

		private class SaveResultRequestHelper {
            public string LoginToken;
            public string PatientID;
			public HA_VISC_Result Result;
			public string clientVer;
            /// <summary>
            /// The patient ID is sent in its JSON form through ToJsonValue, alongside the result to
            /// save.
            /// </summary>
            public SaveResultRequestHelper(HA_Patient patient, HA_VISC_Result _Result) {
                LoginToken = General.LoginToken;
                PatientID = patient.patientID.ToJsonValue();
				Result = _Result;
				clientVer = ClientVer.v;
            }
        }

		/// <summary>
		/// The overview, continue-data and report-token calls all use this helper, which holds only
		/// the login token, patient ID and client version.
		/// </summary>
		private class GetVISCContinueDataRequestHelper {
            public string LoginToken;
			public string PatientID;
			public string clientVer;
			public GetVISCContinueDataRequestHelper(HA_Patient patient) {
                LoginToken = General.LoginToken;
				PatientID = patient.patientID.ToJsonValue();
				clientVer = ClientVer.v;
			}
		}

		/// <summary>
		/// Carries no login token. The report token from GetScreeningReportURL identifies the
		/// report, and the patient's speech setting supplies the language.
		/// </summary>
		private class GetVISCResultImgRequestHelper {
			public string Lang;
			public string ViscScreeningReportToken;
			public string clientVer;

            public GetVISCResultImgRequestHelper(HA_Patient patient, string _ViscScreeningReportToken) {
				Lang = patient.speech;
				ViscScreeningReportToken = _ViscScreeningReportToken;
				clientVer = ClientVer.v;
			}
        }


		/// <summary>
		/// Same fields as the image helper, plus the destination e-mail address.
		/// </summary>
		private class SendVISCResultPDFViaEMailRequestHelper {
            public string Lang;
			public string ViscScreeningReportToken;
			public string DstEMail;
			public string clientVer;
            public SendVISCResultPDFViaEMailRequestHelper(HA_Patient patient, string _ViscScreeningReportToken, string _DstEMail) {
                Lang = patient.speech;
                ViscScreeningReportToken = _ViscScreeningReportToken;
                DstEMail = _DstEMail;
				clientVer = ClientVer.v;
            }
        }

		/// <summary>
		/// Identifies the param set only by its ID; no patient ID is sent.
		/// </summary>
		private class GetParamRequestHelper {
            public string LoginToken;
            public string ParamID;
			public string clientVer;
            public GetParamRequestHelper(HA_DataID _PramID) {
                LoginToken = General.LoginToken;
                ParamID = _PramID.ToJsonValue();
				clientVer = ClientVer.v;
            }
		}
		// Save Param
		public static IEnumerator SaveParam(HA_VISC_Param param, System.Action<HA_DataID> callback) {

			// The reply must contain ParamID, which becomes the HA_DataID handed to the callback.
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/screening/saveVISCParam",
			new SaveParamRequestHelper(param),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				HA_DataID ParamID_Val = new HA_DataID(jsonData, "ParamID");
                callback(ParamID_Val);
			},
			JSON.DefaultErrorHandler);
		}

		// Save Result
		public static IEnumerator SaveResult(HA_VISC_Result resultToSave, HA_Patient patient, System.Action<HA_DataID> callback) {
			// The name of resultToSave.CurrentScreening is inserted between saveVISC and Result,
			// so each screening value posts to its own endpoint.
			string saveResultUrl = APIServerAddrs.UserDataServer() + "api/screening/saveVISC"+resultToSave.CurrentScreening.ToString()+"Result";

			yield return JSON.wwwJSONRequestJSONResponse(saveResultUrl,
			new SaveResultRequestHelper(patient, resultToSave),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				HA_DataID ResultID_Val = new HA_DataID(jsonData, "ResultID");
                callback(ResultID_Val);
			},
			JSON.DefaultErrorHandler);
		}

		// Get SessionsOverview
		public static IEnumerator GetSessionsOverview(HA_Patient patient, System.Action<VISC_AllSessionsOverview> callback) {

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/screening/getVISCSessionsOverview",
			new GetVISCContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// ClientMustSort, Results and NormNames are read without a key check, unlike the
				// training modules. The flag goes to the overview constructor together with both
				// lists.
				bool clientMustSort = (bool)jsonData["ClientMustSort"];
				VISC_AllSessionsOverview resultsOverview = new VISC_AllSessionsOverview(jsonData["Results"], jsonData["NormNames"], clientMustSort);
                callback(resultsOverview);
			},
			JSON.DefaultErrorHandler);
		}

		// Get Param
		public static IEnumerator GetScreeningContinueData(HA_Patient patient, System.Action<HA_VISC_Param> callback) {

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/screening/getVISCScreeningContinueData",
			new GetVISCContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// Param is read without a presence check; there is no patient-only default here.
				HA_VISC_Param Param_Val = new HA_VISC_Param(jsonData["Param"], patient);
                callback(Param_Val);
			},
			JSON.DefaultErrorHandler);
		}

		// Get ReportURL
		public static IEnumerator GetScreeningReportURL(HA_Patient patient, System.Action<string/*URL*/, string/*ViscScreeningReportToken*/> callback) {

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/screening/getVISCScreeningReportToken",
			new GetVISCContinueDataRequestHelper(patient),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				// Both the URL and the report token are returned, but the image and e-mail calls
				// use only the token.
				string url = (string)jsonData["URL"];
                string screeningReportToken = (string)jsonData["VISCScreeningReportToken"];
                callback(url, screeningReportToken);
			},
			JSON.DefaultErrorHandler);
		}

		// Get Report Img
		// 1. Get report token
		// 2. Get resultImg
		public static IEnumerator GetVISCResultImg(HA_Patient patient, System.Action<Texture> callback) {

			// srt is filled by the nested coroutine's callback. Yielding that IEnumerator makes
			// Unity finish the token request before the image helper is built. If the token call
			// fails, its callback never runs and srt keeps its initial value.
			string srt = string.Empty;
			yield return GetScreeningReportURL(patient, (unused, screeningReportToken)=>{
				srt = screeningReportToken;
            });

			// Posts with POST to the separate result-image server and passes the returned image to
			// the callback as a Texture.
			yield return JSON.wwwJSONRequestImageResponse(APIServerAddrs.VISCResultImageServer() + "api/visc/results_image",
			new GetVISCResultImgRequestHelper(patient, srt),
			callback,
			JSON.DefaultErrorHandler,
			"POST");
		}

		// for EMail
		public static IEnumerator SendVISCResultPDFViaEMail(HA_Patient patient, string dstEmail, System.Action callback) {

			// Same two-step order as GetVISCResultImg: the token must arrive before the e-mail
			// helper is constructed.
			string srt = string.Empty;
			yield return GetScreeningReportURL(patient, (unused, screeningReportToken)=>{
				srt = screeningReportToken;
            });

			// The reply carries no payload, so the argument-less callback only signals a
			// successful request.
			yield return JSON.wwwJSONRequestEmptyResponse(APIServerAddrs.VISCResultEMailServer() + "api/visc/send_results_email",
			new SendVISCResultPDFViaEMailRequestHelper(patient, srt, dstEmail),
			callback,
			JSON.DefaultErrorHandler);
		}

		// Get Param
		public static IEnumerator GetParam(HA_DataID pramID, HA_Patient patient, System.Action<HA_VISC_Param> callback) {

			// Looks a param set up by its ID. The patient is used only to construct HA_VISC_Param
			// and is not sent.
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/screening/getVISCParam",
			new GetParamRequestHelper(pramID),
			(jsonData)=>{
				General.UpdateLoginDataAfterAPICall(jsonData);
				HA_VISC_Param Param_Val = new HA_VISC_Param(jsonData["Param"], patient);
                callback(Param_Val);
			},
			JSON.DefaultErrorHandler);
		}


	}
}
