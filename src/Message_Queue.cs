/*
 * Base type for message data, plus a list-backed queue of such messages tagged with a category and
 * a priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public abstract class MessageData  {
    public string textKey;
    public float lifespan;
    [AudioKeySelector]
    public string sfxKeyOnShow = string.Empty;

    public abstract string TextKey { get; set; }

    public abstract Type GetWindowType();

    public abstract MessageCategory GetMessageCategory();
}

[Serializable]
public class MessageQueue {
    public MessageCategory type;
    public int priority;

    private List<MessageData> queue = new List<MessageData>();

    public void add (MessageData data) {
        queue.Add(data);
    }

    /// <summary>
    /// Removes only the first match; add accepts duplicates, so a message added twice is still
    /// present once after one removal.
    /// </summary>
    public virtual void remove (MessageData data) {
        if (queue.Contains(data)) {
            queue.Remove(data);
        }
    }

    public bool contains (MessageData data) {
        return queue.Contains(data);
    }

    public void clear() {
        queue.Clear();
    }

    public int count {
        get { return queue.Count; }
    }

    public MessageData getItem (int index) {
        // The index must be below count, or the list indexer throws.
        return queue[index];
    }
}
