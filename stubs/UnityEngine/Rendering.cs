// Stand-in for the Unity engine: renderers, materials, shaders, meshes, textures, particle systems and immediate-mode GUI; nothing is drawn (only what the game's scripts call).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		Shader() { }

		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		public int maximumLOD { get; set; } = int.MaxValue;

		/// <summary>A shader of that name (every name exists here).</summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Font : Object { }

	public class Texture : Object
	{
		protected Texture() { }

		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>A shader with property values; every value set reads back, and a colour never set reads white.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return Get(offsets, "_MainTex", Vector2.zero); } set { offsets["_MainTex"] = value; } }
		public Vector2 mainTextureScale { get { return Get(scales, "_MainTex", Vector2.one); } set { scales["_MainTex"] = value; } }

		public void SetFloat(string name, float value) { floats[name] = value; }
		public float GetFloat(string name) { return Get(floats, name, 0f); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { return Get(colors, name, Color.white); }
		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public Texture GetTexture(string name) { return Get(textures, name, null); }

		static T Get<T>(Dictionary<string, T> values, string name, T fallback)
		{
			T value;
			return values.TryGetValue(name, out value) ? value : fallback;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		[SerializeField] int m_SortingOrder;
		[SerializeField] string m_SortingLayerName = "Default";

		/// <summary>The materials this renderer made for itself (see material).</summary>
		readonly List<Material> instances = new List<Material>();

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length == 0 ? null : m_Materials[0]; }
			set
			{
				if(m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		/// <summary>This renderer's own copy of the shared material, made on first use; setting it sets the shared material.</summary>
		public Material material
		{
			get
			{
				if(m_Materials.Length == 0)
					m_Materials = new Material[1];
				return Instance(0);
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				var result = new Material[m_Materials.Length];
				for(int i = 0; i < result.Length; i++)
					result[i] = Instance(i);
				return result;
			}
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		Material Instance(int index)
		{
			Material m = m_Materials[index];
			if(m != null && instances.Contains(m))
				return m;
			Material copy = m == null ? new Material((Shader)null) : new Material(m) { name = m.name + " (Instance)" };
			instances.Add(copy);
			m_Materials[index] = copy;
			return copy;
		}
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class Mesh : Object
	{
		Vector3[] points = new Vector3[0];

		/// <summary>Setting the vertices recomputes the bounds.</summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])points.Clone(); }
			set
			{
				points = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				if(points.Length == 0)
				{
					bounds = new Bounds(Vector3.zero, Vector3.zero);
					return;
				}
				Vector3 min = points[0], max = points[0];
				foreach(Vector3 p in points)
				{
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				bounds = new Bounds((min + max) * 0.5f, max - min);
			}
		}

		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>The mesh, made empty when there is none.</summary>
		public Mesh mesh
		{
			get
			{
				if(m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	/// <summary>No particles are simulated: the system keeps its play state and clock (scaled time while playing).</summary>
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		bool playing, paused;

		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing && !paused; } }
		public float time { get; set; }

		/// <summary>withChildren also applies the call to the particle systems below this one.</summary>
		public void Play(bool withChildren = true)
		{
			foreach(ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = true;
				ps.paused = false;
			}
		}

		public void Stop(bool withChildren = true)
		{
			foreach(ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = ps.paused = false;
				ps.time = 0f;
			}
		}

		public void Pause(bool withChildren = true)
		{
			foreach(ParticleSystem ps in Systems(withChildren))
			{
				if(ps.playing)
				{
					ps.playing = false;
					ps.paused = true;
				}
			}
		}

		/// <summary>Removes the live particles; none are simulated, so the play state is left as it is.</summary>
		public void Clear(bool withChildren = true) { }

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		void Update()
		{
			if(playing)
				time += Time.deltaTime;
		}
	}

	public static class GUI
	{
		public static Color contentColor { get; set; } = Color.white;
	}

	/// <summary>Immediate-mode layout that draws nothing; no button is ever pressed.</summary>
	public static class GUILayout
	{
		public static void Label(string text) { }
		public static bool Button(string text) { return false; }
	}
}
