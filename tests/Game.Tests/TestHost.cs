using System.IO;
using UnityEngine;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A host on a fresh save folder, past the start scene, with what the game logs kept.</summary>
public sealed class TestHost : IDisposable
{
    public readonly Host Host;
    public readonly string SaveDir;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public TestHost(string settingsJson = null, Action beforeStart = null, string saveDir = null)
    {
        SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SaveDir);
        Console.SetOut(log);
        string settings = null;
        if (settingsJson != null) File.WriteAllText(settings = Path.Combine(SaveDir, "settings.json"), settingsJson);
        Application.persistentDataPath = SaveDir;
        beforeStart?.Invoke();
        Host = new Host(settings, SaveDir);
        Host.Wait(0.2f);
    }

    public string Log => log.ToString();

    public void Run(params string[] commands)
    {
        foreach (var c in commands) Host.Run(c);
    }

    public T Get<T>(string path) => Host.Get<T>(path);
    public bool Active(string path) => Host.Find(path).activeInHierarchy;

    /// <summary>Runs frames in real time until the condition holds, for what waits on threads or Task.Delay.</summary>
    public void Until(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end)
        {
            Host.Frame();
            System.Threading.Thread.Sleep(10);
        }
        Assert.True(condition(), "timed out");
    }

    public static string Settings(Func<string, string> edit) =>
        edit(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "settings.json")));

    public void Dispose() => Console.SetOut(console);
}
