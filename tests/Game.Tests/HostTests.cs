/*
 * Plays the game's scenes end to end through a TestHost. Each test starts a host, drives it with
 * text commands such as click, call, set, mouse and drag addressed by scene paths, and moves time
 * on with Frame and Wait. It then checks which objects are active, component values, ES3 save data
 * and the host's log. A host may take edited settings text, a step run before the game starts, or
 * the save folder of an earlier host, which lets a test check what one launch leaves for the next.
 * Wait lengths sit on either side of the game's own delays, so changing such a delay means
 * changing them too.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The game's scenes, played through the host's commands.</summary>
public class HostTests
{
    /// <summary>
    /// Scene path prefixes: those ending in a slash take a child name directly, while Items, V and
    /// Message each name one object and need a slash before a child name.
    /// </summary>
    const string S = "UICanvas/Panel/SelectLevel/", G = "UICanvas/Panel/GamePanel/", T = G + "Tips/",
        Items = "UICanvas/Panel/Collection/Items", I = Items + "/", B = "UICanvas/Panel/Book/", V = "UICanvas/Panel/Setting/Volume", L = "SceneCanvas/Level/",
        Message = "UICanvas/Panel/Message";

    /// <summary>Settings with the given reward video networks: none, so that no video is ever ready, or Unity's, whose player may skip.</summary>
    static string Videos(string networks) => TestHost.Settings(s => s.Replace("\"RewardVideoLogic\": [ \"谷歌\", \"穿山甲\", \"Unity\" ]", "\"RewardVideoLogic\": [" + networks + "]"));
    /// <summary>
    /// Videos edits the settings with a plain string Replace, so it only takes effect while the
    /// default settings hold that exact RewardVideoLogic text, spaces included; with no match the
    /// host keeps all three networks. An empty list leaves an empty JSON array.
    /// </summary>
    static string NoVideos => Videos("");

    /// <summary>
    /// Both clicks go in one Run, in order: the level's button on the select screen opens its
    /// panel, and that panel's start button then starts the level.
    /// </summary>
    static void StartLevel(TestHost t, int level) => t.Run("click " + S + "level" + level, "click " + S + "LevelPanel/start");

    [Fact]
    public void StartSceneLoadsTheGameScene()
    {
        using var t = new TestHost();
        // A new host has already passed the start scene, so its manager is gone and the level
        // select is showing.
        Assert.Null(t.Host.Find("StartSceneManager"));
        Assert.True(t.Active(S + "level1"));
        // The project container and the scene container must hand out the very same ADManager
        // instance.
        Assert.Same(t.Host.Project.Resolve<ADManager>(), t.Host.Scene.Resolve<ADManager>());
    }

    [Fact]
    public void FirstLaunchShowsTheIntroOnce()
    {
        using var t = new TestHost();
        Assert.True(t.Active("UICanvas/Panel/FirstStart/Intro"));
        Assert.Equal(0, ES3.Load<int>("FirstStart"));
        Assert.Equal("1,2,3", ES3.Load<string>("NewLevels"));
        // The intro is still up after 15.5 s and gone after 16.1 s, so its time on screen lies
        // between the two.
        t.Host.Wait(15.5f);
        Assert.True(t.Active("UICanvas/Panel/FirstStart/Intro"));
        t.Host.Wait(0.6f);
        Assert.False(t.Active("UICanvas/Panel/FirstStart/Intro"));

        // A second host reuses the first one's save folder, so what the first launch saved keeps
        // the intro hidden.
        using var again = new TestHost(saveDir: t.SaveDir);
        Assert.False(again.Active("UICanvas/Panel/FirstStart/Intro"));
    }

    [Fact]
    public void SavedLanguageWinsOverTheSystemOne()
    {
        // The Japanese choice is saved before the game starts, while Application.systemLanguage
        // keeps its English default. After 0.2 s, only jp is active among zh, jp and en.
        using var t = new TestHost(beforeStart: () => ES3.Save("sysLanguage", SystemLanguage.Japanese));
        t.Host.Wait(0.2f);
        Assert.Equal(new[] { false, true, false }, new[] { "zh", "jp", "en" }.Select(l => t.Active("UICanvas/Panel/Language/" + l)));
    }

    [Fact]
    public void LevelPanelShowsUnlockedEndsClampedToTheTotal()
    {
        // Level 2 gets more saved entries than its total of 3, yet its panel still reads 3 / 3.
        // Level 1 has nothing saved and reads 0 / 2.
        using var t = new TestHost(beforeStart: () => ES3.Save("unlocked2", "-1,1,2,3,4"));
        t.Run("click " + S + "level2");
        Assert.Equal("2", t.Get<Text>(S + "LevelPanel/第几关").text);
        Assert.Equal("3 / 3", t.Get<Text>(S + "LevelPanel/schedule").text);
        // IsSlide is false while a level panel is open and true again once it is closed.
        Assert.False(LevelPanelManager.instance.IsSlide);
        t.Run("click " + S + "LevelPanel/close", "click " + S + "level1");
        Assert.Equal("0 / 2", t.Get<Text>(S + "LevelPanel/schedule").text);
        t.Run("click " + S + "LevelPanel/close");
        Assert.True(LevelPanelManager.instance.IsSlide);
    }

    [Fact]
    public void StartingALevel()
    {
        using var t = new TestHost();
        StartLevel(t, 2);
        // Starting level 2 records it as the current level and saves level2Start. It also drops 2
        // from NewLevels, turning 1,2,3 into 1,3, with a trailing comma.
        Assert.Equal(2, t.Host.Scene.Resolve<LevelManager>().nowlevel);
        Assert.NotNull(ES3.Load<string>("level2Start"));
        Assert.Equal("1,3,", ES3.Load<string>("NewLevels"));
        Assert.True(t.Active("UICanvas/Panel/GamePanel"));
        Assert.False(t.Active(S + "LevelPanel"));
        // A level start also brings up a banner, logged here as a Unity Ads one.
        Assert.Contains("Unity Ads banner shown", t.Log);
    }

    [Fact]
    public void LevelIntroAndButtonsAfterOneSecond()
    {
        using var t = new TestHost();
        StartLevel(t, 3);
        // One frame lays out the level number: level 3 uses the digit3 sprite, with 第 at -150, 关
        // at 150 and the cat at 225.
        t.Host.Frame();
        Assert.Equal("digit3", t.Get<Image>(G + "levelText/digit").sprite.name);
        Assert.Equal(new[] { -150f, 150f, 225f }, new[] { "levelText/第", "levelText/关", "cat" }.Select(p => t.Host.Find(G + p).transform.localPosition.x));
        // Within the first second the game panel's buttons do nothing, so the settings panel stays
        // closed until after the 1.1 s wait.
        t.Run("click " + G + "setBtn");
        Assert.False(t.Active("UICanvas/Panel/Setting"));
        t.Host.Wait(1.1f);
        t.Run("click " + G + "setBtn", "click " + G + "tipBtn");
        Assert.True(t.Active("UICanvas/Panel/Setting"));
        Assert.True(t.Active(G + "Tips"));

        // Two-digit levels keep the wide layout.
        using var late = new TestHost();
        // Level 11 uses digit11 and moves 第 out to -200, where a one-digit level puts it at -150.
        StartLevel(late, 11);
        late.Host.Frame();
        Assert.Equal("digit11", late.Get<Image>(G + "levelText/digit").sprite.name);
        Assert.Equal(-200, late.Host.Find(G + "levelText/第").transform.localPosition.x);
    }

    [Fact]
    public void HintsUnlockedByRewardVideos()
    {
        using var t = new TestHost();
        StartLevel(t, 2);
        t.Host.Wait(1.1f);
        // Opening Tips and pressing tipsBtn before any video leaves the hint hidden and the
        // walkthrough button locked.
        t.Run("click " + G + "tipBtn", "click " + T + "tipsBtn");
        Assert.Same(t.Get<TipsManager>(G + "Tips"), TipsManager.GetInstance());
        Assert.False(t.Active(T + "hintBtn/Hint"));
        Assert.True(t.Active(T + "tipsBtn/lock"));
        // One watched video, started through lookADPanel/play, reveals level 2's hint, unlocks
        // tipsBtn and closes the video panel.
        t.Run("click " + T + "hintBtn", "click " + T + "lookADPanel/play");
        Assert.Equal("第2关提示", t.Get<Text>(T + "hintBtn/Hint/zh").text);
        Assert.False(t.Active(T + "tipsBtn/lock"));
        Assert.False(t.Active(T + "lookADPanel"));

        // A second video opens the walkthrough at level2_1 with no prev button. One next reaches
        // step 2, which is the last, so next hides. After these two videos tips2 reads 2.
        t.Run("click " + T + "tipsBtn", "click " + T + "lookADPanel/play");
        Assert.True(t.Active(T + "tipsBtn/Tips"));
        Assert.Equal("level2_1", t.Get<Image>(T + "detailPanel/tip").sprite.name);
        Assert.False(t.Active(T + "detailPanel/prev"));
        t.Run("click " + T + "detailPanel/next");
        Assert.Equal("Level 2 walkthrough step 2", t.Get<Text>(T + "detailPanel/Text/en").text);
        Assert.False(t.Active(T + "detailPanel/next"));
        Assert.Contains("TalkingData event: 查看攻略 关卡2=1", t.Log);
        Assert.Equal(2, ES3.Load<int>("tips2"));

        // With no reward video network, PlayAD puts the video-failure text into the shared Message
        // panel and shows it.
        using var noVideos = new TestHost(NoVideos);
        StartLevel(noVideos, 1);
        noVideos.Run("call " + G + "Tips TipsManager PlayAD");
        Assert.Equal("视频加载失败，请检查网络", noVideos.Get<Text>(Message).text);
        Assert.True(noVideos.Active(Message));
    }

    [Fact]
    public void CollectionsOfItemsAndEndings()
    {
        // Only Unity serves reward videos here, and item 0 is saved before start. Page 0 therefore
        // shows item 0 with its label and item 1 locked, and the page index holds two entries.
        using var t = new TestHost(Videos("\"Unity\""), () => ES3.Save("itemislock0", 1));
        t.Run("call " + Items + " GameObject SetActive true");
        Assert.Equal(2, t.Host.Find(I + "index").transform.childCount);
        Assert.Equal("item0", t.Get<Image>(I + "pages/page0/item0/mask/item").sprite.name);
        Assert.True(t.Active(I + "pages/page0/item0/label"));
        Assert.True(t.Active(I + "pages/page0/item1/locked"));

        // Opening item 0's detail shows its texts and clears its label; next then moves to item 1,
        // still locked.
        t.Run("click " + I + "pages/page0/item0/mask/item");
        Assert.Equal("物品0：通关后获得", t.Get<Text>(I + "detail/TextBG/Text").text);
        Assert.Equal("物品0的说明", t.Get<Text>(I + "detail/Desc/Text").text);
        Assert.False(t.Active(I + "pages/page0/item0/label"));
        t.Run("click " + I + "detail/next");
        Assert.Equal("未解锁", t.Get<Text>(I + "detail/TextBG/Text").text);
        // A video watched for item 1 shows its unlocked text and saves itemislock1 as 2.
        t.Run("click " + I + "detail/ADBtn", "click " + I + "detail/ADPanel/play");
        Assert.Equal("物品1：看广告解锁\n通关后可查看图片", t.Get<Text>(I + "detail/TextBG/Text").text);
        Assert.Equal(2, ES3.Load<int>("itemislock1"));
        // A skipped video unlocks nothing.
        UnityEngine.Advertisements.Advertisement.result = UnityEngine.Advertisements.ShowResult.Skipped;
        // The result is set before these clicks, so item 2's video grants nothing. itemislock2 is
        // never saved and reads back as the given default 0.
        t.Run("click " + I + "detail/next", "click " + I + "detail/ADBtn", "click " + I + "detail/ADPanel/play");
        Assert.Equal("未解锁", t.Get<Text>(I + "detail/TextBG/Text").text);
        Assert.Equal(0, ES3.Load<int>("itemislock2", 0));
        // Two prevs from item 2 lead back to item 0, whose picture the detail then shows.
        t.Run("click " + I + "detail/prev", "click " + I + "detail/prev");
        Assert.Equal("item0", t.Get<Image>(I + "detail/bg/mask/Item").sprite.name);
        t.Run("click " + I + "detail/close");
        Assert.False(t.Active(I + "detail"));

        // The ending of the same index as the unlocked item stays locked.
        t.Run("call UICanvas/Panel/Collection/Ends GameObject SetActive true");
        Assert.True(t.Active("UICanvas/Panel/Collection/Ends/pages/page0/item0/locked"));
        Assert.False(t.Active("UICanvas/Panel/Collection/Ends/pages/page0/item0/mask/item"));

        // With no reward network the item video fails with the ad-failure text, which differs from
        // the tips' video-failure text. The ad panel closes and item 1 stays unsaved.
        using var noVideos = new TestHost(NoVideos, () => ES3.Save("itemislock0", 1));
        noVideos.Run("call " + Items + " GameObject SetActive true", "click " + I + "pages/page0/item0/mask/item",
            "click " + I + "detail/next", "click " + I + "detail/ADBtn", "click " + I + "detail/ADPanel/play");
        Assert.Equal("广告加载失败，请检查网络", noVideos.Get<Text>(Message).text);
        Assert.True(noVideos.Active(Message));
        Assert.False(noVideos.Active(I + "detail/ADPanel"));
        Assert.Equal(0, ES3.Load<int>("itemislock1", 0));
    }

    [Fact]
    public void SwipeBetweenCollectionPages()
    {
        using var t = new TestHost();
        t.Run("set " + Items + " Transform localPosition 100,0,0", "call " + Items + " GameObject SetActive true");
        // Each swipe presses at one x and releases at another on the same row, with a frame after
        // each, so the press and the release land in separate frames.
        void Swipe(int from, int to)
        {
            t.Run($"mouse down {from} 300");
            t.Host.Frame();
            t.Run($"mouse up {to} 300");
            t.Host.Frame();
        }
        // A 50-pixel swipe leaves the page at 0. A 300-pixel swipe to the left reaches page 1
        // within 0.4 s, sliding page 0 to -640 and page 1 to 0.
        Swipe(500, 450);
        Assert.Equal(0, t.Get<PanelController>(Items).nowPage);
        Swipe(500, 200);
        t.Host.Wait(0.4f);
        Assert.Equal(1, t.Get<PanelController>(Items).nowPage);
        Assert.Equal(-640, t.Host.Find(I + "pages/page0").transform.localPosition.x);
        Assert.Equal(0, t.Host.Find(I + "pages/page1").transform.localPosition.x);

        // On the last page another swipe moves the selection marker at first. After 0.4 s the
        // marker is back where it started and the page is still 1.
        var selected = t.Host.Find(I + "selected").transform;
        var start = selected.localPosition;
        Swipe(500, 200);
        Assert.NotEqual(start, selected.localPosition);
        t.Host.Wait(0.4f);
        Assert.Equal(start, selected.localPosition);
        Assert.Equal(1, t.Get<PanelController>(Items).nowPage);
    }

    [Fact]
    public void PictureBookTurnsFivePages()
    {
        using var t = new TestHost();
        t.Run("call UICanvas/Panel/Book GameObject SetActive true");
        t.Host.Frame();
        Assert.False(t.Active(B + "prev"));
        // The drag turns one page, playing the page-turn sound. After 0.3 s the pages sit at -600,
        // one page width.
        t.Run("drag UICanvas/Panel/Book 500 200");
        Assert.Contains("plays pageTurn", t.Log);
        t.Host.Wait(0.3f);
        Assert.Equal(-600, t.Host.Find(B + "pages").transform.localPosition.x);
        // Three nexts, a prev and a next make three more pages: -600 - 3 × 600 = -2400, the last
        // position, where next is hidden.
        t.Run("click " + B + "next", "click " + B + "next", "click " + B + "next", "click " + B + "prev", "click " + B + "next");
        t.Host.Wait(1.6f);
        Assert.Equal(-2400, t.Host.Find(B + "pages").transform.localPosition.x);
        Assert.False(t.Active(B + "next"));
        // A drag on the last page moves page5 off 2400 for a moment; 0.4 s later it is back, and
        // the book has not moved on.
        t.Run("drag UICanvas/Panel/Book 500 200");
        t.Host.Frame();
        Assert.NotEqual(2400, t.Host.Find(B + "pages/page5").transform.localPosition.x);
        t.Host.Wait(0.4f);
        Assert.Equal(2400, t.Host.Find(B + "pages/page5").transform.localPosition.x);
        Assert.Equal(-2400, t.Host.Find(B + "pages").transform.localPosition.x);
    }

    [Fact]
    public void VolumeSliderAndMute()
    {
        using var t = new TestHost();
        // One slider value drives both the music and the effect volume.
        t.Run("call UICanvas/Panel/Setting GameObject SetActive true", "set " + V + " Slider value 0.4");
        Assert.Equal(0.4f, SoundController.instance.BackgroundMusicVolume);
        Assert.Equal(0.4f, SoundController.instance.EffectSoundVolume);
        // At 0 the off icon shows, and any value above 0, such as 0.5, brings back on.
        t.Run("set " + V + " Slider value 0");
        Assert.True(t.Active(V + "/off"));
        Assert.False(t.Active(V + "/on"));
        t.Run("set " + V + " Slider value 0.5");
        Assert.True(t.Active(V + "/on"));
        Assert.False(t.Active(V + "/off"));
        t.Run("click " + V + "/mute");
        Assert.Equal(0, t.Get<Slider>(V).value);
        Assert.Equal(0, SoundController.instance.EffectSoundVolume);
        Assert.True(t.Active(V + "/off"));
    }

    [Fact]
    public void MoreGamesOpensTheLink()
    {
        using var t = new TestHost();
        // Application.OpenURL only logs its link, so the log is where the opened address can be
        // checked.
        t.Run("call UICanvas/Panel/Setting/MoreGame MoreGame OpenUrl");
        Assert.Contains("OpenURL: https://www.example.com/more-games", t.Log);
    }

    [Fact]
    public void BackgroundLoops()
    {
        using var t = new TestHost();
        var pic1 = t.Host.Find("UICanvas/Background/pic1").transform;
        // pic1 drifts left by about 100 units per second. By 10.5 s it sits between 2900 and 3030,
        // so it has been moved back to the right.
        float x = pic1.localPosition.x;
        t.Host.Wait(1);
        Assert.InRange(x - pic1.localPosition.x, 95, 105);
        t.Host.Wait(9.5f);
        Assert.InRange(pic1.localPosition.x, 2900, 3030);
    }

    [Fact]
    public void LevelNodeActions()
    {
        using var t = new TestHost();
        // Each OnComplete on the teaching node moves it on one step. One call shows step 2 and
        // sets FinishActing; three calls end the teaching and show TeachDone.
        t.Run("call " + L + "Teach teachAction OnComplete");
        Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(i => t.Active(L + "Teach/steps/step" + i)));
        Assert.True(t.Get<teachAction>(L + "Teach").FinishActing);
        t.Run("call " + L + "Teach teachAction OnComplete", "call " + L + "Teach teachAction OnComplete");
        Assert.True(t.Active(L + "TeachDone"));
        Assert.False(t.Active(L + "Teach"));

        StartLevel(t, 1);
        t.Host.Wait(1.1f);
        // Completing the Block node makes the game panel's buttons unclickable, and the host logs
        // the refused click.
        t.Run("call " + L + "Block BlockInteractive OnComplete", "click " + G + "setBtn");
        Assert.Contains(G + "setBtn is not clickable", t.Log);

        // The vibrate node shakes the scene camera from the next frame on and returns it to zero
        // within 2.1 s.
        t.Run("call " + L + "Vibrate DorvorioScreenVibrate OnComplete");
        t.Host.Frame();
        Assert.NotEqual(Vector3.zero, t.Host.Find("SceneCanvas/SceneCamera").transform.localPosition);
        t.Host.Wait(2.1f);
        Assert.Equal(Vector3.zero, t.Host.Find("SceneCanvas/SceneCamera").transform.localPosition);
    }

    [Fact]
    public void PressChallenge()
    {
        using var t = new TestHost();
        const string Y = L + "Ywqz";
        // Two presses at once fill the bar to about 0.2, not 0.4. They also show g2, which turns
        // back to g1 within 0.6 s.
        t.Run("call " + Y + " YwqzGame ClickBtn", "call " + Y + " YwqzGame ClickBtn");
        Assert.InRange(t.Get<Slider>(Y + "/slider").value, 0.19f, 0.2f);
        Assert.True(t.Active(Y + "/g2"));
        t.Host.Wait(0.6f);
        Assert.True(t.Active(Y + "/g1"));

        // After a frame, activating the target sets jdv back to 0.
        t.Run("call " + Y + "/target GameObject SetActive true");
        t.Host.Frame();
        Assert.Equal(0, t.Get<YwqzGame>(Y).jdv);
        // Each press adds 0.2 once its animation has ended; the bar drains meanwhile.
        for (int i = 0; i < 7 && !t.Get<YwqzGame>(Y).isOver; i++)
        {
            t.Run("call " + Y + " YwqzGame ClickBtn");
            t.Host.Wait(0.55f);
        }
        // The loop stops as soon as isOver is set, within seven presses. The game then shows g5
        // and next, with the bar full at 1.
        Assert.True(t.Get<YwqzGame>(Y).isOver);
        Assert.True(t.Active(Y + "/g5"));
        Assert.True(t.Active(Y + "/next"));
        Assert.Equal(1, t.Get<Slider>(Y + "/slider").value);
    }

    [Fact]
    public void SpriteFollowsTheTargetScale()
    {
        using var t = new TestHost();
        Assert.True(t.Get<SpriteRenderer>(L + "Xiajierxiedde").enabled);
        // After a frame, scaling XiaTarget to 2 in x gives the sprite the same x scale. It also
        // moves the sprite to x = 3.12, compared to three decimal places.
        t.Run("set " + L + "XiaTarget Transform localScale 2,1,1");
        t.Host.Frame();
        var sprite = t.Host.Find(L + "Xiajierxiedde").transform;
        Assert.Equal(2, sprite.localScale.x);
        Assert.Equal(3.12f, sprite.localPosition.x, 3);
    }

    [Fact]
    public void LoadSceneLoadsItsTargetScene()
    {
        using var t = new TestHost();
        // Activating ReturnToStart loads the start scene one frame later, and within 0.1 s that
        // scene has brought the game scene's UICanvas back.
        t.Run("call ReturnToStart GameObject SetActive true");
        t.Host.Frame();
        Assert.NotNull(t.Host.Find("StartSceneManager"));
        Assert.Null(t.Host.Find("UICanvas"));
        t.Host.Wait(0.1f);
        Assert.NotNull(t.Host.Find("UICanvas"));
    }
}
