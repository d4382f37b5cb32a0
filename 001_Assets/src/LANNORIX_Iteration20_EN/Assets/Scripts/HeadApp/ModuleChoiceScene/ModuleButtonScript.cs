using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;

public class ModuleButtonScript : MonoBehaviour
{
    /// <summary>
    /// Collection of text in right order to write them into group or module tab
    /// </summary>
    public Image logoImage;
    public Image packImage;
    public TMP_Text buttonText;
    public TMP_Text licenseInfoText;
    public GameObject licenseInfoButton;
    public GameObject hoverPanel; 
    public GameObject whyButtonPanel;
    public TMP_Text hoverText;
    public Button theButton;
    public TextMeshProUGUI whyInfoText;
    public TextMeshProUGUI whyButtonText;
    public TextMeshProUGUI noLicenseText;

    /// <summary>
    /// Game objects that should be unique for all buttons
    /// </summary>
    [SerializeField]
    private GameObject groupTabTextPanel;
    [SerializeField]
    private GameObject groupTabImage;   // shown for NeuroVitalis
    [SerializeField]
    private GameObject groupTabIconImagePanel;  // -> only "GarsaVo" group
    [SerializeField]
    private GameObject checkmarkIcon;

    /// <summary>
    /// Image Packs
    /// </summary>
    public static string HEADAPP_ICON_SPRITE = "Sprites/Main/Elements/HALogo256x256";
    public static string VITALIS_ICON_SPRITE = "Sprites/Main/Elements/NVLogo256x256";

    /// <summary>
    /// Range of train modules that belong to the NeuroVitalis image pack
    /// </summary>
    private const int FirstVitalisModuleIndex = 13;
    private const int LastVitalisModuleIndex = 23;

    /// <summary>
    /// If true for modules use shorter module name for button text (e.g. for export dialogs)
    /// </summary>
    [HideInInspector]
    public bool useShortModuleName; 

    /// <summary>
    /// Fields
    /// </summary>
    private GlobalConst.HA_TrainModule module = GlobalConst.HA_TrainModule.Unknown;
    public GlobalConst.HA_TrainModule Module
    {
        get
        {
            return module;
        }
        set
        {
            // Assigning the current value does nothing; any change rebuilds the whole module
            // content, including the game object names.
            if (value != module)
            {
                module = value;
                UpdateButtonContentModule();
            }
        }
    }

    /// <summary>
    /// Fields
    /// </summary>
    private GlobalConst.HA_ModuleGroups group = GlobalConst.HA_ModuleGroups.Unknown;
    public GlobalConst.HA_ModuleGroups Group
    {
        get
        {
            return group;
        }
        set
        {
            if (value != group)
            {
                group = value;
                UpdateButtonContentGroup();
            }
        }
    }

    /// <summary>
    /// Show Garsavo logo on module button, not recovery module icon.
    /// </summary>
    public void UpdateButtonContentGarsaVo()
    {
        // Writes the field directly so the refresh runs even when the group is already Unknown,
        // which the Group setter would skip.
        group = GlobalConst.HA_ModuleGroups.Unknown;
        UpdateButtonContentGroup();
    }

    private bool resultIsVisible = true;
    public bool ResultIsVisible
    {
        get
        {
            return resultIsVisible;
        }

        set
        {
            if (value != resultIsVisible)
            {
                resultIsVisible = value;
                UpdateButtonContentModule();
            }
        }
    }

    private int numResults = 0;
    public int NumResults
    {
        get
        {
            return numResults;
        }

        set
        {
            if (value != numResults)
            {
                numResults = value;
                UpdateButtonContentModule();
            }
        }
    }

    public Color ButtonImageColor
    {
        get { if (theButton == null) return Color.white; else return theButton.gameObject.GetComponent<Image>().color; }
        set
        {
            if (theButton != null)
            {
                theButton.gameObject.GetComponent<Image>().color = value;
                // Only tinted colors, where r, g and b are not all equal, get the fixed near-white
                // highlight; grey tints leave the current highlight color as it is.
                if (value.r != value.g || value.r != value.b)
                {
                    // Get the button's ColorBlock
                    ColorBlock b = theButton.colors;
                    // Override the highlighted color because we have a colored button
                    b.highlightedColor = new Color32(245, 245, 245, 255);
                    theButton.colors = b;
                }
            }
        }
    }

    private UnityAction onButtonClicked = null;
    public UnityAction OnButtonClicked
    {
        get
        {
            return onButtonClicked;
        }

        set
        {
            onButtonClicked = value;
            if (theButton != null)
            {
                // Clearing first keeps an earlier handler from firing along with the new one; this
                // also drops any other runtime listeners on this button's onClick.
                theButton.onClick.RemoveAllListeners();
                theButton.onClick.AddListener(onButtonClicked);
            }
        }
    }

    /// <summary>
    /// Text parser gets language settings
    /// </summary>
    private TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }

    /// <summary>
    /// Updates module button text, fades the button and shows info if license is about to end/has ended
    /// </summary>
    public void SetLicenseEndDate(System.DateTime licenseEndDate, bool showSubscriptionEndWarning)
    {
        // Number of days remaining, 0 if license is negative
        int daysRemaining = licenseEndDate.Date.Subtract(System.DateTime.Today).Days + 1;
        // Days counts whole days between the dates, and the +1 counts the end date itself. A
        // license ending today gives 1, one that ended yesterday gives 0, and older ones go
        // negative and are clamped to 0.
        if (daysRemaining < 0)
        {
            daysRemaining = 0;
        }

        // Activate info button if license ends within 14 days and the warning is wanted
        licenseInfoButton.SetActive(daysRemaining <= 14 & showSubscriptionEndWarning);
        // The no-license text is optional; it is hidden first and shown again only for an expired
        // license.
        if (noLicenseText != null)
        {
            noLicenseText.gameObject.SetActive(false);
        }
        // An expired license (0 days) is shown even when the end warning is not wanted.
        if ((daysRemaining <= 14 & showSubscriptionEndWarning) || (daysRemaining == 0))
        {
            licenseInfoText.text = daysRemaining.ToString();
            if (daysRemaining == 0)
            {
                hoverText.text = TP.GetValue("NoLicenseHover");
                if (noLicenseText != null)
                {
                    noLicenseText.gameObject.SetActive(true);
                    noLicenseText.text = hoverText.text;
                }
                if (logoImage != null)
                {
                    Color temp = logoImage.color;
                    // Alpha is halved from its current value, so repeated calls on an expired
                    // license keep dimming it (1 → 0.5 → 0.25).
                    temp.a = System.Convert.ToSingle(temp.a / 2);
                    logoImage.color = temp;
                }
                if (buttonText != null)
                {
                    Color temp = buttonText.color;
                    temp.a = System.Convert.ToSingle(temp.a / 2);
                    buttonText.color = temp;
                }
            }
            else
            {
                hoverText.text = string.Format(TP.GetValue("LicenseRunoutHover"), daysRemaining);
            }
        }
        // The hover panel always ends up closed, whatever the license state.
        hoverPanel.SetActive(false);
    }

    /// <summary>
    /// What is shown in this button
    /// </summary>
    private void UpdateButtonContentModule()
    {
        // Set name of gameobject in scene hierarchy (helpful for debugging)
        string name = module.ToString();
        // The local name shadows the inherited property, which is why base.name is used. The same
        // string prefixes the text keys below, as in name + " Module Long".
        base.name = name;
        theButton.name = name;

        // Image Packs
        Sprite p = Resources.Load<Sprite>(HEADAPP_ICON_SPRITE);
        int moduleIndex = (int)module;
        // Modules whose enum value lies in 13..23 inclusive get the NeuroVitalis pack icon and all
        // others get the HeadApp one, so reordering the enum changes which modules fall in this
        // range.
        if (moduleIndex >= FirstVitalisModuleIndex && moduleIndex <= LastVitalisModuleIndex)
        {
            p = Resources.Load<Sprite>(VITALIS_ICON_SPRITE);
        }

        // Sets logo to recovery module icon
        if (logoImage != null)
        {
            logoImage.sprite = GlobalConst.GetModuleSprite(module);
        }
        // Sets the image pack icon
        if (packImage != null)
        {
            packImage.sprite = p;
        }

        // Sets module button text
        // shortModuleName only tells the module name, used for result export dialogs
        if (buttonText != null)
        {
            if (useShortModuleName) {
                buttonText.text = TP.GetValue(name + " Module Short");
            }
            else {
                // Long name first, with the short name on a smaller second line.
                buttonText.text = string.Format("{0}\n<size=20>{1}</size>", TP.GetValue(name + " Module Long"), TP.GetValue(name + " Module Short"));
            }
            // Zero results append nothing. One result uses the singular text, and more use a
            // format that takes the count as {0}.
            if (numResults > 0)
            {
                // One result
                if (numResults == 1)
                {
                    buttonText.text += "\n" + TP.GetValue("ShowResultsScene", "OneResult");
                }
                // More than one result
                else
                {
                    buttonText.text += "\n" + string.Format(TP.GetValue("ShowResultsScene", "NumResults"), numResults);
                }
            }
        }

        // Checkmark appears when a result has been selected
        if (checkmarkIcon != null)
        {
            // Follows resultIsVisible, which starts as true, so the checkmark shows until that is
            // set to false.
            checkmarkIcon.SetActive(resultIsVisible);
        }
    }

    /// <summary>
    /// Set transparent background with image for HeadApp and banner with group name 
    /// (or logo for NeuroVitalis) for NeuroVision
    /// </summary>
    private void UpdateButtonContentGroup()
    {
        // Set name of gameobject in scene hierarchy (helpful for debugging)
        string name = group.ToString();
        // Unknown stands for GarsaVo, both for the object name and for the "GarsaVo Group Name"
        // text key.
        if (group == GlobalConst.HA_ModuleGroups.Unknown)
        {
            name = "GarsaVo";
        }
        base.name = name;
        // Set tab content
        if (buttonText != null && groupTabTextPanel != null)
        {
            // Show no text for NeuroVitalis (use logo in GroupTabImage then)
            if(group == GlobalConst.HA_ModuleGroups.NeuroVitalis)
            {
                // For NeuroVitalis the button text and the GarsaVo icon panel keep whatever state
                // they had before.
                groupTabTextPanel.SetActive(false);
            }
            else
            {
                groupTabTextPanel.SetActive(true);
                buttonText.text = TP.GetValueModule("ModuleChoiceScene", name + " Group Name");
                // Show GarsaVo logo if unknown (only name)
                groupTabIconImagePanel.SetActive(group == GlobalConst.HA_ModuleGroups.Unknown);
            }
        }
        // Configure group tab image
        if (groupTabImage != null)
        {
            if (group == GlobalConst.HA_ModuleGroups.NeuroVitalis)
            {
                groupTabImage.SetActive(true);
            }
            else
            {
                groupTabImage.SetActive(false);
            }
        }
    }

    public void OnLicenseInfoButtonPointerClick()
    {
        hoverPanel.SetActive(true);
        // The string form must match the StartCoroutine("ShowHoverPanel") call in the enter
        // handler, because stopping by name only reaches coroutines started by name.
        StopCoroutine("ShowHoverPanel");
    }

    public void OnLicenseInfoButtonPointerEnter()
    {
        StartCoroutine("ShowHoverPanel");
    }

    public void OnLicenseInfoButtonPointerExit()
    {
        StopCoroutine("ShowHoverPanel");
        hoverPanel.SetActive(false);
    }

    IEnumerator ShowHoverPanel()
    {
        // Real time, so the one-second hover delay still elapses while Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(1);
        hoverPanel.SetActive(true);
    }

    public void SetButtonColor(Color c)
    {
        theButton.gameObject.GetComponent<Image>().color = c;
    }

    public void OnWhyButtonClicked()
    {
        // whyInfoPanel is only set once InitializeRTs has completed a pass with whyInfoText
        // assigned.
        whyInfoPanel.SetActive(!whyInfoPanel.activeInHierarchy);
    }

    #region Why Button and Recommendation Text

    private TrainingRecommendation recommendation;
    public void SetTrainingRecommendation(TrainingRecommendation _recommendation, MonoBehaviour coroutineStarter)
    {
        recommendation = _recommendation;
        // Started on the caller's MonoBehaviour, so the coroutine's lifetime follows that object,
        // and it can run while this button is not yet active.
        coroutineStarter.StartCoroutine(SetRecommendationValues());
    }

    /// <summary>
    /// Needs to wait for rectTransform initialization of whyInfoText gameobject
    /// </summary>
    private IEnumerator SetRecommendationValues()
    {
        // The do-while always waits at least one frame, even when the RectTransforms are already
        // initialized.
        do
        {
            yield return null;
        } while (RTsInitialized == false);

        whyButtonText.text = TP.GetValueModuleGlobal("Why Button");
        whyInfoPanel.SetActive(false);
        whyButtonPanel.SetActive(recommendation != null);

        string whyInfoTextNew = TP.GetValueModule("ModuleChoiceScene", "ReasonListHeadline") + "\n\n";
        if(recommendation != null)
        {
            string reasonList = TP.GetValueModule("ModuleChoiceScene", "ReasonListEntry");
            string[] testnames = TP.GetValueModule("VISCSelectScreeningScene", "TestNames").Split(';');
            foreach (RecommedationReason reason in recommendation.Reasons)
            {
                // The screening enum value indexes the ';'-separated test name list, so that
                // list's order must match the enum.
                string testname = testnames[(int)reason.RecommendedByScreening];
                string reasonDate = reason.ScreeningDate.ToShortDateString();
                string percentStart = string.Format("<color=#{0}>", HAStatistics.GetTextColorFromPercentileRank(reason.PercentageRank));
                // PercentageRank is a fraction rounded to a whole percent, for example 0.256 gives
                // "26%".
                string percentEnd = string.Format("{0:F0}%</color>\n\n", 100f * reason.PercentageRank);
                string reasonNormName = TP.GetValueModule("VISCSelectScreeningScene", "Norm Name " + reason.RecommendedByScreening.ToString() + " " + reason.RecommendedByNorm);
                // Order of parameters: Test name; Norm name; Date; Percentage start tag; % Value with percentage end tag and \n\n
                whyInfoTextNew += string.Format(reasonList, testname, reasonNormName, reasonDate, percentStart, percentEnd);
            }
            // With no recommendation the text is left as it was, and the why button panel stays
            // hidden.
            whyInfoText.text = whyInfoTextNew;
        }
    }

    #endregion

    #region rectTransform handling

    /// <summary>
    /// Awake called before RTE initializes rectTransforms => Start() has no effect
    /// WaitForEndOfFrame has no effect (seems to be too early)
    /// => Solution = Coroutine
    /// </summary>
    private void Awake()
    {
        // Do this in Awake (seems to be some time earlier than Start)
        StartCoroutine(InitializeRTs());
    }

    private RectTransform moduleButtonRT = null;
    private GameObject whyInfoPanel = null;
    private RectTransform whyInfoPanelRT = null;
    private RectTransform packImageRT = null;
    private RectTransform whyButtonPanelRT = null;
    private Vector2 moduleButtonSize = Vector2.zero;
    private bool RTsInitialized = false;

    /// <summary>
    /// Exception handling needed since it is unknown if the objects are already initialized
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator InitializeRTs() // Assigning variables in a Coroutine is a bit risky... 
    {
        bool wait;
        do
        {
            // Yields before the first attempt, so the lookups never run in the same frame as
            // Awake.
            yield return null;
            try
            {
                wait = false;
                moduleButtonRT = this.GetComponent<RectTransform>();
                if (whyInfoText != null) // Check if the object is an placeholder
                {
                    whyInfoPanel = whyInfoText.transform.parent.gameObject;
                    whyInfoPanelRT = whyInfoPanel.GetComponent<RectTransform>();
                    packImageRT = packImage.gameObject.GetComponent<RectTransform>();
                    whyButtonPanelRT = whyButtonPanel.GetComponent<RectTransform>();
                }
            }
            catch (System.Exception){ // Start isn't called yet
                // Any exception, including one from a missing reference such as packImage, retries
                // the whole block next frame. RTsInitialized stays false until one pass completes
                // without throwing.
                wait = true;  
            }
        } while (wait == true);
        RTsInitialized = true;
    }

    /// <summary>
    /// Context aware self layouting
    /// </summary>
    private void Update()
    {
        // This check should avoid errors when the object is not initialized yet
        if(!RTsInitialized){
            return;
        }
        // if the module button size changed and the module isn't the placeholder, we need to update the size of the packImage and the info panel of the recovery module
        Vector2 goSize = moduleButtonRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Layout is redone only when the button size changes, not every frame.
        if (moduleButtonSize != goSize)
        {
            moduleButtonSize = goSize;
            if (packImageRT != null)
            {
                Vector2 parentSize = ((RectTransform)packImageRT.parent).GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                // Makes the pack image square, with the parent's height as both width and height.
                Vector2 scaleSize = new Vector2(parentSize.y, parentSize.y);
                packImageRT.SetSize(scaleSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
                packImageRT.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot, false); // Move the pack image to the origin
                if (whyButtonPanel.activeInHierarchy) // If the user is new, there is no text displayed so we don't operate
                {
                    Vector2 whyInfoPaneltSize = whyInfoPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
                    float whyButtonPanelHeight = whyButtonPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).y;
                    // Text area takes what is left under the why button. For example, a 120-high
                    // button with a 30-high why panel leaves 120 - 30 - 11 = 79.
                    float textHeight = moduleButtonSize.y - whyButtonPanelHeight - 11f;
                    whyInfoPanelRT.SetSize(new Vector2(whyInfoPaneltSize.x, textHeight), CoordinateSystem.IgnoreAnchorsAndPivot, false);
                    Vector2 panelPosition = whyInfoPanelRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot, false);
                    float requiredHeight = +6 + whyButtonPanelHeight; // required height = moved height from scaled pack image + why button height
                    // For example, a 30-high why button panel puts the info panel at y = 6 + 30 =
                    // 36.
                    panelPosition.y = requiredHeight;
                    whyInfoPanelRT.SetPosition(panelPosition, CoordinateSystem.IgnoreAnchorsAndPivot, false);
                }
            }
        }
    }
    #endregion
}
