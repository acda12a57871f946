// Stand-in for NGUI (the UI package): the event camera that turns pointer input into UI messages, and drag-and-drop items, only what the game's scripts call.
using UnityEngine;

// On a camera: each frame it finds the collider under the pointer (a ray through this camera, against its
// culling mask) and sends OnHover(bool), OnPress(bool), OnSelect(bool), OnClick(), OnDoubleClick(), OnDragStart(),
// OnDrag(Vector2) and OnDragEnd() to the objects concerned. Left mouse button only.
public class UICamera : MonoBehaviour
{
    public delegate Vector3 GetMousePositionFunc();
    public delegate void BoolDelegate(GameObject go, bool state);

    // The pointer state of the event being handled.
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject current;
        public GameObject pressed;
        public bool dragStarted;
    }

    public static BoolDelegate onPress;
    public static BoolDelegate onHover;

    // The camera and pointer of the event being handled; currentTouch is null outside event handling.
    public static Camera currentCamera;
    public static MouseOrTouch currentTouch;

    // Pointer moves (in pixels, since the press) below this are no drag; a release then clicks.
    private const float mouseDragThreshold = 4f;
    // A second click on the same object within this time (unscaled seconds) is also a double click.
    private const float doubleClickTime = 0.35f;

    // When set, the pointer position comes from here instead of Input.mousePosition.
    public GetMousePositionFunc onGetMousePosition;

    private static GameObject mHovered;
    private static GameObject mSelected;
    private static GameObject mLastClicked;
    private static float mLastClickTime;

    private readonly MouseOrTouch mMouse = new MouseOrTouch();
    private bool mHasPos;

    public static bool isOverUI
    {
        get { return mHovered != null; }
    }

    public static bool IsHighlighted(GameObject go)
    {
        return go != null && mHovered == go;
    }

    void OnDisable()
    {
        mHasPos = false;
    }

    void Update()
    {
        Camera cam = GetComponent<Camera>();
        if (cam == null) return;

        Vector3 p = onGetMousePosition != null ? onGetMousePosition() : Input.mousePosition;
        Vector2 pos = new Vector2(p.x, p.y);
        mMouse.delta = mHasPos ? pos - mMouse.pos : Vector2.zero;
        mMouse.pos = pos;
        mHasPos = true;

        currentCamera = cam;
        currentTouch = mMouse;
        try
        {
            GameObject hit = Raycast(cam, pos);
            mMouse.current = hit;

            if (hit != mHovered)
            {
                GameObject old = mHovered;
                mHovered = hit;
                if (old != null) Hover(old, false);
                if (hit != null) Hover(hit, true);
            }

            if (Input.GetMouseButtonDown(0))
            {
                mMouse.pressed = hit;
                mMouse.totalDelta = Vector2.zero;
                mMouse.dragStarted = false;
                if (hit != null)
                {
                    if (onPress != null) onPress(hit, true);
                    Notify(hit, "OnPress", true);
                }
                if (mSelected != hit)
                {
                    GameObject old = mSelected;
                    mSelected = hit;
                    if (old != null) Notify(old, "OnSelect", false);
                    if (hit != null) Notify(hit, "OnSelect", true);
                }
            }
            else if (Input.GetMouseButton(0) && mMouse.pressed != null && mMouse.delta != Vector2.zero)
            {
                mMouse.totalDelta += mMouse.delta;
                if (!mMouse.dragStarted && mMouse.totalDelta.sqrMagnitude > mouseDragThreshold * mouseDragThreshold)
                {
                    mMouse.dragStarted = true;
                    Notify(mMouse.pressed, "OnDragStart", null);
                    // The first drag message carries the whole move so far.
                    mMouse.delta = mMouse.totalDelta;
                }
                if (mMouse.dragStarted && mMouse.pressed != null)
                    Notify(mMouse.pressed, "OnDrag", mMouse.delta);
            }

            if (Input.GetMouseButtonUp(0))
            {
                GameObject pressed = mMouse.pressed;
                mMouse.pressed = null;
                if (pressed != null)
                {
                    if (onPress != null) onPress(pressed, false);
                    Notify(pressed, "OnPress", false);
                    if (mMouse.dragStarted)
                    {
                        // What lies under the pointer now (the dragged item's collider is off by then).
                        mMouse.current = Raycast(cam, pos);
                        Notify(pressed, "OnDragEnd", null);
                    }
                    else if (pressed == hit)
                    {
                        Notify(pressed, "OnClick", null);
                        if (pressed == mLastClicked && Time.unscaledTime - mLastClickTime < doubleClickTime)
                            Notify(pressed, "OnDoubleClick", null);
                        mLastClicked = pressed;
                        mLastClickTime = Time.unscaledTime;
                    }
                }
                mMouse.dragStarted = false;
            }
        }
        finally
        {
            currentTouch = null;
        }
    }

    private static GameObject Raycast(Camera cam, Vector2 pos)
    {
        RaycastHit hit;
        if (Physics.Raycast(cam.ScreenPointToRay(new Vector3(pos.x, pos.y, 0f)), out hit, Mathf.Infinity, cam.cullingMask))
            return hit.collider.gameObject;
        return null;
    }

    private static void Hover(GameObject go, bool state)
    {
        if (onHover != null) onHover(go, state);
        Notify(go, "OnHover", state);
    }

    private static void Notify(GameObject go, string message, object arg)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (arg == null) go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}

// An item dragged with the pointer: UICamera's drag messages call OnDragDropStart, OnDragDropMove per pointer
// move, then OnDragDropRelease with the object under the pointer (or null) and OnDragDropEnd. A disabled item
// does not start a drag.
public class UIDragDropItem : MonoBehaviour
{
    private Collider mCollider;
    private bool mDragging;

    protected virtual void Awake()
    {
        mCollider = GetComponent<Collider>();
    }

    // The item's own collider is off while it is dragged, so the pointer finds what lies below.
    protected virtual void OnDragDropStart()
    {
        if (mCollider != null) mCollider.enabled = false;
    }

    protected virtual void OnDragDropMove(Vector2 delta)
    {
        transform.localPosition = transform.localPosition + new Vector3(delta.x, delta.y, 0f);
    }

    // Drops the item onto the surface (its new parent); also valid without a drag before it.
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        if (mCollider != null) mCollider.enabled = true;
        if (surface != null) transform.parent = surface.transform;
    }

    protected virtual void OnDragDropEnd()
    {
    }

    void OnDragStart()
    {
        if (!enabled) return;
        mDragging = true;
        OnDragDropStart();
    }

    void OnDrag(Vector2 delta)
    {
        if (mDragging) OnDragDropMove(delta);
    }

    void OnDragEnd()
    {
        if (!mDragging) return;
        mDragging = false;
        OnDragDropRelease(UICamera.currentTouch != null ? UICamera.currentTouch.current : null);
        OnDragDropEnd();
    }
}
