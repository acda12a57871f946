// Stand-in for NGUI (the UI package): playing legacy Animation clips forward or back, only what the game's scripts call.
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Forward = 1,
    }
}

public class ActiveAnimation : MonoBehaviour
{
    // Plays the clip (the default clip when clipName is empty): forward from its start, or backward from its end.
    public static void Play(Animation anim, string clipName, AnimationOrTween.Direction playDirection)
    {
        if (anim == null) return;
        if (string.IsNullOrEmpty(clipName))
        {
            if (anim.clip == null) return;
            clipName = anim.clip.name;
        }
        anim.Play(clipName);
        AnimationState state = anim[clipName];
        if (state == null) return;
        state.speed = Mathf.Abs(state.speed) * (int)playDirection;
        state.time = playDirection == AnimationOrTween.Direction.Reverse ? state.length : 0f;
    }
}

// Plays its target's clip when asked.
public class UIPlayAnimation : MonoBehaviour
{
    public Animation target;
    public string clipName = "";

    public void Play(bool forward)
    {
        Animation anim = target != null ? target : GetComponent<Animation>();
        ActiveAnimation.Play(anim, clipName, forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse);
    }
}
