/*
 * Drives the patient registration and edit screen, both for a patient signing up and for a
 * therapist creating or changing a patient. Start sets up the panels by role and obtains an
 * AccessibleModulesSet, then FillPatientData fills every field from the chosen user or from saved
 * new-patient defaults. For a new user, FillPatientData runs only after a country-hint coroutine
 * returns. OnContinueButtonClicked validates the fields, copies them into the chosen HA_User and
 * its HA_Patient, and saves through UserDataSaver. The save result is shown through
 * DisplayMessage, whose stored URL and callback run when the panel's button is pressed and then
 * lead to the next scene. The neglect toggles, the speed slider, the module picker and the GDPR
 * panel are kept in step by their own handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.Linq;
using System;

public class PatientEditSceneScript : MonoBehaviour
{
    public TMP_InputField patientNameInputField;
    /// <summary>
    /// Read only by OnContinueButtonClicked to decide whether the password fields are validated;
    /// FillPatientData sets it to false for the Apple sign-in flow and to true otherwise.
    /// </summary>
    private bool UserMustEnterPassword = true; //When we register a new user, then this is set to true. If the user goes to (1) PatientList => Edit (2) Therapist edits patient in AfterSessionScene
    public TMP_InputField yOBInputField;
    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;
    public TMP_InputField streetInputField;
    public TMP_InputField inviteTherapistEmailInputField;
    public TMP_InputField passwordRepeatInputField;
    public TMP_InputField patientPhoneInputField;
    public TMP_InputField zIPInputField;
    public TMP_InputField cityInputField;
    public TMP_InputField iCDInputField;
    public Toggle toggleMale;
    public Toggle toggleFemale;
    public Toggle toggleOther;
    public Toggle toggleOKSNone;
    public Toggle toggleOKSLeft;
    public Toggle toggleOKSRight;
    public TMP_Dropdown diseaseDropdown, speechDropdown;
    public Slider oKSSpeedSlider;
    public GameObject scrollingBackground;
    public GameObject inviteTherapistPanel;
    public GameObject termsOfServiceButton, inviteTherapistButton;
    public GameObject addressPanel, therapyPanel, setupPanel;
    public GameObject oksSliderLabelText;
    public GameObject modulesButton;
    public TMPMessagePanel messagePanel;
    public Button[] switchViewButtons;
    public TMP_Text PasswordInputFieldLabel, PasswordRepeatInputFieldLabel, emailLabelText;
    public TextMeshProUGUI headlineText;
    public TMP_Text deviceUniqueIdentifierText;
    public TMP_Text runtimePlatformText;
    public TMP_Text countryDropdownLabel;
    public Sprite redInputFieldFrame;
    public Toggle canChangeParamsToogle, canOpenAllLevelsToggle, acceptToogle, mousecursorToggle, useGamepointsToggle,
                showLeaderboardToggle, showMotivationToggle, speakTextsToggle, autoContinueToggle, accessLimitedToggle;
    public Transform zIPPanel, accessibleModulesList, inaccessibleModulesList;
    public GameObject patientEditModulePanelPrefab;
    public GameObject centerPanelModuleChoice;
    public GameObject centerPanelGDPR, gDPRButton;
    public TMP_Dropdown countryDropdown;
    public Toggle ToggleSubscriptionCoverage;
    public GameObject ICD10Panel;
    public Toggle acceptGDPRToogle;
    public Button DeleteUserButton;

    /// <summary>
    /// Set only by HandleEmailAddressAlreadyInUse and never reset, so once it is true every later
    /// dismissal of the message panel leaves this scene.
    /// </summary>
    private bool backToLogin = false;
    /// <summary>
    /// Static, so its value survives scene loads and can be set before this scene starts; Start
    /// reads it only to decide whether the invite-therapist button is shown.
    /// </summary>
    public static bool allowTherapistInvite = true;
    /// <summary>
    /// Working set that the module picker edits; it is written to the patient only when Continue is
    /// pressed with access limiting switched on.
    /// </summary>
    private AccessibleModulesSet accessibleModules; //Initially, all modules are forbidden, but later the user can deselect every module, which is also forbidden.
    /// <summary>
    /// Static flag that FillPatientData consumes once: it marks the email and password frames red,
    /// leaves year of birth and gender blank, waives the password check, and is then reset to
    /// false.
    /// </summary>
    public static bool isAfterSignInWithAppleRegistration = false;
    /// <summary>
    /// Static, so the toggle made by the header icon persists across scene loads; it only changes
    /// how the speech labels are built the next time FillPatientData runs.
    /// </summary>
    private static bool ShowPatientLangDebugHelper = false;
    /// <summary>
    /// Only OnGDPRYesButtonClicked sets this to true at runtime; FillPatientData loads it from an
    /// existing patient, and without it a non-therapist cannot get past Continue.
    /// </summary>
    private bool informedConsentGDPR;


    /// <summary>
    /// TextParser instance
    /// </summary>
    TextParser TP { get { return TextParser.Instance; } }
    BGLooper bGLooper;

    void Awake()
    {
        // Cached in Awake because Start calls OnNeglectNoneToggleClicked, which uses bGLooper
        // right away.
        bGLooper = scrollingBackground.GetComponent<BGLooper>();
    }
    /// <summary>
    /// Delete button only makes sense when we are "editing" an existing user patient
    /// </summary>
    /// <returns></returns>
    private bool ShouldShowDeleteUserButton()
    {
        // The delete button applies to the logged-in account, not to the chosen patient, so only a
        // logged-in patient deleting their own account qualifies.
        HA_User loggedinUser = UserDataSaver.instance.loggedinUser;
        if (loggedinUser == null)
            return false;
        return loggedinUser.userKind == HA_UserKind.ukPatient;
    }

    // Use this for initialization
    void Start()
    {
        // Scene text must be initialised first, because every later TP.GetValue lookup in Start
        // depends on it.
        TP.InitalizeScene("HeadApp",true, TextParser.TTSButtonKind.Visible);//change from loginscene to  PatientEditScene: LANGUAGE PROBLEM
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
        termsOfServiceButton.SetActive(!UserDataSaver.instance.UserIsTherapist);

        // Patients can invite a therapist only for an existing record, because the invite is sent
        // for the chosen user.
        inviteTherapistButton.SetActive(!UserDataSaver.instance.UserIsTherapist && UserDataSaver.instance.choosenUser != null && allowTherapistInvite);
        therapyPanel.SetActive(UserDataSaver.instance.UserIsTherapist);
        ICD10Panel.SetActive(UserDataSaver.instance.UserIsTherapist);
        // Therapists start on the therapy panel and everyone else on the address panel; the setup
        // panel starts hidden.
        addressPanel.SetActive(!therapyPanel.activeInHierarchy);
        setupPanel.SetActive(false);
        DeleteUserButton.gameObject.SetActive(ShouldShowDeleteUserButton());

        foreach (Button sBtn in switchViewButtons)
        {
            sBtn.gameObject.SetActive(true);
        }
        if (!UserDataSaver.instance.UserIsTherapist)
        {
            emailLabelText.text = TP.GetValueModuleGlobal("Email Label");
        }
        // The previous scene tells the two flows apart: coming from LoginScene means
        // self-registration, and the headline gets the registration suffix.
        if (SceneFader.instance.SceneToReturn == "LoginScene")
        {
            //If we called this scene from LoginScene instead of PatientListScene then we are in the Signup/Registration process
            headlineText.text += " " + TP.GetValue("HeadAppRegistrationAdd");
        }

        // Must run after the panel states above are set, because the bold label follows whichever
        // panel is active.
        SetSwitchViewButtonTexts();

        //Remove quirks leaderboard-spec selection if speech-language is configured against it
        string speechLanguage;

        // The chosen patient's speech language decides whether the leaderboard toggle is offered;
        // a new registration falls back to the system locale.
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null)
        {
            speechLanguage = UserDataSaver.instance.choosenUser.patient.speech;
        }
        else
        {
            speechLanguage = GlobalConst.GetSystemUnityLocale();
        }

        if (HA.StartupInfos.LanguageIsWithoutLeaderboard(speechLanguage))
        {
            showLeaderboardToggle.gameObject.SetActive(false);
        }

        acceptToogle.gameObject.SetActive(!UserDataSaver.instance.UserIsTherapist);
        acceptToogle.isOn = false;
        // Sibling order moves the ZIP field in front of the city field for German locale only;
        // every other locale places it last.
        if (GlobalConst.GetSystemUnityLocale() == "de-DE")//Colocando prefixo ZIP bem antes da caixa. ps: mas por que isso deve ser feito só para "de-DE"?
        {
            zIPPanel.SetAsFirstSibling();
        }
        else
        {
            zIPPanel.SetAsLastSibling();
        }
        // Reset to "no neglect" so the slider is hidden and the preview background is stopped
        // before any data arrives.
        toggleOKSNone.isOn = true;
        OnNeglectNoneToggleClicked(true);  //Slider is disabled in this case (neglect is switched off)
        // A new user starts with an empty module set and waits for the server's country hint
        // before the form is filled, so the fields stay empty until the coroutine calls back.
        if (UserDataSaver.instance.choosenUser == null)
        {
            accessibleModules = new AccessibleModulesSet();
            StartCoroutine(ObdaRo.General.SignupCountryHint(delegate (ObdaRo.PaymentCountry countryHint)
            {
                FillPatientData(countryDropdownPreselect: countryHint);
            }));
        }
        else
        {
            // An existing patient's module set is passed to a new AccessibleModulesSet, so picker
            // edits work on this object until Continue stores it.
            accessibleModules = new AccessibleModulesSet(UserDataSaver.instance.choosenUser.patient.AccessibleModules);
            FillPatientData();
        }
    }



    /// <summary>
    /// Resets every control to its defaults and then overlays the chosen user's data, or for a new
    /// user the saved new-patient preferences. The optional country preselect is only passed on to
    /// the country dropdown.
    /// </summary>
    private void FillPatientData(ObdaRo.PaymentCountry countryDropdownPreselect = null)
    {
        diseaseDropdown.ClearOptions();
        // The dropdown index is cast straight to HA_Patient.TherapyReason both when loading and
        // when saving, so this list must keep the enum's order.
        List<string> result = TP.GetValueListSplit("ListOfDiseases");

        // Right-to-left text pools need each label reshaped for TextMeshPro before it is added.
        if (TP.IsRTLTextPool)
        {
            for (int i = 0; i < result.Count; ++i)
                result[i] = EasyAlphabetArabic.EasyArabicCore.CorrectTextMeshPro(result[i]);
        }

        diseaseDropdown.AddOptions(result);


        speechDropdown.ClearOptions();

        // speechCultures holds the culture codes in the same order as the dropdown labels built
        // below, so speechDropdown.value indexes straight into it on save.
        speechCultures = new List<string>(GlobalConst.AVAILABLE_LANGUAGES);


        string currentCulture = GlobalConst.GetSystemUnityLocale();

        int currentCultureIdx = -1;
        for (int j = 0; j < speechCultures.Count; ++j)
        {
            if (speechCultures[j] == currentCulture)
            {
                currentCultureIdx = j;
                break;
            }
        }
        // Moves the system locale to the front. Example: with [en-US, de-DE, fr-FR] and locale
        // fr-FR (index 2), the Insert gives [fr-FR, en-US, de-DE, fr-FR] and RemoveAt(3) gives
        // [fr-FR, en-US, de-DE]. An index of 0 or -1 leaves the list as it is.
        if (currentCultureIdx > 0)
        {
            speechCultures.Insert(0, speechCultures[currentCultureIdx]);
            speechCultures.RemoveAt(currentCultureIdx + 1);
        }

        // Each label is the display name of its culture code; with the debug helper on, the raw
        // code is prefixed, e.g. "( de-DE ) " followed by the name.
        List<string> speeckCultureLabels = speechCultures.Select(so => ((ShowPatientLangDebugHelper) ? ("( "+ so +" ) ") : "") + PatSpeechLabelDict.Get(so)).ToList();

        speechDropdown.AddOptions(speeckCultureLabels);
        speechDropdown.value = 0;
        toggleOKSNone.isOn = true;
        OnNeglectNoneToggleClicked(true);  //Slider is disabled in this case (neglect is switched off)
        oKSSpeedSlider.value = 0;
        OnOKSSliderValueChange(0);

        
        acceptToogle.isOn = false;

        // Prefill values are taken once and then cleared, so a later visit to this scene starts
        // with empty fields.
        if (!string.IsNullOrEmpty(RegisterData.EmailPrefillValue))
        {
            emailInputField.text = RegisterData.EmailPrefillValue;
            RegisterData.EmailPrefillValue = "";
        }

        if (!string.IsNullOrEmpty(RegisterData.PasswordPrefillValue))
        {
            passwordInputField.text = RegisterData.PasswordPrefillValue;
            RegisterData.PasswordPrefillValue = "";
        }

        modulesButton.SetActive(false);
        accessLimitedToggle.gameObject.SetActive(false);

        // Role split: a therapist may limit module access, while a self-registering patient gets
        // the access limit and all-levels options hidden and switched off, and can-change-params
        // hidden but forced on.
        if (UserDataSaver.instance.UserIsTherapist)
        {
            //When a therapist edits a user, then we allow to limit access as this is a desirable function
            accessLimitedToggle.gameObject.SetActive(true);
            accessLimitedToggle.isOn = false;
        }
        else
        {
            //When a user is signing up (while not being a therapist), accessibility should be fixed to all modules
            if (isAfterSignInWithAppleRegistration)
            {
                emailInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
                passwordInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
                passwordRepeatInputField.gameObject.GetComponent<Image>().sprite = redInputFieldFrame;
            }

            //When a therapist edits a user, then we allow to disable onscreen instructions
            //But when a user signs up it might be trouble for users (users with special needs might not be able to find/open/... settings and they need to be always on)
            canChangeParamsToogle.gameObject.SetActive(false);
            canChangeParamsToogle.isOn = true;

            canOpenAllLevelsToggle.gameObject.SetActive(false);
            canOpenAllLevelsToggle.isOn = false;

            accessLimitedToggle.gameObject.SetActive(false);
            accessLimitedToggle.isOn = false;
        }


        //Device unique identifier field is (de)activated
        deviceUniqueIdentifierText.transform.parent.gameObject.SetActive(Debug.isDebugBuild);

        // The country dropdown is filled from the chosen user when one exists, otherwise from the
        // preselect hint.
        ObdaRo.PaymentCountry.FillDropDown(countryDropdown, UserDataSaver.instance != null ? UserDataSaver.instance.choosenUser : null, countryDropdownPreselect);
        bool showingToggleSubscriptionCoverage = UserDataSaver.instance != null &&                                        //Is there a user data object (is up to date)?
                                          UserDataSaver.instance.loggedinUser != null &&                                  //Does that object have a valid logged in user
                                          UserDataSaver.instance.loggedinUser.userKind == HA_UserKind.ukTherapist &&      //Is the logged in user a therapist?
                                          UserDataSaver.instance.loggedinUser.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome &&   //Mustn't it have license for home usage??? no need to check ;-)
                                          UserDataSaver.instance.choosenUser != null &&                                   //Is there a patient we need to edit?
                                          UserDataSaver.instance.choosenUser.userKind == HA_UserKind.ukPatient &&         //Is that choosen user really a user and not a therapist...
                                          UserDataSaver.instance.choosenUser.patient != null ? false : false;             //... and is there really a linked patient object?

        ToggleSubscriptionCoverage.gameObject.SetActive(showingToggleSubscriptionCoverage);

        // Consent starts false and is taken from the stored patient only when one exists, so a new
        // registration always has to pass the GDPR panel.
        informedConsentGDPR = false;//Block invalid access
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null)
        {
            HA_User usr = UserDataSaver.instance.choosenUser;
            acceptToogle.isOn = true;//terms are accepted
            patientNameInputField.text = usr.userCode;

            //For autologged in patients we need the email field to be empty! Otherwise they get stuck ...
            if (usr.userEmail == usr.userID.ToString())
            {
                emailInputField.text = "";
            }
            else
            {
                emailInputField.text = usr.userEmail;
            }

            // The "unchanged" marker stands in for the stored password; OnContinueButtonClicked
            // sets a new password only when the field holds something else.
            passwordInputField.text = unchanged;
            passwordRepeatInputField.text = unchanged;

            patientPhoneInputField.text = usr.userPhone;
            streetInputField.text = usr.userStreet;
            zIPInputField.text = usr.userZIP;
            cityInputField.text = usr.userCity;

            // Device and platform details are shown only in debug builds, matching the panel
            // visibility set above.
            if (Debug.isDebugBuild)
            {
                deviceUniqueIdentifierText.text = "DeviceID: " + usr.CreateDeviceUniqueIdentifier;
                runtimePlatformText.text = "Platform: " + usr.CreateRuntimePlatform;            
            }
            

            if (usr.patient != null)
            {
                if (usr.patient.YearOfBirthIsSet() && !isAfterSignInWithAppleRegistration)
                {
                    yOBInputField.text = usr.patient.yearOfBirth.ToString();
                }
                else
                {
                    yOBInputField.text = "";
                }

                if (!isAfterSignInWithAppleRegistration)
                {
                    switch (usr.patient.gender)
                    {
                        case HA_Gender.gMale: toggleMale.isOn = true; break;
                        case HA_Gender.gFemale: toggleFemale.isOn = true; break;
                        default: toggleOther.isOn = true; break;
                    }
                }

                diseaseDropdown.value = (int)usr.patient.therapyReason;


                // Falls back to the first entry, the system locale when it is available, if the
                // patient's stored speech code is not in the list.
                speechDropdown.value = 0;
                for (int j = 0; j < speechCultures.Count; ++j)
                {
                    if (speechCultures[j] == usr.patient.speech)
                    {
                        speechDropdown.value = j;
                        break;
                    }
                }

                // Each branch calls the matching handler directly, so slider visibility and the
                // background's neglect side follow the stored value.
                switch (usr.patient.neglectSide)
                {
                    case HA_NeglectSide.nsWithout:
                        toggleOKSNone.isOn = true;
                        OnNeglectNoneToggleClicked(true);  //Slider is disabled in this case (neglect is switched off)
                        break;
                    case HA_NeglectSide.nsLeft:
                        toggleOKSLeft.isOn = true;
                        OnNeglectLeftToggleClicked(true); //Slider is enabled in this case 
                        break;
                    case HA_NeglectSide.nsRight:
                        toggleOKSRight.isOn = true;
                        OnNeglectRightToggleClicked(true); //Slider is enabled in this case 
                        break;
                }
                oKSSpeedSlider.value = usr.patient.oksSpeed;
                OnOKSSliderValueChange(usr.patient.oksSpeed);

                // These therapist-only options are hidden when a therapist edits their own record.
                canChangeParamsToogle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && usr != UserDataSaver.instance.loggedinUser);
                canChangeParamsToogle.isOn = UserDataSaver.instance.choosenUser.patient.CanChangeParams;

                canOpenAllLevelsToggle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && usr != UserDataSaver.instance.loggedinUser);
                canOpenAllLevelsToggle.isOn = UserDataSaver.instance.choosenUser.patient.CanStartAllDifficulties;

                accessLimitedToggle.gameObject.SetActive(UserDataSaver.instance.UserIsTherapist && usr != UserDataSaver.instance.loggedinUser);
                accessLimitedToggle.isOn = usr.patient.LimitModuleAccess;
                // Called directly so the modules button matches the loaded toggle state.
                OnAccessLimitedToggleChanged(accessLimitedToggle.isOn);

                mousecursorToggle.isOn = usr.patient.LargeMousecursor;
                useGamepointsToggle.isOn = usr.patient.UseGamepoints;

                autoContinueToggle.isOn = usr.patient.UseAutoContinue;

                // The leaderboard can only be switched while game points are on;
                // OnUseGamepointsToggleChanged keeps this in step later.
                showLeaderboardToggle.interactable = useGamepointsToggle.isOn;
                showLeaderboardToggle.isOn = usr.patient.ShowLeaderboard;

                showMotivationToggle.isOn = usr.patient.ShowMotivation;
                speakTextsToggle.isOn = usr.patient.SpeakTexts;

                iCDInputField.text = usr.patient.ICDCode;

                informedConsentGDPR = usr.patient.informedConsentGDPR;
                acceptGDPRToogle.isOn = informedConsentGDPR;
            }//End if patient != null

            if (showingToggleSubscriptionCoverage)
            {
                ToggleSubscriptionCoverage.isOn = usr.TherapistLicenseCoversHomeUsage;                                    //Init with current value       
            }
        }//End if userdatasaver != null
        else
        {//This else means: a newly created user (or patient) without any user data
            // New users start from the GlobalConst new-patient preferences, which the toggle
            // handlers below update as the user clicks.
            mousecursorToggle.isOn = GlobalConst.Pref_New_Pat_Large_Mousecursor;
            useGamepointsToggle.isOn = GlobalConst.Pref_New_Pat_Use_Gamepoints;

            autoContinueToggle.isOn = GlobalConst.Pref_New_Pat_AutoContinue;

            showLeaderboardToggle.interactable = useGamepointsToggle.isOn;
            showLeaderboardToggle.isOn = GlobalConst.Pref_New_Pat_Show_Leaderboard;

            showMotivationToggle.isOn = GlobalConst.Pref_New_Pat_Show_Motivation;
            speakTextsToggle.isOn = GlobalConst.Pref_New_Pat_Speak_Texts;
        }//End else

        centerPanelModuleChoice.SetActive(false);
        // The GDPR button is offered only to non-therapists, matching the consent check in
        // OnContinueButtonClicked.
        gDPRButton.SetActive(!UserDataSaver.instance.UserIsTherapist);
        centerPanelGDPR.SetActive(false);

        patientNameInputField.ActivateInputField();
        // Must run before the flag is cleared on the next line, because the flag affects only the
        // current fill.
        UserMustEnterPassword = !isAfterSignInWithAppleRegistration;
        isAfterSignInWithAppleRegistration = false;
    }//End FillPatientData

    /// <summary>
    /// Called both by the local duplicate check and by the save's error callback. Because
    /// backToLogin is set, dismissing the message returns to the previous scene; when that scene is
    /// LoginScene, the email is remembered for the next login.
    /// </summary>
    public void HandleEmailAddressAlreadyInUse()
    {
        emailInputField.Select();
        backToLogin = true;
        if (SceneFader.instance.MySceneStackPeek() == "LoginScene")
        {
            UserDataSaver.instance.MemorizedEmail = emailInputField.text;//If Email already exists we store it for next login try.
            DisplayMessage(TP.GetValue("UserExists"), null, null);
        }
        else
        {
            DisplayMessage(TP.GetValue("UseAddButton"), null, null);
        }
    }

    /// <summary>
    /// Validates the fields in order and stops at the first failure, selecting the bad field and
    /// showing a message. It then copies everything into the chosen user, creating one if needed,
    /// and saves. Navigation happens only after the save callback's message is dismissed.
    /// </summary>
    public void OnContinueButtonClicked()
    {
        if (!acceptToogle.isOn && !UserDataSaver.instance.UserIsTherapist)
        {
            acceptToogle.Select();
            DisplayMessage(TP.GetValue("AcceptTerms"), null, null);//URLTermOfService See GlobalConst
            return;
        }
        // The name is trimmed before the check, so "  Al " becomes "Al" with length 2 and is
        // rejected.
        patientNameInputField.text = patientNameInputField.text.Trim();
        if (string.IsNullOrEmpty(patientNameInputField.text) || patientNameInputField.text.Length < 3)
        {
            patientNameInputField.Select();
            DisplayMessage(TP.GetValue("WrongName"), null, null);
            return;
        }

        int givenYOB;

        // An empty or unparsable year becomes YEAR_OF_BIRTH_UNSET; whether that is accepted is up
        // to HA_Patient.IsAllowedYOB.
        if (string.IsNullOrEmpty(yOBInputField.text.Trim()))
        {
            givenYOB = HA_Patient.YEAR_OF_BIRTH_UNSET;
        }
        else
        {
            if (!Int32.TryParse(yOBInputField.text, out givenYOB))
                givenYOB = HA_Patient.YEAR_OF_BIRTH_UNSET;
        }

        if(!HA_Patient.IsAllowedYOB(givenYOB))
        {
            yOBInputField.Select();
            DisplayMessage(TP.GetValue("WrongYOB"), null, null);
            return;
        }

        //For a therapist, email can be empty (patient doesn't have an email)
        emailInputField.text = emailInputField.text.Trim();
        // Email is checked whenever it is non-empty or the user is not a therapist, so only a
        // therapist may leave it blank.
        if (!string.IsNullOrEmpty(emailInputField.text) || !UserDataSaver.instance.UserIsTherapist)
        {
            if (!GlobalConst.IsValidEmail(emailInputField.text))
            {
                emailInputField.Select();
                DisplayMessage(TP.GetValue("ProvideCorrectEmail"), null, null);
                return;
            }
        }

        //For a therapist, password can be empty (patient doesn't have a password)
        if (UserMustEnterPassword)
        {
            passwordInputField.text = passwordInputField.text.Trim();
            passwordRepeatInputField.text = passwordRepeatInputField.text.Trim();
            // With UserMustEnterPassword true, a therapist may still leave the password empty, but
            // any non-empty password is checked against the repeat field.
            if (!string.IsNullOrEmpty(passwordInputField.text) || !UserDataSaver.instance.UserIsTherapist)
            {
                if (!GlobalConst.IsValidPassword(passwordInputField.text, passwordRepeatInputField.text))
                {
                    passwordInputField.Select();
                    DisplayMessage(TP.GetValue("PasswordError"), null, null);
                    return;
                }
            }
        }

        // Without consent, the GDPR panel opens and nothing is saved; after "yes" the user has to
        // press Continue again.
        if (!UserDataSaver.instance.UserIsTherapist && !informedConsentGDPR)
        {
            centerPanelGDPR.SetActive(true);
            return;
        }

        HA_User theChoosenUser = UserDataSaver.instance.choosenUser;

        // Captured now because the save callback needs to know later whether the user was new,
        // after choosenUser has already been set.
        bool creatingNewUser = theChoosenUser == null;

        //Step1 : new user?
        if (creatingNewUser)
        {
            //Create user in server
            if (!UserDataSaver.instance.UserIsTherapist || (emailInputField.text.Length > 0))
            {
                // The duplicate check runs against the locally loaded user collection before
                // anything is sent; a therapist's patient without an email skips it.
                if (UserDataSaver.instance.hA_User_Collection.FindUserByEmail(emailInputField.text) != null)
                {
                    HandleEmailAddressAlreadyInUse();
                    return;
                }
            }
            //Step2: Create new user object 			
            theChoosenUser = new HA_User(HA_UserKind.ukPatient);
            theChoosenUser.patient = new HA_Patient(theChoosenUser);

            // The new user is made the chosen user before saving, because SaveChoosenUser works on
            // UserDataSaver.instance.choosenUser.
            UserDataSaver.instance.choosenUser = theChoosenUser;
        }//ENd Step1


        theChoosenUser.SetUserEmail(emailInputField.text);//The email must be set before we do the hashing for the password! Hashing uses email!
        if (passwordInputField.text != unchanged)
        {
            theChoosenUser.SetUserPassword(passwordInputField.text);
        }
        theChoosenUser.SetUserCode(patientNameInputField.text);
        theChoosenUser.patient.SetYearOfBirth(givenYOB);

        theChoosenUser.SetUserPhone(patientPhoneInputField.text);
        theChoosenUser.SetUserStreet(streetInputField.text);
        theChoosenUser.SetUserZIP(zIPInputField.text);
        theChoosenUser.SetUserCity(cityInputField.text);

        // The country is read from the dropdown's visible label text, not from its index.
        theChoosenUser.SetUserCountry(countryDropdownLabel.text);
        theChoosenUser.SetUserHasAcceptedTermsOfService(acceptToogle.isOn);

        // The toggles are checked in order, so if none of male or female is on, the gender is
        // stored as other; the neglect side falls back to right the same way.
        if (toggleMale.isOn)
        {
            theChoosenUser.patient.SetGender(HA_Gender.gMale);
        }
        else if (toggleFemale.isOn)
        {
            theChoosenUser.patient.SetGender(HA_Gender.gFemale);
        }
        else
        {
            theChoosenUser.patient.SetGender(HA_Gender.gOther);
        }

        if (toggleOKSNone.isOn)
        {
            theChoosenUser.patient.SetNeglectSide(HA_NeglectSide.nsWithout);
        }
        else if (toggleOKSLeft.isOn)
        {
            theChoosenUser.patient.SetNeglectSide(HA_NeglectSide.nsLeft);
        }
        else
        {
            theChoosenUser.patient.SetNeglectSide(HA_NeglectSide.nsRight);
        }

        theChoosenUser.patient.SetOksSpeed(oKSSpeedSlider.value);

        HA_Patient.TherapyReason tr = (HA_Patient.TherapyReason)diseaseDropdown.value;
        theChoosenUser.patient.SetTherapyReason(tr);

        // Valid only while speechCultures stays aligned with the dropdown options built in
        // FillPatientData.
        theChoosenUser.patient.SetSpeech(speechCultures[speechDropdown.value]);
        theChoosenUser.patient.CanChangeParams = canChangeParamsToogle.isOn;
        theChoosenUser.patient.CanStartAllDifficulties = canOpenAllLevelsToggle.isOn;

        theChoosenUser.patient.LimitModuleAccess = accessLimitedToggle.isOn;
        // With limiting off, the patient's own set is marked fully accessible and any picker edits
        // are dropped.
        if(accessLimitedToggle.isOn)
        {
            theChoosenUser.patient.ReplaceAccessibleModules(accessibleModules);
        }
        else
        {
            theChoosenUser.patient.AccessibleModules.MarkAllModulesAccessible();
        }

        theChoosenUser.patient.LargeMousecursor = mousecursorToggle.isOn;
        theChoosenUser.patient.UseGamepoints = useGamepointsToggle.isOn;
        theChoosenUser.patient.UseAutoContinue = autoContinueToggle.isOn;
        // The leaderboard is stored as on only when game points are also on, whatever the toggle
        // shows.
        theChoosenUser.patient.ShowLeaderboard = showLeaderboardToggle.isOn && theChoosenUser.patient.UseGamepoints;
        theChoosenUser.patient.ShowMotivation = showMotivationToggle.isOn;
        theChoosenUser.patient.SpeakTexts = speakTextsToggle.isOn;

        theChoosenUser.patient.ICDCode = iCDInputField.text;

        theChoosenUser.patient.SetInformedConsentGDPR(informedConsentGDPR);

        // The coverage flag is written only while its toggle is shown, so a hidden toggle never
        // overwrites the stored value.
        if (ToggleSubscriptionCoverage.gameObject.activeInHierarchy)
        {
            theChoosenUser.TherapistLicenseCoversHomeUsage = ToggleSubscriptionCoverage.isOn;
        }


        // Runs on a successful save: a new user is added to the local user and patient
        // collections, then the server's message is shown and the scene change waits for it to be
        // dismissed.
        Action<ObdaRo.SaveUserSuccessResult> changedUserSaveCallback = delegate (ObdaRo.SaveUserSuccessResult saveResult)
        {
            if (creatingNewUser)
            {
                UserDataSaver.instance.hA_User_Collection.hA_Users.Add(theChoosenUser);
                UserDataSaver.instance.hA_Patient_Collection.hA_Patients.Add(theChoosenUser.patient);
            }

            DisplayMessage(saveResult.displayMsgTxt, saveResult.urlToOpen, delegate ()
            {
                if (UserDataSaver.instance.UserIsTherapist)
                {
                    //If a therapist created or changed a patient then we go back to the patients list.
                    //Here the user data saver needs to remember a treated patient to scroll to the patient afterwards.
                    //So the therapist does NOT need to search in a longer list of patients when the edit of one patient is done
                    UserDataSaver.instance.loggedinUser.SetLastTreatedPatientUserID(theChoosenUser.userID);
                    SceneFader.instance.LoadScene("PatientListScene");//Go back to Collection Scene
                }
                else
                {
                    //If a user (just a patient) created him/herself, then we store the memorized login and log him/her directly in.

                    if (creatingNewUser)
                    {
                        //Taking the  return value of LoginUser does NOT work here, because this delegate function is despatched  at first
                        StartCoroutine(ObdaRo.General.LoginUser(theChoosenUser.userEmail, passwordInputField.text.Trim(), this, delegate (ObdaRo.LoginResult loginResult)
                        {
                            if (loginResult.status == ObdaRo.LoginResult.Status.success)
                            {
                                // The local placeholder is swapped for the user object returned by
                                // the login, so the collection holds the server's version.
                                UserDataSaver.instance.hA_User_Collection.hA_Users.Remove(theChoosenUser);//Remove the former existing user
                                theChoosenUser = loginResult.user;

                                //Order is important here: we must first assign loggedinUser and then MemorizeLogin and MemorizedLogin token
                                UserDataSaver.instance.loggedinUser = theChoosenUser;
                                UserDataSaver.instance.MemorizeLogin = true;
                                UserDataSaver.instance.MemorizedLoginToken = ObdaRo.General.LoginToken;


                                if (!UserDataSaver.instance.UserIsTherapist)//This else should never be needed, but has come up in test mode, when user is therapist but creates a new user (and don't go via ListOfP...)
                                {
                                    UserDataSaver.instance.MemorizedEmail = UserDataSaver.instance.loggedinUser.userEmail;//Take the possibly converted email
                                }

                                SceneFader.instance.LoadScene("ModuleChoiceScene");
                            }
                            else
                            {
                                Debug.LogError("Error while logging in user that we just created.");
                            }
                        }));

                    }
                    else
                    {
                        SceneFader.instance.LoadScene("ModuleChoiceScene");
                    }

                }
            });
        };//Register the newly created user

        // The first argument is true when a license code was entered earlier; the two delegates
        // handle an email already in use and a fallback that returns to the previous scene.
        UserDataSaver.instance.SaveChoosenUser(
            !string.IsNullOrEmpty(UserDataSaver.instance.earlierEnteredLicensecode),
            changedUserSaveCallback,
            delegate () { HandleEmailAddressAlreadyInUse(); },//when getting an error (for email being already used i.e.) this enables the user to correct his entries
            delegate () { SceneFader.instance.LoadSceneBefore(null, true); }, //fallback to scene loader (forward for patient/ backward for therapist)
            true
            );

    }//End OnContinueButtonClicked

    /// <summary>
    /// Marker text placed in both password fields for an existing user; a field still equal to it
    /// means the password is left as stored.
    /// </summary>
    [HideInInspector]
    string unchanged = "unchanged";



    /// <summary>
    /// Culture codes in dropdown order, set only by FillPatientData.
    /// </summary>
    List<string> speechCultures;



    /// <summary>
    /// The three neglect handlers act only on the toggle being switched on and switch the other two
    /// off by hand. "None" also resets the speed to 0 and hides the slider and its label.
    /// </summary>
    public void OnNeglectNoneToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsWithout);
            oKSSpeedSlider.value = 0;
            OnOKSSliderValueChange(0);
            oKSSpeedSlider.gameObject.SetActive(false);
            oksSliderLabelText.SetActive(false);
            toggleOKSLeft.isOn = false;
            toggleOKSRight.isOn = false;
        }
    }

    public void OnNeglectLeftToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsLeft);
            oKSSpeedSlider.gameObject.SetActive(true); //Slider is enabled in this case (neglect is switchen on)
            oksSliderLabelText.SetActive(true);
            toggleOKSNone.isOn = false;
            toggleOKSRight.isOn = false;
        }
    }

    public void OnNeglectRightToggleClicked(bool isOn)
    {
        if (isOn)
        {
            bGLooper.SetNeglectSide(HA_NeglectSide.nsRight);
            oKSSpeedSlider.gameObject.SetActive(true); //Slider is enabled in this case (neglect is switchen on)
            oksSliderLabelText.SetActive(true);
            toggleOKSLeft.isOn = false;
            toggleOKSNone.isOn = false;
        }
    }
    /// <summary>
    /// Tracks whether the pointer is over the speed slider; the scrolling preview background is
    /// shown only while it is.
    /// </summary>
    private bool mouseIsInSlider = false;
    /// <summary>
    /// Sets the preview speed and shows the background only for a positive speed while the pointer
    /// is over the slider; a speed of 0 hides it.
    /// </summary>
    public void OnOKSSliderValueChange(float value)
    {
        bGLooper.SetSpeed(value);
        scrollingBackground.SetActive((value > 0) && mouseIsInSlider);
    }
    public void OnOKSSliderPointerEnter(BaseEventData value)
    {
        // On entry the preview appears only when a neglect side is chosen and the speed is above
        // 0.
        scrollingBackground.SetActive((!toggleOKSNone.isOn) && (oKSSpeedSlider.value > 0));
        mouseIsInSlider = true;
    }
    public void OnOKSSliderPointerExit(BaseEventData value)
    {
        scrollingBackground.SetActive(false);
        mouseIsInSlider = false;
    }

    /// <summary>
    /// Toggles the invite panel. While it is open, SceneFader's common escape handling is turned
    /// off so that Update's Cancel closes the panel instead.
    /// </summary>
    public void OnInviteTherapistButtonClicked()
    {
        if (inviteTherapistPanel.activeInHierarchy)
        {
            inviteTherapistPanel.SetActive(false);
            SceneFader.instance.useCommonEscapeHandler = true;
        }
        else
        {
            inviteTherapistPanel.SetActive(true);
            SceneFader.instance.useCommonEscapeHandler = false;
            inviteTherapistEmailInputField.Select();
        }
    }

    /// <summary>
    /// The invite address is trimmed and validated; an invalid address keeps the panel open. A
    /// valid one closes the panel, but the invite is sent only if the patient's own email field
    /// also holds a valid address.
    /// </summary>
    public void OnInviteTherapistLocalButtonClicken()
    {
        inviteTherapistEmailInputField.text = inviteTherapistEmailInputField.text.Trim();
        string inviteTherapistMail = inviteTherapistEmailInputField.text;
        if (!GlobalConst.IsValidEmail(inviteTherapistMail))
        {
            emailInputField.Select();
            return;
        }
        else
        {
            inviteTherapistPanel.SetActive(false);
            if (!GlobalConst.IsValidEmail(emailInputField.text))
            {
                emailInputField.Select();
                DisplayMessage(TP.GetValue("UseEmailToInvite"), null, null);
            }
            else
            {
                // The invite coroutine is started without waiting for its result, and the
                // confirmation message is shown right away with the invited address inserted.
                StartCoroutine(ObdaRo.General.InviteTherapist(UserDataSaver.instance.choosenUser, inviteTherapistMail));
                DisplayMessage(string.Format(TP.GetValue("InvitationSent"), inviteTherapistMail), null, null);
            }
        }
    }

    void Update()
    {
        // Cancel only closes the invite panel here; other escape handling is left to SceneFader.
        if (Input.GetButtonUp("Cancel"))
        {
            if (inviteTherapistPanel.activeInHierarchy)
            {
                OnInviteTherapistButtonClicked();
            }
        }
    }

    public void OnTOSButtonClicked()
    {
        // Opening the terms also ticks the accept toggle, so the Continue check passes without a
        // separate click.
        GlobalConst.OpenInNewTab(TP.GetValue("TermsURL"));
        acceptToogle.isOn = true;
    }

    /// <summary>
    /// Handler for the message panel's single button. With backToLogin set, it leaves the scene at
    /// once and skips the stored URL and callback. Otherwise it opens the URL, runs the callback
    /// and clears both so they cannot fire twice.
    /// </summary>
    public void OnMessagePanelButtonClicked()
    {
        messagePanel.gameObject.SetActive(false);
        if (backToLogin)
        {
            SceneFader.instance.LoadSceneBefore(null, true);
            return;// throw this message If we are here, something went wrong and we accept this message...
        }
        if (afterMessagePanelShowURL != null)
        {
            GlobalConst.OpenInNewTab(afterMessagePanelShowURL);
        }
        if (afterMessagePanelCallFunc != null)
        {
            afterMessagePanelCallFunc();
        }
        afterMessagePanelCallFunc = null;
        afterMessagePanelShowURL = null;

    }

    /// <summary>
    /// Pending action and URL for the currently shown message, consumed by
    /// OnMessagePanelButtonClicked.
    /// </summary>
    Action afterMessagePanelCallFunc;
    string afterMessagePanelShowURL;
    /// <summary>
    /// Stores the URL, with an empty one as null, and the follow-up action, then shows a one-button
    /// panel. An empty message skips the panel and runs the dismissal logic immediately, so the
    /// follow-up still happens.
    /// </summary>
    void DisplayMessage(string displayMsgTxt, string urlToOpen, Action toCallAfterMessage)
    {
        if (string.IsNullOrEmpty(urlToOpen))
        {
            afterMessagePanelShowURL = null;
        }
        else
        {
            afterMessagePanelShowURL = urlToOpen;
        }
        afterMessagePanelCallFunc = toCallAfterMessage;

        if (string.IsNullOrEmpty(displayMsgTxt))
        {
            OnMessagePanelButtonClicked();
        }
        else
        {
            HeadAppButton.ButtonDescription[] buttonList = new HeadAppButton.ButtonDescription[]
                   {
                        new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,null,0,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,OnMessagePanelButtonClicked)
                   };
            messagePanel.ShowMessage(displayMsgTxt, true, buttonList, 0, 0, 0, TextAlignmentOptions.Center);
        }
    }

    /// <summary>
    /// Picks the panel from the currently selected UI object, so buttons 0, 1 and 2 must be
    /// therapy, address and setup in that order; any other object hides all three panels.
    /// </summary>
    public void OnSwitchViewButtonClicked()
    {
        GameObject clickedButton = EventSystem.current.currentSelectedGameObject;
        therapyPanel.SetActive(clickedButton.gameObject == switchViewButtons[0].gameObject);
        addressPanel.SetActive(clickedButton.gameObject == switchViewButtons[1].gameObject);
        setupPanel.SetActive(clickedButton.gameObject == switchViewButtons[2].gameObject);
        if (addressPanel.activeInHierarchy)
        {
            streetInputField.Select();
        }
        if (therapyPanel.activeInHierarchy)
        {
            diseaseDropdown.Select();
        }

        SetSwitchViewButtonTexts();
    }

    /// <summary>
    /// Bolds the label of the button whose panel is active and sets the others to normal; it
    /// expects at least three buttons, each with a TMP_Text child.
    /// </summary>
    private void SetSwitchViewButtonTexts()
    {
        //first SWVButton is for patients therapy view - second is address - third is for patients setup view
        for (int i = 0; i < switchViewButtons.Length; i++)
        {
            TMP_Text choicePanelButtonLabel = switchViewButtons[i].gameObject.GetComponentInChildren<TMP_Text>();
            if (((i == 0) && therapyPanel.activeInHierarchy) ||
              ((i == 1) && addressPanel.activeInHierarchy) ||
              ((i == 2) && setupPanel.activeInHierarchy))
            {
                choicePanelButtonLabel.fontStyle = FontStyles.Bold;
            }
            else
            {
                choicePanelButtonLabel.fontStyle = FontStyles.Normal;
            }
        }
    }

    /// <summary>
    /// When the Toggle is turned off, then all modules are accessible. 
    /// When the Toggle is turned on, then the module button is visible and in addition to that only the first category (warm-up) is accessible.
    /// </summary>
    /// <param name="isOn"></param>
    public void OnAccessLimitedToggleChanged(bool isOn)
    {
        // The modules button appears only when limiting is on and the limit toggle itself is
        // visible, which FillPatientData allows only for therapists.
        modulesButton.SetActive(isOn && accessLimitedToggle.gameObject.activeInHierarchy);
    }

    /// <summary>
    /// Rebuilds both module lists on each opening. Destroy removes old entries at the end of the
    /// frame, and new panels are sorted by the working set. Their callbacks move modules in and out
    /// of accessibleModules; nothing reaches the patient until Continue.
    /// </summary>
    public void OnModuleButtonClicked()
    {
        centerPanelModuleChoice.SetActive(true);
        foreach (Transform child in accessibleModulesList)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in inaccessibleModulesList)
        {
            Destroy(child.gameObject);
        }

        foreach (List<GlobalConst.HA_TrainModule> groupMember in GlobalConst.MODULE_GROUP_MEMBERS)
        {
            foreach (GlobalConst.HA_TrainModule module in groupMember)
            {
                GameObject moduleButtonContainer = null;
                if (accessibleModules.ModuleIsAccessible(module))
                {
                    moduleButtonContainer = Instantiate(patientEditModulePanelPrefab, accessibleModulesList);
                }
                else
                {
                    moduleButtonContainer = Instantiate(patientEditModulePanelPrefab, inaccessibleModulesList);
                }
                moduleButtonContainer.GetComponent<PatientEditModulePanelScript>().InitializeModulePanel(module, accessibleModulesList, inaccessibleModulesList,
                    delegate (GlobalConst.HA_TrainModule inaccecibleModule) { accessibleModules.Sub(inaccecibleModule); },
                    delegate (GlobalConst.HA_TrainModule accecibleModule) { accessibleModules.Add(accecibleModule); }
                    );
            }
        }

    }


    /// <summary>
    /// The condition reads as "no chosen user, or a patient whose stored value differs". Example:
    /// editing a patient with a large cursor stored and switching the toggle off updates the
    /// new-patient default. Loading the same stored value leaves that default alone.
    /// </summary>
    public void OnMousecursorToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.LargeMousecursor != isOn)
        {
            GlobalConst.Pref_New_Pat_Large_Mousecursor = isOn;
        }
    }

    public void OnUseGamepointsToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.UseGamepoints != isOn)
        {
            GlobalConst.Pref_New_Pat_Use_Gamepoints = isOn;
        }

        // Switching game points off also clears and locks the leaderboard toggle, since the
        // leaderboard depends on points.
        showLeaderboardToggle.interactable = isOn;
        if (!isOn)
        {
            showLeaderboardToggle.isOn = false;
        }
    }

    public void OnAutoContinueToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.UseAutoContinue != isOn)
        {
            GlobalConst.Pref_New_Pat_AutoContinue = isOn;
        }
    }

    public void OnShowLeaderboardToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.ShowLeaderboard != isOn)
        {
            GlobalConst.Pref_New_Pat_Show_Leaderboard = isOn;
        }
    }

    public void OnShowMotivationToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.ShowMotivation != isOn)
        {
            GlobalConst.Pref_New_Pat_Show_Motivation = isOn;
        }
    }

    public void OnSpeakTextsToggleChanged(bool isOn)
    {
        if (UserDataSaver.instance.choosenUser == null || UserDataSaver.instance.choosenUser.patient != null && UserDataSaver.instance.choosenUser.patient.SpeakTexts != isOn)
        {
            GlobalConst.Pref_New_Pat_Speak_Texts = isOn;
        }
    }

    public void OnGDPRButtonClicked()
    {
        centerPanelGDPR.SetActive(!centerPanelGDPR.activeInHierarchy);
    }

    /// <summary>
    /// Records consent and closes the panel; the user still has to press Continue to save.
    /// </summary>
    public void OnGDPRYesButtonClicked()
    {
        informedConsentGDPR = true;
        centerPanelGDPR.SetActive(false);
        acceptGDPRToogle.isOn = true;
    }

    /// <summary>
    /// Deletes the logged-in account after a yes/no confirmation. The check is repeated because the
    /// button state may be stale.
    /// </summary>
    public void OnDeleteUserButtonClicked()
    {
        HA_User loggedinUser = UserDataSaver.instance.loggedinUser;
        if (!ShouldShowDeleteUserButton())
            return;

        AskForConfirmation(TP.GetValue("Delete User Confirmation"),
            delegate()
            {
                // The return target is set to LoginScene before the delete starts, so backing out
                // of this flow lands on login.
                SceneFader.instance.ReplaceSceneToReturn("LoginScene");
                messagePanel.gameObject.SetActive(false);
                SceneFader.instance.ShowLoadingPanel(0);
                StartCoroutine(ObdaRo.General.DelteHeadAppUser(loggedinUser, delegate(string displayTxt, string url)
                {
                    SceneFader.instance.HideLoadingPanel();
                    // The memorized token is cleared before logging out so the login scene does
                    // not log the deleted account straight back in; the server's text and URL are
                    // ignored.
                    UserDataSaver.instance.MemorizedLoginToken = null; //Otherwise we end up in an endless loop ...
                    ObdaRo.General.LogoutUser();
                    SceneFader.instance.LoadScene("LoginScene");
                }));
            },
            delegate()
            {
                messagePanel.gameObject.SetActive(false);
            }
            );
    }

    /// <summary>
    /// Shows a two-button panel, check for yes and prohibit for no; each callback has to hide the
    /// panel itself, as both callers do.
    /// </summary>
    void AskForConfirmation(string displayMsgTxt, UnityEngine.Events.UnityAction yesCallback, UnityEngine.Events.UnityAction noCallback)
    {
        HeadAppButton.ButtonDescription[] buttonList = new HeadAppButton.ButtonDescription[]
              {
                    new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON,"",0,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,yesCallback),
                    new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON,"",0,HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,HeadAppButton.ButtonDescription.Branding.Branded,noCallback),
              };
        messagePanel.ShowMessage(displayMsgTxt, true, buttonList, 0, 0, 0, TextAlignmentOptions.Center);
    }

    public void OnGDPRNoButtonClicked()
    {
        informedConsentGDPR = false;
        acceptGDPRToogle.isOn = false;
        // Declining consent quits the application; Application.Quit has no effect in the Unity
        // editor.
        Application.Quit();
    }

    public void OnAcceptGDPRToogleChanged(bool isOn)
    {
        // Any change of the consent toggle flips the GDPR panel's visibility.
        OnGDPRButtonClicked();
    }

    public void OnHeadAppIconClicked()
    {
        // Hidden debug switch: the header icon toggles whether culture codes are shown next to the
        // speech labels on the next fill.
        ShowPatientLangDebugHelper = !ShowPatientLangDebugHelper;
        Debug.LogFormat("Set ShowPatientLangDebugHelper to {0}", ShowPatientLangDebugHelper);   
    }
}
