using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;

public class PatienListButtonScript : MonoBehaviour { 

	/// <summary>
	/// The patient this list entry represents; this class never assigns it.
	/// </summary>
	public HA_User patient;


}
