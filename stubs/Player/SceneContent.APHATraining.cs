// The Unity player's part: what the APHATrainingScene file holds (see below).
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static APHAStartupSceneContent;
using static SceneContent;

// What the APHATrainingScene file holds and no script creates: the canvas (found by name) over the screen with the play area,
// each side button, score and coin in its own panel (the scene shows or hides the panels), the continue buttons as
// HeadAppButtons, the message text in the message panel, the star prefab put aside.
public class APHATrainingSceneContent : MonoBehaviour
{
    void Awake()
    {
        var s = FindObjectOfType<APHATrainingSceneScript>();
        if (s == null)
            return;
        Transform root = s.transform;
        s.myCanvas.gameObject.name = "Canvas";
        Stretch(s.myCanvas.GetComponent<RectTransform>());
        s.playArea.transform.SetParent(s.myCanvas.transform, false);
        Stretch(s.playArea.GetComponent<RectTransform>());
        if (s.playArea.GetComponent<CanvasGroup>() == null)
            s.playArea.AddComponent<CanvasGroup>();
        s.leftGameContinueButton = ContinueButton(s.leftGameContinueButton, "leftGameContinueButton");
        s.rightGameContinueButton = ContinueButton(s.rightGameContinueButton, "rightGameContinueButton");
        // the inspector's listeners of the visible side buttons; the continue buttons count down with their AutoContinueButton
        foreach (var f in new[] { "leftGameContinueButton", "rightGameContinueButton" })
        {
            ((Button)SceneContent.Get(s, f)).onClick.AddListener(s.OnGameContinueButtonClicked);
            TimeAlerAtfoContent.AutoContinue(s, f);
        }
        s.leftGameBackButton.onClick.AddListener(s.OnGameBackButtonClicked);
        s.rightGameBackButton.onClick.AddListener(s.OnGameBackButtonClicked);
        s.leftPauseButton.onClick.AddListener(s.OnPauseButtonClick);
        s.rightPauseButton.onClick.AddListener(s.OnPauseButtonClick);
        foreach (Component c in new Component[] { s.leftGameBackButton, s.leftGameContinueButton, s.leftPauseButton, s.rightGameBackButton,
                     s.rightGameContinueButton, s.rightPauseButton, s.scoreTextLeft, s.scoreTextRight })
            c.transform.SetParent(Panels(s.myCanvas.transform, c.name + " Panel"), false);
        s.coinLeft.transform.SetParent(Panels(s.myCanvas.transform, "coinLeft Panel"), false);
        s.coinRight.transform.SetParent(Panels(s.myCanvas.transform, "coinRight Panel"), false);
        s.starsPanel.transform.SetParent(s.myCanvas.transform, false);
        s.messagePanel.transform.SetParent(s.myCanvas.transform, false);
        s.messageText.transform.SetParent(s.messagePanel.transform, false);
        s.starImagePrefab.gameObject.SetActive(false);
    }

    // the scene's continue buttons are HeadAppButtons (the script takes them as such)
    static Button ContinueButton(Button synthesized, string name)
    {
        if (synthesized is HeadAppButton)
            return synthesized;
        var go = Child(synthesized.transform.parent, name).gameObject;
        HeadAppButtonParts(go);
        var hab = go.AddComponent<HeadAppButton>();
        Destroy(synthesized.gameObject);
        return hab;
    }
}
