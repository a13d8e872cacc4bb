/*
 * Console input is read on a background thread into a blocking queue. The main thread sleeps 33
 * ms, advances the host by the real time elapsed, then drains the queued lines. A "wait N" line
 * holds back later lines for N seconds while frames keep running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

/// <summary>
/// Starts the host: frames in real time, about 30 a second, and the typed commands, one a line, run between frames.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        string settings = null, save = "save";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--settings") settings = args[i + 1];
            if (args[i] == "--save") save = args[i + 1];
        }
        var host = new Host(settings, save);
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = System.Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, resume = 0;
        // Runs until quit, or until input has ended and any pending wait has passed.
        while (!host.Quit && !(lines.IsCompleted && last >= resume))
        {
            Thread.Sleep(33);
            double now = clock.Elapsed.TotalSeconds;
            host.Frame((float)(now - last));
            last = now;
            while (!host.Quit && now >= resume && lines.TryTake(out var line))
            {
                var words = line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait")
                {
                    // For example, "wait 2" at 5 s sets resume to 7, and the next line runs on the
                    // first frame at or after 7 s.
                    resume = now + double.Parse(words[1], CultureInfo.InvariantCulture);
                    break;
                }
                host.Run(line);
            }
        }
    }
}
