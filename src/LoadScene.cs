using UnityEngine;

public class LoadScene : MonoBehaviour {
    /// <summary>
    /// The build index of the scene loaded on Start.
    /// </summary>
    public int targetSceneId = 1;
    private void Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(targetSceneId);
    }
}
