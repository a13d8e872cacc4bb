/*
 * Drives the level info panel on the level select screen. OnShowLevelPanelSelect stores the chosen
 * level, shows the panel with the level number and ending progress, and turns sliding off.
 * OnStartClick records the start time and loads that level, shows a banner and the game panel, and
 * removes the level from the saved NewLevels list. Ending counts come from the levelEnds text
 * resource, which Start reads with one line per level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using DG.Tweening;

public class LevelPanelManager : MonoBehaviour
{
    /// <summary>
    /// Read and written through the static instance: false while the level panel is open, true
    /// again after start or TrunOff.
    /// </summary>
    public bool IsSlide { get; set; }

    public static LevelPanelManager instance { get; private set; }

    [Inject] private ADManager adm;

    static LevelPanelManager()
    {
        instance = new LevelPanelManager();
        instance.IsSlide = true;
    }

    private LevelPanelManager()
    {
    }

    string[] levelEnds;
    List<int> endIds = new List<int>();
    Transform levelPanel;
    int nowLevel;

    [Inject] private LevelManager levelmanager;

    void Start()
    {
        ReadEnds("levelEnds");
        levelPanel = GetLevelPanel();
        print(levelPanel.gameObject.name);
    }

    public void OnStartClick()
    {
        ES3.Save<string>("level" + nowLevel + "Start", DateTime.Now.ToLongTimeString());
        levelmanager.LoadLevel(nowLevel);
        //加载广告
        adm.ShowBanner();
        GetGamePanel().gameObject.SetActive(true);
        // Rebuilds the comma list without the current level. For example, "3,7," with level 7
        // becomes "3,", and the empty element after the trailing comma is skipped.
        string delLevel = "";
        // This load has no default value, so the NewLevels key must already exist.
        string[] level = ES3.Load<string>("NewLevels").Split(',');
        foreach (var item in level)
        {   
            if(item!=""&&(this.nowLevel!=int.Parse(item))){
                delLevel+=(item+",");
            }
        }
        ES3.Save<string>("NewLevels",delLevel);
        LevelPanelManager.instance.IsSlide = true;
    }

    public void OnShowLevelPanelSelect(int nowlevel)
    {
        nowLevel = nowlevel;
        levelPanel.gameObject.SetActive(true);
        SetLevelPanel();
        LevelPanelManager.instance.IsSlide = false;
    }

    public void TrunOff(){
        LevelPanelManager.instance.IsSlide = true;
    }

    /// <summary>
    /// 从json文件读取结局数据
    /// </summary>
    /// <param name="path">文件名，不带拓展名</param>
    private void ReadEnds(string path)
    {
        TextAsset levelEnds = Resources.Load<TextAsset>(path);
        this.levelEnds = levelEnds.text.Split('\n');
    }

    /// <summary>
    /// 设置LevelPanel展示信息
    /// </summary>
    bool SetLevelPanel()
    {
        levelPanel.Find("第几关").GetComponent<Text>().text = nowLevel.ToString();
        // Counts split elements minus one, which fits a list where each entry is followed by a
        // comma: "2,5," gives 2 and the default "-1" gives 0. The shown value is capped at the
        // level's total.
        int unlocked = ES3.Load<string>("unlocked" + nowLevel, "-1").Split(',').Length - 1;
        int endsCount = GetEndsCount(nowLevel);
        levelPanel.Find("schedule").GetComponent<Text>().text = (unlocked < endsCount ? unlocked : endsCount) + " / " + endsCount;
        return true;
    }

    /// <summary>
    /// 设置LevelPanel 物品选择信息
    /// </summary>
    bool SetSelectItem()
    {
        return true;
    }

    /// <summary>
    /// 获取LevelPanel面板
    /// </summary>
    /// <returns></returns>
    Transform GetLevelPanel()
    {
        return GameObject.Find("UICanvas").transform.Find("Panel/SelectLevel/LevelPanel");
    }

    /// <summary>
    /// 获取GamePanel面板
    /// </summary>
    /// <returns></returns>
    Transform GetGamePanel()
    {
        return GameObject.Find("UICanvas").transform.Find("Panel/GamePanel");
    }

    /// <summary>
    /// 获取当前关的分支数
    /// </summary>
    /// <returns></returns>
    int GetEndsCount(int level)
    {
        // Level 25 is fixed at one ending. Other levels count the '|'-separated parts of line
        // level - 1, so "a|b|c" gives 3.
        if (level == 25) return 1;
        string[] endsForLevel = levelEnds[level - 1].Split('|');
        return endsForLevel.Length;
    }

}
