// Stand-in for NGUI (the UI package): panels, the UI root, atlases, fonts and draw calls, only what the game's scripts call.
using UnityEngine;

// A panel: alpha and draw order for the widgets under it, and an optional clip region.
public class UIPanel : MonoBehaviour
{
    public bool showInPanelTool = true;

    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mSortingOrder = 0;

    // Clip region in local space; with no size the panel sees the whole screen.
    public Rect clipRect = new Rect();

    // Shifted against the panel's moves by scrolling, so the clip region stays put on screen.
    [SerializeField] internal Vector2 mClipOffset = Vector2.zero;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public int sortingOrder
    {
        get { return mSortingOrder; }
        set { mSortingOrder = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    public GameObject cachedGameObject
    {
        get { return gameObject; }
    }

    // Corners in world space: bottom-left, top-left, top-right, bottom-right.
    public Vector3[] worldCorners
    {
        get
        {
            if (clipRect.width != 0f && clipRect.height != 0f)
            {
                float x0 = clipRect.xMin + mClipOffset.x, x1 = clipRect.xMax + mClipOffset.x;
                float y0 = clipRect.yMin + mClipOffset.y, y1 = clipRect.yMax + mClipOffset.y;
                return new Vector3[]
                {
                    transform.TransformPoint(new Vector3(x0, y0, 0f)),
                    transform.TransformPoint(new Vector3(x0, y1, 0f)),
                    transform.TransformPoint(new Vector3(x1, y1, 0f)),
                    transform.TransformPoint(new Vector3(x1, y0, 0f)),
                };
            }

            // The screen as seen by the first camera that draws this panel's layer, at the panel's depth.
            Vector3 p = transform.position;
            Camera cam = null;
            foreach (Camera c in Camera.allCameras)
            {
                if ((c.cullingMask & (1 << gameObject.layer)) != 0)
                {
                    cam = c;
                    break;
                }
            }
            if (cam == null)
                return new Vector3[] { p, p, p, p };
            Vector3 bl = cam.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
            Vector3 tr = cam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0f));
            return new Vector3[]
            {
                new Vector3(bl.x, bl.y, p.z),
                new Vector3(bl.x, tr.y, p.z),
                new Vector3(tr.x, tr.y, p.z),
                new Vector3(tr.x, bl.y, p.z),
            };
        }
    }
}

// The top of a UI hierarchy; its transform's scale is the world size of one widget unit.
public class UIRoot : MonoBehaviour
{
}

public class UIAtlas : MonoBehaviour
{
}

public class UIFont : MonoBehaviour
{
}

public class UIDrawCall : MonoBehaviour
{
    // Nothing is drawn here, so there are no draw calls to free.
    public static void ReleaseAll()
    {
    }
}

// Applies its alpha (usually animated) to the widget or panel on its object.
public class AnimatedAlpha : MonoBehaviour
{
    [Range(0f, 1f)] public float alpha = 1f;

    void OnEnable()
    {
        LateUpdate();
    }

    void LateUpdate()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.alpha = alpha;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.alpha = alpha;
    }
}
