/*
 * Shows or hides a sprite along the timeline, taking per interval the keyframe of a curve whose
 * quest passes, and on show sets the sprite from the current curve. It follows the particle
 * track's wait, show and hide cycle. Here, fade tweens call EndShow and EndHide when they finish,
 * and _prevInterval, recorded on time transitions, flips the sign of waits in the outer intervals.
 * A legacy Animation on the object starts when the sprite shows.
 */
using UnityEngine;

public class TM_Sprite : TM_Track<TK2D_SpriteSelector, TM_KeyFrame_Sprite, TM_Curve_Sprite, TM_CurvePack_Sprite>
{
    public float fadeTime = 1f;

    public enum TM_SpriteState
    {
        Wait,
        Hide,
        Show,
    }

    /// <summary>
    /// -1 until the first UpdateInterval or transition, then the interval recorded at the last
    /// transition or wait.
    /// </summary>
    int _prevInterval = -1;

    TM_SpriteState state;
    float targetTime;
    TM_KeyFrame_Sprite kf;
    bool needHide;

    public override TM_Curve_Sprite currentCurve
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

    /// <summary>
    /// The first passing curve wins, and only its first keyframe is used.
    /// </summary>
    TM_KeyFrame_Sprite GetKeyFrameAtWealth(int interval)
    {
        TM_CurvePack_Sprite curvePack = curvePacks[interval];
        foreach (TM_Curve_Sprite c in curvePack.curves)
        {
            if (Game.QuestManager.TestQuest(c.wealth.value))
            {
                return c.keyframes[0];
            }
        }
        // With no passing quest, the pack's current curve, which OnWealthChange then keeps too.
        return curvePack.curves[curvePack.currentCurveIndex].keyframes[0];
    }

    void Awake()
    {
        base.Awake();

        Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);
        Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransition);

        state = TM_SpriteState.Wait;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), UpdateInterval);
        Messenger.RemoveListener<bool>(TM_Event.TM_TimeTransition.ToString(), OnTimeTransition);
    }

    /// <summary>
    /// The flag is not used; only the interval at the transition is recorded.
    /// </summary>
    public void OnTimeTransition(bool isOnTransition)
    {
        _prevInterval = timer.gameplayInterval;
    }

    public override void UpdateInterval()
    {
        kf = GetKeyFrameAtWealth(timer.gameplayInterval);
        needHide = kf.isEmptySprite;

        switch (timer.gameplayInterval)
        {
            case 0:
                {
                    // Staying within interval 0 puts the target waitAfter ahead, while arriving
                    // from elsewhere puts it waitAfter behind. Interval 2 does the reverse with
                    // waitBefore.
                    if (_prevInterval == 0)
                    {
                        targetTime = timer.time + kf.waitAfter;
                    }
                    else
                    {
                        targetTime = timer.time - kf.waitAfter;
                    }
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
                    if (_prevInterval == 2)
                    {
                        targetTime = timer.time - kf.waitBefore;
                    }
                    else
                    {
                        targetTime = timer.time + kf.waitBefore;
                    }
                    break;
                }
        }
        // On the first call the sprite is shown or hidden at once. The checks below still run, so
        // a nonzero wait also enters Wait and EndWait runs again once the target passes.
        if (_prevInterval < 0)
        {
            _prevInterval = timer.gameplayInterval;
            EndWait();
        }
        if (targetTime == timer.time)
        {
            EndWait();
        }
        else
        {
            // The interval is recorded only when a wait starts, not on an immediate switch.
            _prevInterval = timer.gameplayInterval;
            SetState(TM_SpriteState.Wait);
        }
    }

    void SetState(TM_SpriteState newState)
    {
        state = newState;
        switch (state)
        {
            case TM_SpriteState.Show:
                {
                    // EndShow runs when the fade-in finishes, not after a keyframe duration.
                    gameObject.TweenAlpha(1f, fadeTime, 0f, EndShow);
                    // The sprite comes from the current curve at the time within the interval. If
                    // the object has no tk2d sprite yet, a tiled one is added and built instead.
                    SetActiveSprite(GetValueAtTime(timer.intervalTime));
                    if (GetComponent<Animation>() != null)
                    {
                        if (!GetComponent<Animation>().isPlaying)
                        {
                            GetComponent<Animation>().Play();
                        }
                    }
                    break;
                }
            case TM_SpriteState.Wait:
                {
                    break;
                }
            case TM_SpriteState.Hide:
                {
                    gameObject.TweenAlpha(0f, fadeTime, 0f, EndHide);
                    break;
                }
        }
    }

    void EndWait()
    {
        if (needHide)
        {
            SetState(TM_SpriteState.Hide);
        }
        else
        {
            SetState(TM_SpriteState.Show);
        }
    }

    /// <summary>
    /// Acts only in interval 1, looking at interval 2 when forward and 0 in reverse. An empty
    /// keyframe there schedules a hide: forward, timeLeft 8, intervalTime 5 and waitAfter 1 put the
    /// target 2 ahead. In reverse, intervalTime 5 and waitBefore 1 put it 4 behind. Both are
    /// clamped to 0..timeLeft.
    /// </summary>
    void EndShow(GameObject go)
    {
        if (timer.gameplayInterval != 1)
            return;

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
        SetState(TM_SpriteState.Wait);
    }

    /// <summary>
    /// Mirror of EndShow, run when the fade-out finishes: a visible next keyframe gets a show
    /// scheduled.
    /// </summary>
    void EndHide(GameObject go)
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
        SetState(TM_SpriteState.Wait);
    }

    /// <summary>
    /// Polls only during Wait. In interval 1 reverse play ends it once time falls below the target;
    /// all other cases end it once time exceeds it.
    /// </summary>
    void Update()
    {
        switch (state)
        {
            case TM_SpriteState.Wait:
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
