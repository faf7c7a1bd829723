// The start: Unity's part only. Starts the server stand-in, loads the first scene and runs frames for the given seconds.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using LearnApps;
using UnityHost;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        AppSettings.serverHost = LearnAppsServer.Start();
        Host.Reset();
        Scenes.RegisterAll();
        Host.LoadFirstScene();
        // Frames at 60 per second, kept to the clock.
        Stopwatch clock = Stopwatch.StartNew();
        for (int frame = 1; frame <= seconds * 60; frame++)
        {
            Host.Step();
            double wait = frame / 60.0 - clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        LearnAppsServer.Stop();
    }
}
