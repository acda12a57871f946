/*
 * Holds scene-set lists of quest and inventory-choice messages, each paired with a lookup key. The
 * empty subclasses give the generic key/message pair concrete types for the serialized arrays.
 */
using UnityEngine;

[System.Serializable]
public class MessageDataMap<T> where T: MessageData {
	public string key;
	public T message;
}

[System.Serializable]
public class MessageDataMap_Quest : MessageDataMap<MessageData_Quest> {
}

[System.Serializable]
public class MessageDataMap_InventoryChoice : MessageDataMap<MessageData_InventoryChoice> {
}

public class MessagesDataBase : MonoBehaviour {
	public MessageDataMap_Quest[] questMessages;
	public MessageDataMap_InventoryChoice[] invChoiceMessages;
}
