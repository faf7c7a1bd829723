/*
 * Forwards analytics events and screen views to GoogleAnalyticsV3.instance through a singleton.
 * The singleton reuses any instance already in the scene or creates one that survives scene loads.
 * Calls made while GoogleAnalyticsV3.instance is null are dropped without error.
 */
using UnityEngine;

// Sends the game's analytics events and screens to the analytics plug-in.
public class GoogleAnalyticsSingleton : MonoBehaviour
{
    private static GoogleAnalyticsSingleton instance;

    public static GoogleAnalyticsSingleton Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GoogleAnalyticsSingleton>();
                if (instance == null)
                {
                    instance = new GameObject("GoogleAnalyticsSingleton").AddComponent<GoogleAnalyticsSingleton>();
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public void LogEvent(string category, string action, string label)
    {
        // Events are always sent with the value 0.
        if (GoogleAnalyticsV3.instance != null)
            GoogleAnalyticsV3.instance.LogEvent(category, action, label, 0);
    }

    public void LogScreen(string screenName)
    {
        if (GoogleAnalyticsV3.instance != null)
            GoogleAnalyticsV3.instance.LogScreen(screenName);
    }
}
