using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

/// <summary>
/// Scrolls two identical texts side by side. Whenever one text width plus the spacing has passed,
/// it jumps back by that amount, which gives a seamless loop. Needs the tagged objects in the
/// scene.
/// </summary>
public class ScrollHeadline : MonoBehaviour

	{
	GameObject scrollingPanel, layoutPanel;
	TMP_Text firstText, secondText;
	RectTransform layoutRect;
	float textWidth, scrollPanelWidth, layoutSpacing, startPos, endPos;	

	void Start()
	{
		StartScrolling ();

	}


	void StartScrolling(){

		// Ermittle die benötigten Objekte und merke sie

		scrollingPanel = GameObject.FindWithTag("ScrollingPanel");  // Scrolling Panel
		layoutPanel = GameObject.FindWithTag("LayoutPanel");        // Layout Panel im Scrolling Panel

		layoutRect = layoutPanel.GetComponent<RectTransform>();     // RectTransform des Layout Panels

		firstText = GameObject.FindWithTag("Scrolltext1").GetComponent<TMP_Text>();    // Text 1
		secondText = GameObject.FindWithTag("Scrolltext2").GetComponent<TMP_Text>();    // Text 2
		secondText.text = firstText.text;   // Text 2 hat den gleichen Wert wie 1 (für nahtloses Scrollen

		textWidth = firstText.preferredWidth;		// Wieviel Platz benötigt der Text

		// Hole die Daten zu Panel und Layout

		RectTransform scrollRect = scrollingPanel.GetComponent<RectTransform>();		// Wie breit ist der Scroll-Bereich
		scrollPanelWidth = scrollRect.rect.width;
		layoutSpacing = layoutPanel.GetComponent<HorizontalLayoutGroup>().spacing;

		// With a text width of 400, spacing of 20 and a panel width of 600, startPos is 120.
		startPos = textWidth + layoutSpacing  - scrollPanelWidth/2;    // Berechne Startposition, sodass ein Scrolltext
		// rechts außerhalb des Scrollbereichs beginnt

		// setzte den Scroll-Text am Anfang und starte die Bewegungsroutine
		Vector3 newPos = layoutRect.localPosition;
		newPos.x = startPos;
		layoutRect.localPosition = newPos;

		// Started by name so that StopCoroutine("DoScroll") in ScrollText can stop it.
		StartCoroutine("DoScroll");		// Start der Bewegungsroutine

	}

	public void ScrollText(string text){
		// Schnellwechsel des zu scrollenden Textes
		// Vermeide Synchronisation von Bewegung und Text
		StopCoroutine("DoScroll");

		// Keine GameObjekts gefunden, dann jetzt noch mal versuchen
		if(firstText == null)
			firstText = GameObject.FindWithTag("Scrolltext1").GetComponent<TMP_Text>();  

		// Text setzten und dann Routine neu starten
		firstText.text = text;
		// Runs the whole setup again. The second copy and the width are refreshed for the new
		// text, and the position is reset.
		Start();
	}

	IEnumerator DoScroll()
	{
		do
		{
			// Schritt-Routine. Beachte: position im Layout-Panel ändern. Die Grafiken Scrolltext1 und 2 sind damit auch davon abhängig
			Vector3 newPos = layoutRect.localPosition;
			float speed = 50; //  Pixel/s

			newPos.x -= speed * Time.deltaTime;

			// The jump equals one text plus spacing. Since the second copy is identical, it cannot
			// be seen.
			if (newPos.x < -(scrollPanelWidth/2))
			{
				newPos.x += (textWidth + layoutSpacing);
			}

			// newPos auf die Bewegungsentität anwenden, dann ist für diese Einheit an Zeit Schluss
			layoutRect.localPosition = newPos;
			yield return null;

		} while (true);
	}

}
