using UnityEngine;

/// <summary>
/// Element opened and closed through Game.GUIManager; plays animationIn on open, and its open
/// lasts at least as long as that clip.
/// </summary>
public class UI_Window : UI_Element {

  // PROPS & FIELDS /////////////////////////////////////////////////////////////////////////////////

  public AnimationClip animationIn;

  protected Custom.AnimationExt _animationExt;

  // METHODS ////////////////////////////////////////////////////////////////////////////////////////

  /* the open finishes with animationIn at the earliest */
  public override float GetOpenTime() {
    return Mathf.Max(base.GetOpenTime(), animationIn != null ? animationIn.length : 0.0f);
  }

  // INIT ///////////////////////////////////////////////////////////////////////////////////////////

  protected override void InitHandler() {
    _animationExt = Custom.AnimationExt.Get(gameObject);
  }

  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////

  protected override void OpenHandler() {
    if (animationIn == null) return;

    // A speed-up of the previous show (Menu_PlotCards) is undone first.
    _animationExt.SetPitch(1.0f);
    switch (timeMode) {
      case TimeMode.Scaled:
        _animationExt.Play(0.0f, Custom.AnimationExt.Mode.StopOthers, animationIn, Custom.AnimationExt.Direction.Forward, null, null,
                           Game.GameManager.Time, Game.GameManager.DeltaTime);
        break;
      case TimeMode.Unscaled:
        _animationExt.Play(0.0f, Custom.AnimationExt.Mode.StopOthers, animationIn, Custom.AnimationExt.Direction.Forward, null, null,
                           Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime);
        break;
      case TimeMode.Gameplay:
        _animationExt.Play(0.0f, Custom.AnimationExt.Mode.StopOthers, animationIn, Custom.AnimationExt.Direction.Forward, null, null,
                           Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime);
        break;
    }
  }

  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  protected override void OnClickHandler() { }
  protected override void OnHoverHandler(bool isOver) { }

}
