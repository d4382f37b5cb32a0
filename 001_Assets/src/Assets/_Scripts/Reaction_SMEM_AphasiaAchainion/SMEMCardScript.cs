/*
 * Drives one UI card that flips around its Y axis between a back sprite and a front face, which is
 * either a sprite or a text, and fades in and out through a CanvasGroup. Callers set the faces
 * with the Set methods, then raise the public turnToFront, turnToBack, fadeIn or fadeOut flags,
 * which Update animates frame by frame and clears when it finishes. The face is swapped at the 90°
 * midpoint, when the card is edge-on. Showing the front can also queue its text for speech. Awake
 * must have run before any Set call that shows a face, because only Awake looks up the child image
 * and text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SMEMCardScript : MonoBehaviour
{
	Image puzzleImage;
	TextMeshProUGUI descriptionText;
	RectTransform puzzleButtonRT;
	CanvasGroup puzzleButtonCG;

	string frontSideText = string.Empty;
	Sprite backSideSprite;
	Sprite frontSideSprite;
	string textToSpeak;

	/// <summary>
	/// Static, so every card shares one turn speed, and each card's Awake overwrites it with the
	/// same saver value.
	/// </summary>
	public static float turnDuration = 0.8f;
	float fadeDuration = 1;

	public bool turnToFront;
	public bool turnToBack;
	public bool fadeIn;
	public bool fadeOut;
	public bool allreadySeen;

	/// <summary>
	/// Phase flags of a running turn: the first half rotates 0→90°, the second 90→0°. Both are
	/// false while no turn is running.
	/// </summary>
	bool firstHalf;
	bool secondHalf;

	public void SetBackSideSprite(Sprite aSprite, bool showInitial)
	{
		backSideSprite = aSprite;

		if(showInitial)
		{
			ShowBackSide();
		}
	}

	public string GetTextToSpeak()
	{
		return textToSpeak;
	}

	private void ShowBackSide()
	{
		puzzleImage.sprite = backSideSprite;
		descriptionText.gameObject.SetActive(false);
	}

	// if only text without speech should be shown then pass null
	public void SetFrontSideSprite(Sprite aSprite, bool showInitial, string aTextToSpeak=null)
	{
		frontSideSprite = aSprite;
		frontSideText = string.Empty;
		textToSpeak = aTextToSpeak;

		if(showInitial)
		{
			ShowFrontSide();
		}
	}

	public Sprite GetFrontSideSprite()
	{
		return frontSideSprite;
	}

	// textToSpeak will be the same as text
	public void SetFrontSideText(string aText, bool showInitial)
	{
		textToSpeak = frontSideText = aText;
		frontSideSprite = null;

		if(showInitial)
		{
			ShowFrontSide();
		}
	}

	private void ShowFrontSide()
	{
		puzzleImage.sprite = frontSideSprite;
		descriptionText.text = frontSideText;
		// The text object is shown only for a text-only front: no sprite and a non-empty text. A
		// sprite front hides it even if stale text was set.
		descriptionText.gameObject.SetActive((puzzleImage.sprite == null) && (frontSideText != string.Empty));

		string spriteName = null;
		if(frontSideSprite != null)
		{
			spriteName = frontSideSprite.name;
		}

		if(!string.IsNullOrEmpty(textToSpeak))
		{
			// Speech is queued when speech is globally on, or regardless of that setting when the
			// front sprite is named "Speaker_Button".
			if(SMEMDataSaver.instance.SpeechIsOn || (spriteName == "Speaker_Button"))
			{
				TextParser.Instance.AddTextToSpeakList(textToSpeak);
			}
		}
	}

	// Use this for initialization
	void Awake ()
	{
		puzzleButtonRT = GetComponent<RectTransform>();
		puzzleImage = transform.Find("Puzzle Image").gameObject.GetComponent<Image>();
		descriptionText = transform.Find("Description Text").gameObject.GetComponent<TextMeshProUGUI>();

		puzzleButtonCG = gameObject.GetComponent<CanvasGroup>();

		if(puzzleButtonCG == null)
		{
			puzzleButtonCG = gameObject.AddComponent<CanvasGroup>();
		}

		// Every card starts fully transparent, so it needs fadeIn to become visible.
		puzzleButtonCG.alpha = 0;

		turnDuration = fadeDuration = SMEMDataSaver.instance.TurnFadeDuration;
	}

	void Update()
	{
		if(turnToFront || turnToBack)
		{
			if(!firstHalf && !secondHalf)
			{
				firstHalf = true;
			}

			// Degrees to turn this frame. A full turn covers 180° (90 out, 90 back) in
			// turnDuration seconds, e.g. 0.8 s gives 225°/s, so each half takes 0.4 s.
			float deltaTime = Time.deltaTime * 180 / turnDuration;

			Vector3 eulerAngles = puzzleButtonRT.eulerAngles;

			if(firstHalf)
			{
				eulerAngles.y += deltaTime;

				if(eulerAngles.y	> 90)
				{
					eulerAngles.y = 90;
					firstHalf = false;
					secondHalf = true;

					if(turnToFront)
					{
						ShowFrontSide();
					}
					else
					{
						ShowBackSide();
					}
				}
			}
			else
			{
				eulerAngles.y -= deltaTime;

				if(eulerAngles.y	< 0)
				{
					eulerAngles.y = 0;
					secondHalf = false;
					// Clearing both flags ends the turn, and the next raised flag starts again
					// from the first half.
					turnToFront = turnToBack = false;
				}
			}

			puzzleButtonRT.eulerAngles = eulerAngles;
		}

		if(fadeIn || fadeOut)
		{
			// Alpha moves by 1 per fadeDuration seconds. When both flags are set, fadeIn wins and
			// fadeOut waits until it ends.
			float deltaTime = Time.deltaTime / fadeDuration;

			float alpha = puzzleButtonCG.alpha;

			if(fadeIn)
			{
				alpha += deltaTime;

				if(alpha > 1)
				{
					alpha = 1;
					fadeIn = false;
				}
			}
			else
			{
				alpha -= deltaTime;

				if(alpha < 0)
				{
					alpha = 0;
					fadeOut = false;
				}
			}

			puzzleButtonCG.alpha = alpha;
		}
	}
}
