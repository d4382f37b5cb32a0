/*
 * Loads a logo sprite in Awake and, whenever the parent's size changes, fits the logo inside the
 * parent less padding, keeping the sprite's aspect ratio and centring it horizontally.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoResize : MonoBehaviour {

    private RectTransform logoRT;
    private RectTransform parentRT;
    private Image img;
    Vector2 parentSize = Vector2.zero;

	void Awake() {
        img = GetComponent<Image>();
        // The branding name is appended to the folder path with no separator added, and the ko-KR
        // locale uses a fixed sprite path instead.
        string homeLogoName = "Sprites/Main/Elements" + HABranding.verticalLogoName;
        if (GlobalConst.GetSystemUnityLocale() == "ko-KR")
        {
            homeLogoName = "Sprites/Main/Elements/HeadAppHospiLogo"; 
        }

        img.sprite = Resources.Load<Sprite>(homeLogoName);
        logoRT = this.GetComponent<RectTransform>();
        parentRT = this.transform.parent.gameObject.GetComponent<RectTransform>();
	}

    void Update () {
        if (parentRT != null)
        {
            Vector2 newParentSize = parentRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
            if (parentSize != newParentSize)
            {
                parentSize = newParentSize;

                float relPaddH = 0.05f;

                Vector2 s = parentSize * (1f - (2 * relPaddH));
                float ar = img.sprite.rect.height / img.sprite.rect.width;                

                // Example: a 200×100 parent gives s = 180×90; a 50×100 sprite has ar = 2, and
                // since 0.5 is not above 2 the width becomes 90 / 2 = 45, placed at (77.5, 10).
                if ((s.y / s.x) > ar)
                {
                    s.y = s.x * ar;
                }
                else
                {
                    s.x = s.y / ar;
                }

                logoRT.SetSize(s, CoordinateSystem.IgnoreAnchorsAndPivot, false);
                logoRT.SetPosition(new Vector2((parentSize.x - s.x) / 2, parentSize.y - s.y), CoordinateSystem.IgnoreAnchorsAndPivot, false);
            }
        }
    }
}
