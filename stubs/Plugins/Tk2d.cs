// Stand-in for 2D Toolkit (tk2d, the sprite package): sprites, tiled sprites, text meshes and sprite collections, only what the game's scripts call.
using UnityEngine;

// One sprite of a collection. boundsData[0] is the centre and boundsData[1] the size of the sprite in local units.
[System.Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
    public Material material;
    public Vector3[] boundsData = { Vector3.zero, Vector3.zero };
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    // Index of the sprite with that name, -1 when there is none.
    public int GetSpriteIdByName(string name)
    {
        for (int i = 0; i < spriteDefinitions.Length; ++i)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name)
                return i;
        return -1;
    }
}

// A sprite from a collection, drawn by the Renderer on its object; Build() writes its quad into the MeshFilter's mesh.
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor
    {
        LowerLeft,
        LowerCenter,
        LowerRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        UpperLeft,
        UpperCenter,
        UpperRight,
    }

    [SerializeField] protected tk2dSpriteCollectionData collection;
    [SerializeField] protected int _spriteId = 0;
    [SerializeField] protected Color _color = Color.white;
    [SerializeField] protected Vector3 _scale = Vector3.one;

    [System.NonSerialized] private Mesh mMesh;

    public tk2dSpriteCollectionData Collection
    {
        get { return collection; }
        set { collection = value; }
    }

    public int spriteId
    {
        get { return _spriteId; }
        set
        {
            _spriteId = value;
            Build();
        }
    }

    public tk2dSpriteDefinition CurrentSprite
    {
        get
        {
            if (collection == null || _spriteId < 0 || _spriteId >= collection.spriteDefinitions.Length) return null;
            return collection.spriteDefinitions[_spriteId];
        }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set
        {
            _scale = value;
            Build();
        }
    }

    // The draw order, kept on the Renderer.
    public int SortingOrder
    {
        get
        {
            Renderer r = GetComponent<Renderer>();
            return r != null ? r.sortingOrder : 0;
        }
        set
        {
            Renderer r = GetComponent<Renderer>();
            if (r != null) r.sortingOrder = value;
        }
    }

    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
    {
        collection = newCollection;
        spriteId = newSpriteId;
    }

    // False (and no change) when the collection has no sprite of that name.
    public bool SetSprite(string spriteName)
    {
        int id = collection != null ? collection.GetSpriteIdByName(spriteName) : -1;
        if (id < 0) return false;
        spriteId = id;
        return true;
    }

    // Sprite sizes are in pixels here, so a scale of magnitude one is pixel perfect.
    public void MakePixelPerfect()
    {
        scale = new Vector3(_scale.x < 0f ? -1f : 1f, _scale.y < 0f ? -1f : 1f, _scale.z < 0f ? -1f : 1f);
    }

    // The sprite's bounds in local space.
    public Bounds GetBounds()
    {
        Vector3 center, size;
        GetLocalRect(out center, out size);
        return new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
    }

    // Writes the sprite's quad into a mesh of its own on the MeshFilter.
    public void Build()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf == null) return;
        if (mMesh == null) mMesh = new Mesh();
        mf.mesh = mMesh;
        Bounds b = GetBounds();
        Vector3 lo = b.center - b.extents, hi = b.center + b.extents;
        mMesh.vertices = new Vector3[]
        {
            new Vector3(lo.x, lo.y, 0f),
            new Vector3(lo.x, hi.y, 0f),
            new Vector3(hi.x, hi.y, 0f),
            new Vector3(hi.x, lo.y, 0f),
        };
    }

    protected virtual void GetLocalRect(out Vector3 center, out Vector3 size)
    {
        tk2dSpriteDefinition def = CurrentSprite;
        Vector3 c = def != null ? def.boundsData[0] : Vector3.zero;
        Vector3 s = def != null ? def.boundsData[1] : Vector3.zero;
        center = new Vector3(c.x * _scale.x, c.y * _scale.y, c.z * _scale.z);
        size = new Vector3(s.x * _scale.x, s.y * _scale.y, s.z * _scale.z);
    }

    void Awake()
    {
        Build();
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

// A sprite repeated over a dimensions-sized area (in pixels), placed on its transform by its anchor.
public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] private Anchor _anchor = Anchor.LowerLeft;
    [SerializeField] private Vector2 _dimensions = new Vector2(50f, 50f);

    public Anchor anchor
    {
        get { return _anchor; }
        set
        {
            _anchor = value;
            Build();
        }
    }

    public Vector2 dimensions
    {
        get { return _dimensions; }
        set
        {
            _dimensions = value;
            Build();
        }
    }

    protected override void GetLocalRect(out Vector3 center, out Vector3 size)
    {
        int a = (int)_anchor;
        float w = _dimensions.x * _scale.x, h = _dimensions.y * _scale.y;
        center = new Vector3((0.5f - (a % 3) * 0.5f) * w, (0.5f - (a / 3) * 0.5f) * h, 0f);
        size = new Vector3(w, h, 0f);
    }
}

// Text drawn from a font; the text and colour are kept as set.
public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField] private string _text = "";
    [SerializeField] private Color _color = Color.white;

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    // Nothing is drawn here, so there is no glyph mesh to rebuild.
    public void Init(bool forceBuild)
    {
    }
}
