/*
 * Animated button with an activated state. Depending on activateEvent, a completed click flips the
 * state and a completed hover activates it. Activate and Deactivate each clear _ready and _isOver
 * and play their clip with other clips stopped. When the clip ends, or at once if none is set,
 * they restore _ready, record the new state and fire a one-shot callback.
 */
using Custom;

using Game;

using UnityEngine;

public class UI_ButtonAnimatedToggle : UI_ButtonAnimated
{
    public enum ActivateEvent
    {
        OnClick,
        OnHover
    }

    public ActivateEvent activateEvent;
    public AnimationClip onActivate;
    public AnimationClip onDeactivate;

    /// <summary>
    /// Invoked once when the matching transition ends and then set to null; reassign before each
    /// Activate or Deactivate that should notify.
    /// </summary>
    public UI_Delegates.VoidDelegate onActivateEnd;
    public UI_Delegates.VoidDelegate onDeactivateEnd;

    private bool _isActivated;

    public void Activate()
    {
        // _ready stays false until the clip ends, so clicks and hovers during the transition are
        // dropped by the base handlers.
        _ready = false;
        _isOver = false;

        if (onActivate != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.StopOthers, onActivate, onEnd: OnActivateEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }
        else
        {
            OnActivateEnd();
        }
    }

    public void Deactivate()
    {
        _ready = false;
        _isOver = false;

        if (onDeactivate != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.StopOthers, onDeactivate, onEnd: OnDeactivateEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }
        else
        {
            OnDeactivateEnd();
        }
    }

    private void OnActivateEnd()
    {
        _ready = true;
        _isActivated = true;

        if (onActivateEnd != null)
        {
            onActivateEnd();
            onActivateEnd = null;
        }
    }

    private void OnDeactivateEnd()
    {
        _ready = true;
        _isActivated = false;

        if (onDeactivateEnd != null)
        {
            onDeactivateEnd();
            onDeactivateEnd = null;
        }

        // After deactivating, hover handling is replayed if _isOver was set again during the
        // transition and CanListenOnHover allows it.
        if (_isOver && CanListenOnHover())
        {
            OnHoverHandler(_isOver);
        }
    }

    protected override void OnClickEnd()
    {
        base.OnClickEnd();

        if (activateEvent != ActivateEvent.OnClick)
        {
            return;
        }

        // Click mode alternates using _isActivated as set by the end callbacks: the first
        // completed click activates, the next deactivates.
        if (!_isActivated)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    protected override void OnHoverEnd()
    {
        base.OnHoverEnd();

        // Hover mode only activates; leaving the button does not deactivate it, so only an
        // explicit Deactivate call returns it to the inactive state.
        if (activateEvent == ActivateEvent.OnHover && _isOver)
        {
            Activate();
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
