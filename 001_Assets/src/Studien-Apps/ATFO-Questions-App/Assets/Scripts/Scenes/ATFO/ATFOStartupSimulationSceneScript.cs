/*
 * Reads a session length in minutes, a correct percentage and a point count from input fields;
 * int.Parse throws on text that is not a whole number. The length is converted to seconds. Each
 * value whose random toggle is on is then moved up or down, with equal chance, by a random amount
 * of up to 20% of itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ATFOStartupSimulationSceneScript : MonoBehaviour
{
    [SerializeField] InputField sessionlengthInputField;
    [SerializeField] InputField correctpercentInputField; 
    [SerializeField] InputField pointsInputField; 

    [SerializeField] Toggle sessionlengthRandomToggle;
    [SerializeField] Toggle correctpercentRandomToggle;
    [SerializeField] Toggle pointsRandomToggle;

    public void OnContinueButtonClicked()
    {
        int currentSessionlength = int.Parse(sessionlengthInputField.text) * 60;
        float currentCorrectPercent = int.Parse(correctpercentInputField.text);
        int currentPoints = int.Parse(pointsInputField.text);

        if (sessionlengthRandomToggle.isOn) 
        {
            // For 10 minutes (600 s), the offset is 0 to 120 s, rounded by Convert.ToInt32, giving
            // 480 to 720. Random.Range(0,2) returns 0 or 1.
            int randomPercent = System.Convert.ToInt32(Random.Range(0f, currentSessionlength * 0.2f));
            if (Random.Range(0,2) == 0)
            {
                currentSessionlength += randomPercent;
            }
            else
            {
                currentSessionlength -= randomPercent;
            }
        }

        if (correctpercentRandomToggle.isOn)
        {
            // The 0 is taken as a float here, so the offset is fractional: 80% can become anything
            // from 64 to 96.
            float randomPercent = Random.Range(0, currentCorrectPercent * 0.2f);
            if (Random.Range(0, 2) == 0)
            {
                currentCorrectPercent += randomPercent;
            }
            else
            {
                currentCorrectPercent -= randomPercent;
            }
        }

        if (pointsRandomToggle.isOn)
        {
            int  randomPercent = System.Convert.ToInt32(Random.Range(0f, currentPoints * 0.2f));
            if (Random.Range(0, 2) == 0)
            {
                currentPoints += randomPercent;
            }
            else
            {
                currentPoints -= randomPercent;
            }
        }
    }
}
