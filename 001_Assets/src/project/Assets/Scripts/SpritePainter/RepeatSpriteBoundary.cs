/*
 * Tiles the sprite in a grid across the panel once, in Awake. It clones a hidden template image
 * with a bottom-left pivot, placing each tile at a multiple of spriteSize from the local origin,
 * and then destroys the template.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class RepeatSpriteBoundary : MonoBehaviour {
	
	public Sprite sprite;
	public Vector2 spriteSize;

	private void Awake() {
		// Returns without tiling if there is no sprite or the size is not positive, which also
		// prevents division by zero.
		if (sprite == null || spriteSize.x <= 0 || spriteSize.y <=0)
			return;
		RectTransform panelRT = GetComponent<RectTransform>();
		float panelWidth = panelRT.rect.width;
		float panelHeight = panelRT.rect.height;

		// Rounds and then adds one tile if the result falls short: width 1000 with a 400 tile
		// rounds 2.5 to 2, then 800 < 1000 gives 3.
		int numWidth = Mathf.RoundToInt(panelWidth/ spriteSize.x);
		if (numWidth * spriteSize.x < panelWidth) {
			numWidth++;
		}

		int numHeight = Mathf.RoundToInt(panelHeight/ spriteSize.y);
		if (numHeight * spriteSize.y < panelHeight) {
			numHeight++;
		}

		GameObject zuSkalierendesObjekt = new GameObject ();
		RectTransform zuSkalierendesObjektRT = zuSkalierendesObjekt.AddComponent<RectTransform> ();
		zuSkalierendesObjektRT.sizeDelta = spriteSize;
		zuSkalierendesObjektRT.pivot = new Vector2 (0, 0); // bottomleft is 0, topright is 1
		Image image = zuSkalierendesObjekt.AddComponent<Image> ();
		image.sprite = sprite;

		int j = 0;
		for (int h = 0; h < numHeight; h++) {
			for (int w = 0; w < numWidth; w++) {
				GameObject building = GameObject.Instantiate (zuSkalierendesObjekt);
				building.transform.parent = this.gameObject.transform;
				building.name = "StreetImage" + (j++);
				RectTransform rectTransform = building.GetComponent<RectTransform> ();
				rectTransform.localPosition = new Vector3 (spriteSize.x * w, spriteSize.y * h, 0);
				rectTransform.localScale = new Vector3 (1, 1, 1);
			}
		}

		Destroy(zuSkalierendesObjekt);
	}
}
