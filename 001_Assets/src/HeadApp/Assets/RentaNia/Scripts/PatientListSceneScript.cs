/*
 * Runs a therapist's patient selection screen. The client list is read from the server only while
 * the shared UserDataSaver cache is null. Each rebuild sorts it by a criterion saved in player
 * prefs, filters it by the search text and creates one button per matching patient. FillPatList is
 * the hub: the initial load coroutine, the sort toggles, the data-protection toggle and search
 * edits all call it, and it sets the chosen patient, the scroll position and the license summary.
 * The chosen patient is stored in UserDataSaver.choosenUser, which the scenes loaded by Continue,
 * Edit or the IADL button can read. The add and delete actions clear the cached list and rerun
 * Start to reload it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class PatientListSceneScript : MonoBehaviour {
	public RectTransform canvasRT;
	public RectTransform patientListButtonHolder;
	public Button patientListboxElementPrefab;
    /// <summary>
    /// Fixed row height in UI units: FillPatList multiplies it by the list size to get the holder
    /// height, and Update uses it as the grid cell height.
    /// </summary>
    float patientListButtonHeight = 40;
    /// <summary>
    /// Buttons from the latest FillPatList in display order, holding only patients that passed the
    /// search filter; used for highlight resets and scroll position.
    /// </summary>
    List<Button> patButtonList = new List<Button>();
    public Button BackButton;
	public Button OfflineSelftrainingSetPWButton;
	public Button OfflineSelftrainingStartButton;
	public Button continueButton;
	public GameObject addPatPanel;
	public GameObject deletePatPanel;
	public GameObject licenseWarningPanel;
	public GameObject iADLButton;
	public GameObject OfflineSelftrainingPanel;
	public GameObject startupInfoPanel;
	public TMPMessagePanel messagePanel;
	public TextMeshProUGUI currentPatientLabelText;
	public TextMeshProUGUI patListInfoText;
	public TextMeshProUGUI OfflineSelftrainingHeaderText;
	public TextMeshProUGUI licenseWarningText;
	public TextMeshProUGUI iADLButtonText;
	public TMP_InputField emailInputField;
	public TMP_InputField patIDInputField;
	public TMP_InputField searchInputField;
	public Toggle toggleDataprotection;
	public Toggle toggleLastSession;
	public Toggle toggleName;
	public Toggle toggleYOB;
	public Toggle toggleReturnToLogin;
	public Image toggleLastSessionCheckmark;
	public Image toggleNameCheckmark;
	public Image toggleYOBCheckmark;
	public Sprite radioArrowUp;
	public Sprite radioArrowDown;
	public RectTransform patientList;
	public GridLayoutGroup patientListButtonHolderGLG;
	public Sprite paidSprite;
	public Sprite sleepingSprite;
	public Scrollbar patListScrollBar;
	public TextMeshProUGUI deletePatExplanationText;
	public GameObject sharePatPanel;
	public HeadAppButton sharePatLocalButton;

	[SerializeField]
	OfflineLicenseChallengeScript offlineLicenseChallengeScript;
	[SerializeField]
	GameObject addPatButtonPanel;
	public GameObject offlineSelftrainingButtonPanel;
	public TMP_InputField shareEmailInputField;
	public TextMeshProUGUI sharePatExplanationText;

	/// <summary>
	/// ID of the row to highlight; seeded from the logged-in user in Awake, changed by clicks and
	/// by the add and delete callbacks before Start reloads the list.
	/// </summary>
	HA_DataID localLastTreatedPatientUserID;
	GridLayoutGroup patientListButtonHolderGlg;

	/// <summary>
	/// The sign is the direction and the magnitude is the criterion, so multiplying by -1 flips
	/// only the direction: sortNameAscending (2) * -1 gives sortNameDescending (-2). The value is
	/// persisted as an int.
	/// </summary>
	enum SortPatlistKind {
		sortYOBDescending = -3,
		sortNameDescending = -2,
		sortLastSessionDescending = -1,
		sortNone = 0,
		sortLastSessionAscending = 1,
		sortNameAscending = 2,
		sortYOBAscending = 3
	}

	/// <summary>
	/// Paired with lastPatClicked to detect a second click on the same patient within 300 ms.
	/// </summary>
	DateTime lastPatClickedTime = DateTime.MinValue;

	/// <summary>
	/// FillPatList sets this; ReadClientList clears it before restoring a toggle, so it can tell
	/// whether a toggle handler already rebuilt the list and skip a second rebuild.
	/// </summary>
	bool fillPatListWasCalled = false;
	/// <summary>
	/// While false, the toggle handlers keep the saved direction instead of flipping it, so
	/// restoring the toggle at load does not invert the saved sort.
	/// </summary>
	bool changeSortDirectionOnClick = false;

	/// <summary>
	/// Player-prefs key holding when the license warning panel last popped up; used to show it at
	/// most once every four hours.
	/// </summary>
	const string LICENSE_WARNING_PANEL_LAST_SHOWN = "LicenseWarningPanelLastShown";

	void Awake() {
		// Local copy so clicks can move the highlight without changing the logged-in user until
		// Continue or the IADL button saves it.
		this.localLastTreatedPatientUserID = LoggedinUser.lastTreatedPatientUserID;
		patientListButtonHolderGlg = this.patientListButtonHolder.gameObject.GetComponent<GridLayoutGroup>();
	}

    // Start is called before the first frame update
    void Start(){
		// Start is also rerun after a patient is added or deleted, so every reset below applies
		// again on reload.
		TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

		Cursor.SetCursor((Texture2D)null, Vector2.zero, CursorMode.ForceSoftware);
		SceneFader.instance.ReplaceSceneToReturn("LoginScene");

		// check saved settings
		toggleDataprotection.isOn = HidePatientName;
		this.toggleReturnToLogin.isOn = GlobalConst.ReturnWithPassword;

		// The search field is masked too when names are hidden, so typed patient codes are not
		// shown either.
		if (this.toggleDataprotection.isOn) {
			this.searchInputField.contentType = TMP_InputField.ContentType.Password;
		} else {
			this.searchInputField.contentType = TMP_InputField.ContentType.Standard;
		}
		// Clearing the search means the first rebuild after (re)loading shows every patient.
		this.searchInputField.text = "";

        this.iADLButton.SetActive(false);

		this.sharePatPanel.SetActive(false);
		this.deletePatPanel.SetActive(false);
		this.addPatPanel.SetActive(false);

        this.startupInfoPanel.SetActive(false);

		this.offlineSelftrainingButtonPanel.SetActive(false);

        // Runs as a coroutine because the server read and the purchase updates must be waited on
        // before the list is drawn.
        StartCoroutine(ReadClientList());
    }



	UserDataSaver UDS {
		get { return UserDataSaver.instance; }
	}

	IEnumerator ReadClientList() {
		// A null list is the reload signal; add, delete and new-patient actions set it to null.
		if (UDS.currentPatList == null) { // read only once from server to keep changes of other therapists and pad renewal calculation
			SceneFader.instance.ShowLoadingPanel(0f);
			// The callback stores each user and its patient in the ID-keyed collections before
			// publishing the list, and hides the loading panel first.
			yield return ObdaRo.General.ReadClientsOfLoggedInTherapist(delegate (bool err, List<HA_User> clientList) {
				SceneFader.instance.HideLoadingPanel();
				Debug.Log("Downloaded patient list of size " + clientList.Count);
				foreach (HA_User user in clientList) {
					UDS.hA_User_Collection.AddOrReplaceByID(user);
					UDS.hA_Patient_Collection.AddOrReplaceByID(user.patient);
				}
				UDS.currentPatList = clientList;
			});
			yield return ObdaRo.Purchases.UpdatePurchaseCountries();
			yield return ObdaRo.Purchases.UpdatePrices();
		}
		new TherapistPatientCounters(UDS.currentPatList, LoggedinUser); // calculate new from list

		fillPatListWasCalled = false;
		changeSortDirectionOnClick = false;
		// Turning a toggle on fires its handler, which rebuilds the list. A saved sortNone, or any
		// other unmatched value, lands on the YOB toggle, whose handler then replaces it with
		// sortYOBAscending. If the toggle was already on, no handler runs and the flag stays
		// false.
		switch (this.SortPatlistBy) {
			case SortPatlistKind.sortLastSessionDescending:
			case SortPatlistKind.sortLastSessionAscending:
				this.toggleLastSession.isOn = true;
				break;
			case SortPatlistKind.sortNameDescending:
			case SortPatlistKind.sortNameAscending:
				this.toggleName.isOn = true;
				break;
			default:
				this.toggleYOB.isOn = true;
				break;
		}
		changeSortDirectionOnClick = true;
		// Fallback rebuild for the case where no toggle event fired.
		if (!fillPatListWasCalled) FillPatList();
	}

	/// <summary>
	/// Any limit above 50 is treated as unlimited and mapped to 10000, which FillPatListInfo checks
	/// to pick the offline text. For example, 60 becomes 10000 while 50 stays 50.
	/// </summary>
	int MaxPatientCount {
		get {
			if (LoggedinUser.maxPatientCount > 50) {
				return 10000;
			} else {
				return LoggedinUser.maxPatientCount;
			}
		}
	}

	TextParser TP { get { return TextParser.Instance; } }

	/// <summary>
	/// Rebuilds every row from UDS.currentPatList. The shared list is sorted in place, so its order
	/// persists for later rebuilds. Each matching patient gets a button and a badge, then the
	/// highlighted patient, the scroll position and the license summary are set.
	/// </summary>
	void FillPatList() {
		this.fillPatListWasCalled = true;
		// Zeroing the cached size makes Update reapply the grid cell size on the next frame even
		// if the holder size did not change.
		this.patientListButtonHolderSize = Vector2.zero;

		foreach (Transform ch in this.patientListButtonHolder.transform) {
			// Destroy takes effect at the end of the frame, so old rows are still children while
			// new ones are added in this call.
			Destroy(ch.gameObject);
		}

		// Empty list: no selection, no Continue button, and the startup panel is shown. The early
		// return skips FillPatListInfo, so the info text stays empty.
		if (UDS.currentPatList == null || UDS.currentPatList.Count == 0) {
			this.ChoosenUser = null;
			TP.SetTextToValue(this.currentPatientLabelText, "", false);
			TP.SetTextToValue(this.patListInfoText, "", false);
			this.continueButton.gameObject.SetActive(false);
			this.startupInfoPanel.SetActive(true);
			return;
		}

		SortPatlistKind sortCriteria = this.SortPatlistBy;
		// Returning 0 only marks a pair as equal. List.Sort is not a stable sort, so equal entries
		// are not guaranteed to keep their previous order.
		UDS.currentPatList.Sort(delegate (HA_User user1, HA_User user2) {
			if ((user1.patient == null) || (user2.patient == null)) {
				return 0; // keep order
			}
			switch (sortCriteria) {
				// Descending cases swap the arguments of the ascending comparison.
				case SortPatlistKind.sortYOBDescending: return user2.patient.yearOfBirth.CompareTo(user1.patient.yearOfBirth);
				case SortPatlistKind.sortNameDescending: return user2.userCode.CompareTo(user1.userCode);
				case SortPatlistKind.sortLastSessionDescending: return user2.patient.latestTherapySessionAt.CompareTo(user1.patient.latestTherapySessionAt);
				case SortPatlistKind.sortLastSessionAscending: return user1.patient.latestTherapySessionAt.CompareTo(user2.patient.latestTherapySessionAt);
				case SortPatlistKind.sortNameAscending: return user1.userCode.CompareTo(user2.userCode);
				case SortPatlistKind.sortYOBAscending: return user1.patient.yearOfBirth.CompareTo(user2.patient.yearOfBirth);
				default: return 0; // keep order
			}
		});
		this.patientListButtonHolderSize = Vector2.zero; // force set size
		// Counts the full list before search filtering; for example, 12 patients give a height of
		// 480 even if the search leaves 3 rows.
		float height = this.patientListButtonHeight * UDS.currentPatList.Count;
		Vector2 newSize = this.patientListButtonHolder.sizeDelta;
		newSize.y = height;
		this.patientListButtonHolder.sizeDelta = newSize;

		this.patButtonList.Clear();
		this.continueButton.gameObject.SetActive(true);

		// The selection is reset here and set again below if the last-treated patient is among the
		// visible rows.
		this.ChoosenUser = null;
		int LastPatClickedIndex = -1;
		int ActivePatCount = 0;
		for (int u = 0; u < UDS.currentPatList.Count; u++) {
			HA_User user = UDS.currentPatList[u];
			// Case-insensitive substring match on "code year shortID". A search can span fields:
			// for code "Kx7" and year 1950, "x7 19" matches across the space.
			if (this.searchInputField.text != "") {
				if (String.Format("{0} {1} {2}", user.userCode, user.patient.yearOfBirth.ToString(), user.ShortUserID).ToLower().IndexOf(this.searchInputField.text.ToLower()) == -1) {
					continue;
				}
			}
			// PatientListButtonScript carries the user so the click handler can recover it from
			// the button.
			Button newPatientListButton = Instantiate<Button>(this.patientListboxElementPrefab);
			this.patButtonList.Add(newPatientListButton);
			newPatientListButton.GetComponentInChildren<PatientListButtonScript>().patient = user;
			// color
			ColorBlock colorBlock = newPatientListButton.colors;
			colorBlock.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
			newPatientListButton.colors = colorBlock;

			// set last treated Patient Color
			if (user.userID == this.localLastTreatedPatientUserID) {
				newPatientListButton.image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
				this.ChoosenUser = user;
				TP.SetTextToValue(this.currentPatientLabelText, string.Format(TP.GetValue("Current Patient Label"), user.GetUserCode(this.toggleDataprotection.isOn)), false);
				FillIADLInfo();
				LastPatClickedIndex = u;
			}

			// Child labels are found by GameObject name, so renaming them in the prefab triggers
			// the error below.
			TextMeshProUGUI[] textObjects = newPatientListButton.GetComponentsInChildren<TextMeshProUGUI>();
			int iName = -1;
			int iLicense = -1;
			for (int i = 0; i < textObjects.Length; i++) {
				if (textObjects[i].gameObject.name == "Name Text") { iName = i; continue; }
				if (textObjects[i].gameObject.name == "License Text") { iLicense = i; continue; }
			}

			Image[] images = newPatientListButton.GetComponentsInChildren<Image>();
			int iLicenseImage = -1;
			for (int i = 0; i < images.Length; i++) {
				if (images[i].gameObject.name == "License Image") { iLicenseImage = i; break; }
			}

			// A missing child logs and returns from FillPatList itself, which also skips the
			// fallback selection, scroll positioning and FillPatListInfo.
			if (iName == -1 || iLicense == -1 || iLicenseImage == -1) {
				Debug.LogError("\"Name Text\" or \"License Text\" or \"License Image\" not found in patientListboxElementPrefab");
				return;
			}

			// vars for PatientInList
			string lastTherapyTrain = TP.GetValue("NeverInTherapy");
			if (user.patient.HasDoneAtLeastOneTraining()) {
				lastTherapyTrain = string.Format(TP.GetValue("LastTherapyAt"), user.patient.latestTherapySessionAt.ToShortDateString());
			}

			// Only the text template depends on whether a year is set; the year is passed as an
			// argument either way.
			string trKey = user.patient.YearOfBirthIsSet() ? "PatientInListWithoutID" : "PatientInListWithoutIDWithoutYOB";
			textObjects[iName].text = string.Format(TP.GetValue(trKey), user.GetUserCode(this.toggleDataprotection.isOn), user.patient.yearOfBirth.ToString(), lastTherapyTrain);

			newPatientListButton.transform.SetParent(this.patientListButtonHolder.transform, false);
			// Badge choice: a paid user whose home use is not covered by the therapist license
			// gets the paid icon. Otherwise, a patient whose last session is older than
			// PAT_OUT_OF_THERAPY_DURATION days gets the sleeping icon. All others count as active
			// and show their running number.
			if ((user.UserPaymentType == HA_User.PaymentType.Paid) && (!user.TherapistLicenseCoversHomeUsage)) {
				textObjects[iLicense].gameObject.SetActive(false);
				images[iLicenseImage].gameObject.SetActive(true);
				images[iLicenseImage].sprite = this.paidSprite;
				images[iLicenseImage].color = new Color(0, 0, 0, 0.3f);
			} else if (user.patient.latestTherapySessionAt.AddDays(HA_User.PAT_OUT_OF_THERAPY_DURATION) < DateTime.Now) {
				textObjects[iLicense].gameObject.SetActive(false);
				images[iLicenseImage].gameObject.SetActive(true);
				images[iLicenseImage].sprite = this.sleepingSprite;
				images[iLicenseImage].color = new Color(0, 0, 0, 0.3f);
			} else {
				ActivePatCount++;
				images[iLicenseImage].gameObject.SetActive(false);
				textObjects[iLicense].gameObject.SetActive(true);
				textObjects[iLicense].text = ActivePatCount.ToString();
				Color c = Color.black;
				// Opacity grows as the active count nears the limit and is capped at 1. For
				// example, the 5th active patient with a limit of 20 gets 0.5 * 5 / 20 = 0.125;
				// with the unlimited value 10000 it stays near 0.
				float a = Mathf.Clamp01(0.5f * ActivePatCount / this.MaxPatientCount);
				c.a = a;
				textObjects[iLicense].color = c;
			}

			// newPatientListButton is declared inside the loop, so each listener captures its own
			// button.
			newPatientListButton.onClick.RemoveAllListeners();
			newPatientListButton.onClick.AddListener(delegate () {
				this.OnPatientListButtonClicked(newPatientListButton);
			});
		}
		// If the last-treated patient is not visible, the first visible row is selected and
		// highlighted instead.
		if (this.patButtonList.Count > 0 && LastPatClickedIndex == -1) {
			LastPatClickedIndex = 0;
			this.patButtonList[LastPatClickedIndex].image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
			this.ChoosenUser = this.patButtonList[LastPatClickedIndex].GetComponentInChildren<PatientListButtonScript>().patient;
			TP.SetTextToValue(this.currentPatientLabelText, string.Format(TP.GetValue("Current Patient Label"), this.ChoosenUser.GetUserCode(toggleDataprotection.isOn)), false);
		}
		// Forces a layout pass so the scrollbar reflects the new content size before its value is
		// set.
		Canvas.ForceUpdateCanvases();

		// Maps the index to a scrollbar value where 1 is the top, nudging rows past the middle one
		// further down. With 10 rows, index 2 gives 1 - 2/9 ≈ 0.78. Index 7 becomes 8 (14 > 10),
		// giving ≈ 0.11. Index 9 becomes 10, which gives a negative value clamped to 0.0001.
		if (LastPatClickedIndex * 2 > this.patButtonList.Count) LastPatClickedIndex++;
		float normedPos = 1;
		if (this.patButtonList.Count > 1) {
			normedPos = 1 - (LastPatClickedIndex / ((float)this.patButtonList.Count - 1));
		}
		if (normedPos <= 0) normedPos = 0.0001f;
		this.patListScrollBar.value = normedPos;
		FillPatListInfo();

	}

	HA_User LoggedinUser {
		get {
			return UDS.loggedinUser;
		}
	}
	HA_User ChoosenUser {
		get { return UDS.choosenUser; }
		set { UDS.choosenUser = value; }
	}

	/// <summary>
	/// Builds the summary line from the therapist's patient counters, updates the grace-period
	/// deadline, saves the user, writes the state-specific license text and decides whether the
	/// warning panel pops up.
	/// </summary>
	void FillPatListInfo() {
		if (UDS.currentPatList == null) {
			return;
		}
		TherapistPatientCounters tpc = LoggedinUser.PatientCounters;

		// The offline template is used only with clinic-and-home coverage and an unlimited patient
		// count.
		string pliKey = "PatListInfo1Online";
		if ((LoggedinUser.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome)
			&& (this.MaxPatientCount == 10000)) {
			pliKey = "PatListInfo1Offline";
		}

		string pli2Key = "PatListInfo2OnlineLicenseOK";

		string text = String.Format(TP.GetValue(pliKey), tpc.TotalCount, tpc.UsingLicense, tpc.AtHome) + "\n";

		// Within the limit, the deadline is reset to DateTime.MinValue. Over the limit, a grace
		// period of GRACE_DAYS_WITHOUT_LICENSE days starts once, and later calls keep it. In debug
		// builds, a later call instead moves the deadline to one day ago.
		if (tpc.UsingLicense <= this.MaxPatientCount) { // license ok
			LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.MinValue);
		} else { // num pats runout
			if (LoggedinUser.morePatientsLicensePurchaseNeededUntil == DateTime.MinValue) {
				LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.Now.AddDays(HA_User.GRACE_DAYS_WITHOUT_LICENSE));
			} else if (Debug.isDebugBuild) {
				LoggedinUser.SetMorePatientsLicensePurchaseNeededUntil(DateTime.Now.AddDays(-1));
			}
		}
		// Saved on every rebuild because the deadline may have changed above.
		UDS.SaveLoggedinUser(false, null, null);

		// States not handled in the switch leave licenseWarningText as it was.
		HA_LicenseState licenseState = this.LoggedinUser.CheckLicenseState(GlobalConst.HA_ModuleGroups.Unknown, null);
		switch (licenseState) {
			case HA_LicenseState.lsLicenseOK: {
					if (this.MaxPatientCount > 50) {
						this.licenseWarningText.text = string.Format(TP.GetValue("PatListInfo2UnlimitedLicenseOK"), this.LoggedinUser.SubscriptionEndDate().ToShortDateString());
					} else {
						this.licenseWarningText.text = String.Format(TP.GetValue(pli2Key), this.MaxPatientCount, this.LoggedinUser.SubscriptionEndDate().ToShortDateString());
					}
				}
				break;
			case HA_LicenseState.lsNumPatsRunoutSoon:
				this.licenseWarningText.text = string.Format(TP.GetValue("PatListInfo2WarningCount"), this.MaxPatientCount, tpc.UsingLicense, this.LoggedinUser.morePatientsLicensePurchaseNeededUntil.ToShortDateString());
				break;
			case HA_LicenseState.lsNumPatsIsRunout:
				this.licenseWarningText.text = string.Format(TP.GetValue("PatListInfo2ErrorCount"), this.LoggedinUser.morePatientsLicensePurchaseNeededUntil.ToShortDateString(), this.MaxPatientCount, tpc.UsingLicense);
				break;
			case HA_LicenseState.lsTotalRunoutSoon:
				if (this.LoggedinUser.HasAutoRenewingSubscription) {
					this.licenseWarningText.text = string.Format(TP.GetValue("PatListInfo2AutorenewalSoon"), this.LoggedinUser.SubscriptionEndDate().ToShortDateString());
				} else {
					this.licenseWarningText.text = string.Format(TP.GetValue("PatListInfo2WarningTime"), this.LoggedinUser.SubscriptionEndDate().ToShortDateString());
				}
				break;
			case HA_LicenseState.lsTotalIsRunout:
				string tKey = "PatListInfo2ErrorTime";
				if (this.LoggedinUser.UserHasHadSubscriptionsBefore) {
					tKey += "Runout";
				} else {
					tKey += "TrialEnds";
				}
				this.licenseWarningText.text = string.Format(TP.GetValue(tKey), this.LoggedinUser.SubscriptionEndDate().ToShortDateString());
				break;
		}

		if (licenseState == HA_LicenseState.lsLicenseOK) {
			this.patListInfoText.gameObject.SetActive(true);
			this.licenseWarningPanel.SetActive(false);
		} else {
			DateTime lwpLastShown = HaPlayerPrefs.GetDateTimeOrDefaultToMinValue(LICENSE_WARNING_PANEL_LAST_SHOWN);
			DateTime now = DateTime.Now;

			// Pops up at most once every four hours and never for auto-renewing subscriptions. The
			// timestamp is written only when the panel is shown, and a missing key reads as
			// MinValue, so the first check shows it.
			if (((now - lwpLastShown).TotalHours > 4)
				&& (!this.LoggedinUser.HasAutoRenewingSubscription)) { // waited for licenseWarningBoxSpamDelayInH
				HaPlayerPrefs.SetDateTime(LICENSE_WARNING_PANEL_LAST_SHOWN, now);
				this.patListInfoText.gameObject.SetActive(false);
				this.licenseWarningPanel.SetActive(true);
			} else {
				this.patListInfoText.gameObject.SetActive(true);
				this.licenseWarningPanel.SetActive(false);
			}
		}
		// The info line always includes the warning text, even when the panel also shows it.
		TP.SetTextToValue(this.patListInfoText, text + this.licenseWarningText.text, false);
	}

	HA_User lastPatClicked = null;
	/// <summary>
	/// Last holder size applied to the grid cells; Update compares it with the real size.
	/// </summary>
	Vector2 patientListButtonHolderSize = Vector2.zero;

	// Patient List Button Event
	void OnPatientListButtonClicked(Button clickedButton) {
		HA_User user = clickedButton.GetComponentInChildren<PatientListButtonScript>().patient;
		if (user == lastPatClicked) { // here 2nd click
			if ((DateTime.Now - lastPatClickedTime).TotalMilliseconds < 300) {
				this.OnContinueButtonClicked();
				return;
			}
		}
		lastPatClicked = user;
		lastPatClickedTime = DateTime.Now;

		ChoosenUser = user;
		// Changes only the local highlight ID; it is persisted only when Continue or the IADL
		// button saves the selection.
		localLastTreatedPatientUserID = user.userID;

		TP.SetTextToValue(this.currentPatientLabelText, string.Format(TP.GetValue("Current Patient Label"), user.GetUserCode(this.toggleDataprotection.isOn)), false);
		FillIADLInfo();

		// Clear Color Last Patient
		foreach (Button pButton in this.patButtonList) {
			if (pButton == clickedButton) {
				pButton.image.color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
			} else {
				pButton.image.color = Color.white;
			}
		}
	}

	/// <summary>
	/// The panels switch this off while open; Update's Cancel check then closes the open panel.
	/// </summary>
	static void EnableSceneBackWithESC() {
		SceneFader.instance.useCommonEscapeHandler = true;
	}

	static void DisableSceneBackWithESC() {
		SceneFader.instance.useCommonEscapeHandler = false;
	}

	public void OnEnableOfflineSelftrainingButtonClicked() {
	}

	public void OnStartSelftrainingBtnClick() {
	}

	public void OnSelftrainingCloseBtnClick() {
	}

	public void OnSelftrainingChangePWBtnClick() {
	}

	// AddPat Button Event
	public void OnAddPatButtonClicked() {
		// Opening focuses the email field and disables the common Escape handling; closing
		// restores it.
		if (this.addPatPanel.activeInHierarchy) {
			this.addPatPanel.SetActive(false);
			EnableSceneBackWithESC();
		} else {
			this.addPatPanel.SetActive(true);
			this.emailInputField.Select();
			DisableSceneBackWithESC();
		}
	}

	public void OnAddPatBackButtonClicked() {
		this.OnAddPatButtonClicked();
	}

	// DelPat Button Event
	public void OnDeletePatButtonClicked() {
		// Deleting requires a chosen patient; the explanation names its user code.
		if (ChoosenUser == null) {
			return;
		}
		if (this.deletePatPanel.activeInHierarchy) {
			this.deletePatPanel.SetActive(false);
			EnableSceneBackWithESC();
		} else {
			this.deletePatPanel.SetActive(true);
			this.deletePatExplanationText.text = string.Format(TP.GetValue("Delete Pat Explanation With Name"), ChoosenUser.userCode);
			DisableSceneBackWithESC();
		}
	}

	/// <summary>
	/// Closes the panel and asks the server to disassociate the chosen patient. On success, it
	/// tries the entry just before the deleted one as the next highlight, then clears the cache and
	/// reruns Start to reload.
	/// </summary>
	public void OnYesDelPatLocalButtonClicked() {
		this.deletePatPanel.SetActive(false);
		EnableSceneBackWithESC();
		StartCoroutine(ObdaRo.General.DisassociateClientFromTherapist(ChoosenUser, delegate () {
			this.localLastTreatedPatientUserID = new HA_DataID();
			int i = 0;
			while (i < UDS.currentPatList.Count && UDS.currentPatList[i].userID != ChoosenUser.userID) i++;
			i--;
			if (i > 0 && i < UDS.currentPatList.Count) this.localLastTreatedPatientUserID = UDS.currentPatList[i].userID;
			if (this.localLastTreatedPatientUserID.IsUnset()) {
				foreach (HA_User cLi in UDS.currentPatList) {
					if (cLi.userID.IsUnset() && cLi.userID != this.ChoosenUser.userID) {
						this.localLastTreatedPatientUserID = cLi.userID;
						break;
					}
				}
			}
			UDS.currentPatList = null; // set to get new list
			Start();
		}));
	}

	public void OnTherapistButtonClicked() {
		SceneFader.instance.LoadScene("UserEditScene");
	}

	// AddPats Button Event
	public void OnAddPatsLocalButtonClicked() {
		this.addPatPanel.SetActive(false);
		EnableSceneBackWithESC();
		// Email and patient ID are lowercased before the server call. On success, the added
		// patient is highlighted after the reload; on failure, a not-found message is shown.
		StartCoroutine(ObdaRo.General.AssociateClientWithTherapist(this.emailInputField.text.ToLower(), this.patIDInputField.text.ToLower(), delegate (HA_DataID addedPatUSerID) {
			this.localLastTreatedPatientUserID = addedPatUSerID;
			UDS.currentPatList = null; // set to get new list
			Start();
		}, delegate () {
			ShowMessagePanel(TP.GetValue("PatientNotFound"), true);
		}));
	}

	void ShowMessagePanel(string text, bool speekText) {
		this.messagePanel.ShowMessage(text);
	}

	/// <summary>
	/// Persisted flag, false when unset. It drives GetUserCode masking and the search field content
	/// type.
	/// </summary>
	public bool HidePatientName {
		get { return HaPlayerPrefs.GetBoolDefaultToFalse(PREF_HIDEPATIENTNAME); }
		set { HaPlayerPrefs.SetBool(PREF_HIDEPATIENTNAME, value); }
	}

	const string PREF_HIDEPATIENTNAME = "Pref_HidePatientName";

	/// <summary>
	/// Stored as an int with no range check, so any saved number is cast as is. Unmatched values
	/// fall to the comparer's default 0 and to the YOB toggle. The default is last session,
	/// descending.
	/// </summary>
	SortPatlistKind SortPatlistBy {
		get {
			if (HaPlayerPrefs.HasKey(PREF_SORTPATLISTBY)) {
				return (SortPatlistKind) HaPlayerPrefs.GetInt(PREF_SORTPATLISTBY);
			}
			return SortPatlistKind.sortLastSessionDescending; // default
		}
		set { HaPlayerPrefs.SetInt(PREF_SORTPATLISTBY, (int)value); }
	}

	const string PREF_SORTPATLISTBY = "Pref_SortPatlistBy";

	// Set Toggle Event
	public void OnToggleDataprotectionValueChanged(bool isOn) {
		this.HidePatientName = isOn;
		if (isOn) {
			searchInputField.contentType = TMP_InputField.ContentType.Password;
		} else {
			searchInputField.contentType = TMP_InputField.ContentType.Standard;
		}
		FillPatList();
	}

	// Continue Button Event
	public void OnContinueButtonClicked() {
		if (ChoosenUser == null) {
			return;
		}
		GlobalConst.ReturnWithPassword = toggleReturnToLogin.isOn;
		LoggedinUser.SetLastTreatedPatientUserID(ChoosenUser.userID);
		UDS.SaveLoggedinUser(false, null, null);

		SceneFader.instance.LoadScene("ModuleChoiceScene");
	}

	// Toggle Button Event
	public void OnToggleLastSessionValueChanged(bool isOn) {
		if (isOn) {
			if ((this.SortPatlistBy != SortPatlistKind.sortLastSessionAscending)
				&& (this.SortPatlistBy != SortPatlistKind.sortLastSessionDescending)) {
				this.SortPatlistBy = SortPatlistKind.sortLastSessionDescending;
			} else if (changeSortDirectionOnClick) {
				this.SortPatlistBy = (SortPatlistKind)((int)this.SortPatlistBy * -1);
			}
			FillPatList();
			if (this.SortPatlistBy == SortPatlistKind.sortLastSessionAscending) {
				toggleLastSessionCheckmark.sprite = radioArrowDown;
			} else {
				toggleLastSessionCheckmark.sprite = radioArrowUp;
			}
		}
	}

	public void OnToggleNameValueChanged(bool isOn) {
		if (isOn) {
			if ((this.SortPatlistBy != SortPatlistKind.sortNameAscending)
				&& (this.SortPatlistBy != SortPatlistKind.sortNameDescending)) {
				this.SortPatlistBy = SortPatlistKind.sortNameAscending;
			} else if (changeSortDirectionOnClick) {
				this.SortPatlistBy = (SortPatlistKind) ((int)this.SortPatlistBy * -1);
			}
			FillPatList();
			if (this.SortPatlistBy == SortPatlistKind.sortNameAscending) {
				toggleNameCheckmark.sprite = radioArrowDown;
			} else {
				toggleNameCheckmark.sprite = radioArrowUp;
			}
		}
	}

	public void OnToggleYOBValueChanged(bool isOn) {
		if (isOn) {
			if ((this.SortPatlistBy != SortPatlistKind.sortYOBAscending)
				&& (this.SortPatlistBy != SortPatlistKind.sortYOBDescending)) {
				this.SortPatlistBy = SortPatlistKind.sortYOBAscending;
			} else if (changeSortDirectionOnClick) {
				this.SortPatlistBy = (SortPatlistKind) ((int)this.SortPatlistBy * -1);
			}
			FillPatList();
			if (this.SortPatlistBy == SortPatlistKind.sortYOBAscending) {
				toggleYOBCheckmark.sprite = radioArrowDown;
			} else {
				toggleYOBCheckmark.sprite = radioArrowUp;
			}
		}
	}

	public void OnNewPatButtonClicked() {
		// Clears the selection and the cached list so the list reloads from the server when this
		// scene starts again.
		this.ChoosenUser = null;
        UDS.currentPatList = null;
        SceneFader.instance.LoadScene("PatientEditScene");
	}

	public void OnEditPatButtonClicked() {
		SceneFader.instance.LoadScene("PatientEditScene");
	}

	// Search Event
	public void OnSearchInputFieldValueChanged(string inputText) {
		// Leading spaces are stripped from the field; trailing spaces stay part of the match.
		string trimmedText = inputText.TrimStart(' ');
		if (trimmedText != inputText) {
			this.searchInputField.text = trimmedText;
		}
		this.FillPatList();
	}

	void OnLicenseChallengeCloseClicked() { }

	public void OnBuyPatsButtonClicked() {
		if (UDS.ShouldShowHeadAppSubsscriptionManager()) {
			SceneFader.instance.LoadScene("SubscriptionsManagerScene");
		} else {
			// The message key is built by appending the user's subscription manager name.
			ShowMessagePanel(TP.GetValue("Wrong Subscription Store " + LoggedinUser.UserSubscriptionManager), true);
		}
	}

	// Update is called once per frame
	void Update() {
		// Cancel closes any open panel through its toggle method; the delete and share toggles act
		// only while a patient is chosen.
		if (Input.GetButtonUp("Cancel")) {
			if (addPatPanel.activeInHierarchy) OnAddPatButtonClicked();
			if (deletePatPanel.activeInHierarchy) OnDeletePatButtonClicked();
			if (sharePatPanel.activeInHierarchy) OnSharePatButtonClicked();
		}
		// The grid cell width follows the holder width and is recalculated only when the size
		// changes or FillPatList has zeroed the cached size.
		Vector2 patientListButtonHolderRealSize = patientListButtonHolder.GetSize(); // prevout resize recalc;
		if (patientListButtonHolderSize != patientListButtonHolderRealSize) {
			patientListButtonHolderSize = patientListButtonHolderRealSize;
			patientListButtonHolderGlg.cellSize = new Vector2(patientListButtonHolderSize.x, this.patientListButtonHeight);
		}
	}

	/// <summary>
	/// Dismisses the warning panel and shows the info line again.
	/// </summary>
	public void OnUnderstoodButtonClicked() {
		this.licenseWarningPanel.SetActive(false);
		this.patListInfoText.gameObject.SetActive(true);
	}

	public void OnTermsButtonClicked() {
		GlobalConst.OpenInNewTab(TP.GetValue("TermsURL"));
	}

	public void OnPrivacyButtonClicked() {
		GlobalConst.OpenInNewTab(TP.GetValue("PrivacyURL"));
	}

	// SharePat Button Event
	public void OnSharePatButtonClicked() {
		if (ChoosenUser == null) {
			return;
		}
		if (this.sharePatPanel.activeInHierarchy) {
			this.sharePatPanel.SetActive(false);
			EnableSceneBackWithESC();
		} else {
			this.sharePatPanel.SetActive(true);
			this.sharePatExplanationText.text = string.Format(TP.GetValue("Share Pat Explanation"), ChoosenUser.userCode);
			this.sharePatExplanationText.color = Color.black;
			this.sharePatLocalButton.interactable = true;
			this.shareEmailInputField.Select();
			DisableSceneBackWithESC();
		}
	}

	/// <summary>
	/// The button is disabled at once to block repeated sends. A bad email format re-enables it
	/// with an error. After a request it stays disabled until the panel is reopened, and the result
	/// is shown in green on success or red on failure.
	/// </summary>
	public void OnSharePatLocalButtonClicked() {
		this.sharePatLocalButton.interactable = false;
		string email = this.shareEmailInputField.text.Trim();
		RegexUtilities rgutils = new RegexUtilities();
		if (!rgutils.IsValidEmail(email)) {
			this.sharePatExplanationText.color = new Color32(128, 0, 0, 255);
			this.sharePatExplanationText.text = TP.GetValue("Share Pat Error Format");
			this.sharePatLocalButton.interactable = true;
			return;
		}
		StartCoroutine(ObdaRo.General.ConnectClientToTherapist(this.ChoosenUser, email, delegate () {
			this.sharePatExplanationText.color = new Color32(0, 128, 0, 255);
			this.sharePatExplanationText.text = TP.GetValue("Share Pat Success");
		}, delegate () {
			this.sharePatExplanationText.color = new Color32(128, 0, 0, 255);
			this.sharePatExplanationText.text = string.Format(TP.GetValue("Share Pat Error Unknown Thera"), email);

		}, delegate () {
			this.sharePatExplanationText.color = new Color32(128, 0, 0, 255);
			this.sharePatExplanationText.text = TP.GetValue("Share Pat Error Network");
		}));
	}

	public void OnIADLButtonClicked() {
		if (this.ChoosenUser == null) {
			return;
		}
		LoggedinUser.SetLastTreatedPatientUserID(ChoosenUser.userID);
		UDS.SaveLoggedinUser(false, null, null);
		SceneFader.instance.LoadScene("IADLScene");
	}

	/// <summary>
	/// Eligible when a birth year is set and the patient turns 65 or older this calendar year, or
	/// when the therapy reason lies between Age and DementiaOther in enum order.
	/// </summary>
	bool UseIADL {
		get {
			return (ChoosenUser.patient.YearOfBirthIsSet() && ((ChoosenUser.patient.yearOfBirth + 65) <= System.DateTime.Now.Year))
				|| ((ChoosenUser.patient.therapyReason >= HA_Patient.T_ReasonKind.Age) && (ChoosenUser.patient.therapyReason <= HA_Patient.T_ReasonKind.DementiaOther));
		}
	}

	/// <summary>
	/// Outside DACH this returns before touching the button, so it stays hidden as Start left it. A
	/// score of -1 is shown as the translated "Unknown".
	/// </summary>
	void FillIADLInfo() {
		if (!UDS.loggedinUser.IsInsideDACH) return; // Disable IADL out of DACH
		bool useIADL = this.UseIADL;
		this.iADLButton.SetActive(useIADL);
		if (useIADL) {
			string iadlText = ChoosenUser.patient.IADLScore.ToString();
			if (iadlText == "-1") {
				iadlText = TP.GetValue("Unknown");
			}
			this.iADLButtonText.text = string.Format(TP.GetValue("IADL Button"), iadlText);
		}
	}
}
