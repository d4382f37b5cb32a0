/*
 * Alternates two tagged headline objects every second, beginning with the first shown, in a
 * coroutine that loops for as long as the component is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SwitchHeadline : MonoBehaviour {
	GameObject headline1, headline2;

	// Use this for initialization
	void Start () {
		headline1 = GameObject.FindWithTag("Headline1");    // Text 1
		headline2 = GameObject.FindWithTag("Headline2");    // Text 2
		StartCoroutine(SwitchHeadlines());
	}

	IEnumerator SwitchHeadlines()
	{
		bool onOff = true;
		do
		{
			headline1.SetActive(onOff);
			headline2.SetActive(!onOff);
			yield return new WaitForSeconds(1);
			onOff = !onOff;
		} while (true);

	}

}
