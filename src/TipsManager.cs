/*
 * Drives the hint and walkthrough buttons for the current level. On enable it reads the level's
 * line from tipsAsset, and a saved counter keyed "tips" plus the level number decides what is
 * unlocked: 0 nothing, 1 the short hint, 2 or more the paged walkthrough. Each rewarded video
 * watched through PlayAD raises the counter and refreshes the buttons, and NextTip/PrevTip page
 * through the walkthrough via ShowTipPanel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// 点击按钮提示
public class TipsManager : MonoBehaviour
{
    [Inject] public LevelManager levelManager;

    [Inject] ADManager adm; // 广告插件

    // 提示数据信息
    public TextAsset tipsAsset;
    public int nowLevel;

    public Transform lookADPanel; // 广告播放界面
    public Transform detailPanel; // 查看细节的界面
    public Transform hintBtn; // 提示按钮
    public Transform tipsBtn; // 攻略按钮

    /// <summary>
    /// Fields 0 to 2 hold the hint in zh, en and jp; each walkthrough page then takes four fields:
    /// a sprite name under Resources/Tips, then zh, en and jp text.
    /// </summary>
    public string[] tip;

    private int page = 0; // 当前的页数
    private static TipsManager instance;

    /// <summary>
    /// The first call finds the scene's TipsManager and caches it for later calls.
    /// </summary>
    public static TipsManager GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<TipsManager>();
        }
        return instance;
    }

    [Inject]
    TalkingDataController tdc;

    private void OnEnable()
    {
        nowLevel = levelManager.nowlevel;

        // nowLevel is 1-based, so level 1 reads the first line.
        string[] records = tipsAsset.text.Split('\n');
        tip = records[nowLevel - 1].Split(',');

        UpdateTipsPanel();
    }

    /// <summary>
    /// 根据关卡中的数据决定提示按钮和攻略按钮的内容
    /// </summary>
    public void UpdateTipsPanel()
    {
        switch (ES3.Load<int>("tips" + nowLevel, 0))
        {
            // A missing key counts as 0: the hint button stays clickable and the walkthrough
            // button is locked and disabled.
            case 0:
                hintBtn.Find("Hint").gameObject.SetActive(false);
                hintBtn.GetComponent<Button>().enabled = true;
                tipsBtn.Find("Tips").gameObject.SetActive(false);
                tipsBtn.Find("lock").gameObject.SetActive(true);
                tipsBtn.GetComponent<Button>().enabled = false;
                break;
            // One video watched: ShowHint fills and shows the hint, and the walkthrough button is
            // unlocked with its Tips child still hidden.
            case 1:
                ShowHint();
                tipsBtn.Find("Tips").gameObject.SetActive(false);
                tipsBtn.Find("lock").gameObject.SetActive(false);
                tipsBtn.GetComponent<Button>().enabled = true;
                break;

            default:
                ShowHint();
                tipsBtn.Find("Tips").gameObject.SetActive(true);
                tipsBtn.Find("lock").gameObject.SetActive(false);
                tipsBtn.GetComponent<Button>().enabled = true;
                break;
        }
    }

    /// <summary>
    /// 显示简单提示
    /// </summary>
    public void ShowHint()
    {
        var hint = hintBtn.Find("Hint");

        hint.Find("zh").GetComponent<Text>().text = tip[0];
        hint.Find("en").GetComponent<Text>().text = tip[1];
        hint.Find("jp").GetComponent<Text>().text = tip[2];
        hint.gameObject.SetActive(true);
        
        hintBtn.GetComponent<Button>().enabled = false;
    }

    /// <summary>
    /// 显示详细的提示
    /// </summary>
    public void ShowDetailTip()
    {
        detailPanel.gameObject.SetActive(true);
        page = 0;
        Debug.Log("广告播放完之后显示提示页面");
        ShowTipPanel();
    }

    /// <summary>
    /// 显示提示界面
    /// </summary>
    private void ShowTipPanel()
    {
        Debug.Log("显示第一页的细节内容");

        // 统计事件：点击查看攻略
        Dictionary<string, int> param = new Dictionary<string, int>();
        // Sent on every call, including each page turn, with the current level as the key.
        param.Add("关卡" + nowLevel, 1);
        tdc.OnEvent("查看攻略", param);
        print("统计数据发送完成");

        detailPanel.Find("prev").gameObject.SetActive(true);
        detailPanel.Find("next").gameObject.SetActive(true);
        // Page count is (tip.Length - 3) / 4 with integer division: 11 fields give 2 pages, so
        // pages 0 and 1. An out-of-range page returns with both arrows visible and the old content
        // left in place.
        if (page < 0 || (tip.Length - 3) / 4 <= page)
        {
            return;
        }
        if (page == 0)
        {
            detailPanel.Find("prev").gameObject.SetActive(false);
        }
        // On the last page the next arrow hides, so with a single page both arrows hide.
        if (page + 1 == (tip.Length - 3) / 4)
        {
            detailPanel.Find("next").gameObject.SetActive(false);
        }

        // Page p reads fields 4p+3 to 4p+6; page 1 uses fields 7 to 10.
        detailPanel.Find("tip").GetComponent<Image>().sprite = Resources.Load<Sprite>("Tips/" + tip[page * 4 + 3]);
        detailPanel.Find("Text/zh").GetComponent<Text>().text = tip[page * 4 + 4];
        detailPanel.Find("Text/en").GetComponent<Text>().text = tip[page * 4 + 5];
        detailPanel.Find("Text/jp").GetComponent<Text>().text = tip[page * 4 + 6];

        Debug.Log("获取提示成功");
    }

    /// <summary>
    /// 下一页的提示
    /// </summary>
    public void NextTip()
    {
        // No bounds check here; the hidden arrows keep paging in range.
        page += 1;
        ShowTipPanel();
    }

    /// <summary>
    /// 上一页提示
    /// </summary>
    public void PrevTip()
    {
        page -= 1;
        ShowTipPanel();
    }

    /// <summary>
    /// 播放广告
    /// </summary>
    public void PlayAD()
    {
        // Nothing unlocks unless the reward callback runs; with no video ready, the panel closes
        // after a message.
        if (adm.IsRewardVideoReady)
            adm.ShowRewardVideo(() =>
                    {
                        tdc.OnEvent("激励视频");
                        // The first video unlocks the hint and the second the walkthrough, which
                        // then opens at once.
                        ES3.Save<int>("tips" + nowLevel, ES3.Load<int>("tips" + nowLevel, 0) + 1);
                        // Reactivating an inactive object runs OnEnable, which reloads the tip
                        // line.
                        this.gameObject.SetActive(true);
                        UpdateTipsPanel();
                        if (ES3.Load<int>("tips" + nowLevel, 0) >= 2)
                        {
                            ShowDetailTip();
                        }
                        lookADPanel.gameObject.SetActive(false);
                        Debug.Log("广告播放结束！可以查看攻略了");
                    });
        else
        {
            GamePanelManager.instance.ShowMessage("视频加载失败，请检查网络");
            lookADPanel.gameObject.SetActive(false);
        }
    }

    public void ClosePanel(Transform panel)
    {
        panel.gameObject.SetActive(false);
    }

    public void ShowPanel(Transform panel)
    {
        panel.gameObject.SetActive(true);
    }
}
