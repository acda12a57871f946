/*
 * Animated button that hides itself after a click or a hover completes, as chosen by
 * hideGameEvent, and is shown again with Unhide. Hide clears _ready and _isOver and plays onHide
 * with other clips stopped. _isHidden turns true only when that clip ends. Unhide clears _isHidden
 * at once and plays onUnhide. When that clip ends, it restores _ready, fires onUnhideEnd and
 * replays hover handling if _isOver is set. The CheckHover overrides return false for whichever
 * event triggers hiding.
 */
using Custom;

using Game;

using UnityEngine;

public class UI_ButtonAnimatedHideable : UI_ButtonAnimated
{
    public enum HideGameEvent
    {
        OnClick,
        OnHover
    }

    public HideGameEvent hideGameEvent;
    public AnimationClip onHide;
    public AnimationClip onUnhide;

    /// <summary>
    /// One-shot callbacks: each is invoked once when its clip ends and then set to null, so it must
    /// be reassigned before every Hide or Unhide that should notify.
    /// </summary>
    public UI_Delegates.VoidDelegate onUnhideEnd;
    public UI_Delegates.VoidDelegate onHideEnd;

    private bool _isHidden;

    protected override bool CheckHoverOnClickEnd
    {
        get
        {
            return hideGameEvent != HideGameEvent.OnClick;
        }
    }

    protected override bool CheckHoverOnHoverEnd
    {
        get
        {
            return hideGameEvent != HideGameEvent.OnHover;
        }
    }

    public bool IsHidden
    {
        get
        {
            return _isHidden;
        }
    }

    public void Hide()
    {
        // _ready stays false through OnHideEnd; only OnUnhideEnd sets it back, so the button
        // ignores input from Hide until Unhide finishes.
        _ready = false;
        _isOver = false;

        if (onHide != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.StopOthers, onHide, onEnd: OnHideEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }
        else
        {
            OnHideEnd();
        }
    }

    public void Unhide()
    {
        _isHidden = false;

        if (onUnhide != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.StopOthers, onUnhide, onEnd: OnUnhideEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }
        else
        {
            OnUnhideEnd();
        }
    }

    private void OnHideEnd()
    {
        _isHidden = true;

        if (onHideEnd != null)
        {
            onHideEnd();
            onHideEnd = null;
        }
    }

    private void OnUnhideEnd()
    {
        _ready = true;

        if (onUnhideEnd != null)
        {
            onUnhideEnd();
            onUnhideEnd = null;
        }

        // Hide cleared _isOver, so this replay runs only if it was set true again after Hide and
        // CanListenOnHover allows it.
        if (_isOver && CanListenOnHover())
        {
            OnHoverHandler(_isOver);
        }
    }

    protected override void OnClickEnd()
    {
        base.OnClickEnd();

        if (hideGameEvent == HideGameEvent.OnClick)
        {
            Hide();
        }
    }

    protected override void OnHoverEnd()
    {
        base.OnHoverEnd();

        // Checks _isOver so that hiding happens only while the pointer is recorded as over the
        // button.
        if (hideGameEvent == HideGameEvent.OnHover && _isOver)
        {
            Hide();
        }
    }

    protected override void InitHandler()
    {
        base.InitHandler();
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();
    }

    protected override void CloseHandler()
    {
        base.CloseHandler();
    }

    protected override void SetActiveHandler(bool active)
    {
        base.SetActiveHandler(active);
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();
    }

    protected override void OnHoverHandler(bool isOver)
    {
        base.OnHoverHandler(isOver);
    }
}
