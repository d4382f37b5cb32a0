/*
 * Click-speed training on two square buttons, where the green one is the target and the target
 * swaps after each accepted click. Time from pointer down to click under 250 ms shrinks both
 * buttons by 5 percent. A slow click above 400 ms or a drag grows them by 5 percent, capped at
 * 100. Once the size reaches 30 percent, the next fast click ends training and shows the continue
 * button. Update re-lays out both buttons whenever the parent's size or the percentage changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Shapes2D;
using System;

using static RteExtensionMethods;

public class VISCClickTrainingScript : MonoBehaviour
{  
  [SerializeField]
  private Shape leftTrainButton, rightTrainButton;
  [SerializeField]
  private TextMeshProUGUI trainExplanationText, trainFeedbackText;
  [SerializeField]
  private GameObject continueButton;

  // the positions and sizes of go are calculated from the size of this RT
  private RectTransform leftTrainButtonRT, rightTrainButtonRT, btnParentRT;
  
  /// <summary>
  /// Button side as a percent of the parent's shorter side, moved in steps of 5 between 30 and 100.
  /// </summary>
  int sizePercent = 100;     // in percent
  private void Awake()
  {
    leftTrainButtonRT = leftTrainButton.gameObject.GetComponent<RectTransform>();
    rightTrainButtonRT = rightTrainButton.gameObject.GetComponent<RectTransform>();
    btnParentRT = rightTrainButtonRT.parent.gameObject.GetComponent<RectTransform>();
    trainFeedbackText.text = string.Empty;
  }
  private void OnEnable()
  {
    // Each enable restarts at full size with the left button as target.
    sizePercent = 100;

    currentClickable = leftTrainButton.gameObject;
    ChangeColors();
  }

  /// <summary>
  /// Milliseconds: below goodBorder is fast, above badBorder is slow, anything between is middle.
  /// </summary>
  int goodBorder = 250;
  int badBorder = 400;
  private Color clickColor = Color.green, noClickColor = new Color32(192, 192, 192, 255);

  private void ChangeColors()
  {
    leftTrainButton.settings.fillColor = leftTrainButton.gameObject == currentClickable ? clickColor : noClickColor;
    rightTrainButton.settings.fillColor = rightTrainButton.gameObject == currentClickable ? clickColor : noClickColor;
  }

  private void ExchangeCurrentClickable()
  {
    if ( currentClickable == leftTrainButton.gameObject )
    {
      currentClickable = rightTrainButton.gameObject;
    } else
    {
      currentClickable = leftTrainButton.gameObject;
    }
    ChangeColors();
  }

  GameObject currentClickable;
  DateTime downTime;
  bool lastTryWasDrag;


  public void OnPointerDown(BaseEventData data)
  {
    downTime = DateTime.Now;
    lastTryWasDrag = false;
  }

  TextParser TP { get => TextParser.Instance; }

  public void OnPointerClick( BaseEventData data)
  {
    PointerEventData d = (PointerEventData)data;
    // click on clickable of right kind?
    if ( d.pointerPress == currentClickable && !lastTryWasDrag)
    {
      int diff = Convert.ToInt32((DateTime.Now - downTime).TotalMilliseconds);
      Debug.Log("Clicktime ms: " + diff);
      String feedbackColor = "green", feedbackMiddle = "#D0D000", feedbackBad = "red";
      String feedback = TP.GetValue("Feedback ClickTime");
      if (diff < goodBorder)
      {
        // Starting from 100, fourteen fast clicks shrink the buttons to 30; the fifteenth fast
        // click ends training.
        if (sizePercent > 30)
        {
          sizePercent -= 5;
          feedback = String.Format(feedback, diff, feedbackColor, TP.GetValue("Feedback Good"));
        } else
        {
          // When training ends, the feedback panel (the feedback text's grandparent) is hidden, so
          // the unformatted feedback string is never seen.
          trainExplanationText.text = TP.GetValue("TrainEnds");
          trainExplanationText.alignment = TextAlignmentOptions.Center;
          trainExplanationText.fontStyle = FontStyles.Bold;
          continueButton.SetActive(true);
          trainFeedbackText.transform.parent.parent.gameObject.SetActive(false);
        }
      } else if (diff > badBorder && sizePercent < 100)
      {
        sizePercent += 5;
        feedback = String.Format(feedback, diff, feedbackBad, TP.GetValue("Feedback Bad"));
      } else
      {
        feedback = String.Format(feedback, diff, feedbackMiddle, TP.GetValue("Feedback Middle")); 
      }
      trainFeedbackText.text = feedback;
      
      // The target also swaps on the click that ends training.
      ExchangeCurrentClickable();
    }
  }

  public void OnBeginDrag(BaseEventData data)
  {
    PointerEventData d = (PointerEventData)data;
    // drag on clickable of right kind?
    if (d.pointerPress == currentClickable)
    {
      // Flags the drag so the click on release is ignored; OnPointerDown clears the flag.
      lastTryWasDrag = true;
      trainFeedbackText.text = TP.GetValue("Feedback Dragged");
      if (sizePercent < 100)
      {
        sizePercent += 5;
      }
    }
  }

  Vector2 lastSize = Vector2.zero;
  int lastPercent;
  private void Update()
  {
    Vector2 curSize = btnParentRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
    // lastPercent starts at 0, so the first frame always lays out.
    if ( lastSize != curSize || lastPercent != sizePercent)
    {
      lastSize = curSize;
      lastPercent = sizePercent;

      // Example: a parent of 800x400 at 50 percent gives a side of 200, both buttons 200x200, and
      // an offset of (300, 100) that centers such a square in the parent's rectangle.
      float quadroSide = Mathf.Min(lastSize.x, lastSize.y);
      Vector2 leftTrBtnSize = new Vector2(quadroSide, quadroSide) * lastPercent / 100f;
      leftTrainButtonRT.SetSize(leftTrBtnSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
      rightTrainButtonRT.SetSize(leftTrBtnSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
      Vector2 oneBtnRemain = (lastSize - leftTrBtnSize)/2f;
      leftTrainButtonRT.SetPosition( oneBtnRemain, CoordinateSystem.IgnoreAnchorsAndPivot, false);
      rightTrainButtonRT.SetPosition( oneBtnRemain, CoordinateSystem.IgnoreAnchorsAndPivot, false);
    }
  }
}
