/*
 * Shows one error or warning message on a button and tints it red when the text contains the error
 * marker, or orange when it contains the warning marker. A click pulls the scene and marker names
 * out of the text and passes them to the callback stored by InitalizeButton; until that callback
 * is set, clicks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;


/// <summary>
/// script for a button in the error list
/// </summary>
public class ErrorListButtonScript : MonoBehaviour
{
	[SerializeField]
	Image image;
	[SerializeField]
	TMP_Text text;

	Action<string,string> OnClickCallback;


	/// <summary>
	/// Button was clicked
	/// </summary>
	public void OnErrorListButtonClicked ()
	{
		if (OnClickCallback != null) {
			string sceneName = string.Empty;
			string s = text.text;
			// The name is whatever follows "scene '" up to the next quote. For example, "... scene
			// 'Intro' ..." yields "Intro"; if the opening or closing quote is missing, the name
			// stays empty.
			int i = s.IndexOf ("scene '");
			if (i > -1) {
				s = s.Remove (0, i + "scene '".Length);
				i = s.IndexOf ('\'');
				if (i > -1) {
					sceneName = s.Substring (0, i);
				}
			}
			string markerName = string.Empty;
			s = text.text;
			i = s.IndexOf ("marker '");
			if (i > -1) {
				s = s.Remove (0, i + "marker '".Length);
				i = s.IndexOf ('\'');
				if (i > -1) {
					markerName = s.Substring (0, i);
				}
			}
			OnClickCallback (sceneName, markerName);
		}
	}

	public void InitalizeButton (string txt, Action<string,string> aOnClickCallback)
	{
		text.text = txt;
		// The error marker is checked first, so text containing both markers gets the red tint. If
		// the text contains neither marker, the image keeps its current color.
		if (txt.IndexOf (CheckLanguageAssetSceneScript.ERR_MARKER) > -1) {
			image.color = new Color32 (255, 160, 160, 255);
		} else if (txt.IndexOf (CheckLanguageAssetSceneScript.WARN_MARKER) > -1) {
			image.color = new Color32 (255, 209, 163, 255);
		}
		OnClickCallback = aOnClickCallback;
	}
}
