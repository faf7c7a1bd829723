// Stand-in for the Google Analytics V3 plug-in (engine host, not the plug-in's code): hits are printed, not sent.
using System;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public static GoogleAnalyticsV3 instance;

    public string bundleVersion = "1.0";

    private void Awake()
    {
        if (instance == null) instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void LogScreen(string title) { Console.WriteLine("[Analytics] screen " + title); }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Console.WriteLine("[Analytics] event " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }
}
