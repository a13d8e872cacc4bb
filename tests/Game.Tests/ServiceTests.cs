/*
 * Checks the project-wide services through the host's project container. These are the
 * CommandHandler's queue of UniRx observable actions and SQLHandler system data kept across
 * launches. They also include two-choice dialogs sent over MessageBroker that wait their turn in
 * that queue, the region lookup that picks ad networks, and which network serves each ad. The Step
 * helper makes actions that log when they are subscribed and disposed, so the log records which
 * action started or was cancelled, and in what order. Tests that need a second launch reuse the
 * save folder of a first host that has already been disposed.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UniRx;
using UnityEngine;

public class ServiceTests
{
    /// <summary>
    /// The action logs "name starts" on subscribe and "name stops" when its subscription is
    /// disposed, and it never completes by itself, so it runs until cancelled. With fail set, the
    /// throw comes before the inner subscription, so a failing step never logs its start.
    /// </summary>
    static IObservable<Unit> Step(List<string> log, string name, bool fail = false) =>
        Observable.Create<Unit>(o =>
        {
            log.Add(name + " starts");
            return Disposable.Create(() => log.Add(name + " stops"));
        }).DoOnSubscribe(() => { if (fail) throw new InvalidOperationException(name); });

    [Fact]
    public void CommandQueueRunsEachExecuteTypeAndSuspends()
    {
        using var t = new TestHost();
        var ch = t.Host.Project.Resolve<CommandHandler>();
        var log = new List<string>();
        IObserver<Unit> first = null;
        // first keeps its observer so that it can be completed later; until then it holds the
        // queue.
        ch.ExecuteCommand(Observable.Create<Unit>(o => { first = o; log.Add("first starts"); return Disposable.Create(() => { }); }), CommandHandler.ExecuteType.AddToQueue);
        // Suspending and resuming leave the running action running once.
        ch.Suspend();
        ch.Resume();
        // dropped never runs, because an action is already running. queued goes to the back and
        // next jumps ahead of it. The free action runs and completes at once outside the queue, so
        // the log holds only "first starts" and "free".
        ch.ExecuteCommand(Step(log, "dropped"), CommandHandler.ExecuteType.DontExecuteWhenActionExist);
        ch.ExecuteCommand(Step(log, "queued"), CommandHandler.ExecuteType.AddToQueue);
        ch.ExecuteCommand(Step(log, "next"), CommandHandler.ExecuteType.AddToQueueAsFirst);
        ch.ExecuteCommand(Observable.Create<Unit>(o => { log.Add("free"); o.OnCompleted(); return Disposable.Create(() => { }); }), CommandHandler.ExecuteType.FreeAction);
        Assert.Equal(new[] { "first starts", "free" }, log);

        // While suspended, completing first starts nothing; Resume then starts next, ahead of
        // queued.
        ch.Suspend();
        first.OnCompleted();
        Assert.Equal(2, log.Count);
        ch.Resume();
        Assert.Equal("next starts", log[2]);

        // urgent cancels next, which logs its stop, and starts in its place.
        ch.ExecuteCommand(Step(log, "urgent"), CommandHandler.ExecuteType.CancelCurrentAndAddToQueueAsFirst);
        Assert.Equal(new[] { "next stops", "urgent starts" }, log.GetRange(3, 2));

        // A failing action leaves the queue, and the next one starts.
        ch.ExecuteCommand(Step(log, "failing", fail: true), CommandHandler.ExecuteType.CancelCurrentAndAddToQueueAsFirst);
        // failing cancels urgent and throws before logging its start. The handler logs the
        // exception and goes on to queued, the only action left.
        Assert.Equal(new[] { "urgent stops", "queued starts" }, log.GetRange(5, 2));
        Assert.Contains("InvalidOperationException: failing", t.Log);
    }

    /// <summary>A save folder whose system table holds the region codes given, one after the other, set through a first host.</summary>
    static string SaveWithRegionCode(params string[] codes)
    {
        using var t = new TestHost();
        var sh = t.Host.Project.Resolve<SQLHandler>();
        // A fresh save holds no region code, so the given default "none" comes back.
        Assert.Equal("none", sh.GetSystemData(sh.SystemTitles.ADLocationCodeTitle, "none"));
        // The codes are written in order, so the last one is what remains.
        foreach (var code in codes) sh.SetSystemData(sh.SystemTitles.ADLocationCodeTitle, code);
        return t.SaveDir;
    }

    [Fact]
    public void SystemDataIsKeptInSqlite()
    {
        // JP is replaced by a code holding a quote and two dashes, which a second launch from the
        // same folder reads back unchanged.
        using var again = new TestHost(saveDir: SaveWithRegionCode("JP", "CN'--"));
        var sh = again.Host.Project.Resolve<SQLHandler>();
        Assert.Equal("CN'--", sh.GetSystemData(sh.SystemTitles.ADLocationCodeTitle, "none"));
    }

    [Fact]
    public void TwoChoiceMessageWaitsItsTurnAndAChoiceEndsIt()
    {
        using var t = new TestHost();
        var ch = t.Host.Project.Resolve<CommandHandler>();
        var log = new List<string>();
        IObserver<Unit> busy = null;
        // busy only completes when completed by hand, so until then it holds the queue.
        ch.ExecuteCommand(Observable.Create<Unit>(o => { busy = o; return Disposable.Create(() => { }); }), CommandHandler.ExecuteType.AddToQueue);
        // The dialog is queued behind busy and next behind the dialog; ChoiceAAction is left
        // unset.
        MessageBroker.Default.Publish(new MessageManager.TwoChoiceMessage
        {
            Message = "保存？", ChoiceATitle = "否", ChoiceBTitle = "是", ChoiceBAction = () => log.Add("B"),
            ExecuteType = CommandHandler.ExecuteType.AddToQueue
        });
        ch.ExecuteCommand(Step(log, "next"), CommandHandler.ExecuteType.AddToQueue);
        // While busy runs, no dialog exists yet.
        Assert.Null(t.Host.Find("TwoChoiceMessage"));
        // Completing busy brings up the dialog with its message and the title of choice B.
        busy.OnCompleted();
        Assert.Equal("保存？", t.Get<UnityEngine.UI.Text>("TwoChoiceMessage/Message").text);
        Assert.Equal("是", t.Get<UnityEngine.UI.Text>("TwoChoiceMessage/ChoiceB").text);
        // Choosing B closes the dialog. The log order, with "next starts" before "B", is part of
        // the check.
        t.Run("click TwoChoiceMessage/ChoiceB");
        Assert.Null(t.Host.Find("TwoChoiceMessage"));
        Assert.Equal(new[] { "next starts", "B" }, log);
    }

    /// <summary>
    /// The settings text with region rules, read once from the Resources folder beside the test
    /// assembly.
    /// </summary>
    static readonly string Regions = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "settings-regions.json"));

    static int FreePort()
    {
        // Port 0 makes the system pick a free loopback port, which is read back and released so
        // the region server can take it.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static TcpListener StartRegionServer(int port) => RegionServer.Start(port, Path.Combine(AppContext.BaseDirectory, "ranges.txt"));

    [Fact]
    public void RegionFromTheStoredCodeOrTheLookup()
    {
        int port = FreePort();
        // WebRequest's default proxy now points at this port, where nothing listens until the
        // server starts, so the first lookup fails.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        string dir;
        using (var t = new TestHost(Regions))
        {
            // The replacement is down: the dialog offers a retry.
            t.Until(() => t.Host.Find("TwoChoiceMessage") != null);
            Assert.Equal("网络连接失败……", t.Get<UnityEngine.UI.Text>("TwoChoiceMessage/Message").text);
            // The server starts only after the failure dialog, so the retry sent through ChoiceB
            // is the request that can succeed.
            var server = StartRegionServer(port);
            try
            {
                t.Run("click TwoChoiceMessage/ChoiceB");
                // Until runs the host until ad setup logs success. The finally stops the server
                // even if that wait throws.
                t.Until(() => t.Log.Contains("广告初始化成功"));
            }
            finally { server.Stop(); }
            // The looked-up region CN starts 穿山甲 and not Google, and CN is stored as the region
            // code.
            Assert.Contains("判断地区：CN", t.Log);
            Assert.Contains("初始化穿山甲广告", t.Log);
            Assert.DoesNotContain("初始化谷歌广告", t.Log);
            var sh = t.Host.Project.Resolve<SQLHandler>();
            Assert.Equal("CN", sh.GetSystemData(sh.SystemTitles.ADLocationCodeTitle, ""));
            dir = t.SaveDir;
        }
        // The next start uses the stored code, with no request.
        using var again = new TestHost(Regions, saveDir: dir);
        Assert.Contains("判断地区：CN", again.Log);
        Assert.DoesNotContain("GettingIP", again.Log);
    }

    [Fact]
    public void AStoredCodeWithNoRuleGetsTheDefaultLogic()
    {
        // US is stored, but the region settings hold no rule for it, so the default logic starts
        // Google, again with no lookup.
        using var again = new TestHost(Regions, saveDir: SaveWithRegionCode("US"));
        Assert.Contains("判断地区：US", again.Log);
        Assert.Contains("初始化谷歌广告", again.Log);
        Assert.DoesNotContain("GettingIP", again.Log);
    }

    [Fact]
    public void EachNetworkStartsOnceAndAdsGoToTheFirstReadyOne()
    {
        using var t = new TestHost();
        // With the default settings, each of the three networks starts exactly once, matched
        // against whole log lines.
        foreach (var network in new[] { "Unity", "谷歌", "穿山甲" })
            Assert.Single(t.Log.Split('\n'), l => l == "初始化" + network + "广告");
        var adm = t.Host.Project.Resolve<ADManager>();
        int rewards = 0;
        t.Run("call - ADManager ShowBanner", "call - ADManager ShowIntersect", "call - ADManager ShowFullScreenVideo");
        // The reward callback runs once OnRewardVideoFinish is called, so rewards ends at 1.
        adm.ShowRewardVideo(() => rewards++);
        adm.OnRewardVideoFinish();
        // Banner [谷歌, Unity, 穿山甲]: no Google banner is loaded, so Unity's shows.
        Assert.Contains("Unity Ads banner shown", t.Log);
        Assert.Contains("Unity Ads shows interstitial", t.Log);
        Assert.Contains("Google reward video shown", t.Log);
        Assert.Contains("穿山甲 full-screen video shown", t.Log);
        Assert.Equal(1, rewards);
        // HideBanner hides the banner of the network that showed it, Unity's here.
        t.Run("call - ADManager HideBanner");
        Assert.Contains("Unity Ads banner hidden", t.Log);

        // Banner [谷歌] and no 穿山甲: the requested Google banner is the one hidden, and no full-screen video is shown.
        using var google = new TestHost(TestHost.Settings(s => s.Replace(", \"穿山甲\"", "").Replace("[ \"谷歌\", \"Unity\" ],", "[ \"谷歌\" ],")));
        google.Run("call - ADManager ShowBanner", "call - ADManager HideBanner", "call - ADManager ShowFullScreenVideo");
        // A frame after these calls the log must hold no exception, even though
        // ShowFullScreenVideo has no network left to use.
        google.Host.Frame();
        Assert.Contains("显示谷歌banner", google.Log);
        Assert.Contains("Google banner hidden", google.Log);
        Assert.DoesNotContain("Unity Ads banner hidden", google.Log);
        Assert.DoesNotContain("Exception", google.Log);
    }
}
