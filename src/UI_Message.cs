using UnityEngine;

/// <summary>
/// Message window shown by a UI_NodeMessage: its data's localized text, paged into textLabel.
/// With a lifespan above zero it closes itself that long after it opens.
/// </summary>
public class UI_Message : UI_Window {

  // VARIABLES //////////////////////////////////////////////////////////////

  const string ONLIFESPANEND = "OnMessageLifespanEnd";

  public UILabel textLabel;

  MessageData _data;
  float _lifespan;

  // PROPERTIES /////////////////////////////////////////////////////////////

  public MessageData Data { get { return _data; } }

  // PUBLIC METHODS /////////////////////////////////////////////////////////////////////////////////

  /* show the given data, also on a message already opened */
  public void SetData(MessageData data) {
    _data = data;
    OnSetData(data.TextKey, data.lifespan);
    if (!string.IsNullOrEmpty(data.sfxKeyOnShow)) AudioSourceExtended.Play(transform.position, data.sfxKeyOnShow);
  }
  //.......................................................................
  /* show the next page of the text; after the last page the message closes */
  public void NextPage() {
    if (!TextInterface.NextPage(textLabel)) Close();
  }

  // PROTECTED METHODS //////////////////////////////////////////////////////////////////////////////

  protected virtual void OnSetData(string textKey, float lifespan) {
    if (textLabel != null) textLabel.SetText(textKey, null, null);

    _lifespan = lifespan;
    Waiter.Stop(gameObject, ONLIFESPANEND);
    if (isOpened) RunLifespan();
  }
  //.......................................................................
  void RunLifespan() {
    if (_lifespan <= 0.0f) return;

    switch (timeMode) {
      case TimeMode.Scaled:
        Waiter.Run(gameObject, ONLIFESPANEND, _lifespan,
                   Game.GameManager.Time, Game.GameManager.DeltaTime,
                   onComplete: Close);
        break;
      case TimeMode.Unscaled:
        Waiter.Run(gameObject, ONLIFESPANEND, _lifespan,
                   Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime,
                   onComplete: Close);
        break;
      case TimeMode.Gameplay:
        Waiter.Run(gameObject, ONLIFESPANEND, _lifespan,
                   Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime,
                   onComplete: Close);
        break;
    }
  }

  // HANDLERS ///////////////////////////////////////////////////////////////////////////////////////

  protected override void OpenHandler() {
    base.OpenHandler();
    RunLifespan();
  }

  protected override void CloseHandler() {
    base.CloseHandler();
    Waiter.Stop(gameObject, ONLIFESPANEND);
  }

}
