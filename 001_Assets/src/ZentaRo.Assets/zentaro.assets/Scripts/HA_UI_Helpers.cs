/*
 * Builds Unity UI elements in code (anchored rect transforms, legacy Text and TextMeshPro labels,
 * images, buttons, input fields and letter tiles) and can attach speak and picture buttons to a
 * label. Text creation first splits a marker-enclosed picture name off the text, then builds the
 * rect through CreateRectTransform, then lets AddSpeakButtonToText and AddPictureButtonToText
 * place child buttons inside the label's rect and narrow it. Clicking a picture button opens an
 * overlay in the "Play Area" with a headline, an enlarged picture, a close button and browse
 * arrows. It also starts coroutines on TextParser.Instance that fill the button's imgTiles list.
 * Static state is shared between calls: the picture-button switch, and the last parent and image
 * of the progress indicator, so that repeated calls for one parent reuse one bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Shapes2D;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/*
    Class that contains functions that create simple UI objects
    and gather related functions in one place.
    All coordinates are Screen coordinates.
        However, viewpoint changes with aParent
    Only use and Create Unity (2019.2.x) UI items, no GUI.
*/
public static class HA_UI_Helpers
{
	/// <summary>
	/// Speak buttons get this name; AddPictureButtonToText and MoveButtonsToTextBorders find the
	/// speak button among a label's children by this exact name, so changing it changes which
	/// objects they move.
	/// </summary>
	public static string SPEAK_BUTTON_NAME = "SpeakButton";
	/// <summary>
	/// Picture buttons get this name; MoveButtonsToTextBorders and RemoveAllEnlargedPictureButtons
	/// match on it when they look for picture buttons.
	/// </summary>
	public static string PICTURE_BUTTON_NAME = "PictureButton";
	/// <summary>
	/// The overlay root created on a picture click gets this name, and
	/// RemoveAllEnlargedPictureButtons destroys every object under the Play Area that carries it.
	/// </summary>
	public static string ENLARGED_PICTURE_BUTTON_NAME = "EnlargedPictureButton";
	/// <summary>
	/// Global switch: while false, AddPictureButtonToText returns at once, so no picture button is
	/// made even when a caller asks for one.
	/// </summary>
	public static bool globWithPictureButton = true;
	//
	public const float MAX_BTN_SIZE = 50f;


	// abbreviation
	static TextParser TP { get { return TextParser.Instance; } }


	#region create objects

	/// <summary>
	/// <param name="aParent">Parent RectTransform</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// </summary>
	public static RectTransform CreateRectTransform(GameObject aParent, string aName, Vector2 topLeft, Vector2 aSize)
	{
		GameObject rect = new GameObject(aName);
		RectTransform rectrT = rect.AddComponent<RectTransform>();
		// worldPositionStays is false, so the local values set below count relative to the parent
		// and are not converted from world space.
		rect.transform.SetParent(aParent.transform, false);
		// anchor in top left corner
		rectrT.anchorMin = new Vector2(0, 1);
		// Anchors and pivot both at (0, 1) make anchoredPosition measure the rect's top-left
		// corner from the parent's top-left corner, and make sizeDelta equal the rect's size in
		// pixels.
		rectrT.anchorMax = new Vector2(0, 1);
		rectrT.pivot = new Vector2(0, 1);
		// Unity's y axis points up, so the downward topLeft.y is negated: topLeft (10, 20) becomes
		// anchoredPosition (10, -20).
		rectrT.anchoredPosition = new Vector3(topLeft.x, -topLeft.y, 0);
		rectrT.sizeDelta = aSize;
		return rectrT;
	}

	public static Vector2 GetCenterScreenCoors(this GameObject go)
	{
		// Throws ArgumentException when the object is null or has no RectTransform.
		if (go == null) throw new ArgumentException("Parameter cannot be null", "go");
		RectTransform rt = go.GetComponent<RectTransform>();
		if (rt == null) throw new ArgumentException("Parameter has no RectTransform", "go");
		//
		Vector2 localCenter = new Vector2(rt.anchoredPosition.x + rt.sizeDelta.x / 2, rt.anchoredPosition.y - rt.sizeDelta.y / 2);
		RectTransform parentRT = rt.transform.parent.gameObject.GetComponent<RectTransform>();
		// Adds only the direct parent's anchoredPosition, one level up, and expects that parent to
		// have a RectTransform.
		Vector2 globalCenter = localCenter + new Vector2(parentRT.anchoredPosition.x, parentRT.anchoredPosition.y);
		return globalCenter;
	}


	// --------------------------------------------
	// Create Text
	// --------------------------------------------

	/// <summary>
	/// <param name="aParent">Parent RectTransform</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="aText">Text</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// </summary>
	public static Text CreateText(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool withSpeakButton,
		bool withPictureButton,
		int maxFontSize,
		TextAnchor aAlignment,
		FontStyle aFontStyle = FontStyle.Normal,
		bool fitContent = false,
		string aPictureName = null,
		bool fitParent = false
	)
	{
		string wordPart, imagePart;
		// Without markers both parts equal the whole text, so a picture name left empty by the
		// caller becomes the full text; with markers only the enclosed part names the picture and
		// the rest is displayed.
		DivideIntoWordAndImagepart(aText, out wordPart, out imagePart);
		aText = wordPart;

		// Null text becomes empty here, so the Trim call in the speak-button check below works on
		// it.
		aText = aText ?? string.Empty;
		if (string.IsNullOrEmpty(aPictureName)) aPictureName = imagePart;

		RectTransform rectT = CreateRectTransform(aParent, aName, topLeft, aSize);
		Text text = rectT.gameObject.AddComponent<Text>();
		text.font = TP.allTextsFont;
		text.color = new Color32(50, 50, 50, 255);
		// Best fit shrinks the font between 5 and maxFontSize to fit the rect; with fitContent it
		// is off, so the ContentSizeFitter grows the rect around the text at maxFontSize instead.
		text.resizeTextForBestFit = !fitContent;
		text.resizeTextMaxSize = maxFontSize;
		text.resizeTextMinSize = 5;
		text.fontSize = maxFontSize;
		text.alignment = aAlignment;
		text.supportRichText = true;
		text.fontStyle = aFontStyle;

		text.text = TextParser.GetScreenText(aText);

		if (fitContent)
		{
			// Without horizontal wrapping the preferred width is the width of the unwrapped line,
			// so the fitter makes the rect as wide as the text.
			text.horizontalOverflow = HorizontalWrapMode.Overflow;
			ContentSizeFitter fitter = rectT.gameObject.AddComponent<ContentSizeFitter>();
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		}

		if (fitParent)
		{
			// Spreads the anchors over the parent's corners so the label stretches with it;
			// position and size are taken from the parent's current rect.
			RectTransform parentLTRT = aParent.GetComponent<RectTransform>();
			rectT.localPosition = new Vector2(parentLTRT.rect.width / 2, parentLTRT.rect.height / 2);
			rectT.sizeDelta = new Vector2(parentLTRT.rect.width, parentLTRT.rect.height);
			rectT.anchorMin = Vector2.zero;
			rectT.anchorMax = Vector2.one;
		}

		// The button side is the shorter side of the requested size, capped at MAX_BTN_SIZE:
		// 300x40 gives 40, and 300x120 gives 50.
		float buttonAreaSize = Mathf.Min(aSize.x, aSize.y);
		buttonAreaSize = Mathf.Min(buttonAreaSize, HA_UI_Helpers.MAX_BTN_SIZE);
		// No speak button is added for blank text, since there would be nothing to speak.
		if (withSpeakButton && aText.Trim().Length > 0)
		{
			AddSpeakButtonToText(text.gameObject, buttonAreaSize);
		}
		if (withPictureButton)
		{
			// Even when requested, this adds nothing while globWithPictureButton is false.
			AddPictureButtonToText(text.gameObject, buttonAreaSize, aPictureName);
		}

		return text;
	}
	// -
	public static TextAlignmentOptions TextAnchor2TextAlignmentOptions(TextAnchor aTextAnchor)
	{
		// Maps each of the nine legacy anchors to its TextMeshPro counterpart; the middle row maps
		// to Left, Center and Right, which TextMeshPro centers vertically, and any other value
		// falls back to Center.
		switch (aTextAnchor)
		{
			case TextAnchor.LowerLeft:
				return TextAlignmentOptions.BottomLeft;
			case TextAnchor.LowerCenter:
				return TextAlignmentOptions.Bottom;
			case TextAnchor.LowerRight:
				return TextAlignmentOptions.BottomRight;

			case TextAnchor.MiddleLeft:
				return TextAlignmentOptions.Left;
			case TextAnchor.MiddleCenter:
				return TextAlignmentOptions.Center;
			case TextAnchor.MiddleRight:
				return TextAlignmentOptions.Right;

			case TextAnchor.UpperLeft:
				return TextAlignmentOptions.TopLeft;
			case TextAnchor.UpperCenter:
				return TextAlignmentOptions.Top;
			case TextAnchor.UpperRight:
				return TextAlignmentOptions.TopRight;

			default:
				return TextAlignmentOptions.Center;
		}
	}
	// -
	public static TextAnchor TextAnchorToTextAlignmentOptions(TextAlignmentOptions textAlignment)
	{
		// Converts a TextMeshPro alignment back to a legacy TextAnchor; only the nine basic
		// alignments are mapped, and any other alignment, such as the justified or baseline
		// variants, logs a warning and yields UpperLeft.
		switch (textAlignment)
		{
			case TextAlignmentOptions.Left:
				return TextAnchor.MiddleLeft;
			case TextAlignmentOptions.Right:
				return TextAnchor.MiddleRight;
			case TextAlignmentOptions.Top:
				return TextAnchor.UpperCenter;
			case TextAlignmentOptions.Bottom:
				return TextAnchor.LowerCenter;
			case TextAlignmentOptions.Center:
				return TextAnchor.MiddleCenter;
			case TextAlignmentOptions.BottomLeft:
				return TextAnchor.LowerLeft;
			case TextAlignmentOptions.BottomRight:
				return TextAnchor.LowerRight;
			case TextAlignmentOptions.TopLeft:
				return TextAnchor.UpperLeft;
			case TextAlignmentOptions.TopRight:
				return TextAnchor.UpperRight;
			default:
				Debug.LogWarning("Unhandled text anchor " + textAlignment.ToString());
				return TextAnchor.UpperLeft;
		}
	}
	/// <summary>
	/// <param name="aParent">Parent GameObject</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="aText">Text</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// </summary>
	public static TextMeshProUGUI CreateTMP(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool withSpeakButton,
		bool withPictureButton,
		int maxFontSize,
		TextAlignmentOptions aAlignment = TextAlignmentOptions.Center,
		FontStyles aFontStyle = FontStyles.Normal,
		bool fitContent = false,
		string aPictureName = null,
		bool fitParent = false,
		bool? enableAutoSizing = null,
		string atRuntimeToUpdatePivot = null
	)
	{
		// The whole build sits in this try, so any exception is logged together with the text and
		// the method returns null; callers must expect null, as the overload further down does.
		try
		{
			string wordPart, imagePart;
			DivideIntoWordAndImagepart(aText, out wordPart, out imagePart);
			aText = wordPart;

			aText = aText ?? string.Empty;
			if (string.IsNullOrEmpty(aPictureName)) aPictureName = imagePart;

			RectTransform rectT = CreateRectTransform(aParent, aName, topLeft, aSize);
			TextMeshProUGUI TMPtext = rectT.gameObject.AddComponent<TextMeshProUGUI>();
			TMPtext.font = TP.allTMPsFont;
			TMPtext.color = new Color32(50, 50, 50, 255);
			// An explicit enableAutoSizing wins; otherwise auto sizing is on unless the rect is
			// fitted to its content.
			TMPtext.enableAutoSizing = enableAutoSizing ?? !fitContent;
			// Any non-null string centers the pivot; the string's content is not read.
			if (atRuntimeToUpdatePivot != null) rectT.pivot = new Vector2(0.5f, 0.5f);
			TMPtext.fontSizeMax = maxFontSize;
			TMPtext.fontSizeMin = 5;
			TMPtext.fontSize = maxFontSize;
			TMPtext.alignment = aAlignment;
			TMPtext.fontStyle = aFontStyle;
			TMPtext.text = TextParser.GetScreenText(aText);
			if (fitContent)
			{
				TMPtext.overflowMode = TextOverflowModes.Overflow;
				ContentSizeFitter fitter = rectT.gameObject.AddComponent<ContentSizeFitter>();
				fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			}

			if (fitParent)
			{
				// Anchors are stretched first and the canvases are forced to update, so the
				// parent's size read next reflects the current layout before the label takes that
				// size at offset zero.
				rectT.anchorMin = Vector2.zero;
				rectT.anchorMax = Vector2.one;
				Canvas.ForceUpdateCanvases();
				RectTransform parentLTRT = aParent.GetComponent<RectTransform>();
				rectT.SetSize(parentLTRT.GetSize(), CoordinateSystem.IgnoreAnchorsAndPivot, false);
				rectT.anchoredPosition = Vector3.zero;
			}

			// Same button sizing as in CreateText: the shorter requested side, capped at
			// MAX_BTN_SIZE.
			float buttonAreaSize = Mathf.Min(aSize.x, aSize.y);
			buttonAreaSize = Mathf.Min(buttonAreaSize, HA_UI_Helpers.MAX_BTN_SIZE);
			if (withSpeakButton && aText.Trim().Length > 0)
			{
				AddSpeakButtonToText(TMPtext.gameObject, buttonAreaSize);
			}
			if (withPictureButton)
			{
				AddPictureButtonToText(TMPtext.gameObject, buttonAreaSize, aPictureName);
			}

			return TMPtext;
		}
		catch (Exception e)
		{
			Debug.LogError(string.Format("Exception at {0}, text: {1}, exception: {2}",
				"HA_UI_Helpers.CreateTMP", aText, e.Message));
			return null;
		}
	}

	public static void AddSpeakButtonToText(GameObject aText, float aBtnSize = HA_UI_Helpers.MAX_BTN_SIZE)
	{
		RectTransform textRT = aText.GetComponent<RectTransform>();
		Vector2 btnSize = new Vector2(aBtnSize, aBtnSize);
		// The button goes in the top-right corner: x is the label width minus the button side and
		// y is 0, so a 300x40 label with 40 px buttons puts it at (260, 0).
		Vector2 btnPosition = textRT.sizeDelta - btnSize;
		btnPosition.y = 0;
		// speak button
		Text textText = aText.GetComponent<Text>();
		string textToSpeak;
		// Legacy Text is checked first, then TextMeshPro; a label with neither gets no speak
		// button.
		if (textText != null)
		{
			// we use a UnityEngine.UI.Text
			textToSpeak = textText.text;
		}
		else
		{
			// we support UnityEngine.UI.Text and TMPro.TextMeshProUGUI
			TextMeshProUGUI textTMP = aText.GetComponent<TextMeshProUGUI>();
			if (textTMP != null)
			{
				textToSpeak = textTMP.text;
			}
			else
			{
				return;
			}
		}
		// The click closure holds the text as read above, so a click speaks the label as it was
		// when the button was added, not any later change to it. With no picture name,
		// CreateButton adds a plain Button here.
		Button speakButton = CreateButton(aText, SPEAK_BUTTON_NAME, null, btnPosition, btnSize, false, false, 0,
			TextAlignmentOptions.Bottom, new Color32(128, 128, 128, 128),
			false, GetResourceSprite("SpeechIconWhite", "Sprites/Main/Elements/Buttons"),
			() =>
			{
				Debug.Log("speaking " + textToSpeak);
				TP.Silence();
				TP.AddTextToSpeakList(textToSpeak);
			},
			null
		);
		// ColorBlock is a struct, so it is copied, changed and assigned back; changing
		// speakButton.colors in place would have no effect.
		ColorBlock colors = speakButton.colors;
		colors.highlightedColor = GlobalConst.HACOLOR_GOLD_50ALPHA;
		speakButton.colors = colors;

		RectTransform rt = aText.GetComponent<RectTransform>();
		// Only labels shorter than two button rows lose one button width, so their text does not
		// run under the button; taller labels keep their full width.
		if (rt.rect.height < 2 * aBtnSize)
		{
			// "reserve the place" for speakButton
			rt.sizeDelta -= new Vector2(aBtnSize, 0);
		}
	}
	public static void AddPictureButtonToText(GameObject aText, float aBtnSize = HA_UI_Helpers.MAX_BTN_SIZE, string aPictureName = null)
	{
		if (globWithPictureButton == false) return;

		RectTransform textRT = aText.GetComponent<RectTransform>();
		Vector2 btnSize = new Vector2(aBtnSize, aBtnSize);
		// The picture button goes in the bottom-left corner: for a 300x120 label with 50 px
		// buttons, topLeft is (0, 70).
		Vector2 btnPosition = textRT.sizeDelta - btnSize;
		btnPosition.x = 0;

		string pictureName = aPictureName;
		// With no picture name, the legacy Text component's content is used as the name.
		if (string.IsNullOrEmpty(pictureName)) pictureName = aText.GetComponent<Text>().text;

		// Declared before creation so the click closure can capture it; the assignment below
		// completes before any click can reach the closure.
		APHAPictureButton pictureButton = null;
		try
		{
			// The cast relies on CreateButton adding an APHAPictureButton, which it does when the
			// picture name is non-empty; any exception raised while building is only logged.
			pictureButton = (APHAPictureButton)CreateButton(
				aText,
				PICTURE_BUTTON_NAME,
				null,
				btnPosition,
				btnSize,
				false,
				false,
				0, // maxFontSize,
				TextAlignmentOptions.Bottom,
				new Color32(128, 128, 128, 128),
				false,
				GetResourceSprite("PictureIconWhite", "Sprites/Main/Elements/Buttons"),
				() =>
				{
					OnPictureButtonClickedNew(pictureName, pictureButton, aText);
				},
				pictureName
			);

			pictureButton.pictureName = pictureName;
			ColorBlock colors = pictureButton.colors;
			colors.highlightedColor = GlobalConst.HACOLOR_GOLD_50ALPHA;
			pictureButton.colors = colors;
			// The button starts hidden; the overlay close actions and
			// RemoveAllEnlargedPictureButtons are the shown places that show it again.
			pictureButton.gameObject.SetActive(false);

			RectTransform rt = aText.GetComponent<RectTransform>();
			// For short labels the label moves right by one button and narrows by the same amount.
			// Child buttons move with it, so both buttons are shifted back left. Example: a 300 px
			// label at x 0 with 40 px buttons, speak added first, is 260 wide with the speak
			// button at 260; it now sits at 40 with width 220, the picture button at -40 (absolute
			// 0) and the speak button at 220 (absolute 260), so both keep their places beside the
			// text.
			if (rt.rect.height < 2 * aBtnSize)
			{
				// "reserve the place" for pictureButton
				// move the text to the floor at the button row
				rt.anchoredPosition += new Vector2(aBtnSize, 0);
				rt.sizeDelta -= new Vector2(aBtnSize, 0);
				// move the pictureButton to the floor
				pictureButton.GetComponent<RectTransform>().anchoredPosition -= new Vector2(aBtnSize, 0);
				{
					// Searches all descendants, including the label itself, and moves only the
					// first object with the speak-button name.
					RectTransform[] rts = aText.GetComponentsInChildren<RectTransform>();
					foreach (RectTransform temp in rts)
					{
						if (temp.name == SPEAK_BUTTON_NAME)
						{
							temp.anchoredPosition -= new Vector2(aBtnSize, 0);
							break;
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	/// <summary>
	/// Builds the enlarged-picture overlay over the whole Play Area; both close paths undo exactly
	/// three things: the overlay, the hidden picture button and the escape-handler flag.
	/// </summary>
	private static void OnPictureButtonClickedNew(string pictureName, APHAPictureButton pictureButton, GameObject aText)
	{
		Debug.Log("picture " + pictureName);

		#region guts
		// Found by name, so the scene needs an active object called "Play Area".
		GameObject playArea = GameObject.Find("Play Area");
		Vector2 paSize = playArea.GetComponent<RectTransform>().GetSize();
		float paWidth = paSize.x;
		float paHeight = paSize.y;

		// The close button is a square one fifteenth of the play-area width, 3 px from the
		// top-right corner: a width of 900 gives 60 px at (837, 3).
		Vector2 coSize = new Vector2(paWidth / 15, paWidth / 15);
		Vector2 closeTopLeft = new Vector2(paWidth - 3 - coSize.x, 3);

		// Full-size background that becomes the root of everything built below, so destroying it
		// closes the whole overlay.
		Image bgImage = CreateImage(playArea, ENLARGED_PICTURE_BUTTON_NAME,
			TP.headAppBgElements, Vector2.zero, paSize,
			Color.white, false);

		// 3 px margin on each side of the overlay's inner area.
		Vector2 innerBGSize = paSize - new Vector2(6, 6);
		Vector2 headlineTextSize = Vector2.zero;
		string fieldH = string.Empty;
		Text textText = aText.GetComponent<Text>();
		if (textText != null)
		{
			// we use a UnityEngine.UI.Text
			fieldH = textText.text;
		}
		else
		{
			// we support UnityEngine.UI.Text and TMPro.TextMeshProUGUI
			TextMeshProUGUI textTMP = aText.GetComponent<TextMeshProUGUI>();
			if (textTMP != null)
			{
				fieldH = textTMP.text;
			}
		}

		fieldH = fieldH.Trim() + "   ";
		int tagStart, tagEnd;
		// do not screen
		tagStart = fieldH.IndexOf(TextParser.BOLD_START_MARKER);
		tagEnd = fieldH.IndexOf(TextParser.BOLD_END_MARKER);
		if (tagStart > -1 && (tagEnd > tagStart + TextParser.BOLD_START_MARKER.Length))
		{
			fieldH = fieldH.Substring(tagStart + TextParser.BOLD_START_MARKER.Length,
				tagEnd - tagStart - TextParser.BOLD_START_MARKER.Length) + "   ";
		}

		if (!string.IsNullOrEmpty(fieldH))
		{
			// trial and error to ensure that the headline capsule is not too tall and not too low
			int fontSize = 50;
			TextMeshProUGUI headlineText;
			while (true)
			{
				headlineText = CreateTMP(
					bgImage.gameObject, "Headline",
					fieldH,
					Vector2.zero, innerBGSize,
					true,     // speak button
					false,    // picture button
					fontSize, // maxFontSize,
					TextAlignmentOptions.Center,
					FontStyles.Normal,
					true    // true to fit content
				);
				// Forces layout so the ContentSizeFitter has set sizeDelta before the width is
				// measured.
				Canvas.ForceUpdateCanvases();
				RectTransform rtHt = headlineText.gameObject.GetComponent<RectTransform>();
				// Centers the headline horizontally at the top of the inner area.
				rtHt.anchoredPosition = new Vector2((innerBGSize.x - rtHt.sizeDelta.x) / 2, 0);
				headlineTextSize = rtHt.sizeDelta;
				// check for further trial
				if (headlineTextSize.x > innerBGSize.x - coSize.x
					&& fontSize > 10)
				{
					// Unity's Destroy takes effect at the end of the frame, so discarded attempts
					// stay in the hierarchy until then.
					GameObject.Destroy(headlineText.gameObject);
					headlineText = null;
					fontSize--;
				}
				if (headlineText != null) break;
			}

			// after MoveButtonsToTextBorders() the speak-button
			// and/or the picture-button are at the horizontal bounds
			// of the text (headlineText), i.e. a little broader
			// than the headlineText.
			MoveButtonsToTextBorders(headlineText);
		}

		// The height left under the headline becomes the side of a square picture area, centered
		// horizontally 3 px below the headline: an inner height of 594 with a 60 px headline gives
		// a 534 px square.
		float smallMarignV = innerBGSize.y - headlineTextSize.y;
		Vector2 enlargedBtnSize = new Vector2(smallMarignV, smallMarignV);
		Vector2 paEPBTopLeft = new Vector2((paWidth - smallMarignV) / 2, headlineTextSize.y + 3);

		// The original picture button stays hidden while the overlay is open.
		pictureButton.gameObject.SetActive(false);

		// else  new EnlargedPictureButton
		Button enlargedPictureButton = null;
		string downloadingText = null;
		// With no tile loaded yet, a waiting message is shown on the enlarged button: debug builds
		// name the picture, other builds use the "DownloadingPictures" text from TextParser.
		if (pictureButton.imgTiles.Count <= 0)
		{
			if (Debug.isDebugBuild)
			{
				downloadingText = "a picture of\n\n\"" + pictureName + "\"\n\nis downloaded.";
			}
			else
			{
				downloadingText = TP.GetValue("DownloadingPictures");
			}
		}
		// OnClick just remove the BGElement
		// no further action necessary as the image button takes that
		SceneFader.instance.useCommonEscapeHandler = false;
		// Clicking anywhere on the enlarged picture closes the overlay, just like the close
		// button.
		enlargedPictureButton = CreateButton(
			bgImage.gameObject,
			"Inner" + ENLARGED_PICTURE_BUTTON_NAME,
			downloadingText,
			paEPBTopLeft, enlargedBtnSize,
			false, false, 30,
			TextAlignmentOptions.Center,
			Color.white,
			false,
			null,
			() =>
			{
				GameObject.Destroy(bgImage.gameObject);
				pictureButton.gameObject.SetActive(true);
				SceneFader.instance.useCommonEscapeHandler = true;
			},
			null
		);

		//
		Vector2 picButtonPosition = enlargedBtnSize - new Vector2(8, 8);
		int currentImgIdx = 0;
		Sprite sprite;
		Color32 color;
		// Without tiles, a faint wait icon is shown; otherwise the first tile is shown on a black
		// background.
		if (pictureButton.imgTiles.Count <= 0)
		{
			sprite = GetResourceSprite("Icon_Wait", "Sprites/Main/Elements/Buttons");
			color = new Color32(255, 255, 255, 32);
		}
		else
		{
			sprite = pictureButton.imgTiles[currentImgIdx].GetSprite();
			color = Color.white;
			enlargedPictureButton.gameObject.GetComponent<Image>().color = Color.black;
		}

		Sprite maskSprite = Resources.Load<Sprite>("Sprites/Main/Elements/RoundRectMask");
		// The mask is centered by the (enlargedBtnSize - picButtonPosition) / 2 offset, which is
		// (4, 4).
		Image pictureMask = CreateImage(enlargedPictureButton.gameObject, "PictureMask",
			maskSprite,
			(enlargedBtnSize - picButtonPosition) / 2, picButtonPosition,
			Color.white, true, null);
		// As the first sibling the mask is drawn before the waiting text, so the text stays on
		// top; showMaskGraphic false clips the picture to the mask sprite's shape without drawing
		// the mask itself.
		pictureMask.transform.SetAsFirstSibling();
		pictureMask.gameObject.AddComponent<Mask>().showMaskGraphic = false;

		// image at button
		Image pictureAtButton = CreateImage(pictureMask.gameObject, "PictureAtButton",
			sprite,
			Vector2.zero, picButtonPosition,
			color, true, null);
		// Stretches the picture over the whole mask with zero offsets.
		RectTransform pabRT = pictureAtButton.gameObject.GetComponent<RectTransform>();
		pabRT.anchorMin = Vector2.zero;
		pabRT.anchorMax = Vector2.one;
		pabRT.pivot = new Vector2(0.5f, 0.5f);
		pabRT.offsetMin = Vector2.zero;
		pabRT.offsetMax = Vector2.zero;

		var selectColors = enlargedPictureButton.colors;
		// White highlight replaces the gold one that CreateButton sets, so hovering does not tint
		// the picture.
		selectColors.highlightedColor = Color.white;
		enlargedPictureButton.colors = selectColors;
		HeadAppButton closeImgBtn = CreateHeadAppButton(
			bgImage.gameObject, "ImgCloseBtn", "X",
			closeTopLeft, coSize, false, false, 50,
			TextAlignmentOptions.Center, Color.white, false, null,
			() =>
			{
				GameObject.Destroy(bgImage.gameObject);
				pictureButton.gameObject.SetActive(true);
				SceneFader.instance.useCommonEscapeHandler = true;
			},
			null
		);
		HABranding.BrandSelectable(closeImgBtn);

		// ◀︎ ▶︎
		Vector2 toLeftBtnPos = new Vector2(paWidth / 14, paWidth / 7);
		// The arrows are paWidth/14 wide and paWidth/7 tall, just left and right of the picture
		// square and centered vertically: a width of 840 gives 60x120 buttons at y = (paHeight -
		// 120) / 2.
		Vector2 toLeftBtnTopLeft = new Vector2(paEPBTopLeft.x - toLeftBtnPos.x, (paHeight - toLeftBtnPos.y) / 2);
		Vector2 toRightBtnTopLeft = new Vector2(paEPBTopLeft.x + enlargedBtnSize.x, (paHeight - toLeftBtnPos.y) / 2);

		// Both are declared first so each click closure can reach the other button; by the time
		// any click runs, both are assigned.
		Button toLeftButton = null;
		Button toRightButton = null;
		toLeftButton = CreateHeadAppButton(
			bgImage.gameObject, "ToLeftBtn", "<",
			toLeftBtnTopLeft, toLeftBtnPos, false, false, 70,
			TextAlignmentOptions.Center, Color.white, false, null,
			() => {
				// "<" steps forward through imgTiles and wraps to 0 after the last tile;
				// currentImgIdx is a captured local shared by both arrows.
				currentImgIdx++;
				if (currentImgIdx >= pictureButton.imgTiles.Count)
				{
					currentImgIdx = 0;
				}
				pictureAtButton.sprite = pictureButton.imgTiles[currentImgIdx].GetSprite();
				toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
				toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
			},
			null
		);
		HABranding.BrandSelectable(toLeftButton);

		toRightButton = CreateHeadAppButton(
			bgImage.gameObject, "ToLeftBtn", ">",
			toRightBtnTopLeft, toLeftBtnPos, false, false, 70,
			TextAlignmentOptions.Center, Color.white, false, null,
			() => {
				// ">" steps backward and wraps from 0 to the last tile.
				currentImgIdx--;
				if (currentImgIdx < 0)
				{
					currentImgIdx = pictureButton.imgTiles.Count - 1;
				}
				pictureAtButton.sprite = pictureButton.imgTiles[currentImgIdx].GetSprite();
				toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
				toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
			},
			null
		);
		HABranding.BrandSelectable(toRightButton);
		// The arrows are shown only when more than one tile is loaded; the download callbacks
		// below reapply this rule.
		toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
		toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);


		// Stops the hint animation only when the named training-scene object and its script exist.
		GameObject speakObj = GameObject.Find("APHATrainingScene Scripts");
		if (speakObj != null)
		{
			APHATrainingSceneScript speakScript = speakObj.GetComponent<APHATrainingSceneScript>();
			if (speakScript != null)
			{
				speakScript.StopHintAnimation();
			}
		}

		// The class is static and cannot run coroutines, so they run on the TextParser instance.
		TP.StartCoroutine(DownloadFirstPictureFromServer(pictureButton, new Action<ObdaRo.ImgTile>((imgTile) =>
		{
			// Unity's overloaded == reports destroyed objects as null, so this returns when the
			// user has already closed the overlay.
			if (enlargedPictureButton == null) return;// be sure that the picture is still active;
													   // e.g. the image container could be destroyed already by the user

			TextMeshProUGUI temp = enlargedPictureButton.GetComponentInChildren<TextMeshProUGUI>();
			if (temp != null)
			{
				temp.gameObject.SetActive(false);
			}

			if (pictureAtButton == null) return;// be sure that the picture is still active
												// e.g. the image container could be destroyed already by the user

			Vector2 picfMaskSizeDelta = pictureMask.gameObject.transform.parent.gameObject
				.GetComponent<RectTransform>().sizeDelta;
			picfMaskSizeDelta -= new Vector2(8, 8);
			RectTransform picfMaskTR = pictureMask.gameObject.GetComponent<RectTransform>();
			picfMaskTR.anchoredPosition = new Vector2(4, -4);
			picfMaskTR.sizeDelta = picfMaskSizeDelta;
			//
			pictureAtButton.color = Color.white;
			pictureAtButton.sprite = imgTile.GetSprite();
			enlargedPictureButton.gameObject.GetComponent<Image>().color = Color.black;
			toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
			toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
			// After the first tile is shown, the remaining tiles are fetched; the null checks
			// cover an overlay that is closed before they arrive.
			TP.StartCoroutine(DownloadOtherPicturesFromServer(pictureButton, pictureAtButton, () =>
			{
				if (toLeftButton != null)
					toLeftButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
				if (toRightButton != null)
					toRightButton.gameObject.SetActive(pictureButton.imgTiles.Count > 1);
			}));
		})));
		#endregion donuts
	}

	static IEnumerator DownloadFirstPictureFromServer(APHAPictureButton btn, Action<ObdaRo.ImgTile> tilesDownloadedCallback)
	{
		// Without a picture source nothing is fetched and the callback never runs, so the overlay
		// keeps its waiting state.
		if (btn.pictures == null) yield break;

		if (btn.imgTiles.Count > 0)
		{
			// we have alredy the first picture
			tilesDownloadedCallback(btn.imgTiles[0]);
			yield break;
		}

		yield return btn.pictures.GetImageTiles(1, (tileList) =>
		{
			// Adds the downloaded tile only if imgTiles is still empty, so the first tile is not
			// stored twice when the list was filled while waiting.
			if (btn.imgTiles.Count == 0)
			{
				btn.imgTiles.Add(tileList[0]);
			}
			tilesDownloadedCallback(btn.imgTiles[0]);
		});
	}

	static IEnumerator DownloadOtherPicturesFromServer(APHAPictureButton btn, Image image, Action doneCallback)
	{
		// allPicturesDownloadedAlready makes later clicks on the same button skip this download.
		if (btn.pictures == null || btn.allPicturesDownloadedAlready) yield break;

		int imgTileCount = btn.pictures.GetImgTileCount();
		// The first tile was fetched separately, so one fewer is requested: a count of 4 asks for
		// 3; a count of 0 or 1 just sets the flag.
		int numOfTilesToDownload = imgTileCount - 1;
		if (numOfTilesToDownload <= 0)
		{
			btn.allPicturesDownloadedAlready = true;
			yield break;
		}

		yield return btn.pictures.GetImageTiles(numOfTilesToDownload, (tiles) =>
		{
			// The flag is set before the result is checked, so an empty result also ends
			// downloading for this button and hides the image.
			btn.allPicturesDownloadedAlready = true;
			if (tiles == null || tiles.Count == 0)
			{
				Debug.LogError("GetImageTiles_APHA has returned NULL for ");
				image.gameObject.SetActive(false);
				return;
			}
			btn.imgTiles.AddRange(tiles);
			doneCallback();
		});
	}
	public static void RemoveAllEnlargedPictureButtons()
	{
		GameObject playArea = GameObject.Find("Play Area");
		RectTransform[] rts = playArea.GetComponentsInChildren<RectTransform>();

		for (int i = 0; i < rts.Length; i++)
		{
			// Destroys every overlay under the Play Area, found by its fixed name.
			if (rts[i].gameObject.name == ENLARGED_PICTURE_BUTTON_NAME)
				GameObject.Destroy(rts[i].gameObject);
		}

		// The true argument includes inactive objects, so hidden picture buttons with a picture
		// source are found and shown again.
		APHAPictureButton[] btns = playArea.GetComponentsInChildren<APHAPictureButton>(true);
		for (int i = 0; i < btns.Length; i++)
		{
			if (btns[i].gameObject.name == PICTURE_BUTTON_NAME && btns[i].pictures != null)
				btns[i].gameObject.SetActive(true);
		}
	}


	/// <summary>
	/// <param name="aParent">Parent RectTransform</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="aSprite">Sprite</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// <param name="aColor">Sprite color</param> 
	/// <param name="simple">True if Image should simly scale image, false if should allow cut off corners)</param> 
	/// </summary>
	public static Image CreateImage(
		GameObject aParent, string aName, Sprite aSprite,
		Vector2 topLeft, Vector2 aSize,
		Color color, bool simple = false, Shape.UserProps shapeProps = null)
	{
		// With shape props, the Shapes2D Shape draws the element, and the sprite, color and simple
		// arguments are not applied.
		Color aColor = color;
		RectTransform rT = CreateRectTransform(aParent, aName, topLeft, aSize);
		Image img = rT.gameObject.AddComponent<Image>();
		//
		if (shapeProps != null)
		{
			Shape shape = rT.gameObject.AddComponent<Shape>();
			shape.settings = shapeProps;
		}
		else
		{
			img.sprite = aSprite;
			img.color = aColor;
			if (simple)
			{
				// Simple keeps the sprite's aspect ratio; Sliced draws it as a nine-slice with its
				// center filled, so it stretches to any size.
				img.type = Image.Type.Simple;
				img.preserveAspect = true;
			}
			else
			{
				img.type = Image.Type.Sliced;
				img.fillCenter = true;
			}
		}

		return img;
	}
	public static Image CreateImage(
			GameObject aParent, string aName, string aResName,
			Vector2 topLeft, Vector2 aSize,
			Color aColor, bool simple
		)
	{
		// Looks up the sprite by resource name via GetResourceSprite, searching the default button
		// atlas.
		return CreateImage(aParent, aName, GetResourceSprite(aResName, "Sprites/Main/Elements/Buttons"),
			topLeft, aSize, aColor, simple);
	}
	public static Image CreateImage(GameObject aParent, string aName, Sprite aSprite, Vector2 topLeft, Vector2 aSize)
	{
		return CreateImage(aParent, aName, aSprite, topLeft, aSize, Color.white, false);
	}
	public static Sprite GetResourceSprite(string aResName, string spriteAtlasName = "Sprites/Main/Elements/Buttons")
	{
		// Tries a direct Resources path first, then scans the atlas's sprites for the first one
		// with that name; returns null if neither matches.
		Sprite rc = Resources.Load<Sprite>(aResName);
		if (rc == null)
		{
			Sprite[] sprites = Resources.LoadAll<Sprite>(spriteAtlasName);
			foreach (var temp in sprites)
			{
				if (temp.name == aResName)
				{
					rc = temp;
					break;
				}
			}
		}

		return rc;
	}


	/// <summary>
	/// <param name="aParent">Parent RectTransform</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="aText">Button text</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// <param name="shaddow">True if button should have a light shade (mostly same as other buttrons), otherwise it's plain</param> 
	/// <param name="aSprite">alternative sprite</param> 
	/// <param name="onButtonClick">Click event</param> 
	/// </summary>
	public static Button CreateButton(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool withSpeakButton,
		bool withPictureButton,
		int maxFontSize,
		TextAlignmentOptions aAlignment,
		Color aColor,
		bool shaddow, Sprite aSprite,
		UnityAction onButtonClick,
		string aPictureName
	)
	{
		if (aSprite == null)
		{
			// Without a sprite, the background comes from TextParser: the shadowed one or the
			// plain element background.
			aSprite = shaddow ? TP.headAppBgButtonsH : TP.headAppBgElements;
		}
		Image img = CreateImage(aParent, aName, aSprite, topLeft, aSize, aColor, false);
		Button buttonRef = null;
		// A non-empty picture name makes the button an APHAPictureButton carrying that name;
		// otherwise it is a plain Button.
		if (!string.IsNullOrEmpty(aPictureName))
		{
			buttonRef = img.gameObject.AddComponent<APHAPictureButton>();
			((APHAPictureButton)buttonRef).pictureName = aPictureName;
		}
		else
		{
			buttonRef = img.gameObject.AddComponent<Button>();
		}
		var selectColors = buttonRef.colors;
		// The normal color equals the image tint, so the resting button shows aColor, and hovering
		// turns it gold.
		selectColors.normalColor = aColor;
		selectColors.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
		buttonRef.colors = selectColors;

		if (!string.IsNullOrEmpty(aText))
		{
			// The label is inset 3 px on each side and, with a shadow, shrinks 10 px more: a
			// 100x50 button gives 94x44, or 84x34 with a shadow. The label receives the speak and
			// picture flags and the picture name, so it can carry its own buttons.
			Vector2 buttTextOffset = new Vector2(3, 3); // normal button outline
			Vector2 buttonTextSize = aSize - 2f * buttTextOffset;
			if (shaddow)
			{
				buttonTextSize -= new Vector2(10, 10);
			}
			CreateTMP(img.gameObject, "ButtonText", aText, buttTextOffset, buttonTextSize,
				withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyles.Normal, false, aPictureName);
		}

		if (onButtonClick != null)
		{
			buttonRef.onClick.AddListener(onButtonClick);
		}
		return buttonRef;
	}
	public static HeadAppButton CreateHeadAppButton(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool withSpeakButton,
		bool withPictureButton,
		int maxFontSize,
		TextAlignmentOptions aAlignment,
		Color aColor,
		bool shaddow,
		Sprite aSprite,
		UnityAction onButtonClick,
		string aPictureName = null
	)
	{
		// Because shape props are passed below, CreateImage draws a rounded, outlined Shape
		// instead of using this sprite.
		if (aSprite == null)
		{
			aSprite = shaddow ? TP.headAppBgButtonsH : TP.headAppBgElements;
		}
		Shape.UserProps shaprProps = new Shape.UserProps()
		{
			roundness = 5,
			outlineSize = 2f,
		};
		Image img = CreateImage(aParent, aName, aSprite, topLeft, aSize, aColor, false, shaprProps);
		Button buttonRef = null;
		if (!string.IsNullOrEmpty(aPictureName))
		{
			buttonRef = img.gameObject.AddComponent<APHAPictureButton>();
			((APHAPictureButton)buttonRef).pictureName = aPictureName;
		}
		else
		{
			buttonRef = img.gameObject.AddComponent<HeadAppButton>();
		}
		// Branding is applied to the button before its label and click action are added.
		HABranding.BrandSelectable(buttonRef);

		if (!string.IsNullOrEmpty(aText))
		{
			Vector2 buttTextOffset = new Vector2(3, 3); // normal button outline
			Vector2 buttonTextSize = aSize - 2f * buttTextOffset;
			CreateTMP(img.gameObject, "ButtonText", aText, buttTextOffset, buttonTextSize,
				withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyles.Normal, false, aPictureName);
		}

		if (onButtonClick != null)
		{
			buttonRef.onClick.AddListener(onButtonClick);
		}
		// Returns the component cast to HeadAppButton; with no picture name this is the
		// HeadAppButton added above.
		return (HeadAppButton)buttonRef;
	}
	public static Button CreateButtonTMP(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool withSpeakButton,
		bool withPictureButton,
		int maxFontSize,
		TextAlignmentOptions aAlignment,
		Color aColor,
		bool shaddow,
		Sprite aSprite,
		UnityAction onButtonClick,
		string aPictureName
	)
	{
		if (aSprite == null)
		{
			aSprite = shaddow ? TP.headAppBgButtonsH : TP.headAppBgElements;
		}
		Image img = CreateImage(aParent, aName, aSprite, topLeft, aSize, aColor, false);
		Button buttonRef = null;
		if (!string.IsNullOrEmpty(aPictureName))
		{
			buttonRef = img.gameObject.AddComponent<APHAPictureButton>();
			((APHAPictureButton)buttonRef).pictureName = aPictureName;
		}
		else
		{
			buttonRef = img.gameObject.AddComponent<Button>();
		}
		var selectColors = buttonRef.colors;
		selectColors.normalColor = aColor;
		selectColors.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
		buttonRef.colors = selectColors;

		if (!string.IsNullOrEmpty(aText))
		{
			// The vertical layout group sizes the label, so the zero position and 1x1 size passed
			// below are replaced by the layout; the padding is 10 px, or 20 px at right and bottom
			// with a shadow.
			var verticalLayout = img.gameObject.AddComponent<VerticalLayoutGroup>();
			verticalLayout.childControlWidth = true;
			verticalLayout.childControlHeight = true;
			verticalLayout.padding.left = 10;
			verticalLayout.padding.top = 10;
			verticalLayout.padding.right = shaddow ? 20 : 10;
			verticalLayout.padding.bottom = shaddow ? 20 : 10;

			CreateTMP(img.gameObject, "Button Text", aText, Vector2.zero, Vector2.one,
				withSpeakButton, withPictureButton, maxFontSize, aAlignment, FontStyles.Normal, false, aPictureName);
		}

		if (onButtonClick != null)
		{
			buttonRef.onClick.AddListener(onButtonClick);
		}
		return buttonRef;
	}
	public static HeadAppButton CreateHeadAppButton(GameObject aParent, string aName,
		HeadAppButton.ButtonDescription aButtonDescription,
		Vector2 topLeft, Vector2 aSize)
	{
		// Instantiates the "Prefabs/Main/White Button" prefab under the parent; the prefab must
		// contain a HeadAppButton component.
		GameObject go = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Main/White Button") as GameObject, aParent.transform);
		go.name = aName;
		HeadAppButton resultButton = go.GetComponent<HeadAppButton>();
		resultButton.buttonDescription = aButtonDescription;
		RectTransform rtGo = go.GetComponent<RectTransform>();
		rtGo.SetPosition(topLeft);
		rtGo.SetSize(aSize);
		AutoContinueButton acButton = go.GetComponent<AutoContinueButton>();
		return resultButton;
	}


	/// <summary>
	/// <param name="aParent">Parent RectTransform</param>
	/// <param name="aName">Name of the GameObject</param> 
	/// <param name="aText">Text of InputField</param> 
	/// <param name="aPlaceholderText">Placeholtext of InputField</param> 
	/// <param name="topLeft">Top left corner relative to the parent's top left corner, in pixels</param> 
	/// <param name="aSize">Size in pixels</param> 
	/// </summary>
	public static InputField CreateInputField(GameObject aParent, string aName,
		string aText, string aPlaceholderText,
		Vector2 topLeft, Vector2 aSize, int maxFontSize)
	{
		Image img = CreateImage(aParent, aName, TP.headAppBgElements, topLeft, aSize, Color.white, false);
		InputField resultField = img.gameObject.AddComponent<InputField>();
		// The text and placeholder are legacy Text labels inset 3 px, with no speak or picture
		// buttons.
		resultField.textComponent = CreateText(img.gameObject, aName + "Text", aText,
			topLeft: new Vector2(3, 3), aSize: aSize - new Vector2(6, 6),
			withSpeakButton: false, withPictureButton: false,
			maxFontSize, TextAnchor.MiddleLeft);
		Text IFText = resultField.textComponent;
		((Text)(IFText)).supportRichText = false;
		resultField.placeholder = CreateText(img.gameObject, aName + "Placeholder", aPlaceholderText,
			topLeft: new Vector2(3, 3), aSize: aSize - new Vector2(6, 6),
			withSpeakButton: false, withPictureButton: false,
			maxFontSize, TextAnchor.MiddleLeft, aFontStyle: FontStyle.Italic);
		((Text)resultField.placeholder).color = new Color32(50, 50, 50, 128);
		((Text)resultField.placeholder).supportRichText = false;

		// Assigned after the text component is set so the InputField shows it; this replaces the
		// label text that CreateText passed through GetScreenText.
		resultField.text = aText;

		return resultField;
	}

	public static CharacterInfo GetCharInfo(char aChar, Font aFont, int aTextFontSize, out int updatedTextFontSize)
	{
		updatedTextFontSize = aTextFontSize;

		// Looks for the glyph at exactly the requested size first.
		foreach (CharacterInfo val in aFont.characterInfo)
		{
			if (val.index == (int)aChar && val.size == aTextFontSize)
			{
				return val;
			}
		}

		// if we do not find the required character in Font.characterInfo,
		// we try neighbour fontSizes
		int i = 1;
		// Then tries sizes alternately above and below, while the lower size stays above 9: for 14
		// it tries 15, 13, 16, 12, 17, 11, 18, 10. Sizes of 10 or less get no neighbour search at
		// all.
		while (aTextFontSize - i > 9)
		{
			int fs = aTextFontSize + i;
			foreach (CharacterInfo val in aFont.characterInfo)
			{
				if (val.index == (int)aChar && val.size == fs)
				{
					updatedTextFontSize = fs;
					return val;
				}
			}
			fs = aTextFontSize - i;
			foreach (CharacterInfo val in aFont.characterInfo)
			{
				if (val.index == (int)aChar && val.size == fs)
				{
					updatedTextFontSize = fs;
					return val;
				}
			}
			i++;
		}

		// When nothing matches, the default CharacterInfo is returned, whose advance is 0, and the
		// font size is left unchanged.
		return default(CharacterInfo);
	}

	public static Vector2 GetTextDimensions(Text aText)
	{
		RectTransform trans = aText.gameObject.GetComponent<RectTransform>();
		// The size is saved because the forced fit below changes it; it is restored before
		// returning.
		Vector2 saveSizeDelta = trans.sizeDelta;

		ContentSizeFitter fitter = aText.gameObject.GetComponent<ContentSizeFitter>();
		// fitterCreated is true when a fitter already existed; only a fitter added here is removed
		// afterwards, and its original modes are restored either way.
		bool fitterCreated = (fitter != null);
		if (!fitterCreated)
		{
			fitter = aText.gameObject.AddComponent<ContentSizeFitter>();
		}
		ContentSizeFitter.FitMode saveHM = fitter.horizontalFit;
		ContentSizeFitter.FitMode saveVM = fitter.verticalFit;
		fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

		// Forces layout so the fitter has applied the preferred size before it is read.
		Canvas.ForceUpdateCanvases();
		Vector2 resultingSizeDelta = trans.sizeDelta;

		fitter.horizontalFit = saveHM;
		fitter.verticalFit = saveVM;
		if (!fitterCreated)
		{
			GameObject.Destroy(fitter);
		}
		trans.sizeDelta = saveSizeDelta;
		return resultingSizeDelta;
	}

	public static Image CreateLetterImage(GameObject aParent, char aLetter, string aButtonName,
		Vector2 aTopLeft, Font aFont, int aTextFontSize, float aButtonHeight, out int aButtonWidth,
		UnityAction onButtonClick, out int newTextFontSize)
	{
		CharacterInfo charInfo = GetCharInfo(aLetter, aFont, aTextFontSize, out newTextFontSize);
		// The tile width is the glyph's advance at the possibly adjusted font size; the caller
		// receives both values through the out parameters.
		aButtonWidth = charInfo.advance;
		Vector2 btnSize = new Vector2(aButtonWidth, aButtonHeight);
		RectTransform btnRect = CreateRectTransform(aParent, aButtonName, aTopLeft, btnSize);
		Image colorImg = btnRect.gameObject.AddComponent<Image>();
		colorImg.color = Color.white;

		if (onButtonClick != null)
		{
			Button btn = btnRect.gameObject.AddComponent<Button>();
			var selectColors = btn.colors;
			selectColors.normalColor = Color.white;
			selectColors.highlightedColor = GlobalConst.HACOLOR_GOLD_BTNHIGHLIGHT;
			btn.colors = selectColors;

			btn.onClick.AddListener(onButtonClick);
		}

		// it's ugly, but so far, it's the best way;
		//    if the letter is SPACE do not add any TextMeshPRO object,
		//    because TMP does not return if SPACE can be found in the font.
		//    However, you do not get a default character for SPACE
		//    and you get an exception.
		if (aLetter != ' ')
			CreateTMP(btnRect.gameObject, "LetterButtonText", aLetter.ToString(), Vector2.zero, btnSize,
				false, false, newTextFontSize, TextAlignmentOptions.Center);
		return colorImg;
	}
	public static void MoveButtonsToTextBorders(TextMeshProUGUI aText)
	{
		// The true argument includes inactive buttons, so the hidden picture button is found; if
		// several share a name, the last one wins.
		Button[] buttons = aText.gameObject.GetComponentsInChildren<Button>(true);
		Button speakButton = null;
		Button pictureButton = null;
		for (int i = 0; i < buttons.Length; i++)
		{
			if (buttons[i].gameObject.name == SPEAK_BUTTON_NAME) speakButton = buttons[i];
			if (buttons[i].gameObject.name == PICTURE_BUTTON_NAME) pictureButton = buttons[i];
		}

		if (speakButton != null || pictureButton != null)
		{
			RectTransform textRT = aText.gameObject.GetComponent<RectTransform>();
			// Buttons become squares as tall as the label, capped at MAX_BTN_SIZE: a 700x60
			// headline gives 50 px buttons, the speak button at (650, 0) and the picture button at
			// (0, -10).
			float btnSize = textRT.sizeDelta.y;
			if (btnSize > HA_UI_Helpers.MAX_BTN_SIZE) btnSize = HA_UI_Helpers.MAX_BTN_SIZE;

			if (speakButton != null)
			{
				RectTransform speakTMPRT = speakButton.gameObject.GetComponent<RectTransform>();
				speakTMPRT.anchoredPosition = new Vector2(textRT.sizeDelta.x - btnSize, 0);
				speakTMPRT.sizeDelta = new Vector2(btnSize, btnSize);
			}

			if (pictureButton != null)
			{
				RectTransform pictureTMPRT = pictureButton.gameObject.GetComponent<RectTransform>();
				pictureTMPRT.anchoredPosition = new Vector2(0, -textRT.sizeDelta.y + btnSize);
				pictureTMPRT.sizeDelta = new Vector2(btnSize, btnSize);
			}
		}
	}
	public static void DivideIntoWordAndImagepart(string textToDivide, out string wordPart, out string imagePart)
	{
		// Both parts default to the whole text, so text without markers is returned unchanged in
		// both.
		wordPart = textToDivide;
		imagePart = textToDivide;
		if (!string.IsNullOrEmpty(textToDivide))
		{
			// do not screen
			int tagStart = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
			int tagEnd = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_END_MARKER);
			// Only the first marker pair counts; the end marker must lie more than two characters
			// after the start marker.
			if (tagStart > -1 && (tagEnd > tagStart + 2))
			{
				// The image part is the text between the markers; the word part is the text with
				// everything from the start marker to two characters past the end marker's index
				// removed.
				imagePart = textToDivide.Substring(tagStart + 2, tagEnd - tagStart - 2);
				wordPart = textToDivide.Remove(tagStart, tagEnd - tagStart + 2);
			}
		}
	}
	public static bool WordHasImagepart(string textToDivide)
	{
		if (string.IsNullOrEmpty(textToDivide))
		{
			return false;
		}
		else
		{
			int tagStart = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_START_MARKER);
			int tagEnd = textToDivide.IndexOf(TextParser.DO_NOT_SCREEN_END_MARKER);
			// Uses the same marker test as DivideIntoWordAndImagepart, so it is true exactly when
			// that method would split the text.
			return (tagStart > -1 && (tagEnd > tagStart + 2));
		}
	}
	#endregion create objects
	#region add stop button to a button
	public static Button AddStopToButton(GameObject parentBtn, UnityAction onStopClick,
		Vector2 posShift, bool stopAtLeftBorder = true, bool stopOutside = false,
		int stopBtnSquare = -1)
	{
		if (parentBtn == null) return null;
		// The parent must contain a child named "AutoContinue Overlay"; its height sets the stop
		// button's square size.
		RectTransform parentBtnRT = parentBtn.transform.Find("AutoContinue Overlay").GetComponent<RectTransform>();
		Vector2 parentBtnSize = new Vector2(parentBtnRT.sizeDelta.y, parentBtnRT.sizeDelta.y);
		// A rect with stretched anchors can report a zero sizeDelta, so the rect height is used
		// instead.
		if (parentBtnSize == Vector2.zero)
		{
			// sizeDelta might not be available when create buttons at AFrame
			parentBtnSize = new Vector2(parentBtnRT.rect.height, parentBtnRT.rect.height);
		}

		Vector2 btnPosition = Vector2.zero;
		Vector2 btnSize;
		// By default the stop button is a square as tall as the overlay; with stopBtnSquare it has
		// that side and sits at the bottom.
		if (stopBtnSquare == -1) btnSize = parentBtnSize;
		else
		{
			btnSize = new Vector2(stopBtnSquare, stopBtnSquare);
			btnPosition = new Vector2(0, parentBtnSize.y - stopBtnSquare);
		}
		Vector2 outsideShift = Vector2.zero;
		// Outside placement moves the button by its own width plus posShift beyond the chosen
		// edge.
		if (stopOutside)
		{
			if (stopAtLeftBorder) outsideShift.x -= (btnSize.x + posShift.x);
			else outsideShift.x += (btnSize.x + posShift.x);
		}
		btnPosition += posShift + outsideShift;
		// At the right edge the button moves by the overlay width minus its own width: a 200x50
		// overlay with a default 50 px square gives (150, 0), or (200, 0) when placed outside.
		if (!stopAtLeftBorder) btnPosition += new Vector2(parentBtnRT.sizeDelta.x - btnSize.x, 0);

		Button resultBtn = null;
		resultBtn = CreateButton(parentBtn, "StopBtn", null, btnPosition, btnSize, false, false, 10,
			TextAlignmentOptions.Center, Color.white, false, GetResourceSprite("Stop_Sign", "Sprites/Main/Elements/Buttons"), () =>
			{
				// After the callback runs, the stop button hides itself.
				onStopClick();
				resultBtn.gameObject.SetActive(false);
			},
			null
		);
		ColorBlock selectColors = resultBtn.colors;
		selectColors.normalColor = new Color32(0, 0, 0, 32);
		selectColors.highlightedColor = Color.red;
		resultBtn.colors = selectColors;
		return resultBtn;
	}
	#endregion
	#region add autoContinueButton Script
	public static AutoContinueButton AddAutoContinueToButton(this GameObject toBtn, bool fillRadial = false, bool withStopBtn = true,
		int stopBtnSize = 50, bool stopBtnAtLeftBorder = true)
	{
		// An existing component is reused; it is returned disabled, so the timer starts only when
		// the caller enables it.
		AutoContinueButton acBtn = toBtn.GetComponent<AutoContinueButton>();
		if (acBtn == null) acBtn = toBtn.AddComponent<AutoContinueButton>();
		acBtn.fillRadial = fillRadial;
		acBtn.withStopButton = withStopBtn;
		acBtn.stopBtnSize = stopBtnSize;
		acBtn.stopAtLeftBorder = stopBtnAtLeftBorder;
		acBtn.enabled = false;
		return acBtn;
	}
	#endregion
	#region inputfield commands
	public static IEnumerator ShakeInputfield(RectTransform rtIF)
	{
		// for the time being - without inputField.MovePosition
		Vector2 startPos = rtIF.anchoredPosition;
		for (int n = 0; n < 3; n++)
		{
			for (int i = 0; i < 5; i++)
			{
				// moves to the right
				rtIF.anchoredPosition = new Vector2(startPos.x + i * 2, startPos.y);
				yield return new WaitForEndOfFrame();
			}
			for (int i = 3; i > -5; i--)
			{
				// moves to the left
				rtIF.anchoredPosition = new Vector2(startPos.x + i * 2, startPos.y);
				yield return new WaitForEndOfFrame();
			}
			for (int i = -3; i < 0; i++)
			{
				// moves back to the right
				rtIF.anchoredPosition = new Vector2(startPos.x + i * 2, startPos.y);
				yield return new WaitForEndOfFrame();
			}
		}
		rtIF.anchoredPosition = startPos;
	}
	#endregion 
	#region color gradient progress indicator
	/// <summary>
	/// These fields remember the parent and image from the last call, so later calls for the same
	/// parent resize the existing bar instead of creating a new one.
	/// </summary>
	private static RectTransform progressIndicatorLastParent = null;
	private static Image progressIndicatorImage = null;

	private static Color ColorPortionBetween(Color fromColor, Color toColor, float portion)
	{
		// Values above 1 are taken as percentages: 50 becomes 0.5 and 1.5 becomes 0.015; exactly 1
		// stays 1.
		if (portion > 1f)
		{
			portion /= 100; // in % ?
		}
		portion = Mathf.Clamp01(portion);
		// Linear blend of each channel, alpha included: from (1, 0, 0, 1) to (0, 1, 0, 1) at 0.5
		// gives (0.5, 0.5, 0, 1).
		toColor.r = fromColor.r + ((toColor.r - fromColor.r) * portion);
		toColor.g = fromColor.g + ((toColor.g - fromColor.g) * portion);
		toColor.b = fromColor.b + ((toColor.b - fromColor.b) * portion);
		toColor.a = fromColor.a + ((toColor.a - fromColor.a) * portion);
		return toColor;
	}

	public static void DrawColorGradientProgressIndicator(
		RectTransform aParent, int positivePoints, int negativePoints, int currentPoints, bool horizontal = true
	)
	{
		// negativePoints may be given with either sign; current points are clamped into the range
		// from -negativePoints to positivePoints.
		negativePoints = Mathf.Abs(negativePoints);
		if (aParent == null || positivePoints < 0 || negativePoints < 0 || positivePoints + negativePoints == 0) return;
		if (currentPoints > positivePoints) currentPoints = positivePoints;
		if (currentPoints < -negativePoints) currentPoints = -negativePoints;

		// either new progress image or new value or same value
		if (progressIndicatorLastParent != aParent || currentPoints == 0)
		{
			// reset progress image
			progressIndicatorLastParent = aParent;
			// remove all children (i.e. all old progress indicators
			// rememeber! We iterate over a changing collection
			foreach (RectTransform child in aParent)
				GameObject.Destroy(child.gameObject);
			progressIndicatorImage = null;
		}
		if (currentPoints == 0) return;

		Vector2 parentSize = aParent.GetSize();
		Shape shaper = aParent.GetComponent<Shape>();
		if (shaper != null)
		{
			// A Shape outline shrinks the usable area by the outline size plus 1 px on each side.
			parentSize -= 2 * new Vector2(shaper.settings.outlineSize + 1, shaper.settings.outlineSize + 1);
		}

		float posInTotal = positivePoints + negativePoints;

		Vector2 toSmiley = parentSize;
		Vector2 toRelaxed = new Vector2(0, 0);
		// toSmiley starts as the length of one point; toStoneface_size and toRelaxed_size are the
		// negative and positive regions, and their boundary is the zero line.
		if (horizontal) toSmiley.x /= posInTotal;
		else toSmiley.y /= posInTotal;
		Vector2 toStoneface_size = parentSize * negativePoints / posInTotal;
		Vector2 toRelaxed_size = parentSize * positivePoints / posInTotal;

		Color startColor;
		Color endColor;
		float posIn;
		if (currentPoints > 0)
		{
			posIn = (float)currentPoints / (float)positivePoints;
			if (horizontal)
			{
				startColor = Color.yellow;
				endColor = Color.green;
				// Horizontal: the negative region is on the left and bars grow from the zero line.
				// With width 300, 20 positive and 10 negative points, each point is 10 px and the
				// zero line is at x 100; +5 draws 50 px from x 100, and -3 draws 30 px from x 70.
				toSmiley.x *= currentPoints;
				toRelaxed.x = toStoneface_size.x;
			}
			else
			{
				startColor = Color.yellow;
				endColor = Color.green;
				toSmiley.y *= currentPoints;
				// Vertical, with y measured downward: a positive bar ends at the zero line, the
				// height of the positive region, and reaches upward from it.
				toRelaxed.y = toRelaxed_size.y - toSmiley.y;
			}
			// The positive gradient runs from yellow to a blend moving toward green with the
			// filled fraction.
			endColor = ColorPortionBetween(startColor, endColor, posIn);
		}
		else
		{
			posIn = (float)(-currentPoints) / (float)negativePoints;
			if (horizontal)
			{
				startColor = Color.red;
				endColor = Color.yellow;
				toSmiley.x *= -currentPoints;
				toRelaxed.x = toStoneface_size.x - toSmiley.x;
			}
			else
			{
				startColor = Color.red;
				endColor = Color.yellow;
				toSmiley.y *= -currentPoints;
				toRelaxed.y = toRelaxed_size.y;
			}
			// The negative gradient ends in yellow and starts from a blend moving toward red with
			// the filled fraction.
			startColor = ColorPortionBetween(endColor, startColor, posIn);
		}
		if (shaper != null)
		{
			// 1 pixel from logical parent border
			toRelaxed += new Vector2(shaper.settings.outlineSize + 1, shaper.settings.outlineSize + 1);
		}
		// A new gradient sprite is built on every call.
		Sprite colorGradient = TextureFunctions.GetSprite(TextureFunctions.CreateColorGradient(startColor, endColor, horizontal));
		if (progressIndicatorImage == null)
		{
			// The first call for a parent creates the image with preserveAspect off so it
			// stretches to the bar size; later calls only move and resize it and swap its sprite.
			progressIndicatorImage = HA_UI_Helpers.CreateImage(aParent.gameObject, "ProgressIndicator",
				colorGradient, toRelaxed, toSmiley, Color.white, true);
			progressIndicatorImage.preserveAspect = false;
		}
		else
		{
			RectTransform rt = progressIndicatorImage.gameObject.GetComponent<RectTransform>();
			rt.SetSize(toSmiley);
			rt.SetPosition(toRelaxed);
			progressIndicatorImage.sprite = colorGradient;
		}
	}
	#endregion

	#region other callers' parameter names
	// CreateTMP as called with overflow/wordWrapping/fontSize/alignment (or alignOptions, wordWrap, raycastTarget).
	public static TextMeshProUGUI CreateTMP(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool overflow = false,
		bool wordWrapping = true,
		float fontSize = 30,
		TextAlignmentOptions alignment = TextAlignmentOptions.Center,
		FontStyles fontStyle = FontStyles.Normal,
		bool fitContent = false,
		string aPictureName = null,
		TextAlignmentOptions? alignOptions = null,
		bool? wordWrap = null,
		bool raycastTarget = false)
	{
		// The picture button is requested only when a picture name is given; the speak button is
		// never requested, and a null result is passed straight back.
		TextMeshProUGUI t = CreateTMP(aParent, aName, aText, topLeft, aSize, false, !string.IsNullOrEmpty(aPictureName),
			Mathf.RoundToInt(fontSize), alignOptions ?? alignment, fontStyle, fitContent, aPictureName);
		if (t == null) return null;
		t.enableWordWrapping = wordWrap ?? wordWrapping;
		if (overflow)
		{
			t.enableAutoSizing = false;
			t.overflowMode = TextOverflowModes.Overflow;
		}
		t.raycastTarget = raycastTarget;
		return t;
	}

	// CreateHeadAppButton as called with overflow/wordWrapping/fontSize/alignment/textColor and a click action.
	public static HeadAppButton CreateHeadAppButton(
		GameObject aParent, string aName, string aText,
		Vector2 topLeft, Vector2 aSize,
		bool overflow = false,
		bool wordWrapping = false,
		float fontSize = 50,
		TextAlignmentOptions alignment = TextAlignmentOptions.Center,
		Color? textColor = null,
		bool interactable = true,
		Sprite buttonImage = null,
		UnityAction onClickAction = null,
		UnityAction clickAction = null,
		UnityAction aAction = null,
		TextAlignmentOptions? alignOptions = null,
		Color? fontColor = null)
	{
		// The click action is the first non-null of the three action parameters, and the
		// background tint is always white.
		HeadAppButton b = CreateHeadAppButton(aParent, aName, aText, topLeft, aSize, false, false, Mathf.RoundToInt(fontSize),
			alignOptions ?? alignment, Color.white, false, buttonImage, onClickAction ?? clickAction ?? aAction, null);
		TextMeshProUGUI t = b.GetComponentInChildren<TextMeshProUGUI>();
		if (t != null)
		{
			// textColor takes precedence over fontColor; without either, the label keeps its
			// default color.
			if ((textColor ?? fontColor).HasValue) t.color = (textColor ?? fontColor).Value;
			t.enableWordWrapping = wordWrapping;
			if (overflow)
			{
				t.enableAutoSizing = false;
				t.overflowMode = TextOverflowModes.Overflow;
			}
		}
		b.interactable = interactable;
		return b;
	}

	// AddAutoContinueToButton as called with start/startOnFingerlift/buttonFontsize: the timer runs from the start or once enabled by the caller.
	public static AutoContinueButton AddAutoContinueToButton(this GameObject toBtn, bool start, bool startOnFingerlift, float buttonFontsize)
	{
		// Uses a non-radial fill, a stop button at the left border and the rounded font size as
		// stop-button size; the component is enabled only when start is true.
		AutoContinueButton acBtn = AddAutoContinueToButton(toBtn, false, true, Mathf.RoundToInt(buttonFontsize), true);
		acBtn.enabled = start;
		return acBtn;
	}
	#endregion
}
