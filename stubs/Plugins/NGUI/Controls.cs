// Stand-in for NGUI (the UI package): progress bars, sliders, toggles, text input and event delegates, only what the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    private readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public bool Execute()
    {
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    internal static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
            if (del != null) del.Execute();
    }
}

// A bar with a value from 0 to 1. Pressing or dragging on it sets the value from the pointer along the
// widget on its object (horizontal when it is wider than tall, left to right; else bottom to top).
public class UIProgressBar : MonoBehaviour
{
    public delegate void OnDragFinished();

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnDragFinished onDragFinished;

    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == mValue) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }

    void OnPress(bool pressed)
    {
        if (!enabled) return;
        if (pressed) SetFromPointer();
        else if (onDragFinished != null) onDragFinished();
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled) SetFromPointer();
    }

    private void SetFromPointer()
    {
        UIWidget w = GetComponent<UIWidget>();
        Camera cam = UICamera.currentCamera;
        if (w == null || cam == null || UICamera.currentTouch == null || w.width <= 0 || w.height <= 0) return;
        Vector2 pos = UICamera.currentTouch.pos;
        Vector3 local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f)));
        Vector2 min = w.localMin;
        value = w.width >= w.height ? (local.x - min.x) / w.width : (local.y - min.y) / w.height;
    }
}

public class UISlider : UIProgressBar
{
}

// A check box: a click flips its value.
public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private bool mIsActive = false;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            mIsActive = value;
            EventDelegate.Execute(onChange);
        }
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }
}

// A text field: while selected it takes the typed text (Input.inputString) into value, shows it on its label,
// and keeps a caret quad after the text.
public class UIInput : MonoBehaviour
{
    public UILabel label;

    [SerializeField] protected string mValue = "";

    protected UITexture mCaret;

    private bool mSelected;

    public string value
    {
        get { return mValue; }
        set
        {
            mValue = value ?? "";
            if (label != null) label.text = mValue;
        }
    }

    protected virtual void OnSelect(bool isSelected)
    {
        if (isSelected) OnSelectEvent();
        else mSelected = false;
    }

    protected void OnSelectEvent()
    {
        mSelected = true;
    }

    protected virtual void Update()
    {
        if (mCaret == null)
        {
            GameObject go = new GameObject("Input Caret");
            go.layer = gameObject.layer;
            go.transform.parent = label != null ? label.transform : transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            mCaret = go.AddComponent<UITexture>();
            mCaret.depth = (label != null ? label.depth : 0) + 1;
        }

        if (mSelected)
        {
            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed))
            {
                string v = mValue;
                foreach (char c in typed)
                {
                    if (c == '\b')
                    {
                        if (v.Length > 0) v = v.Substring(0, v.Length - 1);
                    }
                    else if (!char.IsControl(c))
                    {
                        v += c;
                    }
                }
                value = v;
            }
        }

        mCaret.enabled = mSelected;
        mCaret.geometry.verts.Clear();
        if (!mSelected) return;

        // The caret stands after the text, on the label's middle line, in label space. Without font
        // metrics each character is taken as half the font size wide.
        int size = label != null ? label.fontSize : 16;
        float x = 0f, y = 0f;
        if (label != null)
        {
            Vector2 min = label.localMin;
            x = min.x + Mathf.Min(mValue.Length * size * 0.5f, label.width);
            y = min.y + label.height * 0.5f;
        }
        mCaret.geometry.verts.Add(new Vector3(x, y - size * 0.5f, 0f));
        mCaret.geometry.verts.Add(new Vector3(x, y + size * 0.5f, 0f));
        mCaret.geometry.verts.Add(new Vector3(x + 2f, y + size * 0.5f, 0f));
        mCaret.geometry.verts.Add(new Vector3(x + 2f, y - size * 0.5f, 0f));
    }
}
