/*
 * Drives one cold start end to end: Game.Launch resets everything, the server gets one account
 * with one kid, the account manager signs in, every scene is registered and the first one loads.
 * Up to five seconds of frames must reach MainMenu before the movie, the fetch request and the kid
 * are checked.
 */
using LearnApps;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityHost;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void LaunchPlaysTheMovieFetchesTheAccountAndLoadsTheMainMenu()
    {
        Game.Launch();
        LearnAppsServer.AddAccount("parent@example.com", "token-1");
        LearnAppsServer.AddKid("token-1", "kid-9", "Lea", "");
        AccountManager.Instance.SetAccount("parent@example.com", "token-1");
        Scenes.RegisterAll();
        Host.LoadFirstScene();

        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 5f));
        Assert.Contains(LoadingScreenTallavanVideoController.VIDEO_FILE_NAME, Host.Movies);
        Assert.Contains(LearnAppsServer.Requests, r => r.Contains("\"task\":" + (int)TypeTask.TASK_FETCH));
        Assert.Contains(AccountManager.Instance.ListKids(false), k => k.FirstName == "Lea");
        Assert.NotNull(Object.FindObjectOfType<MainMenuController>());
    }
}
