using UnityEngine;

/// <summary>
/// Class for any visual object that supports timeline based changes (appear, disappear, change state and appearence, move, etc).
/// Can be declared using any type of keyframes.
/// Contains methods for state changing, states are declared in derivered classes.
/// Typical object lifecycle is:
/// 1. Init object - make initial state according to current time and velocity (speed).
/// 1a. Maintain object according to timer updates.
/// 2. Wait until timer changes direction/velocity - change object according to time that is left to next keyframe.
/// </summary>
/// <typeparam name="T">Value type</typeparam>
/// <typeparam name="KeyFrameT">Keyframe type</typeparam>
/// <typeparam name="CurveT">Curve type</typeparam>
/// <typeparam name="CurvePackT">Curve pack type</typeparam>
[RequireComponent(typeof(PI_Label))]
public abstract class TM_Track<T, KeyFrameT, CurveT, CurvePackT> : MonoBehaviour where KeyFrameT : TM_KeyFrame<T>, new() where CurveT : TM_Curve<T, KeyFrameT>, new() where CurvePackT : TM_CurvePack<T, KeyFrameT, CurveT>
{
    /// <summary>
    /// Wrap mode for keyframes.
    /// </summary>
    public TM_WrapMode wrapMode;
    /// <summary>
    /// Array of curve packs.
    /// </summary>
    public CurvePackT[] curvePacks;
    protected TM_Timer timer;
    protected tk2dBaseSprite tk_sprite;

    /// <summary>
    /// Returns curve pack according to current/previous interval.
    /// </summary>
    public CurvePackT currentCurvePack
    {
        get
        {
            if (curvePacks.Length == 0)
                return null;
            // The timer's gameplay interval is used directly as the index into curvePacks, so one
            // pack is needed per interval (0, 1 and 2 in the derived tracks); a missing pack
            // throws rather than returning null.
            return curvePacks[timer.gameplayInterval];
        }
    }

    /// <summary>
    /// Returns curve based on current/previous interval and current wealth level.
    /// </summary>
    public virtual CurveT currentCurve
    {
        get
        {
            CurvePackT curvePack = currentCurvePack;
            // Only an empty curve array yields null; a null pack from an empty curvePacks array is
            // not guarded here and would throw on dereference.
            if (curvePack.curves.Length == 0)
                return null;
            return curvePack.curves[curvePack.currentCurveIndex];
        }
    }

    /// <summary>
    /// If true, keyframes are calculated based on interval duration.
    /// </summary>
    public virtual bool updateKeyframesByDuration
    {
        get { return false; }
    }

    /// <summary>
    /// If true, interpolates between keyframes.
    /// </summary>
    public virtual bool interpolateKeyframes
    {
        get { return false; }
    }

    protected virtual void Awake()
    {
        // Keyframes are prepared before the timer is fetched, so curve setup must not depend on
        // timer state.
        ApplyKeyframes();

        timer = TM_Timer.self;
        tk_sprite = GetComponent<tk2dBaseSprite>();
        // Listeners are registered here and removed in OnDestroy.
        Messenger.AddListener(TM_Event.TM_ChangeTime.ToString(), OnChangeTime);
        Messenger.AddListener(TM_Event.TM_ChangeSpeed.ToString(), OnChangeSpeed);
        Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
        Messenger.AddListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), OnWealthChange);
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener(TM_Event.TM_ChangeTime.ToString(), OnChangeTime);
        Messenger.RemoveListener(TM_Event.TM_ChangeSpeed.ToString(), OnChangeSpeed);
        Messenger.RemoveListener(TM_Event.TM_ChangeInterval.ToString(), OnChangeInterval);
        Messenger.RemoveListener(GameEvent.QuestManager_OnChangeQuestState.ToString(), OnWealthChange);
    }

    /// <summary>
    /// Applies keyframes to all curves.
    /// Keyframes should be sorted by time.
    /// First keyframes should always have time == 0 and last - duration.
    /// </summary>
    public void ApplyKeyframes()
    {
        foreach (CurvePackT curvePack in curvePacks)
        {
            foreach (CurveT curve in curvePack.curves)
            {
                curve.ApplyKeyframes(updateKeyframesByDuration, wrapMode);
            }
        }
    }

    /// <summary>
    /// Find keyframe for passed time.
    /// </summary>
    /// <param name="time">time.</param>
    public KeyFrameT GetKeyFrameAtTime(float time)
    {
        if (currentCurve == null)
            return null;
        return currentCurve.GetKeyFrameAtTime(time, wrapMode);
    }

    /// <summary>
    /// Interpolates current curve to get value based on passed time.
    /// </summary>
    /// <param name="time">Time.</param>
    public T GetValueAtTime(float time)
    {
        if (currentCurve == null)
            return default(T);
        return currentCurve.GetValueAtTime(time, interpolateKeyframes, wrapMode);
    }
    
    public void SetActiveSprite(TK2D_SpriteSelector spriteSelector)
    {
        SetActiveSprite(spriteSelector.collection, spriteSelector.spriteName, true);
    }

    /// <summary>
    /// Sets sprite according to passed sprite name.
    /// </summary>
    /// <param name="spriteName">Sprite name.</param>
    public void SetActiveSprite(tk2dSpriteCollectionData collection, string spriteName, bool tiled = true)
    {
        // A null collection or empty name leaves the current sprite untouched instead of clearing
        // it.
        if (collection && spriteName != "")
        {
            int id = collection.GetSpriteIdByName(spriteName);
            SetActiveSprite(collection, id, tiled);
        }
    }

    /// <summary>
    /// Sets sprite according to passed sprite id.
    /// </summary>
    /// <param name="spriteId">Sprite Id.</param>
    public void SetActiveSprite(tk2dSpriteCollectionData collection, int spriteId, bool tiled = true)
    {
        if (tk_sprite)
        {
            tk_sprite.SetSprite(collection, spriteId);
            // A negative id (a name not found in the collection) hides the sprite instead of
            // showing a wrong one.
            tk_sprite.enabled = spriteId >= 0;
        }
        else if (tiled)
        {
            // With no existing sprite, one is created and only the collection and material are
            // set; the requested spriteId is not applied on this call.
            tk2dTiledSprite tk_sprite = gameObject.AddComponent<tk2dTiledSprite>();
            tk_sprite.Collection = collection;
            // The material is taken from the first definition, so the collection must hold at
            // least one sprite.
            tk_sprite.GetComponent<Renderer>().material = collection.spriteDefinitions[0].material;
            tk_sprite.Build();
            this.tk_sprite = tk_sprite;
        }
        else
        {
            tk2dSprite tk_sprite = gameObject.AddComponent<tk2dSprite>();
            tk_sprite.Collection = collection;
            tk_sprite.GetComponent<Renderer>().material = collection.spriteDefinitions[0].material;
            tk_sprite.Build();
            this.tk_sprite = tk_sprite;
        }
    }

    /// <summary>
    /// Overwrites every other interval's pack with the source pack; an out-of-range source index
    /// throws.
    /// </summary>
    public void CopyDataToAnotherIntervals(int srcIntervalIndex)
    {
        for (int i = 0; i < curvePacks.Length; i++)
        {
            if (i == srcIntervalIndex)
                continue;
            curvePacks[i].CopyFrom(curvePacks[srcIntervalIndex]);
        }
    }

    void OnWealthChange()
    {
        var curvePack = currentCurvePack;
        // Every curve whose quest passes is selected in turn, so the last passing curve in array
        // order wins; if none pass, the previous index is kept.
        for (int curveIndex = 0; curveIndex < curvePack.curves.Length; curveIndex++)
        {
            var curve = curvePack.curves[curveIndex];
            if (Game.QuestManager.TestQuest(curve.wealth.value))
            {
                SetWealth(curvePack, curveIndex);
            }
        }
    }

    void SetWealth(CurvePackT curvePack, int curveIndex)
    {
        curvePack.currentCurveIndex = curveIndex;
    }

    public void OnChangeTime()
    {
        UpdateState();
    }

    public void OnChangeSpeed()
    {
        UpdateSpeed();
    }

    public void OnChangeInterval()
    {
        UpdateInterval();
    }

    public virtual void UpdateState()
    {
    }

    public virtual void UpdateInterval()
    {
    }

    public virtual void UpdateSpeed()
    {
    }
}
