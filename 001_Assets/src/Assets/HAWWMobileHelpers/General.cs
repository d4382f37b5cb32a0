/*
 * Wraps the app's account, patient, therapy-plan, highscore, update and media requests to a JSON
 * web API as Unity coroutines that report results through caller-supplied callbacks. The static
 * LoginToken is the shared session state: request helpers copy it into their POST bodies, and most
 * success handlers replace it with the token the server returns, so every call uses the newest
 * token. Login, self-training login and first-time registration each run in stages: a pre-request
 * returns a challenge and a pre-token, ProofOfWork solves the challenge, and an inner coroutine
 * started on the caller's MonoBehaviour finishes the flow. LogoutUser drops the token and tells
 * every live data saver to reset.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace ObdaRo
{
	/// <summary>
	/// Every endpoint method is an IEnumerator, so it only runs when started as a coroutine or
	/// yielded from another one. Results never come back as return values; they arrive through the
	/// callbacks.
	/// </summary>
	public static class General
	{
	/// <summary>
	/// Resets the session in one place. Each saver singleton is null-checked, so savers that were
	/// never created are skipped. The shared user and patient collections are emptied, not
	/// replaced.
	/// </summary>
	public static void LogoutUser()
	{
	    LoginToken = null;
	    if (UserDataSaver.instance != null) {
	        UserDataSaver.instance.choosenUser = null;
	        UserDataSaver.instance.loggedinUser = null;
	        UserDataSaver.instance.hA_User_Collection.Clear();
	        UserDataSaver.instance.hA_Patient_Collection.Clear();
	    }
	    if (ALERDataSaver.instance != null)
	        ALERDataSaver.instance.HandleLogout();
	    if (APHADataSaver.instance != null)
	        APHADataSaver.instance.HandleLogout();
	    if (ATFODataSaver.instance != null)
	        ATFODataSaver.instance.HandleLogout();
	    if (EYEWDataSaver.instance != null)
	        EYEWDataSaver.instance.HandleLogout();
	    if (MEMODataSaver.instance != null)
	        MEMODataSaver.instance.HandleLogout();
	    if (SMEMDataSaver.instance != null)
	        SMEMDataSaver.instance.HandleLogout();
	    if (TIMEDataSaver.instance != null)
	        TIMEDataSaver.instance.HandleLogout();
	    if (VISEDataSaver.instance != null)
	        VISEDataSaver.instance.HandleLogout();
	    if (VIATDataSaver.instance != null)
	        VIATDataSaver.instance.HandleLogout();
	    if (VIMEDataSaver.instance != null)
	        VIMEDataSaver.instance.HandleLogout();
	    if (VIPLDataSaver.instance != null)
	        VIPLDataSaver.instance.HandleLogout();
	    if (VISADataSaver.instance != null)
	        VISADataSaver.instance.HandleLogout();
	    if (VISCDataSaver.instance != null)
	        VISCDataSaver.instance.HandleLogout();
	    if (VISPDataSaver.instance != null)
	        VISPDataSaver.instance.HandleLogout();
	    if (VIWODataSaver.instance != null)
	        VIWODataSaver.instance.HandleLogout();
	}

	/// <summary>
	/// Serialized as the POST body; field names become the JSON keys the server reads, so renaming
	/// a field changes the request.
	/// </summary>
	private class PasswordResetRequestHelper
	{
		public string UserEmail;
		public string Lang;
		public string clientVer;
	}

	/// <summary>
	/// An empty or null email ends the coroutine at once and calls neither callback. A 404 from the
	/// server means the address is not registered; any other failure is only logged and no callback
	/// runs.
	/// </summary>
	public static IEnumerator SendPasswordResetEmail(string email, Action<bool, string, bool, string> callback, Action unknownEMailCallback)
	{
		if (String.IsNullOrEmpty(email))
			yield break;
		PasswordResetRequestHelper initialPost = new PasswordResetRequestHelper {
			clientVer = ClientVer.v,
			Lang = GlobalConst.GetSystemUnityLocale(),
			UserEmail = email,
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/sendPasswordResetToken",
			initialPost,
			//On Success:
			(jsonData) => {
				// The four callback values map in order to the DoDisplayCustomTxtMsg flag, the
				// custom text, the OpenBrowser flag and the URL, so the caller can show a message
				// or open the browser.
				callback((bool)jsonData["DoDisplayCustomTxtMsg"], (string)jsonData["CustomTxtMsg"],
						 (bool)jsonData["OpenBrowser"], (string)jsonData["URL"]);
			},
			//On Error:
			(err) => {
				if (err.failedReq.responseCode == 404) {
					unknownEMailCallback();
				}
				else {
					Debug.LogError("error: WWWW(/api/sendPasswordResetToken) failed");
				}	
			}
		);
	}

	private class GetTotalsReportUrlRequestHelper
	{
		public string PatientPatID;
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// A null patient ends the coroutine without calling back. On success the rotated login token
	/// is stored before the callback gets the report URI. On failure only the default handler runs.
	/// </summary>
	public static IEnumerator GetTotalsReportUrl(HA_Patient patient, Action<string> callback)
	{
		if (patient == null)
			yield break;
		GetTotalsReportUrlRequestHelper initialPost = new GetTotalsReportUrlRequestHelper {
			clientVer = ClientVer.v,
			LoginToken = General.LoginToken,
			PatientPatID = patient.patientID.ToJsonValue()
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/getTotalsReportToken",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				callback((string)jsonData["URI"]);
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	private class ResendEMailVerificationMsgRequestHelper
	{
		public string to;
		public string LoginToken;
		public string clientVer;
	}
	public static IEnumerator ResendEMailVerificationMsg(HA_User user, string newEMail)
	{
		if (user == null)
			yield break;
		// Falls back to the user's stored email when newEMail is null or empty, so passing ""
		// resends to the current address.
		ResendEMailVerificationMsgRequestHelper initialPost = new ResendEMailVerificationMsgRequestHelper {
			clientVer = ClientVer.v,
			LoginToken = General.LoginToken,
			to = newEMail != null && newEMail != "" ? newEMail : user.userEmail
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/sendEMailVerificationMsg",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	/// <summary>
	/// Carries only the session token; the server answers with a one-time upload token that
	/// authorizes the separate form upload.
	/// </summary>
	private class UploadClinicLogoRequestHelper
	{
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// Runs three steps in sequence: load the image locally, get an upload token, then post the
	/// encoded bytes as a multipart form. Any failed step logs and ends without calling back. On
	/// success the callback receives the filename the server stored and the texture that was
	/// loaded.
	/// </summary>
	public static IEnumerator UploadClinicLogo(string fileNameOrUrl, Action<string, Texture2D> callback)
	{
		if (!fileNameOrUrl.ToLower().StartsWith("file://") && !fileNameOrUrl.ToLower().StartsWith("blob:"))
			fileNameOrUrl = "file:///" + fileNameOrUrl;
		WWW localFileReader = new WWW(fileNameOrUrl);
		yield return localFileReader;

		byte[] imgfileData;
		string mimeType;
		// The format follows the extension, checked without regard to case. ".png" is re-encoded
		// as PNG; every other extension, including ".jpg" and ".gif", is re-encoded as JPEG from
		// the decoded texture.
		if (fileNameOrUrl.ToLower().EndsWith(".png")) {
			imgfileData = localFileReader.texture.EncodeToPNG();
			mimeType = "image/png";
		}
		else {
			//Enforce a Jpeg
			imgfileData = localFileReader.texture.EncodeToJPG();
			mimeType = "image/jpeg";
		}

		//1. Get an upload token
		UploadClinicLogoRequestHelper initialPost = new UploadClinicLogoRequestHelper {
			clientVer = ClientVer.v,
			LoginToken = General.LoginToken
		};
		// Captured by the success lambda. It stays null when the token request fails, and the
		// check below then ends the upload.
		string uploadToken = null;
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/getClinicLogoUploadToken",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				uploadToken = (string)jsonData["UploadToken"];
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
		if (string.IsNullOrEmpty(uploadToken)) {
			Debug.LogError("error: Aborting UploadClinicLogo due to invalid uploadToken");
			yield break;
		}

		//2. Upload the logo
		string uploadFilename = fileNameOrUrl;
		// The form carries the upload token and the image bytes together. The local path or URL is
		// sent as the uploaded filename.
		WWWForm form = new WWWForm();
		form.AddField("UploadToken", uploadToken);
		form.AddBinaryData("ClinicLogoFile", imgfileData, uploadFilename, mimeType);

		// The upload goes to the logo server, not to the user-data server used by the other
		// requests.
		WWW formSender = new WWW(APIServerAddrs.ClinicLogoServer() + "api/uploadClinicLogo", form);
		yield return formSender;
		if (!String.IsNullOrEmpty(formSender.error)) {
			Debug.LogError("error: Aborting UploadClinicLogo due to failed form upload");
			yield break;
		}
		// The reply is parsed here directly rather than through the shared JSON helper, so parse
		// errors are caught, logged and end the coroutine.
		JsonData resp = null;
		try {
			resp = JsonMapper.ToObject(formSender.text);
		} catch (System.Exception e) {
			Debug.LogError("error: DeJSON(UploadClinicLogo) failed: " + e.Message);
			yield break;
		}
		string clinicLogoImageFilename = (string)resp["Filename"];
		Texture2D uploadedImg = localFileReader.texture;
		callback(clinicLogoImageFilename, uploadedImg);
	}

	/// <summary>
	/// Set only by ReadHeadAppConfigFromServer when a preLogin, preCreateUser, preSelfTrainingLogin
	/// or readUser reply carries ClinicLogoBaseURL. It stays null until then.
	/// </summary>
	public static string TherapistLogoImageBaseURL { get; private set; }

	private class AssociateClientRequestHelper
	{
		public string TherapistID;
		public string ClientUserEmail;
		public string ClientShortUserID;
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// The client can be identified by email, by short user ID or by both. UserDataSaver must hold
	/// a logged-in user, because its userID goes in as the therapist. A 404 calls failCallback; any
	/// other error is only logged and neither callback runs.
	/// </summary>
	public static IEnumerator AssociateClientWithTherapist(string clientUserEmail, string clientUserShortID, Action<HA_DataID> successCallback, Action failCallback)
	{
		AssociateClientRequestHelper initialPost = new AssociateClientRequestHelper {
			LoginToken = General.LoginToken,
			TherapistID = UserDataSaver.instance.loggedinUser.userID.ToJsonValue(),
			ClientUserEmail = clientUserEmail,
			ClientShortUserID = clientUserShortID,
			clientVer = ClientVer.v
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/associateClientWithTherapist",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				// The new association is returned as the ClientUserID read from the reply.
				successCallback(new HA_DataID(jsonData, "ClientUserID"));
			},
			//On Error:
			(err) => {
				if (err.failedReq.responseCode == 404) {
					failCallback();
				}
				else {
					Debug.LogError("error: WWWW(/api/associateClientWithTherapist) failed");
				}	
			}
		);
	}

	/// <summary>
	/// The session token. It is set by a successful login, by UseLoginDataFromLastTime, and by
	/// every call to UpdateLoginDataAfterAPICall. It is cleared by LogoutUser and ForgetLoginToken.
	/// </summary>
	public static string LoginToken { get; private set; }
	/// <summary>
	/// Drops only the token; unlike LogoutUser it leaves the user data and the savers untouched.
	/// </summary>
	public static void ForgetLoginToken()
	{
		LoginToken = null;
	}
	/// <summary>
	/// Restores a token kept from an earlier session so that later requests can use it without a
	/// new login.
	/// </summary>
	public static void UseLoginDataFromLastTime(string _loginToken)
	{
		LoginToken = _loginToken;
	}
	/// <summary>
	/// Set from readUser replies that contain the key, otherwise left at its last value.
	/// </summary>
	public static string ServerTestingLabel { get; private set; }
	/// <summary>
	/// Called from success handlers to replace the token with the one in the reply. Callers assume
	/// the key is present; InnerSaveUser checks for it first because its reply may lack one.
	/// </summary>
	public static void UpdateLoginDataAfterAPICall(JsonData jsonData)
	{
		LoginToken = (string)jsonData["LoginToken"];
	}

	/// <summary>
	/// Each key is optional. A missing key keeps the earlier value of its target, so the settings
	/// from several replies build up over time. The grace and duration values are written into
	/// static HA_User fields that other code reads.
	/// </summary>
	private static void ReadHeadAppConfigFromServer(JsonData jsonData)
	{
		if (jsonData.Keys.Contains("ClinicLogoBaseURL"))
			TherapistLogoImageBaseURL = (string)jsonData["ClinicLogoBaseURL"];
		if (jsonData.Keys.Contains("GraceDaysWithoutEmailConfirm"))
			HA_User.GRACE_DAYS_WITHOUT_EMAIL_CONFIRM = JSON.GetInt(jsonData, "GraceDaysWithoutEmailConfirm");
		if (jsonData.Keys.Contains("GraceDaysWithoutLicense"))
			HA_User.GRACE_DAYS_WITHOUT_LICENSE = JSON.GetInt(jsonData, "GraceDaysWithoutLicense");
		if (jsonData.Keys.Contains("PatientOutOfTherapyDuration"))
			HA_User.PAT_OUT_OF_THERAPY_DURATION = JSON.GetInt(jsonData, "PatientOutOfTherapyDuration");
		if (jsonData.Keys.Contains("AllowTherapistInvite"))
			PatientEditSceneScript.allowTherapistInvite = (bool)jsonData["AllowTherapistInvite"];
	}

	private class DisassociateClientRequestHelper
	{
		public string TherapistID;
		public string ClientUserID;
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// Both IDs are sent: the client's and that of the logged-in therapist from UserDataSaver. The
	/// callback runs only on success.
	/// </summary>
	public static IEnumerator DisassociateClientFromTherapist(HA_User clientUser, Action callback)
	{
		DisassociateClientRequestHelper initialPost = new DisassociateClientRequestHelper {
			LoginToken = General.LoginToken,
			ClientUserID = clientUser.userID.ToJsonValue(),
			TherapistID = UserDataSaver.instance.loggedinUser.userID.ToJsonValue(),
			clientVer = ClientVer.v
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/disassociateClientFromTherapist",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				callback();
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	private class ConnectClientToTherapistRequestHelper
	{
		public string LoginToken;
		public string clientVer;
		public string ClientUserID;
		public string ConnectionKind;
		public string OtherTherapistEmail;

		/// <summary>
		/// Fills the whole body from the current session, so the token in use at construction time
		/// is the one sent.
		/// </summary>
		public ConnectClientToTherapistRequestHelper(HA_User clientUser, string otherTherapistEmail)
		{
			LoginToken = General.LoginToken;
			clientVer = ClientVer.v;
			ClientUserID = clientUser.userID.ToJsonValue();
			// Trimmed and lower-cased so that stray spaces or capital letters typed by the user
			// still match the stored address.
			OtherTherapistEmail = otherTherapistEmail.Trim().ToLower();
			ConnectionKind = "TherapistsAddsClientToOtherTherapist";
		}
	}

	private class ReadClientsOfLoggedInTherapistRequestHelper
	{
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// A 404 means no therapist has the given email and calls unknownOtherTherapistCallback. Every
	/// other failure calls otherErrCallback, so exactly one of the three callbacks runs.
	/// </summary>
	public static IEnumerator ConnectClientToTherapist(HA_User clientUser, string otherTherapistEmail, Action successCallback, Action unknownOtherTherapistCallback, Action otherErrCallback)
	{
		//POST /api/associateClientToTherapist
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/associateClientToTherapist",
			new ConnectClientToTherapistRequestHelper(clientUser, otherTherapistEmail),
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				successCallback();
			},
			//On Error:
			(httpError) => {
				if (httpError.failedReq.responseCode == 404) {
					unknownOtherTherapistCallback();
				} else {
					otherErrCallback();
				}
			}
		);
	}

	/// <summary>
	/// The callback's bool is true on failure. A failure still passes an empty list, not null, so
	/// callers can loop over the result without checking.
	/// </summary>
	public static IEnumerator ReadClientsOfLoggedInTherapist(Action<bool, List<HA_User>> callback)
	{
		ReadClientsOfLoggedInTherapistRequestHelper initialPost = new ReadClientsOfLoggedInTherapistRequestHelper {
			LoginToken = General.LoginToken,
			clientVer = ClientVer.v
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/readClientsOfLoggedInTherapist",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				List<HA_User> retList = new List<HA_User>();
				JsonData resList = jsonData["List"];
				// Each item pairs a User and a Patient object. The user is built as a patient
				// kind, and the two are cross-linked by loading each with a reference to the
				// other.
				for (int i = 0; i < resList.Count; i++) {
					HA_User u = new HA_User(HA_UserKind.ukPatient);
					HA_Patient p = new HA_Patient();
					JsonData resItem = resList[i];
					u.LoadFromJSON(resItem["User"], p, false);
					p.LoadFromJSON(resItem["Patient"], u);
					retList.Add(u);
				}
				callback(false, retList);
			},
			//On Error:
			(ignored) => {
				Debug.LogError("error: WWWW(/api/readClientsOfLoggedInTherapist) failed");
				callback(true, new List<HA_User>());
			}
		);
	}

	/// <summary>
	/// Second-stage login body. It sends the pre-login token and the solved challenge instead of
	/// the credentials, which went only to preLogin.
	/// </summary>
	private class LoginUserRequestHelper
	{
		public string clientVer;
		public string Lang;
		public string PreLoginToken;
		public ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp;
		public int StrFieldFormat;
        public int PasswordFormat;
	}
	private class PreLoginRequestHelper
	{
		public string UserEmail;
		public string UserPass;
		public string UserPassSASL;
		public string clientVer;
		public string Lang;
	}

	/// <summary>
	/// Runs after the proof-of-work is solved. It exchanges the pre-login token for a session token
	/// and then loads the user. All paths end with exactly one callback: an HTTP error reports 404
	/// as UnknownEMail, 403 as WrongPassword and other codes as OtherConnectionProblem, and the
	/// callbackDone flag stops the later check from reporting a second time.
	/// </summary>
	private static IEnumerator InnerLoginUser(ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp,
	                                          bool wasSelfTrainingLogin,
	                                          string PreLoginToken,
	                                          Action<LoginResult> callback)
	{
			string _loginToken = null;
			string userID = null;
			string displayMsgTxt = null;
			string urlToOpen = null;
			bool callbackDone = false;
			LoginUserRequestHelper initialPost = new LoginUserRequestHelper {
				clientVer = ClientVer.v,
				Lang = GlobalConst.GetSystemUnityLocale(),
				StrFieldFormat = 0,
				PasswordFormat = 0,
				PreLoginToken = PreLoginToken,
				PreLoginChallengeResp = PreLoginChallengeResp
			};
			yield return JSON.wwwJSONRequestJSONResponse(
				APIServerAddrs.UserDataServer() + "api/loginUser",
				initialPost,
				//On Success:
				(jsonData) => {
					_loginToken = (string)jsonData["LoginToken"];
					userID = (string)jsonData["UserID"];
					// The server can answer with success status but LoginOK false. Clearing both
					// values sends that case into the failure branch below, while the display
					// message and URL are still passed on.
					if (jsonData.Keys.Contains("LoginOK") && (bool)jsonData["LoginOK"] == false) {
						_loginToken = userID = null;
					}
					if (jsonData.Keys.Contains("DisplayMsgTxt"))
						displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
					if (jsonData.Keys.Contains("URLToOpen"))
						urlToOpen = (string)jsonData["URLToOpen"];
				},
				//On Error:
				(err) => {
					long statusCode = err.failedReq.responseCode;
					Debug.Log("error: WWWW(/api/loginUser) failed");
					if (statusCode == 404)
						callback(new LoginResult(LoginResultStatus.UnknownEMail, null, "", null, null));
					else if (statusCode == 403)
						callback(new LoginResult(LoginResultStatus.WrongPassword, null, "", null, null));
					else
						callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null));
					callbackDone = true;
					return;
				}
			);
			// Reached after both success and error. Any missing token or user ID resets the
			// session through LogoutUser so no partial login is left behind.
			if (string.IsNullOrEmpty(_loginToken) || string.IsNullOrEmpty(userID)) {
				LogoutUser();
				Debug.Log("error: DeJSON(/api/loginUser) failed");
				if (!callbackDone)
					callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, displayMsgTxt, urlToOpen));
				yield break;
			}
			// The token must be stored before ReadUserByserID, because that request builds its
			// body from General.LoginToken.
			LoginToken = _loginToken;
			HA_User u = null;
			// The error callback is empty on purpose: a failed read leaves u null, and the check
			// below turns that into OtherConnectionProblem.
			yield return ReadUserByserID(userID, wasSelfTrainingLogin, (uu, pp) => { u = uu; }, () => { } );
			if (u == null) {
				LogoutUser();
				callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, null, null));
				yield break;
			}
			callback(new LoginResult(LoginResultStatus.Success, u, null, displayMsgTxt, urlToOpen));
	}

		/// <summary>
		/// Stage one of login: hashes the password, posts to preLogin, then chains SolveChallenge
		/// and InnerLoginUser on coroutineStarter. This coroutine ends before the login finishes,
		/// so callers must rely on the callback alone and keep coroutineStarter alive until it
		/// fires.
		/// </summary>
		public static IEnumerator LoginUser(string userEMail, string plainTextUserPass, MonoBehaviour coroutineStarter, Action<LoginResult> callback)
		{
			string _UserPassSASL;
			string _UserPass;
			// Produces two derived forms of the password from email and plaintext, and only these
			// are sent; the plaintext never goes into a request body.
			HA_User.PasswordHash(userEMail, plainTextUserPass, out _UserPass, out _UserPassSASL);
			PreLoginRequestHelper initialPost = new PreLoginRequestHelper {
				UserEmail = userEMail,
				UserPass = _UserPass,
				UserPassSASL = _UserPassSASL,
				clientVer = ClientVer.v,
				Lang = GlobalConst.GetSystemUnityLocale()
			};
			yield return JSON.wwwJSONRequestJSONResponse(
				APIServerAddrs.UserDataServer() + "api/preLogin",
				initialPost,
				//On Success:
				(jsonData) => {
					ReadHeadAppConfigFromServer(jsonData);
					// Both nested coroutines are started rather than yielded, because a lambda
					// cannot yield. The challenge and PreLoginToken come from the same reply, so
					// they stay paired.
					coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"], (preLoginChallengeResp) => {
						coroutineStarter.StartCoroutine(InnerLoginUser(preLoginChallengeResp, false, (string)jsonData["PreLoginToken"], callback));
					}));
				},
				//On Error:
				(ignored) => {
					Debug.LogError("error: WWWW(/api/preLogin) failed");
					callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null));
				}
			);
		}

	private class PreSelfTrainingLoginRequestHelper
	{
		public string clientVer;
		public string Lang;
		public string SelfTrainingLoginID;
		public string SelfTrainingTherapistToken;
	}

	private class SelfTrainingLoginRequestHelper
	{
		public string clientVer;
		public string Lang;
		public string PreLoginToken;
		public ProofOfWork.ProofOfWorkResponseHelper PreLoginChallengeResp;
	}
		
	private class ReadPatientRequestHelper
	{
		public string LoginToken;
		public string PatientID;
		public string clientVer;

		public ReadPatientRequestHelper(HA_Patient patient)
		{
			LoginToken = General.LoginToken;
			clientVer = ClientVer.v;
			PatientID = patient.patientID.ToJsonValue();
		}
		public ReadPatientRequestHelper(string _PatientID)
		{
			LoginToken = General.LoginToken;
			clientVer = ClientVer.v;
			PatientID = _PatientID;
		}
	}

	private class ReadUserByLoginTokenRequestHelper
	{
		public string LoginToken;
		public string clientVer;
	}
	private class ReadUserByserIDRequestHelper
	{
		public string LoginToken;
		public string UserID;
		public string clientVer;
	}

	/// <summary>
	/// Shared core of both user reads. It posts readUser with whichever body the caller built, then
	/// loads the user's patient record with a second request if one is linked. errCallback runs if
	/// either needed request yields nothing; otherwise the callback gets the built user, its
	/// patient or null, and any server message or URL.
	/// </summary>
	private static IEnumerator InternalReadUser(object initialPostData, bool wasSelfTrainingLogin, Action<ReadUserSuccessResult> callback, Action errCallback)
	{
		JsonData userJSON = null;
		string displayMsgTxt = null;
		string urlToOpen = null;
		// On success this also stores the rotated token, merges the server config and records
		// ServerTestingLabel when it is present.
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/readUser",
			initialPostData,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				General.ReadHeadAppConfigFromServer(jsonData);
				userJSON = jsonData["User"];
				if (jsonData.Keys.Contains("DisplayMsgTxt"))
					displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
				if (jsonData.Keys.Contains("URLToOpen"))
					urlToOpen = (string)jsonData["URLToOpen"];
                if (jsonData.Keys.Contains("ServerTestingLabel"))
                    General.ServerTestingLabel = (string)jsonData["ServerTestingLabel"];
			},
			//On Error:
			(err) => { JSON.DefaultErrorHandler(err); }
		);
		if (userJSON == null) {
			errCallback();
			yield break;
		}
		// A user without a patient has an empty or null PatientID. The second request is then
		// skipped, and the patient in the result is null.
		string patID = (string)userJSON["PatientID"];
		JsonData patJSON = null;
		if (patID != null && patID != "") {
			yield return JSON.wwwJSONRequestJSONResponse(
				APIServerAddrs.UserDataServer() + "api/readPatient",
				new ReadPatientRequestHelper(patID),
				//On Success:
				(jsonData) => {
					General.UpdateLoginDataAfterAPICall(jsonData);
					patJSON = jsonData["Patient"];
				},
				//On Error:
				(err) => { JSON.DefaultErrorHandler(err); }
			);
		}
		// Fails only when a patient was expected but could not be read, so a user with no patient
		// is not an error.
		if ((patID != null && patID != "") && patJSON == null) {
			errCallback();
			yield break;
		}
		// UserKind arrives as the enum member's name and is parsed by name, so the server must
		// send a name that HA_UserKind defines.
		HA_User u = new HA_User((HA_UserKind)Enum.Parse(typeof(HA_UserKind), (string)userJSON["UserKind"]));
		HA_Patient p = (patJSON != null) ? new HA_Patient() : null;
		u.LoadFromJSON(userJSON, p, wasSelfTrainingLogin);
		if (p != null)
			p.LoadFromJSON(patJSON, u);
		callback(new ReadUserSuccessResult(u, p, displayMsgTxt, urlToOpen));
	}

	/// <summary>
	/// Uses the given token rather than General.LoginToken, so a saved session can be checked
	/// before it is made current.
	/// </summary>
	public static IEnumerator ReadUserByLoginToken(string loginToken, Action<ReadUserSuccessResult> callback, Action errCallback)
	{
		ReadUserByLoginTokenRequestHelper initialPost = new ReadUserByLoginTokenRequestHelper {
			LoginToken = loginToken,
			clientVer = ClientVer.v
		};
		yield return InternalReadUser(initialPost, false, callback, errCallback);
	}

	/// <summary>
	/// Adapts InternalReadUser to a two-value callback and drops the message and URL.
	/// wasSelfTrainingLogin is passed through to HA_User.LoadFromJSON.
	/// </summary>
	public static IEnumerator ReadUserByserID(string userID, bool wasSelfTrainingLogin, Action<HA_User, HA_Patient> callback, Action errCallback)
	{
		ReadUserByserIDRequestHelper initialPost = new ReadUserByserIDRequestHelper {
			LoginToken = General.LoginToken,
			UserID = userID,
			clientVer = ClientVer.v
		};
		yield return InternalReadUser(initialPost, wasSelfTrainingLogin,
		                              (res) => { callback(res.user, res.pat); },
		                              errCallback);
	}

	private class SaveUserRequestHelper
	{
		public HA_User User;
		public HA_Patient Patient;
		public string clientVer;
		public string TherapistID;
		public string PreCreateUserToken;
		public ProofOfWork.ProofOfWorkResponseHelper PreCreateUserChallengeResp;
		public string LoginToken;
		public string LastSaveDate;
	}

	private class PreCreateReqHelper
	{
		public string UserEmail;
		public int ChallengeIdx;
		public string clientVer;
	}

	/// <summary>
	/// Performs the upsert once any pre-create step is done. The endpoint depends on whether the
	/// user has a patient record. A 409 reply calls emailAlreadyInUseCallback; other errors are
	/// only logged, and in that case successCallback does not run.
	/// </summary>
	private static IEnumerator InnerSaveUser(HA_User user, HA_User therapist, string PreCreateUserToken, ProofOfWork.ProofOfWorkResponseHelper PreCreateUserChallengeResp,
	                                         string LastSaveDate, bool applyLicenseCode, Action<SaveUserSuccessResult> successCallback, Action emailAlreadyInUseCallback)
	{
		SaveUserRequestHelper initialPost = new SaveUserRequestHelper {
			User = user,
			Patient = user.patient,
			clientVer = ClientVer.v
		};
		// An unset userID means the record does not exist on the server yet, so the upsert creates
		// it.
		bool isRegister = user.userID.IsUnset();
		bool hasTherapist = therapist != null;
		// A therapist is linked only when a new user is registered without an existing patient
		// record, so later saves never re-link the therapist.
		if (isRegister && (user.patient == null || user.patient.patientID.IsUnset()) && hasTherapist)
			initialPost.TherapistID = therapist.userID.ToJsonValue();
		initialPost.LoginToken = General.LoginToken;
		initialPost.PreCreateUserToken = PreCreateUserToken;
		initialPost.PreCreateUserChallengeResp = PreCreateUserChallengeResp;
		initialPost.LastSaveDate = LastSaveDate;
		string apiCall;
		if (user.patient == null) {
			apiCall = "api/upsertUser";
		} else {
			apiCall = "api/upsertUserAndPatient";
		}
		SaveUserSuccessResult successResult = null;
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + apiCall,
			initialPost,
			//On Success:
			(jsonData) => {
				// The token is updated only when the reply carries one, because a pre-created
				// registration may get its reply before any session exists.
				if (jsonData.Keys.Contains("LoginToken") && jsonData["LoginToken"] != null)
					General.UpdateLoginDataAfterAPICall(jsonData);
				HA_DataID retUserID = new HA_DataID(jsonData, "UserID");
				// A reply without PatientID yields an empty HA_DataID, as it does for a user-only
				// upsert.
				HA_DataID retPatID = (jsonData.Keys.Contains("PatientID")) ?
					new HA_DataID(jsonData, "PatientID") :
					new HA_DataID();
				string displayMsgTxt = (jsonData.Keys.Contains("DisplayMsgTxt")) ? (string)jsonData["DisplayMsgTxt"] : "";
				string urlToOpen = (jsonData.Keys.Contains("URLToOpen")) ? (string)jsonData["URLToOpen"] : "";
				successResult = new SaveUserSuccessResult(retUserID, retPatID, displayMsgTxt, urlToOpen);
			},
			//On Error:
			(err) => {
				if (err.failedReq.responseCode == 409) {
					emailAlreadyInUseCallback();
				}
				else {
					Debug.LogError("error: WWW(/" + apiCall + ") failed");
				}	
			}
		);
		// Runs only after a successful upsert. The stored license code is cleared in both
		// branches, so a code is used at most once even when cashing it in fails.
		if (successResult != null) {
			// The code is cashed in only when the server sent neither a message nor a URL. If it
			// was sent and cashing in fails, only an error is logged and successCallback is not
			// called.
			if (applyLicenseCode && String.IsNullOrEmpty(successResult.displayMsgTxt) && String.IsNullOrEmpty(successResult.urlToOpen)) {
				//Cash in the license code entered earlier
				yield return Purchases.CashInLicenseCodeByUserID(
					UserDataSaver.instance.earlierEnteredLicensecode,
					successResult.userID,
					user.userKind,
					//On Success:
					(ignored_a, ignored_b, ignored_c) => {
						successCallback(successResult);
					},
					//On Error:
					() => {
						Debug.LogError("error: CashInLicenseCodeByUserID failed");
					}
				);
			}
			else {
				successCallback(successResult);
			}
			UserDataSaver.instance.earlierEnteredLicensecode = null;
		}
	}

	/// <summary>
	/// Registration without a session must first pass preCreateUser and its proof-of-work. In that
	/// branch InnerSaveUser is started on coroutineStarter rather than awaited, so this coroutine
	/// can end before the save does. Saves by a logged-in session or of an existing user go
	/// straight to InnerSaveUser.
	/// </summary>
	public static IEnumerator SaveUser(HA_User user, HA_User therapist, bool applyLicenseCode, MonoBehaviour coroutineStarter, Action<SaveUserSuccessResult> successCallback, Action emailAlreadyInUseCallback)
	{
		// True only for a new user while no login token is present.
		bool needsToPreCreate = user.userID.IsUnset() && String.IsNullOrEmpty(General.LoginToken);

		// Read before the pre-create branch overwrites it, so the request carries the previous
		// save's time and the new time waits for the next save.
		string lastSaveDate = HaPlayerPrefs.GetString("LastSaveDate");

		if (needsToPreCreate) {
			// A persistent counter that starts at -1, so the first pre-create sends 0, the next 1,
			// and so on, and it survives app restarts.
			int ChallengeIdx = HaPlayerPrefs.GetInt("ChallengeIdx", -1);
			ChallengeIdx++;
			HaPlayerPrefs.SetInt("ChallengeIdx", ChallengeIdx);
			HaPlayerPrefs.SetString("LastSaveDate", DateTime.Now.ToString("o"));
			PreCreateReqHelper initalPost = new PreCreateReqHelper {
				UserEmail = user.userEmail,
				ChallengeIdx = ChallengeIdx,
				clientVer = ClientVer.v
			};
			yield return JSON.wwwJSONRequestJSONResponse(
				APIServerAddrs.UserDataServer() + "api/preCreateUser",
				initalPost,
				//On Success:
				(jsonData) => {
					General.ReadHeadAppConfigFromServer(jsonData);
					coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"], (preCreateUserChallengeResp) => {
						coroutineStarter.StartCoroutine(InnerSaveUser(user, therapist, (string)jsonData["PreCreateUserToken"], preCreateUserChallengeResp,
                                                                    lastSaveDate, applyLicenseCode, successCallback, emailAlreadyInUseCallback));
					}));
				},
				//On Error:
				(err) => {
					JSON.DefaultErrorHandler(err);
				}
			);
		} else {
			// No pre-create token or challenge answer is needed in this branch, so an empty token
			// and a null answer are sent.
			yield return InnerSaveUser(user, therapist, "", null, lastSaveDate, applyLicenseCode, successCallback, emailAlreadyInUseCallback);
		}
	}

	private class ReadHighscoreListsRequestHelper
	{
		public string clientVer;
		public string Lang;
		public string LoginToken;
		public string Gender;
		public int YearOfBirth;
		public string PatientID;
		public string[] Trainings;
	}

	/// <summary>
	/// The patient parameter is an HA_User whose patient record supplies the gender, year of birth
	/// and ID. The callback gets one list for each requested training; each requested training must
	/// appear under HighscoreLists in the reply.
	/// </summary>
	public static IEnumerator ReadHighscoreLists(HA_User patient, List<GlobalConst.HA_TrainModule> trainings, List<string> FakePatNames, Action<Dictionary<GlobalConst.HA_TrainModule, List<HighScoreSceneScript.NameAndPoints>>> callback)
	{
		ReadHighscoreListsRequestHelper initialPost = new ReadHighscoreListsRequestHelper {
			clientVer = ClientVer.v,
			Lang = GlobalConst.GetSystemUnityLocale(),
			LoginToken = General.LoginToken,
			Gender = patient.patient.gender.ToString(),
			YearOfBirth = patient.patient.yearOfBirth,
			PatientID = patient.patient.patientID.ToJsonValue(),
			Trainings = new string[trainings.Count]
		};
		// Trainings are sent by their enum names; the reply is looked up by the same names.
		for (int i = 0; i < trainings.Count; i++)
			initialPost.Trainings[i] = trainings[i].ToString();
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/readHighscores",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				var retDict = new Dictionary<GlobalConst.HA_TrainModule, List<HighScoreSceneScript.NameAndPoints>>();
				foreach (var train in trainings) {
					var hsl = new List<HighScoreSceneScript.NameAndPoints>();
					retDict.Add(train, hsl);
					// Points and NameIndices are parallel arrays: entry i of each gives one row of
					// the list.
					JsonData hl = jsonData["HighscoreLists"][train.ToString()]["Points"];
					JsonData hlnames = jsonData["HighscoreLists"][train.ToString()]["NameIndices"];
					for (int i = 0; i < hl.Count; i++) {
						// Server name indices are wrapped onto the local fake-name list. With 5
						// names, index 7 becomes 7 % 5 = 2 and shows the third name.
						int nameIndex = (int)hlnames[i] % FakePatNames.Count;
						int points = (int)hl[i];
						hsl.Add(new HighScoreSceneScript.NameAndPoints(FakePatNames[nameIndex], points));
					}
				}
				callback(retDict);
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	/// <summary>
	/// Filled from the per-module Prediction, Highest, NumSessions and LatestTraining values in a
	/// predictGamePointsForPat reply.
	/// </summary>
	public class PredictGamePointsResult
	{
		public int GamePointsPrediction { get; private set; }
		public int HighestGamePointsAchieved { get; private set; }
		public int NumSessions { get; private set; }
		public DateTime LastTraining { get; private set; }

		public PredictGamePointsResult(int aGamePointsPrediction, int aHighestGamePointsAchieved, int aNumSessions, DateTime lastTraining)
		{
			GamePointsPrediction = aGamePointsPrediction;
			HighestGamePointsAchieved = aHighestGamePointsAchieved;
			NumSessions = aNumSessions;
			LastTraining = lastTraining;
		}
	}
	/// <summary>
	/// The callback gets an array indexed by each training module's integer value, then the
	/// session-duration threshold, then the number-of-sessions threshold, in that order.
	/// </summary>
	public static IEnumerator PredictGamePointsForPatient(HA_Patient patient, Action<PredictGamePointsResult[], int, int> callback)
	{
		Debug.Log("PredictGamePointsForPatient started");
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/predictGamePointsForPat",
			new ReadPatientRequestHelper(patient),
			//On Success:
			(jsonData) => {
				Debug.Log("api/predictGamePointsForPat returned with jsonData");
				General.UpdateLoginDataAfterAPICall(jsonData);
				JsonData preds = jsonData["Predictions"];
				// Slots stay null for modules the reply does not include and for Unknown, so
				// callers must check each entry.
				PredictGamePointsResult[] retArr = new PredictGamePointsResult[24];
				foreach (GlobalConst.HA_TrainModule tr in Enum.GetValues(typeof(GlobalConst.HA_TrainModule))) {
					if (tr == GlobalConst.HA_TrainModule.Unknown) continue;
					if (preds.Keys.Contains(tr.ToString())) {
						JsonData m = preds[tr.ToString()];
						var elem = new PredictGamePointsResult(
							JSON.GetInt(m, "Prediction"),
							JSON.GetInt(m, "Highest"),
							JSON.GetInt(m, "NumSessions"),
							JSON.GetDateTime(m, "LatestTraining"));
						retArr[(int)tr] = elem;
					}
				}
				int numSessionsThreshold = JSON.GetInt(jsonData, "NumSessionsThreshold");
				int sessionDurationThreshold = JSON.GetInt(jsonData, "SessionDurationThreshold");
				callback(retArr, sessionDurationThreshold, numSessionsThreshold);
			},
			//On Error:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	private class ConvertPat2TheraRequestHelper
	{
		public string LoginToken;
		public string clientVer;
	}
	/// <summary>
	/// A 409 means the patient already has a therapist and calls patHasTherapistCallback. Every
	/// other failure calls noopCallback.
	/// </summary>
	public static IEnumerator ConvertLoggedInPat2Thera(Action successCallback, Action patHasTherapistCallback, Action noopCallback)
	{
		Debug.Log("CR ConvertLoggedInPat2Thera called");
		ConvertPat2TheraRequestHelper initialPost = new ConvertPat2TheraRequestHelper {
			LoginToken = General.LoginToken,
			clientVer = ClientVer.v
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/convertPat2Thera",
			initialPost,
			//On Success:
			(resp) => {
				Debug.Log("api/convertPat2Thera success");
				General.UpdateLoginDataAfterAPICall(resp);
				successCallback();
			},
			//On Error:
			(err) => {
				Debug.Log("api/convertPat2Thera error, responseCode: "+err.failedReq.responseCode.ToString());
				if (err.failedReq.responseCode == 409) {
					patHasTherapistCallback();
				} else {
					noopCallback();
				}
			}
		);
	}

	private class InviteTheraRequestHelper
	{
		public string LoginToken;
		public string clientVer;
		public string TheraEMail;
		public string PatUserID;
		public string Lang;
	}
	public static IEnumerator InviteTherapist(HA_User patient, string therapistEmail)
	{
		// The patient may be null, in which case an empty PatUserID and the system locale are
		// sent. Otherwise the patient's speech setting is the language when it is set.
		InviteTheraRequestHelper initialPost = new InviteTheraRequestHelper {
			LoginToken = General.LoginToken,
			clientVer = ClientVer.v,
			TheraEMail = therapistEmail,
			PatUserID = (patient != null) ? patient.userID.ToJsonValue() : "",
			Lang = (patient != null && patient.patient != null && patient.patient.speech != null && patient.patient.speech != "") ? patient.patient.speech : GlobalConst.GetSystemUnityLocale()
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/inviteTherapist",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
			},
			null
		);
	}

	//Call the server API: /api/getSelfTrainingTherapistToken and return the self training therapist token
	public static IEnumerator PrepareSelfTrainingLogin(Action<string> callback)
	{
		// Reuses the convert request's body because this endpoint needs the same two fields, token
		// and client version.
		ConvertPat2TheraRequestHelper initialPost = new ConvertPat2TheraRequestHelper {
			LoginToken = General.LoginToken,
			clientVer = ClientVer.v
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/getSelfTrainingTherapistToken",
			initialPost,
			//On Success:
			(resp) => {
				General.UpdateLoginDataAfterAPICall(resp);
				string selfTrainingToken = (string)resp["SelfTrainingTherapistToken"];
				callback(selfTrainingToken);
			},
			null
		);
	}

	/// <summary>
	/// Stage one of the self-training login, built like LoginUser. Because this is an iterator, the
	/// exception for a missing token or an ID that is not exactly four characters is raised when
	/// the coroutine first runs, not when the method is called.
	/// </summary>
	public static IEnumerator SelfTrainingLoginUser(string loginID, string selfTrainingTherapistToken, MonoBehaviour coroutineStarter, Action<LoginResult, string> callback)
	{
		if (String.IsNullOrEmpty(loginID) || String.IsNullOrEmpty(selfTrainingTherapistToken) || loginID.Length != 4)
			throw new Exception();
		PreSelfTrainingLoginRequestHelper initialPost = new PreSelfTrainingLoginRequestHelper {
			clientVer = ClientVer.v,
			Lang = GlobalConst.GetSystemUnityLocale(),
			SelfTrainingLoginID = loginID,
			SelfTrainingTherapistToken = selfTrainingTherapistToken
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/preSelfTrainingLogin",
			initialPost,
			//On Success:
			(jsonData) => {
				General.ReadHeadAppConfigFromServer(jsonData);
				// As in LoginUser, the challenge solver and the inner login are started on
				// coroutineStarter, so the final result arrives only through the callback.
				coroutineStarter.StartCoroutine(ProofOfWork.SolveChallenge(jsonData["Challenge"], (preLoginChallengeResp) => {
					coroutineStarter.StartCoroutine(InnerSelfTrainingLoginUser(preLoginChallengeResp, (string)jsonData["PreLoginToken"], callback));
				}));
			},
			//On Error:
			(ignored) => {
				Debug.LogError("error: WWWW(/api/preSelfTrainingLogin) failed");
				callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null), "");
			}
		);
	}

	/// <summary>
	/// Mirrors InnerLoginUser but also requires a self-training therapist token in the reply. The
	/// token is handed to the callback only on success; every failure passes "". A 404 from the
	/// login request is reported as UnknownSelfTrainingLoginID.
	/// </summary>
	private static IEnumerator InnerSelfTrainingLoginUser(ProofOfWork.ProofOfWorkResponseHelper preLoginChallengeResp, string preLoginToken, Action<LoginResult, string> callback)
	{
		string _loginToken = null;
		string userID = null;
		string displayMsgTxt = null;
		string urlToOpen = null;
		string SelfTrainingTherapistToken = null;
		bool callbackDone = false;
		SelfTrainingLoginRequestHelper initialPost = new SelfTrainingLoginRequestHelper {
			clientVer = ClientVer.v,
			Lang = GlobalConst.GetSystemUnityLocale(),
			PreLoginToken = preLoginToken,
			PreLoginChallengeResp = preLoginChallengeResp
		};
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/selfTrainingLoginUser",
			initialPost,
			//On Success:
			(jsonData) => {
				_loginToken = (string)jsonData["LoginToken"];
				userID = (string)jsonData["UserID"];
				SelfTrainingTherapistToken = (string)jsonData["SelfTrainingTherapistToken"];
				if (jsonData.Keys.Contains("LoginOK") && (bool)jsonData["LoginOK"] == false) {
					_loginToken = userID = null;
				}
				if (jsonData.Keys.Contains("DisplayMsgTxt"))
					displayMsgTxt = (string)jsonData["DisplayMsgTxt"];
				if (jsonData.Keys.Contains("URLToOpen"))
					urlToOpen = (string)jsonData["URLToOpen"];
			},
			//On Error:
			(err) => {
				Debug.LogError("error: WWWW(/api/selfTrainingLoginUser) failed");
				if (err.failedReq.responseCode == 404)
					callback(new LoginResult(LoginResultStatus.UnknownSelfTrainingLoginID, null, "", null, null), "");
				else
					callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, "", null, null), "");
				callbackDone = true;
				return;
			}
		);
		// The therapist token is required here as well, so a reply without it is handled like a
		// failed login and the session is reset.
		if (string.IsNullOrEmpty(_loginToken) || string.IsNullOrEmpty(userID) || string.IsNullOrEmpty(SelfTrainingTherapistToken)) {
			LogoutUser();
			Debug.LogError("error: DeJSON(/api/selfTrainingLoginUser) failed");
			if (!callbackDone)
				callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, displayMsgTxt, urlToOpen), "");
			yield break;
		}
		LoginToken = _loginToken;
		HA_User u = null;
		// Loads the user with wasSelfTrainingLogin set to true, so HA_User.LoadFromJSON receives
		// that flag.
		yield return ReadUserByserID(userID, true, (uu, pp) => { u = uu; }, () => { });
		if (u == null) {
			LogoutUser();
			callback(new LoginResult(LoginResultStatus.OtherConnectionProblem, null, null, null, null), "");
			yield break;
		}
		callback(new LoginResult(LoginResultStatus.Success, u, null, displayMsgTxt, urlToOpen), SelfTrainingTherapistToken);
	}

	/// <summary>
	/// A streaming download handler that feeds each received chunk to both a SHA-256 hasher and a
	/// file writer. The digest therefore covers exactly the bytes written, and the whole file is
	/// never held in memory.
	/// </summary>
	private class HashingFileDownloader : DownloadHandlerScript
    {
		private BinaryWriter writer;
		private SHA256 hasher;

		public HashingFileDownloader(BinaryWriter _writer, SHA256 _hasher, byte[] downloadBuffer)
			: base(downloadBuffer)
		{
			writer = _writer;
			hasher = _hasher;
		}

		/// <summary>
		/// Returning false tells Unity to abort the request. That happens for an empty chunk or
		/// when hashing or writing throws, for example on a full disk.
		/// </summary>
		protected override bool ReceiveData(byte[] data, int dataLength)
		{
			if (data == null || data.Length < 1)
			{
				Debug.LogError("HashingFileDownloader :: ReceiveData - received a null/empty buffer");
				return false;
			}
			try {
				// Only dataLength bytes are valid; the buffer Unity passes in can be larger than
				// the chunk.
				hasher.TransformBlock(data, 0, dataLength, null, 0);
				writer.Write(data, 0, dataLength);
			} catch {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Closes the hash with an empty final block so that hasher.Hash becomes readable. The
		/// one-byte array is only a non-null buffer, and its byte is not hashed because the count
		/// is 0.
		/// </summary>
		protected override void CompleteContent()
		{
			byte[] noData = new byte[1] {0};
			hasher.TransformFinalBlock(noData, 0, 0);
		}

		protected override void ReceiveContentLength(int contentLength)
		{
		}
    }

	/// <summary>
	/// The file is created or truncated before the request starts. Both using blocks dispose the
	/// request and close the file before doneCallback runs, including on the early failure exit. On
	/// failure the callback gets false and null, and a partly written file can remain at
	/// outputPath.
	/// </summary>
	public static IEnumerator DownloadAndSHA256HashFile(string url, string outputPath, Action<bool, byte[]> doneCallback)
	{
		// A 64 KiB buffer handed to the handler; Unity reuses it for each chunk.
		byte[] downloadBuffer = new byte[65536];
		SHA256 hasher = SHA256.Create();
		using (BinaryWriter writer = new BinaryWriter(File.Open(outputPath, FileMode.Create))) {
			using (UnityWebRequest request = new UnityWebRequest(url, "GET")) {
				request.downloadHandler = new HashingFileDownloader(writer, hasher, downloadBuffer);
				yield return request.SendWebRequest();
				if (request.isNetworkError || request.isHttpError) {
					doneCallback(false, null);
					yield break;
				}
			}
		}
		// Reached only when the request succeeded, after the handler finalized the hash, so the
		// digest is complete.
		doneCallback(true, hasher.Hash);
	}
    
    private class ReadSelfUpdateUrlRequestHelper
	{
		public string clientVer;
		public string Lang;
		public string AppVersion;
    }
	/// <summary>
	/// Describes an available installer: where its parts are, signatures for the whole installer
	/// and for each part, the local file name, the command-line arguments and how it is run. The
	/// parameterless constructor means there is no update and leaves the other properties unset.
	/// </summary>
	public class ReadSelfUpdateResult
	{
		public bool UpdateAvailable { get; private set; }
		public string UpdateInstallerPartsBaseUrl { get; private set; }
		public byte[] UpdateInstallerRSA_PKCS15 { get; private set; }
		public List<byte[]> UpdateInstallerPartRSA_PKCS15s { get; private set; }
		public string InstallerLocalFilename { get; private set; }
		public string UpdateInstallerCmndlineArgs { get; private set; }
		public SelfUpdater.UpdateExecutionType UpdateExecutionType { get; private set; }
		/// <summary>
		/// Counts the part signatures, so it gives the number of installer parts only when
		/// UpdateAvailable is true.
		/// </summary>
		public int NumUpdateInstallerParts() 
		{
			return UpdateInstallerPartRSA_PKCS15s.Count;
		}
		public ReadSelfUpdateResult(string _UpdateInstallerPartsBaseUrl, byte[] _UpdateInstallerRSA_PKCS15, 
		                            List<byte[]> _UpdateInstallerPartRSA_PKCS15s, string _InstallerLocalFilename,
		                            string _UpdateInstallerCmndlineArgs, SelfUpdater.UpdateExecutionType _UpdateExecutionType
		                           )
		{
			UpdateInstallerPartsBaseUrl = _UpdateInstallerPartsBaseUrl;
			UpdateInstallerRSA_PKCS15 = _UpdateInstallerRSA_PKCS15;
			UpdateInstallerPartRSA_PKCS15s = _UpdateInstallerPartRSA_PKCS15s;
			InstallerLocalFilename = _InstallerLocalFilename;
			UpdateInstallerCmndlineArgs = _UpdateInstallerCmndlineArgs;
			UpdateExecutionType = _UpdateExecutionType;
			UpdateAvailable = true;
		}
		public ReadSelfUpdateResult()
		{
			UpdateAvailable = false;
		}
	}
    /// <summary>
    /// Sends the running app version. The server answers with update data or with fields left
    /// empty.
    /// </summary>
    public static IEnumerator ReadSelfUpdateUrl(Action<ReadSelfUpdateResult> callback)
	{
		//POST /api/readSelfUpdateUrl {ClientVer string, AppVersion string(), Lang string}
		ReadSelfUpdateUrlRequestHelper initialPost = new ReadSelfUpdateUrlRequestHelper {
			clientVer = ClientVer.v,
			Lang = GlobalConst.GetSystemUnityLocale(),
			AppVersion = Application.version
		};
        yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/readSelfUpdateUrl",
			initialPost,
			//On Success:
			(jsonData) => {

				string UpdateInstallerPartsBaseUrl = JSON.GetStringOrDefault(jsonData, "UpdateInstallerPartsBaseURL", "");
				string UpdateInstallerRSA_PKCS15_hex_str = JSON.GetStringOrDefault(jsonData, "UpdateInstallerRSA_PKCS15", "");
				string InstallerLocalFilename = JSON.GetStringOrDefault(jsonData, "InstallerLocalFilename", "");
				string UpdateInstallerCmndlineArgs = JSON.GetStringOrDefault(jsonData, "UpdateInstallerCmndlineArgs", "");
				SelfUpdater.UpdateExecutionType updexectype = JSON.GetEnumVal(jsonData, "UpdateExecutionType", SelfUpdater.UpdateExecutionType.NoOverride);
				// Any missing required field is treated as no update rather than an error; only
				// the command-line arguments may be empty.
				if (string.IsNullOrEmpty(UpdateInstallerPartsBaseUrl) || string.IsNullOrEmpty(UpdateInstallerRSA_PKCS15_hex_str) || 
				    string.IsNullOrEmpty(InstallerLocalFilename) || !jsonData.Keys.Contains("UpdateInstallerPartRSA_PKCS15s")) {
					callback(new ReadSelfUpdateResult());	//no update available
					return;
				}
				List<byte[]> UpdateInstallerPartRSA_PKCS15s = new List<byte[]>();
				JsonData SignaturesOfOnePackagePart_PKCS15 = jsonData["UpdateInstallerPartRSA_PKCS15s"];
				// One signature per installer part, kept in the same order as the parts, each
				// converted from its hex string into bytes.
				for (int i = 0; i < SignaturesOfOnePackagePart_PKCS15.Count; i++) {
					var s = (string)SignaturesOfOnePackagePart_PKCS15[i];
					byte[] hs = ByteTools.HexStr2ByteArr(s, 0);
					UpdateInstallerPartRSA_PKCS15s.Add(hs);
				}
				byte[] UpdateInstallerRSA_PKCS15 = ByteTools.HexStr2ByteArr(UpdateInstallerRSA_PKCS15_hex_str, 0);
				callback(new ReadSelfUpdateResult(UpdateInstallerPartsBaseUrl, UpdateInstallerRSA_PKCS15, UpdateInstallerPartRSA_PKCS15s,
				                                  InstallerLocalFilename, UpdateInstallerCmndlineArgs, updexectype));

			},
			//On Failure:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	/// <summary>
	/// The callback gets whether any recommendation exists, the recommendations keyed by training,
	/// the screenings the patient has done, and the hemianopsia setting recommendations. Each
	/// section of the reply is optional and becomes empty when missing. On failure the dictionary
	/// is null while both lists are empty.
	/// </summary>
	public static IEnumerator GetTrainingRecommendations(HA_Patient patient, Action<bool, Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>, List<VISCConst.VISCScreenings>, List<HemianopsiaSettingRecommendation>> callback)
	{
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/getTrainingRecommendations",
			new ReadPatientRequestHelper(patient),
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				var recommendations = new Dictionary<GlobalConst.HA_TrainModule, TrainingRecommendation>();
				if (jsonData.Keys.Contains("Recommendations")) {
					JsonData recsJson = jsonData["Recommendations"];
					for (int i = 0; i < recsJson.Count; i++) {
						TrainingRecommendation rec = new TrainingRecommendation(recsJson[i]);
						// Entries whose module is Unknown are dropped, so they never count toward
						// the first callback value.
						if (rec.Recommended == GlobalConst.HA_TrainModule.Unknown)
							continue;
						// Several entries can name the same module. Later ones add their reasons
						// to the first entry instead of replacing it, so each module appears once.
						if (recommendations.ContainsKey(rec.Recommended))
							recommendations[rec.Recommended].AddMoreReasons(rec);
						else
							recommendations.Add(rec.Recommended, rec);
					}
				}
				var screeningsDoneByPat = new List<VISCConst.VISCScreenings>();
				if (jsonData.Keys.Contains("ScreeningsDoneByPat")) {
					JsonData screeningsJson = jsonData["ScreeningsDoneByPat"];
					for (int i = 0; i < screeningsJson.Count; i++)
						screeningsDoneByPat.Add(JSON.GetEnumVal(screeningsJson, i, VISCConst.VISCScreenings.unused));
				}
				var hemiRecommendations = new List<HemianopsiaSettingRecommendation>();
				if (jsonData.Keys.Contains("HemiRecommendations")) {
					JsonData hemiJson = jsonData["HemiRecommendations"];
					for (int i = 0; i < hemiJson.Count; i++)
						hemiRecommendations.Add(new HemianopsiaSettingRecommendation(hemiJson[i]));
				}
				callback(recommendations.Count > 0, recommendations, screeningsDoneByPat, hemiRecommendations);
			},
			//On Failure:
			(err) => {
				JSON.DefaultErrorHandler(err);
				callback(false, null, new List<VISCConst.VISCScreenings>(), new List<HemianopsiaSettingRecommendation>());
			}
		);
	}

	private class GetPatientsTherapistsEMailAddressReqHelper
	{
		public string clientVer;
		public string Lang;
		public string LoginToken;

		public GetPatientsTherapistsEMailAddressReqHelper(HA_Patient patient)
		{
			clientVer = ClientVer.v;
			Lang = patient.speech;
			LoginToken = General.LoginToken;
		}
	}

	/// <summary>
	/// The patient's speech setting is sent as the language. A 404, meaning no therapist email is
	/// known, gives "" silently; other failures also give "" and then run the default handler.
	/// </summary>
	public static IEnumerator GetPatientsTherapistsEMailAddress(HA_Patient patient, Action<string> callback)
	{
		GetPatientsTherapistsEMailAddressReqHelper initialPost = new GetPatientsTherapistsEMailAddressReqHelper (patient);
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/getPatientsTherapistEmail",
			initialPost,
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				callback((string)jsonData["TherapistEmail"]);
			},
			//On Failure:
			(err) => {
				callback("");
				if (err.failedReq.responseCode != 404)
					JSON.DefaultErrorHandler(err);
			}
		);
	}

    /// <summary>
    /// Always carries the patient's full therapy-plan data and its kind, not just the changed days.
    /// </summary>
    private class UpsertTherapyPlanReqHelper
    {
        public string clientVer;
        public string LoginToken;
        public string TherapistUserID;
        public string PatientPatID;
        public TherapyPlanData TherapyPlanDays;
		public string UsedTherapyPlanKind;

		public UpsertTherapyPlanReqHelper(HA_User therapist, HA_User patient)
		{
			clientVer = ClientVer.v;
			LoginToken = General.LoginToken;
			TherapistUserID = therapist.userID.ToJsonValue();
			PatientPatID = patient.patient.patientID.ToJsonValue();
			TherapyPlanDays = patient.patient.therapyPlanData;
			UsedTherapyPlanKind = patient.patient.UsedTherapyPlanKind.ToString();
		}
    }
	/// <summary>
	/// Throws unless the first user is a therapist and the second a patient. Screening params
	/// referenced by unsaved days are saved one at a time first, so that the plan upload can refer
	/// to their server IDs.
	/// </summary>
	public static IEnumerator UpsertTherapyPlan(HA_User therapist, HA_User patient, Action callback)
	{
		if (therapist.userKind != HA_UserKind.ukTherapist || patient.userKind != HA_UserKind.ukPatient)
			throw new Exception();
		//First step: save all unsaved HA_VISC_Params
		foreach (var singleDaysTherapyPlan in patient.patient.therapyPlanData.therapyPlanDays) {
			if (singleDaysTherapyPlan.NeedsSaving()) {
				foreach (var tpEntry in singleDaysTherapyPlan) {
					// Only params without an ID are saved; each saved param receives its ID
					// through SetIDAfterSave.
					if (tpEntry.ScreeningParam != null && !tpEntry.ScreeningParam.ParamID.IsSet()) {
						yield return VISC.SaveParam(tpEntry.ScreeningParam, tpEntry.ScreeningParam.SetIDAfterSave);
					}
				}
			}
		}
		//Now, the therapy plan upload itself (always send the full therapyplan data)
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/therapy_plan/upsert",
			new UpsertTherapyPlanReqHelper(therapist, patient),
			//On Success:
			(jsonData) => {
				UpdateLoginDataAfterAPICall(jsonData);
				// Clears the unsaved state only after the server accepted the plan, so a failed
				// upload leaves the days marked for saving.
				patient.patient.therapyPlanData.MarkAsSaved();
				callback();
			},
			//On Failure:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	private class ReadTherapyPlanReqHelper
	{
		public string clientVer;
		public string LoginToken;
		public string PatientPatID;
		public string FromDT;
		public string ToDT;

		public ReadTherapyPlanReqHelper(HA_User patient, DateTime fromDT, DateTime toDT)
		{
			clientVer = ClientVer.v;
			LoginToken = General.LoginToken;
			PatientPatID = patient.patient.patientID.ToJsonValue();
			FromDT = fromDT.ToString("o");
			ToDT = toDT.ToString("o");
		}
	}

	//Reads the therapy plan and preloads the screening params it references
    public static IEnumerator ReadTherapyPlan(HA_User patient, DateTime fromDT, DateTime toDT, Action<TherapyPlanData> callback)
	{
		// Throws for a non-patient user. On request failure the callback gets null once, and the
		// later check ends the coroutine so it is not called again.
		if (patient.userKind != HA_UserKind.ukPatient)
			throw new Exception();
		JsonData therapyPlanJson = null;
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/therapy_plan/read",
			new ReadTherapyPlanReqHelper(patient, fromDT, toDT),
			//On Success:
			(jsonData) => {
				UpdateLoginDataAfterAPICall(jsonData);
				therapyPlanJson = jsonData;
				patient.patient.therapyPlanData.MarkAsSaved();
			},
			//On Failure:
			(err) => {
				JSON.DefaultErrorHandler(err);
				callback(null);
			}
		);
		if (therapyPlanJson == null)
			yield break;
		// A set so that each screening param is fetched only once. Days referencing A,B and A,C
		// cause three fetches, not four.
		HashSet<string> allUsedScreeningParamIDs = new HashSet<string>();
		var TherapyPlanDaysJson = therapyPlanJson["TherapyPlanDays"];
		for (int singleDaysTherapyPlanIdx = 0; singleDaysTherapyPlanIdx < TherapyPlanDaysJson.Count; singleDaysTherapyPlanIdx++) {
			var singleDaysTherapyPlanJson = TherapyPlanDaysJson[singleDaysTherapyPlanIdx];
			var tpEntriesInSingleDaysTherapyPlan = singleDaysTherapyPlanJson["ScreeningParamIDs"];
			for (int tpEntryInSingleDaysTherapyPlanIdx = 0; tpEntryInSingleDaysTherapyPlanIdx < tpEntriesInSingleDaysTherapyPlan.Count; tpEntryInSingleDaysTherapyPlanIdx++) {
				string screeningParamID = (string)tpEntriesInSingleDaysTherapyPlan[tpEntryInSingleDaysTherapyPlanIdx];
				if (!String.IsNullOrEmpty(screeningParamID))
					allUsedScreeningParamIDs.Add(screeningParamID);
			}
		}
		//Preload all referenced screening params
		var preloadedScreeningParams = new Dictionary<string, HA_VISC_Param>();
		// The params are fetched one after another, and each result is stored under its ID for the
		// TherapyPlanData constructor.
		foreach (var screeningParamIDToPreload in allUsedScreeningParamIDs) {
			yield return VISC.GetParam(new HA_DataID(screeningParamIDToPreload), patient.patient, (downloadedParam) => {
				preloadedScreeningParams.Add(screeningParamIDToPreload, downloadedParam);
			});
		}
		//Done, parse all the data together
		var tpd = new TherapyPlanData(TherapyPlanDaysJson, patient.patient, preloadedScreeningParams);
		// Runs only after every referenced param has been requested, so the plan is built from the
		// collected params.
		callback(tpd);
	}

	private class UpdatePatientUsesTherapyPlanReqHelper
	{
		public string clientVer;
		public string LoginToken;
		public string TherapistUserID;
		public string PatientUserID;
		public bool UseTherapyPlan;
		public string UsedTherapyPlanKind;
		public bool RepeatDayplanEndless;

		public UpdatePatientUsesTherapyPlanReqHelper(HA_User therapist, HA_User patient)
		{
			clientVer = ClientVer.v;
			LoginToken = General.LoginToken;
			TherapistUserID = therapist.userID.ToJsonValue();
			PatientUserID = patient.userID.ToJsonValue();
			UseTherapyPlan = patient.patient.UseTherapyPlan;
			UsedTherapyPlanKind = patient.patient.UsedTherapyPlanKind.ToString();
			RepeatDayplanEndless = patient.patient.repeatDayplanEndless;
		}
	}

	/// <summary>
	/// Sends the patient's plan-use settings: whether a plan is used, which kind, and whether the
	/// day plan repeats endlessly. Throws unless the users are a therapist and a patient; the
	/// callback runs only on success.
	/// </summary>
	public static IEnumerator UpdatePatientUsesTherapy(HA_User therapist, HA_User patient, Action callback)
	{
		if (therapist.userKind != HA_UserKind.ukTherapist || patient.userKind != HA_UserKind.ukPatient)
			throw new Exception();
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/therapy_plan/update_patient_uses_therapy_plan",
			new UpdatePatientUsesTherapyPlanReqHelper(therapist, patient),
			//On Success:
			(jsonData) => {
				UpdateLoginDataAfterAPICall(jsonData);
				callback();
			},
			//On Failure:
			(err) => {
				JSON.DefaultErrorHandler(err);
			}
		);
	}

	private class SignupCountryHintReqHelper
    {
        public string clientVer;
        public string Lang;

		public SignupCountryHintReqHelper()
		{
			clientVer = ClientVer.v;
			Lang = GlobalConst.GetSystemUnityLocale();
		}
	}
	/// <summary>
	/// The callback gets null when the server has no hint, when its hint does not resolve, or when
	/// the request fails. The failure is only logged.
	/// </summary>
	public static IEnumerator SignupCountryHint(Action<PaymentCountry> callback) {
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/signupCountryHint",
			new SignupCountryHintReqHelper(),
			//On Success:
			(jsonData) => {
				// A missing HasHint key counts as false, so a reply without it yields null.
				bool hasAnswer = JSON.GetBoolOrDefault(jsonData, "HasHint", false);
				PaymentCountry pc = null;
				if (hasAnswer) {
					pc = PaymentCountry.FromAPINameNoFallback((string)jsonData["Hint"]);
				}
				callback(pc);
			},
			//On Failure:
			(ignored) => {
				Debug.Log("SignupCountryHint() failed. Ignoring error.");
				callback(null);
			}
		);
	}

	/// <summary>
	/// A null user sends an empty user ID. On failure the callback gets two empty strings rather
	/// than null, so callers can show them directly.
	/// </summary>
	public static IEnumerator DelteHeadAppUser(HA_User user, Action<string, string> callback)
	{
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/DelteHeadAppUser",
			new ReadUserByserIDRequestHelper {
				LoginToken = General.LoginToken,
				UserID = (user != null) ? user.userID.ToJsonValue() : "",
				clientVer = ClientVer.v
			},
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				callback((string)jsonData["DisplayTxt"], (string)jsonData["URL"]);
			},
			//On Failure:
			(ignored) => {
				callback("", "");
			}
		);
	}

	private class GetVideoURLReqHelper
    {
        public string clientVer;
        public string LoginToken;
		public string Product;
		public string Module;
        public string Filename;

		public GetVideoURLReqHelper(string filename)
		{
			clientVer = ClientVer.v;
			LoginToken = General.LoginToken;
			Product = "HeadApp";
			Module = "NEUROvitalis";
			Filename = filename;
		}
	}
	/// <summary>
	/// The product and module sent are fixed by the request helper; only the file name varies.
	/// </summary>
	public static IEnumerator GetVideoURL(string filename, Action<string> callback, Action errCallback = null)
	{
		yield return JSON.wwwJSONRequestJSONResponse(
			APIServerAddrs.UserDataServer() + "api/videos/get_url",
			new GetVideoURLReqHelper(filename),
			//On Success:
			(jsonData) => {
				General.UpdateLoginDataAfterAPICall(jsonData);
				callback((string)jsonData["URI"]);
			},
			//On Failure:
			(ignored) => {
				Debug.Log("GetVideoURL() failed.");
				// A caller-supplied error callback replaces the default handler, so callers can
				// handle a missing video themselves.
				if (errCallback != null)
					errCallback();
				else
					JSON.DefaultErrorHandler(ignored);
			}
		);
	}
	}
}
