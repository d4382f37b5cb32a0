/*
 * Lets the user zoom and pan an Image or RawImage inside its parent with the mouse wheel, a
 * one-finger drag and a two-finger pinch. InitializeSize centres the image and scales it to cover
 * the parent, and that scale becomes scaleMin, so zooming never shrinks the image below covering.
 * Each scale change keeps the image's position relative to its size, then ClampImageToParent pulls
 * it back so no empty border shows. A double click raises OnImageDoubleclickResize when the image
 * is at fit scale, or otherwise resets it to fit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HAExtensionMethods;

public class UIZoomImage : MonoBehaviour, IScrollHandler, IPointerDownHandler
{
  [SerializeField]
  private float zoomSpeed = 0.1f;

  [SerializeField]
  private float scaleMax = 10f;//Maximum scale.

  [SerializeField]
  private bool scrollToTopLeft;

  public System.Action OnImageDoubleclickResize;

  /// <summary>
  /// Set by InitializeSize to the covering scale.
  /// </summary>
  private float scaleMin;//Minimum scale.

  private RectTransform imageRT;//The images Recttransform.

  private Vector2 imageSize;//The images current size delta.
  private Vector2 parentSize;//The Images parents size delta.

  private float currentScaleFactor;//Initial scale value.

  private Image myImage;
  private RawImage rawImage;

  //Double click stuff, similar to InputField
  private float interval = 0.4f;
  private float lastClick;

  public void Awake()
  {
    myImage = GetComponent<Image>();
    imageRT = GetComponent<RectTransform>();

    rawImage = GetComponent<RawImage>();

    InitializeSize();
  }

  public void InitializeSize(bool fitToImageWidth = false)
  {
    // Centre anchors and pivot make a localPosition of zero put the image's centre on the parent's
    // centre, which the clamp and the relative-position maths assume.
    imageRT.anchorMin = new Vector2(0.5f, 0.5f);
    imageRT.anchorMax = new Vector2(0.5f, 0.5f);
    imageRT.pivot = new Vector2(0.5f, 0.5f);

    imageRT.localPosition = Vector3.zero;
    imageRT.localScale = Vector3.one;


    Texture tex;
    if (myImage == null)
    {
      if (rawImage == null)
        return;
      tex = rawImage.texture;
    }
    else
    {
      if (myImage.sprite == null)
        return;
      tex = myImage.sprite.texture;
      // Native size makes the rect match the sprite's pixels, so the scale factor maps texture
      // pixels straight to parent units.
      myImage.SetNativeSize();
    }

    if (tex == null)
      return;

    imageSize = new Vector2(tex.width, tex.height);
    RectTransform parentRT = (RectTransform)imageRT.parent;
    parentSize = parentRT.GlobalSize();

    float scaleX = parentSize.x / imageSize.x;
    float scaleY = parentSize.y / imageSize.y;
    // The larger factor covers the parent: a 400x400 image in an 800x600 parent gives scaleX 2 and
    // scaleY 1.5, so 2 is used and the image overflows by 200 vertically. fitToImageWidth forces
    // the width factor.
    if (scaleX > scaleY || fitToImageWidth)
      currentScaleFactor = scaleX;
    else
      currentScaleFactor = scaleY;
    Debug.Log("currentScaleFactor is " + currentScaleFactor);
    imageRT.localScale = new Vector3(currentScaleFactor, currentScaleFactor, currentScaleFactor);

    scaleMin = currentScaleFactor;

    ClampImageToParent();
  }

  public void OnScroll(PointerEventData eventData)
  {
    float delta = eventData.scrollDelta.y * zoomSpeed;

    ChangeImageScale(delta);
  }

  void Update()
  {
    switch (Input.touchCount)
    {
      case 1:
        {
          Touch finger0 = Input.GetTouch(0);

          // One finger pans by its movement since the last frame.
          imageRT.localPosition += new Vector3(finger0.deltaPosition.x, finger0.deltaPosition.y);

          ClampImageToParent();
        }
        break;
      case 2:
        {
          //two finger zoom
          Touch finger0 = Input.GetTouch(0);
          Touch finger1 = Input.GetTouch(1);

          Vector2 lastFingerPosition0 = finger0.position - finger0.deltaPosition;
          Vector2 lastFingerPosition1 = finger1.position - finger1.deltaPosition;

          float lastMagnitude = (lastFingerPosition0 - lastFingerPosition1).magnitude;
          float magnitude = (finger0.position - finger1.position).magnitude;

          // Positive when the fingers move apart, which zooms in; the extra 0.05 scales pixel
          // distances down compared with wheel steps.
          float diff = -lastMagnitude + magnitude;

          ChangeImageScale(diff * zoomSpeed * 0.05f);
        }
        break;
    }
  }
  
  public void OnPointerDown(PointerEventData eventData)
  {
    // A second press within interval seconds of the last one counts as a double click.
    if (lastClick + interval > Time.time)
    {
      if (currentScaleFactor == scaleMin && OnImageDoubleclickResize != null)
      {
        //image has correct size, but user double clicked ==> he resized it on purpose ==> let him edit it
        OnImageDoubleclickResize();
      }
      else
      {
        //resize image to fit parent
        ChangeImageScale(scaleMin - currentScaleFactor);
      }
    }

    lastClick = Time.time;
  }

  private void ChangeImageScale(float delta)
  {
    if (delta == 0)
      return;

    Vector2 imageScale = imageSize * currentScaleFactor;
    // The position is stored as a fraction of the scaled size, so the same image point stays at
    // the parent's centre: at x 100 with a scaled width of 800, doubling the scale moves it to
    // 200.
    Vector2 oldRelPos = new Vector2(imageRT.localPosition.x / imageScale.x, imageRT.localPosition.y / imageScale.y);//save old rel. pos

    currentScaleFactor = Mathf.Clamp(currentScaleFactor + delta, scaleMin, scaleMax);//set new scale on image.
    imageRT.localScale = new Vector3(currentScaleFactor, currentScaleFactor, currentScaleFactor);

    Vector2 newImageScale = imageSize * currentScaleFactor;
    imageRT.localPosition = new Vector3(oldRelPos.x * newImageScale.x, oldRelPos.y * newImageScale.y);//update with old rel. pos.

    ClampImageToParent();
  }


  //Keep the image from leaving an empty area at any corner of the parent.
  private void ClampImageToParent()
  {
    // Half the overflow on each axis: an 800x800 image in an 800x600 parent gives diff (0, 100),
    // so x is held at 0 and y stays within -100..100.
    Vector2 diff = (imageSize * currentScaleFactor - parentSize) / 2;

    if (scrollToTopLeft)
    {
      // Aligns the image's left edge with the parent's left edge and its top edge with the
      // parent's top edge.
      imageRT.localPosition = new Vector3(diff.x, -diff.y);
    }
    else
    {
      imageRT.localPosition = new Vector3(
          Mathf.Clamp(imageRT.localPosition.x, -diff.x, diff.x),
          Mathf.Clamp(imageRT.localPosition.y, -diff.y, diff.y));
    }

  }
}
