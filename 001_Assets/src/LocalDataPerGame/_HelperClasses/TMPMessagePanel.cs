/*
 * Builds a message panel at runtime. ShowMessage destroys the previous children and lays out a
 * text area above a button row: a repeat-speech button, the caller's buttons (or a default check
 * button) and a speech on/off toggle. It then queues the message for text-to-speech. FadeMessage
 * adds a CanvasGroup alpha fade that Update advances each frame, and the default button action
 * fades the panel out and deactivates it. Update also re-sizes the buttons whenever the text
 * panel's size changes, and it tracks Space/Return/Enter, which a coroutine waits on before
 * selecting the last button. The speech toggle is stored in player prefs under the scene name plus
 * the object name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;
using static HA_UI_Helpers;
using HAExtensionMethods;

public class TMPMessagePanel : MonoBehaviour {    
    RectTransform textPanelRT; 
    RectTransform messageTextRT; 
    /// <summary>
    /// Order is fixed by ShowMessage: index 0 is the repeat button, the last entry is the speech
    /// on/off button, and the caller's buttons lie in between. SetupSpeechButtons and Update depend
    /// on this order.
    /// </summary>
    List<RectTransform> btnRTList;
    string msgToSpeak;
    CanvasGroup canvasGroup;
    /// <summary>
    /// Update changes the alpha only while one of these is set; reaching full progress clears both.
    /// </summary>
    bool fadeIn, fadeOut;
    float fadeDuration, currentFadeTime;
    /// <summary>
    /// Set and cleared by Update from key events and polled by SelectAfterSpaceOrReturnKeyUp.
    /// </summary>
    bool spaceOrReturnIsPressed;
    TextParser TP { get { return TextParser.Instance; } }

    public void FadeMessage(string theMessage, bool speakText = true, 
        HeadAppButton.ButtonDescription[] btnDescriptions = null, float fadeTime = 0.5f, float autoContinueDuration = 0, int maxTextFontSize = 0, int maxButtonFontSize = 0, 
        TextAlignmentOptions alignment = TextAlignmentOptions.Center, bool highlightTextParts = false) {
        // A CanvasGroup is added if missing, because the fade works through its alpha.
        canvasGroup = gameObject.GetComponent<CanvasGroup>();
        if(canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>(); 
        // With a positive fade time the panel starts invisible. With zero or a negative time it
        // starts fully visible, and the first Update ends the fade immediately.
        canvasGroup.alpha = fadeTime > 0 ? 0 : 1;
        if (fadeTime < 0) fadeTime = 0;
        fadeDuration = fadeTime;
        // ShowMessage clears fadeIn and fadeOut, so StartFadeIn must come after it or the fade
        // would be cancelled.
        ShowMessage(theMessage, speakText, btnDescriptions, autoContinueDuration, maxTextFontSize, maxButtonFontSize, alignment, highlightTextParts);
        StartFadeIn();
    }
    public void ShowMessage(string theMessage, bool speakText = true, 
        HeadAppButton.ButtonDescription[] btnDescriptions = null, 
        float autoContinueDuration = 0, int maxTextFontSize = 0, int maxButtonFontSize = 0,
        TextAlignmentOptions alignment = TextAlignmentOptions.Center,
        bool highlightTextParts = false, float delay = 0, HeadAppButton.ButtonDescription[] buttons = null, System.Enum assessmentType = null,
        float spacing = 0, int titleFS = 0, int subFS = 0) {
        // other callers' names: buttons = btnDescriptions; delay = seconds until the message closes itself; titleFS/subFS = text/button font sizes
        if (titleFS > 0) maxTextFontSize = titleFS;
        if (subFS > 0) maxButtonFontSize = subFS;
        // The alias is used only when btnDescriptions was not given.
        if (btnDescriptions == null) btnDescriptions = buttons;
        // delay is used only when no autoContinueDuration was given.
        if (delay > 0 && autoContinueDuration <= 0) autoContinueDuration = delay;

        Debug.Log("ShowMessage: " + theMessage);
        // Cancels any fade still running from a previous message.
        fadeIn = false; fadeOut = false;
        msgToSpeak = theMessage;
 
        gameObject.SetActive(true);
        Image panelImg = gameObject.GetComponent<Image>();
        panelImg.color = ColorCalc.SetSaturation(HABranding.mainColor,0.05f);
        // Without caller buttons, a single check button is made. It auto-continues after the
        // instruction when autoContinueDuration is positive, otherwise it waits for a click;
        // either way it starts the fade-out.
        if (btnDescriptions == null || btnDescriptions.Length == 0) {
            btnDescriptions = new HeadAppButton.ButtonDescription[] {
                new HeadAppButton.ButtonDescription(GlobalConst.CHECK_ICON, null, autoContinueDuration,
                    autoContinueDuration > 0 ? HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction : HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, 
                    onButtonClick: StartFadeOut)
            };
        }
        else //set default button action
        {
            foreach (var desc in btnDescriptions)
            {
                // Caller buttons without a click handler get StartFadeOut, so they close the
                // panel. This changes the caller's description objects.
                if (desc.onButtonClick == null)
                    desc.onButtonClick = StartFadeOut;
            }
        }
        // Clears the panel, including any earlier check boxes, so AddCheckBox has to be called
        // after ShowMessage. Unity destroys these objects at the end of the frame.
        foreach(Transform childTransform in transform) {
            Destroy(childTransform.gameObject);
        }
        // Forces layout first so the panel size below is current before font sizes are derived
        // from it.
        Canvas.ForceUpdateCanvases();
        RectTransform panelRT = gameObject.GetComponent<RectTransform>();
        panelRT.ForceUpdateRectTransforms();
        
        Vector2 panelSize = panelRT.GetSize();
        // Example: a panel 360 high gives a text font of 20 and a button font of 18 when no size
        // is passed.
        if (maxTextFontSize == 0) maxTextFontSize = Mathf.RoundToInt(panelSize.y / 18f); 
        if(maxButtonFontSize == 0) maxButtonFontSize = Mathf.RoundToInt(panelSize.y / 20f);
        
        // Vertical layout group        
        VerticalLayoutGroup vlg = gameObject.GetComponent<VerticalLayoutGroup>();
        if (vlg == null) vlg = gameObject.AddComponent<VerticalLayoutGroup>();
        vlg.childControlWidth = true; vlg.childControlHeight = true;
        vlg.spacing = spacing;

        // The padding works out to 10 top, 20 bottom, 10 left and 20 right.
        float buttonSideLength = 100;
        vlg.padding.top = (int)buttonSideLength / 10;
        vlg.padding.bottom = (int)buttonSideLength / 5;
        vlg.padding.left = (int)buttonSideLength / 10;
        vlg.padding.right = (int)buttonSideLength / 5;

        //Text Panel
        textPanelRT = CreateRectTransform(gameObject, "Text Panel", default, new Vector2(10, 10));
        LayoutElement lte = textPanelRT.gameObject.AddComponent<LayoutElement>();
        // Flexible heights of 20 for the text and 10 for the buttons share spare height between
        // them at roughly 2:1.
        lte.flexibleHeight = 20;

        //Button Panel
        RectTransform btnPanelRT = CreateRectTransform(gameObject, "Buttons Panel", default, new Vector2(10, 10));
        LayoutElement lb = btnPanelRT.gameObject.AddComponent<LayoutElement>();
        lb.flexibleHeight = 10;

        //TTS
        TP.Silence();
        //Message Text
        Vector2 tpSize = textPanelRT.sizeDelta;
        TextMeshProUGUI tmpText = CreateTMP(textPanelRT.gameObject, "Message Text", highlightTextParts ? HighlightTextParts(theMessage) : theMessage, default, tpSize, false, false, maxTextFontSize, alignment);
        tmpText.margin = new Vector4(tpSize.x * 0.1f, tpSize.y * 0.1f, tpSize.x * 0.1f, tpSize.y * 0.1f);
        messageTextRT = tmpText.gameObject.GetComponent<RectTransform>();

        //Button Panel: Buttons
        btnPanelRT.gameObject.AddComponent<HorizontalLayoutGroup>();
        btnRTList = new List<RectTransform>();
        // Example: two caller buttons give 100/3 ≈ 33.3 flexible width each, and the repeat and
        // mute panels get half of that (≈16.7) each, so the shares add up to 100.
        float btnPanelWidthPercent = 100f/(btnDescriptions.Length+1);
        //Speech play back button
        var repeatPanel = CreateRectTransform(btnPanelRT.gameObject, "Repeat Panel", default, Vector2.one);
        repeatPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = btnPanelWidthPercent / 2;
        var repeatButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.SYNC_ICON, onButtonClick: OnRepeatButtonClicked, autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, branding: HeadAppButton.ButtonDescription.Branding.Frameless);
        HeadAppButton repeatButton = CreateHeadAppButton(repeatPanel.gameObject, "Repeat Button", repeatButtonDesc, default, new Vector2(200, 100));
        btnRTList.Add(repeatButton.gameObject.GetComponent<RectTransform>());

        for (var counter = 0; counter < btnDescriptions.Length; counter++) {
            var btnPanel = CreateRectTransform(btnPanelRT.gameObject, "Button Panel " + counter, default, Vector2.one);
            btnPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = btnPanelWidthPercent;
            HeadAppButton btn = CreateHeadAppButton(btnPanel.gameObject, "Button " + counter, btnDescriptions[counter], default, new Vector2(200, 100));
            //necessary in opposite to other use cases
            btn.gameObject.GetComponent<AutoContinueButton>().fitHeight = false;
            RectTransform btnRT = btn.gameObject.GetComponent<RectTransform>();
            btnRTList.Add(btnRT);
            // The name is set only when there is exactly one caller button.
            if(btnDescriptions.Length == 1) btn.name = "Message Panel Button";
            // Only the last caller button is selected by the coroutine. If it auto-continues after
            // the instruction, auto-continue is enabled only once speech has finished.
            if (counter == btnDescriptions.Length - 1) //last button
                StartCoroutine(SelectAfterSpaceOrReturnKeyUp(btn, btnDescriptions[counter].autoContinueKind == HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction));

        }
        //Speech mute button
        var onOffPanel = CreateRectTransform(btnPanelRT.gameObject, "OnOff Panel", default, Vector2.one);
        onOffPanel.gameObject.AddComponent<LayoutElement>().flexibleWidth = btnPanelWidthPercent / 2;
        var playOnOffButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.VOLUME_MUTE_ICON, onButtonClick: OnSoundOnOffButtonClicked, autoContinueKind: HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, branding: HeadAppButton.ButtonDescription.Branding.Frameless);
        HeadAppButton onOffButton = CreateHeadAppButton(onOffPanel.gameObject, "OnOff Button", playOnOffButtonDesc, default, new Vector2(200, 100));
        btnRTList.Add(onOffButton.gameObject.GetComponent<RectTransform>());

        //grab the speech on/off setting
        if(UserDataSaver.instance != null && UserDataSaver.instance.choosenUser != null && UserDataSaver.instance.choosenUser.patient != null) {
            SpeechAllowed = UserDataSaver.instance.choosenUser.patient.SpeakTexts;
        }
        SetupSpeechButtons();
        
        // A zero size forces the next Update to lay out the buttons again for the new content.
        oldPanelSize = Vector2.zero;
        if(speakText && TP != null && SpeechAllowed) TP.AddTextToSpeakList(msgToSpeak);
    }

    // The bold parts of the message also get the brand colour.
    static string HighlightTextParts(string text) {
        // Null or empty text is returned unchanged.
        if (string.IsNullOrEmpty(text)) return text;
        string color = "<color=#" + ColorCalc.HexString(HABranding.mainColor) + ">";
        // Puts a colour tag just inside each bold marker pair.
        return text.Replace(TextParser.BOLD_START_MARKER, TextParser.BOLD_START_MARKER + color).Replace(TextParser.BOLD_END_MARKER, "</color>" + TextParser.BOLD_END_MARKER);
    }

    /// <summary>
    /// Waits at least one frame and then until Space, Return and Enter are all released, before it
    /// selects the button.
    /// </summary>
    IEnumerator SelectAfterSpaceOrReturnKeyUp(HeadAppButton btn, bool waitForSpeechFinished) {   
        do {
            yield return null;
        } while (spaceOrReturnIsPressed);
        btn.Select();
        if (waitForSpeechFinished)
            yield return WaitForSpeechFinished(btn);
    }

    /// <summary>
    /// Polls every 0.1 s of real time, so it does not depend on the time scale. With speech off or
    /// no TextParser, auto-continue is enabled right away.
    /// </summary>
    IEnumerator WaitForSpeechFinished(HeadAppButton btn) {            
        if (TP != null && SpeechAllowed) {
            do {
                yield return new WaitForSecondsRealtime(0.1f);
            } while (!TP.everyThingIsSpoken);
        }
        btn.AutoContinueEnabled = true;
    }

    public void AddCheckBox(string checkLabel, bool isOn, float leftBorder, UnityAction<bool> onValueChanged) {
        // The checkbox becomes a child of this panel, so a later ShowMessage destroys it.
        GameObject checkPanel = Instantiate(Resources.Load("Prefabs/Main/Checkbox Panel") as GameObject, transform);
        checkPanel.name = "Checkbox Panel"; //the Panel gets the name (Panel)
        var checkScript = checkPanel.GetComponent<CheckboxPanelScript>();   
        checkScript.ToggleText = checkLabel;
        checkScript.IsOn = isOn;        
        checkScript.OnValueChanged = onValueChanged;
        checkScript.LeftBorder = leftBorder;
        checkScript.flexibleHeight = 2;        
        checkScript.OnValueChanged = onValueChanged;
    }

    //speech settings

    bool SpeechAllowed {
        // The key combines the scene name, the object's name and "SoundOnOff", so panels with the
        // same name in the same scene share one setting.
        get => HaPlayerPrefs.GetBoolDefaultToTrue(SceneManager.GetActiveScene().name + name + "SoundOnOff");
        set => HaPlayerPrefs.SetBool(SceneManager.GetActiveScene().name + name + "SoundOnOff", value);
    }

    void SetupSpeechButtons() {
        // Without TTS, both the repeat button (first entry) and the on/off button (last entry) are
        // hidden.
        if(TP.IsTTSAvailable == false) {
            btnRTList[0].gameObject.SetActive(false);
            btnRTList.Last().gameObject.SetActive(false);
            return;
        }
        // The repeat button shows only while speech is on. The on/off icon shows the action a
        // click performs: mute while speech is on, volume up while it is off.
        btnRTList[0].gameObject.SetActive(SpeechAllowed);
        HeadAppButton onOffButton = btnRTList.Last().gameObject.GetComponent<HeadAppButton>();
        onOffButton.gameObject.SetActive(true);
        if (SpeechAllowed) {
            onOffButton.Icon = GlobalConst.VOLUME_MUTE_ICON;
        }
        else {
            onOffButton.Icon = GlobalConst.VOLUME_UP_ICON;
        }
    }

    void OnRepeatButtonClicked() {
        TP.AddTextToSpeakList(msgToSpeak);
    }

    void OnSoundOnOffButtonClicked() {
        // Turning speech on repeats the current message at once; turning it off silences any
        // speech in progress.
        SpeechAllowed = !SpeechAllowed;
        SetupSpeechButtons();
        if (SpeechAllowed) {
            OnRepeatButtonClicked();
        }
        else
            TP.Silence();
    }    

    public void HideMessage() {
        gameObject.SetActive(false);
    }

    private void StartFadeIn() {            
        currentFadeTime = 0;
        fadeIn = true;
    }
    private void StartFadeOut() {
        // fadeDuration is 0 until FadeMessage sets it, and it is reset to 0 after every completed
        // fade-out. A panel shown only through ShowMessage therefore closes instantly.
        if (fadeDuration == 0) { gameObject.SetActive(false); return; }
        currentFadeTime = 0;
        fadeOut = true;
    }
    Vector2 oldPanelSize = Vector2.zero;
    void Update() {
        // Nothing happens until ShowMessage has built the panel.
        if (textPanelRT == null || messageTextRT == null || btnRTList == null) return;
        Vector2 panelSize = textPanelRT.GetSize();
        // Re-laying out only when the text panel size changes keeps this work out of most frames.
        if (oldPanelSize != panelSize) { 
            Debug.Log($"new message panel size x:{panelSize.x} y:{panelSize.y}");
            messageTextRT.FitToParent();
            // The repeat and on/off buttons get a fixed 50x50 size. The first sits at its parent's
            // origin, and the last is pushed to the right edge of its parent's width.
            Vector2 fixButtonScreenSize = new Vector2(50, 50);
            RectTransform firstButtonRT = btnRTList[0];
            firstButtonRT.SetSize(fixButtonScreenSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            firstButtonRT.SetPosition(Vector2.zero, CoordinateSystem.IgnoreAnchorsAndPivot);
            Vector2 btnPanelSize= btnRTList[btnRTList.Count-1].parent.gameObject.GetComponent<RectTransform>().sizeDelta;
            RectTransform lastButtonRT = btnRTList[btnRTList.Count-1];
            lastButtonRT.SetSize(fixButtonScreenSize, CoordinateSystem.IgnoreAnchorsAndPivot);
            lastButtonRT.SetPosition(new Vector2(btnPanelSize.x - fixButtonScreenSize.x, 0), CoordinateSystem.IgnoreAnchorsAndPivot);
            // The caller's buttons are sized from the button row's height. Index 1 is always a
            // caller button, because at least one is always created.
            btnPanelSize = btnRTList[1].parent.gameObject.GetComponent<RectTransform>().sizeDelta;
            float sideLength = btnPanelSize.y * 0.8f;
            // Whether the first caller button has text decides the width factor for all caller
            // buttons: 2 with text, 1.5 without.
            bool showText = !string.IsNullOrEmpty(btnRTList[1].gameObject.GetComponent<HeadAppButton>().Text);
            float newWidth = sideLength * (showText ? 2 : 1.5f);
            float percentMaxFill = (newWidth / btnPanelSize.x);
            // Example: a row 120 wide and 100 high gives side 80 and width 160 with text. 160/120
            // ≈ 1.33, so width becomes 120 and side becomes 60.
            if (percentMaxFill > 1) {
                newWidth /= percentMaxFill;
                sideLength /= percentMaxFill;
            }                
            Vector2 newSize = new Vector2(newWidth, sideLength);
            for (var counter = 1; counter < btnRTList.Count-1; counter++) {                    
                btnRTList[counter].CenterAndSetSize(newSize);
            }
            oldPanelSize = panelSize;
        }
        
        //Fading
        if (fadeIn || fadeOut) {
            currentFadeTime += Time.deltaTime;
            // Example: 0.25 s elapsed of a 0.5 s fade gives 0.5, so the alpha is 0.5 in either
            // direction.
            float fadePercent = Mathf.Clamp01(currentFadeTime / fadeDuration);
            canvasGroup.alpha = fadeIn ? fadePercent : 1-fadePercent;
            if (fadePercent == 1) { 
                if (fadeOut) {
                    // The duration is cleared after a fade-out, so the next StartFadeOut closes
                    // instantly unless FadeMessage runs again.
                    fadeDuration = 0;
                    gameObject.SetActive(false);
                }
                fadeIn = false; fadeOut = false;                
            }
        }        

        //Space or Return key pressed cancells Autoconinue
        if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
            // The held-key flag makes SelectAfterSpaceOrReturnKeyUp wait until the key is
            // released.
            spaceOrReturnIsPressed = true;
        }
        if (Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter)) {
            spaceOrReturnIsPressed = false;
        }

    }

}
