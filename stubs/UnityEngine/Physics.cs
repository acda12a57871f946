// Stand-in for the Unity engine: box colliders, raycasts, overlap tests and the collision, trigger and mouse messages (only what the game's scripts call).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] bool m_IsTrigger;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

		/// <summary>The axis-aligned box around the collider in world space.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 min, max;
				GetWorldBox(out min, out max);
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		/// <summary>The world-space axis-aligned box; a plain Collider is a point at its transform.</summary>
		internal virtual void GetWorldBox(out Vector3 min, out Vector3 max)
		{
			min = max = transform.position;
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center = Vector3.zero;
		[SerializeField] Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		/// <summary>The box of the eight transformed corners, so it follows position, rotation and scale.</summary>
		internal override void GetWorldBox(out Vector3 min, out Vector3 max)
		{
			Transform t = transform;
			min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
			max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
			for(int i = 0; i < 8; i++)
			{
				Vector3 corner = t.TransformPoint(new Vector3(
					m_Center.x + m_Size.x * ((i & 1) == 0 ? -0.5f : 0.5f),
					m_Center.y + m_Size.y * ((i & 2) == 0 ? -0.5f : 0.5f),
					m_Center.z + m_Size.z * ((i & 4) == 0 ? -0.5f : 0.5f)));
				min = new Vector3(Math.Min(min.x, corner.x), Math.Min(min.y, corner.y), Math.Min(min.z, corner.z));
				max = new Vector3(Math.Max(max.x, corner.x), Math.Max(max.y, corner.y), Math.Max(max.z, corner.z));
			}
		}
	}

	public struct RaycastHit
	{
		Collider m_Collider;
		Vector3 m_Point;
		float m_Distance;

		internal RaycastHit(Collider collider, Vector3 point, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Distance = distance;
		}

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } }
		public float distance { get { return m_Distance; } }
		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
	}

	/// <summary>What OnCollisionEnter/Exit receive: the other collider of the pair.</summary>
	public class Collision
	{
		readonly Collider other;

		internal Collision(Collider other) { this.other = other; }

		public Collider collider { get { return other; } }
		public GameObject gameObject { get { return other.gameObject; } }
		public Transform transform { get { return other.transform; } }
	}

	/// <summary>
	/// Queries test the axis-aligned world boxes of the enabled colliders on active objects. Once a frame the host
	/// calls Step, which sends the collision, trigger and mouse messages.
	/// </summary>
	public static class Physics
	{
		/// <summary>Every layer but "Ignore Raycast" (2).</summary>
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			RaycastHit hitInfo;
			return Raycast(ray, out hitInfo, maxDistance, layerMask);
		}

		/// <summary>The nearest hit wins; a collider that holds the ray's origin is not hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			Vector3 o = ray.origin, d = ray.direction;
			float length = (float)Math.Sqrt(Camera.Dot(d, d));
			if(length == 0f)
				return false;
			d = d / length;
			foreach(Collider c in ActiveColliders())
			{
				if((layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				Vector3 min, max;
				c.GetWorldBox(out min, out max);
				float distance;
				if(!IntersectRay(o, d, min, max, out distance) || distance > maxDistance || (found && distance >= hitInfo.distance))
					continue;
				hitInfo = new RaycastHit(c, o + d * distance, distance);
				found = true;
			}
			return found;
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			var result = new List<Collider>();
			foreach(Collider c in ActiveColliders())
			{
				if((DefaultRaycastLayers & (1 << c.gameObject.layer)) == 0)
					continue;
				Vector3 min, max;
				c.GetWorldBox(out min, out max);
				float dx = position.x - Mathf.Clamp(position.x, min.x, max.x);
				float dy = position.y - Mathf.Clamp(position.y, min.y, max.y);
				float dz = position.z - Mathf.Clamp(position.z, min.z, max.z);
				if(dx * dx + dy * dy + dz * dz <= radius * radius)
					result.Add(c);
			}
			return result.ToArray();
		}

		static List<Collider> ActiveColliders()
		{
			var list = new List<Collider>();
			foreach(Collider c in Object.FindObjectsOfType<Collider>())
			{
				if(c.enabled)
					list.Add(c);
			}
			return list;
		}

		static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

		/// <summary>Slab test of a ray (unit direction) against a box; flat boxes are hit on their plane.</summary>
		static bool IntersectRay(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance)
		{
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			distance = 0f;
			for(int i = 0; i < 3; i++)
			{
				float o = Axis(origin, i), d = Axis(direction, i), lo = Axis(min, i), hi = Axis(max, i);
				if(d == 0f)
				{
					if(o < lo || o > hi)
						return false;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
				if(near > far)
					return false;
			}
			distance = near;
			return near >= 0f;
		}

		// Messages ---------------------------------------------------------------------------------------------

		sealed class Contact
		{
			public Collider a, b;
			public bool trigger;
		}

		static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();
		static Collider mouseOver, mouseDown;

		/// <summary>
		/// Sends OnCollisionEnter/Exit (a Collision for the other collider) or, when either collider is a trigger,
		/// OnTriggerEnter/Exit (the other Collider) to both objects when a pair starts or stops overlapping, and
		/// OnCollisionStay/OnTriggerStay each later step while it still overlaps, then the
		/// OnMouse* messages to the collider under the mouse as seen from Camera.main.
		/// </summary>
		internal static void Step()
		{
			List<Collider> colliders = ActiveColliders();
			int n = colliders.Count;
			var mins = new Vector3[n];
			var maxs = new Vector3[n];
			for(int i = 0; i < n; i++)
				colliders[i].GetWorldBox(out mins[i], out maxs[i]);

			var now = new Dictionary<(int, int), Contact>();
			var entered = new List<Contact>();
			var stayed = new List<Contact>();
			for(int i = 0; i < n; i++)
			{
				for(int j = i + 1; j < n; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if(!Overlap(mins[i], maxs[i], mins[j], maxs[j]) || SameBody(a, b))
						continue;
					var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
					Contact contact;
					if(!contacts.TryGetValue(key, out contact))
					{
						contact = new Contact { a = a, b = b, trigger = a.isTrigger || b.isTrigger };
						entered.Add(contact);
					}
					else
						stayed.Add(contact);
					now[key] = contact;
				}
			}
			var exited = new List<Contact>();
			foreach(var pair in contacts)
			{
				if(!now.ContainsKey(pair.Key))
					exited.Add(pair.Value);
			}
			contacts = now;

			foreach(Contact c in exited)
			{
				if(c.a != null && c.b != null)
					SendPair(c, "Exit");
			}
			foreach(Contact c in entered)
				SendPair(c, "Enter");
			foreach(Contact c in stayed)
			{
				if(c.a != null && c.b != null)
					SendPair(c, "Stay");
			}

			StepMouse();
		}

		static bool Overlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
		{
			return minA.x <= maxB.x && minB.x <= maxA.x && minA.y <= maxB.y && minB.y <= maxA.y && minA.z <= maxB.z && minB.z <= maxA.z;
		}

		/// <summary>Colliders on one object or on an object and its descendants make up one body and do not touch.</summary>
		static bool SameBody(Collider a, Collider b)
		{
			return a.transform.IsChildOf(b.transform) || b.transform.IsChildOf(a.transform);
		}

		static void SendPair(Contact c, string phase)
		{
			if(c.trigger)
			{
				Deliver(c.a, "OnTrigger" + phase, c.b);
				Deliver(c.b, "OnTrigger" + phase, c.a);
			}
			else
			{
				Deliver(c.a, "OnCollision" + phase, new Collision(c.b));
				Deliver(c.b, "OnCollision" + phase, new Collision(c.a));
			}
		}

		static void Deliver(Collider to, string message, object argument)
		{
			if(to == null || !to.gameObject.activeInHierarchy)
				return;
			if(argument == null)
				to.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
			else
				to.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>OnMouseEnter/Over/Exit follow the collider under the mouse; OnMouseUp goes to the one that got OnMouseDown.</summary>
		static void StepMouse()
		{
			Camera cam = Camera.main;
			Collider over = null;
			RaycastHit hit;
			if(cam != null && Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask & DefaultRaycastLayers))
				over = hit.collider;

			if(mouseOver != over)
			{
				if(mouseOver != null)
					Deliver(mouseOver, "OnMouseExit", null);
				mouseOver = over;
				if(over != null)
					Deliver(over, "OnMouseEnter", null);
			}
			if(over != null)
			{
				if(Input.GetMouseButtonDown(0))
				{
					mouseDown = over;
					Deliver(over, "OnMouseDown", null);
				}
				Deliver(over, "OnMouseOver", null);
			}
			if(Input.GetMouseButtonUp(0) && mouseDown != null)
			{
				Collider down = mouseDown;
				mouseDown = null;
				Deliver(down, "OnMouseUp", null);
			}
		}
	}
}
