using UnityEngine;

public class LoadScene : MonoBehaviour {
    /// <summary>
    /// targetSceneId is not read; scene index 1 is always loaded.
    /// </summary>
    public int targetSceneId = 1;
    private void Start()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }
}
