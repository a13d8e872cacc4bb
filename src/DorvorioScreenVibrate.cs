/*
 * Node action that shakes the object at SceneCanvas/SceneCamera for druation seconds with per-axis
 * strength, finishing immediately without waiting.
 */
using UnityEngine;
using DG.Tweening;

// 节点动作: 震动屏幕

public class DorvorioScreenVibrate : NodeCompleteAction {

    public float druation = 2;
    public Vector3 strength = new Vector3(10,50,0);

    public override string GetTypeName()
    {
        return "沙雕系/抖动屏幕";
    }

    public override void OnComplete()
    {
        print("开始抖动屏幕");
        GameObject.Find("SceneCanvas/SceneCamera").transform.DOShakePosition(druation,strength);
        FinishActing = true;
    }
}
