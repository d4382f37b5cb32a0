using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using static GlobalConst;
using EvnoRioDataStructures;
using HAExtensionMethods;

public class ModuleChoiceSceneScript : MonoBehaviour
{
    #region Public Interface

    #region Scene Setup

    // As Variable
    public TextMeshProUGUI headlineText, switchToAllButtonText, switchToGroupsButtonText;
    public GameObject switchToAllButtonIcon, switchToGroupsButtonIcon;
    public TextMeshProUGUI versionInfoText;
    public TextMeshProUGUI voicePanelText;
    public Button evnoRioIconButton;
    public TMPMessagePanel messagePanel;
    public GameObject resultsButton, screeningResultsButton, highscoreButton, patientDataButton, voicePanel, topVoicePanel;
    public GameObject largeButtonsPanel, smallButtonsPanel, planButtonsPanel, topScreenFilterPanel;
    public RectTransform planBtnParentPanel;
    public GameObject evnoRioIcon, backButton, helpButton;
    public GameObject SelfUpdatePanel;
    public OfflineLicenseChallengeScript offlineLicenseChallengeScript;
    public GameObject middleVoicePanel;
    public EvnorioInputModule keyboardInput;
    public TextMeshProUGUI patientDataIconText, patientDataButtonText;
    public TMP_Dropdown voicesDropdown;
    public Slider volumeSlider;
    public GameObject volumePanel;
    public Slider rateSlider;
    public Texture2D largeMouseCursor;

    // As Prefab
    public GameObject groupTabPanelPrefab;
    public GameObject moduleButtonPanelPrefab;
    public RectTransform gridWithScrollableButtons, largeButtonsTabsPanel, innerLargeButtonsPanel;
    public Scrollbar moduleButtonsScrollbar, newModuleButtonsScrollbar;
    public ScrollRect moduleButtonsScrollrect;
    public GameObject switchViewPanel;
    public Button updateButton;

    public Image themeChoiceIconImage;
    public GameObject buyLicenseButton, therapyPlanButton, doScreeningBtn;

    #endregion Scene Setup

    #region Therapy Plan

    [SerializeField]
    private Toggle repeatPlanToogle, enablePlanToggle;

    [SerializeField]
    private Toggle[] planKindToggle;

    [SerializeField]
    private ToggleGroup planKindToggleGroup;

    [SerializeField]
    private Toggle limitDurationToggle, classicViewToggle;

    [SerializeField]
    private TextMeshProUGUI limitDurationLabel, currentMonthText;

    [SerializeField]
    private GameObject monthText;

    [SerializeField]
    private Slider durationSlider;

    [SerializeField]
    private HeadAppButton minusOneMonthButton, plusOneMonthButton;

    [SerializeField]
    private GameObject moduleChoicePanel, newModuleChoicePanel, therapyPlanPanel, bottomPanel;

    [SerializeField]
    private Transform therapyPlanCalendarContent, therapyPlanModulesContent;

    [SerializeField]
    private Scrollbar therapyPlanCalendarScrollbarVertical;

    [SerializeField]
    private GameObject theraCalDayEntryPrefab, theraCalModuleEntryPrefab;

    [SerializeField]
    private ModuleChoiceRightclickMenuScript calClickMenu;

    [SerializeField]
    private TextMeshProUGUI planMsgText;

    [SerializeField]
    private RectTransform pauseProgressBar;

    [SerializeField]
    private GameObject therapyPlanPanelSetup, therapyPlanPanelModules;
    private CanvasGroup therapyPlanPanelModulesCG;

    [SerializeField]
    private GridLayoutGroup newModuleButtonsGrid;
    RectTransform newModuleButtonsGridRT;

    [SerializeField]
    private ModuleFilterScript filterMenu;

    [SerializeField]
    private TextMeshProUGUI filterResultText;

    [SerializeField]
    private Toggle EvnoRioGroupToggle, NEUROvitalisGroupToggle;

    [SerializeField]
    private GameObject openVideosBtnParent;

    [SerializeField]
    private GameObject copyCLPButton, pasteCLPButton;

    #endregion Therapy Plan

    #endregion Public Interface

    #region Class Settings

    private TextParser TP { get { return TextParser.Instance; } }
    DateTime calendarCurrentDate;
    DateTime calendarMinDate;
    DateTime calendarMaxDate;
    CultureInfo currentCulture;
    HA_User choosenUser, loggedinUser;
    bool limitedModuleAccess;
    GameObject completeScreenPanel;
    readonly string[] LOGOSOUNDRES = new string[] {"Soundlogo EvnoRio Zupfer 03"};
    const string SOUND_LOGO_VOLUME_KEY = "SOUND_LOGO_VOLUME_KEY";
    DateTime iconClickTime = DateTime.MinValue;
    string Screeing_Message_SwithOff_Date = "Screeing_Message_SwithOff_Date";

    bool showingInvoicePaymentMessage;
    #endregion

    #region Module Group Tabs
    List<Image> groupTabButtonImages = new List<Image>();
    const string MODULECHOICE_GROUPS_ARE_ACTIVE = "MODULECHOICE_GROUPS_ARE_ACTIVE";
    const string MODULECHOICE_CLASSIC_MODE_ACTIVE = "MODULECHOICE_CLASSIC_MODE_ACTIVE";
    const string MODULECHOICE_ACTIVE_GROUP = "MODULECHOICE_ACTIVE_GROUP";
    const int NUM_MODULE_GROUPS = 6;

    #endregion Module Group Tabs

    #region Module Buttons Scrollbar

    bool saveModuleButtonsScrollbarPosition = false;
    const string MODULECHOICE_SCROLLBAR_VALUE = "MODULECHOICE_SCROLLBAR_VALUE";

    #endregion Module Buttons Scrollbar

    string Show_EvnoRio_Plan_Entries = "ShowEvnoRioPlanEntries";
    string Show_NV_Plan_Entries = "ShowNVPlanEntries";
    const string MODULECHOICE_LAST_CHOOSEN_MODULE = "MODULECHOICE_LAST_CHOOSEN_MODULE";
    const string sCalendarModuleDurationValue = "sCalendarModuleDurationValue";
    List<string> moduleFilterShorts;
    enum EnabledPanels { none, moduleChoice, newModuleChoice, therapyPlan, planButtons }
    List<KeyValuePair<HA_TrainModule, TrainingRecommendation>> sortedTrainingList;

    void EnablePanels(EnabledPanels panels)
    {
        moduleChoicePanel.SetActive(panels == EnabledPanels.moduleChoice);
        newModuleChoicePanel.SetActive(panels == EnabledPanels.newModuleChoice);

        classicViewToggle.enabled = panels == EnabledPanels.moduleChoice || panels == EnabledPanels.newModuleChoice;
        topScreenFilterPanel.SetActive(panels == EnabledPanels.newModuleChoice && !messagePanel.gameObject.activeInHierarchy);
        therapyPlanPanel.SetActive(panels == EnabledPanels.therapyPlan);
        planButtonsPanel.SetActive(panels == EnabledPanels.planButtons);
        bottomPanel.SetActive(panels != EnabledPanels.none);
    }

    private void Awake()
    {
        choosenUser = uds.choosenUser;
        loggedinUser = uds.loggedinUser;
        themeChoiceIconImage.color = HABranding.mainColor;
        completeScreenPanel = therapyPlanPanel.transform.parent.gameObject;
        newModuleButtonsGridRT = newModuleButtonsGrid.gameObject.GetComponent<RectTransform>();
        therapyPlanPanelModulesCG = therapyPlanPanelModules.GetComponent<CanvasGroup>();
        currentCulture = CultureInfo.CreateSpecificCulture(GlobalConst.GetSystemUnityLocale());

        // Disable some optical elemnts for the first 2 frames to give the ThemeManager a chance to set
        //  all colors/materials
        calClickMenu.gameObject.SetActive(false);
        classicViewToggle.transform.parent.gameObject.SetActive(false);
        EnablePanels(EnabledPanels.none);
        pauseProgressBar.gameObject.SetActive(false);

        var shape = pauseProgressBar.gameObject.GetComponent<Shapes2D.Shape>();
        if ((shape) != (null))
        {
            shape.settings.fillColor = HABranding.mainColor;

        }

        copyCLPButton.SetActive(false);
        pasteCLPButton.SetActive(false);
    }



    float SoundLogoVolume
    {
        get
        {
            float volumeSetting = 1;

            if (HaPlayerPrefs.HasKey(SOUND_LOGO_VOLUME_KEY))
            {
                volumeSetting = HaPlayerPrefs.GetFloat(SOUND_LOGO_VOLUME_KEY);
            }
            if (volumeSetting > 0.01f)
            {
                volumeSetting *= 0.95f;
                HaPlayerPrefs.SetFloat(SOUND_LOGO_VOLUME_KEY, volumeSetting);
            }
            return volumeSetting;
        }
    }

    IEnumerator Start()
    {
        foreach (RectTransform child in largeButtonsTabsPanel)
        {
            Destroy(child.gameObject);
        }
        foreach (RectTransform child in innerLargeButtonsPanel)
        {
            Destroy(child.gameObject);
        }
        foreach (RectTransform child in gridWithScrollableButtons)
        {
            Destroy(child.gameObject);
        }
        foreach (RectTransform child in newModuleButtonsGridRT)
        {
            Destroy(child.gameObject);
        }

        bool showAsPro = false;

        openVideosBtnParent.SetActive(choosenUser.patient.ShowVideoButton && !showAsPro);

        TP.InitalizeScene("EvnoRio", true, TextParser.TTSButtonKind.Visible);
        TP.PlaySoundFromResource("Sounds/SoundLogo/" + LOGOSOUNDRES[UnityEngine.Random.Range(0, LOGOSOUNDRES.Length)], SoundLogoVolume);

        if (largeMouseCursor != null && choosenUser.patient.LargeMousecursor)
        {
            Cursor.SetCursor(largeMouseCursor, Vector2.zero, CursorMode.ForceSoftware);
        }

        voicePanel.SetActive(false);
        updateButton.transform.parent.gameObject.SetActive(SelfUpdater.SelfUpdateIsReadyForInstall());
        classicViewToggle.isOn = ClassicModeIsActive;

        limitedModuleAccess = !uds.UserIsTherapist && choosenUser.patient.LimitModuleAccess;
        switchViewPanel.SetActive(!limitedModuleAccess);
        if (loggedinUser.LoggedInViaSelfTraining || choosenUser.LoggedInViaSelfTraining)
        {
            patientDataButton.SetActive(false);
        }

        versionInfoText.gameObject.SetActive(false);

        var headline = "HeadlineOnline_NL";

        var benutzerNr = choosenUser.ShortUserID;

        therapyPlanButton.SetActive(uds.UserIsTherapist && choosenUser.patient.UsedTherapyPlanKind != HA_Patient.TherapyPlanKind.pkFutureValue);
        var headlineString = string.Format(TP.GetValue(headline), choosenUser.userCode, choosenUser.patient.yearOfBirth, benutzerNr);

        if (!string.IsNullOrEmpty(ObdaRo.General.ServerTestingLabel))
        {
            headlineString = ObdaRo.General.ServerTestingLabel + "•" + headlineString;
        }

        TP.SetTextToValue(headlineText, headlineString);

        if (uds.UserIsTherapist)
        {
            patientDataButtonText.text = TP.GetValue("Patient List Button");
            patientDataIconText.text = GlobalConst.S_USERS_ICON;
            if (GlobalConst.ReturnWithPassword || choosenUser.LoggedInViaSelfTraining)
            {
                SceneFader.instance.ReplaceSceneToReturn("LoginScene");
                patientDataButtonText.text += "\n" + TP.GetValue("viaLogin");
            }
            else
            {
                SceneFader.instance.ReplaceSceneToReturn("PatientListScene");
            }
        }
        else // Patient user
        {
            if (!uds.choosenUser.patient.informedConsentGDPR && !SelfTrainingPrefs.IsSelftrainingDevice)
            {
                SceneFader.instance.LoadScene("PatientEditScene");
                yield break;
            }

            patientDataButtonText.text = TP.GetValue("Patient Data Button");
            patientDataIconText.text = GlobalConst.S_USERS_ICON;
            SceneFader.instance.ReplaceSceneToReturn("LoginScene");
            // One time on PatientUser login
            StartCoroutine(ObdaRo.Purchases.UpdatePurchaseCountries());
            StartCoroutine(ObdaRo.Purchases.UpdatePrices());
        }
        keyboardInput.AddButtonNameToSkip("Message Panel Button");
        keyboardInput.AddButtonNameToSkip("Message Panel Buy Button");
        keyboardInput.AddButtonToSkip(evnoRioIconButton);
        keyboardInput.ButtonSelectedCallback = OnButtonInScrollrectSelect;
        resultsButton.SetActive(false);
        highscoreButton.SetActive(false);
        yield return CheckForResultsAndRecommendations();
        yield return ReloadTherapyPlan();
        LicenseChallengeFinished();

    }

    private IEnumerator ReloadTherapyPlan()
    {
        limitDurationToggle.isOn = calendarModuleDurationValue > 0;

        durationSlider.minValue = 1;
        durationSlider.value = Mathf.Abs(calendarModuleDurationValue) / 5;
        OnLimitDurationToggleChange(limitDurationToggle.isOn);
        if (limitDurationToggle.isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        if (choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate)
        {
            calendarCurrentDate = DateTime.Now.Date;
            calendarMinDate = calendarCurrentDate.AddMonths(-2);
            calendarMinDate = calendarMinDate.AddDays(-calendarMinDate.Day + 1);
            calendarMaxDate = calendarCurrentDate.AddMonths(6);
            calendarMaxDate = calendarMaxDate.AddDays(DateTime.DaysInMonth(calendarMaxDate.Year, calendarMaxDate.Month) - calendarMaxDate.Day);
            therapyPlanPanelModulesCG.alpha = 1;
            therapyPlanPanelModulesCG.interactable = true;
        }
        else
        {
            calendarCurrentDate = TherapyPlanData.fixPlanStartDate;
            calendarMinDate = calendarCurrentDate;
            calendarMaxDate = calendarCurrentDate.AddDays(TherapyPlanData.DAYPLAN_NUM_ENTRIES);
            if (choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkParkinsonStudy)
            {
                therapyPlanPanelModulesCG.alpha = 0.7f;
                therapyPlanPanelModulesCG.interactable = false;
            }
            else
            {
                therapyPlanPanelModulesCG.alpha = 1;
                therapyPlanPanelModulesCG.interactable = true;
            }
        }
        EnablePlanContentDrag();
        yield return choosenUser.patient.LoadTherapyPlanData(calendarMinDate, calendarMaxDate, () =>
        {
            enablePlanToggle.isOn = choosenUser.patient.UseTherapyPlan;
            DrawTherapyCalendar();
        });

    }

    void EnablePlanCLPButtons()
    {
        copyCLPButton.SetActive(choosenUser.patient.UsedTherapyPlanKind != HA_Patient.TherapyPlanKind.pkDate && !choosenUser.patient.therapyPlanData.IsPlanEmpty);
        pasteCLPButton.SetActive(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDay && !string.IsNullOrEmpty(planLocalClipboard));
    }

    void LicenseChallengeFinished()
    {
        Debug.Log("LicenseChallengeFinished()");

        DateTime lastTrainingTime = uds.GetLastTrainingTime();
        DateTime lastScreeningTime = uds.GetLastScreeningTime();

        if (choosenUser.patient.UseTherapyPlan)
        {
            ExecuteTherayPlan();
        }
        else if (ClassicModeIsActive)
        {
            EnablePanels(EnabledPanels.moduleChoice);
            if (GroupsButtonIsActive && !limitedModuleAccess && (uds.UserIsTherapist || uds.trainRecommendations == null) && lastTrainingTime >= lastScreeningTime && !choosenUser.patient.UseTherapyPlan)
            {
                OnGroupsButtonClicked();
            }
            else
            {
                OnAllButtonClicked();
            }
        }
        else
        {
            EnablePanels(EnabledPanels.newModuleChoice);
            SetupNewModuleChoicePanel();
        }
        EvnoRioGroupToggle.isOn = ShowEvnoRioPlanEntries;
        NEUROvitalisGroupToggle.isOn = ShowNVPlanEntries;
        FillTherapyPlanModulesContent();

        if (!uds.UserIsTherapist)
        {
            bool hideBuyLicenseButton = false;

            buyLicenseButton.transform.parent.gameObject.SetActive(!hideBuyLicenseButton);
        }
    }

    public void OnPatientDataButtonClicked()
    {
        if (uds.UserIsTherapist)
        {
            if (GlobalConst.ReturnWithPassword)
            {
                SceneFader.instance.LoadScene("LoginScene");
            }
            else
            {
                SceneFader.instance.LoadScene("PatientListScene");
            }
        }
        else
        {
            SceneFader.instance.LoadScene("PatientEditScene");
        }
    }

    bool TrainingIsLicensed(HA_ModuleGroups moduleGroup, bool requestLicenseWhenMissing)
    {
        switch (loggedinUser.CheckLicenseState(moduleGroup, choosenUser))
        {
            case HA_LicenseState.lsNumPatsIsRunout:
                if (requestLicenseWhenMissing)
                {
                    ActivateMessagePanel(TP.GetValue("ErrorNumPats"), false, false);
                }
                return false;
            case HA_LicenseState.lsTotalIsRunout:
            case HA_LicenseState.lsGroupNotLicensed:
                loggedinUser.GetLicensedGroups(); ;
                string msg;
                if (loggedinUser.userKind == HA_UserKind.ukTherapist)
                {
                    msg = TP.GetValue("ErrorLicense");
                }
                else
                {
                    if (requestLicenseWhenMissing) SceneFader.instance.LoadScene("SubscriptionsManagerScene");
                    return false;
                }
                if (loggedinUser.userKind == HA_UserKind.ukPatient)
                {
                    if (loggedinUser.CreateRuntimePlatform == "Android" || loggedinUser.CreateRuntimePlatform == "IPhonePlayer")
                        if (loggedinUser.UserPaymentType == HA_PaymentType.ptFree)
                        {
                            msg = TP.GetValue("ErrorDoubleUserAtAppstore") + "\n\n" + msg;

                        }
                }

                if (requestLicenseWhenMissing)
                {
                    ActivateMessagePanel(msg, true, loggedinUser.userKind == HA_UserKind.ukPatient);
                }
                return false;
        }
        return true;
    }

    void ActivateMessagePanel(string msg, bool buyButton, bool optionsText)
    {
        HeadAppButton.ButtonDescription[] buttons = null;
        if (buyButton)
        {
            var btnText = optionsText ? TP.GetValue("Message Panel Buy Button") : TP.GetValue("Message Panel Button Manager");
            buttons = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(SHOPPING_BASKET_ICON, btnText,0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, OnMessagePanelBuyButtonClicked)
            };
        }
        messagePanel.ShowMessage(msg, true, buttons);
    }

    public void OnStartTherapyModuleButtonClicked(HA_TrainModule module, bool startTrainingWithScreeningParams, TherapyPlanData.TherapyPlanDayEntry aDayEntry, TherapyPlanData.TherapyPlanEntry aPlanEntry)
    {
        Debug.Log(module.ToString() + " Button Clicked, startTrainingWithScreeningParams is " + startTrainingWithScreeningParams);

        if (SelfUpdater.ShouldShowAgressiveUpdateOffer())
        {
            SelfUpdatePanel.SetActive(true);
        }
        else
        {

            uds.SaveLoggedinUser();
#if UNITY_STANDALONE || UNITY_EDITOR

            bool trainingIsLicensed = TrainingIsLicensed(GroupOfTrainModule(module), true);
#else
        bool trainingIsLicensed = true;
#endif

            if (GlobalConst.IsScreeningModule(module))
            {
                // Screening starts are always allowed
                trainingIsLicensed = true;
            }

            if (trainingIsLicensed)
            {
                if (IsInternetAvailable)
                {
                    int age = DateTime.Now.Year - choosenUser.patient.yearOfBirth;

                    var analyticsEvent = "ModuleStarted";
                    var parameters = new Dictionary<string, object>();
                    parameters.Add("moduleName", module.ToString());
                    parameters.Add("proVersion", uds.ProfessionalVersion);
                    parameters.Add("language", choosenUser.patient.speech);
                    parameters.Add("gender", choosenUser.patient.gender.ToString());
                    parameters.Add("therapyReason", choosenUser.patient.therapyReason.ToString());
                    parameters.Add("age", age);
                    parameters.Add("age_div10", age / 10);

                    Analytics.CustomEvent(analyticsEvent, parameters);
                }

                uds.currentTrainModule = module;
                uds.startTrainingWithScreeningParams = startTrainingWithScreeningParams;
                uds.startPlanDayEntry = aDayEntry;
                uds.startPlanEntry = aPlanEntry;

                switch (module)
                {
                    case HA_TrainModule.SMEM:
                        SceneFader.instance.LoadScene("SMEMStartupScene");
                        break;
                    case HA_TrainModule.CMEM:
                        SceneFader.instance.LoadScene("SMEMStartupScene");
                        break;
                    case HA_TrainModule.ATFO:
                        SceneFader.instance.LoadScene("ATFOStartupScene");
                        break;
                    case HA_TrainModule.EYEW:
                        SceneFader.instance.LoadScene("EYEWStartupScene");
                        break;
                    case HA_TrainModule.LERN:
                        SceneFader.instance.LoadScene("LERNStrategyScene");
                        break;
                    case HA_TrainModule.VISE:
                        SceneFader.instance.LoadScene("VISEStartupScene");
                        break;
                    case HA_TrainModule.ALER:
                        SceneFader.instance.LoadScene("ALERStartupScene");
                        break;
                    case HA_TrainModule.MEMO:
                        SceneFader.instance.LoadScene("MEMOStartupScene");
                        break;
                    case HA_TrainModule.APH0:
                    case HA_TrainModule.APH1:
                    case HA_TrainModule.APH2:
                    case HA_TrainModule.APH3:
                        SceneFader.instance.LoadScene("APHAStartupScene");
                        break;
                    case HA_TrainModule.TIME:
                        SceneFader.instance.LoadScene("TIMEStartupScene");
                        break;
                    case HA_TrainModule.VISC:
                        SceneFader.instance.LoadScene("VISCSelectScreeningScene");
                        break;
                    case HA_TrainModule.VIME:
                        SceneFader.instance.LoadScene("VIMESelectLevelScene");
                        break;
                    case HA_TrainModule.VIPL:
                        SceneFader.instance.LoadScene("VIPLSelectLevelScene");
                        break;
                    case HA_TrainModule.VIAT:
                        SceneFader.instance.LoadScene("VIATSelectLevelScene");
                        break;
                    case HA_TrainModule.VISP:
                        SceneFader.instance.LoadScene("VISPSelectLevelScene");
                        break;
                    case HA_TrainModule.VISA:
                        SceneFader.instance.LoadScene("VISASelectLevelScene");
                        break;
                    case HA_TrainModule.VIW0:
                    case HA_TrainModule.VIW1:
                    case HA_TrainModule.VIW2:
                    case HA_TrainModule.VIW3:
                    case HA_TrainModule.VIW4:
                        SceneFader.instance.LoadScene("VIWOStartupScene");
                        break;
                }
            }
        }
    }

    public void OnResultButtonClicked()
    {
        uds.useFakeResults = (iconClickTime.AddSeconds(2) > DateTime.Now);

        SceneFader.instance.LoadScene("ShowResultsScene");
    }

    public void OnScreeningResultsButtonClicked()
    {
        Debug.Log("OnScreeningResultsButtonClicked");
        SceneFader.instance.LoadScene("ShowScreeningResultsScene");
    }

    public void OnBuyLicenseButtonClicked()
    {
        if (UserDataSaver.instance.ShouldShowHeadAppSubsscriptionManager())
        {
            SceneFader.instance.LoadScene("SubscriptionsManagerScene");
        }
        else
        {
            var msg = TP.GetValueModule("PatientListScene", "Wrong Subscription Store " + UserDataSaver.instance.loggedinUser.UserSubscriptionManager);
            messagePanel.ShowMessage(msg, true, null);
        }
    }

    public void OnMessagePanelBuyButtonClicked()
    {
        messagePanel.gameObject.SetActive(false);
        if (loggedinUser.userKind == HA_UserKind.ukTherapist)
        {
            if (UserDataSaver.instance.ShouldShowHeadAppSubsscriptionManager())
            {
                SceneFader.instance.LoadScene("SubscriptionsManagerScene");
            }
            else
            {
                var msg = TP.GetValueModule("PatientListScene", "Wrong Subscription Store " + loggedinUser.UserSubscriptionManager);
                ActivateMessagePanel(msg, false, false);
            }
        }
        else if (showingInvoicePaymentMessage)
        {
            SceneFader.instance.LoadScene("LoginScene");
        }
        else
        {
            TP.Silence();
            SceneFader.instance.LoadScene("SubscriptionsManagerScene");
        }
    }

    public void OnThemeChoiceButtonClicked()
    {
        uds.sceneToShowAfterThemeChoice = "ModuleChoiceScene";
        SceneFader.instance.LoadScene("ThemeChoiceScene");
    }

    public void OnEvnoRioIconClicked()
    {
        iconClickTime = DateTime.Now;

        var evnoRioCanvasGroup = evnoRioIcon.GetComponent<CanvasGroup>();
        if (evnoRioCanvasGroup != null)
        {
            evnoRioCanvasGroup.CrossFadeAlpha(1, 2, true, this);
        }
    }

    public void OnHighscoreButtonClicked()
    {
        int itemsLicensed, itemsRequired;
        if (uds.AtleastOneHighscore(out itemsLicensed, out itemsRequired))
        {
            SceneFader.instance.LoadScene("HighScoreScene");
        }
        else
        {
            ActivateMessagePanel(string.Format(TP.GetValue("NeedsForHighscrore"), itemsRequired, itemsLicensed + 1), false, false);
        }
    }

    DateTime ScreeingMessageSwithOffDate
    {
        get { return HaPlayerPrefs.GetDateTimeOrDefaultToMinValue(Screeing_Message_SwithOff_Date + choosenUser.ShortUserID); }
        set { HaPlayerPrefs.SetDateTime(Screeing_Message_SwithOff_Date + choosenUser.ShortUserID, value); }
    }

    UserDataSaver uds { get { return UserDataSaver.instance; } }

    IEnumerator CheckForResultsAndRecommendations()
    {

        saveModuleButtonsScrollbarPosition = false;
        Debug.Log("CheckForResults started");
        yield return uds.CheckChoosenPatForResults();

        var atleastOneResult = uds.AtleastOneResult() && !loggedinUser.IsBwStudy2021Patient();

        Debug.Log("CheckChoosenPatForResults returned AtleastOneResult: " + atleastOneResult);
        if (resultsButton != null)
        {
            resultsButton.SetActive(atleastOneResult);
        }
        if (highscoreButton != null)
        {
            highscoreButton.SetActive(atleastOneResult && choosenUser.patient.ShowLeaderboard  && !HA.StartupInfos.LanguageIsWithoutLeaderboard(choosenUser.patient.speech));
        }
        screeningResultsButton.transform.parent.gameObject.SetActive(false);

        Debug.Log("starting CR GetRecommendations");
        yield return uds.GetRecommendations((recommendationsPresent, recommendations, screeningsDoneByUser, hemiRecommendations) =>
        {
            Debug.Log("GetRecommendations returns with callback");

            var atleastOneScreening = screeningsDoneByUser.Count > 0;
            if ((atleastOneScreening) && !loggedinUser.IsBwStudy2021Patient())
            {
                screeningResultsButton.transform.parent.gameObject.SetActive(true);
            }
            if (recommendationsPresent && !limitedModuleAccess)
            {
                switchToGroupsButtonText.text = TP.GetValue("Switch To All Exercises Button");
                switchToAllButtonText.text = TP.GetValue("Switch To Recommendations Button");
                uds.trainRecommendations = recommendations;
                sortedTrainingList = null;
                Debug.Log(recommendations.Count + " recommendation found");
            }
            else
            {
                Debug.Log("there are NO training recommendation so far");
                switchToGroupsButtonText.text = TP.GetValue("Switch To Groups Button");
                switchToAllButtonText.text = TP.GetValue("Switch To All Button");

                if (ScreeingMessageSwithOffDate == DateTime.MinValue && !atleastOneScreening && !choosenUser.patient.UseTherapyPlan && (!limitedModuleAccess || choosenUser.patient.IsInAccessibleModules(HA_TrainModule.VISC)))
                {
                    completeScreenPanel.SetActive(false);
                    var btnList = new HeadAppButton.ButtonDescription[] {
                        new HeadAppButton.ButtonDescription(CHECK_ICON, TP.GetValue("DoScreeningBtn" ),0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () => { SceneFader.instance.LoadScene("VISCSelectScreeningScene");}),
                        new HeadAppButton.ButtonDescription(CONTINUE_ICON, TP.GetValue("NoScreeningBtn" ),0, HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded, () =>
                        {
                            messagePanel.gameObject.SetActive(false);
                            TP.Silence();
                            completeScreenPanel.SetActive(true);
                            LicenseChallengeFinished();
                        }),
                    };
                        var scentenceIndex = "AskForScreening";
                    if (loggedinUser.userKind == HA_UserKind.ukPatient)
                    {
                        scentenceIndex += "Pat";
                    }

                    messagePanel.ShowMessage(TP.GetValue(scentenceIndex), true, btnList);
                    messagePanel.AddCheckBox(TP.GetValueModuleGlobal("DontShowAgain"), false, -33, OnMessageCheckboxValueChanged);

                }
            }
        });
    }

    public void OnMessageCheckboxValueChanged(bool isOn)
    {
        Debug.Log("isOn: " + isOn);
        ScreeingMessageSwithOffDate = isOn ? DateTime.Now.Date : DateTime.MinValue;
    }


    public void OnVoiceDropdownChanged(int index)
    {
        TP.CurrentVoiceIndex = index;
        TP.SpeakTextOfAllChilds(middleVoicePanel);
    }

    public void OnVolumeSliderChanged(float volume)
    {
        TP.CurrentVoiceVolume = volume;
        TP.SpeakTextOfAllChilds(middleVoicePanel);
    }

    public void OnRateSliderChanged(float rate)
    {
        TP.CurrentVoiceRate = rate + 0.5f;
        TP.SpeakTextOfAllChilds(middleVoicePanel);
    }

    public void OnSpeechButtonClicked()
    {
        voicePanel.SetActive(!voicePanel.activeInHierarchy);
        if (voicePanel.activeInHierarchy)
        {
            if (TP.IsTTSAvailable)
            {
                Debug.Log("TTS is available");
                TP.SetTextToMarker(voicePanelText, "Voice Panel Text With", (string)null);
                topVoicePanel.SetActive(true);

                voicesDropdown.options.Clear();
                if (TP.CurrentVoiceIndex >= TP.Voices.Count)
                {
                    TP.CurrentVoiceIndex = 0;
                }
                foreach (var voice in TP.VoiceNames)
                {
                    var option = new TMP_Dropdown.OptionData();
                    option.text = voice;
                    voicesDropdown.options.Add(option);
                }
                voicesDropdown.value = TP.CurrentVoiceIndex;
                voicesDropdown.captionText.text = voicesDropdown.options[TP.CurrentVoiceIndex].text;
                voicesDropdown.gameObject.SetActive(voicesDropdown.options.Count > 1);
                volumeSlider.value = TP.CurrentVoiceVolume;
                OnVolumeSliderChanged(TP.CurrentVoiceVolume);
                rateSlider.value = TP.CurrentVoiceRate - 0.5f;
                OnRateSliderChanged(rateSlider.value);
                TP.ClearSpeakList();
                TP.SpeakTextOfAllChilds(middleVoicePanel);
            }
            else
            {
                Debug.LogError("TTS is'nt available!");
                TP.SetTextToMarker(voicePanelText, "Voice Panel Text Without", (string)null);
                topVoicePanel.SetActive(false);
            }
        }

        else
        {
            TP.Silence();
        }
    }

    public void OnHelpButtonClicked()
    {
        GlobalConst.OpenInNewTab(TP.GetValue("HelpButtonLink"));
    }

    public void OnPlanHelpButtonClicked()
    {
        GlobalConst.OpenInNewTab(TP.GetValue("TherapyPlanHelpURL"));
    }

    public void OnVoicePanelHelpButtonClicked()
    {
        GlobalConst.OpenInNewTab(TP.GetValue("Voice Panel Help Button Link"));
    }

    bool GroupsButtonIsActive { get { return HaPlayerPrefs.GetBoolDefaultToTrue(MODULECHOICE_GROUPS_ARE_ACTIVE); } set { HaPlayerPrefs.SetBool(MODULECHOICE_GROUPS_ARE_ACTIVE, value); } }
    bool ClassicModeIsActive { get { return true; } set { HaPlayerPrefs.SetBool(MODULECHOICE_CLASSIC_MODE_ACTIVE, value); } }

    public void OnGroupsButtonClicked()
    {
        GroupsButtonIsActive = true;
        switchToAllButtonIcon.SetActive(false);
        switchToGroupsButtonIcon.SetActive(true);
        EnablePanels(EnabledPanels.moduleChoice);
        largeButtonsPanel.SetActive(true);
        smallButtonsPanel.SetActive(false);
        switchViewPanel.SetActive(true);

        foreach (RectTransform child in largeButtonsTabsPanel)
        {
            Destroy(child.gameObject);
        }
        groupTabButtonImages = new List<Image>();
        List<int> moduleCountPerGroup = new List<int>();


        List<List<HA_TrainModule>> MODULE_GROUP_MEMBERS_BY_COUNTRY;
        if (UserDataSaver.instance.loggedinUser.IsInsideDACH)
        {
            MODULE_GROUP_MEMBERS_BY_COUNTRY = MODULE_GROUP_MEMBERS;
        }
        else
        {
            MODULE_GROUP_MEMBERS_BY_COUNTRY = MODULE_GROUP_MEMBERS_NODACH;
        }

        for (int i = 0; i < NUM_MODULE_GROUPS; i++)
        {
            if (MODULE_GROUP_MEMBERS_BY_COUNTRY[i].Count < 1) continue;
            var group = (HA_ModuleGroups)i;
            if (HA.StartupInfos.TrainingModuleGroupsToHide(choosenUser.patient.speech).Contains(group)) continue;
            GameObject buttonPanel = Instantiate(groupTabPanelPrefab, largeButtonsTabsPanel);
            buttonPanel.SetActive(true);
            var buttonComponent = buttonPanel.GetComponent<ModuleButtonScript>();
            buttonComponent.Group = (HA_ModuleGroups)i;

            var showEndWarning = (loggedinUser.userKind == HA_UserKind.ukTherapist) && loggedinUser.GetModuleGroupLicense(group).DoShowSubscriptionEndWarning;
            if (UserDataSaver.instance.loggedinUser.IsInsideDACH)
            {
                buttonComponent.SetLicenseEndDate(loggedinUser.GetModuleGroupLicense(group).End, showEndWarning);
            }
            else
            {
                buttonComponent.SetLicenseEndDate(DateTime.Now.AddDays(100), false);
            }
            groupTabButtonImages.Add(buttonComponent.theButton.gameObject.GetComponent<Image>());
            buttonComponent.OnButtonClicked = () => { OnGroupButtonClicked(group); };
            if (group == HA_ModuleGroups.NeuroVitalis && loggedinUser.GetModuleGroupLicense(HA_ModuleGroups.Attention).End < loggedinUser.GetModuleGroupLicense(group).End)
            {
                buttonPanel.transform.SetAsFirstSibling();
            }

            int moduleCount = 0;
            foreach (var module in MODULE_GROUP_MEMBERS_BY_COUNTRY[i])
            {
                if (!limitedModuleAccess || choosenUser.patient.IsInAccessibleModules(module))
                {
                    moduleCount++;
                }
            }

            moduleCountPerGroup.Add(moduleCount);
        }
        if (LastActiveGroupTab < 0 || LastActiveGroupTab >= moduleCountPerGroup.Count)
        {
            LastActiveGroupTab = 0;
        }
        if (moduleCountPerGroup[LastActiveGroupTab] == 0)
        {
            for (int i = 0; i < moduleCountPerGroup.Count; i++)
            {
                if (moduleCountPerGroup[i] > 0)
                {
                    LastActiveGroupTab = i;
                    break;
                }
            }
        }
        OnGroupButtonClicked((HA_ModuleGroups)LastActiveGroupTab);
    }

    public void OnGroupButtonClicked(HA_ModuleGroups group)
    {
        LastActiveGroupTab = (int)group;

        foreach (RectTransform child in innerLargeButtonsPanel)
        {
            Destroy(child.gameObject);
        }
        var selectedButtonIndex = (int)group;
        Button firstButton = null;

        innerLargeButtonsPanel.gameObject.SetActive(true);

        if (group == HA_ModuleGroups.Unknown)
        {
            Debug.LogError("Error: OnGroupButtonClicked() called with group==GlobalConst.HA_ModuleGroups.Unknown.\nThis used to be the NovaVision advertise button. But now it does nothing.");
        }
        else
        {
            List<List<HA_TrainModule>> MODULE_GROUP_MEMBERS_BY_COUNTRY;
            if (UserDataSaver.instance.loggedinUser.IsInsideDACH)
            {
                MODULE_GROUP_MEMBERS_BY_COUNTRY = MODULE_GROUP_MEMBERS;
            }
            else
            {
                MODULE_GROUP_MEMBERS_BY_COUNTRY = MODULE_GROUP_MEMBERS_NODACH;
            }

            for (int i = 0; i < MODULE_GROUP_MEMBERS_BY_COUNTRY[selectedButtonIndex].Count; i++)
            {
                var module = MODULE_GROUP_MEMBERS_BY_COUNTRY[selectedButtonIndex][i];
                if (GlobalConst.IsScreeningModule(module)) continue;
                if (HA.StartupInfos.TrainingModulesToHide(choosenUser.patient.speech).Contains(module)) continue;
                TrainingRecommendation recom = null;
                if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
                {
                    recom = uds.trainRecommendations[module];
                }
                var btn = CreateButton(module, recom, innerLargeButtonsPanel, false, null, null);
                if (firstButton == null || module == LastChoosenModule)
                {
                    firstButton = btn;
                }
            }
        }

        foreach (var image in groupTabButtonImages)
        {
            if (image.transform.parent.gameObject.GetComponent<ModuleButtonScript>().Group == group)
            {
                image.color = Color.white;
            }
            else
            {
                image.color = HACOLOR_DISABLED_BUTTON;
            }
        }
        keyboardInput.SelectButton(firstButton);
    }

    int LastActiveGroupTab
    {
        get
        {
            if (HaPlayerPrefs.HasKey(MODULECHOICE_ACTIVE_GROUP))
            {
                var value = HaPlayerPrefs.GetInt(MODULECHOICE_ACTIVE_GROUP);
                if (value < 0 || value >= NUM_MODULE_GROUPS || MODULE_GROUP_MEMBERS[value].Count == 0)
                {
                    value = 0;
                }
                return value;
            }
            else
            {
                return 0;
            }
        }
        set { HaPlayerPrefs.SetInt(MODULECHOICE_ACTIVE_GROUP, value); }
    }

    public void OnAllButtonClicked()
    {
        GroupsButtonIsActive = false;
        switchToGroupsButtonIcon.SetActive(false);
        switchToAllButtonIcon.SetActive(true);
        largeButtonsPanel.SetActive(false);
        smallButtonsPanel.SetActive(true);

        foreach (RectTransform child in gridWithScrollableButtons)
        {
            Destroy(child.gameObject);
        }
        Canvas.ForceUpdateCanvases();
        Button firstButton = null;
        moduleButtonsScrollbar.transform.parent.gameObject.SetActive(true);
        // Gridbutton mode
        if (uds.trainRecommendations == null || limitedModuleAccess)
        {
            List<HA_TrainModule> licensedModules = new List<HA_TrainModule>();
            List<HA_TrainModule> NotLicensedModules = new List<HA_TrainModule>();
            for (int groupIndex = 0; groupIndex < NUM_MODULE_GROUPS; groupIndex++)
            {
                for (int memberIndex = 0; memberIndex < MODULE_GROUP_MEMBERS[groupIndex].Count; memberIndex++)
                {
                    var moduleList = loggedinUser.GetModuleGroupLicense((HA_ModuleGroups)groupIndex).End >= DateTime.Now ? licensedModules : NotLicensedModules;
                    var module = MODULE_GROUP_MEMBERS[groupIndex][memberIndex];
                    if (GlobalConst.IsScreeningModule(module)) continue;
                    moduleList.Add(module);
                }
            }
            var language = choosenUser.patient.speech;
            foreach (var module in licensedModules)
            {
                if (HA.StartupInfos.TrainingModulesToHide(language).Contains(module)) continue;
                TrainingRecommendation recom = null;
                if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
                {
                    recom = uds.trainRecommendations[module];
                }
                var btn = CreateButton(module, recom, gridWithScrollableButtons, false, null, null);
                if (btn != null)
                {
                    if (firstButton == null || module == LastChoosenModule)
                    {
                        firstButton = btn;
                    }
                }
            }
            foreach (var module in NotLicensedModules)
            {
                if (HA.StartupInfos.TrainingModulesToHide(language).Contains(module)) continue;
                TrainingRecommendation recom = null;
                if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
                {
                    recom = uds.trainRecommendations[module];
                }
                var btn = CreateButton(module, recom, gridWithScrollableButtons, false, null, null);
                if (btn != null)
                {
                    if (firstButton == null || module == LastChoosenModule)
                    {
                        firstButton = btn;
                    }
                }
            }

            doScreeningBtn.SetActive(!limitedModuleAccess || choosenUser.patient.IsInAccessibleModules(HA_TrainModule.VISC));

        }
        // Recommendation button mode
        else
        {
            // Convert the training recommendation into a training module list, so tha product modules get the recommedation value of the licensed modules
            List<KeyValuePair<HA_TrainModule, TrainingRecommendation>> sortedTrainingList = uds.trainRecommendations.ToList();
            sortedTrainingList.Sort((pair1, pair2) =>
            {
                // licensed modules first
                var pair1Licensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair1.Key), false);
                var pair2Licensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair2.Key), false);
                if (pair1Licensed && !pair2Licensed)
                {
                    return -1;
                }
                if (!pair1Licensed && pair2Licensed)
                {
                    return 1;
                }

                return pair1.Value.CompareTo(pair2.Value);
            });
            var language = choosenUser.patient.speech;
            foreach (var kvPair in sortedTrainingList)
            {
                HA_TrainModule module = kvPair.Value.Recommended;
                var recommed = kvPair.Value;
                if (HA.StartupInfos.TrainingModulesToHide(language).Contains(module)) continue;
                var btn = CreateButton(module, recommed, gridWithScrollableButtons, true, null, null);
                if (btn != null)
                {
                    if (firstButton == null || module == LastChoosenModule)
                    {
                        firstButton = btn;
                    }
                }
            }
        }
        StartCoroutine(SetModuleButtonsScrollbarPosition());
        keyboardInput.SelectButton(firstButton);
    }

    void ExecuteTherayPlan()
    {
        

        HA_Patient patient = choosenUser.patient;
        if (!patient.UseTherapyPlan) return;

        if (loggedinUser.userKind == HA_UserKind.ukPatient)
        {
            doScreeningBtn.SetActive(false);
            screeningResultsButton.SetActive(false);
        }

        Button firstButton = null;

        EnablePanels(EnabledPanels.planButtons);
        calClickMenu.gameObject.SetActive(false);

        // get next training day, or the current day for a date plan
        TherapyPlanData.TherapyPlanDayEntry dayEntry;
        if (patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate)
        {
            dayEntry = patient.therapyPlanData.GetTherapyPlanDayEntry(DateTime.Now.Date);
        }
        else
        {
            dayEntry = patient.therapyPlanData.GetTherapyPlanNextDayEntry();
        }

        TherapyPlanData.TherapyPlanEntry planEntry = null;
        DateTime minStartTime = DateTime.MinValue;
        int pauseMinutes = 0;

        if (dayEntry != null && dayEntry.Count > 0)
        {
            foreach (var entry in dayEntry)
            {
                if (entry.TrainingEndTime.Date == DateTime.Today)
                {
                    minStartTime = entry.TrainingEndTime;
                    pauseMinutes = entry.PauseAfterDuration;
                }
                else
                {
                    planEntry = entry;
                    break;
                }
            }
            if (minStartTime < UserDataSaver.instance.lastTrainingEndTime) // workaround for wrongly evaluated plan entries
            {
                minStartTime = UserDataSaver.instance.lastTrainingEndTime;
            }
        }
        foreach (RectTransform child in planBtnParentPanel)
        {
            Destroy(child.gameObject);
        }
        if (planEntry == null)
        {
            TP.SetTextToMarker(planMsgText, "NoTrainingByPlan", (string)null);
            planBtnParentPanel.gameObject.SetActive(false);
        }
        else
        {
            TP.SetTextToMarker(planMsgText, "TrainingByPlan", (string)null);
            planBtnParentPanel.gameObject.SetActive(true);

            var module = planEntry.Module;
            var btn = CreateButton(module, null, planBtnParentPanel, false, dayEntry, planEntry);
            if (btn == null)
            {
                TP.SetTextToMarker(planMsgText, "NoTrainingByPlan", (string)null);
                planBtnParentPanel.gameObject.SetActive(false);
            }
            else
            {
                var layout = btn.transform.parent.GetComponent<LayoutElement>();
                if (layout != null)
                {
                    // allow resizing to manage group canceling
                    layout.enabled = false;
                }
                if (btn != null)
                {
                    if (firstButton == null || module == LastChoosenModule)
                    {
                        firstButton = btn;
                    }
                }
                if (pauseMinutes > 0)
                {
                    if (pauseUntilTimeReachedCR != null)
                    {
                        StopCoroutine(pauseUntilTimeReachedCR);
                    }
                    pauseUntilTimeReachedCR = StartCoroutine(PauseUntilTimeReached(btn, minStartTime.AddMinutes(pauseMinutes)));
                }
            }
        }
        keyboardInput.SelectButton(firstButton);
    }

    Coroutine pauseUntilTimeReachedCR;
    UnityEngine.UI.Button CreateButton(HA_TrainModule module, TrainingRecommendation recomm, RectTransform parent, bool startTrainingWithScreeningParams, TherapyPlanData.TherapyPlanDayEntry aDayEntry, TherapyPlanData.TherapyPlanEntry aPlanEntry)
    {
        // check of limited module access
        if (limitedModuleAccess && !choosenUser.patient.IsInAccessibleModules(module)) return null;

        var buttonPanel = Instantiate(moduleButtonPanelPrefab, parent);
        buttonPanel.SetActive(true);

        // Resize the buttons manually by calculating it's width with the golden ratio
        if (parent == gridWithScrollableButtons)
        {
            var rt = buttonPanel.GetComponent<RectTransform>();
            var parentSize = parent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            var buttonHeight = parentSize.y;
            var buttonWidth = buttonHeight / GlobalConst.GOLDEN_RATIO;
            rt.sizeDelta = new Vector2(buttonWidth, buttonHeight);
            buttonPanel.GetComponent<LayoutElement>().preferredWidth = buttonWidth;
        }
        var buttonComponent = buttonPanel.GetComponent<ModuleButtonScript>();
        buttonComponent.Module = module;
        buttonComponent.SetTrainingRecommendation(recomm, this);
        var group = GroupOfTrainModule(module);
        var licenseInfo = loggedinUser.GetModuleGroupLicense(group);
        bool showEndLabel = loggedinUser.userKind == HA_UserKind.ukTherapist && licenseInfo.DoShowSubscriptionEndWarning;
        if (GlobalConst.IsScreeningModule(module))
        {
            buttonComponent.SetLicenseEndDate(DateTime.MaxValue, false);
        }
        else
        {
            buttonComponent.SetLicenseEndDate(licenseInfo.End, showEndLabel);
        }
        buttonComponent.OnButtonClicked = () => { OnStartTherapyModuleButtonClicked(module, startTrainingWithScreeningParams, aDayEntry, aPlanEntry); };
        return buttonComponent.theButton;
    }

    IEnumerator PauseUntilTimeReached(UnityEngine.UI.Button btn, DateTime continueTime)
    {
        yield return new WaitForEndOfFrame();    // wait to let things position right

        var progressBarParent = (RectTransform)pauseProgressBar.transform.parent;
        var barSize = progressBarParent.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        Debug.Log("BarParentSize: " + barSize);
        var parentWidth = barSize.x;

        pauseProgressBar.gameObject.SetActive(true);
        btn.interactable = false;
        string pauseText = TP.GetValue("BreakAfterTraining");
        double minutesLeft = (continueTime - DateTime.Now).TotalMinutes;
        double startminutesLeft = minutesLeft;
        while (minutesLeft > 0 && btn != null)
        {
            TP.SetTextToValue(planMsgText, string.Format(pauseText, Convert.ToInt32(minutesLeft + 0.5)), false);
            barSize.x = (float)(minutesLeft * parentWidth / startminutesLeft);
            pauseProgressBar.SetSize(barSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            pauseProgressBar.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            yield return new WaitForSeconds(0.1f);
            minutesLeft = (continueTime - DateTime.Now).TotalMinutes;
        }

        pauseProgressBar.gameObject.SetActive(false);
        TP.SetTextToMarker(planMsgText, "TrainingByPlan", (string)null);
        if (btn != null)
        {
            btn.interactable = true;
        }
    }

    IEnumerator SetModuleButtonsScrollbarPosition()
    {
        yield return new WaitForEndOfFrame();
        saveModuleButtonsScrollbarPosition = true;
        var pos = ModuleButtonsScrollbarValue;
        moduleButtonsScrollbar.value = pos;
        newModuleButtonsScrollbar.value = pos;
        Debug.Log("ModuleButtonsScrollbarValue set to " + pos);
    }

    float ModuleButtonsScrollbarValue { get { return HaPlayerPrefs.GetFloat(MODULECHOICE_SCROLLBAR_VALUE); } set { HaPlayerPrefs.SetFloat(MODULECHOICE_SCROLLBAR_VALUE, value); } }

    public void OnModuleButtonsScrollbarValueCanged(float value)
    {
        if (saveModuleButtonsScrollbarPosition)
        {
            ModuleButtonsScrollbarValue = value;
            Debug.Log("ModuleButtonsScrollbarValue set to " + value);
        }
    }

    public void OnButtonInScrollrectSelect(Button btn)
    {
        Debug.Log("Btn " + btn.gameObject.name + " selected");
        Canvas.ForceUpdateCanvases();
        var btnRect = btn.gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
        var btnStart = btnRect.localPosition.x;
        var btnEnd = btnStart + btnRect.rect.width;

        if (moduleButtonsScrollrect.gameObject.activeInHierarchy)
        {
            var botScrollRect = moduleButtonsScrollrect.content;
            var scrollRectWidth = moduleButtonsScrollrect.gameObject.transform.parent.GetComponent<RectTransform>().rect.width;
            if (botScrollRect.anchoredPosition.x < -btnStart)
            {
                botScrollRect.anchoredPosition = new Vector2(-btnStart, botScrollRect.anchoredPosition.y);
            }
            if (btnEnd > (-botScrollRect.anchoredPosition.x + scrollRectWidth))
            {
                botScrollRect.anchoredPosition = new Vector2(-btnEnd + scrollRectWidth, botScrollRect.anchoredPosition.y);
            }
        }
    }

    HA_TrainModule LastChoosenModule
    {
        get
        {
            if (HaPlayerPrefs.HasKey(MODULECHOICE_LAST_CHOOSEN_MODULE))
            {
                HA_TrainModule value;
                try
                {
                    value = (HA_TrainModule)Enum.Parse(typeof(HA_TrainModule), HaPlayerPrefs.GetString(MODULECHOICE_LAST_CHOOSEN_MODULE));
                }
                catch
                {
                    value = HA_TrainModule.Unknown;
                }
                return value;
            }
            else
            {
                return HA_TrainModule.Unknown;
            }
        }
        set { HaPlayerPrefs.SetString(MODULECHOICE_LAST_CHOOSEN_MODULE, value.ToString()); }
    }

    public void OnBackButtonClicked()
    {
        SceneFader.instance.LoadSceneBefore();
    }

    public void OnInstallSelfUpdateBtnClicked()
    {
        SelfUpdater.StartUpdateInstaller();
        LoginSceneScript.ApplicationQuit();
    }

    public void OnSkipSelfUpdateBtnClicked()
    {
        SelfUpdater.UserWantsToSkipUpdate();
        SelfUpdatePanel.SetActive(false);
        updateButton.transform.parent.gameObject.SetActive(SelfUpdater.SelfUpdateIsReadyForInstall());
    }

    int calendarModuleDurationValue
    {
        get { return HaPlayerPrefs.GetInt(sCalendarModuleDurationValue, 20); }
        set { HaPlayerPrefs.SetInt(sCalendarModuleDurationValue, value); }
    }

    void FillTherapyPlanModulesContent()
    {
        foreach (Transform child in therapyPlanModulesContent) Destroy(child.gameObject);
        var sortedList = GetSortedTrainingList();
        List<HA_TrainModule> modulesToHide = HA.StartupInfos.TrainingModulesToHide( choosenUser.patient.speech);
        foreach (var kvp in sortedList)
        {
            // Check if module is to be shown on trainingplan tablet (check im ModulePropety Constructor)
            var module = new ModuleProperties(kvp.Key);
            if (module.showInTherapyPlan)
            {
                if ((module.isEvnorio && ShowEvnoRioPlanEntries) || (module.isNeuroVitalis && ShowNVPlanEntries))
                {
                    if (modulesToHide.Contains(kvp.Key))
                    {
                    }
                    else
                    {
                        Instantiate(theraCalModuleEntryPrefab, therapyPlanModulesContent)
                            .GetComponent<TheraCalModuleEntryScript>().InitializeModule(kvp.Key, GetTrainDuration, kvp.Value != null);
                    }
                }
            }
        }
        EnablePlanContentDrag();
    }

    void EnablePlanContentDrag()
    {
        foreach (Transform moduleEntry in therapyPlanModulesContent)
        {
            moduleEntry.GetComponent<TheraCalModuleEntryScript>().enableDrag = !(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkParkinsonStudy);
        }
    }

    bool ShowEvnoRioPlanEntries { get { return HaPlayerPrefs.GetBoolDefaultToTrue(Show_EvnoRio_Plan_Entries); } set { HaPlayerPrefs.SetBool(Show_EvnoRio_Plan_Entries, value); } }
    public void OnEvnoRioGroupToggleChanged(bool isOn)
    {
        Debug.Log("OnEvnoRioGroupToggleChanged");
        ShowEvnoRioPlanEntries = isOn;
        if (!isOn)
        {
            ShowNVPlanEntries = true;
            NEUROvitalisGroupToggle.isOn = true;
        }
        FillTherapyPlanModulesContent();
    }

    bool ShowNVPlanEntries { get { return HaPlayerPrefs.GetBoolDefaultToTrue(Show_NV_Plan_Entries); } set { HaPlayerPrefs.SetBool(Show_NV_Plan_Entries, value); } }
    public void OnNEUROvitalisGroupToggleChanged(bool isOn)
    {
        Debug.Log("OnNEUROvitalisGroupToggleChanged");
        ShowNVPlanEntries = isOn;
        if (!isOn)
        {
            ShowEvnoRioPlanEntries = true;
            EvnoRioGroupToggle.isOn = true;
        }
        FillTherapyPlanModulesContent();
    }

    int GetTrainDuration() {
        return calendarModuleDurationValue;
    }

    public void OnLimitDurationToggleChange(bool isOn)
    {
        durationSlider.gameObject.SetActive(isOn);
        if (isOn)
        {
            OnDurationSliderValueChanged(durationSlider.value);
        }
        else
        {
            limitDurationLabel.text = TP.GetValueModuleGlobal("Limit Duration Label");
            calendarModuleDurationValue = -Mathf.Abs(calendarModuleDurationValue);
        }
    }

    public void OnDurationSliderValueChanged(float value)
    {
        calendarModuleDurationValue = Mathf.RoundToInt(value * 5);
        limitDurationLabel.text = string.Format(TP.GetValue("Duration Per Module"), calendarModuleDurationValue);
    }

    void DrawTherapyCalendar()
    {
        monthText.SetActive(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate);
        currentMonthText.gameObject.SetActive(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate);
        minusOneMonthButton.gameObject.SetActive(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate);
        plusOneMonthButton.gameObject.SetActive(choosenUser.patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkDate);
        if (choosenUser.patient.speech == "ko-KR")
        {
            currentMonthText.text = calendarCurrentDate.ToString("yyyy년 MMMM");
        }
        else
        {
            currentMonthText.text = calendarCurrentDate.ToString("MMMM yyyy", currentCulture);
        }
        minusOneMonthButton.interactable = calendarCurrentDate.AddMonths(-1) >= calendarMinDate;
        plusOneMonthButton.interactable = calendarCurrentDate.AddMonths(1) <= calendarMaxDate;

        //Destroy All Child Gamobjects
        foreach (Transform child in therapyPlanCalendarContent) Destroy(child.gameObject);

        int calendarYear = calendarCurrentDate.Year;
        int calendarMonth = calendarCurrentDate.Month;

        int daysInMonth = DateTime.DaysInMonth(calendarYear, calendarMonth);
        if (choosenUser.patient.UsedTherapyPlanKind != HA_Patient.TherapyPlanKind.pkDate)
        {
            daysInMonth = TherapyPlanData.DAYPLAN_NUM_ENTRIES;
        }

        var maxActivity = choosenUser.patient.therapyPlanData.GetMaxActivity();
        for (int day = 1; day <= daysInMonth; day++)
        {
            Instantiate(theraCalDayEntryPrefab, therapyPlanCalendarContent)
                .GetComponent<TheraCalDayEntryScript>().InitializeModule(choosenUser.patient.therapyPlanData.GetTherapyPlanDayEntry(new DateTime(calendarYear, calendarMonth, day)), currentCulture, calClickMenu.gameObject, maxActivity);
        }
        StartCoroutine(ScrollToCurrentDate(calendarYear, calendarMonth));
        EnablePlanCLPButtons();
    }

    IEnumerator ScrollToCurrentDate(int year, int month)
    {
        yield return new WaitForEndOfFrame();

        if (year == TherapyPlanData.fixPlanStartDate.Year)
        {
            therapyPlanCalendarScrollbarVertical.value = 1f;
        }
        else
        {
            int nMonthsToNow = DateTime.Now.Year * 12 + DateTime.Now.Month;
            if (nMonthsToNow > year * 12 + month)
            {
                therapyPlanCalendarScrollbarVertical.value = 0f;
            }
            else if (nMonthsToNow < year * 12 + month)
            {
                therapyPlanCalendarScrollbarVertical.value = 1f;
            }
            else
            {
                var countDays = DateTime.DaysInMonth(year, month);
                therapyPlanCalendarScrollbarVertical.value = 1f - (DateTime.Now.Day / (1f * countDays));
            }
        }
    }

    public void OnMonthBackwardClicked()
    {
        calendarCurrentDate = calendarCurrentDate.AddMonths(-1);
        DrawTherapyCalendar();
    }

    public void OnMonthForwardClicked()
    {
        calendarCurrentDate = calendarCurrentDate.AddMonths(1);
        DrawTherapyCalendar();
    }
    public void OnTherapyPlanButtonClicked()
    {
        var patient = choosenUser.patient;
        if (patient.UsedTherapyPlanKind == HA_Patient.TherapyPlanKind.pkFutureValue) return;
        var therapyPlanPanelIsShowing = !therapyPlanPanel.activeInHierarchy;

        calClickMenu.gameObject.SetActive(false);
        var headline = "HeadlineOnline";
        if (therapyPlanPanelIsShowing)
        {
            EnablePanels(EnabledPanels.therapyPlan);
            if ((patient.UsedTherapyPlanKind < HA_Patient.TherapyPlanKind.pkFutureValue))
            {
                if (patient.UsedTherapyPlanKind != HA_Patient.TherapyPlanKind.pkParkinsonStudy && patient.speech != "de-DE")
                {
                    planKindToggle[2].gameObject.SetActive(false);
                }

                planKindToggle[(int)patient.UsedTherapyPlanKind].SetIsOnWithoutNotify(true);

                repeatPlanToogle.isOn = patient.repeatDayplanEndless && patient.UsedTherapyPlanKind !=  HA_Patient.TherapyPlanKind.pkDate;
                repeatPlanToogle.gameObject.SetActive(patient.UsedTherapyPlanKind != HA_Patient.TherapyPlanKind.pkDate);
                StartCoroutine(ReloadTherapyPlan());
            }

            OnSetupCloseButtonClicked();

            StartCoroutine(ScrollToCurrentDate(calendarCurrentDate.Year, calendarCurrentDate.Month));

            headline += "Plan";
        }
        else
        {
            if (ClassicModeIsActive)
            {
                EnablePanels(EnabledPanels.moduleChoice);
            }
            else
            {
                EnablePanels(EnabledPanels.newModuleChoice);
                SetupNewModuleChoicePanel();
            }

            //Save plan in database
            StartCoroutine(patient.SaveTherapyPlanData(loggedinUser, () =>
            {
                LicenseChallengeFinished();
            }));
        }

        headline += "_NL";
        var benutzerNr = choosenUser.ShortUserID;
        var headlineString = string.Format(TP.GetValue(headline), choosenUser.userCode, patient.yearOfBirth, benutzerNr);

        if (!string.IsNullOrEmpty(ObdaRo.General.ServerTestingLabel))
        {
            headlineString = ObdaRo.General.ServerTestingLabel + "•" + headlineString;
        }

        TP.SetTextToValue(headlineText, headlineString);
    }

    private void SetupNewModuleChoicePanel()
    {
        filterMenu.gameObject.SetActive(false);
        newModuleButtonsGrid.constraintCount = NewModuleGridNumCulumns;
        filterMenu.SetupFilter(NewModuleFilterSettingsCallback, NewModuleGridNumCulumns);
    }

    private void NewModuleFilterSettingsCallback(List<ModuleFilter> newFilter)
    {
        UserDataSaver.instance.loggedinUser.UserModuleFilter = newFilter;

        if (moduleFilterShorts == null)
        {
            moduleFilterShorts = TP.GetValueListSplit("ModuleChoiceScene", "ModuleFilterShort", ';');
        }

        string Filterstring = string.Empty;
        for (int i = 0; i <= 7; i++)
        {
            if (newFilter.Contains((ModuleFilter)i))
            {
                Filterstring += moduleFilterShorts[i] + "•";
            }
        }

        if (Filterstring.Length > 0)
        {
            Filterstring = Filterstring.Remove(Filterstring.Length - 1);
        }

        filterResultText.text = Filterstring;

        Button firstButton = null;
        foreach (RectTransform child in newModuleButtonsGridRT)
        {
            Destroy(child.gameObject);
        }
        var sortedList = GetSortedTrainingList();
        var language = choosenUser.patient.speech;
        foreach (var kvp in sortedList)
        {
            if (GlobalConst.IsScreeningModule(kvp.Key)) continue;
            var recom = kvp.Value;
            if (!ModuleMatchesFilter(kvp.Key, newFilter, recom != null)) continue;
            if (HA.StartupInfos.TrainingModulesToHide(language).Contains(kvp.Key)) continue;
            var btn = CreateButton(kvp.Key, recom, newModuleButtonsGridRT, false, null, null);
            if (btn != null)
            {
                if (firstButton == null || kvp.Key == LastChoosenModule)
                {
                    firstButton = btn;
                }
            }
        }

        StartCoroutine(SetModuleButtonsScrollbarPosition());
        keyboardInput.SelectButton(firstButton);
    }

    private List<KeyValuePair<HA_TrainModule, TrainingRecommendation>> GetSortedTrainingList()
    {
        if (sortedTrainingList == null)
        {
            // Convert the training recommendation into a training module list, so that all modules 
            // get the recommedation value of the licensed modules

            sortedTrainingList = new List<KeyValuePair<HA_TrainModule, TrainingRecommendation>>();
            List<HA_TrainModule> baseSortOrder = new List<HA_TrainModule>();
            for (int moduleGroup = 0; moduleGroup < NUM_MODULE_GROUPS; moduleGroup++)
            {
                for (int moduleSubIdx = 0; moduleSubIdx < MODULE_GROUP_MEMBERS[moduleGroup].Count; moduleSubIdx++)
                {
                    HA_TrainModule module = MODULE_GROUP_MEMBERS[moduleGroup][moduleSubIdx];
                    TrainingRecommendation recommendation = null;
                    if (uds.trainRecommendations != null && uds.trainRecommendations.ContainsKey(module))
                    {
                        recommendation = uds.trainRecommendations[module];
                    }
                    sortedTrainingList.Add(new KeyValuePair<HA_TrainModule, TrainingRecommendation>(module, recommendation));
                    baseSortOrder.Add(module);
                }
            }

            sortedTrainingList.Sort((pair1, pair2) =>
            {
                // licensed modules first
                var pair1Licensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair1.Key), false);
                var pair2Licensed = TrainingIsLicensed(GlobalConst.GroupOfTrainModule(pair2.Key), false);
                if (pair1Licensed && !pair2Licensed)
                {
                    return -1;
                }
                if (!pair1Licensed && pair2Licensed)
                {
                    return 1;
                }
                // modules with recommendation first
                if (pair1.Value != null && pair2.Value == null)
                {
                    return -1;
                }
                if (pair1.Value == null && pair2.Value != null)
                {
                    return 1;
                }

                // modules without recommendation - base order
                if (pair1.Value == null && pair2.Value == null)
                {
                    return baseSortOrder.IndexOf(pair1.Key) - baseSortOrder.IndexOf(pair2.Key);
                }

                // sorted order
                return pair1.Value.CompareTo(pair2.Value);
            });
        }

        // move the screening module to the end of the list
        KeyValuePair<HA_TrainModule, TrainingRecommendation> removedPair = new KeyValuePair<HA_TrainModule, TrainingRecommendation>();
        bool moduleRemoved = false;
        for (int idx = 0; idx < sortedTrainingList.Count; idx++)
        {
            if (sortedTrainingList[idx].Key == HA_TrainModule.VISC)
            {
                moduleRemoved = true;
                removedPair = sortedTrainingList[idx];
                sortedTrainingList.RemoveAt(idx);
                break;
            }
        }
        if (moduleRemoved)
        {
            sortedTrainingList.Add(removedPair); // Add it to the end
        }

        return sortedTrainingList;
    }

    private bool ModuleMatchesFilter(HA_TrainModule module, List<ModuleFilter> filter, bool isRecom)
    {
        bool match = true;

        ModuleProperties moduleProperties = new ModuleProperties(module);
        if(limitedModuleAccess && !choosenUser.patient.IsInAccessibleModules(module))
        {
            return false;
        }

        if (filter.Contains(ModuleFilter.ScreeningRecomOnly) && !isRecom)
        {
            match = false;
        }
        else if (filter.Contains(ModuleFilter.Attention) && moduleProperties.isAttention ||
            filter.Contains(ModuleFilter.Memory) && moduleProperties.isMemory ||
            filter.Contains(ModuleFilter.WorkingMem) && moduleProperties.isWorkingMemory ||
            filter.Contains(ModuleFilter.Language) && moduleProperties.isLanguage ||
            filter.Contains(ModuleFilter.ADL) && moduleProperties.isADL)
        {
            match = true;
        }
        else
        {
            match = false;
        }


        if (!filter.Contains(ModuleFilter.EvnoRio) && moduleProperties.isEvnorio)
        {
            match = false;
        }
        if (!filter.Contains(ModuleFilter.NEUROvitalis) && moduleProperties.isNeuroVitalis)
        {
            match = false;
        }

        return match;
    }

    public void OnEnablePlanToggleChanged(bool isOn)
    {

        StartCoroutine(choosenUser.patient.SetUseTherapyPlan(isOn, choosenUser.patient.UsedTherapyPlanKind, choosenUser.patient.repeatDayplanEndless, loggedinUser, () =>
        {
        }));
    }

    public void OnPlanKindToggleChanged(bool isOn)
    {
        Debug.Log("OnPlanKindToggleChanged, inOn=" + isOn);
        if (!isOn) return;

        HA_Patient.TherapyPlanKind planKind = HA_Patient.TherapyPlanKind.pkDate;

        for (int i = 0; i < planKindToggle.Length; i++)
        {
            if (planKindToggleGroup.GetFirstActiveToggle() == planKindToggle[i])
            {
                planKind = (HA_Patient.TherapyPlanKind)i;
                break;
            }
        }

        bool endless = choosenUser.patient.repeatDayplanEndless;
        if (planKind == HA_Patient.TherapyPlanKind.pkDate && endless)
        {
            endless = false;
        }

        repeatPlanToogle.gameObject.SetActive(planKind != HA_Patient.TherapyPlanKind.pkDate);
        bool planIsUsed = choosenUser.patient.UseTherapyPlan;
        Debug.LogFormat("calling SetUseTherapyPlan() at OnPlanKindToggleChanged: usePlan:{0} kind:{1} endless:{2} user:{3}", planIsUsed, planKind.ToString(), endless.ToString(), loggedinUser.userCode);
        StartCoroutine(choosenUser.patient.SetUseTherapyPlan(planIsUsed, planKind, endless, loggedinUser, () =>
        {
            Debug.LogFormat("calling ReloadTherapyPlan() at OnPlanKindToggleChanged: {0} {1} {2} {3}", planIsUsed, planKind.ToString(), endless.ToString(), loggedinUser.userCode);
            StartCoroutine(ReloadTherapyPlan());
        }));
    }

    public void OnRepeatPlanToggleChanged(bool isOn)
    {
        StartCoroutine(choosenUser.patient.SetUseTherapyPlan(choosenUser.patient.UseTherapyPlan, choosenUser.patient.UsedTherapyPlanKind,isOn, loggedinUser, () =>
        {
            Debug.Log("OnRepeatPlanToggleChanged");
        }));

    }

    public void OnSetupCloseButtonClicked()
    {
        therapyPlanPanelSetup.SetActive(false);
        therapyPlanPanelModules.SetActive(true);
    }

    public void OnStartScreeningButtonClicked()
    { 
        SceneFader.instance.LoadScene("VISCSelectScreeningScene");
    }

    const string KEY_NewModuleGridNumCulumns = "KEY_NMGNC";

    int NewModuleGridNumCulumns
    {
        get
        {
            return HaPlayerPrefs.GetInt(KEY_NewModuleGridNumCulumns, 5);
        }
        set
        {
            HaPlayerPrefs.SetInt(KEY_NewModuleGridNumCulumns, value);
        }
    }

    public void OnNewModuleGridNumCulumnsChange(float value)
    {
        Debug.Log("OnNewModuleGridNumCulumnsChange()");

        NewModuleGridNumCulumns = (int)value + 3;
        newModuleButtonsGrid.constraintCount = NewModuleGridNumCulumns;
        newModuleButtonsGridSize = Vector2.zero;
    }

    public void OnOpenVideosBtnClicked()
    {
        Debug.Log("OnOpenVideosBtnClicked");
        SceneFader.instance.LoadScene("OpenVideosScene");
    }


    Vector2 newModuleButtonsGridSize = Vector2.zero;
    void Update()
    {
        // Manual resizing since fixed cell size ignores stretch for text small enough
        if (newModuleButtonsGridRT.gameObject.activeInHierarchy)
        {
            var gridSize = newModuleButtonsGridRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

            if (newModuleButtonsGridSize != gridSize)
            {
                newModuleButtonsGridSize = gridSize;
                var cols = newModuleButtonsGrid.constraintCount;
                var btnWidth = (gridSize.x - (cols - 1) * newModuleButtonsGrid.spacing.x) / cols;
                var btnHeight = btnWidth * 4.0f / 3.0f;
                newModuleButtonsGrid.cellSize = new Vector2(btnWidth, btnHeight);
            }
        }
    }

    public void OnClassicViewToggleClicked(bool isOn)
    {
        ClassicModeIsActive = isOn;
        LicenseChallengeFinished();
    }

    const string PLAN_LOCAL_CLIPBOARD = "PLAN_LOCAL_CLIPBOARD";
    string planLocalClipboard
    {
        get
        {

            return HaPlayerPrefs.GetString(PLAN_LOCAL_CLIPBOARD, string.Empty);
        }
        set
        {
            HaPlayerPrefs.SetString(PLAN_LOCAL_CLIPBOARD, value);
        }
    }

    // This is a copylocal at .json string only without tansfer to Database
    public void OnCopyCLPButtonClicked()
    {
        // serialize to json with an export flag (see implementation in TherapyPlanData)
        choosenUser.patient.therapyPlanData.ExportForClipboard = true;
        var jsonString = LitJson.JsonMapper.ToJson(choosenUser.patient.therapyPlanData);
        choosenUser.patient.therapyPlanData.ExportForClipboard = false;
        planLocalClipboard = jsonString;
    }

    public void OnPasteCLPButtonClicked()
    {
        choosenUser.patient.LoadTherapyPlanDataClipboard(calendarMinDate, calendarMaxDate, planLocalClipboard);
        DrawTherapyCalendar();
    }
}
