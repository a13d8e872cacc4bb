/*
 * Puts a text into the message Text and shows it; instance points to the last one that ran Awake.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏面板：显示提示信息
/// </summary>
public class GamePanelManager : MonoBehaviour
{
    public static GamePanelManager instance;

    public Text message;

    void Awake()
    {
        instance = this;
    }

    public void ShowMessage(string text)
    {
        message.text = text;
        message.gameObject.SetActive(true);
    }
}
