// Stand-in for NGUI (the UI package): widgets, labels, sprites and textures, only what the game's scripts call.
// A clamped label lays out its text with a fixed glyph size from fontSize (see processedText); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

// A widget: a rectangle of width x height widget units placed on its transform at its pivot.
public class UIWidget : MonoBehaviour
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
    }

    // One side's anchor offset, kept as data.
    [System.Serializable]
    public class AnchorPoint
    {
        public int absolute;
    }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth = 0;

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint();

    // The drawn quad in local space, filled by whoever draws this widget (UIInput for its caret).
    [System.NonSerialized] public UIGeometry geometry = new UIGeometry();

    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    // Changing the pivot leaves the rectangle where it is and moves the transform onto the new pivot point.
    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot == value) return;
            Vector2 before = GetPivotOffset(mPivot);
            Vector2 after = GetPivotOffset(value);
            mPivot = value;
            transform.position = transform.TransformPoint(new Vector3((after.x - before.x) * mWidth, (after.y - before.y) * mHeight, 0f));
        }
    }

    // Where the pivot sits in the rectangle: (0,0) bottom-left, (1,1) top-right.
    internal static Vector2 GetPivotOffset(Pivot p)
    {
        int i = (int)p;
        return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
    }

    // Bottom-left corner of the rectangle in local space.
    internal Vector2 localMin
    {
        get
        {
            Vector2 po = GetPivotOffset(mPivot);
            return new Vector2(-po.x * mWidth, -po.y * mHeight);
        }
    }

    // Bounds of the rectangle in local space (relativeParent null) or in relativeParent's space.
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector2 min = localMin;
        Vector3[] corners =
        {
            new Vector3(min.x, min.y, 0f),
            new Vector3(min.x, min.y + mHeight, 0f),
            new Vector3(min.x + mWidth, min.y + mHeight, 0f),
            new Vector3(min.x + mWidth, min.y, 0f),
        };
        if (relativeParent != null)
            for (int i = 0; i < 4; ++i)
                corners[i] = relativeParent.InverseTransformPoint(transform.TransformPoint(corners[i]));
        Vector3 lo = corners[0], hi = corners[0];
        for (int i = 1; i < 4; ++i)
        {
            lo = new Vector3(Mathf.Min(lo.x, corners[i].x), Mathf.Min(lo.y, corners[i].y), Mathf.Min(lo.z, corners[i].z));
            hi = new Vector3(Mathf.Max(hi.x, corners[i].x), Mathf.Max(hi.y, corners[i].y), Mathf.Max(hi.z, corners[i].z));
        }
        return new Bounds((lo + hi) * 0.5f, hi - lo);
    }
}

// Vertices of a widget's drawn quad.
public class UIGeometry
{
    public List<Vector3> verts = new List<Vector3>();

    public bool hasVertices
    {
        get { return verts.Count > 0; }
    }
}

public class UILabel : UIWidget
{
    public enum Effect
    {
        None,
        Shadow,
        Outline,
    }

    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight,
    }

    public enum Crispness
    {
        Never,
        OnDesktop,
        Always,
    }

    [SerializeField] private string mText = "";
    [SerializeField] private UIFont mFont;
    [SerializeField] private Font mTrueTypeFont;
    [SerializeField] private int mFontSize = 16;
    [SerializeField] private int mSpacingX;
    [SerializeField] private int mSpacingY;
    [SerializeField] private Crispness mKeepCrisp = Crispness.OnDesktop;
    [SerializeField] private Effect mEffectStyle = Effect.None;
    [SerializeField] private Color mEffectColor = Color.black;
    [SerializeField] private Vector2 mEffectDistance = Vector2.one;
    [SerializeField] private Overflow mOverflow = Overflow.ShrinkContent;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    // The text as laid out. With a positive size and ClampContent, words wrap into lines of glyphs
    // fontSize/2 wide (the wrapping space becomes a newline, a longer word is broken) and only the
    // lines fontSize high that fit in the height are kept; otherwise the whole text.
    public string processedText
    {
        get
        {
            int glyph = mFontSize / 2;
            if (mOverflow != Overflow.ClampContent || mWidth <= 0 || mHeight <= 0 || glyph <= 0) return mText;
            int perLine = System.Math.Max(1, mWidth / glyph), lines = mHeight / mFontSize;
            var sb = new System.Text.StringBuilder();
            int line = 0, start = 0, lastSpace = -1;
            foreach (char c in mText)
            {
                bool full = c != '\n' && sb.Length - start == perLine;
                if (c == '\n' || (full && c == ' '))
                {
                    if (++line >= lines) break;
                    sb.Append('\n');
                    start = sb.Length;
                    lastSpace = -1;
                    continue;
                }
                if (full)
                {
                    if (++line >= lines)
                    {
                        if (lastSpace >= 0) sb.Length = lastSpace;
                        break;
                    }
                    if (lastSpace >= 0) sb[lastSpace] = '\n';
                    else sb.Append('\n');
                    start = lastSpace >= 0 ? lastSpace + 1 : sb.Length;
                    lastSpace = -1;
                }
                if (c == ' ') lastSpace = sb.Length;
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public UIFont bitmapFont
    {
        get { return mFont; }
        set { mFont = value; }
    }

    public Font trueTypeFont
    {
        get { return mTrueTypeFont; }
        set { mTrueTypeFont = value; }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; }
    }

    public int spacingX
    {
        get { return mSpacingX; }
        set { mSpacingX = value; }
    }

    public int spacingY
    {
        get { return mSpacingY; }
        set { mSpacingY = value; }
    }

    public Crispness keepCrispWhenShrunk
    {
        get { return mKeepCrisp; }
        set { mKeepCrisp = value; }
    }

    public Effect effectStyle
    {
        get { return mEffectStyle; }
        set { mEffectStyle = value; }
    }

    public Color effectColor
    {
        get { return mEffectColor; }
        set { mEffectColor = value; }
    }

    public Vector2 effectDistance
    {
        get { return mEffectDistance; }
        set { mEffectDistance = value; }
    }

    public Overflow overflowMethod
    {
        get { return mOverflow; }
        set { mOverflow = value; }
    }
}

public class UISprite : UIWidget
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName = "";
    [SerializeField] private float mFillAmount = 1f;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

public class UITexture : UIWidget
{
}
