// Stand-in for the Unity engine: Rect, Bounds, Plane and Ray (only what the game's scripts and the other stand-ins call).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public void Set(float x, float y, float width, float height)
		{
			this.x = x; this.y = y; this.width = width; this.height = height;
		}

		public float xMin { get { return Math.Min(x, x + width); } }
		public float xMax { get { return Math.Max(x, x + width); } }
		public float yMin { get { return Math.Min(y, y + height); } }
		public float yMax { get { return Math.Max(y, y + height); } }
	}

	/// Axis-aligned box.
	[Serializable]
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

		/// Half the size.
		public Vector3 extents { get { return size * 0.5f; } }
	}

	public struct Plane
	{
		private Vector3 _normal;
		private float _distance;

		/// The plane through inPoint, facing inNormal (normalized).
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			_normal = inNormal.normalized;
			_distance = -(_normal.x * inPoint.x + _normal.y * inPoint.y + _normal.z * inPoint.z);
		}

		public Vector3 normal { get { return _normal; } }

		/// Signed: positive on the side the normal points to.
		public float GetDistanceToPoint(Vector3 point)
		{
			return _normal.x * point.x + _normal.y * point.y + _normal.z * point.z + _distance;
		}
	}

	public struct Ray
	{
		private Vector3 _origin;
		private Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			_origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin { get { return _origin; } }
		/// Always of unit length.
		public Vector3 direction { get { return _direction; } }
	}
}
