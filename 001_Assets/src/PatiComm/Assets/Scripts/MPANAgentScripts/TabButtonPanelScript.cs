/*
 * Configures one tab header in a row of tabs. The arrow buttons appear only when a move callback
 * is given, and the label shows a one-based number. The choose button runs its callback and
 * highlights this tab while dimming every other CanvasGroup under the same parent.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class TabButtonPanelScript : MonoBehaviour
{
    [SerializeField] private Button moveTabLeftButton;
    [SerializeField] private Button moveTabRightButton;
    [SerializeField] private Button chooseTabButton;

    public void InitializeTabButtonPanel(string tabNamePre, int imgNo, int activeImgNo,
                                            UnityAction OnMoveLeftButtonClicked, UnityAction OnMoveRightButtonClicked, UnityAction OnChooseTabButtonClicked)
    {
        // A null callback hides the arrow; otherwise old listeners are removed first so repeated
        // initialisation does not stack handlers.
        if (OnMoveLeftButtonClicked == null)
        {
            moveTabLeftButton.gameObject.SetActive(false);
        }
        else
        {
            moveTabLeftButton.gameObject.SetActive(true);
            moveTabLeftButton.onClick.RemoveAllListeners();
            moveTabLeftButton.onClick.AddListener(OnMoveLeftButtonClicked);
        }

        if (OnMoveRightButtonClicked == null)
        {
            moveTabRightButton.gameObject.SetActive(false);
        }
        else
        {
            moveTabRightButton.gameObject.SetActive(true);
            moveTabRightButton.onClick.RemoveAllListeners();
            moveTabRightButton.onClick.AddListener(OnMoveRightButtonClicked);
        }

        // The label text sits on the choose button object itself; imgNo is zero-based, so with a
        // format such as "Tab {0}" an imgNo of 0 shows "Tab 1".
        chooseTabButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format(tabNamePre, (imgNo + 1));
        if (OnChooseTabButtonClicked == null)
        {
            chooseTabButton.interactable = false;
        }
        else
        {
            chooseTabButton.interactable = true;
            chooseTabButton.onClick.RemoveAllListeners();
            chooseTabButton.onClick.AddListener(OnChooseTabButtonClicked);
            // Added after the caller's callback, so it runs second; it walks every CanvasGroup
            // under the parent, including nested ones, and highlights only this panel's own.
            chooseTabButton.onClick.AddListener(() =>
            {
                foreach (CanvasGroup cg in transform.parent.gameObject.GetComponentsInChildren<CanvasGroup>())
                {
                    MarkTabHighlighted(cg, cg.gameObject == this.gameObject);
                }
            }
            );

        }
        // Initial state: only the tab whose imgNo equals activeImgNo is highlighted.
        MarkTabHighlighted(this.gameObject.GetComponent<CanvasGroup>(), imgNo == activeImgNo);
    }

    /// <summary>
    /// A highlighted tab gets full opacity and a bold label, others get half opacity and normal
    /// style; the label is the first text whose name matches the choose button's name.
    /// </summary>
    private void MarkTabHighlighted(CanvasGroup cg, bool highLighted)
    {
        cg.alpha = highLighted ? 1.0f : 0.5f;
        foreach (TextMeshProUGUI tmp in cg.gameObject.GetComponentsInChildren<TextMeshProUGUI>())
        {
            if (tmp.name == this.chooseTabButton.name)
            {
                tmp.fontStyle = highLighted ? FontStyles.Bold : FontStyles.Normal;
                break;
            }
        }
    }
}
