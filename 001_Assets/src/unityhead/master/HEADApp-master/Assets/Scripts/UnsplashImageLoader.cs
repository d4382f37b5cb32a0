/*
 * Runs a pause screen that shows downloaded photos from a chosen category as a slideshow. Start
 * reads the category keys and display names from the translation module, picks the patient's saved
 * category and begins the first download. ShowPauseImages starts three coroutines:
 * LoadImageFromUnsplash, which waits for each download, swaps it into one of two alternating
 * RawImages with a random zoom animation and starts the next download; ShowPauseInfo, which shows
 * the pause text; and EndPauseByTime, which enforces the deadline. downloadedTex and downloadError
 * are the handoff between the download coroutines and the slideshow loop. HidePauseImages stops
 * the coroutines, hides the end button and runs the close callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.EventSystems;
using ObdaRo;

public class UnsplashImageLoader : MonoBehaviour {
    [SerializeField] private RawImage[] unsplashImages;
    [SerializeField] private CanvasGroup pauseTextCanvasGroup;
    [SerializeField] private Animator pauseFade;
    [SerializeField] private TMP_Text endPauseText;
    [SerializeField] private TMP_Text errorText;
    [SerializeField] private GameObject pauseTextPanel;
    [SerializeField] private GameObject setupPausePanel;
    [SerializeField] private GameObject errorTextPanel;
    [SerializeField] private Button endPauseButton;
    [SerializeField] private EventSystem currentEvtSystem;

    private GameObject setupCategoryButtonPrefab;

    private TextParser TP => TextParser.Instance;

    Animator[] imgAnim;
    RectTransform[] imgRT;
    /// <summary>
    /// Holds the last animation played on each image, so the same one is not picked twice in a row
    /// for that image.
    /// </summary>
    string[] lastAnimName;
    /// <summary>
    /// Points to the image that receives the next texture. It toggles between 0 and 1, so the
    /// slideshow uses only the first two images.
    /// </summary>
    int currentImgNo;
    float animSpeed = 0.2f;

    int currentCategoryIndex = 0;

    const float imgDuration = 10f; // image display time in seconds

    string[] magAnimNames = {
        "MagnifyLeftBottom", "MagnifyLeftTop", "MagnifyRightBottom", "MagnifyRightTop", "MagnifyCenterCenter",
        "MagnifyLeftBottomNeg", "MagnifyLeftTopNeg", "MagnifyRightBottomNeg", "MagnifyRightTopNeg", "MagnifyCenterCenterNeg"
    };

    /// <summary>
    /// the list of categories in the client's language
    /// </summary>
    List<string> unsplashCategoryList;
    /// <summary>
    /// the list of categories that are shown to the user - can be in the client's language or english
    /// </summary>
    List<string> unsplashCategoryNameList;

    /// <summary>
    /// Set to null while a download is pending. On success it holds the new texture; on failure
    /// downloadError is set instead.
    /// </summary>
    Texture2D downloadedTex;
    string downloadError;

    Action onCloseAction;

    /// <summary>
    /// ShowPauseImages backdates this by imgDuration, so the first image appears without waiting.
    /// </summary>
    private DateTime lastImageShownAt;
    /// <summary>
    /// Counts slideshow passes, starting at 1. Every third pass shows the short pause info again.
    /// </summary>
    private int imgCount;

    void Awake() {
        var SetupCategoryResourcePath = "Prefabs/Main/SetupCategoryButton";
        setupCategoryButtonPrefab = Resources.Load(SetupCategoryResourcePath) as GameObject;
        if (setupCategoryButtonPrefab == null) {
            Debug.LogError("SetupCategoryButton resource not found");
        }

        var layoutGroup = setupPausePanel.GetComponent<VerticalLayoutGroup>();
        layoutGroup.spacing = 3f;
        layoutGroup.padding = new RectOffset(left: 0, right: 3, top: 0, bottom: 3);

    }

    void Start() {
        Debug.Log("UnsplashImageLoader.Start() start");

        if (TP == null) {
            return;
        }

        imgAnim = new Animator[unsplashImages.Length];
        imgRT = new RectTransform[unsplashImages.Length];
        lastAnimName = new string[unsplashImages.Length];

        for (int i = 0; i < unsplashImages.Length; i++) {
            unsplashImages[i].color = Color.white;
            imgAnim[i] = unsplashImages[i].gameObject.GetComponent<Animator>();
            imgRT[i] = unsplashImages[i].gameObject.GetComponent<RectTransform>();
            // Each image starts almost invisible and is faded up when it receives a texture.
            unsplashImages[i].canvasRenderer.SetAlpha(0.01f);
            lastAnimName[i] = "";
        }

        unsplashCategoryList = TP.GetValueListSplitModule(TextParser.GLOBAL_SCENE_NAME, "UnsplashCategoryNames", ';');
        unsplashCategoryNameList = TP.GetValueListSplitModule(TextParser.GLOBAL_SCENE_NAME, "PauseCategoryNames", ';');

        // Missing or mismatched lists are trimmed to the shorter one so indexes line up. For
        // example, 5 keys and 4 names keep the first 4 of each.
        if ((unsplashCategoryList == null) || (unsplashCategoryNameList == null) || (unsplashCategoryList.Count != unsplashCategoryNameList.Count)) {
            Debug.LogError("UnsplashCategoryNames and PauseCategoryNames don't match in translation");
            unsplashCategoryList = unsplashCategoryList ?? new List<string>();
            unsplashCategoryNameList = unsplashCategoryNameList ?? new List<string>();
            if (unsplashCategoryList.Count > unsplashCategoryNameList.Count) {
                unsplashCategoryList.RemoveRange(unsplashCategoryNameList.Count, unsplashCategoryList.Count - unsplashCategoryNameList.Count);
            } else {
                unsplashCategoryNameList.RemoveRange(unsplashCategoryList.Count, unsplashCategoryNameList.Count - unsplashCategoryList.Count);
            }
        }

        endPauseText.text = TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "EndPauseText");

        currentCategoryIndex = 0;
        if ((UserDataSaver.instance != null) && (UserDataSaver.instance.choosenUser != null) && (UserDataSaver.instance.choosenUser.patient != null)) {
            currentCategoryIndex = UserDataSaver.instance.choosenUser.patient.pauseCategoryIndex;
        }
        // An out-of-range saved index falls back to the first category.
        if ((currentCategoryIndex < 0) || (currentCategoryIndex >= unsplashCategoryList.Count)) {
            currentCategoryIndex = 0;
        }
        Debug.Log("starting img load at void Start ()"); ;
        // The first download starts right away, so an image may be ready before the pause is
        // shown.
        StartCoroutine(coDownloadImage());

        SetupCategoryButtons();

        // Hiding at start deactivates the end pause button, which the slideshow loop checks to
        // decide when to stop.
        HidePauseImages();
        Debug.Log("UnsplashImageLoader.Start() end");

    }

    IEnumerator coDownloadImage() {
        // Clearing both fields marks a download as pending for the slideshow loop.
        downloadedTex = null;
        downloadError = null;
        if (UserDataSaver.instance == null) {
            yield break;
        }
        // getImgURL receives the category key, the chosen user, this behaviour and
        // innerDownloadImage, which fetches the URL it is given.
        yield return PauseImgHelper.getImgURL(unsplashCategoryList[currentCategoryIndex], UserDataSaver.instance.choosenUser,this, innerDownloadImage);
    }

    IEnumerator innerDownloadImage(string url) {
        using (WWW www = new WWW(url)) {
            DateTime startTime = DateTime.Now;
            Debug.Log($"img load started {startTime}");
            yield return www;
            Debug.Log($"img load ended after {DateTime.Now.Subtract(startTime).TotalSeconds} sec");
            if (string.IsNullOrEmpty(www.error)) {
                // Copies the result into a new ARGB32 texture without mipmaps, at the downloaded
                // size.
                downloadedTex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.ARGB32, false);
                www.LoadImageIntoTexture(downloadedTex);
                downloadError = null;
            } else {
                downloadError = www.error;
            }
        }
    }

    public void ShowPauseImages(DateTime latestEndPauseTime, Action onHideAction = null) {
        endPauseButton.gameObject.SetActive(true);
        SetFocusToEndPauseButton();
        imgCount = 1;
        var now = DateTime.Now;
        lastImageShownAt = now.AddSeconds(-1 * imgDuration);
        // The coroutines are started by name because StopCoroutine(string) only stops coroutines
        // started that way. Stopping first keeps a repeated call from running two loops.
        StopCoroutine("LoadImageFromUnsplash");
        StartCoroutine("LoadImageFromUnsplash");
        StopCoroutine("ShowPauseInfo");
        StartCoroutine("ShowPauseInfo", true);
        onCloseAction = onHideAction;
        StartCoroutine("EndPauseByTime", latestEndPauseTime);

    }

    void SetFocusToEndPauseButton() {
        if (endPauseButton.gameObject.activeInHierarchy) {
            // The end pause button is selected in the event system only while it is active in the
            // hierarchy.
            currentEvtSystem.SetSelectedGameObject(endPauseButton.gameObject, new BaseEventData(currentEvtSystem));
        }
    }

    public void HidePauseImages() {
        Debug.Log("UnsplashImageLoader.HidePauseImages() start");
        StopCoroutine("ShowPauseInfo");
        StopCoroutine("LoadImageFromUnsplash");
        Debug.Log("StopCoroutine(LoadImageFromUnsplash()) called at" + DateTime.Now.ToString());
        StopCoroutine("EndPauseByTime");
        endPauseButton.gameObject.SetActive(false);
        // The close callback runs at most once, because it is cleared right after.
        if (onCloseAction != null) {
            onCloseAction();
        }
        onCloseAction = null;

        Debug.Log("UnsplashImageLoader.HidePauseImages() end");
    }

    void SetupCategoryButtons() {

        // Old buttons are destroyed before rebuilding. Destroy only takes effect at the end of the
        // frame.
        foreach (Transform t in setupPausePanel.transform) {
            Destroy(t.gameObject);
        }

        for (int i = 0; i < unsplashCategoryNameList.Count; i++) {
            Button setupCategoryButton = Instantiate(setupCategoryButtonPrefab, setupPausePanel.transform).GetComponent<Button>();
            setupCategoryButton.enabled = true;
            TMP_Text setupCategoryButtonText = setupCategoryButton.GetComponentInChildren<TMP_Text>();
            setupCategoryButtonText.enabled = true;
            setupCategoryButton.GetComponentInChildren<Image>().enabled = true;
            setupCategoryButtonText.text = unsplashCategoryNameList[i];
            if (i == currentCategoryIndex) {
                // The button of the current category is tinted to show the selection.
                setupCategoryButton.gameObject.GetComponent<Image>().color = ColorCalc.SetSaturation(GlobalConst.HACOLOR_GOLD, 0.25f);
            }
            // Each listener captures its own copy of the index, not the shared loop variable.
            int btnIdx = i;
            setupCategoryButton.onClick.AddListener(delegate { OnSetupCategoryButtonClicked(btnIdx); });
        }

        setupPausePanel.SetActive(false);
        SetFocusToEndPauseButton();
    }

    IEnumerator LoadImageFromUnsplash() {

        while (true) {
            Debug.Log("LoadImageFromUnsplash started at " + DateTime.Now.ToString());

            // The loop ends once the end pause button is inactive, which happens after
            // HidePauseImages.
            if (!endPauseButton.gameObject.activeInHierarchy) {
                yield break;
            }

            // Polls every 0.1 s of real time until a texture arrives or an error is reported.
            while (!downloadedTex) {
                if (downloadError != null) {
                    break;
                }
                yield return new WaitForSecondsRealtime(0.1f);
            }

            // The post-increment starts at 1, so passes 3, 6, 9 and so on show the short info.
            if(imgCount++ %3==0){
                StartCoroutine("ShowPauseInfo", false);
            }

            // On error, a message is shown and the swap is skipped. The loop still waits 2 s and
            // tries a new download.
            if (!string.IsNullOrEmpty(downloadError)) {
                Debug.Log(downloadError);
                errorTextPanel.SetActive(true);
                errorText.text = string.Format(TP.GetValueModule(TextParser.GLOBAL_SCENE_NAME, "InternetConnectionError"), downloadError);

            } else {
                errorTextPanel.SetActive(false);

                // Waits out the rest of imgDuration since the last image; for example, 3 s after
                // the previous image it waits 7 s more.
                var secondsSinceLastImage = Convert.ToSingle(DateTime.Now.Subtract(lastImageShownAt).TotalSeconds);
                var secondsToNextImage = imgDuration - secondsSinceLastImage;
                if (secondsToNextImage > 0f) {
                    yield return new WaitForSecondsRealtime(secondsToNextImage);
                }
                lastImageShownAt = DateTime.Now;

                // Destroy previous texture from the heap
                var oldTexture = unsplashImages[currentImgNo].texture;
                unsplashImages[currentImgNo].texture = downloadedTex;
                if (oldTexture != null) {
                    DestroyImmediate(oldTexture, true);
                }
                // Waits for unused assets to be unloaded before the new image fades in.
                yield return Resources.UnloadUnusedAssets();

                unsplashImages[currentImgNo].CrossFadeAlpha(1f, .5f, true);

                // playing the animation
                string animName;
                // Re-rolls until the animation differs from this image's previous one.
                do {
                    animName = magAnimNames[UnityEngine.Random.Range(0, magAnimNames.Length)];
                } while (lastAnimName[currentImgNo] == animName);
                lastAnimName[currentImgNo] = animName;
                imgAnim[currentImgNo].speed = animSpeed;
                Debug.Log("anim.play: " + animName);
                imgAnim[currentImgNo].Play(animName);

                // togling current image
                currentImgNo = (currentImgNo == 0) ? 1 : 0;
                // After the toggle, the image that was showing fades out while the new one stays.
                // The next texture goes into the faded image.
                unsplashImages[currentImgNo].CrossFadeAlpha(0.01f, .5f, true);
            }

            const float showImageTime = 2f; // one image is fully shown without the info over it
            yield return new WaitForSecondsRealtime(showImageTime);
            Debug.Log("starting img load at LoadImageFromUnsplash ()");
            // The next download starts only after the new image has been on screen for 2 s. The
            // following pass waits for it and for the rest of imgDuration.
            yield return coDownloadImage();

        }
    }

    IEnumerator ShowPauseInfo(bool firstTime) {
        Debug.Log("start of ShowPauseInfo()");
        RectTransform r = pauseTextPanel.GetComponent<RectTransform>();
        // The first showing uses a large panel with a slow fade for 6 s. Later showings wait 5 s,
        // then use a small panel for 2 s.
        if (firstTime) {
            r.sizeDelta = new Vector2(600f, 266f);
            pauseFade.speed = (0.333f);
        } else {
            r.sizeDelta = new Vector2(320f, 140f);
            pauseFade.speed = 1f;
            yield return new WaitForSecondsRealtime(5f);
        }

        pauseTextCanvasGroup.gameObject.SetActive(true);
        pauseFade.Play("PauseFadeInOut");
        if (firstTime) {
            yield return new WaitForSecondsRealtime(6f);
        } else {
            yield return new WaitForSecondsRealtime(2f);
        }
        pauseTextCanvasGroup.gameObject.SetActive(false);
        Debug.Log("end of ShowPauseInfo()");
    }

    public void OnEndPauseButtonClicked() {
        HidePauseImages();
    }

    public void OnSetupPauseButtonClicked() {
        setupPausePanel.SetActive(!setupPausePanel.activeInHierarchy);
        SetFocusToEndPauseButton();
    }

    void OnSetupCategoryButtonClicked(int btnIdx) {
        Debug.Log("OnSetupCategoryButtonClicked");
        currentCategoryIndex = btnIdx;

        if ((currentCategoryIndex < 0) || (currentCategoryIndex >= unsplashCategoryList.Count)) {
            currentCategoryIndex = 0;
        }

        // The choice is stored on the patient and the chosen user is saved, so Start restores it
        // next time.
        UserDataSaver.instance.choosenUser.patient.SetPauseCategoryIndex(currentCategoryIndex);
        UserDataSaver.instance.SaveChoosenUser(false, null, null, null, true);
        Debug.Log("starting img load at category change"); ;
        // A fresh download replaces the handoff fields, and the running loop picks it up on its
        // next wait.
        StartCoroutine(coDownloadImage());
        // Rebuilding the buttons moves the highlight to the new category.
        SetupCategoryButtons();
    }

    IEnumerator EndPauseByTime(DateTime pauseEndTime) {
        // Yields one frame, then checks the deadline once per scaled second, so the pause can end
        // up to about a second late.
        yield return null;

        while (pauseEndTime> DateTime.Now) {
            yield return new WaitForSeconds(1f); ;
        }
        HidePauseImages();
    }
}
