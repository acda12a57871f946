using UnityEngine;

/// <summary>
/// Full-screen time-travel effect: plays the forward or the backward clip on open and closes itself
/// after its lifespan.
/// </summary>
public class Window_TimeEffect : UI_Window {
    private const string ONLIFESPANEND = "OnTimeEffectLifespanEnd";

    public AnimationClip forwardClip = null;
    public AnimationClip backwardClip = null;

    private float _lifespan = 0f;

    /// <summary>
    /// Call before opening: isForward plays the forward clip (towards the present).
    /// </summary>
    public void Set(bool isForward, float lifespan) {
        animationIn = isForward ? forwardClip : backwardClip;
        _lifespan = lifespan;
    }

    protected override void OpenHandler() {
        base.OpenHandler();

        Waiter.Stop(gameObject, ONLIFESPANEND);
        switch (timeMode) {
            case TimeMode.Scaled:
                Waiter.Run(gameObject, ONLIFESPANEND, _lifespan, Game.GameManager.Time, Game.GameManager.DeltaTime, onComplete: Close);
                break;
            case TimeMode.Unscaled:
                Waiter.Run(gameObject, ONLIFESPANEND, _lifespan, Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime, onComplete: Close);
                break;
            case TimeMode.Gameplay:
                Waiter.Run(gameObject, ONLIFESPANEND, _lifespan, Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime, onComplete: Close);
                break;
        }
    }

    protected override void CloseHandler() {
        base.CloseHandler();
        Waiter.Stop(gameObject, ONLIFESPANEND);
    }
}
