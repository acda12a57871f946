/*
 * Picks a random clip from audioClips, either once at Init or before every Play, keeping the
 * current pitch.
 */
using System;
using UnityEngine;

public class RandomClipASE : AudioSourceExtended
{
    public enum RandomMode
    {
        OnInit,
        OnPlay,
    }

    public AudioClip[] audioClips = null;
    public RandomMode randomMode = RandomMode.OnInit;

    private void SetRandomClip()
    {
        if (audioClips.Length == 0)
            return;
        // Random.Range with integer bounds excludes the upper bound, giving indices 0 to Length-1;
        // an empty array keeps the current clip.
        Set(audioClips[UnityEngine.Random.Range(0, audioClips.Length)], Pitch);
    }

    //Methods

    public override void Init()
    {
        base.Init();
        if (randomMode == RandomMode.OnInit)
            SetRandomClip();
    }

    public override void Play()
    {
        // In OnPlay mode a new clip is chosen before base Play assigns it to a source.
        if (randomMode == RandomMode.OnPlay)
            SetRandomClip();
        base.Play();
    }
}
