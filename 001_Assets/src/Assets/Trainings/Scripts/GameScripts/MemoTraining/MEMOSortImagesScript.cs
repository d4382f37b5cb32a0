/*
 * Runs an image-sorting exercise: the photos of the current image container are shuffled into a
 * horizontal scroll strip, and the player reorders them by dragging or with move-left/move-right
 * buttons before pressing continue to have the order checked. ShowCurrentDataset builds the strip
 * once per trial: transparent spacer frames at both ends, one frame per image, and a thin drop
 * panel after every frame except the last. Reordering never moves frames; ReorderImageList
 * rearranges the paired image and sequence-number lists, and BringImagesToScreen reloads each
 * frame's picture in the new order. ResizeImages scales frames by their distance from the
 * scrollbar position. The continue button alternates between evaluating the current order and
 * either leaving the scene or starting a retry.
 */
using System.Collections;
using System.Collections.Generic;
using HAExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MEMOSortImagesScript : MEMOAllTrainingScript {
    public GameObject magnifyPanel;
    public GameObject sortImageButtonPrefab;
    public TextMeshProUGUI continueButtonText;
    public RectTransform imageButtonListRT;
    public Image magnifiedImage;
    public RectTransform scrollWindowPanelRT;
    public Scrollbar buttonListScrollbar;
    public Button moveLeftButton;
    public Button magnifyButton;
    public Button moveRightButton;
    /// <summary>
    /// Number of evaluations so far; it is reset only in fillImageDataList, so it counts across
    /// retries.
    /// </summary>
    int trialCount;
    /// <summary>
    /// Blocks the continue, move and magnify handlers while the strip is being rebuilt.
    /// </summary>
    bool dontClick;
    /// <summary>
    /// True after the order has been evaluated; every frame click and drag handler returns at once
    /// while it is set.
    /// </summary>
    bool finished;
    /// <summary>
    /// Images in the order currently shown, so imgDataList[i] is displayed in frame i + 1.
    /// </summary>
    List<MEMODataStructures.MEMOImageData> imgDataList;
    /// <summary>
    /// ImageSequence of each entry of imgDataList, kept at the same positions as that list.
    /// </summary>
    List<int> imgDataListIndex;
    /// <summary>
    /// Sequence numbers in the container's original order, taken before shuffling; the answer key.
    /// </summary>
    List<int> correctDataListIndex;
    string finishedText;
    /// <summary>
    /// Entries 0 and Count - 1 of the frame lists are the spacer frames.
    /// </summary>
    List<RectTransform> frameImageRTs;
    /// <summary>
    /// Holds null for both spacers so it lines up with frameImageRTs, whereas contentImages has no
    /// spacer entries and contentImages[i] belongs to frame i + 1.
    /// </summary>
    List<RectTransform> contentImageRTs;
    /// <summary>
    /// Drop panel j sits between frame j and frame j + 1, which makes j the insertion index in
    /// imgDataList.
    /// </summary>
    List<RectTransform> dropPanelRTs;
    List<Image> frameImages;
    List<Image> contentImages;
    List<Image> dropPanels;
    /// <summary>
    /// Position and sibling index the dragged frame returns to when the drag ends.
    /// </summary>
    Vector3 dragStartPosition;
    float lastMousePosX;
    int dragStartSibIdx;
    bool dragInProgress;
    /// <summary>
    /// Width of each drop panel, also subtracted from the spacer widths in ResizeImages.
    /// </summary>
    float dropPanelWidth = 10f;
    Coroutine scrollImagesCR;
    RectTransform frameToDragRT;
    /// <summary>
    /// Drop panel nearest the dragged frame as of the last Drag event; EndDrag uses it as the
    /// insertion index.
    /// </summary>
    int nearestDropPanelIdx;
    Image markedFrameImage;
    RectTransform markedFrameImageRT;
    HorizontalLayoutGroup imagesHLG;
    ContentSizeFitter imagesCZF;
    int errorCount;

    // Start is called before the first frame update
    void Start() {
        // The loading panel stays up until the last image download finishes or fails.
        SceneFader.instance.ShowLoadingPanel(0f);

        continueButton.gameObject.SetActive(false);
        base.Start();

        finishedText = TP.GetValueModuleGlobal("Finished Button", -1);

        SceneFader.instance.ReplaceSceneToReturn("MEMOStartTraining");
        // The lists must be filled before StartTraining, because ShowCurrentDataset builds one
        // frame per entry of imgDataList.
        fillImageDataList();
        StartTraining();
    }

    void StartTraining() {
        // Also reached on a retry, where it rebuilds the strip without reshuffling.
        StartTraining(MEMODataSaver.instance.currentImageContainer.ImageContainerID, MEMODataSaver.instance.currentImageContainer.ImageContainerTitle);
        centerPanel.alpha = 1;
        ShowCurrentDataset();
    }


    /// <summary>
    /// Collects the container's images that have a photo, records their correct sequence, shuffles
    /// them and speaks the sorting instruction.
    /// </summary>
    void fillImageDataList() {
        // fill complete list
        finished = false;
        imgDataList = new List<MEMODataStructures.MEMOImageData>();
        string correctSequence = string.Empty;
        imgDataListIndex = new List<int>();
        foreach (MEMODataStructures.MEMOImageData data in MEMODataSaver.instance.currentImageContainer.MEMOImageDatas) {
            // Images without a photo are logged and left out, so they play no part in the check.
            if (data.HasPhoto) {
                imgDataList.Add(data);
                imgDataListIndex.Add(data.ImageSequence);
                correctSequence += data.ImageSequence + ";";
            } else
                Debug.LogError("There shouldn't be deleted images or images without photos in list.");
        }
        Debug.Log("correct image sequence is: " + correctSequence);
        // Copied before the shuffle so it keeps the original order.
        correctDataListIndex = new List<int>(imgDataListIndex);

        // shuffle list
        imgDataList.MultiListShuffle(imgDataListIndex);

        TP.Silence();
        TP.SetTextToValue(headlineLabel, MEMODataSaver.instance.currentImageContainer.SortImagesInstruction, false);
        TP.SpeakTextOfAllChilds(headlineLabel.transform.parent.gameObject);

        continueButton.gameObject.SetActive(true);
        continueButtonText.text = finishedText;
        trialCount = 0;
    }

    /// <summary>
    /// Marking a frame enables the buttons that apply to it and turns that frame gold and every
    /// other image frame white; setting null unmarks all of them.
    /// </summary>
    Image MarkedFrameImage {
        get {
            return markedFrameImage;
        }
        set {
            int newSequence = -1;
            if (value != null) {
                // Frame names are their build indices, so this parses the frame's position in the
                // strip.
                newSequence = int.Parse(value.name);
            }
            // With 4 images there are 6 frames and the image frames are named 1 to 4: left is
            // enabled only from frame 2 onward, right only up to frame 3 (below 6 - 2).
            moveLeftButton.interactable = value != null && newSequence > 1;
            magnifyButton.interactable = value != null;
            moveRightButton.interactable = value != null && newSequence < frameImages.Count - 2;

            markedFrameImage = value;
            if (markedFrameImage == null) {
                markedFrameImageRT = null;
            } else {
                markedFrameImageRT = markedFrameImage.gameObject.GetComponent<RectTransform>();
            }
            // The setter runs before the first strip exists, when frameImages is still null.
            if (frameImages != null) {
                for (int i = 1; i < frameImages.Count - 1; i++) {
                    frameImages[i].color = frameImages[i] == markedFrameImage ? GlobalConst.HACOLOR_GOLD : Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Clears the strip and rebuilds the frames, content images, drag handlers and drop panels for
    /// the current imgDataList order, then loads the pictures.
    /// </summary>
    void ShowCurrentDataset() {
        MarkedFrameImage = null;

        dontClick = true;
        centerPanel.gameObject.SetActive(true);
        magnifyPanel.SetActive(false);
        continueButton.enabled = false;

        foreach (RectTransform child in imageButtonListRT) {
            GameObject.Destroy(child.gameObject);
        }

        // With no images no download callback would ever hide the loading panel, so it is hidden
        // here.
        if (imgDataList.Count == 0) {
            SceneFader.instance.HideLoadingPanel();
        }

        // Forces a layout pass so scrollWindowPanelRT's size is current before it is copied.
        Canvas.ForceUpdateCanvases();
        CanvasScaler canvasScaler = imageButtonListRT.gameObject.GetComponentInParent<CanvasScaler>();
        imageButtonListRT.sizeDelta = scrollWindowPanelRT.sizeDelta;
        imagesHLG = imageButtonListRT.gameObject.GetComponent<HorizontalLayoutGroup>();
        imagesCZF = imageButtonListRT.gameObject.GetComponent<ContentSizeFitter>();

        // Four images give six frames (0 and 5 are spacers) and five drop panels.
        int numImages = imgDataList.Count + 2; // one spacer frame at each end
        frameImageRTs = new List<RectTransform>();
        frameImages = new List<Image>();
        contentImages = new List<Image>();
        contentImageRTs = new List<RectTransform>();
        dropPanelRTs = new List<RectTransform>();
        dropPanels = new List<Image>();

        // Children are created in the order frame, drop panel, frame, drop panel and so on, which
        // the nearest-panel scan depends on.
        for (int i = 0; i < numImages; i++) {
            bool isSpacer = i == 0 || i == numImages - 1;
            // Spacers are fully transparent and get no sprite, triggers or content image.
            Image frameImage = HA_UI_Helpers.CreateImage(imageButtonListRT.gameObject, i.ToString(), isSpacer ? null : TextParser.Instance.headAppBgElements, Vector2.zero, new Vector2(100f, 100f), isSpacer ? (Color)new Color32(0, 0, 0, 0) : Color.white, false);
            frameImages.Add(frameImage);
            RectTransform frameImageRT = frameImage.gameObject.GetComponent<RectTransform>();
            frameImageRTs.Add(frameImageRT);
            CanvasGroup frameImageCG = frameImage.gameObject.AddComponent<CanvasGroup>();
            RectTransform contentImageRT = null;
            if (!isSpacer) {
                EventTrigger trigger = frameImage.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;
                // Copy of the loop index, so each handler refers to its own frame.
                int localItemNo = i;
                entry.callback.AddListener((data) => {
                    if (finished) return;
                    MarkedFrameImage = frameImages[localItemNo];
                });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.BeginDrag;
                entry.callback.AddListener((data) => {
                    if (finished) return;
                    // The layout group and size fitter are switched off so they do not override
                    // the dragged frame's manual position.
                    dragInProgress = true;
                    imagesCZF.enabled = false;
                    imagesHLG.enabled = false;
                    // A frame left over from an earlier drag without an EndDrag is put back first.
                    if (frameToDragRT != null) {
                        frameToDragRT.localPosition = dragStartPosition;
                        frameToDragRT.SetSiblingIndex(dragStartSibIdx);
                        frameToDragRT.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                    }
                    frameToDragRT = frameImageRT;
                    dragStartPosition = frameToDragRT.localPosition;
                    dragStartSibIdx = frameToDragRT.GetSiblingIndex();
                    // Moving to the last sibling draws the dragged frame on top of the others.
                    frameToDragRT.SetAsLastSibling();
                    // Pointer x in reference-resolution units: with a 1920-pixel screen and a 1280
                    // reference width, a pointer at 960 becomes 640.
                    lastMousePosX = Input.mousePosition.x * canvasScaler.referenceResolution.x / Screen.width;
                    frameImageCG.alpha = 0.5f;
                });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.EndDrag;
                entry.callback.AddListener((data) => {
                    if (finished) return;
                    // The frame returns to its start slot; the actual move happens through
                    // ReorderImageList reloading the pictures.
                    frameToDragRT.localPosition = dragStartPosition;
                    frameToDragRT.SetSiblingIndex(dragStartSibIdx);
                    frameToDragRT = null;
                    imagesHLG.enabled = true;
                    imagesCZF.enabled = true;
                    dragInProgress = false;
                    if (scrollImagesCR != null) {
                        StopCoroutine(scrollImagesCR);
                        scrollImagesCR = null;
                    }
                    for (int j = 0; j < dropPanels.Count; j++) {
                        dropPanels[j].color = new Color32(0, 0, 0, 0);
                    }
                    frameImageCG.alpha = 1;
                    // localItemNo - 1 converts the frame index into the index in imgDataList.
                    ReorderImageList(localItemNo - 1, nearestDropPanelIdx);
                });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.Drag;
                entry.callback.AddListener((data) => {
                    if (finished) return;
                    // The frame follows only the horizontal pointer movement since the previous
                    // event.
                    float newMousePosX = Input.mousePosition.x * canvasScaler.referenceResolution.x / Screen.width;
                    float deltaMousePosX = newMousePosX - lastMousePosX;
                    lastMousePosX = newMousePosX;

                    RectTransform mouseRT = frameToDragRT;
                    mouseRT.localPosition += new Vector3(deltaMousePosX, 0, 0);
                    // The frame's centre is shifted left by half a drop panel width before it is
                    // compared with the panel positions.
                    float frameToDragCenterX = frameToDragRT.localPosition.x + frameToDragRT.rect.width / 2;
                    frameToDragCenterX -= dropPanelWidth / 2;
                    float minDistanceX = Mathf.Abs(dropPanelRTs[0].localPosition.x - frameToDragCenterX);
                    nearestDropPanelIdx = 0;
                    // Scanning left to right stops at the first panel that is farther away than
                    // the one before it, which relies on the panels being laid out in ascending x
                    // order.
                    for (int j = 1; j < numImages - 1; j++) {
                        float distanceX = Mathf.Abs(dropPanelRTs[j].localPosition.x - frameToDragCenterX);
                        if (distanceX > minDistanceX) {
                            break;
                        }
                        nearestDropPanelIdx = j;
                        minDistanceX = distanceX;
                    }
                    for (int j = 0; j < numImages - 1; j++) {
                        dropPanels[j].color = j == nearestDropPanelIdx ? Color.gray : (Color)new Color32(0, 0, 0, 0);
                    }
                    // Holding the pointer within the outer 10% of the reference width auto-scrolls
                    // the strip; moving back inside stops it.
                    if (lastMousePosX < canvasScaler.referenceResolution.x * .1f) {
                        if (scrollImagesCR == null) scrollImagesCR = StartCoroutine(ScrollImages(false));
                    } else if (lastMousePosX > canvasScaler.referenceResolution.x * .9f) {
                        if (scrollImagesCR == null) scrollImagesCR = StartCoroutine(ScrollImages(true));
                    } else {
                        if (scrollImagesCR != null) StopCoroutine(scrollImagesCR);
                        scrollImagesCR = null;
                    }
                });
                trigger.triggers.Add(entry);

                // Picture child of the frame with a centred pivot; ResizeImages sets its size and
                // position.
                Image contentImage = HA_UI_Helpers.CreateImage(frameImage.gameObject, "Content" + i.ToString(), null, Vector2.zero, new Vector2(90f, 90f), Color.white, true);
                contentImages.Add(contentImage);
                contentImageRT = contentImage.gameObject.GetComponent<RectTransform>();
                contentImageRT.SetPivotValues(TextAnchor.MiddleCenter);
            }
            contentImageRTs.Add(contentImageRT);
            // Only numImages - 1 drop panels are made: none follows the last spacer.
            if (i < numImages - 1) {
                Image dropPanel = HA_UI_Helpers.CreateImage(imageButtonListRT.gameObject, "DropPanel" + i.ToString(), null, Vector2.zero, new Vector2(dropPanelWidth, scrollWindowPanelRT.sizeDelta.y), new Color32(0, 0, 0, 0), true);
                dropPanels.Add(dropPanel);
                dropPanelRTs.Add(dropPanel.gameObject.GetComponent<RectTransform>());
            }
        }

        // Shows the strip at its middle with nothing marked.
        BringImagesToScreen(0.5f, -1);

        dontClick = false;
        evnorioInputModule.SelectButton(continueButton.gameObject);
    }

    void OnFrameEndDrag(CanvasGroup frameImageCG, int itemNo) {
    }

    /// <summary>
    /// Reloads every image into its frame in the current list order, marks the frame showing image
    /// markedImgIdx (-1 marks none) and moves the scrollbar.
    /// </summary>
    void BringImagesToScreen(float scrollBarPos, int markedImgIdx) {
        Debug.Log("BringImagesToScreen scrollBarPos " + scrollBarPos);
        for (int i = 0; i < imgDataList.Count; i++) {
            MEMODataStructures.MEMOImageData data = imgDataList[i];
            bool isLastImg = i >= imgDataList.Count - 1;
            data.DownloadImage(this, MEMODataStructures.MEMOImageData.ImageFormat.IFmedium, contentImages[i],
                () => {
                    // Only the last image's callback, on success or failure, hides the loading
                    // panel, even if earlier downloads are still running.
                    if (isLastImg) {
                        SceneFader.instance.HideLoadingPanel();
                    }
                },
                () => {
                    Debug.LogError(string.Format("Image download failed, ID: {0}; title: {1}", data.ImageFileID, data.ImageTitle));
                    if (isLastImg) {
                        SceneFader.instance.HideLoadingPanel();
                    }
                }
            );
            // Marks the frame that now holds the moved image, so the mark follows that image.
            if (i == markedImgIdx) {
                MarkedFrameImage = contentImages[i].transform.parent.gameObject.GetComponent<Image>();
            }
        }

        buttonListScrollbar.value = scrollBarPos;
    }

    /// <summary>
    /// Moves the image at data index dragFrameIdx to insertion slot dropPanelIdx, then redraws with
    /// the scrollbar centred on the new position.
    /// </summary>
    void ReorderImageList(int dragFrameIdx, int dropPanelIdx) {
        // The panels directly before and after the image leave the order unchanged, so only a
        // resize runs.
        if (dragFrameIdx == dropPanelIdx || dragFrameIdx + 1 == dropPanelIdx) {
            OnScrollbarValueChanged(buttonListScrollbar.value);
            return;
        }
        MEMODataStructures.MEMOImageData tempData = imgDataList[dragFrameIdx];
        imgDataList.RemoveAt(dragFrameIdx);
        int tempIdx = imgDataListIndex[dragFrameIdx];
        imgDataListIndex.RemoveAt(dragFrameIdx);
        int dropIndex = dropPanelIdx;
        // Removing an earlier item shifts later slots down by one: moving index 1 to panel 4 among
        // 5 images inserts at 3, landing between the former items 3 and 4.
        if (dragFrameIdx < dropPanelIdx) {
            dropIndex--;
        }
        imgDataList.Insert(dropIndex, tempData);
        imgDataListIndex.Insert(dropIndex, tempIdx);
        // Maps the new index onto 0–1: index 3 of 5 images gives 0.75.
        float newScrollbarPos = (float)dropIndex / (imgDataList.Count - 1);
        // Nudging by 0.01 toward the middle makes assigning the value a real change of the
        // scrollbar value.
        if (newScrollbarPos == buttonListScrollbar.value) {
            if (newScrollbarPos < 0.5f) {
                newScrollbarPos += 0.01f;
            } else {
                newScrollbarPos -= 0.01f;
            }
        }
        BringImagesToScreen(newScrollbarPos, dropIndex);
    }





    /// <summary>
    /// Sizes the spacers and scales each image frame by its distance from scrollbarPos, then
    /// unmarks the marked frame if it has scrolled out of view.
    /// </summary>
    IEnumerator ResizeImages(Vector2 parentSize, float scrollbarPos) {
        yield return new WaitForEndOfFrame();

        if (frameImageRTs == null || contentImageRTs == null) {
            yield break;
        }

        float imgSize = parentSize.y;
        float imgSpace = 10f;

        for (int i = 0; i < frameImageRTs.Count; i++) {
            Vector2 size;
            // Spacer width plus one drop panel equals (W - H) / 2, half the width a full-size
            // image leaves free: a 1000×200 window gives 390-unit spacers.
            if (i == 0 || i == frameImageRTs.Count - 1) {
                size = new Vector2(((parentSize.x - parentSize.y) / 2f) - dropPanelWidth, parentSize.y);
            } else {
                // relativeX runs from 0 to 1 across the images; with 10 images the first is at 0,
                // and at scrollbar 0.5 its distance 0.5 × 12 / 5 = 1.2 clamps to 1, so it shrinks
                // to the 0.3 minimum.
                float relativeX = 0.5f;
                if (frameImageRTs.Count > 3) {
                    relativeX = (i - 1f) / (frameImageRTs.Count - 3);
                }
                float distanceX = Mathf.Abs(scrollbarPos - relativeX);
                distanceX = Mathf.Clamp(distanceX * frameImageRTs.Count / 5f, 0, 1);
                float relation = Mathf.Clamp(1f - distanceX, 0.3f, 1f);

                size = new Vector2(imgSize, imgSize) * relation;
            }

            frameImageRTs[i].sizeDelta = size;

            // The picture is 10 units smaller than the frame on each side and is offset right and
            // down by half its size plus that margin.
            if (contentImageRTs[i] != null) {
                float size_minus_space = size.x - imgSpace * 2;
                contentImageRTs[i].sizeDelta = new Vector2(size_minus_space, size_minus_space);
                float posdelta = size_minus_space / 2 + imgSpace;
                contentImageRTs[i].localPosition = new Vector3(posdelta, -posdelta, 0);
            }
        }

        // check if the marked image is on the screen, if not, clear the marked image
        if (markedFrameImageRT != null) {
            Vector2 imagePos = markedFrameImageRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
            Vector2 imageSize = markedFrameImageRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            float imageRight = imagePos.x + imageSize.x;
            Vector2 scrollViewPos = imageButtonListRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot);
            Vector2 scrollViewSize = scrollWindowPanelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            // Negating the content's x gives the visible left edge in content coordinates; a frame
            // wholly left or right of that window loses its mark.
            if (imageRight < -scrollViewPos.x || imagePos.x > -scrollViewPos.x + scrollViewSize.x) {
                MarkedFrameImage = null;
            }
        }
    }


    /// <summary>
    /// Sizes are frozen while a drag is in progress.
    /// </summary>
    public void OnScrollbarValueChanged(float newValue) {
        if (dragInProgress) return;

        StartCoroutine(ResizeImages(scrollWindowPanelRT.sizeDelta, newValue));
    }

    /// <summary>
    /// With true the scrollbar value rises by 0.005 per frame toward 1, with false it falls toward
    /// 0; a full sweep takes 200 frames unless the coroutine is stopped.
    /// </summary>
    IEnumerator ScrollImages(bool toLeft) {
        float scrollSpeed = .005f;
        if (toLeft) {
            float oldXpos;
            float dragMove;
            while (buttonListScrollbar.value < 1) {
                oldXpos = imageButtonListRT.localPosition.x;
                buttonListScrollbar.value += scrollSpeed;
                yield return new WaitForEndOfFrame();
                dragMove = imageButtonListRT.localPosition.x - oldXpos;
                // Subtracts the content's movement from the dragged frame so it stays under the
                // pointer.
                frameToDragRT.localPosition -= new Vector3(dragMove, 0, 0);
            }
        } else {
            float oldXpos;
            float dragMove;
            while (buttonListScrollbar.value > 0) {
                oldXpos = imageButtonListRT.localPosition.x;
                buttonListScrollbar.value -= scrollSpeed;
                yield return new WaitForEndOfFrame();
                dragMove = imageButtonListRT.localPosition.x - oldXpos;
                frameToDragRT.localPosition -= new Vector3(dragMove, 0, 0);
            }
        }
        scrollImagesCR = null;
    }

    /// <summary>
    /// The first press evaluates the current order; the next press either leaves the scene after an
    /// error-free trial or starts a retry.
    /// </summary>
    public override void OnContinueButtonClicked() {
        if (dontClick) return;

        stopAutoContinue = true;
        StopCoroutine("ShowCurrentDataset");
        // Results are saved before either leaving the scene or retrying.
        if (finished) {
            DataSaver.SwitchDifficulies_SaveResult(currentResult);
            if (errorCount == 0) {
                SceneFader.instance.LoadSceneBefore(null, true);
                return;
            }

            finished = false;
            continueButtonText.text = finishedText;
            // fillImageDataList is not run again, so the retry starts from the player's last
            // arrangement.
            StartTraining();

        } else {
            // Colours each image frame green if it holds the right image and red otherwise, counts
            // the red ones and fills in the result.
            finished = true;
            trialCount += 1;
            errorCount = 0;
            MarkedFrameImage = null;
            for (int nextFrameNo = 1; nextFrameNo < frameImages.Count - 1; nextFrameNo++) {
                if (imageAtCorrectPosition(nextFrameNo - 1)) {
                    frameImages[nextFrameNo].color = Color.green;
                } else {
                    frameImages[nextFrameNo].color = Color.red;
                    errorCount += 1;
                }
            }
            currentResult.NumSolvedTasks = imgDataList.Count;
            currentResult.NumCorrectSolvedTasks = currentResult.NumSolvedTasks - errorCount;
            if (errorCount > 0) {
                // The button shows the number of the next trial, hence the + 1.
                continueButtonText.text = string.Format(TP.GetValue("Trial No", -1), trialCount + 1);
                TP.SetTextToValue(headlineLabel, TP.GetValue("Wrong Feedback", -1), false);
            } else {
                continueButtonText.text = TP.GetValue("End", -1);
                TP.SetTextToValue(headlineLabel, TP.GetValue("Correct Feedback", -1), false);
                StartCoroutine(DoAutoContinue(5f));
            }
            StartCoroutine(MakeCoinsFly());
            TP.SpeakTextOfAllChilds(headlineLabel.transform.parent.gameObject);
        }
    }

    /// <summary>
    /// Plays one points animation per image frame, half a second apart, with correct or wrong
    /// points depending on its position.
    /// </summary>
    IEnumerator MakeCoinsFly() {
        int oldTotal = currentResult.GamePoints + DataSaver.GamePoints;
        Canvas parentCanvas = coinLeft.GetCanvas().GetComponent<Canvas>();
        for (int frameNo = 1; frameNo < frameImages.Count - 1; frameNo++) {
            int addPoints = MEMOConst.SORT_CORRECT_POINTS;
            if (!imageAtCorrectPosition(frameNo - 1)) {
                addPoints = MEMOConst.SORT_WRONG_POINTS;
            }
            // Keeps the running total from going below zero: a total of 3 with an addition of -5
            // adds only -3.
            if (oldTotal + addPoints < 0) {
                addPoints = -oldTotal;
            }
            oldTotal += addPoints;
            showPointsAnim(addPoints, frameImageRTs[frameNo]);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Correct when the shown sequence number at this data index matches the original one; two
    /// images with the same sequence number therefore count as correct in either order.
    /// </summary>
    bool imageAtCorrectPosition(int frameNo) {
        return imgDataListIndex[frameNo] == correctDataListIndex[frameNo];
    }

    /// <summary>
    /// The selected button tells the two directions apart; both go through ReorderImageList.
    /// </summary>
    public void OnMoveLeftRigthButtonClicked() {
        if (dontClick || MarkedFrameImage == null) return;

        bool right = (EventSystem.current.currentSelectedGameObject == moveRightButton.gameObject);

        int markedSibIdx = int.Parse(MarkedFrameImage.name);
        // For frame 2 (data index 1), right passes panel 3, which yields index 2, and left passes
        // panel 0, which yields index 0.
        ReorderImageList(markedSibIdx - 1, right ? markedSibIdx + 1 : markedSibIdx - 2);
    }

    /// <summary>
    /// Shows the marked frame's picture, its first child, full size in place of the strip and
    /// continue button.
    /// </summary>
    public void OnMagnifyImageClicked() {
        if (dontClick || MarkedFrameImage == null) return;
        centerPanel.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
        magnifyPanel.SetActive(true);
        GameObject contentImage = MarkedFrameImage.transform.GetChild(0).gameObject;
        magnifiedImage.sprite = contentImage.GetComponent<Image>().sprite;
        evnorioInputModule.SelectButton(magnifyPanel.GetComponentInChildren<Button>());
    }

    /// <summary>
    /// Returns from the magnified view and puts the focus back on the magnify button.
    /// </summary>
    public void OnMagnifiedImageClicked() {
        if (dontClick) return;
        centerPanel.gameObject.SetActive(true);
        continueButton.gameObject.SetActive(true);
        magnifyPanel.SetActive(false);
        evnorioInputModule.SelectButton(magnifyButton);
    }
}
