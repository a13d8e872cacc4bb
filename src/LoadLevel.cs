/*
 * Sets up the level title when the scene starts. It picks the digit sprite for the current level
 * and, for one-digit levels, moves the surrounding characters and cat inward. After one second it
 * makes the set and tip buttons clickable again.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LoadLevel : MonoBehaviour
{
    [Inject]
    private LevelManager lm;

    [Inject]
    private GameSceneManager gsm;

    public Sprite[] digits;

    private Transform digit;
    private Transform character0;
    private Transform character1;
    private Transform cat;
    void Start()
    {
        int idx = lm.nowlevel;
        digit = transform.Find("levelText/digit");
        character0 = transform.Find("levelText/第");
        character1 = transform.Find("levelText/关");
        cat = transform.Find("cat");
        if(idx < 10)
        {
            // digits is indexed by the level number itself, so it needs a sprite for every level
            // number used.
            digit.GetComponent<Image>().sprite = digits[idx];
            character0.localPosition = new Vector3(-150, character0.localPosition.y, 0);
            character1.localPosition = new Vector3(150, character1.localPosition.y, 0);
            cat.localPosition = new Vector3(225, cat.localPosition.y, 0);
        }
        else
        {
            digit.GetComponent<Image>().sprite = digits[idx];
        }
        //tip按钮和set按钮在一秒后变得可以点击 与更新gamepanel持续时间一样
        Invoke("AllowInteraction", 1);
    }

    //使setBtn和tipBtn变得可以交互
    void AllowInteraction()
    {
        print("允许节点交互");
        gsm.setBtn.GetComponent<Image>().raycastTarget = true;
        gsm.tipBtn.GetComponent<Image>().raycastTarget = true;
    }
}
