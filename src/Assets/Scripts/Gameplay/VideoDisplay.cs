/*
 * Static wrappers over native functions linked into the player through "__Internal". Play,
 * audioAlwaysOn and changeAudioState pass their call straight through to the matching native
 * function.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class VideoDisplay
{

    /// <summary>
    /// "__Internal" binds to functions compiled into the player itself rather than to a separate
    /// library.
    /// </summary>
    [DllImport("__Internal")]
    static extern void _playVideoDisplay(string fileName);
    [DllImport("__Internal")]
    static extern void _audioAlwaysOn();
    [DllImport("__Internal")]
    static extern bool _getAudioState();
    [DllImport("__Internal")]
    static extern void _changeAudioState(bool state);

    public static void Play(string videoToPlay)
    {
        _playVideoDisplay(videoToPlay);
    }

    public static void audioAlwaysOn()
    {
        _audioAlwaysOn();
    }

    public static void changeAudioState(bool state)
    {
        _changeAudioState(state);
    }

    public static bool getAudioState()
    { 
        return false;
    }
}
