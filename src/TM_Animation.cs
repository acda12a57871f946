/*
 * Drives a legacy Animation clip from the shared timeline timer. UpdateInterval picks a keyframe
 * whose value becomes the playback speed, and SetState moves between waiting, animating and
 * hiding. Update advances the clip time by hand and polls the timer to end waits. Clip events
 * added in Awake call OnNewAnimationLoop when a forward clip reaches its end or a reversed clip
 * reaches its start. Play direction and wait direction follow the timer's sign.
 */
using UnityEngine;

/// <summary>
/// Class for any visual object that supports timeline based changes.
/// Uses KeyframeFloat, supports animations setup to pass time when starting at certain normalized time.
/// </summary>
[RequireComponent(typeof(Animation))]
public class TM_Animation : TM_Track<float, TM_KeyFrame_Float, TM_Curve_Float, TM_CurvePack_Float>
{
    /// <summary>
    /// When set, the first Animate starts at a random point of the clip, between randomStart and
    /// randomEnd as fractions of its length.
    /// </summary>
    public bool random;
    public float randomStart;
    public float randomEnd;
    /// <summary>
    /// Lets UpdateInterval react while a clip is mid-play, and makes the first Animate reset
    /// progress to the clip's starting edge.
    /// </summary>
    public bool forcedUpdate;
    /// <summary>
    /// When set, the keyframe value is the clip speed as is, and Update does not scale progress by
    /// the gameplay speed.
    /// </summary>
    public bool ignoreGameplaySpeed;
    /// <summary>
    /// When set, an empty keyframe deactivates the object once its fade-out ends, and Animate or
    /// WaitForAnimate reactivate it.
    /// </summary>
    public bool deactivateOnEmpty;
    Animator animator;

    public bool tweenAlpha = true;

    TM_AnimationState state;
    /// <summary>
    /// Timer time at which a wait ends; it lies behind the current time when the timer runs
    /// backward.
    /// </summary>
    float targetTime;
    float stopTime;
    bool _randomTimeOnce;
    /// <summary>
    /// Clip time in seconds that Update advances and writes back as normalized time.
    /// </summary>
    float _progressTime;
    bool _firstPlay = true;
    TM_KeyFrame_Float kf;
    AnimationState _currentAnimState;

    public float fadeTime = 1f;

    public override TM_Curve_Float currentCurve
    {
        get { return base.currentCurve; }
    }

    public override bool interpolateKeyframes
    {
        get { return true; }
    }

    public AnimationState CurrentAnimationState
    {
        get { return _currentAnimState; }
    }

    /// <summary>
    /// A forward clip finishes a loop at its end event and a reversed one at its start event, so
    /// each handler ignores the other direction.
    /// </summary>
    void OnAnimationEnd()
    {   
        if (_currentAnimState.speed < 0f)
            return;
        OnNewAnimationLoop();
    }

    void OnAnimationStart()
    {
        if (_currentAnimState.speed > 0f)
            return;
        OnNewAnimationLoop();
    }

    protected override void Awake()
    {
        base.Awake();

        if (tweenAlpha)
        {
            FadableObject fadable = GetComponent<FadableObject>();
            if (fadable == null)
            {
                fadable = gameObject.AddComponent<FadableObject>();
                fadable.Init();
            }
        }
        
        animator = gameObject.GetComponent<Animator>();

        Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);

        // Each clip gets events at time 0 and at its length, which call back into this component
        // by name.
        if (GetComponent<Animation>())
        {
            foreach (AnimationState animState in GetComponent<Animation>())
            {
                AnimationEvent endEvent = new AnimationEvent();
                endEvent.time = animState.length;
                endEvent.functionName = "OnAnimationEnd";
                animState.clip.AddEvent(endEvent);

                AnimationEvent startEvent = new AnimationEvent();
                startEvent.time = 0f;
                startEvent.functionName = "OnAnimationStart";
                animState.clip.AddEvent(startEvent);
            }
        }

        if (GetComponent<Animation>() && GetComponent<Animation>().clip)
        {
            foreach (AnimationState animState in GetComponent<Animation>())
            {
                // Clips are not left to loop on their own; restarts go through OnNewAnimationLoop
                // and RecalcProgress.
                animState.wrapMode = WrapMode.Once;
            }
        }
        if (random)
        {
            _randomTimeOnce = true;
        }

        gameObject.SetAlpha(0f); // Hide visible to interpolate show

        _progressTime = 0f;
        _firstPlay = true;

        // The default clip is the one this component drives and exposes through
        // CurrentAnimationState.
        _currentAnimState = GetComponent<Animation>()[GetComponent<Animation>().clip.name];
        
        SetState(TM_AnimationState.None);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);
    }

    /// <summary>
    /// One-shot and empty keyframes hide the object. A positive waitAfter starts a wait in timeline
    /// time: time 10, waitAfter 2, running backward gives targetTime 8. With no wait, the clip
    /// restarts at once from its starting edge.
    /// </summary>
    void OnNewAnimationLoop()
    {
        if (kf.oneShot ||  kf.isEmptySprite)
        {
            SetState(TM_AnimationState.Hide);
            return;
        }
        if (kf.waitAfter > 0f)
        {
            // During a transition its direction sets the sign, not the gameplay speed.
            float sign = Mathf.Sign(timer.gameplaySpeed);
            if (timer.onTransition)
            {
                sign = (timer.transitionForward) ? 1f : -1f;
            }
            targetTime = timer.time + kf.waitAfter * sign;
            SetState(TM_AnimationState.WaitForNextLoop);
        }
        else
        {
            RecalcProgress();
            SetState(TM_AnimationState.Animate);
        }
    }

    /// <summary>
    /// Takes the last curve whose quest passes, else the first curve. Keyframe times act as speed
    /// thresholds: with times 1 and 4, speed 2 gives the time-4 keyframe. Speed 5 passes none, so
    /// the first keyframe of the same sign, time 1, is used. Returns null if nothing matches.
    /// </summary>
    TM_KeyFrame_Float GetKeyFrameAtWealth(int interval)
    {
        TM_CurvePack_Float curvePack = curvePacks[interval];
        if (curvePack == null)
            return null;
        if (curvePack.curves == null || curvePack.curves.Length == 0)
            return null;
        TM_Curve_Float curve = null;
        foreach (TM_Curve_Float c in curvePack.curves)
        {
            if (Game.QuestManager.TestQuest(c.wealth.value))
            {
                curve = c;
            }
        }
        if (curve == null)
            curve = curvePack.curves[0];
        foreach (TM_KeyFrame_Float keyframe in curve.keyframes)
        {
            if (timer.gameplaySpeed <= keyframe.time)
            {
                return keyframe;
            }
        }
        foreach (TM_KeyFrame_Float keyframe in curve.keyframes)
        {
            if (Mathf.Sign(timer.gameplaySpeed) == Mathf.Sign(keyframe.time))
            {
                return keyframe;
            }
        }
        return null;
    }

    void RecalcProgress()
    {
        // Forward play starts at 0, reverse play at the clip's end.
        _progressTime = _currentAnimState.speed > 0f ? 0f : _currentAnimState.length;
    }

    /// <summary>
    /// The keyframe value's magnitude takes the gameplay speed's sign: value 1.5 at gameplay speed
    /// -2 gives -1.5. Update applies the gameplay speed's magnitude separately.
    /// </summary>
    void RecalcSpeed(TM_KeyFrame_Float keyframe)
    {
        if (!keyframe.isEmptySprite)
        {
            float speed = keyframe.value;
            float resultSpeed = (!ignoreGameplaySpeed) ?
                Mathf.Abs(speed) * Mathf.Sign(timer.gameplaySpeed) :
                speed;
            if (GetComponent<Animation>() && GetComponent<Animation>().clip)
            {
                foreach (AnimationState animState in GetComponent<Animation>())
                {
                    animState.speed = resultSpeed;
                }
            }
            if (animator)
            {
                animator.speed = resultSpeed;
            }
        }
    }

    /// <summary>
    /// Whenever a keyframe is found, the speed is refreshed. While the clip is mid-play and
    /// forcedUpdate is off, the keyframe is only stored and used at the next loop end. Otherwise an
    /// empty keyframe hides, an unchanged one does nothing, and a new one starts after waitBefore
    /// in the timer's direction.
    /// </summary>
    public override void UpdateInterval()
    {
        TM_KeyFrame_Float newKf = GetKeyFrameAtWealth(timer.gameplayInterval);
        if (newKf == null)
        {
            return;
        }
        bool changedKf = (kf != newKf);
        kf = newKf;
        RecalcSpeed(kf);

        if (!forcedUpdate && _currentAnimState.time > 0f && _currentAnimState.time < _currentAnimState.length)
        {
            return;
        }

        if (kf.isEmptySprite)
        {
            SetState(TM_AnimationState.Hide);
            return;
        }

        if (changedKf == false)
        {
            return;
        }

        float direction = Mathf.Sign(timer.gameplaySpeed);
        if (timer.onTransition)
        {
            direction = (timer.transitionForward) ? 1f : -1f;
        }
        targetTime = timer.time + kf.waitBefore * direction;
        // A zero waitBefore leaves the target at the current time, so the clip starts at once.
        if (targetTime == timer.time)
        {
            SetState(TM_AnimationState.Animate);
        }
        else
        {
            SetState(TM_AnimationState.WaitForAnimate);
        }
    }

    /// <summary>
    /// A speed change can select another keyframe, since keyframes are chosen by gameplay speed.
    /// </summary>
    public override void UpdateSpeed()
    {
        UpdateInterval();
    }

    /// <summary>
    /// A hide caused only by a one-shot keyframe leaves the object active.
    /// </summary>
    void OnHideEnd(GameObject go)
    {
        if (!deactivateOnEmpty)
            return;
        if (!kf.isEmptySprite)
            return;
        gameObject.SetActive(false);
    }

    public enum TM_AnimationState
    {
        None,
        WaitForAnimate,
        WaitForNextLoop,
        Hide,
        Animate,
    }

    public delegate void OnChangeState(TM_AnimationState state);
    public OnChangeState onChangeState;

    /// <summary>
    /// Re-entering the current state is ignored, so fades and the onChangeState callback are not
    /// repeated.
    /// </summary>
    void SetState(TM_AnimationState newState)
    {
        if (state == newState)
            return;
        state = newState;
        switch (state)
        {
            case TM_AnimationState.Animate:
                {
                    if (deactivateOnEmpty)
                    {
                        if (!gameObject.activeSelf)
                            gameObject.SetActive(true);
                    }
                    
                    // The fade covers only the remaining alpha: from 0.4 with fadeTime 1 it takes
                    // 0.6 seconds.
                    if (tweenAlpha)
                        gameObject.TweenAlpha(1f, fadeTime * (1f - gameObject.GetAlpha()));
                    else
                        gameObject.SetAlpha(1f);
                    
                    if (forcedUpdate)
                        if (_firstPlay)
                        { RecalcProgress(); _firstPlay = false; }
                    if (_randomTimeOnce)
                    {
                        // Length 4 with range 0.25 to 0.5 starts 1 to 2 seconds in; this happens
                        // once.
                        _progressTime = _currentAnimState.length * UnityEngine.Random.Range(randomStart, randomEnd);
                        _randomTimeOnce = false;
                    }
                    _currentAnimState.time = _progressTime;
                    _currentAnimState.enabled = true;
                    _currentAnimState.weight = 1f;
                    break;
                }
            case TM_AnimationState.WaitForAnimate:
                {
                    // An object hidden by an empty keyframe must be active again for Update to end
                    // the wait; it stays invisible until then.
                    if (deactivateOnEmpty)
                    {
                        if (!gameObject.activeSelf)
                            gameObject.SetActive(true);
                    }
                    gameObject.SetAlpha(0f);
                    break;
                }
            case TM_AnimationState.WaitForNextLoop: { gameObject.SetAlpha(0f); break; }
            case TM_AnimationState.Hide:
                {
                    _currentAnimState.enabled = false;
                    _currentAnimState.weight = 0f;
                    // Fade-out time is proportional to current alpha, and OnHideEnd runs at its
                    // end in both branches.
                    if (tweenAlpha)
                        gameObject.TweenAlpha(0f, fadeTime * gameObject.GetAlpha(), 0f, OnHideEnd);
                    else
                    {
                        gameObject.SetAlpha(0f);
                        OnHideEnd(gameObject);
                    }
                    break;
                }
        }
        if (onChangeState != null)
        {
            onChangeState(state);
        }
    }

    void Update()
    {
        switch (state)
        {
            case TM_AnimationState.Animate:
                {
                    if (!_currentAnimState.enabled)
                    {
                        _currentAnimState.enabled = true;
                        _currentAnimState.weight = 1f;
                    }
                    // The clip speed carries the direction: 0.02 s at clip speed -1.5 and gameplay
                    // speed -2 moves progress back 0.06 s.
                    _progressTime += Time.deltaTime * _currentAnimState.speed * ((!ignoreGameplaySpeed) ? Mathf.Abs(timer.gameplaySpeed) : 1f);
                    // Clamping holds progress at an edge until a new loop resets it.
                    _progressTime = Mathf.Clamp(_progressTime, 0f, _currentAnimState.length);
                    _currentAnimState.normalizedTime = _progressTime / _currentAnimState.length;
                    break;
                }
            case TM_AnimationState.WaitForAnimate:
                {
                    // In a transition the wait ends once time passes the target in the direction
                    // of travel; otherwise only forward passage counts.
                    if (timer.onTransition)
                    {
                        if (timer.gameplaySpeed < 0f && timer.time < targetTime)
                        {
                            SetState(TM_AnimationState.Animate);
                        }
                        else if (timer.gameplaySpeed > 0f && timer.time > targetTime)
                        {
                            SetState(TM_AnimationState.Animate);
                        }
                    }
                    else
                    {
                        if (timer.time > targetTime)
                        {
                            SetState(TM_AnimationState.Animate);
                        }
                    }
                    break;
                }
            case TM_AnimationState.WaitForNextLoop:
                {
                    if (timer.onTransition)
                    {
                        if (timer.gameplaySpeed < 0f && timer.time < targetTime)
                        {
                            // Unlike WaitForAnimate, the clip restarts from its starting edge.
                            RecalcProgress();
                            SetState(TM_AnimationState.Animate);
                        }
                        else if (timer.gameplaySpeed > 0f && timer.time > targetTime)
                        {
                            RecalcProgress();
                            SetState(TM_AnimationState.Animate);
                        }
                    }
                    else
                    {
                        if (timer.time > targetTime)
                        {
                            RecalcProgress();
                            SetState(TM_AnimationState.Animate);
                        }
                    }
                    break;
                }
            default: break;
        }
    }
}
