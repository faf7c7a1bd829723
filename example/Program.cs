// The start: Unity's part only. Starts the server stand-in, loads the first scene and runs frames for the given seconds.
using System;
using System.Globalization;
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
        Host.Run(seconds);
        LearnAppsServer.Stop();
    }
}
