/*
 * Holds the patient user record tied to a list button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class PatientListButtonScript : MonoBehaviour { 

	public HA_User patient;


}
