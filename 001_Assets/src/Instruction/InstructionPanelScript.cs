/*
 * Shows multi-line instruction or message text in a panel one line at a time, and either speaks
 * each line through the TextParser singleton's text-to-speech or waits a delay based on line
 * length before showing the next. ShowInstructionText builds the end buttons, splits the text into
 * lines and starts the reveal through OnRepeatButtonClicked; ShowMessage first turns button
 * captions and click handlers into descriptions. ShowAndSpeakInstruction and ShowNextLine then
 * call each other, through a speech callback or a wait coroutine, until every line is shown, and
 * then arm the auto-continue button. Fast-scrolling mode shows the whole text at once in an
 * auto-sized text with scrolling turned off. Update lays out font sizes and button panels again
 * whenever the inner panel changes size.
 */
using System.Collections;
using System.Collections.Generic;
using Shapes2D;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class InstructionPanelScript : MonoBehaviour
{
    /// <summary>
    /// Last laid-out size of the inner panel; Update compares against it, so setting it to zero
    /// forces a full re-layout on the next frame.
    /// </summary>
    private Vector2 innerInstructionPanelSize = Vector2.zero;
    [SerializeField] private HeadAppButton instructionEndButton;
    [SerializeField] private TextMeshProUGUI instructionText;
    [SerializeField] private Scrollbar instructionTextScrollbar;
	[SerializeField] private TextMeshProUGUI soundButtonIconText;
    [SerializeField] private RectTransform innerInstructionPanel, bottomInstructionPanel, repeatButtonPanel, endButtonsPanel, soundButtonPanel;

    /// <summary>
    /// {0} takes an icon and {1} a localized headline; fast-scrolling mode rewrites the size tag in
    /// place, so 30 stays for all later calls on this component.
    /// </summary>
    private string headlineFormat = @"<size=40><b>{0} {1}</b></size>" + "\n\n"; // (30)  <-  (40)
	private const bool USE_OPEN_INSTRUCTION_BUTTON = false;

    /// <summary>
    /// Per-user switch read in Awake; it stays true when no user or patient is loaded, and when
    /// false no line is spoken and the sound button is hidden.
    /// </summary>
    private bool speakText = true;
    /// <summary>
    /// Fast-scrolling flag of the current text; it picks the sound default and the wait time per
    /// line.
    /// </summary>
    private bool localFastScrolling;
    private List<string> instrList;
    private HeadlineKind headlineKind;
    /// <summary>
    /// Index of the next line to show in instrList; ShowAndSpeakInstruction post-increments it and
    /// ShowNextLine compares it to the count.
    /// </summary>
    private int currentInstructionLine;
    /// <summary>
    /// Pending wait between lines; its starter is kept because a Unity coroutine must be stopped on
    /// the MonoBehaviour that started it.
    /// </summary>
    private Coroutine waitCoroutine;
    private MonoBehaviour waitCoroutineStarter;
    /// <summary>
    /// Set by DeActivateScrolling so that the next normal call puts the scroll view back.
    /// </summary>
    private bool scrollingDeactivated;
    private TextParser TP { get { return TextParser.Instance; } }
    /// <summary>
    /// Prefix of the player-prefs key for the sound setting; the active scene name is appended, so
    /// each scene keeps its own value.
    /// </summary>
    private readonly string PREFABNAME = "Instr_Sound_Enabled_";

    public enum HeadlineKind { HKnone, HKhelp, HKinstruction, HKinformation, HKfeedback, HKgrading }

    void Awake()
    {
        // Each link of the chain is checked so a missing user or patient leaves the default in
        // place.
        if (UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null)
            speakText = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
    }

    void Start()
    {
        // Tints the inner panel with a 0.05-saturation version of the brand color.
        innerInstructionPanel.GetComponent<Shape>().settings.fillColor = ColorCalc.SetSaturation(HABranding.mainColor, 0.05f);
        SetupSoundButton();
    }

    /// <summary>
    /// Wraps the single description in a list; a null description passes a null list, which becomes
    /// the default Continue button later.
    /// </summary>
    public void ShowInstructionText(string instructions, HeadlineKind aHeadlineKind, bool fastScrolling, HeadAppButton.ButtonDescription buttonDescription = null)
    {
        List<HeadAppButton.ButtonDescription> instructionButtons = null;
        if (buttonDescription != null)
        {
            instructionButtons = new List<HeadAppButton.ButtonDescription> { buttonDescription };
        }

        ShowInstructionText(instructions, aHeadlineKind, fastScrolling, instructionButtons);
    }

    public void ShowInstructionText(string instructions, HeadlineKind aHeadlineKind, bool fastScrolling, List<HeadAppButton.ButtonDescription> buttonDescriptions = null)
    {
        SetupSoundButton();

        // Each newline-separated piece is revealed as one line; "A\n\nB" gives three entries, the
        // middle one empty.
        instrList = new List<string>(instructions.Split('\n'));
        headlineKind = aHeadlineKind;
        localFastScrolling = fastScrolling;

        // Runs before the reveal because it activates the panel and forces a canvas update.
        SetupInstructionEndButtons(buttonDescriptions);

        // Fast mode shows the text as one entry with blank lines collapsed, so "A\n\nB" becomes
        // the single entry "A\nB".
        if (fastScrolling)
        {
            instrList = new List<string>();
            instructions = instructions.Replace("\n\n", "\n");
            instrList.Add(instructions);
            headlineFormat = headlineFormat.Replace("40", "30");
            CoroutineStarter.StartCoroutine(DeActivateScrolling());
        }
        else if (scrollingDeactivated)
        {
            scrollingDeactivated = false;
            ScrollRect sr = instructionText.transform.parent.gameObject.GetComponent<ScrollRect>();
            sr.verticalScrollbar.gameObject.SetActive(true);
            sr.enabled = true;
            sr.gameObject.GetComponent<Mask>().enabled = true;
            instructionText.gameObject.GetComponent<ContentSizeFitter>().enabled = true;
            instructionText.enableAutoSizing = false;
        }

        // The repeat handler doubles as the start of the reveal: it writes the headline and shows
        // the first line.
        OnRepeatButtonClicked();
        // Shapes are recomputed one frame later, once the layout for the new text exists.
        CoroutineStarter.StartCoroutine(RedrawAllShapes());
    }

    private IEnumerator RedrawAllShapes()
    {
        // wait one frame to make sure all info has been computed for redrawing
        yield return null;
        Shape[] shapesInPanel = gameObject.GetComponentsInChildren<Shape>();
        foreach (var s in shapesInPanel)
        {
            s.ComputeAndApply(false);
        }
    }

    /// <summary>
    /// Restarts the reveal: stops speech and any pending wait, writes the headline for headlineKind
    /// and shows the first line again. Nothing happens while TextParser.Instance is null.
    /// </summary>
    public void OnRepeatButtonClicked()
    {
        Debug.Log("OnRepeatButtonClicked");
        if (TP != null)
        {
            TP.Silence();
            // Stopping the pending wait keeps an old chain of lines from running beside the new
            // one.
            if (waitCoroutine != null && waitCoroutineStarter != null)
                waitCoroutineStarter.StopCoroutine(waitCoroutine);
            waitCoroutine = null;
            instructionText.richText = true;
            switch (headlineKind)
            {
                case HeadlineKind.HKfeedback:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_FEEDBACK_ICON, TP.GetValueModuleGlobal("Feedback"));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;

                case HeadlineKind.HKgrading:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_GRADING_ICON, TP.GetValueModuleGlobal("Grading"));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;

                case HeadlineKind.HKhelp:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_HELP_ICON, TP.GetValueModuleGlobal("Help Button"));
                    instructionText.alignment = TextAlignmentOptions.TopLeft;
                    break;

                case HeadlineKind.HKinstruction:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_INSTRUCTION_ICON, TP.GetValueModuleGlobal("Instruction Button"));
                    instructionText.alignment = TextAlignmentOptions.TopLeft;
                    break;

                case HeadlineKind.HKinformation:
                    instructionText.text = string.Format(headlineFormat, GlobalConst.S_INFORMATION_ICON, TP.GetValueModuleGlobal("Information"));
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;

                // HKnone and any other value clear the text, so the first line starts at the top
                // with no headline.
                default:
                    instructionText.text = null;
                    instructionText.alignment = TextAlignmentOptions.Center;
                    break;
            }

            currentInstructionLine = 0;
            // Auto-continue stays off until ShowNextLine reaches the end of the lines again.
            instructionEndButton.AutoContinueEnabled = false;
            ShowAndSpeakInstruction();
        }
    }

    /// <summary>
    /// Sound preference of the active scene; an unset key reads as off in fast-scrolling mode and
    /// as on otherwise.
    /// </summary>
    private bool SoundEnabled
    {
        get
        {
            if (localFastScrolling)
                return HaPlayerPrefs.GetBoolDefaultToFalse(PREFABNAME + SceneManager.GetActiveScene().name);
            else
                return HaPlayerPrefs.GetBoolDefaultToTrue(PREFABNAME + SceneManager.GetActiveScene().name);
        }
        set { HaPlayerPrefs.SetBool(PREFABNAME + SceneManager.GetActiveScene().name, value); }
    }

    public void OnSoundButtonClicked()
    {
        Debug.Log("OnSoundButtonClicked");
        // Flips the stored value and then refreshes the icon; lines already queued are not
        // affected.
        SoundEnabled = !SoundEnabled;
        SetupSoundButton();
    }

    private void SetupSoundButton()
    {
        // The button's grandparent panel is shown only when the user allows speech and
        // text-to-speech is available.
        if (speakText && TP.IsTTSAvailable)
        {
            soundButtonIconText.transform.parent.parent.gameObject.SetActive(true);
            // The icon shows what a click will do: mute while sound is on, volume up while it is
            // off.
            if (SoundEnabled)
                soundButtonIconText.text = GlobalConst.S_VOLUME_MUTE_ICON;
            else
                soundButtonIconText.text = GlobalConst.S_VOLUME_UP_ICON;
        }
        else
        {
            soundButtonIconText.transform.parent.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Host for coroutines: the panel's own Image while it is active and enabled, else the first
    /// active Image found in the scene, else null. Unity starts coroutines only on active
    /// behaviours, so one that keeps running is borrowed.
    /// </summary>
    private MonoBehaviour CoroutineStarter
    {
        get
        {
            Image im = GetComponent<Image>();
            if (im != null && im.isActiveAndEnabled)
                return im;
            Image[] ims = FindObjectsOfType<Image>();

            foreach (var i in ims)
            {
                if (i.isActiveAndEnabled)
                    return i;
            }
            Debug.Log($"no Coroutine starter found in {ims.Length} images");
            return null;
        }
    }

    /// <summary>
    /// Appends the next line, schedules the scroll to the end, then hands the line to speech with
    /// ShowNextLine as the completion callback, or starts a timed wait that calls ShowNextLine.
    /// Needs currentInstructionLine below the list count; Split always yields at least one entry.
    /// </summary>
    void ShowAndSpeakInstruction()
    {
        // The log after this shows a 1-based line number because the index has already moved on.
        string line = instrList[currentInstructionLine++];
        Debug.Log($"ShowAndSpeakInstruction() for line {currentInstructionLine} von {instrList.Count}, text: {line}");
        instructionText.text = instructionText.text + line + "\n";
        instructionText.renderMode = TextRenderFlags.Render;
        MonoBehaviour cs = CoroutineStarter;
        Debug.Log("CoroutineStarter is " + cs.name);        
        cs.StartCoroutine(ScrollInstructionDown());

        if (speakText && SoundEnabled && TP.IsTTSAvailable)
        {
            TP.AddTextToSpeakList(line, () => { ShowNextLine(); });
        }
        else
        {
            // Remembered so OnRepeatButtonClicked can stop this wait.
            waitCoroutineStarter = cs;
            waitCoroutine = cs.StartCoroutine(WaitAndSpeakNextLine(line));
        }
    }

    /// <summary>
    /// Shows the next line while any remain; after the last one it arms auto-continue only if the
    /// panel is still active and the end button's kind is AKafterInstruction.
    /// </summary>
    private void ShowNextLine()
    {
        if (currentInstructionLine < instrList.Count)
        {
            ShowAndSpeakInstruction();
        }
        else
        {
			if (gameObject.activeInHierarchy && instructionEndButton.autoContinueKind == HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction)
				instructionEndButton.AutoContinueEnabled = true;
        }
    }

    /// <summary>
    /// Delay before the next line: zero for an empty line, 0.1 s in fast mode, else length / 15
    /// seconds, so a 45-character line waits 3 s.
    /// </summary>
    private IEnumerator WaitAndSpeakNextLine(string s)
    {
        float waitTime = 0f;
        if (!string.IsNullOrEmpty(s))
        {
            if (localFastScrolling)
            {
                waitTime = 0.1f;
            }
            else
            {
                waitTime = s.Length / 15f;
            }
        }

        yield return new WaitForSeconds(waitTime);
        ShowNextLine();
    }

    /// <summary>
    /// Waits 0.2 s so the appended line has been laid out, then sets the scrollbar value to 0.
    /// </summary>
    private IEnumerator ScrollInstructionDown()
    {
        yield return new WaitForSeconds(0.2f);
        instructionTextScrollbar.value = 0f;
    }

    /// <summary>
    /// creates the buttons on the right bottom
    /// </summary>
    /// <param name="buttonDescriptions"></param>
    private void SetupInstructionEndButtons(List<HeadAppButton.ButtonDescription> buttonDescriptions)
    {
        // The panel is activated first so layout, selection and coroutines work on it.
        gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();

        if (buttonDescriptions == null)
        {
            buttonDescriptions = new List<HeadAppButton.ButtonDescription>();
        }
        // An empty or null list gets one Continue button with auto-continue after the instruction;
        // 20 sits in the slot ShowMessage fills with autoContinueDuration.
        if (buttonDescriptions.Count == 0)
        {
            buttonDescriptions.Add(new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON
                                                                     , TP.GetValueModuleGlobal("Continue Button")
                                                                     , 20f
                                                                     , HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction
                                                                     , HeadAppButton.ButtonDescription.Branding.Branded
                                                                     ));
        }
        // Child 0 holds the template button and is reused; clones from earlier calls are destroyed
        // at once so childCount drops inside this loop.
        while (endButtonsPanel.transform.childCount > 1)
        {
            DestroyImmediate(endButtonsPanel.transform.GetChild(1).gameObject);
        }

        bool autoContinueButtonFound = false;
        EventSystem es = EventSystem.current;
        for (int i = 0; i < buttonDescriptions.Count; i++)
        {
            GameObject g;
            // The first description goes on the template, each further one on a clone inside
            // endButtonsPanel.
            if (i == 0)
                g = instructionEndButton.transform.parent.gameObject;
            else
                g = Instantiate(instructionEndButton.transform.parent.gameObject, Vector3.zero, Quaternion.identity, endButtonsPanel.transform);
            HeadAppButton newButton = g.GetComponentInChildren<HeadAppButton>();
            newButton.buttonDescription = buttonDescriptions[i];
            // Focus goes to the first button whose auto-continue kind is not AKnone; later ones
            // are not selected.
            if (!autoContinueButtonFound && buttonDescriptions[i].autoContinueKind != HeadAppButton.ButtonDescription.AutoContinueKind.AKnone)
            {
                autoContinueButtonFound = true;
                es.SetSelectedGameObject(newButton.gameObject, new BaseEventData(es));
            }
            // Any end button disarms its own auto-continue and hides the whole panel when clicked.
            newButton.onClick.AddListener(() =>
            {
                newButton.AutoContinueEnabled = false;
                transform.gameObject.SetActive(false);
            });  // close this dialog
        }
        // Without any auto-continue button, the template button gets the focus.
        if (!autoContinueButtonFound)
        {
            es.SetSelectedGameObject(instructionEndButton.gameObject, new BaseEventData(es));
        }

        // The zero size makes Update lay out the panel for the new button count.
        innerInstructionPanelSize = Vector2.zero;  // redraw
    }

    /// <summary>
    /// Displays message in textelement and fetches buttons in instructionEndButton
    /// Is stretched over whole display
    /// </summary>
    /// <param name="theMessage"> This message is shown</param>
    /// <param name="fastScrolling"> </param>
    /// <param name="buttonTexts">Button captions</param>
    /// <param name="onButtonClicks"></param>
    /// <param name="maxTextFontSize"></param>
    /// <param name="maxButtonFontSize"></param>
    /// <param name="autoContinueDuration"></param>
    /// <param name="forceAutoContinue"></param>
    /// <param name="alignment"></param>
    public void ShowMessage(string theMessage, bool fastScrolling, string[] buttonTexts = null, UnityEngine.Events.UnityAction[] onButtonClicks = null,
        int maxTextFontSize = 0, int maxButtonFontSize = 0,
        int autoContinueDuration = 20, bool forceAutoContinue = false, TMPro.TextAlignmentOptions alignment = TextAlignmentOptions.Center)
    {
        // Zero or negative sizes leave the current font sizes unchanged.
        if (maxTextFontSize > 0)
        {
            instructionText.fontSize = maxTextFontSize;
        }

        if (maxButtonFontSize > 0)
        {
            instructionEndButton.MaxButtonTextFontSize = maxButtonFontSize;
        }

        List<HeadAppButton.ButtonDescription> buttonDescriptions = new List<HeadAppButton.ButtonDescription>();
        // Only the first button gets autoContinueDuration, and AKafterInstruction only when
        // forceAutoContinue is set; a caption without a matching handler gets null.
        if (buttonTexts != null && buttonTexts.Length > 0)
        {
            for (int i = 0; i < buttonTexts.Length; i++)
            {
                UnityEngine.Events.UnityAction clickFunction = null;
                if (onButtonClicks != null && i < onButtonClicks.Length)
                {
                    clickFunction = onButtonClicks[i];
                }
                HeadAppButton.ButtonDescription hb = new HeadAppButton.ButtonDescription(
                    0
                    , buttonTexts[i]
                    , i == 0 ? autoContinueDuration : 0f
                    , i == 0 & forceAutoContinue ? HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction : HeadAppButton.ButtonDescription.AutoContinueKind.AKnone
                    , HeadAppButton.ButtonDescription.Branding.Branded
                    , clickFunction
                    );
                buttonDescriptions.Add(hb);
            }
        }

        // Alignment is set afterwards because OnRepeatButtonClicked sets Center for HKinformation
        // and would override it. No captions lead to the default Continue button.
        ShowInstructionText(theMessage, HeadlineKind.HKinformation, fastScrolling, buttonDescriptions);
        instructionText.alignment = alignment;
    }

    /// <summary>
    /// Turns the scroll view into a fixed box: stretches the text over its parent, then switches
    /// off scrollbar, ScrollRect, Mask and size fitter, copies the scroll area's size and position
    /// and lets the text auto-size between 10 and 30.
    /// </summary>
    private IEnumerator DeActivateScrolling()
    {
        // Wait one frame to clear execution order issues (see https://github.com/Unity-Technologies/uGUI/pull/346)
        yield return null;

        ScrollRect instructionPanelScrollRect = instructionText.transform.parent.gameObject.GetComponent<ScrollRect>();
        RectTransform instructionTextRT = instructionText.gameObject.GetComponent<RectTransform>();
        RectTransform instructionPanelScrollRectRT = instructionPanelScrollRect.gameObject.GetComponent<RectTransform>();
        instructionTextRT.anchorMin = Vector2.zero;
        instructionTextRT.anchorMax = Vector2.one;
        instructionTextRT.pivot = new Vector2(0.5f, 0.5f);
        // The end-of-frame wait lets the new anchors apply before the components are switched off
        // and the size is copied.
        yield return new WaitForEndOfFrame();

        instructionPanelScrollRect.verticalScrollbar.gameObject.SetActive(false);
        instructionPanelScrollRect.enabled = false;
        instructionPanelScrollRect.gameObject.GetComponent<Mask>().enabled = false;
        instructionText.gameObject.GetComponent<ContentSizeFitter>().enabled = false;
        scrollingDeactivated = true;

        instructionTextRT.SetSize(instructionPanelScrollRectRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot), CoordinateSystem.IgnoreAnchorsAndPivot, false);
        instructionTextRT.SetPosition(instructionPanelScrollRectRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot, false), CoordinateSystem.IgnoreAnchorsAndPivot, false);

        instructionText.enableAutoSizing = true;
        instructionText.fontSizeMax = 30f;
        instructionText.fontSizeMin = 10f;
    }

    private void Update()
    {
        // Lays out only when the inner panel size changed since the last frame.
        Vector2 s = innerInstructionPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        if (innerInstructionPanelSize != s)
        {
            innerInstructionPanelSize = s;
            // Text size is 5 % of the panel height with 26 as the floor: 800 gives 40, 400 gives
            // 26.
            float fs = Mathf.Max(26f, innerInstructionPanelSize.y * 0.05f);
            instructionText.fontSize = fs;

            Vector2 bs = bottomInstructionPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // The bottom panel height is the unit: button text gets 55 % of it, and the repeat and
            // sound panels become that wide, the sound panel at the right edge.
            float buttonSize = bs.y;
            foreach (var button in instructionEndButton.transform.parent.parent.GetComponentsInChildren<HeadAppButton>())
            {
                button.MaxButtonTextFontSize = buttonSize * 0.55f;
            }

            Vector2 rbps = repeatButtonPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            rbps.x = buttonSize;
            repeatButtonPanel.SetSize(rbps, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            soundButtonPanel.SetSize(rbps, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            soundButtonPanel.SetPosition(new Vector2(bs.x - buttonSize, 0f), CoordinateSystem.IgnoreAnchorsAndPivot, false);

            // End buttons want 4 units each plus layout spacing, capped at the width left after 4
            // units. With width 1000, height 50, two buttons and spacing 10: 410 wanted, 800
            // available, so 410, placed at x = 295 to be centered.
            float preferredWidthPerChild = 4 * buttonSize;
            var buttonCount = endButtonsPanel.transform.childCount;
            var lg = endButtonsPanel.gameObject.GetComponent<HorizontalLayoutGroup>();
            float preferedWidth = (float)(buttonCount * preferredWidthPerChild + ((buttonCount - 1) * lg.spacing));
            float availableWidth = (float)bs.x - 4 * buttonSize;
            float width = Mathf.Min(preferedWidth, availableWidth);
            Vector2 ps = new Vector2(width, buttonSize);
            endButtonsPanel.SetSize(ps, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            endButtonsPanel.SetPosition(new Vector2((bs.x - width) / 2f, 0), CoordinateSystem.IgnoreAnchorsAndPivot, false);
        }
    }
}
