using System;
using Game;
using UnityEngine;

[Serializable]
public class MessageData_Quest : MessageData {
    public enum IcoType {
        None,
        Info,
        BadOutcome,
        GoodOutcome
    }

    public readonly static Type[] windowTypeArray = new Type[] {
        typeof (Message_Quest)
    };

    /// <summary>
    /// Optional check that decides whether this message may be skipped.
    /// </summary>
    public delegate bool OnValidateSkip();

    [StringArray("Window Type", new string[] { "Message_Quest" })]
    public int _windowTypeId;

    public IcoType icoType;
    /// <summary>
    /// Defaults to showing only the Next button.
    /// </summary>
    public Message_Quest.ButtonActive buttonActive = Message_Quest.ButtonActive.Next;
    public OnValidateSkip onValidateSkip;

    /// <summary>
    /// Skipping is allowed when no check is set.
    /// </summary>
    public bool CanSkip() {
        if (onValidateSkip != null) {
            return onValidateSkip();
        }
        return true;
    }

    public override Type GetWindowType() {
        return windowTypeArray[_windowTypeId];
    }

    public override MessageCategory GetMessageCategory() {
        return MessageCategory.Quest;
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
/// Quest message window; a click closes it after the base handling.
/// </summary>
public class Message_Quest : UI_Message {
    public enum ButtonActive {
        None,
        Next,
        Skip,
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
