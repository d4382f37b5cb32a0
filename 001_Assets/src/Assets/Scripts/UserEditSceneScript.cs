/*
 * Drives the therapist account form, which registers a new account or edits the logged-in one
 * depending on whether UserDataSaver holds a logged-in user. Start picks the return scene and
 * field order, then fills the form either at once or after an asynchronous country hint. The
 * continue handler validates input in a fixed order, copies the fields onto the user, and saves if
 * anything changed; for a new account it also logs in before moving to the patient list. Messages
 * use one panel whose single button runs a stored URL and callback, kept in fields shared by
 * DisplayMessage and OnMessagePanelButtonClicked.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;

using ObdaRo;


public class UserEditSceneScript : MonoBehaviour
{
  public TMP_InputField emailInputField;
  public TMP_InputField passwordInputField;
  public TMP_InputField passwordRepeatInputField;
  public TMP_InputField facilityInputField;
  public TMP_InputField therapistPhoneInputField;
  public TMP_InputField therapistFirstnameInputField;
  public TMP_InputField therapistNameInputField;
  public TMP_InputField therapistStreetInputField;
  public TMP_InputField therapistZIPInputField;
  public TMP_InputField therapistCityInputField;
  public GameObject messagePanel;
  public GameObject teamButton;
  public GameObject logoButton;
  public Toggle acceptToogle;
  public TMP_Text logoImageIdText;
  public TMP_Text headlineText;
  public TMP_Text countryDropdownLabel;
  public Slider logoSizeSlider;
  public Transform zIPPanel; // German postcode is pushed in front of city, while e.g. US PostalCode has to wait for city

  public TMP_Dropdown countryDropdown;
  public TMP_Dropdown salutationDropdown;
  public Toggle selfTrainingToggle;
  public Button OpenTosButton;
  public Button DeleteUserButton;

  /// <summary>
  /// Once HandleEmailAddressInUse sets this, nothing in this script clears it. Every later
  /// dismissal of the message panel then leads to LoginScene instead of running the stored URL and
  /// callback.
  /// </summary>
  private bool backToLogin = false;

  /// <summary>
  /// Token fetched when the self-training toggle is switched on. It is only applied to
  /// SelfTrainingPrefs when the form is continued.
  /// </summary>
  private string SelfTrainingTherapistTokenToSet;


  private TMPMessagePanel messageScript;

  /// <summary>
  /// Pending actions for the message panel's button, set by DisplayMessage and consumed once by
  /// OnMessagePanelButtonClicked.
  /// </summary>
  private Action afterMessagePanelCallFunc = null;
  private string afterMessagePanelShowURL = null;

  void Start()
  {
    TP.InitalizeScene("HeadApp");

    messageScript = messagePanel.GetComponent<TMPMessagePanel>();

    // Checked before ReplaceSceneToReturn below overwrites the return scene, so the headline
    // suffix reflects how the scene was entered.
    if (SceneFader.instance.SceneToReturn == "LoginScene")
    {
      headlineText.text += " " + TP.GetValue("PatientEditScene", "HeadAppRegistrationAdd", -1);
    }

    if (UserDataSaver.instance.loggedinUser == null)
    {
      SceneFader.instance.ReplaceSceneToReturn("LoginScene");
    }
    else
    {
      SceneFader.instance.ReplaceSceneToReturn("PatientListScene");
    }

    if (GlobalConst.GetSystemUnityLocale() == "de-DE")
    { // Use Germany specific flow for PLZ + Ort
      zIPPanel.SetAsFirstSibling();
    }
    else
    {
      zIPPanel.SetAsLastSibling();
    }

    if (UserDataSaver.instance.loggedinUser == null)
    {// New user will be created, we want to choose country based upon system data
      StartCoroutine(General.SignupCountryHint((PaymentCountry countryHint) =>
      {
        FillUserData(countryHint);
      }));
    }
    else
    {
      FillUserData();
    }
  }
  private void FillUserData(PaymentCountry countryDropdownPreselect = null)
  {
    // Prefill values are consumed once: they are cleared after use so a later visit does not show
    // them again.
    if (!String.IsNullOrEmpty(RegisterData.EmailPrefillValue))
    {
      emailInputField.text = RegisterData.EmailPrefillValue;
      RegisterData.EmailPrefillValue = "";
    }

    if (!String.IsNullOrEmpty(RegisterData.PasswordPrefillValue))
    {
      passwordInputField.text = RegisterData.PasswordPrefillValue;
      RegisterData.PasswordPrefillValue = "";
    }

    HA_User user = UserDataSaver.instance.loggedinUser;

    PaymentCountry.FillDropDown(countryDropdown, user, countryDropdownPreselect);

    salutationDropdown.ClearOptions();
    salutationDropdown.AddOptions(TP.GetValueListSplit("Salutations", ';', -1));

    DeleteUserButton.gameObject.SetActive(false);

    if (user != null)
    {
      emailInputField.text = user.userEmail;
      // Existing users see the placeholder "unchanged" instead of their password.
      // OnContinueButtonClicked leaves the password alone while the field still holds it.
      passwordInputField.text = unchanged;
      passwordRepeatInputField.text = unchanged;
      facilityInputField.text = user.userFacility;
      therapistPhoneInputField.text = user.userPhone;
      therapistNameInputField.text = user.userCode;
      therapistFirstnameInputField.text = user.firstName;

      // Selects the option whose text equals the stored salutation. If none matches, the dropdown
      // keeps whatever selection remained after its options were refilled.
      for (int i = 0; i < salutationDropdown.options.Count; i++)
      {
        if (salutationDropdown.options[i].text == user.salutation)
        {
          salutationDropdown.value = i;
          break;
        }
      }

      therapistStreetInputField.text = user.userStreet;
      therapistZIPInputField.text = user.userZIP;
      therapistCityInputField.text = user.userCity;

      selfTrainingToggle.gameObject.SetActive(user.SubscriptionCoverage == SubscriptionCoverage.PatientAtClinicAndHome);
      selfTrainingToggle.isOn = SelfTrainingPrefs.IsSelftrainingDevice;
    }
    else
    {
      selfTrainingToggle.gameObject.SetActive(false); // We do not want to allow anybody to create a selftraining account
      selfTrainingToggle.isOn = false;
    }

    bool userPresent = UserDataSaver.instance.loggedinUser != null;
    acceptToogle.isOn = userPresent; // when a user is already present the accept state is automatically accepted

    teamButton.SetActive(false);
    logoButton.SetActive(user != null);
  }

  private TextParser TP { get { return TextParser.Instance; } }

  private string unchanged = "unchanged";

  private void HandleEmailAddressInUse()
  {
    emailInputField.Select();
    DisplayMessage(TP.GetValue("UserExists"), null, null);
    UserDataSaver.instance.MemorizedEmail = emailInputField.text;
    backToLogin = true;
    return;
  }
  public void OnContinueButtonClicked()
  {
    if (acceptToogle.isOn == false)
    {
      DisplayMessage(TP.GetValue("AcceptTerms"), null, () =>
      {
        acceptToogle.Select();
      });
      return;
    }

    // The checks run in this order, and each failure shows a message and returns; the callback
    // puts focus back on the offending control once the message is dismissed. Only the first
    // password field is trimmed before validation.
    emailInputField.text = emailInputField.text.Trim();
    if (!GlobalConst.IsValidEmail(emailInputField.text))
    {
      DisplayMessage(TP.GetValue("ProvideCorrectEmail"), null, () =>
      {
        emailInputField.Select();
      });
      return;
    }

    passwordInputField.text = passwordInputField.text.Trim();
    if (!GlobalConst.IsValidPassword(passwordInputField.text, passwordRepeatInputField.text))
    {
      DisplayMessage(TP.GetValue("PasswordError"), null, () =>
      {
        passwordInputField.Select();
      });
      return;
    }

    bool creatingNewUser = false;
    if (UserDataSaver.instance.loggedinUser == null)
    {
      // Only the locally held user collection is searched for the address here.
      if (UserDataSaver.instance.hA_User_Collection.FindUserByEmail(emailInputField.text) != null)
      {
        HandleEmailAddressInUse();
        return;
      }

      // The user object is created before the mandatory field check. On failure that check resets
      // loggedinUser to null, so the next attempt is again treated as a new registration.
      UserDataSaver.instance.loggedinUser = new HA_User(HA_UserKind.ukTherapist);
      creatingNewUser = true;
    }

    TMP_InputField[] mandatoryFields = new TMP_InputField[]
    {
      therapistNameInputField,
      therapistFirstnameInputField,
      facilityInputField
    };

    foreach (TMP_InputField inputField in mandatoryFields)
    {
      inputField.text = inputField.text.Trim();
      if (String.IsNullOrEmpty(inputField.text))
      {
        // A copy for the deferred focus callback, which runs only after the message is dismissed.
        var localIF = inputField;
        if (creatingNewUser)
        {
          UserDataSaver.instance.loggedinUser = null;
        }
        DisplayMessage(TP.GetValue("ProvideMinimumData"), null, () =>
        {
          localIF.Select();
        });
        return;
      }
    }

    HA_User user = UserDataSaver.instance.loggedinUser;
    user.SetUserEmail(emailInputField.text);
    if (passwordInputField.text != unchanged)
    {
      user.SetUserPassword(passwordInputField.text);
    }
    user.SetUserFacility(facilityInputField.text);
    user.SetUserPhone(therapistPhoneInputField.text);
    user.SetUserCode(therapistNameInputField.text);
    user.SetFirstName(therapistFirstnameInputField.text);
    user.SetSalutation(salutationDropdown.captionText.text);
    user.SetUserStreet(therapistStreetInputField.text);
    user.SetUserZIP(therapistZIPInputField.text);
    user.SetUserCity(therapistCityInputField.text);
    // The country is taken from the dropdown's visible label text rather than its index.
    user.SetUserCountry(countryDropdownLabel.text);
    user.SetUserHasAcceptedTermsOfService(acceptToogle.isOn);

    user.TherapistLogoWidthPercent = Mathf.RoundToInt(logoSizeSlider.value);

    // A pending token from the toggle takes priority. With no token and the toggle off,
    // self-training is cleared. With the toggle on and no new token, the existing setting stays.
    if (!String.IsNullOrEmpty(SelfTrainingTherapistTokenToSet))
    {
      SelfTrainingPrefs.Set(user, SelfTrainingTherapistTokenToSet);
    }
    else if (!selfTrainingToggle.isOn)
    {
      SelfTrainingPrefs.Unset();
    }
    if (user.GetDataSetChanged())
    {
      UserDataSaver.instance.SaveLoggedinUser(!string.IsNullOrEmpty(UserDataSaver.instance.earlierEnteredLicensecode), (ObdaRo.SaveUserSuccessResult saveResult) =>
      {
        DisplayMessage(saveResult.displayMsgTxt, saveResult.urlToOpen, () =>
        {
          if (creatingNewUser)
          {
            // A new account is logged in with the password just entered, so the login token can be
            // memorized before the patient list loads.
            StartCoroutine(General.LoginUser(user.userEmail, passwordInputField.text.Trim(), this, (LoginResult loginResult) =>
            {
              if (loginResult.status == LoginResultStatus.LoggedIn)
              {
                UserDataSaver.instance.loggedinUser = loginResult.user;
                UserDataSaver.instance.hA_User_Collection.hA_Users.Add(UserDataSaver.instance.loggedinUser);

                UserDataSaver.instance.MemorizeLogin = true;
                UserDataSaver.instance.MemorizedLoginToken = General.LoginToken;

                LoadNextScene();
              }
              else
              {
                Debug.LogError("Error while logging in user that we just created.");

                string messageString;
                switch (loginResult.status)
                {
                  case LoginResultStatus.UnknownEMail:
                    messageString = TP.GetValue("ProvideCorrectEmail");
                    break;
                  case LoginResultStatus.WrongPassword:
                    messageString = TP.GetValue("PasswordError");
                    // Both password fields are emptied so the user must type the password again.
                    passwordInputField.text = "";
                    passwordRepeatInputField.text = "";
                    break;
                  default:
                    messageString = TP.GetValue("LoginScene", "BadConnectionPleaseRetry");
                    break;
                }
                messageScript.ShowMessage(messageString);
              }
            }));
          }
          else
          {
            LoadNextScene();
          }
        });
      }, HandleEmailAddressInUse);

    }
    else
    {
      // Nothing changed on the user, so nothing is sent and the scene moves on directly.
      LoadNextScene();
    }
  }

  private void LoadNextScene()
  {
    // Requires loggedinUser to be set; every caller in this script reaches this point only after a
    // user has been assigned.
    UserDataSaver.instance.MemorizedEmail = UserDataSaver.instance.loggedinUser.userEmail;

    SceneFader.instance.LoadScene("PatientListScene");
  }

  public void OnTeamButtonClicked()
  {
  }

  public void OnTOSButtonClicked()
  {
    GlobalConst.OpenInNewTab(TP.GetValue("TermsURL"));
    // Opening the terms counts as accepting them, so the toggle is switched on.
    acceptToogle.isOn = true;
  }

  public void OnDeleteUserButtonClicked()
  {
    HA_User user = UserDataSaver.instance.loggedinUser;

    if (user == null) { return; }

    AskForConfirmation(TP.GetValue("Delete User Confirmation"), () =>
    {
      // The return scene is set to LoginScene before the deletion starts. The completion callback
      // ignores the returned text and URL, clears the memorized token and logs out.
      SceneFader.instance.ReplaceSceneToReturn("LoginScene");
      messagePanel.SetActive(false);

      SceneFader.instance.ShowLoadingPanel(0);
      StartCoroutine(General.DelteHeadAppUser(user, (displayTxt, url) =>
      {
        SceneFader.instance.HideLoadingPanel();
        UserDataSaver.instance.MemorizedLoginToken = null;
        ObdaRo.General.LogoutUser();
        SceneFader.instance.LoadScene("LoginScene");
      }));

    }, () =>
    {
      messagePanel.SetActive(false);
    });
  }

  public void OnMessagePanelButtonClicked()
  {
    messagePanel.SetActive(false);
    // backToLogin takes precedence; when it is set, the stored URL and callback are neither run
    // nor cleared.
    if (backToLogin)
    {
      SceneFader.instance.LoadScene("LoginScene");
    }
    else
    {
      if (afterMessagePanelShowURL != null)
      {
        GlobalConst.OpenInNewTab(afterMessagePanelShowURL);
      }

      if (afterMessagePanelCallFunc != null)
      {
        afterMessagePanelCallFunc();
      }
      // Cleared after running so each stored action runs at most once per message.
      afterMessagePanelCallFunc = null;
      afterMessagePanelShowURL = null;

    }
  }

  private void AskForConfirmation(string displayMsgTxt, UnityEngine.Events.UnityAction yesCallback, UnityEngine.Events.UnityAction noCallback)
  {
    HeadAppButton.ButtonDescription[] desc = new HeadAppButton.ButtonDescription[]
    {
      new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, "", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, yesCallback),
      new HeadAppButton.ButtonDescription(GlobalConst.PROHIBIT_ICON, "", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, noCallback),
    };

    messageScript.ShowMessage(displayMsgTxt, buttons: desc);
  }


  private void DisplayMessage(string displayMsgTxt, string urlToOpen, Action toCallAfterMessage)
  {
    if (String.IsNullOrEmpty(urlToOpen))
    {
      this.afterMessagePanelShowURL = null;
    }
    else
    {
      this.afterMessagePanelShowURL = urlToOpen;
    }

    this.afterMessagePanelCallFunc = toCallAfterMessage;

    // An empty message skips the panel and runs the stored URL and callback at once, as if the
    // panel's button had been pressed.
    if (String.IsNullOrEmpty(displayMsgTxt))
    {
      OnMessagePanelButtonClicked();
      return;
    }

    HeadAppButton.ButtonDescription[] desc = new HeadAppButton.ButtonDescription[]
    {
      new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, "", 0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelButtonClicked),
    };

    messageScript.ShowMessage(displayMsgTxt, buttons: desc);
  }

  public void OnSelfTrainingToggleChanged(bool newVal)
  {
    // Setting the toggle to the value already stored in SelfTrainingPrefs, as FillUserData does,
    // changes nothing.
    if (newVal == SelfTrainingPrefs.IsSelftrainingDevice)
    {
      return;
    }

    if (newVal == false)
    {
      SelfTrainingTherapistTokenToSet = null;
    }
    else
    {
      SceneFader.instance.ShowLoadingPanel(0);
      StartCoroutine(General.PrepareSelfTrainingLogin((selfTrainingTherapistID) =>
      {
        SceneFader.instance.HideLoadingPanel();
        // Stored as pending only; OnContinueButtonClicked later passes it to
        // SelfTrainingPrefs.Set.
        SelfTrainingTherapistTokenToSet = selfTrainingTherapistID;
      }));
    }
  }
}
