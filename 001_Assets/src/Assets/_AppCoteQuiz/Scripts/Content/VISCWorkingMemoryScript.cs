/*
 * Runs a number-span memory screening. After an example page, it flashes distinct digits from 1 to
 * 9 and then asks the user to tap the same digits in ascending order on a grid of digit buttons.
 * SetWorkingMemoryStatus is the state switch; StartMemorize and ReproNumbers are coroutines that
 * hand control to each other through it. OnNumberBtnClicked advances numberIdxToFind, which
 * ReproNumbers polls. Each attempt appends its length and error count to the shared result; a
 * clean attempt makes the next one a digit longer, and a second failure at one length ends the
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HAExtensionMethods;
using ObdaRo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VISCWorkingMemoryScript : MonoBehaviour
{
    [SerializeField]
    private GameObject leftInstructionPanel;

    [SerializeField]
    private GameObject lightbulbPanel;

    [SerializeField]
    private GameObject wmExampleTextPanel;

    [SerializeField]
    private TextMeshProUGUI wmHeadlineText;

    [SerializeField]
    private TextMeshProUGUI wmNumberCounterText;

    [SerializeField]
    private GridLayoutGroup wmGrid;

    [SerializeField]
    private HeadAppButton continueButton;

    [SerializeField]
    private Image step1Image;

    [SerializeField]
    private Image step2Image;

    private TextParser TP { get { return TextParser.Instance; } }
    private VISCDataSaver DS { get { return VISCDataSaver.instance; } }

    private RectTransform wmGridRT;
    private RectTransform step1ImageRT;
    private RectTransform step2ImageRT;

    private WMState currentState;
    private WMState nextState;

    // the optional subscriber function for this Screening
    // must be given when this Screening is started
    private Action ScreeningFinishedCallback = null;

    /// <summary>
    /// Time of the last accepted tap, used for debouncing.
    /// </summary>
    private DateTime lastClickedTime = DateTime.MinValue;

    /// <summary>
    /// Grid buttons in child order; index i stands for digit i + 1.
    /// </summary>
    private List<Button> btnList;

    public enum WMState
    {
        WMInstruction,
        WMMemorizeStart,
        WMRepo
    }

    /// <summary>
    /// Digits per attempt, starting at 2 and growing by one after each error-free attempt.
    /// currentRepetition counts failed attempts at the current length. numberIdxToFind is the
    /// position in the sorted digits that the next tap is checked against.
    /// </summary>
    int numbersToMemorize = 2;
    int currentRepetition = 0;
    int numWrongClicks = 0;
    List<int> numbers = null;
    int numberIdxToFind = 0;

    private Vector2 gridSize = Vector2.zero;
    private Vector2 btnSize = Vector2.zero;

    private void Awake()
    {
        wmGridRT = wmGrid.gameObject.GetComponent<RectTransform>();
        step1ImageRT = step1Image.gameObject.GetComponent<RectTransform>();
        step2ImageRT = step2Image.gameObject.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Must be called to begin; stamps repetition and start time on the current result, then shows
    /// the example page.
    /// </summary>
    public void StartupScreening(Action aScreeningFinishedCallback)
    {
        gameObject.SetActive(true);

        ScreeningFinishedCallback = aScreeningFinishedCallback;

        DS.currentResult.Repetition = DS.GetNextRepetitonValue(VISCConst.VISCScreenings.WorkingMemory);
        DS.currentResult.StartDT = DateTime.Now;

        SetWorkingMemoryStatus(WMState.WMInstruction);
    }

    public void SetWorkingMemoryStatus(WMState state)
    {
        currentState = state;

        switch (state)
        {
            case WMState.WMInstruction:
                nextState = WMState.WMMemorizeStart;

                lightbulbPanel.SetActive(false);

                wmHeadlineText.alignment = TextAlignmentOptions.TopLeft;
                TP.SetTextToMarker(wmHeadlineText, "Example");

                wmNumberCounterText.text = "";

                btnList = new List<Button>();
                // Hooks up every grid child. btnIdx is a per-iteration copy because a C# for-loop
                // variable is shared by all iterations, so capturing i would give each button the
                // final count.
                for(int i=0;i<wmGrid.transform.childCount;i++)
                {
                    Button newBtn = wmGrid.transform.GetChild(i).gameObject.GetComponent<Button>();
                    btnList.Add(newBtn);

                    int btnIdx = i;
                    newBtn.onClick.AddListener(delegate { OnNumberBtnClicked(btnIdx); });
                }
                gridSize = Vector2.zero;

                // Result lists start empty so each attempt adds one entry to both.
                DS.currentResult.workingMemoryResult.numberCounts.Clear();
                DS.currentResult.workingMemoryResult.errorCounts.Clear();
                break;
            case WMState.WMMemorizeStart:
                StartCoroutine(StartMemorize());
                break;
            case WMState.WMRepo:
                StartCoroutine(ReproNumbers());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Taps within 100 ms of the last accepted one are dropped. Every accepted tap flashes grey,
    /// but it only counts while the instruction panel is hidden and digits remain. The tapped digit
    /// is compared with the expected one, the position moves on either way, and the remaining count
    /// is shown.
    /// </summary>
    private void OnNumberBtnClicked(int btnIdx)
    {
        // debounce clicks
        if ( (DateTime.Now - lastClickedTime).TotalMilliseconds < 100)
        {
            return;
        }

        lastClickedTime = DateTime.Now;

        StartCoroutine(ShortChangeBtnColor(btnList[btnIdx]));

        if (leftInstructionPanel.activeInHierarchy)
        {
            return;
        }

        if (numberIdxToFind >= numbers.Count)
        {
            return;
        }

        if (numbers[numberIdxToFind++] != btnIdx + 1)
        {
            numWrongClicks++;
        }

        TP.SetTextToValue(wmNumberCounterText, String.Format(TP.GetValue("WMNumbersToGo"), (numbersToMemorize - numberIdxToFind).ToString()));
    }

    private IEnumerator ShortChangeBtnColor(Button btn)
    {
        ColorBlock cb = btn.colors;
        cb.normalColor = cb.selectedColor = new Color32(192, 192, 192, 255);
        cb.highlightedColor = cb.pressedColor = Color.gray;
        btn.colors = cb;
        yield return new WaitForSecondsRealtime(0.5f);
        HABranding.BrandSelectable(btn);
    }

    public void ContinueBottonClicked()
    {
        SetNextWorkingMemoryStatus();
    }

    public void SetNextWorkingMemoryStatus()
    {
        SetWorkingMemoryStatus(nextState);
    }

    /// <summary>
    /// Hides the grid and panels and shows the prompt with the lightbulb for 5 seconds while the
    /// length is 2, or 2 seconds for longer sequences.
    /// </summary>
    private System.Collections.IEnumerator StartMemorize()
    {
        TP.Silence();

        leftInstructionPanel.SetActive(false);

        wmExampleTextPanel.SetActive(false);

        step1Image.gameObject.SetActive(false);
        step2Image.gameObject.SetActive(false);
        wmGridRT.parent.gameObject.SetActive(false);
        wmNumberCounterText.transform.parent.gameObject.SetActive(false);
        continueButton.transform.parent.parent.gameObject.SetActive(false);

        wmHeadlineText.fontSize = 36;
        wmHeadlineText.alignment = TextAlignmentOptions.Center;
        TP.SetTextToMarker(wmHeadlineText, "WMMemorizeNumbers");

        lightbulbPanel.SetActive(true);
        wmNumberCounterText.text = "";

        yield return new WaitForSecondsRealtime((numbersToMemorize == 2) ? 5.0f : 2f);

        lightbulbPanel.SetActive(false);
        wmHeadlineText.text = "";

        yield return new WaitForSecondsRealtime(0.5f);

        // Reshuffles until the first digit is larger than the second, so the shown order is never
        // already ascending. For example, 7, 2, 5 is kept for length 3 and asked back as 2, 5, 7.
        do
        {
            numbers = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            numbers.MultiListShuffle();
        } while (numbers[0] < numbers[1]);

        numbers.RemoveRange(numbersToMemorize, numbers.Count - numbersToMemorize);

        wmHeadlineText.fontSize = 200;

        // Each digit shows at 200-point size for 1.5 seconds, then a 1-second blank.
        for (int i = 0; i < numbers.Count; i++)
        {
            TP.SetTextToValue(wmHeadlineText,numbers[i].ToString());
            yield return new UnityEngine.WaitForSecondsRealtime(1.5f);

            wmHeadlineText.text = "";
            yield return new UnityEngine.WaitForSecondsRealtime(1f);
        }

        SetWorkingMemoryStatus(WMState.WMRepo);
    }

    private IEnumerator ReproNumbers()
    {
        numberIdxToFind = 0;
        numWrongClicks = 0;

        wmGridRT.parent.gameObject.SetActive(true);
        wmNumberCounterText.transform.parent.gameObject.SetActive(true);

        // restore original button color after short wrong change
        foreach (Button btn in btnList)
        {
            // Recomputes each button's shape so a grey flash left from before is replaced.
            btn.gameObject.GetComponent<Shapes2D.Shape>().ComputeAndApply(false);
        }

        wmHeadlineText.fontSize = 36;
        TP.SetTextToMarker(wmHeadlineText, "WMClickNumbers");
        TP.SetTextToValue(wmNumberCounterText, String.Format(TP.GetValue("WMNumbersToGo"), (numbersToMemorize - numberIdxToFind).ToString()));

        // Taps are checked against this ascending order.
        numbers.Sort();

        // Waits until there are as many counted taps as digits.
        do
        {
            yield return null;
        } while (numberIdxToFind < numbersToMemorize);

        yield return new WaitForSecondsRealtime(0.5f);

        DS.currentResult.workingMemoryResult.numberCounts.Add(numbersToMemorize);
        DS.currentResult.workingMemoryResult.errorCounts.Add(numWrongClicks);

        // Error-free attempts add a digit, up to 8; reaching 9 ends the task. With errors, one
        // retry at the same length follows, and a second failure ends it.
        if (numWrongClicks == 0)
        {
            numbersToMemorize++;
            currentRepetition = 0;
            if (numbersToMemorize < 9)
            {
                SetWorkingMemoryStatus(WMState.WMMemorizeStart);
            }
            else
            {
                DS.currentResult.MarkSceeningTaskAsCompleted();
                ScreeningFinishedCallback?.Invoke();
            }

        }
        else
        {
            currentRepetition++;
            if (currentRepetition < 2)
            {
                SetWorkingMemoryStatus(WMState.WMMemorizeStart);
            }
            else
            {
                DS.currentResult.MarkSceeningTaskAsCompleted();
                ScreeningFinishedCallback?.Invoke();
            }
        }
    }

    private void Update()
    {
        // When the grid rect changes, nine cells go across, using two thirds of the width once the
        // instruction panel is hidden, each 1.5 times as tall as wide. For example, width 900 with
        // spacing 5 gives about 61.7 by 92.5. That frame returns early, so the step images are
        // placed on a later frame from the first button's actual size.
        Vector2 newSize = wmGridRT.GetSize();
        if (gridSize != newSize)
        {
            gridSize = newSize;

            float width = gridSize.x;
            if (!leftInstructionPanel.activeInHierarchy)
            {
                width *= 2.0f/3.0f;
            }

            float cellWidth = width / 9 - wmGrid.spacing.x;
            float cellHeight = cellWidth * 1.5f;

            wmGrid.cellSize = new Vector2(cellWidth, cellHeight);

            btnSize = Vector2.zero;
            return;
        }
        else if (btnList != null)
        {
            Vector2 newBtnSize = btnList[0].gameObject.GetComponent<RectTransform>().GetSize();
            if (btnSize != newBtnSize)
            {
                btnSize = newBtnSize;
                step1ImageRT.SetPosition(new Vector2(btnSize.x * 0.6f, btnSize.y));

                step2ImageRT.SetPosition(new Vector2(btnSize.x * 0.7f, btnSize.y)) ;

                float idealAspectRatio1 = step1Image.sprite.rect.width / step1Image.sprite.rect.height;
                float idealAspectRatio2 = step2Image.sprite.rect.width / step2Image.sprite.rect.height;
                // The step 1 image spans two buttons plus the gap, and its height follows its
                // sprite's aspect. Step 2 shares that height, and height2 is its width: the height
                // times step 2's aspect.
                float width = 2 * btnSize.x + wmGrid.spacing.x;
                float height = width / idealAspectRatio1;
                float height2 = height * idealAspectRatio2;
                step1ImageRT.SetSize(new Vector2(width, height));
                step2ImageRT.SetSize(new Vector2(height2, height));
            }

        }

        // Counts frames with any touch; frames that re-lay out the grid return before this line.
        ObdaRo.VISC.TotalTouchCount += (Input.touchCount > 0) ? 1 : 0;
    }
}
