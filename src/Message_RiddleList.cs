using System;
using UnityEngine;

[Serializable]
public class MessageData_RiddleList : MessageData {
    public enum IcoType {
        None,
        Question,
        Success
    }

    public readonly static Type[] windowTypeArray = new Type[] {
        typeof (Message_RiddleList)
    };

    /// <summary>
    /// Index into windowTypeArray; only 0 is valid.
    /// </summary>
    [StringArray("Window Type", new string[] { "Message_RiddleList" })]
    public int _windowTypeId;

    public IcoType icoType;
    /// <summary>
    /// Defaults to showing all buttons.
    /// </summary>
    public Message_RiddleList.ButtonActive buttonActive = Message_RiddleList.ButtonActive.All;

    public override Type GetWindowType() {
        return windowTypeArray[_windowTypeId];
    }

    public override MessageCategory GetMessageCategory() {
        return MessageCategory.RiddleList;
    }

    /// <summary>
    /// Reads add the loaded scene prefix to the stored key.
    /// </summary>
    public override string TextKey {
        get { return Game.GameManager.MakeKey_UseLoadedSceneAsPrefix(textKey); }
        set { textKey = value; }
    }
}

/// <summary>
/// Riddle list message; a click closes it after the base handling.
/// </summary>
public class Message_RiddleList : UI_Message {
    public enum ButtonActive {
        None,
        Correct,
        FindAnotherObject,
        All
    }

    protected override void OnSetData(string textKey, float lifespan) {
        base.OnSetData(textKey, lifespan);
    }

    protected override void InitHandler() {
        base.InitHandler();

    }

    protected override void OpenHandler() {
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
        Close();
    }
}
