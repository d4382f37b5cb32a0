/*
 * Reads a session length in minutes (converted to seconds), a correct percentage and a point count
 * from three input fields. For each value whose random toggle is on, it shifts the value up or
 * down by a random amount up to 20% of it. For example, 10 minutes gives 600 s, which may become
 * anything from 480 to 720. int.Parse throws on empty or non-numeric text.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using Random = UnityEngine.Random;

public class SMEMStartupSimulationSceneScript : MonoBehaviour
{
    [SerializeField] TMP_InputField sessionlengthInputField;
    [SerializeField] TMP_InputField correctpercentInputField;
    [SerializeField] TMP_InputField pointsInputField;
    [SerializeField] Toggle sessionlengthRandomToggle;
    [SerializeField] Toggle correctpercentRandomToggle;
    [SerializeField] Toggle pointsRandomToggle;

    public void OnContinueButtonClicked()
    {
		int baseTrainingDuration = int.Parse(sessionlengthInputField.text)*60;
		float successRate = int.Parse(correctpercentInputField.text);
		int basePoints = int.Parse(pointsInputField.text);

		if(sessionlengthRandomToggle.isOn)
		{
			int topDifference = Convert.ToInt32(Random.Range(0f, baseTrainingDuration * 0.2f));
			// The integer Random.Range excludes its maximum, so this is a fair choice between 0
			// and 1.
			if(Random.Range(0, 2) == 0) baseTrainingDuration += topDifference;
			else baseTrainingDuration -= topDifference;
		}

		if(correctpercentRandomToggle.isOn)
		{
			float topDifference = Random.Range(0f, successRate * 0.2f);
			if(Random.Range(0, 2) == 0) successRate += topDifference;
			else successRate -= topDifference;
		}

		if(pointsRandomToggle.isOn)
		{
			int topDifference = Convert.ToInt32(Random.Range(0f, basePoints * 0.2f));
			if(Random.Range(0, 2) == 0) basePoints += topDifference;
			else basePoints -= topDifference;
		}
    }
}
