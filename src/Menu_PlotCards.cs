/*
 * Plot-card menu whose opening animation and card setup depend on a ShowMode chosen beforehand
 * with Set. OpenHandler picks the clip and fills or trims the cards before the base open runs. A
 * click then hurries a running opening, reports the end of the show through onShowEnd, or closes
 * the menu in Open mode.
 */
using System;
using Game;
using UnityEngine;

public class Menu_PlotCards : UI_Menu {
    [AudioKeySelector]
    public string onPhotoPlacedSfxKey = string.Empty;
    [AudioKeySelector]
    public string lastPhotoChangingSfxKey = string.Empty;
    public UI_PlotCards cards = null;
    public AnimationClip firstAnimation = null;
    public AnimationClip secondAnimation = null;
    public AnimationClip openAnimation = null;

    public Action onShowEnd = null;
    public ShowMode lastShowMode = ShowMode.None;

    public float newCardShowingSpeed = 1.6F;

    /// <summary>
    /// Must be called before the menu opens, because OpenHandler reads lastShowMode.
    /// </summary>
    public void Set(ShowMode showMode) {
        lastShowMode = showMode;
    }

    public void onSkipButton() {
        if (onShowEnd != null) {
            onShowEnd();
        }
    }

    public void PlaySfx_OnPhotoPlaced() {
        AudioSourceExtended.Play(transform.position, onPhotoPlacedSfxKey, 1F, false, false, true);
    }

    public void PlaySfx_LastPhotoChanging() {
        AudioSourceExtended.Play(transform.position, lastPhotoChangingSfxKey, 1F, false, false, true);
    }

    public void SetLastCardText() {
        cards.SetLastCardText();
    }

    protected override void InitHandler() {
        base.InitHandler();

    }

    protected override void OpenHandler() {
        // animationIn is assigned before base.OpenHandler so the base open uses the clip chosen
        // here; None keeps whatever clip was set before.
        switch (lastShowMode) {
            case ShowMode.FirstTime:
                animationIn = firstAnimation;
                cards.SetCards(Outcomes.currentOutcomeSprites);
                break;
            case ShowMode.SecondTime:
                animationIn = secondAnimation;
                // Same card source as FirstTime, with the extra flag set to true.
                cards.SetCards(Outcomes.currentOutcomeSprites, true);
                break;
            case ShowMode.Open:
                animationIn = openAnimation;
                cards.DisableOldCards();
                break;
            default:
                break;
        }
        
        base.OpenHandler();
    }

    protected override void CloseHandler() {
        base.CloseHandler();

    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);

    }

    protected override void OnClickHandler() {
        base.OnClickHandler();

        switch (lastShowMode) {
            case ShowMode.FirstTime:
                // A click during the opening speeds the animation to pitch 20 and runs the ONOPEN
                // waiter's end callback at once. It then stops the waiter so that callback does
                // not fire a second time. A click after the opening ends the show.
                if (_animationExt.IsPlaying()) {
                    _animationExt.SetPitch(20F);
                    Waiter.ExecuteOnEnd(gameObject, ONOPEN);
                    Waiter.Stop(gameObject, ONOPEN);
                } else {
                    if (onShowEnd != null) {
                        onShowEnd();
                    }
                }
                break;
            case ShowMode.SecondTime:
                if (_animationExt.IsPlaying()) {
                    _animationExt.SetPitch(20F);
                    Waiter.ExecuteOnEnd(gameObject, ONOPEN);
                    Waiter.Stop(gameObject, ONOPEN);
                } else {
                    if (onShowEnd != null) {
                        onShowEnd();
                    }
                }
                break;
            // In Open mode a click just closes the menu.
            case ShowMode.Open:
                GUIManager.CloseMenu(this);
                break;
            default:
                break;
        }
    }
    public enum ShowMode {
        None,
        FirstTime,
        SecondTime,
        Open
    }
}
