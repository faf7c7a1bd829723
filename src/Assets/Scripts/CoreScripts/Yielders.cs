using System.Collections.Generic;
using UnityEngine;

// Cached yield instructions, so that coroutines do not allocate a new one on every wait.
public static class Yielders
{
    private static readonly Dictionary<float, WaitForSeconds> timeIntervals = new Dictionary<float, WaitForSeconds>();
    private static readonly WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

    public static WaitForEndOfFrame EndOfFrame
    {
        get { return endOfFrame; }
    }

    public static WaitForSeconds Get(float pSeconds)
    {
        WaitForSeconds wait;
        if (!timeIntervals.TryGetValue(pSeconds, out wait))
        {
            wait = new WaitForSeconds(pSeconds);
            timeIntervals.Add(pSeconds, wait);
        }
        return wait;
    }
}
