using UnityEngine;

/// <summary>
/// 节点完成时执行的动作。OnComplete 执行完毕后把 FinishActing 设为 true。
/// </summary>
public abstract class NodeCompleteAction : MonoBehaviour
{
    public bool FinishActing;

    public abstract string GetTypeName();

    public abstract void OnComplete();
}
