// The Unity player's part: what the VIWO scene files hold beyond their scripts: the camera and the canvas the cards
// are dealt on, the playing-card prefab (face and back), slider ranges and the buttons' inspector listeners.
// Each class is a scene root listed before the scene's own script in the scene table, so its Awake runs first.
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VIWOStartupSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("VIWOStartupSceneScript");
        if (s == null) return;
        SceneContent.Range(SceneContent.Get(s, "durationSlider"), 1, 12);
        // the level button: number on top, check / continue / lock icon below
        var holder = SceneContent.Child(transform, "Prefabs");
        holder.gameObject.SetActive(false);
        var button = SceneContent.Button(holder, "LevelSelectButton", null, null);
        SceneContent.Text(SceneContent.Child(button.transform, "Top Panel"), "LevelNo Text", "");
        SceneContent.Text(SceneContent.Child(button.transform, "Bottom Panel"), "LevelIcon Text", "");
        button.gameObject.AddComponent<VIWOLevelButtonSpot>();
        SceneContent.Set(s, "levelSelectButtonPrefab", button);
    }
}

// The spot on the screen where a level button lies, named after the level number it shows ("Level 3"), so that one of
// several buttons of the same name ("Locked") can be clicked; a click there reaches the button.
public class VIWOLevelButtonSpot : MonoBehaviour
{
    Transform spot;

    void LateUpdate()
    {
        var no = transform.Find("Top Panel/LevelNo Text");
        var text = no != null ? no.GetComponent<TextMeshProUGUI>() : null;
        if (text == null || string.IsNullOrEmpty(text.text)) return;
        if (spot == null) spot = SceneContent.Child(transform, "spot");
        spot.name = "Level " + text.text;
    }
}

public class VIWOTrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = SceneContent.Script("VIWOTrainingScript");
        if (s == null) return;
        // the scene's camera looks at the canvas from the front, so a card shows its face until it is turned
        var cam = SceneContent.Child(transform, "Main Camera").gameObject;
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 0, -10);
        // the screen-sized canvas the cards are dealt from (found by name)
        var canvas = SceneContent.Child(transform, "Canvas").gameObject;
        canvas.AddComponent<Canvas>();
        foreach (var c in FindObjectsOfType<Canvas>())
        {
            var rt = c.GetComponent<RectTransform>();
            if (rt != null && rt.rect.width <= 0) rt.sizeDelta = new Vector2(1920, 1080);
        }
        var card = CardPrefab(SceneContent.Child(transform, "Prefabs"));
        SceneContent.Set(s, "cardImagePrefab", card);
        var instruction = (MonoBehaviour)SceneContent.Get(s, "instructionPanel");
        SceneContent.Set(instruction, "cardImagePrefab", card);
        ((Button)SceneContent.Get(instruction, "continueButton")).onClick.AddListener(SceneContent.Call(s, "OnInstructionPanelContinueClicked"));
        ((Button)SceneContent.Get(s, "continueButton")).onClick.AddListener(SceneContent.Call(s, "OnContinueButtonClicked"));
        ((Button)SceneContent.Get(s, "memorizeButton")).onClick.AddListener(SceneContent.Call(s, "OnMemorizeButtonClicked"));
        ((Button)SceneContent.Get(s, "transparentButton")).onClick.AddListener(SceneContent.Call(s, "OnTransparentButtonClicked"));
        ((Button)SceneContent.Get(s, "backButton")).onClick.AddListener(SceneContent.Call(s, "OnBackButtonClicked"));
    }

    // the card: its back, and its face with suit symbols, value letters, picture and points; kept in an inactive holder
    static GameObject CardPrefab(Transform holder)
    {
        holder.gameObject.SetActive(false);
        var card = SceneContent.Child(holder, "CardImage").gameObject;
        card.AddComponent<Shapes2D.Shape>();
        card.AddComponent<Shadow>();
        card.AddComponent<CanvasGroup>();
        var back = SceneContent.Child(card.transform, "Card Back").gameObject;
        var backImage = back.AddComponent<Image>();
        var view = card.AddComponent<VIWOCardBackView>();
        view.group = card.GetComponent<CanvasGroup>();
        view.back = backImage;
        view.label = SceneContent.Text(back.transform, "Back Colour", "");
        var face = SceneContent.Child(card.transform, "Card Face").gameObject;
        face.AddComponent<Image>();
        var ornament = SceneContent.Child(face.transform, "Ornament");
        Type cardType = null;
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            if ((cardType = a.GetType("VIWOCardScript")) != null) break;
        if (cardType == null) return card;
        var script = (MonoBehaviour)card.AddComponent(cardType);
        SceneContent.Set(script, "cardBackground", back);
        SceneContent.Set(script, "cardForeground", face);
        SceneContent.Set(script, "cardOrnament", (RectTransform)ornament);
        SceneContent.Set(script, "cardCenter", SceneContent.Child(face.transform, "Center").gameObject.AddComponent<Image>());
        SceneContent.Set(script, "cardColorUpper", SceneContent.Child(face.transform, "Suit Upper").gameObject.AddComponent<Image>());
        SceneContent.Set(script, "cardColorLower", SceneContent.Child(face.transform, "Suit Lower").gameObject.AddComponent<Image>());
        SceneContent.Set(script, "cardNameUpper", SceneContent.Text(face.transform, "Value Upper", ""));
        SceneContent.Set(script, "cardNameLower", SceneContent.Text(face.transform, "Value Lower", ""));
        SceneContent.Set(script, "cardPoints", SceneContent.Text(face.transform, "Points", ""));
        return card;
    }
}

// What the screen shows of a card lying face down: its back's colour while the card is not faded out
// (the memory games colour and fade the backs), as a text the Player's `show` prints.
public class VIWOCardBackView : MonoBehaviour
{
    public CanvasGroup group;
    public Image back;
    public TextMeshProUGUI label;

    void LateUpdate()
    {
        if (label == null || back == null) return;
        bool seen = group == null || group.alpha >= 0.5f;
        label.text = seen ? "back " + ColourName(back.color) : "";
    }

    static string ColourName(Color c)
    {
        if (c.b > 0.6f && c.r < 0.3f) return "blue";
        if (c.r > 0.8f && c.g > 0.3f && c.g < 0.7f && c.b < 0.2f) return "orange";
        if (c.g > c.r && c.g > c.b) return "green";
        return "white";
    }
}
