// Unity's part for the tests: a fresh launch of the game with the server stand-in, and frames run.
using System.Reflection;
using LearnApps;
using UnityEngine.Purchasing;
using UnityHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test shares the game's statics in one process, which is why the tests in this assembly run
/// one at a time.
/// </summary>
public static class Game
{
    // A new process in Unity: engine, store, server and the game's statics start afresh.
    public static void Launch()
    {
        // Start gives the host the game talks to; Reset clears the accounts and requests left by
        // earlier tests.
        AppSettings.serverHost = LearnAppsServer.Start();
        LearnAppsServer.Reset();
        FakeStore.Reset();
        Host.Reset();
        // These private statics survive between tests. The names must match the fields, or
        // GetField returns null and SetValue throws.
        foreach (string name in new[] { "nextLevelID", "nextNormalLevelID", "levelCounter" })
            typeof(TrackGameManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        typeof(TrackGameManager).GetField("isRandomBonusRace", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        typeof(LevelSelection).GetField("isCheater", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }
}
