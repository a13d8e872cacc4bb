/*
 * Only holds the two button transforms that the scene builder assigns.
 */
using UnityEngine;

/// <summary>
/// 游戏场景中的设置按钮和提示按钮
/// </summary>
public class GameSceneManager : MonoBehaviour
{
    public Transform setBtn;
    public Transform tipBtn;
}
