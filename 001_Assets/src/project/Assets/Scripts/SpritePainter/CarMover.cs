/*
 * Fills the panel with a queue of car images and moves them left across it. InitializeCars clears
 * old children and makes one car of each of eight kinds: the first three come from their own
 * prefabs and have a flashlight animator, and the rest use CarPrefabs[3] with a sprite found by
 * name. It then shuffles them, keeps numCars, and lines them up to the right of the panel. About
 * four real seconds later Update begins moving them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CarMover : MonoBehaviour {

	public GameObject[] CarPrefabs;
	string[] carSpriteNamesArr = { "CarAmbulance","CarFirefighter","CarPolice","CarTruck","CarPassengerA","CarPassengerB","CarSchoolbus","CarTaxi" };
	public List<Image> currentCars = new List<Image>();
	List<Animator> flashLights = new List<Animator>();
	RectTransform carsPanelRT;
	float carMoveStartTime;

	static float CAR_GAP = 50f;
	public void InitializeCars(int numCars, bool flashLightsOn) {
		carsPanelRT = GetComponent<RectTransform> ();
		Sprite[] carSprites;

		foreach(RectTransform rt in transform) {
			Destroy (rt.gameObject);
		}
		currentCars.Clear ();
		flashLights.Clear ();

		// Zero cars only clears the panel and the lists.
		if (numCars == 0) {
			return;
		}

		carSprites = Resources.LoadAll<Sprite> ("Sprites/EYEW/General/Cars");

		for (int i = 0; i < carSpriteNamesArr.Length; i++) {
			Image carImage;
			Animator flashLight = null;

			// flashLights gets null for cars without lights, so its indices stay matched to
			// currentCars.
			if (i < 3) {
				carImage = Instantiate (CarPrefabs [i]).GetComponent<Image> ();

				GameObject flashLights = carImage.gameObject.transform.Find ("Flashlights").gameObject;
				flashLight = flashLights.GetComponent<Animator> ();
				flashLights.SetActive (flashLightsOn);
				flashLight.speed = Random.Range (0.8f, 1.2f);

			}
			else {
				carImage = Instantiate (CarPrefabs [3]).GetComponent<Image> ();

				// The first sprite whose name contains the kind's name is used; if none does, the
				// prefab's own sprite remains.
				for (int k = 0; k < carSprites.Length; k++) {
					if (carSprites [k].name.IndexOf (carSpriteNamesArr [i]) > -1) {
						carImage.sprite = carSprites [k];
						break;
					}
				}
					
			}

			carImage.gameObject.name = carSpriteNamesArr [i];
			carImage.transform.SetParent (transform);
			carImage.SetNativeSize ();
			carImage.rectTransform.localScale = new Vector3 (1,1,1);
			currentCars.Add (carImage);
			flashLights.Add (flashLight);
		}

		// A numCars above eight skips shuffling, trimming and layout, and all eight cars stay
		// where they were created.
		if (numCars > 0 && numCars <= currentCars.Count ) {

			// With lights on, the shuffle repeats until at least one of the first numCars cars has
			// flashlights.
			do {
				ShuffleCarSprites ();
			} while (flashLightsOn && !flashLightsInFirst (numCars));
				

			for (int i = numCars; i < currentCars.Count; i++) {
				Destroy (currentCars [i].gameObject);
			}
			currentCars.RemoveRange (numCars, carSpriteNamesArr.Length - numCars);
			flashLights.RemoveRange (numCars, carSpriteNamesArr.Length - numCars);

			// Example: panel width 800 gives lastPos 450; a car 100 wide is centered at 500, and
			// the next lastPos is 600.
			float lastPos = carsPanelRT.rect.width/2 +  CAR_GAP;
			for (int i = 0; i < numCars; i++) {
				RectTransform currentImageRT = (RectTransform)currentCars [i].transform;

				float newPosX = lastPos + ((currentImageRT.rect.width / 2) * currentCars [i].transform.localScale.x);
				Vector3 newPos = new Vector3 (newPosX, -carsPanelRT.rect.height / 2, 0);

				currentCars [i].transform.localPosition = newPos;
				lastPos += currentImageRT.rect.width + CAR_GAP;
			}
			// Movement is delayed four seconds of real time, measured independently of time scale.
			carMoveStartTime = Time.realtimeSinceStartup + 4;
		}
	}

	private bool flashLightsInFirst(int numCars) {
		for (int i = 0; i < numCars; i++) {
			if (flashLights [i] != null) {
				return true;
			}
		}
		return false;
	}

	private void ShuffleCarSprites() {
		for (int i = 0; i < currentCars.Count; i++) {
			// Each swap moves both lists together so cars and their animators stay paired.
			int switchWith = Random.Range (0, currentCars.Count);
			if (i != switchWith) {
				Image tmpImage = currentCars [i];
				currentCars [i] = currentCars [switchWith];
				currentCars [switchWith] = tmpImage;

				Animator tmpAnim = flashLights [i];
				flashLights [i] = flashLights [switchWith];
				flashLights [switchWith] = tmpAnim;
			}
		}
	}

	void Update() {
		if (currentCars.Count == 0 || Time.realtimeSinceStartup < carMoveStartTime)
			return;

		for (int i = 0; i < currentCars.Count; i++) {
			if (currentCars [i] != null) {
				Vector3 pos = currentCars [i].transform.localPosition;

				float carSpeed = 80f;
				pos.x -= carSpeed * Time.deltaTime;

				// A car is removed once its right edge has passed the panel's left edge. Its slot
				// is set to null rather than removed, so the indices stay stable.
				if (pos.x < -carsPanelRT.rect.width / 2 - ((RectTransform)currentCars [i].transform).rect.width / 2) {
					Destroy(currentCars [i].gameObject);
					currentCars[i] = null;
				}
				else {
					currentCars [i].transform.localPosition = pos;
				}
			}
		}
	}

}
