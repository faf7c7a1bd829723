/*
 * Plays sounds through a single persistent AudioSource reached via Instance, which finds or
 * creates the component. The user's sound setting from AccountManager does two things: it mutes
 * the source every frame, and it keeps new one-shots from starting. Every PlaySound overload ends
 * in PlaySound(clip, volume), which returns the clip length so callers can time their waits.
 */
using UnityEngine;
using System.Collections;

// Plays the game's sounds on one AudioSource, kept across scenes; silent when the user turned sound off.
public class SoundManager : MonoBehaviour
{
    public AudioClip successClip;
    public AudioClip errorClip;
    public AudioSource audioSource;

    private static SoundManager instance;

    public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<SoundManager>();
                if (instance == null)
                    instance = new GameObject("SoundManager").AddComponent<SoundManager>();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }
        // When Instance creates the component, AddComponent runs Awake at once while instance is
        // still null. The new component therefore registers itself here and is kept across scenes.
        instance = this;
        DontDestroyOnLoad(this.gameObject);
        if (this.audioSource == null)
            this.audioSource = this.GetComponent<AudioSource>();
        if (this.audioSource == null)
            this.audioSource = this.gameObject.AddComponent<AudioSource>();
    }

    void Update()
    {
        // Read again every frame, so turning sound off also silences one-shots that are already
        // playing.
        this.audioSource.mute = !IsSoundOn();
    }

    private static bool IsSoundOn()
    {
        return AccountManager.Instance.user.sound;
    }

    // Returns the clip's length, so that callers can wait for its end.
    public float PlaySound(AudioClip clip)
    {
        return PlaySound(clip, 1f);
    }

    public float PlaySound(AudioClip clip, float volume)
    {
        if (clip == null)
            return 0f;
        if (IsSoundOn())
            this.audioSource.PlayOneShot(clip, volume);
        // The length is returned even when sound is off, so waits keep the same timing. A null
        // clip returns 0.
        return clip.length;
    }

    public float PlaySound(string resourcePath, float volume)
    {
        AudioClip clip = Resources.Load<AudioClip>(resourcePath);
        if (clip == null)
            Debug.Log("Sound not found: " + resourcePath);
        return PlaySound(clip, volume);
    }

    public void PlaySoundWithDelay(AudioClip clip, float delay)
    {
        StartCoroutine(PlayAfterDelay(clip, delay));
    }

    private IEnumerator PlayAfterDelay(AudioClip clip, float delay)
    {
        yield return Yielders.Get(delay);
        PlaySound(clip);
    }

    public float PlaySoundSuccess(bool success)
    {
        return PlaySound(success ? this.successClip : this.errorClip);
    }
}
