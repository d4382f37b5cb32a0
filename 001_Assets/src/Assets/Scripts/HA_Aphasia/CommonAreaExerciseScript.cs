using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ObdaRo;

/// <summary>
/// Plain class, not a MonoBehaviour: Unity never calls Update here, so the owning script must call
/// it every frame.
/// </summary>
public class CommonAreaExerciseScript
{
	public bool exerciseWithDragDrop = true;
	public bool exchangeWithOtherDragsourceAllowed = true;
	public bool exerciseWithFinishedButton = true;
	// on most machines, font size 30 will fit into a drop field
	public int workAreaFontSize = 30;
	/// <summary>
	/// With font size 30 this gives 45.
	/// </summary>
	public float MaxLetterWidth { get { return workAreaFontSize * 1.5f; } }
	public float BUTTON_BORDER = 10;
	public float  LEFT_RIGHT_BORDER = 20;

	public List<string> errAndWarnList = new List<string>();
	// generic members
	//==========================
	public APHAConst.TargetArea scriptArea;
	public int scriptExerciseNo;
	public string areaMarker;
	public string headlineMarker;
	public string directionsMarker;
	public string exerciseMarker;
	public string patternMarker;
	public TextMeshProUGUI headlineText;
	public TextMeshProUGUI directionsText;
	public TextMeshProUGUI questionText;
	public Image questionImage;
	public List<Button> answerButtons;
	public bool neglectRight;
	public RectTransform playAreaRT;
	public Action<float, Vector2> OnAnswerClicked;
	public Action<Vector2, Vector2, bool, bool> ShowStartHint;
	public TextParser TP { get { return TextParser.Instance; } }
	public bool taskFinished = false;
	// some exercises need a canvasRectTransform but it is at different places
	// in different scenes, so get a reference while awaking
	public RectTransform canvasRectTransform;
	// this is a button the final one of most exercises, that cannot be clicked until the user has
	// finished the current exercise
	// purpose is to lead the user back to the therapy start scene
	// it is disabled during a drag and enabled again when all objects are at their destination
    public HeadAppButton finishedButton;
	public AutoContinueButton autoContinue;
    public bool firstTaskShowHint = false;
    // this script goes through all exercises and may contain pictureButtons needing images determined by a word
    // these exercises are registered, and after the exercise is ready to play, the words are asked for images
    // as word-parameter and the PictureButtons are filled with the images
    public List<string> wordsNeededImagesFor;

	// drag drop specific members
	// dragSourceImages: all objects/icons the player will pick and drag around
	// dropTargetImages: proposed locations where the dragobject will snap into position
	// a drop target is shown in a transparent color (see dropTargetImageColor)
	// gameobject names of drag sources start with DRAG_IMG_NAME, those of drop targets with DROP_TARGET_IMG_NAME
	public List<Image> dragSourceImages = new List<Image>();
	public List<Image> dropTargetImages = new List<Image>();
	public string DRAG_IMG_NAME = "DragImage";
	public string DROP_TARGET_IMG_NAME = "DropTargetImage";
    public int imageDropCount = 0;
	private bool dragging = false;
	private Vector3 dragSourcePosition;						// copy of transform of actual area when drag is initiated
	private RectTransform objectToDrag; 						// current area
	private RectTransform objectToDrop;                     // possible dropObject in mouse position
    public CommonVariant currentVariant;
    private Image objectToDragImage;
	private Image objectToDropImage;
	public Color32 dropTargetImageColor = new Color32(255,255,255,127);
	private List<RectTransform> returningObjects = new List<RectTransform>();
	private List<Vector3> returningObjectsSteps = new List<Vector3>();
	private List<Vector3> returningObjectsDests = new List<Vector3>();

	// constructor
	//============
	public CommonAreaExerciseScript(	APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
										RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked,
                                        Action <Vector2, Vector2, bool, bool> aShowStartHint)
	{
		scriptArea = aArea;
		scriptExerciseNo = aExerciseNo;
		neglectRight = aNeglectRight;
		playAreaRT = aPlayAreaRT;
		OnAnswerClicked = aOnAnswerClicked;
		ShowStartHint = aShowStartHint;
		// The enum value is shifted by one, so the value 0 gives "APHAArea1".
		areaMarker = "APHAArea" + ((int)(scriptArea + 1)).ToString();
		headlineMarker = "Headline" + scriptExerciseNo.ToString();
		directionsMarker = "Directions" + scriptExerciseNo.ToString();
		exerciseMarker = "Exercise" + scriptExerciseNo.ToString();
		patternMarker = "Pattern" + scriptExerciseNo.ToString();
		// Requires an object named "Canvas" in the scene at construction time.
		canvasRectTransform = GameObject.Find("Canvas").GetComponent<RectTransform>();
		errAndWarnList = new List<string>();
	}

	// the exercises were MonoBehaviours once and still call Destroy unqualified
	public static void Destroy(UnityEngine.Object obj) { UnityEngine.Object.Destroy(obj); }

	public virtual void ShowExercise()
	{
		Debug.LogError("CommonAreaExerciseScript ShowExercise isn't overridden");
	}
	public virtual int FillExercises()
	{
		Debug.LogError("CommonAreaExerciseScript FillExercises isn't overridden");
		return 0;
	}

	public virtual void EnableFinishedButton(bool enable)
	{
		if(finishedButton == null)
			return;
		finishedButton.gameObject.SetActive(enable);
		// Unity object truth test, so a destroyed AutoContinueButton counts as absent. The
		// duration is reset to 5 on every enable.
		if(autoContinue && enable)
		{
			autoContinue.Duration = 5;
			autoContinue.enabled = true;
		}
	}

	public void DisableAutoFinishClick()
	{
		if(autoContinue != null)
			autoContinue.enabled = false;	
	}

	public virtual void OnFinishedButtonClicked()
	{}

	public virtual bool AllAtDestination()
	{
		return false;
	}

    public virtual bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn)
	{
		fastDragReturn = false;
		// By default any drop onto a found target is accepted and animated.
		return  droppedObject != null;
	}

	public virtual void OnObjectDropped(RectTransform droppedObject)
	{}
	
	// main part of calculation is in scripted exercises
	public virtual void Update()
	{
		if(exerciseWithDragDrop)		// it is a drag'n'drop exercise
		{
			// this is a drag && drop exercise, so the mouse will be down a longer time on dragobjecs
			// and wait, until the gesture is done (mouse up)
			if(! taskFinished)		// no drag'n'drop once the task is finished
			{
				if (Input.GetMouseButtonDown(0) == true)	// left mouseclick
				{
					objectToDrag = GetDraggableTransformUnderMouse();
					// Objects still animating back cannot be picked up until they arrive.
					if (returningObjects.IndexOf(objectToDrag) > -1)
						objectToDrag = null;
					if (objectToDrag != null)
					{ 
						HA_UI_Helpers.RemoveAllEnlargedPictureButtons();
						dragging = true;
						// Moves the dragged object to the end of its parent so it is drawn above
						// its siblings.
						objectToDrag.SetAsLastSibling();
						dragSourcePosition = objectToDrag.localPosition;

						// define new color for image that is dragged around
						objectToDragImage
                            =  objectToDrag.GetComponent<Image>();
						objectToDragImage.raycastTarget = false; // so that it does not prevent detection of drop target
						objectToDragImage.color = GlobalConst.HACOLOR_GOLD;
						// Reads index 0, so dragSourceImages must hold at least one image once a
						// drag source can be picked. Picking the first source hides the start
						// hint.
						if(dragSourceImages[0].gameObject == objectToDrag.gameObject)
                            ShowStartHint(Vector2.zero, Vector2.zero, false, false);
						// Hidden for the whole drag and shown again only after an object arrives
						// and AllAtDestination reports true.
						EnableFinishedButton(false);
					}
				}
				if (dragging == true && objectToDrag != null)			//  2 - mouse move with drag item - move item
				{
					Vector3 mousepos = Input.mousePosition;
					// correct mouse position by screen resolution offset
					mousepos.x *= (canvasRectTransform.rect.width / Screen.width);
					mousepos.y *= (canvasRectTransform.rect.height / Screen.height);
					objectToDrag.SetPosition(mousepos, CoordinateSystem.AsChildOfCanvas);

					// Passing the dragged object keeps it from being reported as its own target
					// when exchanging.
					objectToDrop = GetDraggableTransformUnderMouse(objectToDrag.gameObject, exchangeWithOtherDragsourceAllowed);
					if (objectToDrop != null)				// dropobject is a button or image of valid drop point ?
                    {
						SetDropImageColors(true, objectToDrop);
						if(exchangeWithOtherDragsourceAllowed)
							SetDropImageColors(false, objectToDrop, objectToDrag);
					}
				}
				// end of drag: left mousebutton up
				// the dragged image moves to the drop target or back to its original position
				if (Input.GetMouseButtonUp(0) == true)				
				{
					if(objectToDrag != null)
					{
                        bool fastDragReturn;
                        // Number of frames in about half a second. For example, a smoothDeltaTime
                        // of 1/60 gives 30 steps, so each frame moves 1/30 of the distance.
                        float steps = Mathf.Round(1/Time.smoothDeltaTime/2);
                        // In the base version a true result implies objectToDrop is not null.
                        // Overrides must keep that, because objectToDrop is dereferenced right
                        // below.
                        if(DoDropObject(objectToDrag, objectToDrop, out fastDragReturn))
						{
							returningObjects.Add(objectToDrag);
							// Swap: the dragged object glides to the target while the target jumps
							// to the drag start position.
							returningObjectsSteps.Add((objectToDrop.localPosition - objectToDrag.localPosition) / steps);
							returningObjectsDests.Add(objectToDrop.localPosition);
							// the drop object takes the place the dragged object came from
							objectToDrop.localPosition = dragSourcePosition;
							Image dropImage = objectToDrop.gameObject.GetComponent<Image>();
							// An exchanged drag source goes back to white, a plain drop target
							// back to its translucent color.
							if(dragSourceImages.IndexOf(dropImage) > -1)
								dropImage.color = Color.white;
							else
								dropImage.color = dropTargetImageColor;
							imageDropCount++;
							// Only the first successful drop hides the start hint.
							if(imageDropCount == 1)
								ShowStartHint(Vector2.zero, Vector2.zero, false, false);
						}
                        else if(fastDragReturn)
                        {
                            // Snaps back at once, without animation. OnObjectDropped is not called
                            // for this object.
                            objectToDrag.localPosition = dragSourcePosition;
                        }
                        else
						{
							// A rejected drop animates back to the start. OnObjectDropped is still
							// called when it arrives, so overrides cannot assume a successful
							// drop.
							returningObjects.Add(objectToDrag);
							returningObjectsSteps.Add((dragSourcePosition - objectToDrag.localPosition) / steps);
							returningObjectsDests.Add(dragSourcePosition);
						}

						// the move to the destination is handled in "Update", based on required steps per second
						// reset current drag image color
						objectToDragImage.color = Color.white;
						objectToDrag = null;
						// objectToDragImage still refers to the released image here, even though
						// objectToDrag was cleared.
						objectToDragImage.raycastTarget = true;
					}
					// Reset on every mouse up, whether or not an object was picked.
					dragging = false;					// in drag mode as long as mousebutton is down
				}
			}
			// if there are transforms waiting for return, move them one step further
			if(returningObjects.Count > 0)
			{
				// Walks three parallel lists that must always be added to and removed from
				// together. The index advances only when nothing was removed, because RemoveAt
				// shifts the next entry into slot i.
				for(int i = 0; i < returningObjects.Count; )
				{
					Transform actObject = returningObjects[i];
					actObject.localPosition += returningObjectsSteps[i];
					// On arrival the position is set exactly to the destination to drop the
					// accumulated float error.
					if(Mathf.Abs((returningObjects[i].localPosition - returningObjectsDests[i]).magnitude) < 0.1f)
					{
						returningObjects[i].localPosition = returningObjectsDests[i];
						OnObjectDropped(returningObjects[i]);
						returningObjects.RemoveAt(i);
						returningObjectsSteps.RemoveAt(i);
						returningObjectsDests.RemoveAt(i);
						// Re-evaluated after every arrival, so the button appears once the last
						// object lands.
						EnableFinishedButton(AllAtDestination());
                    }
					else
                        i++;
				}
			}
		}
		// in EVERY training we now check for BackShortcut (usually ssecond-main-button, esc key)
		if(!SceneFader.instance.useCommonEscapeHandler && Input.GetButtonUp("Cancel"))
		{
			HA_UI_Helpers.RemoveAllEnlargedPictureButtons();
			SceneFader.instance.useCommonEscapeHandler = true;
		}
		return;
	}

	// if dropTargets is true: the drop target under the mouse is shown half transparent gold,
	// all other drop targets in dropTargetImageColor
	// if dropTargets is false: the drag source under the mouse is shown gold, all others white
	private void SetDropImageColors(bool dropTargets, RectTransform objectToSet, RectTransform objectInDrag = null)
	{
		List<Image> imagesList;
		if(dropTargets)
			imagesList = dropTargetImages;
		else
			imagesList =dragSourceImages;
		foreach(Image image in imagesList)
		{
			if(image.gameObject.GetComponent<RectTransform>() == objectToSet)
			{
				if(dropTargets)
				{
					image.color = GlobalConst.HACOLOR_GOLD_50ALPHA;
				}
				else
				{
					image.color = GlobalConst.HACOLOR_GOLD;
				}
				Button actBtn = image.gameObject.GetComponent<Button>();
				if(actBtn != null)
				{
					ColorBlock cb = actBtn.colors;				// make image-buttons look highlighted
					cb.normalColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
					actBtn.colors = cb;
				}
			}
			else
			{
				if(objectInDrag == null || image.gameObject != objectInDrag.gameObject)		// the image in drag keeps its color
				{
					if(dropTargets)
					{
						image.color = dropTargetImageColor;
					}
					else
						image.color = Color.white;
					Button actBtn = image.gameObject.GetComponent<Button>();
					if(actBtn != null)
					{
						ColorBlock cb = actBtn.colors;
						cb.normalColor = Color.white;
						actBtn.colors = cb;
					}
				}
			}
		}
	}

    // 1 - GRAPHICS RAYCASTER: returns a list of objects
    // ================================================ 
    private List<RaycastResult> GetObjectsUnderMouse()
	{
		PointerEventData ped = new PointerEventData(EventSystem.current);
		ped.position = Input.mousePosition;

		List<RaycastResult> hits = new List<RaycastResult>();

		EventSystem.current.RaycastAll(ped, hits);

		// Returns null rather than an empty list when nothing is hit.
		if(hits.Count > 0)
			return hits;
		return null;
	}

	private RectTransform GetDraggableTransformUnderMouse(GameObject imageInDrag = null,
                                 bool exchangeWithOtherDragSourceAllowed = false)
	{
		bool beforeDrag = imageInDrag == null;
		bool inDrag = !beforeDrag;

		List<RaycastResult> objectsUnderMouse = GetObjectsUnderMouse();
		if(objectsUnderMouse != null)
		{
			// RaycastAll returns hits sorted front to back. The first blocking hit (speak,
			// picture, enlarged or still returning object) ends the search and yields null.
			foreach(RaycastResult hit in objectsUnderMouse)
			{
				string oname = hit.gameObject.name;
				if(oname == HA_UI_Helpers.SPEAK_BUTTON_NAME || oname == HA_UI_Helpers.PICTURE_BUTTON_NAME)
					break;
				if(oname == HA_UI_Helpers.ENLARGED_PICTURE_BUTTON_NAME)
					break;
				RectTransform hitRect = hit.gameObject.GetComponent<RectTransform>();
				if(returningObjects.Contains(hitRect))
					break;
				// IndexOf == 0 means the name starts with the prefix, e.g. "DragImage3" matches.
				if(beforeDrag && oname.IndexOf(DRAG_IMG_NAME) == 0)
					return hitRect;
				if(inDrag)
				{
					if(oname.IndexOf(DROP_TARGET_IMG_NAME) == 0
						|| (exchangeWithOtherDragSourceAllowed
									&& hit.gameObject != imageInDrag
									&& oname.IndexOf(DRAG_IMG_NAME) == 0))
                        return hit.gameObject.GetComponent<RectTransform>();
				}
            }
		}
		return null;
	}

    /// <summary>
    /// Coroutine. Null or empty word lists end it at once. Each entry is reduced to its image part
    /// and duplicates are removed, so list order is not kept.
    /// </summary>
    public IEnumerator RequestImagelistForWords()
    {
        if(wordsNeededImagesFor == null || wordsNeededImagesFor.Count <= 0)
            yield break;

        // keep only the image part of each entry
        for(int getStringsIdx = 0; getStringsIdx < wordsNeededImagesFor.Count; getStringsIdx++)
        {
            string dummy1, imageWord;
            HA_UI_Helpers.DivideIntoWordAndImagepart(wordsNeededImagesFor[getStringsIdx], out dummy1, out imageWord);
            wordsNeededImagesFor[getStringsIdx] = imageWord;
        }
        HashSet<string> textWordHash = new HashSet<string>(wordsNeededImagesFor);
        wordsNeededImagesFor = new List<string>(textWordHash);

         yield return ImgHelper.getImgPool_APHA(UserDataSaver.instance.choosenUser, wordsNeededImagesFor, delegate(ImgPool_APHA newPool)
        {
            ActivatePictureButtons(newPool);
        });
    }
    
    // pictureButtons may be inactive at start, with some attribute set which word it needs images for.
    // after imagelist is asked for, try to get images and fill them into these buttons
    private void ActivatePictureButtons(ImgPool_APHA imagePoolForWords)
    {
        if(wordsNeededImagesFor == null || playAreaRT == null)
            return;
        // true includes inactive buttons, which is where the waiting picture buttons are.
        APHAPictureButton[] apbMembers = playAreaRT.gameObject.GetComponentsInChildren<APHAPictureButton>(true);
        foreach(string imageWord in wordsNeededImagesFor)
        { 
            // Buttons whose word has no images in the pool stay inactive.
            if(imagePoolForWords.hasImgsForWord(imageWord))
            {
                foreach(APHAPictureButton apButton in apbMembers)
                {
                    string dummy1, pictureWord;
                    HA_UI_Helpers.DivideIntoWordAndImagepart(apButton.pictureName, out dummy1, out pictureWord);
                    if(pictureWord == imageWord)
                    {
                        apButton.pictures = imagePoolForWords.forWord(imageWord);
                        apButton.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Produces "&lt;warn marker&gt; text at scene 'APHAArea1', marker 'Exercise2'". The entry is
	/// kept in errAndWarnList and also returned.
	/// </summary>
	public string SaveWarning(string warning)
	{
		string wrn = string.Format("{0} {1} at scene '{2}', marker '{3}'", CheckLanguageAssetSceneScript.WARN_MARKER,
				warning, areaMarker, exerciseMarker);
		errAndWarnList.Add(wrn);
		return wrn;
	}

	public string SaveError(string error)
	{
		string err = string.Format("{0} {1} at scene '{2}', marker '{3}'",  CheckLanguageAssetSceneScript.ERR_MARKER,
				error, areaMarker, exerciseMarker);
		errAndWarnList.Add(err);
		return err;
	}
}
