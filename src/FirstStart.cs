/*
 * On first launch, where the saved FirstStart flag defaults to 1, shows the intro panel, saves the
 * flag as 0 plus NewLevels, and hides the panel after 16 seconds.
 */
using UnityEngine;

// 初次进入游戏播放动画

public class FirstStart : MonoBehaviour {
    public Transform initAnimePanel;

    private void Start()
    {
        if (ES3.Load("FirstStart", 1) == 1) {
            initAnimePanel.gameObject.SetActive(true);
            ES3.Save("FirstStart", 0);
            ES3.Save<string>("NewLevels", "1,2,3");
            Invoke("CloseInitAnimePanel", 16f);
        }
    }

    private void CloseInitAnimePanel() {
        initAnimePanel.gameObject.SetActive(false);
    }
}
