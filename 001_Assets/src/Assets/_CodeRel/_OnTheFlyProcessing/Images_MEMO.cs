/*
 * Coroutines that talk to the user-data server about image containers. They upload an image with a
 * short-lived upload token, fetch the per-size URLs of an image and save the downloaded textures
 * locally, create or update containers, load a patient's containers with their blacklist, change
 * blacklist entries or owners, and delete containers. Each request body is a private helper class
 * whose public fields are serialized to JSON, and these carry the current login token and client
 * version. Every success handler passed to JSON.wwwJSONRequestJSONResponse first calls
 * General.UpdateLoginDataAfterAPICall. The upload token, its expiry and the upload server override
 * are static, so all callers share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using ObdaRo;
using LitJson;
using MEMODataStructures;

using UnityEngine;

namespace ObdaRo
{
	/// <summary>
	/// Every member is static or a private request-body class, so callers start its coroutines and
	/// never create an instance.
	/// </summary>
	public class Images_MEMO
	{
		// ######################### HELPER CLASS #################################
		private class UploadMEMOImgRequestHelper
		{
			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String LoginToken;
			
			public String clientVer;

			/// <summary>
			/// The login token is read when the helper is constructed, so the body carries whatever
			/// General.LoginToken holds at that moment.
			/// </summary>
			public UploadMEMOImgRequestHelper()
			{
				LoginToken = General.LoginToken;
				
				clientVer = ClientVer.v;
			}
		}

		/// <summary>
		/// Empty means no token has been fetched yet. Every upload reuses this value until the
		/// 30-second margin in RefreshImgUpoadToken forces a new request.
		/// </summary>
		private static String ImgUploadToken = String.Empty;
		/// <summary>
		/// Starts at DateTime.MinValue, but it is only compared once ImgUploadToken is non-empty,
		/// and a successful refresh sets both together.
		/// </summary>
		private static DateTime ImgUploadTokenExpiry = DateTime.MinValue;
		/// <summary>
		/// Empty means uploads go to APIServerAddrs.MemoImgUploadServer(). It is set only when a
		/// token response contains "UploadServerOverride", and a later response without that key
		/// leaves the old value in place.
		/// </summary>
		private static String UploadServerOverride = String.Empty;
		/// <summary>
		/// Skips the request when a non-empty token has more than 30 seconds left. For example,
		/// with expiry at 10:00:45 and now at 10:00:00, 45 &gt; 30, so nothing is sent; at 10:00:20
		/// only 25 seconds remain and a new token is requested. If the request fails, the previous
		/// token and expiry stay unchanged.
		/// </summary>
		private static IEnumerator RefreshImgUpoadToken()
		{
			if (!String.IsNullOrEmpty(ImgUploadToken))
			{
				// The 30-second margin leaves room for the upload itself to finish before the
				// token runs out.
				if ((ImgUploadTokenExpiry - System.DateTime.Now).TotalSeconds > 30.0)
				{
					yield break;
				}
				
			}

			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getMEMOImgUploadToken",
																	 new UploadMEMOImgRequestHelper(),
																	 (JsonData jsonData) =>
			                                                             {
																			 General.UpdateLoginDataAfterAPICall(jsonData);
																			 if (jsonData.Keys.Contains("UploadServerOverride")) {
			                                                                     UploadServerOverride = (string) jsonData["UploadServerOverride"];
			                                                                 }
			                                                                 // The token and expiry are replaced only inside this
			                                                                 // success handler, so a failed request never clears
			                                                                 // a still-valid token.
			                                                                 ImgUploadToken = (string) jsonData["UploadToken"];
		                                                                     ImgUploadTokenExpiry = JSON.GetDateTime(jsonData, "ExpiryDT");
			                                                             }, JSON.DefaultErrorHandler);
		}

		/// <summary>
		/// Encodes the given Texture2D rather than reading the file; fullFilePath supplies only the
		/// extension and the upload filename. The callback runs only if the token, the upload and
		/// the JSON parse all succeed, and then gets the HA_DataID read from the response's
		/// "ImageID".
		/// </summary>
		public static IEnumerator UploadUserImage(string fullFilePath, Texture2D image, System.Action<HA_DataID> callback)
		{
			string filename = Path.GetFileName(fullFilePath);
			byte[] imgfileData;
			string mimeType;
			// The check is case-insensitive, and any other extension is sent as JPEG. For example,
			// "pics/Cat.PNG" gives PNG data named "Cat.PNG", while "pics/Cat.gif" gives JPEG data
			// that keeps the name "Cat.gif".
			if (fullFilePath.ToLower().EndsWith(".png")) {
				imgfileData = image.EncodeToPNG();
				mimeType = "image/png";
			}
			else {
				imgfileData = image.EncodeToJPG();
				mimeType = "image/jpeg";
			}

			// This must finish before the server and the token are read below, because the refresh
			// may set both of them.
			yield return RefreshImgUpoadToken();
			String realUploadServer = string.IsNullOrEmpty(UploadServerOverride) ? APIServerAddrs.MemoImgUploadServer() : UploadServerOverride;

			// An empty token here means no token was ever obtained. The coroutine ends without
			// calling the callback, so callers waiting on it get no result.
			if (String.IsNullOrEmpty(ImgUploadToken)) {
				UnityEngine.Debug.LogError("error: Aborting Images_MEMO.UploadUserImage due to invalid uploadToken");
				yield break;
			}

			// The multipart form carries the token as a text field and the encoded image as a file
			// part. Because a form is given, WWW sends a POST.
			WWWForm userForm = new WWWForm();
			// we pass the data as field of the form
			userForm.AddField("UploadToken", ImgUploadToken);

			userForm.AddBinaryData("MEMOImgFile", imgfileData, filename, mimeType);

			WWW formSender = new WWW(realUploadServer + "api/uploadMEMOImg", userForm);
			// we wait for data to be uploaded

			yield return formSender;

			// A transport or HTTP error ends the coroutine after logging; the callback is not
			// invoked.
			if (!String.IsNullOrEmpty(formSender.error))
			{
				UnityEngine.Debug.LogError("error: Aborting Images_MEMO.UploadUserImage due to failed form upload: " + formSender.error);
				yield break;
			}

			JsonData data = null;
			// A response that is not valid JSON is logged and ends the coroutine without the
			// callback, instead of throwing out of the coroutine.
			try
			{
				data = JsonMapper.ToObject(formSender.text);
			}
			catch (Exception exc)
			{
				UnityEngine.Debug.LogError("error: DeJSON(Images_MEMO.UploadUserImage) failed: " + exc.Message);
				yield break;
			}
			
			HA_DataID bla = new HA_DataID(data, "ImageID");
			callback(bla);
		}

		// ######################### HELPER CLASS #################################
		private class GetImgUrlsRequestHelper
		{
			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String LoginToken;
			
			public String clientVer;

			public String ImageID;

			public int Size;

			/// <summary>
			/// Size holds the API size number of the largest format requested, not the enum value
			/// itself.
			/// </summary>
			public GetImgUrlsRequestHelper(HA_DataID _ImageID, MEMOImageData.ImageFormat _Size)
			{
				LoginToken = General.LoginToken;
				clientVer = ClientVer.v;

				ImageID = _ImageID.ToJsonValue();

				Size = _Size.GetSizeForAPI();
			}
		}

		/// <summary>
		/// Builds a map from format to URL out of the response's "URLs" object. Only formats whose
		/// API size appears as a key under "Sizes" are included. If "Common" is present it is
		/// prepended to every entry: with Sizes {"256":"a.jpg"} and Common "base/", format 256 maps
		/// to "base/a.jpg". On a failed request the callback never runs.
		/// </summary>
		private static IEnumerator GetImgUrls(HA_DataID imageID, MEMOImageData.ImageFormat biggestSize, System.Action<Dictionary<MEMOImageData.ImageFormat, string>> callback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getMEMOImgURLs",
			                                             new GetImgUrlsRequestHelper(imageID, biggestSize),
			                                             (JsonData jsonData) =>
			                                             {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);

				                                             Dictionary<MEMOImageData.ImageFormat, String> result = new Dictionary<MEMOImageData.ImageFormat, string>();

				                                             JsonData urlResult = jsonData["URLs"];
				                                             JsonData jsonSizes = urlResult["Sizes"];
				                                             // Only enum values are looked up, so any key under
				                                             // "Sizes" that matches no format is ignored.
				                                             foreach (MEMOImageData.ImageFormat format in Enum.GetValues(typeof (MEMOImageData.ImageFormat)))
				                                             {
					                                             // Keys are matched as the decimal text of
					                                             // GetSizeForAPI(), for example "256".
					                                             String formatSizeStr = format.GetSizeForAPI().ToString();

					                                             if (jsonSizes.Keys.Contains(formatSizeStr))
					                                             {
						                                             result[format] = (String) jsonSizes[formatSizeStr];
					                                             }

				                                             }
															if (urlResult.Keys.Contains("Common")) {
																String commonPart = (String) urlResult["Common"];
																// The prefixed URLs go into a separate dictionary,
																// which then replaces result, so the one being
																// enumerated is never changed.
																Dictionary<MEMOImageData.ImageFormat, String> resultWithCommon = new Dictionary<MEMOImageData.ImageFormat, string>();

																foreach (KeyValuePair<MEMOImageData.ImageFormat, string> sizeAndURL in result) {
																	resultWithCommon[sizeAndURL.Key] = commonPart + sizeAndURL.Value;
																}

																result = resultWithCommon;
															}
				                                             callback(result);
			                                             }, JSON.DefaultErrorHandler
			                                            );
		}

		/// <summary>
		/// Downloads every size the server returns and saves each texture under the local path for
		/// its format. If the requested format is not among them, the largest downloaded texture is
		/// also saved under the requested format's path, so later lookups by that format find a
		/// file. doneCallback runs unless the URL request failed.
		/// </summary>
		public static IEnumerator DownloadAndSave(HA_DataID imageID, MEMOImageData.ImageFormat biggestSize, System.Action doneCallback)
		{
            // The value returned by LimitImageFormat is sent to the server and also used as the
            // name of the requested format when saving.
            biggestSize = MEMOImageData.LimitImageFormat(biggestSize);

			Dictionary<MEMOImageData.ImageFormat, String> urls = null;
			yield return GetImgUrls(imageID, biggestSize, (Dictionary<MEMOImageData.ImageFormat, string> downloadedURLs) => urls = downloadedURLs);
			// urls stays null only when GetImgUrls never ran its callback, which happens when the
			// request failed.
			if (urls == null) {
				UnityEngine.Debug.LogError("error: Aborting Images_MEMO.DownloadAndSave due to failed URL request");
				yield break;
			}

			bool gotRequestedSize = false;
			int biggestTxtSize = -1;
			Texture2D biggestTxt = null;
			// Downloads run one at a time; each waits for the previous download to finish and be
			// saved.
			foreach (KeyValuePair<MEMOImageData.ImageFormat, string> sizeAndURL in urls) {
				MEMOImageData.ImageFormat urlSize = sizeAndURL.Key;
				gotRequestedSize = gotRequestedSize || (urlSize == biggestSize);
				Texture2D txt = null;
				// The texture comes back through the closure. txt keeps its null start value if
				// Download does not call back.
				yield return ImgTileOnline.Download(sizeAndURL.Value, (Texture2D downloadedTxt) => txt = downloadedTxt);

				int actualSize = urlSize.GetSizeForAPI();
				// Strict comparison keeps the first texture on equal sizes. For API sizes 128, 512
				// and 256 in that order, biggestTxt ends up as the 512 texture.
				if (biggestTxtSize < actualSize) {
					biggestTxtSize = actualSize;
					biggestTxt = txt;
				}

				TextureFunctions.SaveToFile(txt, MEMOImageData.LocalImgFilePath(imageID.ToFilenamePart(), urlSize), false);
			}

			// For example, if the format with size 1024 is requested but only 256 and 512 come
			// back, the 512 texture is saved a second time under the 1024 path.
			if (!gotRequestedSize) {
				TextureFunctions.SaveToFile(biggestTxt, MEMOImageData.LocalImgFilePath(imageID.ToFilenamePart(), biggestSize), false);
			}

			doneCallback();
		}

		// ######################### HELPER CLASS #################################
		private class QuestionsRequestHelper {
			public String Question;
			public String QFormat;
			public List<String> Answers;
			public bool YesIsCorrect;
			public bool IsDifficult;

			/// <summary>
			/// QFormat is sent as the enum member's name. Answers refers to the same list object as
			/// the question, not a copy.
			/// </summary>
			public QuestionsRequestHelper(MEMOQuestion _question) {
				Question = _question.TheQuestion;
				QFormat = _question.QFormat.ToString();
				Answers = _question.Answers;
				YesIsCorrect = _question.YesIsCorrect;
				IsDifficult = _question.IsDifficult;
			}
		}

		// ######################### HELPER CLASS #################################
		private class MetadataAndQuestionsRequestHelper {
			public String ImageTitle;
			public String ImageDescr;
			public bool PhotoUsePermission;
			public int ImageSequence;
			public String ImageID;
			public List<QuestionsRequestHelper> Questions;

			/// <summary>
			/// Flattens one image's metadata and nests a body for each of its questions, in the
			/// container's list order.
			/// </summary>
			public MetadataAndQuestionsRequestHelper(MEMOImageData imgData) {
				ImageTitle = imgData.ImageTitle;
				ImageDescr = imgData.ImageDescription;
				PhotoUsePermission = imgData.PhotoUsePermission;
				ImageSequence = imgData.ImageSequence;
				// The image is identified by its uploaded file ID, as returned by UploadUserImage.
				ImageID = imgData.ImageFileID.ToJsonValue();

				Questions = new List<QuestionsRequestHelper>();
				foreach (MEMOQuestion question in imgData.Questions) {
					Questions.Add(new QuestionsRequestHelper(question));
				}
			}
		}

		// ######################### HELPER CLASS #################################
		private class ContainerDataRequestHelper {
			public String Title;
			public String Description;
			public String FindImageQuestion;
			public String FindTitleQuestion;
			public String Language;
			public String SortImagesInstruction;
			public int IconID;
			public bool PatCanEdit;
			public uint Usage;
			public List<MetadataAndQuestionsRequestHelper> MetadataAndQuestions;

			/// <summary>
			/// The shared body for both create and update requests; it holds the container fields
			/// plus one entry per image with that image's questions.
			/// </summary>
			public ContainerDataRequestHelper(MEMOImageContainer container) {
				Title = container.ImageContainerTitle;
				Description = container.ImageContainerDescription;
				FindImageQuestion = container.FindImageQuestion;
				FindTitleQuestion = container.FindTitleQuestion;
				Language = container.Language;
				SortImagesInstruction = container.SortImagesInstruction;
				IconID = container.ContainerIconID;
				PatCanEdit = container.PatientCanEdit;
				Usage = container.ContainerUsage;

				MetadataAndQuestions = new List<MetadataAndQuestionsRequestHelper>();
				foreach (MEMOImageData imgData in container.MEMOImageDatas) {
					MetadataAndQuestions.Add(new MetadataAndQuestionsRequestHelper(imgData));
				}
			}
		}

		// ######################### HELPER CLASS #################################
		private class CreateMEMOImageContainerRequestHelper
		{
			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String clientVer;
			public String LoginToken;
			public ContainerDataRequestHelper ContainerData;

			/// <summary>
			/// A create request carries no container ID and no owner ID; the server returns the new
			/// ID in its response.
			/// </summary>
			public CreateMEMOImageContainerRequestHelper(MEMOImageContainer container)
			{
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
				ContainerData = new ContainerDataRequestHelper(container);
			}
		}

		// ######################### HELPER CLASS #################################
		private class UpdateMEMOImageContainerRequestHelper
		{
			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String clientVer;
			public String LoginToken;
			public String ContainerID;
			public String ContainerOwnerUserID;
			public ContainerDataRequestHelper ContainerData;

			/// <summary>
			/// Decides whose container is being updated. If both IDs are equal,
			/// ContainerOwnerUserID is empty, meaning the user's own container. A therapist editing
			/// a patient's container sends the patient's ID. Any other pair, such as a patient
			/// editing a therapist's container, throws. Unset IDs also throw. The helper is built
			/// while the request arguments are evaluated, so the exception stops the save before
			/// anything is sent.
			/// </summary>
			public UpdateMEMOImageContainerRequestHelper(MEMOImageContainer container, HA_User loggedInUser, HA_User containerOwner)
			{
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
				ContainerID = container.ImageContainerID.ToJsonValue();

				if (loggedInUser.userID.IsUnset() || containerOwner.userID.IsUnset()) {
					throw new Exception();
				}

				if (loggedInUser.userID == containerOwner.userID) {
					ContainerOwnerUserID = "";
				}
				else if (loggedInUser.userKind == HA_UserKind.ukTherapist && containerOwner.userKind == HA_UserKind.ukPatient) {
					ContainerOwnerUserID = containerOwner.userID.ToJsonValue();
				}
				else {
					throw new Exception();
				}

				ContainerData = new ContainerDataRequestHelper(container);
			}
		}

		/// <summary>
		/// On success, Owner is set from the logged-in user's kind: a therapist gives Therapist and
		/// any other kind gives Patient. The server's "CreatedID" is then passed to
		/// SetToUnchangedAfterSaving.
		/// </summary>
		private static IEnumerator SaveNewMEMOImageContainer(MEMOImageContainer container, HA_User loggedInUser, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/createMEMOImgContainer",
			                                             new CreateMEMOImageContainerRequestHelper(container),
			                                             (JsonData jsonData) =>
			                                             {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);
				                                             container.Owner = loggedInUser.userKind == HA_UserKind.ukTherapist ? ContainerOwnerKind.Therapist : ContainerOwnerKind.Patient;
				                                             container.SetToUnchangedAfterSaving(new HA_DataID(jsonData, "CreatedID"));
				                                             doneCallback();
			                                             }, JSON.DefaultErrorHandler
			                                            );
		}

		/// <summary>
		/// Passes null to SetToUnchangedAfterSaving, since no ID is read from the update response.
		/// </summary>
		private static IEnumerator SavePreexistingMEMOImageContainer(MEMOImageContainer container, HA_User loggedInUser, HA_User containerOwner, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/updateMEMOImgContainer",
			                                             new UpdateMEMOImageContainerRequestHelper(container, loggedInUser, containerOwner),
			                                             (JsonData jsonData) =>
			                                             {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);
				                                             container.SetToUnchangedAfterSaving(null);
				                                             doneCallback();
			                                             }, JSON.DefaultErrorHandler
			                                            );
		}

		/// <summary>
		/// The bool reports whether a new container was created. An unchanged container gives false
		/// at once with no request. An unset ImageContainerID is created and gives true. Anything
		/// else is updated and gives false. If the request fails, doneCallback is never called.
		/// containerOwner is used only by the update path.
		/// </summary>
		public static IEnumerator SaveMEMOImageContainer(MEMOImageContainer container, HA_User loggedInUser, HA_User containerOwner, System.Action<bool> doneCallback)
		{
			if (!container.DatasetChanged) {
				UnityEngine.Debug.Log("MEMOImageContainer unchanged. Doing nothing.");
				doneCallback(false);
				yield break;
			}

			if (container.ImageContainerID.IsUnset()) {
				// The inner callbacks wrap doneCallback so the parameterless callbacks of the two
				// save paths can report the created flag.
				yield return SaveNewMEMOImageContainer(container, loggedInUser, () => doneCallback(true));
			}
			else {
				yield return SavePreexistingMEMOImageContainer(container, loggedInUser, containerOwner, () => doneCallback(false));
			}
		}

		// ######################### HELPER CLASS #################################
		private class GetMEMOImageContainersOfPatientRequestHelper
		{
			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String PatientUserID;
			public String clientVer;
			public String LoginToken;

			public GetMEMOImageContainersOfPatientRequestHelper(HA_User patient)
			{
				PatientUserID = patient.userID.ToJsonValue();
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
			}
		}

		/// <summary>
		/// Loads every container visible to a patient, grouped by owner, together with the
		/// patient's blacklist. The groups are added in fixed order: patient-owned, then
		/// therapist-owned, then EvnoRio-owned.
		/// </summary>
		public static IEnumerator GetMEMOImageContainersOfPatient(HA_User patient, System.Action<List<MEMOImageContainer>, MEMOConatinerBlackList> doneCallback)
		{
			// Because this is an iterator, the exception is thrown when the coroutine first
			// advances, not when the method is called.
			if (patient.userKind != HA_UserKind.ukPatient) {
				throw new Exception();
			}

			JsonData parseMe = null;
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/getMEMOImgContainersOfUser",
			                                             new GetMEMOImageContainersOfPatientRequestHelper(patient),
			                                             (JsonData jsonData) => {
			                                             	General.UpdateLoginDataAfterAPICall(jsonData);
			                                             	parseMe = jsonData;
			                                             }, JSON.DefaultErrorHandler
			                                            );

			// parseMe is still null only if the success handler never ran. The failure then
			// surfaces as an exception in the coroutine.
			if (parseMe == null) {
				throw new Exception();
			}

			List<MEMOImageContainer> result = new List<MEMOImageContainer>();
			JsonData containerIDs = parseMe["PatOwnedContainerIDs"];
			JsonData jsonContainer = parseMe["PatOwnedContainers"];
			// The ID and container arrays are read as parallel lists: index i of one pairs with
			// index i of the other. The loop count comes from the ID array only.
			for (int i = 0; i < containerIDs.Count; i++) {
				result.Add(new MEMOImageContainer(jsonContainer[i], containerIDs[i], ContainerOwnerKind.Patient));
			}

			containerIDs = parseMe["TheraOwnedContainerIDs"];
			jsonContainer = parseMe["TheraOwnedContainers"];
			for (int i = 0; i < containerIDs.Count; i++) {
				result.Add(new MEMOImageContainer(jsonContainer[i], containerIDs[i], ContainerOwnerKind.Therapist));
			}

			containerIDs = parseMe["EvnoRioOwnedContainerIDs"];
			jsonContainer = parseMe["EvnoRioOwnedContainers"];
			for (int i = 0; i < containerIDs.Count; i++) {
				result.Add(new MEMOImageContainer(jsonContainer[i], containerIDs[i], ContainerOwnerKind.EvnoRio));
			}

			// The blacklist is built from its own key and returned beside the full list; it does
			// not remove any entries from result.
			MEMOConatinerBlackList blackList = new MEMOConatinerBlackList(parseMe["BlacklistedContainerIDs"]);

			doneCallback(result, blackList);
		}

		// ######################### HELPER CLASS #################################
		private class BlacklistChangeRequestHelper
		{
			public String PatientUserID;
			public String ContainerID;

			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String clientVer;
			public String LoginToken;

			/// <summary>
			/// Identifies the pair by the patient's user ID and the container's ID. The same body
			/// serves both the add and the delete blacklist endpoints.
			/// </summary>
			public BlacklistChangeRequestHelper(HA_User patient, MEMOImageContainer container)
			{
				PatientUserID = patient.userID.ToJsonValue();
				ContainerID = container.ImageContainerID.ToJsonValue();
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
			}
		}

		/// <summary>
		/// doneCallback may be null. The local container object is not changed; only the server's
		/// blacklist is.
		/// </summary>
		public static IEnumerator AddImgContainerToBlacklist(MEMOImageContainer container, HA_User patient, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/addMEMOImgContainerToBlacklist",
			                                             new BlacklistChangeRequestHelper(patient, container),
			                                             (JsonData jsonData) => {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);

				                                             if (doneCallback != null) {
					                                             doneCallback();
				                                             }
			                                             }, JSON.DefaultErrorHandler	
			                                            );
		}

		/// <summary>
		/// Mirrors AddImgContainerToBlacklist with the same body and a different endpoint;
		/// doneCallback may be null.
		/// </summary>
		public static IEnumerator DelImgContainerFromBlacklist(MEMOImageContainer container, HA_User patient, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/delMEMOImgContainerFromBlacklist",
			                                             new BlacklistChangeRequestHelper(patient, container),
			                                             (JsonData jsonData) => {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);

				                                             if (doneCallback != null) {
					                                             doneCallback();
				                                             }
				                                             }, JSON.DefaultErrorHandler	
			                                            );
		}

		// ######################### HELPER CLASS #################################
		private class OwnerChangeRequestHelper
		{
			public String PatientUserID;
			public String ContainerID;

			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String clientVer;
			public String LoginToken;

			/// <summary>
			/// Carries the patient's user ID for both ownership directions; the endpoint, not the
			/// body, selects the new owner kind.
			/// </summary>
			public OwnerChangeRequestHelper(HA_User patient, MEMOImageContainer container)
			{
				PatientUserID = patient.userID.ToJsonValue();
				ContainerID = container.ImageContainerID.ToJsonValue();
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
			}
		}

		/// <summary>
		/// On success, the local container is marked patient-owned and unchanged, so a later
		/// SaveMEMOImageContainer will not resend it unless it is edited again.
		/// </summary>
		public static IEnumerator ChangeContainerOwnerToPatient(MEMOImageContainer container, HA_User patient, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/changeMEMOImgContainerOwnerToPat",
			                                             new OwnerChangeRequestHelper(patient, container),
			                                             (JsonData jsonData) => {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);
				                                             container.Owner = ContainerOwnerKind.Patient;
				                                             container.SetToUnchangedAfterSaving(null);

				                                             if (doneCallback != null) {
					                                             doneCallback();
				                                             }
				                                             }, JSON.DefaultErrorHandler	
			                                            );
		}

		/// <summary>
		/// On success, the local container is marked therapist-owned and unchanged. The patient
		/// parameter still identifies the patient whose container is transferred.
		/// </summary>
		public static IEnumerator ChangeContainerOwnerToTherapist(MEMOImageContainer container, HA_User patient, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/changeMEMOImgContainerOwnerToThera",
			                                             new OwnerChangeRequestHelper(patient, container),
				                                         (JsonData jsonData) => {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);
				                                             container.Owner = ContainerOwnerKind.Therapist;
				                                             container.SetToUnchangedAfterSaving(null);

				                                             if (doneCallback != null) {
					                                             doneCallback();
				                                             }
				                                         }, JSON.DefaultErrorHandler	
			                                            );
		}


		// ######################### HELPER CLASS #################################
		private class DeleteMEMOImageContainerRequestHelper
		{
			public String ContainerOwnerUserID;
			public String ContainerID;

			// HA API should only support one user per login token per time to prevent
			//   permission hell - hence, we don't use a separate user login
			public String clientVer;
			public String LoginToken;

			/// <summary>
			/// ContainerOwnerUserID is always the given user's ID, even when that user is the one
			/// logged in, unlike the update helper, which sends an empty value for one's own
			/// container.
			/// </summary>
			public DeleteMEMOImageContainerRequestHelper(HA_User owner, MEMOImageContainer container)
			{
				ContainerOwnerUserID = owner.userID.ToJsonValue();
				ContainerID = container.ImageContainerID.ToJsonValue();
				clientVer = ClientVer.v;
				LoginToken = General.LoginToken;
			}
		}

		/// <summary>
		/// Despite the names, owner is the container and patient is the user sent as the
		/// container's owner. The local container object is left unchanged after deletion, and
		/// doneCallback may be null.
		/// </summary>
		public static IEnumerator DeleteMEMOImageContainer(MEMOImageContainer owner, HA_User patient, System.Action doneCallback)
		{
			yield return JSON.wwwJSONRequestJSONResponse(APIServerAddrs.UserDataServer() + "api/deleteMEMOImgContainer",
			                                             new DeleteMEMOImageContainerRequestHelper(patient, owner),
			                                             (JsonData jsonData) => {
				                                             General.UpdateLoginDataAfterAPICall(jsonData);

				                                             if (doneCallback != null) {
					                                             doneCallback();
				                                             }
			                                             }, JSON.DefaultErrorHandler	
			                                            );
		}

	}


}
