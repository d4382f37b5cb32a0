/*
 * Edits one variant of a destination TextMarker next to the same variant of a source marker.
 * FillElements must run first: it loads both texts, the RTL flags and the two-letter codes that
 * every Translate call uses. Auto-translate fills the input from the source, and finishing writes
 * the input back to dest. Typing is back-translated into checkText by a once-per-second loop
 * started in Start, which reads the valueHasChanged and lastValueChangedTime values that
 * OnIFValueChanged sets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;
using EasyAlphabetArabic;

/// <summary>
/// script for TextPoolVariantEditPanel
/// </summary>
public class TextPoolVariantEditPanelScript : MonoBehaviour
{
	[SerializeField]
	TMP_Text sourceText;
	[SerializeField]
	TMP_Text checkText;
	[SerializeField]
	TMP_InputField inputField;
	public GameObject addPanel;
	public GameObject subPanel;
		
	/// <summary>
	/// include TextMarker Daten
	/// </summary>
	TextMarker source;
	TextMarker dest;
	int variantId;
	string sourceLang;
	string destLang;
	bool sourceLangIsRTL;
	bool destLangIsRTL;
	bool valueHasChanged;
	DateTime lastValueChangedTime = DateTime.MinValue;



	void Start ()
	{
		valueHasChanged = false;
		StartCoroutine (CheckTranslation ());
	}

	public void FillElements (TextMarker aSource, TextMarker aDest, int aVariantId, int aSourceLangIdx, int aDestLangIdx)
	{
		string sourceLangBig = GlobalConst.AVAILABLE_LANGUAGES [aSourceLangIdx];
		string destLangBig = GlobalConst.AVAILABLE_LANGUAGES [aDestLangIdx];
		sourceLangIsRTL = GlobalConst.LANGUAGE_IS_RTL [aSourceLangIdx];
		destLangIsRTL = GlobalConst.LANGUAGE_IS_RTL [aDestLangIdx];

		source = aSource;
		dest = aDest;
		variantId = aVariantId;
		string text1 = source.Variants [variantId];
		if (sourceLangIsRTL) {
			sourceText.alignment = TextAlignmentOptions.TopRight;
			checkText.alignment = TextAlignmentOptions.TopRight;
			text1 = EasyArabicCore.CorrectTextMeshPro (text1, 0);
			text1 = Translate.RepairRichTextafterRTL (text1, text1);
		}
		sourceText.text = text1;
		string text2 = dest.Variants [variantId];
		if (destLangIsRTL) {
			inputField.textComponent.alignment = TextAlignmentOptions.TopRight;
			text2 = EasyArabicCore.CorrectTextMeshPro (text2, 0);
			text2 = Translate.RepairRichTextafterRTL (text2, text2);
		}
		inputField.text = text2;

		// Editing is blocked when the displayed source text begins with '@'.
		inputField.interactable = sourceText.text.IndexOf ('@') != 0;
		// Only the first two characters of each language entry are kept and passed to Translate as
		// language codes.
		sourceLang = sourceLangBig.Substring (0, 2);
		destLang = destLangBig.Substring (0, 2);
		checkText.text = "";
		addPanel.SetActive (false);
	}
		


	public void OnAutoTranslateButtonClicked ()
	{
		StartCoroutine (OnAutoTranslate ());
	}
	IEnumerator OnAutoTranslate ()
	{
		bool costfreeTranslation = true;

		string sourceVariant = source.Variants [variantId];
		// Empty variants, variants that start with '@' and variants that contain "http" are
		// skipped, so the input field keeps its current text.
		if (String.IsNullOrEmpty (sourceVariant) || sourceVariant [0] == '@' || sourceVariant.IndexOf ("http") != -1) {
			yield break;
		}
		// Each ';'-separated piece is translated in turn and rejoined with ';'. For example, "a;b"
		// builds "A;B;", and the trailing separator is removed afterwards.
		string[] sArr = sourceVariant.Split (';');
		string translation = string.Empty;
		for (int i = 0; i < sArr.Length; i++) {
			if (costfreeTranslation) {
				yield return Translate.Process (sourceLang, destLang, sArr [i], (s) => {
					if (destLangIsRTL) {
						s = EasyArabicCore.CorrectTextMeshPro (s, 0);
						s = Translate.RepairRichTextafterRTL (s, s);
					}
					translation += s + ";";
				});
			} else {
				yield return Translate.TranslateTextRoutine (sourceLang, destLang, sArr [i], (succ, s) => {
					if (succ) {
						if (destLangIsRTL) {
							s = EasyArabicCore.CorrectTextMeshPro (s, 0);
							s = Translate.RepairRichTextafterRTL (s, s);
						}
						translation += s + ";";					
					} else {
						translation = "Error Google translator";
					}
				});

			}

		}
		if (translation.Length > 0) {
			// Drops the ';' appended after the last piece.
			translation = translation.Remove (translation.Length - 1);
		}
		inputField.text = translation;
	}


	public void OnAddButtonClicked ()
	{
	}

	public void OnSubButtonClicked ()
	{
	}

	public void OnFinischedButtonClicked ()
	{
		// The edited text is stored in dest before the back-translation starts, so it does not
		// depend on that result.
		dest.UpdateVariant (variantId, inputField.text);
		StartCoroutine (Translate.Process (destLang, sourceLang, inputField.text, (s) => {
			checkText.text = s;
		}));
	}

	public void OnIFValueChanged (string s)
	{
		valueHasChanged = true;
		lastValueChangedTime = System.DateTime.Now;
	}

	IEnumerator CheckTranslation ()
	{
		while (true) {
			yield return new WaitForSecondsRealtime (1);
			if (valueHasChanged) {
				// Runs only once typing has paused for more than a second. An edit at 10.2 s fails
				// the check at 11.0 s and passes at 12.0 s.
				if (lastValueChangedTime.AddSeconds (1) < DateTime.Now) {
					// The flag is cleared before translating, so edits made during the translation
					// trigger another pass.
					valueHasChanged = false;
					// Waiting on the translation keeps at most one check from this loop running at
					// a time.
					yield return StartCoroutine (Translate.Process (destLang, sourceLang, inputField.text, (s) => {
						// The text is translated back into the source language, so the source's
						// RTL flag decides the correction.
						if (sourceLangIsRTL) {
							s = EasyArabicCore.CorrectTextMeshPro (s, 0);
							s = Translate.RepairRichTextafterRTL (s, s);
						}
						checkText.text = s;
					}));
				}
			}
		}
	}
}
