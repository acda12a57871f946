// Stand-in for the Unity engine: AnimationCurve, Keyframe and WrapMode (only what the game's scripts call).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		/// Sorted by time. A public field so that copies of serialized data carry it.
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time));
		}

		public int length { get { return keys == null ? 0 : keys.Length; } }

		/// A copy of the key; write it back with MoveKey.
		public Keyframe this[int index] { get { return keys[index]; } }

		/// Replaces key index and keeps the keys sorted; returns the key's new index.
		public int MoveKey(int index, Keyframe key)
		{
			var list = new System.Collections.Generic.List<Keyframe>(keys);
			list.RemoveAt(index);
			int i = 0;
			while (i < list.Count && list[i].time <= key.time) i++;
			list.Insert(i, key);
			keys = list.ToArray();
			return i;
		}

		/// Hermite interpolation between neighbouring keys using their tangents; held at the end values outside.
		public float Evaluate(float time)
		{
			int n = length;
			if (n == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			if (time >= keys[n - 1].time) return keys[n - 1].value;
			int i = 1;
			while (keys[i].time < time) i++;
			Keyframe k0 = keys[i - 1], k1 = keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1
	}
}
