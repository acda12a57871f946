// Stand-in for the Unity engine: Quaternion (only what the game's scripts and the Transform stand-in call).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		/// Degrees, each in 0..360. The rotation applies z, then x, then y (q = Ry * Rx * Rz).
		public Vector3 eulerAngles
		{
			get
			{
				double xx = x * (double)x, yy = y * (double)y, zz = z * (double)z;
				double xy = x * (double)y, xz = x * (double)z, yz = y * (double)z;
				double wx = w * (double)x, wy = w * (double)y, wz = w * (double)z;
				double n = xx + yy + zz + w * (double)w;
				double s = n > 0 ? 2.0 / n : 0.0;
				double m12 = s * (yz - wx);
				double ax, ay, az;
				if (m12 < -0.999999 || m12 > 0.999999)
				{
					// Gimbal lock: x is +-90 degrees, z is folded into y.
					ax = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
					ay = Math.Atan2(-s * (xz - wy), 1 - s * (yy + zz));
					az = 0;
				}
				else
				{
					ax = Math.Asin(-m12);
					ay = Math.Atan2(s * (xz + wy), 1 - s * (xx + yy));
					az = Math.Atan2(s * (xy + wz), 1 - s * (xx + zz));
				}
				return new Vector3(Deg360(ax), Deg360(ay), Deg360(az));
			}
			set { this = Euler(value); }
		}

		private static float Deg360(double rad)
		{
			float d = (float)(rad * (180.0 / Math.PI) % 360.0);
			if (d < 0f) d += 360f;
			if (d >= 360f) d -= 360f;
			return d + 0f; // no -0
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * (Math.PI / 360.0), hy = y * (Math.PI / 360.0), hz = z * (Math.PI / 360.0);
			var qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
			var qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
			var qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
			return qy * qx * qz;
		}

		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n <= 0f) return identity;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		/// Rotation b followed by rotation a.
		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			// t = 2 (q.xyz x v); v' = v + w t + q.xyz x t
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}
	}
}
