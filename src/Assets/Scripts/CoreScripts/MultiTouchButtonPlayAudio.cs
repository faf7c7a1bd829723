/*
 * On click, plays a random clip from tabClips, which needs at least one entry.
 */
#region

using UnityEngine;

#endregion

public class MultiTouchButtonPlayAudio : MultiTouchButton
{
    public AudioClip[] tabClips;

    protected override void OnClicked()
    {
        SoundManager.Instance.PlaySound(tabClips[Random.Range(0, tabClips.Length)]);
    }
}
