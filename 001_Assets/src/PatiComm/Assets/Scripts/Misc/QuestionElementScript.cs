/*
 * Sets up one editable line in a question list, filling the placeholder and text and attaching the
 * caller's callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class QuestionElementScript : MonoBehaviour
{
    [SerializeField] private TMP_InputField questionInputField;
    [SerializeField] private TextMeshProUGUI ifPlaceholder;
    [SerializeField] private Button addQuestionButton;
    [SerializeField] private Button subQuestionButton;

    public void SetupQuestionLine(string placeholder, string text, UnityAction OnAddBtnClicked, UnityAction OnSubBtnClicked, UnityAction<string> OnEndEdit)
    {
        ifPlaceholder.text = placeholder;
        questionInputField.text = text;
        // A null OnEndEdit keeps whatever listeners the field already has; a given one replaces
        // them.
        if (OnEndEdit != null)
        {
            questionInputField.onEndEdit.RemoveAllListeners();
            questionInputField.onEndEdit.AddListener(OnEndEdit);
        }

        // A null add or remove callback hides that button, so callers decide which lines offer
        // plus or minus; listeners are replaced, not stacked.
        if (OnAddBtnClicked != null)
        {
            addQuestionButton.gameObject.SetActive(true);
            addQuestionButton.onClick.RemoveAllListeners();
            addQuestionButton.onClick.AddListener(OnAddBtnClicked);
        }
        else
        {
            addQuestionButton.gameObject.SetActive(false);
        }

        if (OnSubBtnClicked != null)
        {
            subQuestionButton.gameObject.SetActive(true);
            subQuestionButton.onClick.RemoveAllListeners();
            subQuestionButton.onClick.AddListener(OnSubBtnClicked);
        }
        else
        {
            subQuestionButton.gameObject.SetActive(false);
        }
    }
}
