using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// This script must be attached to an undeformed gameobject with an Image (used as background)
/// component; the toggle and a text field are expected as children.
/// </summary>
public class CheckboxPanelScript  : MonoBehaviour
{
    /// <summary>
    /// A negative value is a percentage of the panel width and a non-negative value is in pixels.
    /// For example, -33 on a 300 px panel leaves a toggle 201 px wide.
    /// </summary>
    private float leftBorder = -33f;    // leftBorder < 0 ? % : pixel

    private RectTransform panelRT;
    private RectTransform backgroundImageRT;
    private TextMeshProUGUI toggleText;
    private RectTransform toggleTextRT;
    private Toggle toggle;
    private RectTransform toggleRT;
    private LayoutElement panelLE;
    private UnityAction<bool> onValueChanged;

	/// <summary>
	/// Zero means no layout has been done yet, so the first Update always lays out.
	/// </summary>
	private Vector2 lastCheckboxPanelSize = Vector2.zero;

    void Awake()
    {
        panelRT = GetComponent<RectTransform>();
        panelLE = GetComponent<LayoutElement>();

        // If several child Images are named "Background", the last one found is kept.
        foreach (Image i in GetComponentsInChildren<Image>())
        {
            if (i.name == "Background")
            {
                backgroundImageRT = i.gameObject.GetComponent<RectTransform>();
            }
        }

        toggleText = GetComponentInChildren<TextMeshProUGUI>();
        toggleTextRT = toggleText.gameObject.GetComponent<RectTransform>();

        toggle = GetComponentInChildren<Toggle>();
        if (toggle != null)
        {
            toggle.BrandSelectable();
            toggleRT = toggle.gameObject.GetComponent<RectTransform>();
        }
    }

    public float flexibleHeight
    {
        get { return panelLE == null ? 1f : panelLE.flexibleHeight; }
        set { if (panelLE != null) panelLE.flexibleHeight = value; }
    }

    public string ToggleText
    {
        get { return toggleText == null ? null : toggleText.text; }
        set { if (toggleText != null) toggleText.text = value;}
    }

    public bool IsOn
    {
        get { return toggle == null ? false : toggle.isOn; }
        set { if (toggle != null)   toggle.isOn = value;}
    }

    public float LeftBorder // leftBorder < 0 ? % : pixel
    {
        get { return leftBorder; }
        // Clearing the cached size makes the next Update redo the layout with the new border.
        set { leftBorder = value; lastCheckboxPanelSize = Vector2.zero; }
    }

    public UnityAction<bool> OnValueChanged
    {
        get { return toggle == null ? null : onValueChanged; }
        // This removes every listener on the toggle, including ones added elsewhere, so only this
        // handler stays registered.
        set { if (toggle != null) { onValueChanged = value; 
                toggle.onValueChanged.RemoveAllListeners ();
                toggle.onValueChanged.AddListener (onValueChanged); } }
    }


    void Update()
    {
        Vector2 checkboxPanelSize = panelRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);

        // Layout is recomputed only when the panel size changes, not every frame.
        if (lastCheckboxPanelSize != checkboxPanelSize)
        {
            lastCheckboxPanelSize = checkboxPanelSize;

            // adjust the background image width to the height of the panel
            backgroundImageRT.SetSize(new Vector2(checkboxPanelSize.y, checkboxPanelSize.y), CoordinateSystem.IgnoreAnchorsAndPivot, false);

            // calculate toggleSize
            float toggleWidth;
            // Percentage case: 300 * (1 + -33/100) = 201. Pixel case with 50: 300 - 50 = 250.
            if (leftBorder < 0)
                toggleWidth = checkboxPanelSize.x * (1 + leftBorder / 100);
            else
                toggleWidth = checkboxPanelSize.x - leftBorder;

            Vector2 toggleSize = new Vector2(toggleWidth, checkboxPanelSize.y);

            // adjust the toggelRT width to the panel width and pin it to the right border
            toggleRT.SetSize(toggleSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            // Pinned right: x = panel width - toggle width, for example 300 - 201 = 99.
            toggleRT.SetPosition(new Vector2(checkboxPanelSize.x - toggleWidth, 0f), CoordinateSystem.IgnoreAnchorsAndPivot, false);

            // calculate toggleTextSize
            float borderWidth = checkboxPanelSize.y + 10;

            // With toggle width 201 and border 40, the text gets 161 px and starts at x = 40.
            Vector2 toggleTextSize = new Vector2(toggleSize.x - borderWidth, toggleSize.y);

            // adjust the toggelTextRT width to the panel width and pin it to the left border (respecting the image widht)
            toggleTextRT.SetSize(toggleTextSize, CoordinateSystem.IgnoreAnchorsAndPivot, false);
            toggleTextRT.SetPosition(new Vector2(borderWidth, 0f), CoordinateSystem.IgnoreAnchorsAndPivot, false);
        }
    }
}
