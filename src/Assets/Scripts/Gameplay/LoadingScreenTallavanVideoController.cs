/*
 * Keeps the screen awake, hides the first child and plays the intro movie full screen. The
 * AfterVideo coroutine then shows that child, waits two frames, logs an app-opened event, flags
 * the account for a forced update and requests a fetch. When the fetch answers, MainMenu loads
 * asynchronously after half a second. The sleep timeout is a global screen setting, so it stays in
 * force after this scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadingScreenTallavanVideoController : MonoBehaviour
{
    public const string VIDEO_FILE_NAME = "videoIntro.mp4";
    private GameObject content;

    /// <summary>
    /// Starts the same post-video coroutine that Start runs.
    /// </summary>
    void videoDidStop()
    {
        StartCoroutine(AfterVideo());
    }

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        content = transform.GetChild(0).gameObject;
        content.SetActive(false);

        Handheld.PlayFullScreenMovie(VIDEO_FILE_NAME, Color.white, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);

        StartCoroutine(AfterVideo());
    }

    public IEnumerator AfterVideo()
    {
        content.SetActive(true);
        // Two frames pass after the content is shown and before the analytics event and fetch
        // request go out.
        yield return 0;
        yield return 0;
        GoogleAnalyticsSingleton.Instance.LogEvent("General", "AppOpened", string.Empty);
        AccountManager.Instance.forceUserUpdate = true;
        RequestManager.Instance.RequestFetch(FetchCallback);
    }

    void FetchCallback(ResponseRequest res)
    {
        // The response is never inspected, so MainMenu loads once the fetch answers, whatever it
        // returned.
        StartCoroutine(AsyncLoad());
    }

    IEnumerator AsyncLoad()
    {
        yield return Yielders.Get(0.5f);
        SceneManager.LoadSceneAsync("MainMenu");
    }
}
