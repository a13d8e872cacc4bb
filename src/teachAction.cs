/*
 * Advances a tutorial one step per completion: the first active child of root that is not the last
 * is hidden, and the next child is shown. When the loop reaches the last child instead, whether
 * that child is active or no earlier child was, all overOpen objects are enabled and this object
 * is disabled.
 */
using UnityEngine;

public class teachAction : NodeCompleteAction {
    public Transform root;
    public Transform[] overOpen;

    public override string GetTypeName()
    {
        return "动画/播放教程";
    }

    public override void OnComplete()
    {
        for (int i = 0; i < root.childCount; i++)
        {
            if (root.GetChild(i).gameObject.activeSelf && i != root.childCount - 1)
            {
                root.GetChild(i).gameObject.SetActive(false);
                root.GetChild(i + 1).gameObject.SetActive(true);
                break;
            }
            if (i == root.childCount - 1)
            {
                for (int j = 0; j < overOpen.Length; j++)
                {
                    overOpen[j].gameObject.SetActive(true);
                }
                this.gameObject.SetActive(false);
                break;
            }
        }

        FinishActing = true;
    }
}
