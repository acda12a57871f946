/*
 * Shows or hides the child particle systems along the timeline, taking per interval the keyframe
 * of a curve whose quest passes. UpdateInterval sets a target time from the keyframe's waits, and
 * Update polls the timer until it is passed. EndWait then fades in and plays, or fades out and
 * stops. In the middle interval, a keyframe duration schedules EndShow or EndHide, which check the
 * interval the timer heads into and, if its visibility differs, time the opposite change before
 * the boundary.
 */
using UnityEngine;

public class TM_Particles : TM_Track<float, TM_KeyFrame_Float, TM_Curve_Float, TM_CurvePack_Float>
{
    ParticleSystem[] _pSystems;

    public float fadeTime = 1f;

    public enum TM_ParticlesState
    {
        Wait,
        Hide,
        Show,
    }

    TM_ParticlesState state;
    float targetTime;
    TM_KeyFrame_Float kf;
    bool needHide;
    public override TM_Curve_Float currentCurve
    {
        get { return base.currentCurve; }
    }

    public override bool updateKeyframesByDuration
    {
        get { return true; }
    }

    public override bool interpolateKeyframes
    {
        get { return true; }
    }
    TM_KeyFrame_Float GetKeyFrameAtWealth(int interval)
    {
        TM_CurvePack_Float curvePack = curvePacks[interval];
        // Returns the first keyframe of the first curve whose quest passes; if none pass, that of
        // the pack's current curve, which OnWealthChange then keeps too.
        foreach (TM_Curve_Float c in curvePack.curves)
        {
            if (Game.QuestManager.TestQuest(c.wealth.value))
            {
                return c.keyframes[0];
            }
        }
        return curvePack.curves[curvePack.currentCurveIndex].keyframes[0];
    }
    
    void Awake()
    {
        base.Awake();

        Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);

        // Includes any system on this object itself; the list is fixed at Awake.
        _pSystems = transform.GetComponentsInChildren<ParticleSystem>();
        state = TM_ParticlesState.Wait;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);
    }
    
    /// <summary>
    /// In interval 1 at time 5, running backward with waitAfter 2 gives target 3, and running
    /// forward with waitBefore 2 gives 7. A zero wait switches at once. Any other interval index
    /// keeps the previous target.
    /// </summary>
    public override void UpdateInterval()
    {
        kf = GetKeyFrameAtWealth(timer.gameplayInterval);
        needHide = kf.isEmptySprite;

        switch (timer.gameplayInterval)
        {
            case 0:
                {
                    targetTime = timer.time - kf.waitAfter;
                    break;
                }
            case 1:
                {
                    float sign = Mathf.Sign(timer.gameplaySpeed);
                    targetTime = timer.time + (sign > 0 ? kf.waitBefore : -kf.waitAfter);
                    break;
                }
            case 2:
                {
                    targetTime = timer.time + kf.waitBefore;
                    break;
                }
        }
        if (targetTime == timer.time)
        {
            EndWait();
        }
        else
        {
            SetState(TM_ParticlesState.Wait);
        }
    }

    /// <summary>
    /// Re-entering a state repeats its actions, so Show replays the systems and schedules another
    /// EndShow.
    /// </summary>
    void SetState(TM_ParticlesState newState)
    {
        state = newState;
        switch (state)
        {
            case TM_ParticlesState.Show:
                {
                    gameObject.TweenAlpha(1f, fadeTime);
                    foreach (var pSys in _pSystems)
                    {
                        pSys.Play(true);
                    }
                    // A zero duration schedules nothing, so no switch before the next interval is
                    // planned.
                    if (kf.duration > 0f)
                        Invoke("EndShow", kf.duration);
                    break;
                }
            case TM_ParticlesState.Wait:
                {
                    break;
                }
            case TM_ParticlesState.Hide:
                {
                    gameObject.TweenAlpha(0f, fadeTime);
                    foreach (var pSys in _pSystems)
                    {
                        pSys.Stop(true);
                    }
                    if (kf.duration > 0f)
                        Invoke("EndHide", kf.duration);
                    break;
                }
        }
    }

    void EndWait()
    {
        if (needHide)
        {
            SetState(TM_ParticlesState.Hide);
        }
        else
        {
            SetState(TM_ParticlesState.Show);
        }
    }

    /// <summary>
    /// Acts only in interval 1, looking at interval 2 when forward and 0 in reverse. If that
    /// keyframe is visible too, nothing changes. Otherwise a hide is timed from the interval's
    /// duration: forward, timeLeft 10, intervalTime 6 and waitAfter 1 put the target 3 ahead. In
    /// reverse, intervalTime 6 and waitBefore 2 put it 4 behind. Both are clamped to 0..timeLeft.
    /// </summary>
    void EndShow()
    {
        if (timer.gameplayInterval != 1)
            return ;

        int interval = (timer.gameplaySpeed > 0f) ? 2 : 0;
        needHide = GetKeyFrameAtWealth(interval).isEmptySprite;
        if (!needHide)
            return ;
        float timeLeft = TM_Timer.GetCurrentDuration();
        if (interval == 0)
        {
            targetTime = timer.time - Mathf.Clamp(timer.intervalTime - kf.waitBefore, 0f, timeLeft);
        }
        else
        {
            targetTime = timer.time + Mathf.Clamp(timeLeft - timer.intervalTime - kf.waitAfter, 0f, timeLeft);
        }
        // needHide stays true, so EndWait will hide.
        SetState(TM_ParticlesState.Wait);
    }

    /// <summary>
    /// Mirror of EndShow: a visible next keyframe gets a show scheduled with the same target math.
    /// </summary>
    void EndHide()
    {
        if (timer.gameplayInterval != 1)
            return;

        int interval = (timer.gameplaySpeed > 0f) ? 2 : 0;
        needHide = GetKeyFrameAtWealth(interval).isEmptySprite;
        if (needHide)
            return;
        float timeLeft = TM_Timer.GetCurrentDuration();
        if (interval == 0)
        {
            targetTime = timer.time - Mathf.Clamp(timer.intervalTime - kf.waitBefore, 0f, timeLeft);
        }
        else
        {
            targetTime = timer.time + Mathf.Clamp(timeLeft - timer.intervalTime - kf.waitAfter, 0f, timeLeft);
        }
        SetState(TM_ParticlesState.Wait);
    }

    /// <summary>
    /// Only Wait needs polling. In interval 1 reverse play ends it once time drops below the
    /// target; every other case ends it once time rises above it.
    /// </summary>
    void Update()
    {
        switch (state)
        {
            case TM_ParticlesState.Wait:
                {
                    switch (timer.gameplayInterval)
                    {
                        case 0:
                            {
                                if (timer.time > targetTime)
                                {
                                    EndWait();
                                }
                                break;
                            }
                        case 1:
                            {
                                if (Mathf.Sign(timer.gameplaySpeed) > 0f)
                                {
                                    if (timer.time > targetTime)
                                    {
                                        EndWait();
                                    }
                                }
                                else
                                {
                                    if (timer.time < targetTime)
                                    {
                                        EndWait();
                                    }
                                }
                                break;
                            }
                        case 2:
                            {
                                if (timer.time > targetTime)
                                {
                                    EndWait();
                                }
                                break;
                            }
                    }
                    break;
                }
        }
    }
}
