/*
 * Drives the login screen. On first run it asks for the home or professional variant and can check
 * an optional license code. It then restores a remembered session or takes an email and password,
 * and on success moves to the next scene according to the user kind. Start runs once;
 * ContinueStart either opens the version choice and stops, or prepares the form and tries an
 * automatic login, and the version buttons call ContinueStart again once a choice is stored.
 * Server calls run as coroutines whose callbacks hide the shared loading panel and lead into
 * ProcessLoginResult or InnerLoginUser, while state such as the remembered email, the login token
 * and the logged-in user lives in the UserDataSaver singleton.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using ObdaRo;
using HA;

public class LoginSceneScript : MonoBehaviour
{
    public HeadAppButton eyeButton;
    public TMP_InputField emailInputField;
    public TMP_InputField passwordInputField;
    public TMP_InputField emailRetypeInputField;
    public TMP_InputField serverAddressInputField;
    public TMP_InputField userChangePasswordInputField;
    public Button serverAddressOKButton;
    public Toggle rememberMeCheckbox;
    public Toggle changeUserKindCheckbox;
    public GameObject panelMessage;
    public GameObject termsOfServiceAcceptPanel;
    public GameObject lowerButtonsPanel;
    public GameObject panelConfirmEmail;
    public GameObject panelVersionChoice;
    public GameObject twoButtonPanel;
    public GameObject areYouSurePanel;
    public GameObject changeVersionButton;
    public GameObject changeServerButton;
    public TMPMessagePanel tmpMessagePanel;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI versionInfoText;
    public TextMeshProUGUI welcomeText;
    public TextMeshProUGUI versionText;
    public TMP_Text homeVersionButtonText;
    public TMP_Text sureQuestionText;
    public TMP_Text proVersionButtonText;
    public TMP_Text versionQuestionText;
    public TextMeshProUGUI youEmailText;
    public TextMeshProUGUI PatIDLabelText;
    public RectTransform leftSidePanel;
    /// <summary>
    /// StartupAutologinOnline's blank-form path activates one of these two panels and deactivates
    /// the other: the email/password panel normally, the patient ID panel on a self-training
    /// device.
    /// </summary>
    public GameObject rightSideStandardPanel;
    public GameObject rightSideSelftrainingPanel;
    /// <summary>
    /// Self-training login field; OnPatIDLoginButtonClicked lowercases it and accepts only four hex
    /// digits.
    /// </summary>
    public TMP_InputField patIDInputField;
    /// <summary>
    /// Optional license code on the version choice panel; it is cleared in Awake, in Start and
    /// whenever the version choice opens, so an earlier entry never carries over.
    /// </summary>
    public TMP_InputField licensecodeInput;
    public TextMeshProUGUI patIDErrorText;
    public TextMeshProUGUI patIDInputFieldPlaceholder;
    public Button patIDLoginButton;
    public Button SelfTrainingToTheraLoginButton;
    public GameObject completeScreenPanel;
    public GameObject applePanel;
    public GameObject licensecodeLabelPanel;
    public GameObject licensecodeInputPanel;
    /// <summary>
    /// Only ForgetThatUserDidKeyboardInput is called on it here, once in ContinueStart before the
    /// automatic login attempt.
    /// </summary>
    public FranticClickingDetector franticClickingDetector;

    private bool fieldIsMissing()
    {
        // Only these four references are checked; Start, OnShowPasswordButtonClicked and
        // OnLoginButtonClicked return early when one is missing, skipping the rest of their work.
        if ((eyeButton == null) ||
            (emailInputField == null) ||
            (passwordInputField == null) ||
            (rememberMeCheckbox == null))
        {
            Debug.LogError("passwordInputField or emailInputField or rememberMeCheckbox not set in inspector");
            return true;
        }
        return false;
    }

    private void Awake()
    {
        //Fix for Linux TMP input field crash on interupt
        Thread.CurrentThread.CurrentCulture = new CultureInfo(GlobalConst.GetSystemUnityLocale());
        Debug.Log("CurrentThread.CurrentCulture: " + Thread.CurrentThread.CurrentCulture.Name);

        // Cleared in Awake, before Start runs, so a serialized or leftover value never reaches the
        // license check.
        licensecodeInput.text = string.Empty;
    }

    private void Start()
    {
        // Each {n} picks an argument by position, so the lines print device name (0), operating
        // system (3), system memory (4), graphics memory (1) and max texture size (2).
        Debug.Log(
            string.Format(
                @"SystemInfo deviceName: {0}
operatingSystem: {3}
systemMemorySize {4}
graphicsMemorySize: {1}
maxTextureSize: {2}", 
                    SystemInfo.deviceName, 
                    SystemInfo.graphicsMemorySize, 
                    SystemInfo.maxTextureSize,
                    SystemInfo.operatingSystem,
                    SystemInfo.systemMemorySize));
        
        // Runs before the inspector check below, so the version and server line is filled even
        // when Start returns early.
        UpdateVersionInfoText();

        if (fieldIsMissing())
            return;

        // The server change button and applePanel are set hidden here, and nothing else in this
        // class shows them again.
        changeVersionButton.SetActive(true);
        changeServerButton.SetActive(false);
        applePanel.SetActive(false);

        TP.InitalizeScene("HeadApp", true, TextParser.TTSButtonKind.Visible);

        // Clears the fader's list of scenes to return to, so this screen starts with no return
        // path queued.
        SceneFader.instance.ForgetScenesToReturn();

        SelfUpdater.StartSelfUpdateChecking(SceneFader.instance);
        // A null texture restores the default cursor; ForceSoftware makes it drawn in software.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);

        // Reset earlierEnteredLicenecode
        UserDataSaver.instance.earlierEnteredLicensecode = null;
        // Both the stored license code and the field are cleared on each Start, so returning to
        // this scene forgets any code entered before.
        licensecodeInput.text = string.Empty;

        // Everything that depends on the chosen version lives in ContinueStart, so the version
        // buttons can rerun it after a choice is stored.
        ContinueStart();
    }

    private void ContinueStart()
    {
        // With no known version kind the choice panel opens and setup stops here;
        // OnHomeVersionClicked, and YesImSureClicked when no conversion is requested, call
        // ContinueStart again after storing the choice.
        if (!UserDataSaver.instance.VersionKindIsKnown)
        {
            OnChangeVersionButtonClicked();
            return;
        }

        panelVersionChoice.SetActive(false);

        // Password starts hidden with the matching eye icon, keeping the icon-based toggle in
        // OnShowPasswordButtonClicked in step with the field.
        eyeButton.Icon = GlobalConst.EYE_ICON;
        passwordInputField.contentType = TMP_InputField.ContentType.Password;

        // Remember-me and the email are restored from UserDataSaver; StartupAutologinOnline and
        // SetWelcomeText both read this restored checkbox.
        rememberMeCheckbox.isOn = UserDataSaver.instance.MemorizeLogin;
        string email = UserDataSaver.instance.MemorizedEmail;
        Debug.Log(string.Format("setting email: {0} (length: {1})", email, email.Length));
        emailInputField.text = email;
        emailInputField.textComponent.enabled = false; // otherwise place holder font sometimes gets used for the caret (the vertical line before the first char)
        Canvas.ForceUpdateCanvases(); // This is necessary to get rid of a dangling caret that is sometimes shown although the emailInputField deactivated
        emailInputField.textComponent.enabled = true;

        SelectEmailInputField();

        // Without remember-me the stored token is dropped and the session logged out, so
        // StartupAutologinOnline finds no token and shows the blank form.
        if (!rememberMeCheckbox.isOn)
        {
            DoHandleLogout();
        }

        franticClickingDetector.ForgetThatUserDidKeyboardInput();

        StartupAutologinOnline();

    }

    /// <summary>
    /// Validates the license code field in stages and always reports through
    /// onCheckFinished(errorMarker, normalizedCode), where an empty marker means success. Example:
    /// an empty field gives (empty, empty), so no code is acceptable; "12345" gives ("Error LC
    /// Length", empty); six or more characters failing the checksum give ("Error LC CheckSum",
    /// empty); a code the server rejects gives ("Error LC Used", empty); otherwise the marker is
    /// empty and the normalized code is passed.
    /// </summary>
    private IEnumerator CheckLicenseCodeInput(Action<string, string> onCheckFinished)
    {
        // The trimmed text is written back into the field, so the user sees the value that was
        // checked.
        licensecodeInput.text = licensecodeInput.text.Trim();
        if (string.IsNullOrEmpty(licensecodeInput.text))
        {
            onCheckFinished(string.Empty, string.Empty);
            yield break;
        }

        bool licenscodeIsValid = licensecodeInput.text.Length >= 6;
        if (!licenscodeIsValid)
            { onCheckFinished("Error LC Length", string.Empty); yield break; }

        // getting rid of symbols like "-"
        HA.Tuple<bool, string> codeRes = ByteTools.VerifyOnlineLicenseCodeChecksum(licensecodeInput.text);
        // Item a is the checksum verdict; item b is the normalized code that is sent to the server
        // and handed back on success.
        licenscodeIsValid = codeRes.a;
        string normalizedLicCode = codeRes.b;
        if (!licenscodeIsValid)
            { onCheckFinished("Error LC CheckSum", string.Empty ); yield break; }

        // The loading panel stays up across the server call; the callback hides it and overwrites
        // licenscodeIsValid with the server verdict, and the yield waits for that nested coroutine
        // before the check below reads it.
        SceneFader.instance.ShowLoadingPanel();
        yield return StartCoroutine(ObdaRo.Purchases.CheckLicenseCodeUse(normalizedLicCode, (bool codeIsGood) =>
                {
                    SceneFader.instance.HideLoadingPanel();
                    licenscodeIsValid = codeIsGood;
                }));

        if (!licenscodeIsValid)
            { onCheckFinished("Error LC Used", string.Empty); yield break; }

        onCheckFinished(string.Empty, normalizedLicCode);
    }

    private void StartupAutologinHomeOffline()
    {
    }

    // one button version
    private void ShowMessageAndQuit(string msg)
    {
        HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[1] {
            new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, ApplicationQuit)
        };

        // The single button's action quits the application, so the panel never returns to the
        // login form.
        tmpMessagePanel.ShowMessage(msg, true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top); // full fade in right here
        // no fade out since closing app
    }

    private void StartupAutologinProOffline()
    {
    }

    /// <summary>
    /// Continues a restored session. An editor note from the server is shown instead of logging in;
    /// otherwise OnLoginButtonClicked receives the restored user ID, which skips the email and
    /// password checks and goes straight to InnerLoginUser.
    /// </summary>
    private void HandleLoadUserDataFromLastTimeResult(ReadUserSuccessResult loadUserRes, bool isAfterSignInWithAppleRegistration = false)
    {
        Debug.Log("Successfully logged in user from last time: " + loadUserRes.user.userID);
        SceneFader.instance.HideLoadingPanel();
        if (!string.IsNullOrWhiteSpace(loadUserRes.displayMsgTxt)) // an editor note is present
        {
            ShowLoginResult(loadUserRes.displayMsgTxt, loadUserRes.urlToOpen);
        }
        else
        {
            OnLoginButtonClicked(loadUserRes.user.userID, isAfterSignInWithAppleRegistration);  // login with automatically read user, which should already be logged into the server
        }
    }

    /// <summary>
    /// Hides the loading panel, then drops the stored token and logs out, so the next start does
    /// not try the automatic login again.
    /// </summary>
    private void HandleLoadUserDataFromLastTimeError()
    {
        Debug.LogError("Failed to continue session from last time. Forcing user to log in again.");
        SceneFader.instance.HideLoadingPanel();
        DoHandleLogout();
    }

    private void StartupAutologinOnline()
    {
        // Automatic login needs all four: the auto-login setting, remember-me on, a stored login
        // token, and a device not set up for self-training. Self-training devices therefore always
        // get the blank patient ID form.
        if (UserDataSaver.instance.DoAutoLogin && rememberMeCheckbox.isOn && !string.IsNullOrEmpty(UserDataSaver.instance.MemorizedLoginToken) && !SelfTrainingPrefs.IsSelftrainingDevice)
        {
            // automatically continue the session from the last time -> same as clicking login button after user presence was verified and loggin token was used to obtain the user      
            SceneFader.instance.ShowLoadingPanel();
            // The lambda leaves out the second parameter of HandleLoadUserDataFromLastTimeResult,
            // so on this path the registration flag stays false.
            StartCoroutine(UserDataSaver.instance.LoadUserDataFromLastTime(
                                        loadUserRes => HandleLoadUserDataFromLastTimeResult(loadUserRes),
                                        HandleLoadUserDataFromLastTimeError));
        }
        else
        {
            // just present the blank login screen
            if(SelfTrainingPrefs.IsSelftrainingDevice)
            {
                rightSideStandardPanel.SetActive(false);
                rightSideSelftrainingPanel.SetActive(true);
                // Focus goes straight to the patient ID field and any earlier error text is
                // cleared.
                patIDInputField.Select();
                patIDErrorText.text = "";
            }
            else
            {
                rightSideStandardPanel.SetActive(true);
                rightSideSelftrainingPanel.SetActive(false);
                if (!string.IsNullOrEmpty(emailInputField.text)) // Just a trick to cause the user to have activated the email field at some point even if that first email/password pair fails. This will force the "Find me" dialog to appear on the next failed try.
                {
                    EventSystem.current.SetSelectedGameObject(passwordInputField.gameObject, null);
                    passwordInputField.OnPointerClick(new PointerEventData(EventSystem.current));
                }
            }
            // Welcome text is set only on this blank-form path, not while an automatic login is
            // pending.
            SetWelcomeText();
            // Don't update this.franticClickingDetector. This would cause the first failed email/password attempt to open the fin me dialog always.
        }
    }


    // Game End and back Handling

    public static void ApplicationQuit()
    {
        // Application.Quit has no effect in the Unity editor; in a built player it closes the
        // application.
        Application.Quit();
    }

    /// <summary>
    /// Chooses the welcome and version texts by variant. Professional uses the pro markers, with a
    /// branding-specific alternative for the version text; home uses the patient markers and
    /// appends " Selftraining" on self-training devices, giving "Welcome Text PatVersion
    /// Selftraining".
    /// </summary>
    private void SetWelcomeText()
    {
        // Top description of LoginScene, depending on device type

        if (UserDataSaver.instance.ProfessionalVersion)
        {
            TP.SetTextToMarker(welcomeText, "Welcome Text ProfVersion");
            TP.SetTextToMarker(versionText, 
                HABranding.isGaldatixBranding ? "Pro Version Text Galdatix Branding" : "Pro Version Text");
        }
        else
        {
            string welcomeTextMarker = "Welcome Text PatVersion";
            if(SelfTrainingPrefs.IsSelftrainingDevice)
            {
                welcomeTextMarker += " Selftraining";
            }
            TP.SetTextToMarker(welcomeText, welcomeTextMarker);
            TP.SetTextToMarker(versionText, "Home Version Text");
        }

        // speak left side section only if there is no autologin in process (don't read out on flash then fade out again)
        if(!rememberMeCheckbox.isOn || string.IsNullOrEmpty(UserDataSaver.instance.MemorizedLoginToken))
            TP.SpeakTextOfAllChilds(leftSidePanel.gameObject);
    }

    // onClick Functions

    public void OnShowPasswordButtonClicked()
    {
        if (fieldIsMissing())
            return;

        // Icon and content type switch together, so the icon records whether the password is
        // visible; Select keeps focus in the field after the button click.
        if (eyeButton.Icon == GlobalConst.EYE_ICON)
        {
            eyeButton.Icon = GlobalConst.EYE_SLASH_ICON;
            passwordInputField.contentType = TMP_InputField.ContentType.Standard;
            passwordInputField.Select();
        }
        else
        {
            eyeButton.Icon = GlobalConst.EYE_ICON;
            passwordInputField.contentType = TMP_InputField.ContentType.Password;
            passwordInputField.Select();
        }
    }


    /// <summary>
    /// Finishes a login once a user object is known. A normal login with an email and a
    /// confirmation date between the minimum and now goes to the email confirmation panel: the user
    /// is stored but no token is memorized. Otherwise the token is memorized only with remember-me
    /// and the user is routed. Unaccepted terms open the terms panel, patients go to module choice
    /// or, after registration, patient edit, and therapists go to the patient list.
    /// </summary>
    private void InnerLoginUser(HA_User loggedinUser, bool isSelfTrainingLogin = false, bool isAfterSignInWithAppleRegistration = false)
    {
        // Example: a confirmation date left at DateTime.MinValue fails the first comparison, so
        // that user is not asked to confirm; a date one day in the past with an email set leads to
        // AskForEmailConfirmation.
        if (loggedinUser.userEmailConfirmDate > DateTime.MinValue && loggedinUser.userEmailConfirmDate < DateTime.Now && !string.IsNullOrEmpty(loggedinUser.userEmail) && !isSelfTrainingLogin)
        {
            UserDataSaver.instance.loggedinUser = loggedinUser;
            AskForEmailConfirmation(loggedinUser.userEmail);
        }
        else
        {
            // General.LoginToken is kept only when remember-me is on; a null token is what keeps
            // StartupAutologinOnline from logging in automatically next time.
            UserDataSaver.instance.MemorizedLoginToken = rememberMeCheckbox.isOn ? General.LoginToken : null;

            UserDataSaver.instance.loggedinUser = loggedinUser;

            if (UserDataSaver.instance.loggedinUser.userKind == GlobalConst.UserKind.FlutterKind_ValuePatient)
            {
                UserDataSaver.instance.choosenUser = loggedinUser; // if the logged in user is a patient then he/she is also the chosen user
            }

            // Self-training logins bypass the terms check and continue as if the terms were
            // accepted.
            if (UserDataSaver.instance.loggedinUser.userHasAcceptedTermsOfService || isSelfTrainingLogin)
            {
                if (UserDataSaver.instance.loggedinUser.userKind == GlobalConst.UserKind.FlutterKind_ValuePatient)
                {
                    if (isAfterSignInWithAppleRegistration)
                    {
                        // The static flag is set before the scene load so PatientEditScene can
                        // read it once loaded.
                        PatientEditSceneScript.isAfterSignInWithAppleRegistration = true;
                        SceneFader.instance.LoadScene(GlobalConst.SceneName.PatientEditScene.ToString());
                    }
                    else
                        SceneFader.instance.LoadScene(GlobalConst.SceneName.ModuleChoiceScene.ToString());
                }
                else // therapist
                {
                    SelfTrainingPrefs.HandleTherapistLogin(loggedinUser);
                    // The patient list is cleared so it is not carried over from an earlier login.
                    UserDataSaver.instance.currentPatList = null;
                    SceneFader.instance.LoadScene(GlobalConst.SceneName.PatientListScene.ToString());
                }
            }
            else // User needs to accept TermsOfService
            {
                // The lower buttons stay hidden while the terms panel is open; each of the three
                // buttons handled in OnTermsButtonClicked shows them again.
                lowerButtonsPanel.SetActive(false);
                termsOfServiceAcceptPanel.SetActive(true);
            }
        }
    }

    private TextParser TP
    {
        // Shorthand for the text parser singleton that supplies the localized strings and speech
        // used here.
        get { return TextParser.Instance; }
    }

    public void OnLoginButtonClickedUI()
    {
        if (SelfUpdater.ShouldShowAgressiveUpdateOffer()) // forcing update dialog is shown even if pat interacted before full self update check is finished.
        {
            // Two choices: install now starts the installer and quits; skip records the choice
            // with SelfUpdater and continues with the normal login.
            HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(
                        GlobalConst.CHECK_ICON,
                        TP.GetValue("InstallSelfUpdateNow"),
                        autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                        optAction: delegate
                            {
                                SelfUpdater.StartUpdateInstaller();
                                LoginSceneScript.ApplicationQuit();
                            }),
                new HeadAppButton.ButtonDescription(
                        GlobalConst.PROHIBIT_ICON,
                        TP.GetValue("SkipSelfUpdate"),
                        autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                        optAction: delegate
                            {
                                SelfUpdater.UserWantsToSkipUpdate();
                                OnLoginButtonClicked();
                            }),
            };

            tmpMessagePanel.ShowMessage(TP.GetValue("SelfUpdateStartingNow"), true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top);
        }
        else
        {
            OnLoginButtonClicked();
        }
    }

    /// <summary>
    /// Maps a server LoginResult to the UI. An unknown email copies the form into the registration
    /// prefill and offers retry or register, and a wrong password offers the same two choices.
    /// Connection problems show the server text or a localized fallback, and an unknown
    /// self-training ID shows the patient ID error with its growing lockout. Every other status is
    /// handled as success.
    /// </summary>
    private void ProcessLoginResult(LoginResult loginResult, bool isSelfTrainingLogin = false)
    {
        // Hidden first, since each branch below either shows a dialog or leaves the scene.
        SceneFader.instance.HideLoadingPanel();

        if (loginResult.status == LoginResultStatus.UnknownEMail)
        {
            // prefill email info
            RegisterData.EmailPrefillValue = emailInputField.text;
            RegisterData.PasswordPrefillValue = passwordInputField.text;

            ShowUnknownEmailMsg();
        }
        else if (loginResult.status == LoginResultStatus.WrongPassword)
        {
            ShowWrongPasswordMsg();
        }
        else if (loginResult.status == LoginResultStatus.OtherConnectionProblem)
        {
            if (string.IsNullOrEmpty(loginResult.displayMsgTxt))
                loginResult.displayMsgTxt = string.Format(TP.GetValue("BadConnectionPleaseRetry"), loginResult.detailedErrorMsg);

            ShowLoginResult(loginResult.displayMsgTxt, loginResult.urlToOpen);
        }
        else if (loginResult.status == LoginResultStatus.UnknownSelfTrainingLoginID)
        {
            StartCoroutine(ShowPatIDError("PatID LoginError Unknown"));
        }
        else // login was successful
        {
            Debug.Log("Successfully logged in " + loginResult.user.userID.Val);

            // User and patient are cached by ID before any note is shown, so a later login by user
            // ID can find the user in this collection.
            UserDataSaver.instance.hA_User_Collection.AddOrReplaceByID(loginResult.user);
            UserDataSaver.instance.hA_Patient_Collection.AddOrReplaceByID(loginResult.user.patient);

            // With an editor note the login stops at the note dialog; its button only opens the
            // optional URL and closes the panel.
            if (!string.IsNullOrWhiteSpace(loginResult.displayMsgTxt)) // an editor note is present
            {
                ShowLoginResult(loginResult.displayMsgTxt, loginResult.urlToOpen);
            }
            else
            {
                InnerLoginUser(loginResult.user, isSelfTrainingLogin);
            }
        }
    }


    /// <summary>
    /// Two modes. With a set alreadyLoggedInUserID the cached user goes to InnerLoginUser without a
    /// server call; otherwise the form is validated and sent to the server. In both modes the email
    /// is lowercased, trimmed and written back to the field, and the password is trimmed.
    /// </summary>
    public void OnLoginButtonClicked(HA_DataID alreadyLoggedInUserID = null, bool isAfterSignInWithAppleRegistration = false)
    {
        if (fieldIsMissing())
            return;

        var email = emailInputField.text = emailInputField.text.Trim().ToLower();
        passwordInputField.text = passwordInputField.text.Trim();

        if ((alreadyLoggedInUserID != null) && alreadyLoggedInUserID.IsSet())
        {
            HA_User loggedinUser = UserDataSaver.instance.hA_User_Collection.FindUserByID(alreadyLoggedInUserID);

            bool isSelfTrainingLogin = false;
            InnerLoginUser(loggedinUser, isSelfTrainingLogin, isAfterSignInWithAppleRegistration);
        }
        else
        {
            // make sure offline logins are blocked for other email address
            if (UserDataSaver.instance.MemorizedEmail != email)
            {
                // This runs before the empty-field checks, so even an empty email replaces the
                // memorized address and clears the token.
                UserDataSaver.instance.MemorizedEmail = email;
                UserDataSaver.instance.MemorizedLoginToken = null;
            }

            if (email == "")
            {
                tmpMessagePanel.FadeMessage(TP.GetValue("EmptyEmailField"), highlightTextParts:true);
            }
            else if (passwordInputField.text == "")
            {
                tmpMessagePanel.FadeMessage(TP.GetValue("EmptyPasswordField"), highlightTextParts:true);
            }
            else
            {
                SceneFader.instance.ShowLoadingPanel();
                // ProcessLoginResult is called without the self-training flag, so this path always
                // goes through the email confirmation and terms checks.
                StartCoroutine(General.LoginUser(email, passwordInputField.text, this, loginResult => ProcessLoginResult(loginResult)));
            }
        }
    }

    public void OnRememberMeChanged(bool onOff)
    {
        // Persisted on each toggle; ContinueStart reads it back into the checkbox on the next
        // start.
        UserDataSaver.instance.MemorizeLogin = onOff;
    }

    public void OnForgottenPasswordButtonClicked()
    {
        // Same trim and lowercase as the login, but the result is not written back to the field.
        string email = emailInputField.text.Trim().ToLower();

        if (string.IsNullOrEmpty(email))
        {
            tmpMessagePanel.ShowMessage(TP.GetValue("EmptyEmailField"), highlightTextParts: true);
            return;
        }

        // The first callback is the sent case: it shows the server's custom text or the standard
        // notice, and its OK button opens the returned URL in a new tab when asked to. The second
        // callback is the unknown-email case and offers retry or registration, as after a failed
        // login.
        StartCoroutine(ObdaRo.General.SendPasswordResetEmail(email, (doDisplayCustomTxtMsg, customTxtMsg, openBrowser, url) =>
            {
                HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription(
                            GlobalConst.CHECK_ICON,
                            autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                            optAction: delegate
                            {
                                if (openBrowser)
                                    {
                                        GlobalConst.OpenInNewTab(url);
                                    }
                                tmpMessagePanel.gameObject.SetActive(false);
                            }),
                };
                    
                if (doDisplayCustomTxtMsg)
                {
                    tmpMessagePanel.ShowMessage(customTxtMsg, true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top);
                }
                else
                {
                    tmpMessagePanel.ShowMessage(TP.GetValue("PasswortResetLinkSent"), true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top);
                }
            },
                       () =>
            {
                HeadAppButton.ButtonDescription[]  buttonDescriptions = new HeadAppButton.ButtonDescription[] {
                    new HeadAppButton.ButtonDescription(
                            GlobalConst.CHECK_ICON,
                            TP.GetValue("EmailPasswordRetry"),
                            autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                            optAction: delegate { tmpMessagePanel.gameObject.SetActive(false);}),
                    new HeadAppButton.ButtonDescription(
                            GlobalConst.EMPTY_FILE_ICON,
                            TP.GetValue("EmailPasswordRegister"),
                            autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                            optAction: delegate { OnRegisterButtonClicked();}),
                };

                tmpMessagePanel.ShowMessage(string.Format(TP.GetValue("UnknownEmail"), email), true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top);
            }));
    }


    /// <summary>
    /// Both social login buttons only show a fixed notice with no buttons; no login is attempted.
    /// </summary>
    public void OnLoginGoogleButtonClicked()
    {
        tmpMessagePanel.ShowMessage("Ein Login über Google wird bald zur Verfügung stehen", true, null, 0f, 0, 0, TextAlignmentOptions.Top);
    }

    public void OnLoginFacebookButtonClicked()
    {
        tmpMessagePanel.ShowMessage("Ein Login über Facebook wird bald zur Verfügung stehen", true, null, 0f, 0, 0, TextAlignmentOptions.Top);
    }

    /// <summary>
    /// The token is cleared locally first, so automatic login stays off at the next start whatever
    /// LogoutUser does.
    /// </summary>
    public void DoHandleLogout()
    {
        UserDataSaver.instance.MemorizedLoginToken = null;
        General.LogoutUser();
    }

    public void OnRegisterButtonClicked()
    {
        // Logs out first so registration starts without a session; the target scene depends on the
        // stored version kind.
        DoHandleLogout();

        if (UserDataSaver.instance.ProfessionalVersion)
            SceneFader.instance.LoadScene(GlobalConst.SceneName.UserEditScene.ToString());
        else
            SceneFader.instance.LoadScene(GlobalConst.SceneName.PatientEditScene.ToString());
    }

    public void OnTermsButtonClicked()
    {
        // Dispatches on the name of the currently selected GameObject, so each button's name in
        // the scene must match one of these three strings exactly; any other name does nothing and
        // leaves the panel open.
        GameObject clickedGameObj = EventSystem.current.currentSelectedGameObject;

        switch (clickedGameObj.name)
        {
            case "TOS Read Button":
                // Reading opens the terms in a new tab and closes the panel without accepting, so
                // the user is asked again on the next login.
                GlobalConst.OpenInNewTab(TP.GetValue("TermsURL"));

                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);
                break;

            case "TOS Decline Button":

                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);
                // Declining does not log out; it shows a notice and returns to the login buttons.
                tmpMessagePanel.ShowMessage(TP.GetValue("TOSDeclinedMessage"), highlightTextParts:true, delay:10);
                break;

            case "TOS Accept Button":

                termsOfServiceAcceptPanel.SetActive(false);
                lowerButtonsPanel.SetActive(true);

                // hand this over to the database:

                UserDataSaver.instance.loggedinUser.SetUserHasAcceptedTermsOfService(true);
                // The flag is set locally, then saved once without retry; the scene changes only
                // in the save callback, patients to module choice and all other kinds to the
                // patient list.
                UserDataSaver.instance.SaveLoggedinUser(false /*don't retry if it fails now*/, loggedInUser =>
                    {
                        if (UserDataSaver.instance.loggedinUser.userKind == GlobalConst.UserKind.FlutterKind_ValuePatient)
                            SceneFader.instance.LoadScene(GlobalConst.SceneName.ModuleChoiceScene.ToString());
                        else
                            SceneFader.instance.LoadScene(GlobalConst.SceneName.PatientListScene.ToString());
                    }); 
                break;
        }
    }

    public void OnEmailInputFieldEndEdit(string text)
    {
        // End-edit also fires when focus is lost; checking for Enter in this frame makes only
        // Enter move focus on to the password field.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            passwordInputField.ActivateInputField();
            passwordInputField.Select();
        }
    }

    public void OnPasswordInputFieldEndEdit(string text)
    {
        // Same Enter check as for the email field; here Enter submits the form as the login button
        // does.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnLoginButtonClicked();
        }
    }

    public void OnPatIDInputFieldEndEdit(string text)
    {
        // Enter submits the patient ID, as the patient ID login button does.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            OnPatIDLoginButtonClicked();
        }
    }

    private void AskForEmailConfirmation(string email)
    {
        // Shows the confirmation panel prefilled with the user's address, trimmed and lowercased,
        // so OnResendEmailButton can tell whether it was edited.
        panelConfirmEmail.SetActive(true);

        emailRetypeInputField.text = email.Trim().ToLower();
    }

    public void OnEndHeadAppButton()
    {
        // Quitting from the confirmation panel closes the app without completing the login.
        panelConfirmEmail.SetActive(false);
        ApplicationQuit();
    }

    public void OnChangeEmailButton()
    {
        // Resets the form for a different account: remember-me off, email cleared and focused.
        panelConfirmEmail.SetActive(false);
        rememberMeCheckbox.isOn = false;
        emailInputField.text = "";
        SelectEmailInputField();
    }

    private void SelectEmailInputField()
    {
        emailInputField.Select();
    }

    public void OnResendEmailButton()
    {
        // An empty retype field does nothing.
        if (string.IsNullOrEmpty(emailRetypeInputField.text.Trim()))
            return;

        string lowerCaseTrimmedNewMail = emailRetypeInputField.text.Trim().ToLower();
        bool mailWasChanged = lowerCaseTrimmedNewMail != UserDataSaver.instance.loggedinUser.userEmail.Trim().ToLower();
        if(!mailWasChanged)
        {
            // Mail was not changed, resend to last known mail: pass null as parameter.
            lowerCaseTrimmedNewMail = null;
        }

        // The coroutine is not awaited; the panel closes and the message appears at once.
        StartCoroutine(General.ResendEMailVerificationMsg(UserDataSaver.instance.loggedinUser, lowerCaseTrimmedNewMail));

        // jump to first part of "Is OK" dialog

        panelConfirmEmail.SetActive(false);

        string logoutMessageTxt = TP.GetValue("ConfirmationEmailResent");
        if (mailWasChanged)
        {
            logoutMessageTxt += "\n\n" + TP.GetValue("ConfirmationChangedAddress"); ;
            // The login field gets the trimmed retyped address without lowercasing;
            // OnLoginButtonClicked lowercases it on the next attempt.
            emailInputField.text = emailRetypeInputField.text.Trim();
        }

        tmpMessagePanel.ShowMessage(logoutMessageTxt, true, null, 0f, 0, 0, TextAlignmentOptions.Top);
    }

    public void OnChangeVersionButtonClicked()
    {
        // Opens the version choice; the on-screen-keyboard preference is switched off first, then
        // WhenInAppPurchasesReady waits one frame before the panel texts are built.
        HaPlayerPrefs.SetBool("EditOnTochAlwaysOpensOnScreenKeyboard", false);

        SceneFader.instance.ShowLoadingPanel();
        StartCoroutine(WhenInAppPurchasesReady(() =>
        {
            SceneFader.instance.HideLoadingPanel();
            // The price info stays empty, so both texts are formatted with an empty {0} and the
            // branch below always runs, keeping all but the last three characters: a 20-character
            // text keeps its first 17.
            string homeVersionPriceInfo = string.Empty;
            homeVersionButtonText.text = string.Format(TP.GetValue("Home Version Button Text"), homeVersionPriceInfo);
            proVersionButtonText.text = string.Format(TP.GetValue(HABranding.isGaldatixBranding ? "Pro Version Button Text Galdatix Branding" : "Pro Version Button Text"), homeVersionPriceInfo);
            if (string.IsNullOrEmpty(homeVersionPriceInfo))
            {
                // removes the delimiter and the line end tag
                homeVersionButtonText.text = homeVersionButtonText.text.Remove(homeVersionButtonText.text.Length - 3);
                proVersionButtonText.text = proVersionButtonText.text.Remove(proVersionButtonText.text.Length - 3);
            }

            // The two-button view is restored in case an earlier OnProVersionClicked left the
            // are-you-sure panel open.
            twoButtonPanel.SetActive(true);
            areYouSurePanel.SetActive(false);
            panelVersionChoice.SetActive(true);

            // Reset earlierEnteredLicenecode
            UserDataSaver.instance.earlierEnteredLicensecode = null;
            licensecodeInput.text = string.Empty;
            // Reset to black because a failed license check turns this text red with an error
            // marker.
            versionQuestionText.text = TP.GetValue("Version Question Text");
            versionQuestionText.color = Color.black;
        }));
    }

    public void OnChangeServerButtonClicked()
    {
        // Shows the address field, prefilled, together with its OK button;
        // OnChangeServerOKButtonClicked hides both again.
        serverAddressInputField.text = ObdaRo.APIServerAddrs.GetAddrInputFieldPrefill();
        serverAddressInputField.gameObject.SetActive(true);
        serverAddressOKButton.gameObject.SetActive(true);
    }

    public void OnChangeServerOKButtonClicked()
    {
        serverAddressInputField.gameObject.SetActive(false);
        serverAddressOKButton.gameObject.SetActive(false);
        // Switches to the trimmed address, then refreshes the version line so it shows the chosen
        // server.
        ObdaRo.APIServerAddrs.SwitchToThis(serverAddressInputField.text.Trim());
        UpdateVersionInfoText();
    }

    public void OnHomeVersionClicked()
    {
        // An empty license code passes the check, so the home version can be chosen without a code
        // and the stored code becomes an empty string. An error marker is shown in red and focus
        // returns to the code field.
        StartCoroutine(CheckLicenseCodeInput((string errorMarker, string normalizedLicCode) =>
            {
                if (errorMarker != string.Empty)
                {
                    versionQuestionText.text = TP.GetValue(errorMarker);
                    versionQuestionText.color = Color.red;
                    licensecodeInput.Select();
                    return;
                }

                UserDataSaver.instance.earlierEnteredLicensecode = normalizedLicCode;
                UserDataSaver.instance.ProfessionalVersion = false;
                // ContinueStart now finds the version kind known and goes on to the login form.
                ContinueStart();
            }));
    }

    public void OnProVersionClicked()
    {
        // After a passing license check, the switch to professional happens at once when no email
        // is remembered or the professional version is already set. Otherwise an are-you-sure
        // panel offers to convert the remembered account to a therapist, with conversion
        // preselected and the login password copied in.
        StartCoroutine(CheckLicenseCodeInput((string errorMarker, string normalizedLicCode) =>
            {
                if (errorMarker != string.Empty)
                {
                    versionQuestionText.text = TP.GetValue(errorMarker);
                    versionQuestionText.color = Color.red;
                    licensecodeInput.Select();
                    return;
                }

                UserDataSaver.instance.earlierEnteredLicensecode = normalizedLicCode;
                if (string.IsNullOrEmpty(UserDataSaver.instance.MemorizedEmail) || UserDataSaver.instance.ProfessionalVersion)
                {
                    YesImSureClicked();
                }
                else // an email address to convert from pat to therapist seems to be known
                {
                    twoButtonPanel.SetActive(false);
                    areYouSurePanel.SetActive(true);
                    sureQuestionText.text = TP.GetValue(HABranding.isGaldatixBranding ? "Sure Question Text Galdatix Branding" : "Sure Question Text");
                    changeUserKindCheckbox.isOn = true;
                    userChangePasswordInputField.text = passwordInputField.text;
                    TP.SetTextToValue(youEmailText, string.Format(TP.GetValue("You Email Text"), UserDataSaver.instance.MemorizedEmail));
                }
            }));
    }

    public void YesImSureClicked()
    {
        // The professional choice is stored first. Conversion runs only with the checkbox on and a
        // remembered email; on login failure it sets the home version back.
        UserDataSaver.instance.ProfessionalVersion = true;
        if (changeUserKindCheckbox.isOn && !string.IsNullOrEmpty(UserDataSaver.instance.MemorizedEmail))
            ChangeUserKindToTherapistOnServer(UserDataSaver.instance.MemorizedEmail, userChangePasswordInputField.text);
        else
            ContinueStart();
    }

    // Messages and Buttons

    // default version
    private void ShowUnknownEmailMsg()
    {
        // Both buttons wait for a click; register logs out and opens the registration scene for
        // the current version.
        HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[2] {
            new HeadAppButton.ButtonDescription(
                    GlobalConst.CHECK_ICON,
                    TP.GetValue("EmailPasswordRetry"),
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    optAction: delegate { tmpMessagePanel.gameObject.SetActive(false);}),
            new HeadAppButton.ButtonDescription(
                    GlobalConst.EMPTY_FILE_ICON,
                    TP.GetValue("EmailPasswordRegister"),
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    optAction: delegate {
                        OnRegisterButtonClicked();
                    })
        };
        // {0} in the localized text receives the email field's content.
        tmpMessagePanel.ShowMessage(string.Format(TP.GetValue("UnknownEmail"), emailInputField.text), true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top); // full fade in right here
    }

    // default version
    private void ShowWrongPasswordMsg()
    {
        // Unlike the unknown-email dialog, the retry button here uses AKimmediate as its
        // auto-continue kind, while register stays manual.
        HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[2] {
            new HeadAppButton.ButtonDescription(
                    GlobalConst.CHECK_ICON,
                    TP.GetValue("EmailPasswordRetry"),
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKimmediate,
                    optAction: delegate { tmpMessagePanel.gameObject.SetActive(false);}),
            new HeadAppButton.ButtonDescription(
                    GlobalConst.EMPTY_FILE_ICON,
                    TP.GetValue("EmailPasswordRegister"),
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    optAction:   delegate { OnRegisterButtonClicked(); })
        };

        tmpMessagePanel.ShowMessage(string.Format(TP.GetValue("WrongPassword"), emailInputField.text), true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.  Top); // full fade in right here
    }

    // default version
    private void ShowLoginResult(string displayMsgTxt, string urlToOpen)
    {
        // One OK button that opens the URL when one was given and then closes the panel; used for
        // editor notes and connection errors.
        HeadAppButton.ButtonDescription[] buttonDescriptions = new HeadAppButton.ButtonDescription[1] {
            new HeadAppButton.ButtonDescription(
                    GlobalConst.CHECK_ICON,
                    autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual,
                    optAction: delegate
                    {
                        if (!string.IsNullOrEmpty(urlToOpen))
                            Application.OpenURL(urlToOpen);
                        tmpMessagePanel.gameObject.SetActive(false);
                    }),
        };

        tmpMessagePanel.ShowMessage(displayMsgTxt, true, buttonDescriptions, 0f, 0, 0, TextAlignmentOptions.Top);
    }

    /// <summary>
    /// Logs in with the remembered email and the password from the are-you-sure panel, then
    /// converts that account. Each login failure shows the same dialog as a normal login and sets
    /// ProfessionalVersion back to false; ContinueStart is not rerun, and the version choice panel
    /// stays hidden.
    /// </summary>
    private void ChangeUserKindToTherapistOnServer(string emailAddress, string password)
    {
        SceneFader.instance.ShowLoadingPanel();
        panelVersionChoice.SetActive(false);
        StartCoroutine(General.LoginUser(emailAddress, password, this, loginResult =>
            {
                if (loginResult.status == LoginResultStatus.UnknownEMail)
                {
                    SceneFader.instance.HideLoadingPanel();
                    RegisterData.EmailPrefillValue = emailAddress;
                    RegisterData.PasswordPrefillValue = password;
                    ShowUnknownEmailMsg();
                    UserDataSaver.instance.ProfessionalVersion = false;
                }
                else if (loginResult.status == LoginResultStatus.WrongPassword)
                {
                    SceneFader.instance.HideLoadingPanel();
                    ShowWrongPasswordMsg();
                    UserDataSaver.instance.ProfessionalVersion = false;
                }
                else if (loginResult.status == LoginResultStatus.OtherConnectionProblem)
                {
                    SceneFader.instance.HideLoadingPanel();
                    if (string.IsNullOrEmpty(loginResult.displayMsgTxt))
                        loginResult.displayMsgTxt = string.Format(TP.GetValue("BadConnectionPleaseRetry"), loginResult.detailedErrorMsg);
                    ShowLoginResult(loginResult.displayMsgTxt, loginResult.urlToOpen);
                    UserDataSaver.instance.ProfessionalVersion = false;
                }
                else // login was successful -> convert this user from pat to thera
                {
                    // The welcome text is switched before the conversion so it already shows the
                    // professional wording.
                    SetWelcomeText(); // since it is now known to be the therpist version
                    // Three callbacks: success rereads the user by the current login token and
                    // finishes through InnerLoginUser with the converted user; the second shows
                    // the cannot-convert message naming this email; the third only hides the
                    // loading panel.
                    StartCoroutine(ObdaRo.General.ConvertLoggedInPat2Thera(
                            () => StartCoroutine(ObdaRo.General.ReadUserByLoginToken(
                                    ObdaRo.General.LoginToken, readUserResult =>
                                        {
                                            SceneFader.instance.HideLoadingPanel();
                                            // The reread user replaces the cached one, so the
                                            // collection holds the converted kind.
                                            UserDataSaver.instance.hA_User_Collection.AddOrReplaceByID(readUserResult.user);
                                            InnerLoginUser(readUserResult.user);
                                        },
                                        () =>
                                        {
                                            SceneFader.instance.HideLoadingPanel();
                                            Debug.LogError("Error while reading user that was converted from patient to therapist.");
                                        })),
                            () =>
                                {
                                    SceneFader.instance.HideLoadingPanel();
                                    tmpMessagePanel.ShowMessage(string.Format(TP.GetValue("CantConvertPatientOfTherapist"), emailAddress), highlightTextParts:true);
                                },
                            () =>
                                {
                                    SceneFader.instance.HideLoadingPanel();
                                }));
                }
            }));
    }

    public void OnChangeUserKindCheckbox(bool isOn)
    {
        // The password field is needed only for conversion, so it is visible exactly while the
        // checkbox is on.
        userChangePasswordInputField.gameObject.SetActive(isOn);
    }

    #region HA-Branded Version

    /// <summary>
    /// Waits one frame and then runs the callback if one was given; nothing else is awaited here.
    /// </summary>
    private IEnumerator WhenInAppPurchasesReady(Action whenReadyCallback)
    {
        yield return null;

        if (whenReadyCallback != null)
        {
            whenReadyCallback();
        }
    }

    #endregion

    #region Selftraining

    /// <summary>
    /// Lockout in seconds after a patient ID error. It doubles on each error and nothing in this
    /// class resets it, so errors one, two and three lock the button for 1, 2 and 4 seconds.
    /// </summary>
    private int showPatIDErrorWaitTime = 1;
    public void OnPatIDLoginButtonClicked()
    {
        // Normalized to lowercase and written back before the checks.
        patIDInputField.text = patIDInputField.text.Trim().ToLower();

        if(patIDInputField.text.Length != 4)
        {
            StartCoroutine(ShowPatIDError("PatID LoginError Length"));

            return;
        }

        // First, primitive check to exclude non 0..9,a..f characters.
        try
        {
            // Any four characters that parse as hex pass, so "0a1f" (4127) passes and "0g1f"
            // throws; four hex digits reach at most 0xFFFF, which fits in an int.
            int dummy = int.Parse(patIDInputField.text, System.Globalization.NumberStyles.HexNumber);
        }
        catch
        {
            StartCoroutine(ShowPatIDError("PatID LoginError Wrong"));

            return;
        }

        SceneFader.instance.ShowLoadingPanel();

        // The self-training therapist token stored on the device is sent along, and the server may
        // return a new one.
        StartCoroutine(ObdaRo.General.SelfTrainingLoginUser(patIDInputField.text, SelfTrainingPrefs.GetSelfTrainingTherapistToken(), this,
            (loginResult, newSelfTrainingTherapistToken) =>
            {
                if(loginResult.status == LoginResultStatus.LoginSuccessful && !String.IsNullOrEmpty(newSelfTrainingTherapistToken))
                {
                    // If contacting the server was successful, store the newly received value as SELF
                    // TRAINING THERAPIST TOKEN in SelfTrainingPrefs that are persisted within the
                    // current training device's UserPreferences.
                    SelfTrainingPrefs.Set(newSelfTrainingTherapistToken);
                }

                // The self-training flag skips the email confirmation and terms checks in
                // InnerLoginUser.
                ProcessLoginResult(loginResult, isSelfTrainingLogin:true);
            }));
    }

    /// <summary>
    /// Keeps focus in the field, shows and speaks the localized error, and disables the login
    /// button for the current lockout before doubling it.
    /// </summary>
    private IEnumerator ShowPatIDError(string errorMarker)
    {
        patIDInputField.ActivateInputField();
        TP.SetTextToMarker(patIDErrorText, errorMarker);
        TP.AddTextToSpeakList(patIDErrorText.text);
        patIDLoginButton.interactable = false;
        yield return new WaitForSeconds(showPatIDErrorWaitTime);
        showPatIDErrorWaitTime *= 2;
        patIDLoginButton.interactable = true;
    }

    public void SelfTrainingToTherapistLoginButtonClicked()
    {
        // Lets a therapist on a self-training device use the email form; only the panels switch.
        rightSideSelftrainingPanel.SetActive(false);
        rightSideStandardPanel.SetActive(true);
    }

    public void OnInstructionsForUseButtonClicked()
    {
        // The link comes from the localized texts, so it can differ by language.
        GlobalConst.OpenInNewTab(TP.GetValue("InstructionsForUseLink"));
    }

    #endregion  // Selftraining

    private void UpdateVersionInfoText()
    {
        string serverAddrDisplay = APIServerAddrs.GetChosenServerDisplay();
        // Example: with GUI version V and server display "test" the line reads "V •
        // <color="red">test</color>", TextMeshPro rich text that colors the server name; an empty
        // display leaves just V.
        string formCodeVersion = GlobalConst.GetGUIVersionString() + (string.IsNullOrEmpty(serverAddrDisplay) ? "" : " • <color=\"red\">" + serverAddrDisplay + "</color>");
        versionInfoText.text = formCodeVersion;
    }

#region Apple Login Things

    public void OnAppleLoginButtonClicked()
    {
    }

#endregion // Apple Login Things
}
