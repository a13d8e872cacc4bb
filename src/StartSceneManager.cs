/*
 * When Start runs, loads the scene whose index the injected Settings hold.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// 开始场景：载入设置中的目标场景
/// </summary>
public class StartSceneManager : MonoBehaviour
{
    [System.Serializable]
    public class Settings
    {
        public int TargetSceneIndex;

        public Settings(int targetSceneIndex)
        {
            TargetSceneIndex = targetSceneIndex;
        }
    }

    [Inject] private Settings settings;

    void Start()
    {
        // Start comes after InjectScene's injection, so settings is already set.
        SceneManager.LoadScene(settings.TargetSceneIndex);
    }
}
