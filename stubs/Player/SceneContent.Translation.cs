// The Unity player's part: what the translation overlay prefab (TextParser.translationPanelPrefab, opened with F12 over
// any scene) holds beyond its scripts: the panel's buttons, dropdowns and search field joined to its handlers, a close
// button, the variant panels' input field (end of edit) and add/delete buttons, the error-list buttons.
// TranslationOverlayContent sits in LoginScene beside the singletons and joins the prefabs of the TextParser singleton.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class TranslationOverlayContent : MonoBehaviour
{
    void Awake()
    {
        var tp = TextParser.Instance;
        if (tp == null || tp.translationPanelPrefab == null) return;
        var panel = tp.translationPanelPrefab.gameObject;
        if (panel.GetComponents<TranslationPanelWiring>().Length == 0) panel.AddComponent<TranslationPanelWiring>();
    }

    internal static void Join<T>(Component template) where T : Component
    {
        if (template != null && template.gameObject.GetComponents<T>().Length == 0) template.gameObject.AddComponent<T>();
    }
}

// on the overlay prefab: each opened overlay gets its inspector wiring
public class TranslationPanelWiring : MonoBehaviour
{
    void Awake()
    {
        var panel = GetComponents<TranslationPanelScript>().FirstOrDefault();
        if (panel == null) return;
        SceneWiring.Wire(panel);
        var close = new GameObject("CloseButton", typeof(RectTransform));
        close.transform.SetParent(transform, false);
        close.AddComponent<Button>().onClick.AddListener(() => { if (panel != null) panel.CloseAndDestroy(); });
        TranslationOverlayContent.Join<TranslationVariantWiring>(SceneContent.Get<Component>(panel, "translationVariantPanelPrefab"));
        TranslationOverlayContent.Join<ErrorListButtonWiring>(SceneContent.Get<Component>(panel, "errorListButtonPrefab"));
    }
}

// on the variant panel prefab: the text field reports the end of an edit, the add and delete buttons their clicks
public class TranslationVariantWiring : MonoBehaviour
{
    void Awake()
    {
        var v = GetComponents<TranslationVariantPanelScript>().FirstOrDefault();
        if (v == null) return;
        if (v.variantInputField != null) v.variantInputField.onEndEdit.AddListener(v.OnVariantEndEdit);
        var add = SceneContent.Get<Button>(v, "addButton");
        var del = SceneContent.Get<Button>(v, "delButton");
        if (add != null) add.onClick.AddListener(v.OnAddButtonClicked);
        if (del != null) del.onClick.AddListener(v.OnDelButtonClicked);
    }
}

// on the error-list button prefab: the button's click
public class ErrorListButtonWiring : MonoBehaviour
{
    void Awake()
    {
        var e = GetComponents<ErrorListButtonScript>().FirstOrDefault();
        if (e == null) return;
        var b = GetComponents<Button>().FirstOrDefault() ?? gameObject.AddComponent<Button>();
        b.onClick.AddListener(e.OnErrorListButtonClicked);
    }
}
