using UnityEngine.SceneManagement;

// ATFO scenes: leaving the training screen sends the results not saved yet (a puzzle left after a wrong choice)
public partial class ATFODataSaver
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
        if (scene.name == "ATFOTrainingScene" && current_ATFO_Param != null && CurrentPatient != null)
            StartCoroutine(SaveResults());
    }
}
