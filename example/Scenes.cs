/*
 * Each builder makes a scene container whose parent is Project, installs it, creates objects by
 * slash path with Obj and Add, fills their fields, wires each Button's onClick, and ends with
 * InjectScene once every component exists. Obj reuses an object already at a path, so repeated
 * calls on one path stack components on the same object, and Obj(path, false) deactivates an
 * object that was just built. BuildGameScene depends on this order: Prefabs/dot must exist before
 * Collection reads it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The two scenes as the Unity editor holds them: their objects, the game's components on them with their
/// inspector values, and the buttons' onClick wiring. Sprites and clips are blank placeholders named for what they show.
/// </summary>
public partial class Host
{
    /// <summary>
    /// Level buttons run from 1 to 12, and 13 digit sprites, digit0 to digit12, are loaded for
    /// LoadLevel.
    /// </summary>
    public const int LevelCount = 12;

    void BuildStartScene()
    {
        Scene = Install(new DiContainer(Project), Asset<StartSceneInstaller>());
        Add<StartSceneManager>("StartSceneManager");
        InjectScene();
    }

    void BuildGameScene()
    {
        Scene = Install(new DiContainer(Project), new GameSceneInstaller());

        var sound = Add<SoundController>("SoundController");
        sound.backgroundMusic = Add<AudioSource>("SoundController/Music");
        sound.effectSound = Add<AudioSource>("SoundController/Effect");
        var cq = Add<CQ>("CQ");
        // Counts the lines in the items and ends text assets; a trailing newline counts as one
        // more line, so "a\nb\n" gives 3.
        int items = Resources.Load<TextAsset>("items").text.Split('\n').Length, ends = Resources.Load<TextAsset>("ends").text.Split('\n').Length;
        cq.items = Enumerable.Range(0, items).Select(i => LoadSprite("item" + i)).ToArray();
        cq.ends = Enumerable.Range(0, ends).Select(i => LoadSprite("end" + i)).ToArray();
        // Identity tables, so CQ maps collection position i to sprite i.
        cq.itemSpriteIndexes = Enumerable.Range(0, items).ToArray();
        cq.endSpriteIndexes = Enumerable.Range(0, ends).ToArray();
        // Inactive holder for the dot template that Collection later uses as each list's defPage.
        Obj("Prefabs", false);
        AddImage("Prefabs/dot", "dot");

        // 选关
        const string S = "UICanvas/Panel/SelectLevel/";
        var levels = Add<LevelPanelManager>("UICanvas/Panel/SelectLevel");
        for (int i = 1; i <= LevelCount; i++)
        {
            // A per-iteration copy; capturing i itself would give every button the value it has
            // after the loop, 13.
            int level = i;
            AddButton(S + "level" + level, () => levels.OnShowLevelPanelSelect(level));
        }
        var levelPanel = Obj(S + "LevelPanel", false);
        AddText(S + "LevelPanel/第几关");
        AddText(S + "LevelPanel/schedule");
        AddButton(S + "LevelPanel/start", () => { levels.OnStartClick(); levelPanel.SetActive(false); });
        AddButton(S + "LevelPanel/close", () => { levels.TrunOff(); levelPanel.SetActive(false); });

        // 游戏面板
        const string G = "UICanvas/Panel/GamePanel/";
        // The Message text is created active and switched off by the next line;
        // GamePanelManager.ShowMessage turns it back on.
        Add<GamePanelManager>("UICanvas/Panel").message = AddText("UICanvas/Panel/Message");
        Obj("UICanvas/Panel/Message", false);
        var gamePanel = Obj("UICanvas/Panel/GamePanel", false);
        gamePanel.AddComponent<LoadLevel>().digits = Enumerable.Range(0, LevelCount + 1).Select(i => LoadSprite("digit" + i)).ToArray();
        AddImage(G + "levelText/digit", null);
        AddImage(G + "levelText/第", "第").transform.localPosition = new Vector3(-200, 300, 0);
        AddImage(G + "levelText/关", "关").transform.localPosition = new Vector3(200, 300, 0);
        AddImage(G + "cat", "cat").transform.localPosition = new Vector3(300, 0, 0);

        const string T = G + "Tips/";
        var tips = Obj(G + "Tips", false).AddComponent<TipsManager>();
        tips.tipsAsset = Resources.Load<TextAsset>("tips");
        tips.lookADPanel = Obj(T + "lookADPanel", false).transform;
        tips.detailPanel = Obj(T + "detailPanel", false).transform;
        // Both the hint button and the tips button open lookADPanel.
        tips.hintBtn = AddButton(T + "hintBtn", () => tips.ShowPanel(tips.lookADPanel)).transform;
        tips.tipsBtn = AddButton(T + "tipsBtn", () => tips.ShowPanel(tips.lookADPanel)).transform;
        Obj(T + "hintBtn/Hint", false);
        Obj(T + "tipsBtn/Tips", false);
        AddImage(T + "tipsBtn/lock", "lock");
        AddButton(T + "lookADPanel/play", tips.PlayAD);
        AddButton(T + "lookADPanel/close", () => tips.ClosePanel(tips.lookADPanel));
        AddButton(T + "detailPanel/prev", tips.PrevTip);
        AddButton(T + "detailPanel/next", tips.NextTip);
        AddButton(T + "detailPanel/close", () => tips.ClosePanel(tips.detailPanel));
        AddImage(T + "detailPanel/tip", null);
        // One Text per language code, for both the hint and the detail panel, six in all.
        foreach (var language in new[] { "zh", "en", "jp" })
        {
            AddText(T + "hintBtn/Hint/" + language);
            AddText(T + "detailPanel/Text/" + language);
        }

        var gsm = Add<GameSceneManager>("GameSceneManager");
        // Setting is looked up at click time, because its objects are only created further down.
        gsm.setBtn = AddButton(G + "setBtn", () => Find("UICanvas/Panel/Setting").SetActive(true)).transform;
        gsm.tipBtn = AddButton(G + "tipBtn", () => tips.ShowPanel(tips.transform)).transform;
        // Both buttons start ignoring raycasts, so the click command reports them as not clickable
        // until something turns raycastTarget back on.
        gsm.setBtn.GetComponent<Image>().raycastTarget = gsm.tipBtn.GetComponent<Image>().raycastTarget = false;

        // 设置
        const string V = "UICanvas/Panel/Setting/Volume";
        // The slider and the mute button sit under this inactive object: they keep activeSelf true
        // but stay inactive in the hierarchy until Setting is shown.
        Obj("UICanvas/Panel/Setting", false);
        var slider = Add<Slider>(V);
        var volume = slider.gameObject.AddComponent<DorvorioVolumn>();
        volume.on = AddImage(V + "/on", "volumeOn").transform;
        volume.off = AddImage(V + "/off", "volumeOff").transform;
        volume.off.gameObject.SetActive(false);
        slider.onValueChanged.AddListener(volume.OnSliderChange);
        AddButton(V + "/mute", volume.closeVol);
        var moreGame = Add<MoreGame>("UICanvas/Panel/Setting/MoreGame");
        moreGame._st = new MoreGame.Setting { url = "https://www.example.com/more-games" };
        // MoreGame has no Image yet, so AddButton adds one with the sprite named "MoreGame", the
        // last segment of the path.
        AddButton("UICanvas/Panel/Setting/MoreGame", moreGame.OpenUrl);

        // 收藏
        Collection("Items", true);
        Collection("Ends", false);

        // 图鉴
        const string B = "UICanvas/Panel/Book/";
        var book = Obj("UICanvas/Panel/Book", false).AddComponent<PageDrag>();
        // root and xddRoot point at the same pages transform.
        book.xddRoot = book.root = Obj(B + "pages").transform;
        // Five pages 600 units apart, at x = 0, 600, 1200, 1800 and 2400.
        for (int i = 0; i < 5; i++) Add<Animator>(B + "pages/page" + (i + 1)).transform.localPosition = new Vector3(600 * i, 0, 0);
        book.beforeBtn = AddButton(B + "prev", book.PrevPage).transform;
        book.nextBtn = AddButton(B + "next", book.NextPage).transform;
        book.ac = Resources.Load<AudioClip>("pageTurn");

        Add<FirstStart>("UICanvas/Panel/FirstStart").initAnimePanel = Obj("UICanvas/Panel/FirstStart/Intro", false).transform;
        Add<MultiLanguage>("UICanvas/Panel/Language");
        AddText("UICanvas/Panel/Language/zh").text = "中文";
        AddText("UICanvas/Panel/Language/jp").text = "日本語";
        AddText("UICanvas/Panel/Language/en").text = "English";
        var loop = Add<LoopShow>("UICanvas/Background");
        loop.speed = 100;
        loop.pic1 = AddImage("UICanvas/Background/pic1", "background").transform;
        loop.pic2 = AddImage("UICanvas/Background/pic2", "background").transform;
        // pic2 starts 2028 units to the right of pic1.
        loop.pic2.localPosition = new Vector3(2028, 0, 0);

        // 关卡内容
        const string L = "SceneCanvas/Level/";
        Obj("SceneCanvas/SceneCamera");
        // Of the five stages only g1 starts active; target and next start hidden.
        var press = Add<YwqzGame>(L + "Ywqz");
        press.sl = Add<Slider>(L + "Ywqz/slider");
        press.target = Obj(L + "Ywqz/target", false);
        press.g1 = Obj(L + "Ywqz/g1");
        press.g2 = Obj(L + "Ywqz/g2", false);
        press.g3 = Obj(L + "Ywqz/g3", false);
        press.g4 = Obj(L + "Ywqz/g4", false);
        press.g5 = Obj(L + "Ywqz/g5", false);
        press.nextgo = Obj(L + "Ywqz/next", false);
        Add<SpriteRenderer>(L + "Xiajierxiedde");
        // Xiajierxiedde and a SpriteRenderer share one object; its target is the separate
        // XiaTarget object.
        Add<Xiajierxiedde>(L + "Xiajierxiedde").target = Obj(L + "XiaTarget").transform;
        var teach = Add<teachAction>(L + "Teach");
        teach.root = Obj(L + "Teach/steps").transform;
        // Only step1 of the three steps starts active; the hidden TeachDone is the only entry in
        // overOpen.
        Obj(L + "Teach/steps/step1");
        Obj(L + "Teach/steps/step2", false);
        Obj(L + "Teach/steps/step3", false);
        teach.overOpen = new[] { Obj(L + "TeachDone", false).transform };
        Add<BlockInteractive>(L + "Block");
        Add<DorvorioScreenVibrate>(L + "Vibrate");
        Add<level18Debug>(L + "level18Debug");

        // Returns to scene 0; the object itself starts inactive.
        Add<LoadScene>("ReturnToStart").targetSceneId = 0;
        Obj("ReturnToStart", false);
        // Runs last, so every MonoBehaviour created above is injected, inactive ones included.
        InjectScene();
    }

    void Collection(string name, bool isItem)
    {
        // For example, Collection("Items", true) builds under UICanvas/Panel/Collection/Items and
        // reads the "items" text asset, while "Ends" reads "ends".
        string p = "UICanvas/Panel/Collection/" + name;
        // ItemList and PanelController share the inactive collection object and also share its
        // pages and index roots.
        var list = Obj(p, false).AddComponent<ItemList>();
        var panel = list.gameObject.AddComponent<PanelController>();
        list.isItem = isItem;
        list.panel = list.transform;
        list.itemsListTxt = Resources.Load<TextAsset>(isItem ? "items" : "ends");
        list.itemsRoot = panel.items = Obj(p + "/pages").transform;
        list.indexRoot = panel.indexPage = Obj(p + "/index").transform;
        AddImage(p + "/index/dot", "dot");
        panel.selected = AddImage(p + "/selected", "selected").transform;
        // Requires Prefabs/dot, which is made near the start of BuildGameScene; if it is missing,
        // defPage is null.
        list.defPage = Find("Prefabs/dot");
        list.itemBgSp = LoadSprite("itemBg");
        list.lockedItemSp = LoadSprite("locked");
        list.newLabelSp = LoadSprite("new");
        list.sideSp = LoadSprite("side");
        list.itemScale = Vector3.one;
        list.maskSize = list.itemSize = new Vector2(110, 110);
        list.labelPos = new Vector2(50, 50);
        list.itemDetail = Obj(p + "/detail", false).transform;
        AddImage(p + "/detail/bg/mask/Item", null);
        AddText(p + "/detail/TextBG/Text");
        AddText(p + "/detail/Desc/Text");
        var adPanel = Obj(p + "/detail/ADPanel", false);
        // ADBtn only opens the inactive ADPanel; its play button passes that panel to PlayAD.
        AddButton(p + "/detail/ADBtn", () => adPanel.SetActive(true));
        AddButton(p + "/detail/ADPanel/play", () => list.PlayAD(adPanel.transform));
        AddButton(p + "/detail/prev", list.PreItemClick);
        AddButton(p + "/detail/next", list.NextItemClick);
        AddButton(p + "/detail/close", list.TrunOffDetailPanel);
    }

    /// <summary>The object at the path, made with its missing parents; inactive where asked.</summary>
    GameObject Obj(string path, bool active = true)
    {
        Transform t = null;
        foreach (var name in path.Split('/'))
        {
            // The first segment is matched against Engine.Roots (first match), later segments with
            // Transform.Find. For example, Obj("A/B/C") with only A present creates B under A and
            // C under B.
            var next = t == null ? Engine.Roots.FirstOrDefault(r => r.name == name) : t.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                // With a null parent the new object stays at the top level.
                next.SetParent(t);
            }
            t = next;
        }
        // Only deactivates: an existing inactive object stays inactive when active is true.
        if (!active) t.gameObject.SetActive(false);
        return t.gameObject;
    }

    /// <summary>
    /// Adds a new component on every call, even if the object already has one of that type.
    /// </summary>
    T Add<T>(string path) where T : Component => Obj(path).AddComponent<T>();

    static Sprite LoadSprite(string name) => Resources.Load<Sprite>(name);

    Text AddText(string path) => Add<Text>(path);

    Image AddImage(string path, string sprite)
    {
        var image = Add<Image>(path);
        if (sprite != null) image.sprite = LoadSprite(sprite);
        return image;
    }

    Button AddButton(string path, UnityAction onClick)
    {
        // Adds an Image only when none is present, using the path's last segment as the sprite
        // name: ".../GamePanel/setBtn" loads "setBtn".
        if (Obj(path).GetComponent<Image>() == null) AddImage(path, System.IO.Path.GetFileName(path));
        var button = Add<Button>(path);
        button.onClick.AddListener(onClick);
        return button;
    }
}
