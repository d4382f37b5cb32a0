/*
 * Base behaviour for a MEMO training scene that shows the headline and game-point counter, creates
 * a result record and saves it when the scene unloads. StartTraining must run before CoinLeftPos
 * or showPointsAnim, because it creates currentResult and caches the canvas size both rely on. The
 * centre panel's fade is split in two: FadeCenterPanel only sets the doFadeIn and doFadeOut flags
 * and waits, while Update moves the alpha and clears the flag. DoAutoContinue waits until all text
 * is spoken before arming the continue button.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using ObdaRo.Audio_TMS_Podcast_MM;

public class MEMOAllTrainingScript : MonoBehaviour
{
    [SerializeField]
    protected TextMeshProUGUI headlineLabel;

    [SerializeField]
    protected RectTransform coinLeft;        //the coin in the upper left corner
    [SerializeField]
    protected TextMeshProUGUI scoreTextLeft;        //the gainedPointsText in the upper left corner

    [SerializeField]
    protected GameObject pointsTextMoverPrefab;        //a prefab containing a GainedPointsText

    [SerializeField]
    protected TMPMessagePanel messagePanel;
    [SerializeField]
    protected CanvasGroup centerPanel;

    [SerializeField]
    protected AutoContinueButton continueButton;

    /// <summary>
    /// Seconds for a full fade between alpha 0 and 1; each frame adds deltaTime / 0.5, so at 60 fps
    /// that is about 0.033 per frame, roughly 30 frames.
    /// </summary>
    private float fadeDuration = 0.5f;

    protected MEMODataSaver DataSaver
    {
        get { return MEMODataSaver.instance; }
    }
    protected HA_MEMO_Param CurrentParam
    {
        get
        {
            return DataSaver.current_MEMO_Param;
        }
    }

    protected HA_Patient CurrentPatient
    {
        get
        {
            return UserDataSaver.instance.choosenUser.patient;
        }
    }

    protected HA_MEMO_Result currentResult;

    protected Vector2 canvasSize;
    protected EvnorioInputModule evnorioInputModule;

    protected TextParser TP
    {
        get
        {
            return TextParser.Instance;
        }
    }


    /// <summary>
    /// The panel starts invisible until a fade-in, and the unload handler is registered here so the
    /// result is saved when the training scene goes away.
    /// </summary>
    void Awake()
    {
        centerPanel.alpha = 0;
        SceneManager.sceneUnloaded += TrainSceneUnloaded;
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }
    /// <summary>
    /// The handler unsubscribes itself first so it runs once per scene, and it saves only when at
    /// least one task was solved correctly, together with the actions-per-minute the measurement
    /// script collected.
    /// </summary>
    void TrainSceneUnloaded<Scene>(Scene scene)
    {
        SceneManager.sceneUnloaded -= TrainSceneUnloaded;
        if((currentResult != null) && (currentResult.NumCorrectSolvedTasks > 0))
        {
            currentResult.activity = amScript.GetAndResetActionsPerMinute();
            DataSaver.SwitchDifficulies_SaveResult(currentResult);
        }
        Debug.Log("MEMOTraining was unloaded!");
    }


    /// <summary>
    /// With game points off for the patient, both the coin and the counter are hidden; the counter
    /// still receives the saved total below.
    /// </summary>
    protected void Start()
    {
        if(!CurrentPatient.UseGamepoints)
        {
            scoreTextLeft.gameObject.SetActive(false);
            coinLeft.gameObject.SetActive(false);
        }

        TP.InitalizeScene("MEMO", true, TextParser.TTSButtonKind.Visible);
        if (headlineLabel != null)
        {
            headlineLabel.text = TP.GetTrainStartupHeadline(true).Replace('\n', ' ');
        }

        // Leaving this scene returns to the training start scene.
        SceneFader.instance.ReplaceSceneToReturn("MEMOStartTraining");
        evnorioInputModule = EventSystem.current.gameObject.GetComponent<EvnorioInputModule>();

        TP.SetTextToValue(scoreTextLeft, DataSaver.GamePoints.ToString());
    }


    /// <summary>
    /// Appends a new result through the data saver, stamps its start time and caches the canvas
    /// size; the centre panel is reset to invisible for the next fade-in.
    /// </summary>
    protected void StartTraining(HA_DataID aImageContainerID, string aImageContainerName)
    {
        if (messagePanel != null)
        {
            messagePanel.gameObject.SetActive(false);
        }

        currentResult = DataSaver.CreateAndAppendResult(CurrentParam.TrainingUsage, aImageContainerID, aImageContainerName);
        currentResult.StartDT = System.DateTime.Now;

        canvasSize = coinLeft.GetCanvas().gameObject.GetComponent<RectTransform>().sizeDelta;

        centerPanel.alpha = 0;
    }

    /// <summary>
    /// Shifts the coin's canvas-child position by half the size difference to the canvas; for a
    /// 100-wide coin on a 1920-wide canvas the x offset is (100 - 1920) / 2 = -910.
    /// </summary>
    protected Vector2 CoinLeftPos
    {
        get
        {
            return coinLeft.GetPosition(CoordinateSystem.AsChildOfCanvas) + (coinLeft.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasSize) / 2.0f;
        }
    }
    public virtual void OnContinueButtonClicked()
    {
    }
    protected bool stopAutoContinue;
    /// <summary>
    /// Polls once per frame; setting stopAutoContinue from elsewhere cancels the wait and the
    /// button is never enabled. The 0.1 s realtime pause ignores Time.timeScale.
    /// </summary>
    protected IEnumerator DoAutoContinue(float duration)
    {
        stopAutoContinue = false;
        do
        {
            yield return null;
        } while (!TP.everyThingIsSpoken && !stopAutoContinue);
        if (stopAutoContinue)
        {
            yield break;
        }
        yield return new WaitForSecondsRealtime(0.1f);
        continueButton.Duration = duration;
        continueButton.enabled = true;
    }


    /// <summary>
    /// The shown total is the points already saved plus those gained in this result. A loss is
    /// clamped so the total never drops below zero: with 5 saved, 2 gained and a change of -10,
    /// start is 7, end would be -3, so the change becomes -7 and the end total is 0.
    /// </summary>
    protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
    {
        int startPoints = currentResult.GamePoints + DataSaver.GamePoints;
        int endPoints = startPoints + pointsDifference;
        if (endPoints < 0)
        {
            pointsDifference = -startPoints;
        }

        currentResult.GamePoints += pointsDifference;

        endPoints = currentResult.GamePoints + DataSaver.GamePoints;

        // Same centring conversion as CoinLeftPos, applied to the element the points fly from.
        Vector2 startPoints2 = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas) + (coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas) - canvasSize) / 2.0f;

        Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", canvasSize.x, canvasSize.y, startPoints2.x, startPoints2.y, CoinLeftPos.x, CoinLeftPos.y));

        GameObject mover = Instantiate(pointsTextMoverPrefab);
        // Passing false keeps the prefab's local layout under the canvas instead of its world
        // position.
        mover.transform.SetParent(coinStartRT.GetCanvas(), false);
        PointsTextMover pointsTextMover = mover.GetComponent<PointsTextMover>();

        StartCoroutine(pointsTextMover.showPointsAnim(startPoints2, CoinLeftPos, pointsDifference, endPoints, 1.7f, scoreTextLeft, -1, true));
    }

    /// <summary>
    /// Shared with Update: at most one is set by FadeCenterPanel, and Update clears it once alpha
    /// reaches its end value.
    /// </summary>
    bool doFadeIn;
    bool doFadeOut;
    /// <summary>
    /// Yields until Update clears the flag; the fade starts from the current alpha, so fading in
    /// from 0.4 takes about 0.3 s.
    /// </summary>
    protected IEnumerator FadeCenterPanel(bool fadeOut)
    {
        Debug.Log("FadeCenterPanel starts with fadeOut==" + fadeOut.ToString());
        doFadeIn = !fadeOut;
        doFadeOut = fadeOut;
        do
        {
            yield return null;
        } while (doFadeIn || doFadeOut);
        Debug.Log("FadeCenterPanel ends");
    }

    protected void SpeakCenterPanel()
    {
        TP.SpeakTextOfAllChilds(centerPanel.gameObject);
    }

    private void Update()           //because all movements are managed by the UI-Coroutines, the Update-Methode is used to stop at breakpoints elegantly
    {
        if(centerPanel != null)
        {
            if(doFadeIn || doFadeOut)
            {
                float alpha = centerPanel.alpha;
                float step = Time.deltaTime / fadeDuration;
                if(doFadeIn)
                {
                    // Alpha is clamped to exactly 1 or 0 at the end so the flag clears and the
                    // waiting coroutine finishes.
                    alpha += step;
                    if(alpha>=1.0f)
                    {
                        alpha = 1;
                        doFadeIn = false;
                    }
                }
                else
                {
                    alpha -= step;
                    if(alpha <=0)
                    {
                        alpha = 0;
                        doFadeOut = false;
                    }
                }
                centerPanel.alpha = alpha;
            }
        }
    }


    /// <summary>
    /// Branding is applied first; a non-white colour then overrides only the disabled colour, so
    /// white leaves the branded disabled colour in place.
    /// </summary>
    protected void SetBtnColors(Button btn, Color color)
    {
        HABranding.BrandSelectable(btn);
        if(color != Color.white)
        {
            ColorBlock cb = btn.colors;
            cb.disabledColor = color;
            btn.colors = cb;
        }
    }


    ///logging
    ActivityMeasurementScript amScript;

}
