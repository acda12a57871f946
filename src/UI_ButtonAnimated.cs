/*
 * Button that plays an animation clip on click and on hover, with timing taken from
 * GameManager.UnscaledTime and UnscaledDeltaTime. Each handler returns at once while _ready is
 * false, otherwise clears _ready and calls OnClickEnd or OnHoverEnd when its clip finishes. If no
 * clip is set for that event, it calls them immediately instead.
 */
using Custom;

using Game;

using UnityEngine;

public class UI_ButtonAnimated : UI_Button
{
    public AnimationClip onClick;
    public AnimationClip onHoverTrue;
    public AnimationClip onHoverFalse;
    /// <summary>
    /// Negative (the default) ties OnHoverEnd to the end of the hover clip. Zero or more plays the
    /// clip without an end callback and passes this value as the delay to Run on the clip's name,
    /// which then receives OnHoverEnd.
    /// </summary>
    public float activationDelayOnHover = -1f;

    protected override void OnClickHandler()
    {
        if (!_ready)
            return;

        _ready = false;

        if (onClick != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.Queued, onClick, onEnd: OnClickEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }
        else
        {
            OnClickEnd();
        }
    }

    protected override void OnHoverHandler(bool isOver)
    {
        if (!_ready)
            return;

        _ready = false;
        _lastIsOver = isOver;

        if (isOver && onHoverTrue != null)
        {
            if (activationDelayOnHover < 0.0f)
            {
                gameObject.Play(0.0f, AnimationExt.Mode.Queued, onHoverTrue, onEnd: OnHoverEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
            }
            else
            {
                gameObject.Play(0.0f, AnimationExt.Mode.Queued, onHoverTrue, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
                gameObject.Run(onHoverTrue.name, activationDelayOnHover, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime, onEnd: OnHoverEnd);
            }
        }
        
        if (!isOver && onHoverFalse != null)
        {
            gameObject.Play(0.0f, AnimationExt.Mode.Queued, onHoverFalse, onEnd: OnHoverEnd, onGetTime: GameManager.UnscaledTime, onGetDeltaTime: GameManager.UnscaledDeltaTime);
        }

        // When the clip for this hover direction is unassigned, the end step still runs, so the
        // hover sequence always reaches OnHoverEnd.
        if (isOver && onHoverTrue == null)
        {
            OnHoverEnd();
        }

        if (!isOver && onHoverFalse == null)
        {
            OnHoverEnd();
        }
    }
}
