// Stand-in for NGUI (the UI package): grids, scroll views and springs, only what the game's scripts call.
using System.Collections.Generic;
using UnityEngine;

public static class NGUIMath
{
    // Lets the velocity decay exponentially at the given strength over deltaTime and returns the distance
    // travelled meanwhile (velocity * (1 - e^(-strength*t)) / strength); velocity keeps what is left.
    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        if (strength <= 0f) return velocity * deltaTime;
        float keep = (float)System.Math.Exp(-strength * deltaTime);
        Vector3 travelled = velocity * ((1f - keep) / strength);
        velocity = velocity * keep;
        return travelled;
    }
}

// Lays its children out in cells, in child order.
public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();

    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool animateSmoothly = false;
    public bool hideInactive = false;

    public OnReposition onReposition;

    // Children taken out of the layout with RemoveChild (they may still sit under the grid until destroyed).
    private readonly List<Transform> mRemoved = new List<Transform>();

    void Start()
    {
        Reposition();
    }

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (mRemoved.Contains(t)) continue;
            if (hideInactive && !t.gameObject.activeSelf) continue;
            list.Add(t);
        }
        if (sorting == Sorting.Alphabetic)
            list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }

    public void AddChild(Transform trans)
    {
        if (trans == null) return;
        mRemoved.Remove(trans);
        if (trans.parent != transform) trans.parent = transform;
    }

    public bool RemoveChild(Transform t)
    {
        if (t == null || t.parent != transform || mRemoved.Contains(t)) return false;
        mRemoved.Add(t);
        return true;
    }

    public void Reposition()
    {
        mRemoved.RemoveAll(t => t == null || t.parent != transform);
        List<Transform> list = GetChildList();
        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            Vector3 pos = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
            if (animateSmoothly)
                SpringPosition.Begin(t.gameObject, pos, 15f);
            else
                t.localPosition = pos;

            if (arrangement == Arrangement.Horizontal)
            {
                if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
            }
            else
            {
                if (++y >= maxPerLine && maxPerLine > 0) { y = 0; ++x; }
            }
        }
        if (onReposition != null) onReposition();
    }
}

// Moves its panel by the pointer drags it gets through UIDragScrollView. The drag leaves a momentum
// (decaying each frame) for callers to predict a stop point; the panel itself does not coast.
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public Movement movement = Movement.Horizontal;
    public float momentumAmount = 35f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public OnDragNotification onDragFinished;

    private UIPanel mPanel;
    private Vector3 mMomentum = Vector3.zero;
    private bool mPressed;
    private bool mDragged;
    private bool mStartKept;
    private Vector3 mStartPos;
    private Vector2 mStartClip;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    public Vector3 currentMomentum
    {
        get { return mMomentum; }
        set { mMomentum = value; }
    }

    public bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; }
    }

    public bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted; }
    }

    void Awake()
    {
        KeepStart();
    }

    private void KeepStart()
    {
        if (mStartKept || panel == null) return;
        mStartKept = true;
        mStartPos = panel.transform.localPosition;
        mStartClip = panel.mClipOffset;
    }

    // Back to where the panel was at the start.
    public void ResetPosition()
    {
        KeepStart();
        if (panel == null) return;
        SpringPanel sp = panel.GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
        panel.transform.localPosition = mStartPos;
        panel.mClipOffset = mStartClip;
        mMomentum = Vector3.zero;
    }

    internal void Press(bool pressed)
    {
        if (!enabled || panel == null) return;
        if (pressed)
        {
            KeepStart();
            mPressed = true;
            mDragged = false;
            mMomentum = Vector3.zero;
            SpringPanel sp = panel.GetComponent<SpringPanel>();
            if (sp != null) sp.enabled = false;
        }
        else if (mPressed)
        {
            mPressed = false;
            if (mDragged && onDragFinished != null) onDragFinished();
        }
    }

    internal void Drag()
    {
        UICamera.MouseOrTouch touch = UICamera.currentTouch;
        Camera cam = UICamera.currentCamera;
        if (!enabled || !mPressed || panel == null || touch == null || cam == null) return;

        Transform t = panel.transform;
        Vector3 now = cam.ScreenToWorldPoint(new Vector3(touch.pos.x, touch.pos.y, 0f));
        Vector3 before = cam.ScreenToWorldPoint(new Vector3(touch.pos.x - touch.delta.x, touch.pos.y - touch.delta.y, 0f));
        Vector3 worldDelta = now - before;
        Vector3 delta = t.parent != null ? t.parent.InverseTransformPoint(now) - t.parent.InverseTransformPoint(before) : worldDelta;
        if (!canMoveHorizontally) { delta.x = 0f; worldDelta.x = 0f; }
        if (!canMoveVertically) { delta.y = 0f; worldDelta.y = 0f; }
        delta.z = 0f;
        worldDelta.z = 0f;

        mDragged = true;
        MovePanel(panel, delta);
        mMomentum = mMomentum + worldDelta * (0.01f * momentumAmount);
    }

    void LateUpdate()
    {
        NGUIMath.SpringDampen(ref mMomentum, 9f, Time.unscaledDeltaTime);
    }

    // Moves the panel and shifts its clip region back, so the region stays and the content scrolls.
    internal static void MovePanel(UIPanel panel, Vector3 localDelta)
    {
        panel.transform.localPosition = panel.transform.localPosition + localDelta;
        panel.mClipOffset = new Vector2(panel.mClipOffset.x - localDelta.x, panel.mClipOffset.y - localDelta.y);
    }
}

// Put on list entries: pointer presses and drags on the entry scroll its scroll view.
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnPress(bool pressed)
    {
        if (scrollView == null) scrollView = GetComponentInParent<UIScrollView>();
        if (scrollView != null && enabled) scrollView.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.Drag();
    }
}

public class UIWrapContent : MonoBehaviour
{
}

// Moves a panel's object to a local position over the next frames (unscaled time, so it also runs while paused).
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 pos = transform.localPosition;
        Vector3 next = SpringPosition.Step(pos, target, strength);
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) UIScrollView.MovePanel(panel, next - pos);
        else transform.localPosition = next;
        if (next == target) enabled = false;
    }
}

// Moves an object to a local position over the next frames (unscaled time).
public class SpringPosition : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null) sp = go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        transform.localPosition = Step(transform.localPosition, target, strength);
        if (transform.localPosition == target) enabled = false;
    }

    // One frame of the spring: a strength * deltaTime share of the way, snapping once close.
    internal static Vector3 Step(Vector3 pos, Vector3 target, float strength)
    {
        Vector3 next = pos + (target - pos) * Mathf.Clamp01(strength * Time.unscaledDeltaTime);
        return (target - next).sqrMagnitude < 0.0001f ? target : next;
    }
}
