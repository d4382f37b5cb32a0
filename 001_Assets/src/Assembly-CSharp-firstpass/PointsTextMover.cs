/*
 * Animates a floating points label from a source to a destination, then writes the running total,
 * optionally with the level, into a given text component. The showPointsAnim coroutine sets text,
 * velocity and Animator and raises moveText, while LateUpdate moves the object until the coroutine
 * lowers it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class PointsTextMover : MonoBehaviour
{
    bool moveText;
    Vector3 delta;
    
    TextMeshProUGUI pointsText;

    TextParser TP { get => TextParser.Instance; }

    /// <summary>
    /// When newPoints is zero, only one frame is yielded; positive amounts get a leading plus sign,
    /// so 5 becomes "+5".
    /// </summary>
    public IEnumerator showPointsAnim(Vector3 sourcePos, Vector3 destPos, int newPoints, int totalPoints, float animationDuration, UnityEngine.Object totalPointsText, int level = -1, bool destroyOnEnd = false)
    {
        if (newPoints != 0)
        {
            string nPts = newPoints.ToString();
            if (newPoints > 0)
                nPts = "+" + nPts;

            if (pointsText == null)
            {
                pointsText = transform.Find("PointsText").GetComponent<TextMeshProUGUI>();
            }

            if (pointsText != null)
            {
                TP.SetTextToValue(pointsText, nPts);
            }

            transform.localPosition = sourcePos;
            // delta is a per-second velocity, so the LateUpdate steps add up to destPos -
            // sourcePos over animationDuration; 100 units over 0.5 s gives 200 units per second.
            delta = (destPos - sourcePos) / animationDuration;

            // Only when game points are used and the neglect side is nsNone is the label shown,
            // animated and waited for; otherwise the total is written after one frame.
            if (UserDataSaver.instance.choosenUser.patient.UseGamepoints && UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsNone)
            {
                gameObject.SetActive(true);
                Animator anim = GetComponent<Animator>();
                // Normalize the speed so that the animation matches the specified animationDuration.
                anim.speed = 1f / animationDuration;
                anim.Play("PointsTextShowAndHide");
                moveText = true;
                yield return new WaitForSeconds(animationDuration);
            }
            else
            {
                yield return null;
            }
            string str = totalPoints.ToString();
            if (level > 0)
            {
                string levelStr = string.Format(TP.GetValueModuleGlobal("Level_No", -1), level);
                // With a right neglect side the level comes first, as in "L / 120", otherwise "120
                // / L".
                if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight)
                {
                    str = levelStr + " / " + str;
                }
                else
                {
                    str = str + " / " + levelStr;
                }

            }
            // Accepts a TextMeshProUGUI or a legacy Text; any other object is left unchanged.
            if (totalPointsText is TextMeshProUGUI)
            {
                TP.SetTextToValue((TextMeshProUGUI)totalPointsText, str);
            }
            else if (totalPointsText is Text)
            {
                TP.SetTextToValue((Text)totalPointsText, str);
            }

            moveText = false;

            if (this.gameObject != null)
            {
                this.gameObject.SetActive(false);

                if (destroyOnEnd)
                    Destroy(this.gameObject);
            }
        }
        else
        {
            yield return null;
        }
    }

    void LateUpdate()
    {
        if (moveText)
            transform.localPosition = transform.localPosition + (delta * Time.deltaTime);
    }
}
