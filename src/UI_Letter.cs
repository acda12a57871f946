/// <summary>
/// One letter tile of the phrase puzzle. Dragging is done by the DragLetter on the same object;
/// container is the slot holding the letter, null while the letter lies in the pool.
/// </summary>
public class UI_Letter : UI_ElementSimple, IDataApplyable<char>
{
    public enum State
    {
        OnDrag,
        Unused,
    }

    public UILabel label;

    /// <summary>
    /// Fired with this letter on a double click (the "OnDoubleClick" message).
    /// </summary>
    public UI_Delegates.VoidElementDelegate onDoubleClick;

    private char data;
    private State state = State.Unused;

    public UI_LetterContainer container { get; set; }

    public char Data
    {
        get { return data; }
        set
        {
            data = value;
            label.text = value.ToString();
        }
    }

    public void SetState(State state)
    {
        this.state = state;
    }

    /// <summary>
    /// Predefined letters are fixed in their slots.
    /// </summary>
    public void SetDraggable(bool draggable)
    {
        GetComponent<DragLetter>().enabled = draggable;
    }

    public void ForceDragToContainer(UnityEngine.GameObject go)
    {
        GetComponent<DragLetter>().ForceDragToContainer(go);
    }

    public void ForceDragToDefaultContainer()
    {
        GetComponent<DragLetter>().ForceDragToDefaultContainer();
    }

    private void OnDoubleClick()
    {
        if (onDoubleClick != null)
            onDoubleClick(this);
    }
}
