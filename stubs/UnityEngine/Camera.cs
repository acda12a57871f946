// Stand-in for the Unity engine: cameras with orthographic projection, frustum planes, screen and quality settings (only what the game's scripts call).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] float m_NearClipPlane = 0.3f;
		[SerializeField] float m_FarClipPlane = 1000f;
		[SerializeField] int m_CullingMask = -1;
		[SerializeField] float m_Depth;

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach(Camera c in FindObjectsOfType<Camera>())
				{
					if(c.enabled && c.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects, by depth (lowest first, then creation order).</summary>
		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach(Camera c in FindObjectsOfType<Camera>())
				{
					if(c.enabled)
						list.Add(c);
				}
				return list.OrderBy(c => c.m_Depth).ToArray();
			}
		}

		// Every projection is orthographic (the only kind the game uses): the screen centre is the camera
		// position, half the screen height is orthographicSize world units, and z is the distance along forward.

		float UnitsPerPixel { get { return Screen.height == 0 ? 0f : 2f * m_OrthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			float k = UnitsPerPixel;
			return t.position
				+ t.right * ((position.x - Screen.width * 0.5f) * k)
				+ t.up * ((position.y - Screen.height * 0.5f) * k)
				+ t.forward * position.z;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 d = position - t.position;
			float k = UnitsPerPixel;
			float x = k == 0f ? 0f : Dot(d, t.right) / k;
			float y = k == 0f ? 0f : Dot(d, t.up) / k;
			return new Vector3(x + Screen.width * 0.5f, y + Screen.height * 0.5f, Dot(d, t.forward));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane)), transform.forward);
		}

		internal static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
	}

	public static class GeometryUtility
	{
		/// <summary>The planes of an orthographic camera's view box, in the order left, right, bottom, top, near, far, with normals pointing inward.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 p = t.position, right = t.right, up = t.up, forward = t.forward;
			float halfHeight = camera.orthographicSize, halfWidth = halfHeight * camera.aspect;
			return new Plane[]
			{
				new Plane(right, p - right * halfWidth),
				new Plane(-right, p + right * halfWidth),
				new Plane(up, p - up * halfHeight),
				new Plane(-up, p + up * halfHeight),
				new Plane(forward, p + forward * camera.nearClipPlane),
				new Plane(-forward, p + forward * camera.farClipPlane),
			};
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		static int refresh = 60;

		/// <summary>The game view size in pixels (1024 x 768 until SetResolution changes it).</summary>
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height, refreshRate = refresh }; }
		}

		public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

		public static void SetResolution(int width, int height, bool fullscreen) { SetResolution(width, height, fullscreen, 0); }

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
			if(preferredRefreshRate > 0)
				refresh = preferredRefreshRate;
		}
	}

	public static class QualitySettings
	{
		static int level;

		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index) { level = index; }
	}
}
