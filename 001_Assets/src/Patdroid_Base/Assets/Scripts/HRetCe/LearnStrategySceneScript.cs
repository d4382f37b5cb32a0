/*
 * Runs a paged learning scene in which one index, currentPage, picks the active element of pages.
 * Every way of moving (next, previous, module choice, progress buttons) changes that index and
 * then calls ShowCurrentPage. ShowCurrentPage activates the page, queues its text for speech and
 * runs any setup tied to that page number. Pages 2–12 and 13–32 form two modules, and each module
 * builds its own row of progress buttons. Some pages hold exercises whose answers must be clicked
 * in a set order before the next button comes back. WriteAnalytics runs before each page change,
 * so the time spent on the page being left is reported.
 */
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Analytics;
using DG.Tweening;



public class LearnStrategySceneScript : MonoBehaviour {

    public GameObject prevPageButton;
    public GameObject nextPageButton;
    public GameObject progressPanel;

    public GameObject pageSpeechInfo;
    public GameObject contentPanel;
    public GameObject magnifyedImageBtn;
    public Image tvButtonImage;

    /// <summary>
    /// The array index equals currentPage, and the page numbers written in the code (5, 9, 11, 23,
    /// 25, 29, 31, 32) depend on this order.
    /// </summary>
    public GameObject[] pages;
    public Animator[] page05HandAnimators;
    public GameObject[] page09AnswerButtons;
    public GameObject[] page11AnswerButtons;
    public GameObject[] page23AnswerButtons;
    public GameObject[] page29AnswerImages;
    public GameObject[] page31AnswerImages;
    public GameObject[] pageImagePanel;
    public Image magnifyedImage;

    public Button endButton;
    public Button videosButton;

    private TextParser TP { get { return TextParser.Instance; } }

    private int currentPage;

    //rows in pageNums represents module (STEPS, SPECTACLES), columns represent start page and end page
    private int[,] pageNums = new int[,] { { 2, 12 }, {13, 32 } };

    /// <summary>
    /// Indexed by TP.SceneLocaleIdx; a locale index past the end of this array gets no hand
    /// animation.
    /// </summary>
    private string[] handWritingAnimation = { "Writing Hand EN", "Writing Hand DE" };
    /// <summary>
    /// Time the current page was shown; WriteAnalytics resets it only after it measures a positive
    /// number of seconds.
    /// </summary>
    private System.DateTime pageOpenTime;

    private RectTransform progressPanelRT;
    private GridLayoutGroup progressPanelGLG;
    /// <summary>
    /// Last panel size seen by Update; setting it to zero makes the next Update recompute the cell
    /// size.
    /// </summary>
    Vector2 progressPanelSize = Vector2.zero;
    /// <summary>
    /// One flag per answer of the current exercise page; UncheckAllPageAnswerButtons replaces it
    /// with a new array of the right length.
    /// </summary>
    bool[] answerButtonsChecked;
    /// <summary>
    /// Indexed directly by page number, so only the slots of the current module hold buttons.
    /// </summary>
    Button[] pageButtons;

    private void Awake() {
        // Cached here so that Update can use the components from the first frame.
        progressPanelRT = progressPanel.GetComponent<RectTransform>();
        progressPanelGLG = progressPanel.GetComponent<GridLayoutGroup>();
    }

    // Use this for initialization
    void Start () {
        AddOnClickToAllImages();
        videosButton.gameObject.SetActive(UserDataSaver.instance.choosenUser.patient.ShowVideoButton);
        TP.InitalizeScene("LERN", true, TextParser.TTSButtonKind.Visible);
        if (pageImagePanel != null)
            foreach (GameObject gO in pageImagePanel)
                Resize5ImagePanel(gO);

        //-1 is for the text speech information page  
        currentPage = TP.IsTTSAvailable ? -1 : -2;
        // Setting the time just before the first navigation makes the WriteAnalytics call inside
        // OnNextPageClicked measure 0 seconds, so it sends nothing.
        pageOpenTime = System.DateTime.Now;
        // OnNextPageClicked adds one before showing, so a start value of -1 opens page 0 and -2
        // opens the speech information page (-1).
        OnNextPageClicked();
    }

    public void OnEndButtonClicked()
    {
        WriteAnalytics(exitPage: true);
        SceneFader.instance.LoadSceneBefore(endButton, stopTTS:true);
    }

    public void OnNextPageClicked()
    {        
        WriteAnalytics(exitPage: false);
        // The index may go past the last page; ShowCurrentPage handles that case by ending the
        // scene.
        currentPage++;
        ShowCurrentPage();
    }

    
    public void OnPrevPageClicked()
    {
        WriteAnalytics(exitPage: false);
        // Exercise pages jump back to fixed pages instead of the previous one: 9 and 11 go to page
        // 2, 12 and 32 to page 1, 23 to page 13, and 29 and 31 to page 25.
        switch (currentPage)
        {            
            case 9: //Reihenfolge alter 
            case 11: //< Reihenfolge
                currentPage = pageNums[0, 0];
                break;
            case 12: //Bären aufgabe 
            case 32: //Mann im Raum
                currentPage = pageNums[0, 0] - 1;
                break;
            case 23:
                currentPage = pageNums[1, 0];
                break;
            case 29: //Bild 5 < Erkennung Uhrzeit
            case 31://Bild 5 < Bild 20
                currentPage = 25;
                break;
            default:
                currentPage--;
                break;
        }
        ShowCurrentPage();
    }
        
    private void ShowCurrentPage() {
        // Moving past the last page ends the scene instead of clamping the index.
        if(currentPage >= pages.Length)
        {
            OnEndButtonClicked();
            return;
        }            
        // The lower bound of -1 keeps the speech information page reachable but nothing below it.
        currentPage = Mathf.Clamp(currentPage, -1 , pages.Length - 1);
        prevPageButton.SetActive((currentPage > 0));
        nextPageButton.SetActive((currentPage < pages.Length - 1));               
        // The label is reset every time because page 32 overwrites it. Passing true also finds the
        // text while it is inactive.
        nextPageButton.GetComponentInChildren<TMPro.TMP_Text>(true).text = TP.GetValue("NextPage Button Text");

        //make only the current page active
        for (int i = 0; i < pages.Length; i++) {
            pages[i].SetActive((i == currentPage));
        }
        //the speech info page
        pageSpeechInfo.SetActive(currentPage == -1);
        // Speaking starts only for real pages, and clearing first drops any text still queued from
        // the page before.
        if (currentPage >= 0)
        {            
            TP.ClearSpeakList();
            TP.SpeakTextOfAllChilds(pages[currentPage]);
        }
        // Shows the progress panel from page 2 onward.
        progressPanel.SetActive(currentPage > pageNums[0,0] - 1);

        switch (currentPage) {
            case 1: //intro page
                nextPageButton.SetActive(false);
                break;
            case 2: //first page of the STEPS module
                // Entering the first page of either module stores the start time, saves the user
                // and rebuilds the progress buttons for that module.
                UserDataSaver.instance.choosenUser.patient.LastLERNStartup = System.DateTime.Now;
                UserDataSaver.instance.SaveChoosenUser();
                BuildPageButtonsPanel(0);
                break;
            // The coroutine waits 30 s and stops by itself once page 5 is no longer active.
            case 5:
                StopCoroutine(AnimateHandsOnPage05());
                StartCoroutine(AnimateHandsOnPage05());
                break;
            case 9:
            case 11: //Reihenfolge aufgaben
            case 23:
            case 29: 
            case 31:        
                // Each exercise page starts with no answers marked, and the next button stays
                // hidden until the last answer is correct.
                UncheckAllPageAnswerButtons();
                FillPageAnswerButtons();
                nextPageButton.SetActive(false);
                break;
            case 13://first page of the SPECTACLES module
                UserDataSaver.instance.choosenUser.patient.LastLERNStartup = System.DateTime.Now;
                UserDataSaver.instance.SaveChoosenUser();
                BuildPageButtonsPanel(1);
                break;
            case 32:
                // Page 32 turns the next button back on with an end label. If it is the last page,
                // clicking it moves currentPage past pages.Length and ShowCurrentPage ends the
                // scene.
                nextPageButton.SetActive(true);
                nextPageButton.GetComponentInChildren<TMPro.TMP_Text>().text = TP.GetValue("Page 32 Ende");
                break;
        }
        // Marks the page as visited by making its progress button clickable.
        MakePageBtnActive();
    }

    public void OnModuleChoiceButtonClicked() {
        WriteAnalytics(exitPage: false);
        // The name of the selected button picks the module; any button other than "Steps Button"
        // opens the second module.
        if (EventSystem.current.currentSelectedGameObject.name == "Steps Button")
            currentPage = pageNums[0, 0];
        else
            currentPage = pageNums[1, 0];
        // Offsets the increment in OnNextPageClicked: Steps sets 2, this makes it 1, and page 2 is
        // shown.
        currentPage--;
        OnNextPageClicked();
    }

    /// <summary>
    /// Waits 30 s. Then, while page 5 is active, it takes each animator in turn: it shows it, plays
    /// the clip for the current locale, checks every 0.1 s until one full pass ends (normalizedTime
    /// reaches 1), hides it and pauses 1 s.
    /// </summary>
    IEnumerator AnimateHandsOnPage05() {
        //no animators or no writing hand animation for curr lang available
        if (page05HandAnimators == null || page05HandAnimators.Length == 0 || !handWritingAnimation.IsInBounds(TP.SceneLocaleIdx))
            yield break;

        yield return new WaitForSeconds(30f);
        while (pages[5].activeInHierarchy) {
            foreach (Animator anim in page05HandAnimators)
            {
                anim.gameObject.SetActive(true);
                anim.Play(handWritingAnimation[TP.SceneLocaleIdx]);
                while (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
                    yield return new WaitForSeconds(0.1f);
                anim.gameObject.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                if (!pages[5].activeInHierarchy) //check for abort
                    yield break;
            }
        }
    }

    /// <summary>
    /// Any page other than 9, 11, 23 and 29 falls through to the page 31 array.
    /// </summary>
    void UncheckAllPageAnswerButtons() {
        if (currentPage == 9)
            answerButtonsChecked = new bool[page09AnswerButtons.Length];
        else if (currentPage == 11)
            answerButtonsChecked = new bool[page11AnswerButtons.Length];
        else if (currentPage == 23)
            answerButtonsChecked = new bool[page23AnswerButtons.Length];
        else if (currentPage == 29)
            answerButtonsChecked = new bool[page29AnswerImages.Length];
        else
            answerButtonsChecked = new bool[page31AnswerImages.Length];
        for (int i = 0; i < answerButtonsChecked.Length; i++)
        {
            answerButtonsChecked[i] = false;
        }
    }

    /// <summary>
    /// Shows the "Page Button Mark" and "BGImage" children only for answers already marked; on
    /// pages 29 and 31 this reveals each matched target image.
    /// </summary>
    void FillPageAnswerButtons() {
        GameObject[] buttons;
        if (currentPage == 9)
            buttons = page09AnswerButtons;
        else if (currentPage == 11)
            buttons = page11AnswerButtons;
        else if (currentPage == 23)
            buttons = page23AnswerButtons;
        else if (currentPage == 29)
            buttons = page29AnswerImages;
        else
            buttons = page31AnswerImages;
        //--------answers with answer number in text marker--------
        for (int i = 0; i < buttons.Length; i++)
        {
            foreach (Transform t in buttons[i].transform)
            {
                if (t.gameObject.name == "Page Button Mark" || t.gameObject.name == "BGImage")
                    t.gameObject.SetActive(answerButtonsChecked[i]);
            }
        }
    }

    /// <summary>
    /// Has two modes. Image pages (29, 31) match sprites against the first open slot; the other
    /// exercise pages need their buttons clicked in array order.
    /// </summary>
    public void OnPageAnswerButtonClicked() {
        GameObject btn = EventSystem.current.currentSelectedGameObject;
        GameObject[] buttons;
        if (currentPage == 9)
            buttons = page09AnswerButtons;
        else if (currentPage == 11)
            buttons = page11AnswerButtons;
        else if (currentPage == 23)
            buttons = page23AnswerButtons;
        else if (currentPage == 29)
            buttons = page29AnswerImages;
        else
            buttons = page31AnswerImages;

        // The clicked sprite's name is compared with the BGImage sprite of the first slot not yet
        // marked. For example, with slots 0 and 1 marked, a sprite equal to slot 2's target marks
        // slot 2, and any other sprite clears all slots. Marking slot 4, the fifth, brings back
        // the next button.
        if (currentPage == 29 || currentPage == 31) {
            string myImageName = btn.GetComponent<Image>().sprite.name;
            string imageName = string.Empty;
            // Stays -1, with an empty imageName, when every slot is already marked.
            int checkPosition = -1;
            for (int i = 0; i < buttons.Length; i++) {
                if (!answerButtonsChecked[i]) {
                    imageName = buttons[i].transform.Find("BGImage").GetComponent<Image>().sprite.name;
                    checkPosition = i;
                    break;                    
                }
            }
            
            if (myImageName == imageName) {
                answerButtonsChecked[checkPosition] = true;
                if (checkPosition == 4)
                    nextPageButton.SetActive(true);
            } else {
                UncheckAllPageAnswerButtons();
            }
            EventSystem.current.SetSelectedGameObject(null);
        } else            
            for (int i = 0; i < buttons.Length; i++) {
                if (buttons[i] == btn) {
                    // Button i counts only if button i-1 is already marked, and a wrong order
                    // clears every mark. The exercise is solved by the fifth button on page 9, the
                    // third on page 11 and the seventh on page 23.
                    if (i == 0 || answerButtonsChecked[i - 1]) {
                        answerButtonsChecked[i] = true;
                        if ((currentPage == 9 && i == 4) ||
                            (currentPage == 11 && i == 2) || 
                            (currentPage == 23 && i == 6))
                            nextPageButton.SetActive(true);
                    } else {
                        UncheckAllPageAnswerButtons();
                    }
                }
            }
        // Redraws the marks after each click, whether the answer was right or wrong.
        FillPageAnswerButtons();
    }

    // Update is called once per frame
    void Update() {
        // The plus key refreshes the current page and runs its page setup again.
        if (Input.GetKeyDown(KeyCode.Plus)|| Input.GetKeyDown(KeyCode.KeypadPlus)) {
            //dont speak the text on the new page coming up
            TP.ClearSpeakList();
            ShowCurrentPage();
        }

        Vector2 newProgressPanelSize = progressPanelRT.GetSize();
        if (progressPanelSize != newProgressPanelSize) {
            progressPanelSize = newProgressPanelSize;
            Debug.Log(string.Format("progressPanel new width: {0}; childCount: {1}", progressPanelSize.x, progressPanelRT.childCount));
            // Cell side is panel width divided by button count, minus the spacing, and no larger
            // than the panel height. For example, width 1100 with 11 buttons and spacing 10 gives
            // 90; a panel 60 high caps it at 60.
            float height = progressPanelSize.x / progressPanelRT.childCount - progressPanelGLG.spacing.x;
            height = Mathf.Min(height, progressPanelSize.y);
            progressPanelGLG.cellSize = new Vector2(height, height);
        }
    }

    void BuildPageButtonsPanel(int partIdx)
    {
        // Destroy takes effect only at the end of the frame, so DetachChildren removes the old
        // buttons from the hierarchy at once. This keeps childCount right for the sizing in
        // Update.
        foreach (RectTransform child in progressPanel.transform)
            GameObject.Destroy(child.gameObject);

        progressPanel.transform.DetachChildren();
        // Sized to pages.Length so page numbers index it directly; for module 0 only slots 2–12
        // are filled.
        pageButtons = new Button[pages.Length];

        for (int i = pageNums[partIdx, 0]; i <= pageNums[partIdx, 1]; i++) {
            GameObject pageBtnGo = new GameObject("Page Button " + i);
            RectTransform rt = pageBtnGo.AddComponent<RectTransform>();
            rt.SetParent(progressPanel.transform, false);
            Image img = pageBtnGo.AddComponent<Image>();
            img.sprite = progressPanel.GetComponent<Image>().sprite;
            img.color = new Color(1f, 1f, 1f, 1f);
            Button pageBtn = pageBtnGo.AddComponent<Button>();
            pageButtons[i] = pageBtn;
            // Buttons start disabled, and MakePageBtnActive enables each one when its page is
            // shown, so only visited pages can be jumped to.
            pageBtn.interactable = false;
            var cb = pageBtn.colors;
            cb.normalColor = ColorCalc.SetAlpha(HABranding.mainColor, 160f/255f);
            cb.highlightedColor = HABranding.mainColor;
            cb.disabledColor = new Color(1f, 1f, 1f, 160f/255f);
            pageBtn.colors = cb;
            //------------
            int pageNo = i; //this is needed to get the right page no for the lambda expression
            pageBtn.onClick.AddListener(() => OnPageBtnClicked(pageNo));
        }
        Debug.Log("progressPanel Update forced");
        // Forces Update to resize the cells for the new button count.
        progressPanelSize = Vector2.zero;
    }

    private void OnPageBtnClicked(int pageNo)
    {
        WriteAnalytics(exitPage: false);
        // One less than the target, because OnNextPageClicked adds one.
        currentPage = pageNo - 1;
        OnNextPageClicked();
    }

    void MakePageBtnActive()
    {
        // Still null until the first page of a module has been shown.
        if (pageButtons == null)
            return;

        Button btn = pageButtons[currentPage];
        // Pages outside the current module have no button, so nothing is enabled for them.
        if (btn == null)
            return;

        btn.interactable = true;
    }

    public void OnTVButtonPointerEnter(BaseEventData data) {
        tvButtonImage.color = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
    }

    public void OnTVButtonPointerExit(BaseEventData data) {
        tvButtonImage.color = Color.white; 
    }

    public void OnTVButtonPointerDown(BaseEventData data) {
        tvButtonImage.color = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1);
    }

    void Resize5ImagePanel(GameObject panel) {
        if (panel == null)
            return;

        Image[] imgs = panel.GetComponentsInChildren<Image>();
        RectTransform rt = panel.GetComponent<RectTransform>();
        if (rt == null)
            return;

        GridLayoutGroup glg = panel.GetComponent<GridLayoutGroup>();
        if (glg == null)
            return;

        float size = 100f;
        // A panel with exactly 5 or 10 images gets five square cells per row. For example, width
        // 1040 and spacing 10 gives (1040 - 40) / 5 = 200; any other count gets 100.
        if (imgs.Length == 5 || imgs.Length == 10)
            size = ((rt.rect.width - 4f * glg.spacing.x) / 5f);
        glg.cellSize = new Vector2(size, size);
    }

    void AddOnClickToAllImages() {
        //find all child UI.Images
        foreach (Image img in contentPanel.GetComponentsInChildren<Image>(true)) {
            // Only images under contentPanel (inactive ones included) whose sprite name contains
            // "tryout_images_" and that are not buttons get a click trigger.
            if (img.sprite == null || img.sprite.name.IndexOf("tryout_images_") == -1 || img.gameObject.GetComponent<Button>() != null)
                continue;

            EventTrigger trigger = img.gameObject.AddComponent<EventTrigger>();
            trigger.triggers.Clear();

            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerClick;
            // Captures the sprite as it was at setup, so each trigger opens the image it was added
            // to.
            Sprite localSprite = img.sprite;
            entry.callback.AddListener((unused) => { OnImagePointerClick(localSprite); });

            trigger.triggers.Add(entry);
        }
    }

    public void OnImagePointerClick(Sprite sprite) {
        // While the magnified view is open, a click on any image closes it instead of opening
        // another.
        if (magnifyedImageBtn.activeInHierarchy) {
            OnMagnifyedImageButtonClicked();
            return;
        }
        if (sprite == null)
            return;

        magnifyedImage.sprite = sprite;
        magnifyedImageBtn.SetActive(true);
        magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(1f, 0.5f, ignoreTimeScale: true, this, 0f);
    }

    /// <summary>
    /// Hides the magnified image; it is also reached from OnImagePointerClick.
    /// </summary>
    public void OnMagnifyedImageButtonClicked() {
        magnifyedImageBtn.gameObject.GetComponent<CanvasGroup>().CrossFadeAlpha(0f, 0.5f, ignoreTimeScale: true, this);
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        magnifyedImageBtn.SetActive(false);
    }

    void WriteAnalytics(bool exitPage)
    {
        // A year of 2000 or earlier counts as "not set" (DateTime's default is year 1). The time
        // is rounded to whole seconds: 12.6 s gives 13. Under 0.5 s gives 0, and then nothing is
        // sent and the timer is not reset.
        int timeOnPage = pageOpenTime.Year <= 2000 ? 0 : Mathf.RoundToInt((float)System.DateTime.Now.Subtract(pageOpenTime).TotalSeconds);        
        if (timeOnPage > 0)
        {
            // The event is sent only when online, but the timer below resets either way.
            if (GlobalConst.IsInternetAvailable)
            {
                // Uses years only: a yearOfBirth 50 years before the current year gives age 50 and
                // age_div10 5, whatever the birthday.
                int age = System.DateTime.Now.Year - UserDataSaver.instance.choosenUser.patient.yearOfBirth;
                string eventName = "LERNpageView";
                var analyticsDict = new Dictionary<string, object>();
                analyticsDict.Add("language", UserDataSaver.instance.choosenUser.patient.speech);
                analyticsDict.Add("gender", UserDataSaver.instance.choosenUser.patient.gender.ToString());
                analyticsDict.Add("therapyReason", UserDataSaver.instance.choosenUser.patient.therapyReason.ToString());
                analyticsDict.Add("age", age);
                analyticsDict.Add("age_div10", age / 10);
                analyticsDict.Add("page", currentPage);
                analyticsDict.Add("timeOnPage", timeOnPage);
                analyticsDict.Add("exitPage", exitPage);
                Analytics.CustomEvent(eventName, analyticsDict);
            }
            this.pageOpenTime = System.DateTime.Now;
        }
    }

    public void OnVideosBtnClicked() {
        Debug.Log("OnVideosBtnClicked");
        SceneFader.instance.LoadScene("OpenVideosScene");
    }
}
