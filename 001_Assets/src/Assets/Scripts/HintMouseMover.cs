/*
 * Animates a hint cursor from one local position to another over duration seconds.
 * MoveToGameObjectAndClick sets a per-second velocity, and LateUpdate applies it each frame while
 * inMovement is set. A coroutine then stops the motion, plays the click animation and hides the
 * object after a second wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HintMouseMover : MonoBehaviour
{
	float duration = 1.0f;
	private bool clickOnEnd = true;
	private bool fadeIn = true;
	private bool inMovement = false;
	private float deltaX, deltaY;

	public void MoveToGameObjectAndClick(Vector3 startPos, Vector3 destPos, bool aClickOnEnd = true, bool aFadeInCursor = true)
	{
		Vector2 rt = gameObject.GetComponent<RectTransform> ().sizeDelta;
		// Both points shift by a quarter of the cursor's size to the right and down, so the image
		// is offset by the same amount at both ends.
		startPos = startPos + new Vector3(rt.x/4, -rt.y/4, 0);
		destPos = destPos + new Vector3(rt.x/4, -rt.y/4, 0);
		// For example, start (0,0), destination (200,100) and a duration of 1 give 200 and 100
		// units per second.
		deltaX = (destPos.x - startPos.x)/duration;
		deltaY = (destPos.y - startPos.y)/duration;
		gameObject.SetActive(true);
		transform.localPosition = startPos;
		inMovement = true;
		clickOnEnd = aClickOnEnd;
		fadeIn = aFadeInCursor;
		StartCoroutine(EndMovementAndClick());
	}

	IEnumerator EndMovementAndClick()
	{		
		Animator anim = this.GetComponent<Animator> ();
		if(fadeIn)
        {
			anim.Play("MakeMouseIntransparent");
		}
		else
        {
			Image img = gameObject.GetComponent<Image>();
			Color c = img.color;
			c.a = 1;
			img.color = c;
		}
		yield return new WaitForSeconds(duration);
		inMovement = false;
		if(clickOnEnd)
        {
			anim.Play("MouseClick");
		}
		yield return new WaitForSeconds(duration);
		gameObject.SetActive(false);
	}

	void LateUpdate()
	{
		if(inMovement)
		{
			Vector3 pos = transform.localPosition;
			float deltaTime = Time.deltaTime;
			pos.x += deltaX * deltaTime;
			pos.y += deltaY * deltaTime;
			transform.localPosition = pos;
		}
	}
}
