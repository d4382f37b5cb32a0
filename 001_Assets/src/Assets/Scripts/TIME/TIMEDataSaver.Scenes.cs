using UnityEngine.SceneManagement;

// TIME scenes: leaving the training screen (back button, end of training) sends the session's unsaved results
public partial class TIMEDataSaver
{
    protected override void Awake()
    {
        base.Awake();
        if (instance == this)
            SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    protected override void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        base.OnDestroy();
    }

    void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == "TIMETrainingScene" && current_TIME_Param != null && CurrentPatient != null)
            StartCoroutine(SaveResults());
    }
}
