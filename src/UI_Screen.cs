/*
 * A window that signals completion through two callbacks that each fire once. Complete deactivates
 * the screen and then invokes whichever callbacks are set. screenMode and destroyLevelImmediately
 * are only stored here, and the remaining overrides pass through to UI_Window.
 */
using UnityEngine;

public class UI_Screen : UI_Window
{
    public enum ScreenMode
    {
        DoNothing = 0,
        DestroyAllGUI = 1,
        CloseAllGUI = 2
    }

    /// <summary>
    /// Callbacks with no argument and with the completing element; both are optional.
    /// </summary>
    public UI_Delegates.VoidDelegate onComplete = null;
    public UI_Delegates.VoidElementDelegate onComplete_ArgElement = null;

    public bool destroyLevelImmediately = false;
    public ScreenMode screenMode;

    /// <summary>
    /// Each callback is cleared before calling, so it fires at most once per assignment.
    /// </summary>
    protected void Complete()
    {
        // Deactivated before any callback runs, so callbacks see the screen inactive.
        SetActive(false);
        if(onComplete != null)
        {
            UI_Delegates.VoidDelegate complete = onComplete;
            // Cleared before the call, so a callback assigned inside the call is kept.
            onComplete = null;
            complete();
        }

        if(onComplete_ArgElement != null)
        {
            UI_Delegates.VoidElementDelegate completeArg = onComplete_ArgElement;
            onComplete_ArgElement = null;
            // The screen passes itself as the element argument.
            completeArg(this);
        }
    }

    /// <summary>
    /// Public entry point to the protected Complete.
    /// </summary>
    public void TurnComplete()
    {
        Complete();
    }

    protected override void InitHandler()
    {
        base.InitHandler();
    }

    protected override void SetActiveHandler(bool active)
    {
        base.SetActiveHandler(active);
    }

    protected override void OpenHandler()
    {
        base.OpenHandler();
    }

    protected override void CloseHandler()
    {
        base.CloseHandler();
    }

    public override float GetOpenTime()
    {
        return base.GetOpenTime();
    }

    public override float GetCloseTime()
    {
        return base.GetCloseTime();
    }

    protected override void OnClickHandler()
    {
        base.OnClickHandler();
    }

    protected override void OnClickChild(UI_Element child)
    {
        base.OnClickChild(child);
    }
    protected override void OnHoverHandler(bool isOver)
    {
        base.OnHoverHandler(isOver);
    }

    protected override void OnHoverChild(UI_Element child, bool isOver)
    {
        base.OnHoverChild(child, isOver);
    }
}
