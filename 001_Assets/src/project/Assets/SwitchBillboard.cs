/*
 * Shows one of two tagged billboard objects at a time and swaps them every three seconds,
 * beginning with the first, for as long as the component runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SwitchBillboard : MonoBehaviour {
	GameObject billboard1, billboard2;

	void Start()
	{
		billboard1 = GameObject.FindWithTag("BillboardText1");    // Text 1
		billboard2 = GameObject.FindWithTag("BillboardText2");    // Text 2
		StartCoroutine(SwitchHeadlines());
	}

	IEnumerator SwitchHeadlines()
	{
		bool onOff = true;
		do
		{
				billboard1.SetActive(onOff);
				billboard2.SetActive(!onOff);
			yield return new WaitForSeconds(3);
			onOff = !onOff;
		} while (true);

	}
		
}
