/*
 * Keeps one persistent SceneFader that loads scenes and tracks a stack of scenes to return to.
 * LoadScene pushes the current scene, or truncates the stack when the target is already on it.
 * LoadSceneBefore pops the top entry, and Escape calls it while the stack is not empty. Every load
 * goes through DoLoad, which re-enables the Escape handler and hides the loading panel. The panel
 * can be shown after a delay, with at most one pending show coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

// Loads scenes and keeps the stack of scenes to return to (the back button and Escape go there).
public class SceneFader : MonoBehaviour
{
    public static SceneFader instance;

    public GameObject loadingPanel;
    public bool useCommonEscapeHandler = true;

    readonly List<string> sceneStack = new List<string>();
    Coroutine pendingLoadingPanel;

    void Awake()
    {
        // A second instance arriving with a newly loaded scene is destroyed, so the first one and
        // its stack survive.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        if (loadingPanel != null) loadingPanel.SetActive(false);
    }

    void Update()
    {
        if (useCommonEscapeHandler && Input.GetKeyDown(KeyCode.Escape) && sceneStack.Count > 0)
            LoadSceneBefore();
    }

    public string SceneToReturn => sceneStack.Count > 0 ? sceneStack[sceneStack.Count - 1] : string.Empty;

    public string MySceneStackPeek() => SceneToReturn;

    public void LoadScene(string sceneName)
    {
        string current = SceneManager.GetActiveScene().name;
        // With stack [A, B, C] and current scene D, LoadScene("B") cuts the stack to [A] and does
        // not push D, so back then goes to A.
        int idx = sceneStack.LastIndexOf(sceneName);
        if (idx >= 0)
            sceneStack.RemoveRange(idx, sceneStack.Count - idx); // going back to a scene already on the stack
        else if (!string.IsNullOrEmpty(current) && current != sceneName)
            sceneStack.Add(current);
        DoLoad(sceneName);
    }

    // Goes back to the scene to return to. loadOnlyReplaced: only when a scene to return to was set (ReplaceSceneToReturn), else stays.
    public void LoadSceneBefore(Button sender = null, bool stopTTS = true, bool loadOnlyReplaced = false)
    {
        if (sender != null) sender.interactable = false;
        if (stopTTS && TextParser.Instance != null) TextParser.Instance.Silence();
        // With an empty stack, back goes to "LoginScene", or does nothing when loadOnlyReplaced is
        // set.
        if (sceneStack.Count == 0)
        {
            if (loadOnlyReplaced) return;
            DoLoad("LoginScene");
            return;
        }
        string target = sceneStack[sceneStack.Count - 1];
        sceneStack.RemoveAt(sceneStack.Count - 1);
        DoLoad(target);
    }

    public void ReplaceSceneToReturn(string sceneName)
    {
        // Replaces the top entry in place, or pushes it when the stack is empty.
        if (sceneStack.Count == 0) sceneStack.Add(sceneName);
        else sceneStack[sceneStack.Count - 1] = sceneName;
    }

    public void ForgetScenesToReturn()
    {
        sceneStack.Clear();
    }

    void DoLoad(string sceneName)
    {
        // Each load re-enables the Escape handler, so a scene that disables it must do so again
        // after loading.
        useCommonEscapeHandler = true;
        HideLoadingPanel();
        SceneManager.LoadScene(sceneName);
    }

    public void ShowLoadingPanel(float delay = 0f)
    {
        // Cancels any pending delayed show first, so only one timer can turn the panel on.
        if (pendingLoadingPanel != null) StopCoroutine(pendingLoadingPanel);
        pendingLoadingPanel = null;
        if (delay <= 0f) SetLoadingPanel(true);
        else pendingLoadingPanel = StartCoroutine(ShowLoadingPanelDelayed(delay));
    }

    IEnumerator ShowLoadingPanelDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        pendingLoadingPanel = null;
        SetLoadingPanel(true);
    }

    public void HideLoadingPanel()
    {
        if (pendingLoadingPanel != null) StopCoroutine(pendingLoadingPanel);
        pendingLoadingPanel = null;
        SetLoadingPanel(false);
    }

    void SetLoadingPanel(bool show)
    {
        if (loadingPanel != null) loadingPanel.SetActive(show);
    }

    public IEnumerator ShowLoadingPanelWhileAnyIsTrue(List<Func<bool>> conditions)
    {
        ShowLoadingPanel();
        // Waits while any condition holds; null entries are skipped, and a null list ends the wait
        // at once.
        while (conditions != null && conditions.Exists(c => c != null && c()))
            yield return null;
        HideLoadingPanel();
    }
}
