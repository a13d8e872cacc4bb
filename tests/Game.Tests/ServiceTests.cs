using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class ServiceTests
{
    static IObservable<Unit> Step(List<string> log, string name, bool fail = false) =>
        Observable.Create<Unit>(o =>
        {
            log.Add(name + " starts");
            return Disposable.Create(() => log.Add(name + " stops"));
        }).DoOnSubscribe(() => { if (fail) throw new InvalidOperationException(name); });

    [Fact]
    public void J18_CommandQueueRunsEachExecuteTypeAndSuspends()
    {
        using var t = new TestHost();
        var ch = t.Host.Project.Resolve<CommandHandler>();
        var log = new List<string>();
        IObserver<Unit> first = null;
        ch.ExecuteCommand(Observable.Create<Unit>(o => { first = o; log.Add("first starts"); return Disposable.Create(() => { }); }), CommandHandler.ExecuteType.AddToQueue);
        ch.ExecuteCommand(Step(log, "dropped"), CommandHandler.ExecuteType.DontExecuteWhenActionExist);
        ch.ExecuteCommand(Step(log, "queued"), CommandHandler.ExecuteType.AddToQueue);
        ch.ExecuteCommand(Step(log, "next"), CommandHandler.ExecuteType.AddToQueueAsFirst);
        ch.ExecuteCommand(Observable.Create<Unit>(o => { log.Add("free"); o.OnCompleted(); return Disposable.Create(() => { }); }), CommandHandler.ExecuteType.FreeAction);
        Assert.Equal(new[] { "first starts", "free" }, log);

        ch.Suspend();
        first.OnCompleted();
        Assert.Equal(2, log.Count);
        ch.Resume();
        Assert.Equal("next starts", log[2]);

        ch.ExecuteCommand(Step(log, "urgent"), CommandHandler.ExecuteType.CancelCurrentAndAddToQueueAsFirst);
        Assert.Equal(new[] { "next stops", "urgent starts" }, log.GetRange(3, 2));

        // A failing action leaves the queue, and the next one starts.
        ch.ExecuteCommand(Step(log, "failing", fail: true), CommandHandler.ExecuteType.CancelCurrentAndAddToQueueAsFirst);
        Assert.Equal(new[] { "urgent stops", "queued starts" }, log.GetRange(5, 2));
        Assert.Contains("InvalidOperationException: failing", t.Log);
    }

    [Fact]
    public void J21_SystemDataIsKeptInSqlite()
    {
        string dir;
        using (var t = new TestHost())
        {
            var sh = t.Host.Project.Resolve<SQLHandler>();
            Assert.Equal("none", sh.GetSystemData(sh.SystemTitles.ADLocationCodeTitle, "none"));
            sh.SetSystemData(sh.SystemTitles.ADLocationCodeTitle, "JP");
            sh.SetSystemData(sh.SystemTitles.ADLocationCodeTitle, "CN'--");
            dir = t.SaveDir;
        }
        using var again = new TestHost(saveDir: dir);
        var next = again.Host.Project.Resolve<SQLHandler>();
        Assert.Equal("CN'--", next.GetSystemData(next.SystemTitles.ADLocationCodeTitle, "none"));
    }
}
