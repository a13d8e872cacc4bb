/// <summary>
/// 记录对象的ID（MonoBehaviourWithID 和 ScriptableObjectWithID 的字段）
/// </summary>
[System.Serializable]
public class IDRecorder
{
}
