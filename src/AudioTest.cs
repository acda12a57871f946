/*
 * Debug input that nudges AudioManager's master, music and sfx volumes down or up by volumeStep on
 * each keypad press: 7 and 8 for master, 4 and 5 for music, 1 and 2 for sfx.
 */
using System;
using UnityEngine;

public class AudioTest : MonoBehaviour
{
    public Single volumeStep = 0.1f;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Keypad7))
            AudioManager.MasterVolume -= volumeStep;
        if (Input.GetKeyDown(KeyCode.Keypad8))
            AudioManager.MasterVolume += volumeStep;
        if (Input.GetKeyDown(KeyCode.Keypad4))
            AudioManager.MusicVolume -= volumeStep;
        if (Input.GetKeyDown(KeyCode.Keypad5))
            AudioManager.MusicVolume += volumeStep;
        if (Input.GetKeyDown(KeyCode.Keypad1))
            AudioManager.SfxVolume -= volumeStep;
        if (Input.GetKeyDown(KeyCode.Keypad2))
            AudioManager.SfxVolume += volumeStep;
    }
}
