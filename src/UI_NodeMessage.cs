using UnityEngine;

/// <summary>
/// HUD slot that hosts message windows, one per message type, created under it on first use.
/// </summary>
public class UI_NodeMessage : UI_ElementSimple {

  // PROPS & FIELDS /////////////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// Index of the HUD layer this node returns to (UI_HUD.ToPanel).
  /// </summary>
  public int defaultPanelID;

  // METHODS ////////////////////////////////////////////////////////////////////////////////////////

  /* show data in the message window of its type; returns that window */
  public UI_Message ShowMessage(MessageData data) {
    var type = data.GetWindowType();

    UI_Message message = null;
    foreach (var m in GetAllChildren<UI_Message>()) {
      if (m.GetType() == type) {
        message = m;
        break;
      }
    }

    if (message == null) {
      message = Game.GUIManager.CreateWindow(type, transform) as UI_Message;
      if (message == null) return null;
      AddChild(message);
    }

    message.Init();
    message.SetData(data);
    message.Open(0.0f);
    return message;
  }

}
