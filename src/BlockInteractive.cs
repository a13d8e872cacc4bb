/*
 * Node action that, on completion, turns off raycast targeting on the Images of the scene
 * manager's setBtn and tipBtn so they stop receiving clicks, then marks itself finished.
 */
using UnityEngine;
using UnityEngine.UI;

// 这个交互禁止交互

public class BlockInteractive : NodeCompleteAction
{
    [Zenject.Inject] GameSceneManager gsm;

    public override string GetTypeName()
    {
        return "沙雕系/禁止交互";
    }

    public override void OnComplete()
    {
        ProhibitInteraction();
        FinishActing = true;

        print("节点动作禁止交互执行成功");
    }

    /// <summary>
    /// 禁止交互
    /// </summary>
    private void ProhibitInteraction()
    {
        print("节点动作禁止交互");
        gsm.setBtn.GetComponent<Image>().raycastTarget = false;
        gsm.tipBtn.GetComponent<Image>().raycastTarget = false;
    }
}
