/*
 * Message data and window for an inventory-choice message. The data picks its window type by
 * index, reports the InventoryChoice category and prefixes its text key with the loaded scene, and
 * the window closes on any click.
 */
using System;
using UnityEngine;

[Serializable]
public class MessageData_InventoryChoice : MessageData {
    public readonly static Type[] windowTypeArray = new Type[] {
        typeof (Message_InventoryChoice)
    };

    [StringArray("Window Type", new string[] { "Message_InventoryChoice" })]
    public int _windowTypeId;

    [InventoryItemName]
    public string invObject;

    public override Type GetWindowType() {
        // The array has one entry, so _windowTypeId must be 0; any other value throws.
        return windowTypeArray[_windowTypeId];
    }

    public override MessageCategory GetMessageCategory() {
        return MessageCategory.InventoryChoice;
    }

    public override string TextKey {
        // The getter returns the scene-prefixed key while the setter stores the raw value, so what
        // reads back differs from what was set.
        get { return Game.GameManager.MakeKey_UseLoadedSceneAsPrefix(textKey); }
        set { textKey = value; }
    }
}

public class Message_InventoryChoice : UI_Message {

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
