/*
 * Toggle button that shows its state by fading optional child objects: onActivated fades in or out
 * as the toggle flips, and onHovered fades with pointer hover. Click and hover share the base
 * _ready gate and call OnClickEnd or OnHoverEnd right away without waiting for fades.
 */
using UnityEngine;

public class UI_ButtonToggle : UI_Button
{
    public GameObject onIdle;
    public GameObject onActivated;
    public GameObject onHovered;

    private bool _isActivated = false;

    public float tweenTime = 0.2f;

    public bool IsActivated
    {
        get
        {
            return _isActivated;
        }
    }

    /// <summary>
    /// Null objects are skipped, so any of the three visuals may be left unassigned; tweenTime sets
    /// the fade duration.
    /// </summary>
    private void TweenGOAlpha(GameObject go, float alpha)
    {
        if (go != null)
        {
            go.TweenAlpha(alpha, tweenTime);
        }
    }

    private void SetGOAlpha(GameObject go, float alpha)
    {
        if (go != null)
        {
            go.SetAlpha(alpha);
        }
    }

    public void Activate()
    {
        _isActivated = true;
        TweenGOAlpha(onActivated, 1.0f);
    }

    public void Deactivate()
    {
        _isActivated = false;
        TweenGOAlpha(onActivated, 0.0f);
    }

    /// <summary>
    /// Starts deactivated with only onIdle visible, applied instantly rather than tweened, so no
    /// fade plays on open.
    /// </summary>
    protected override void InitHandler()
    {
        base.InitHandler();

        _isActivated = false;

        SetGOAlpha(onIdle, 1.0f);
        SetGOAlpha(onActivated, 0.0f);
        SetGOAlpha(onHovered, 0.0f);
    }

    protected override void OnClickHandler()
    {
        if (!_ready)
            return;

        _ready = false;
        
        if (_isActivated)
        {
            Deactivate();
        }
        else
        {
            Activate();
        }

        // Called right after starting the fade, so the click completes before the tween finishes.
        OnClickEnd();
    }

    protected override void OnHoverHandler(bool isOver)
    {
        if (!_ready)
            return;

        _ready = false;
        _lastIsOver = isOver;

        if (isOver)
        {
            TweenGOAlpha(onHovered, 1.0f);
        }
        else
        {
            TweenGOAlpha(onHovered, 0.0f);
        }

        OnHoverEnd();
    }
}
