/*
 * Keyframed value tracks: a curve keeps an array of keyframes, each with a start time and a
 * duration, finds the frame whose span covers a query time, and returns that frame's value or
 * blends it toward the next one through the subclass's Interpolate. ApplyKeyframes must run after
 * frames change, because lookups depend on the index and the time or duration it fills in. A curve
 * pack groups several curves with a selected index.
 */
using System;
using UnityEngine;

#region TM_KeyFrame
/// <summary>
/// One point on a track, spanning from time to nextFrameTime. index stays -1 until ApplyKeyframes
/// numbers the frames.
/// </summary>
public class TM_KeyFrame<T>
{
	public TM_KeyFrame()
	{
		index			= -1;
		value			= default(T);
		time			= 0.0f;
		duration		= 0.0f;
		isEmptySprite	= false;
	}

	#region exposed to Inspector
	public int	index;

	public T	value;

	public float nextFrameTime {
		get{ return time + duration; }
	}
	
	public float	time;

	public float	duration;

	public bool isEmptySprite;

	public float waitBefore;
	public float waitAfter;

	public bool oneShot;
	#endregion

	public void CopyFrom(TM_KeyFrame<T> other)
	{
		this.index			= other.index;
		this.value			= other.value;
		this.time			= other.time;
		this.duration		= other.duration;
		this.isEmptySprite	= other.isEmptySprite;
	}
}
#endregion


#region TM_Curve
/// <summary>
/// Subclasses supply only Interpolate. Clamp lookups hold the end frames, while Repeat lookups
/// first wrap the query into the track's span.
/// </summary>
public abstract class TM_Curve<T, KeyFrameT> where KeyFrameT : TM_KeyFrame<T>, new()
{
	public const float	LAST_FRAME_MIN_DURATION	= 1e-6f;

	#region exposed to Inspector
	public KeyFrameT[] keyframes = new KeyFrameT[0];

	[QuestStateAttribute]
	public TM_QuestStateData wealth;

	public abstract T Interpolate(KeyFrameT k1, KeyFrameT k2, float t);
	#endregion

	public float trackTimeStart {
		get{ return keyframes[ 0].time;													}
	}
	public float trackTimeEnd {
		get{ return keyframes[ keyframes.Length - 1].nextFrameTime;					}
	}
	public float trackLength {
		get{ return trackTimeEnd - trackTimeStart;									}
	}

	public void CopyFrom(TM_Curve<T, KeyFrameT> other)
	{
		this.wealth = new TM_QuestStateData(other.wealth);

		this.keyframes = new KeyFrameT[other.keyframes.Length];
		for(int i = 0; i < this.keyframes.Length; i++) {
			keyframes[i] = new KeyFrameT();
			keyframes[i].CopyFrom(other.keyframes[i]);
		}
	}

	/// <summary>
	/// With byDuration, times are summed from durations in array order: durations 1, 2, 0.5 give
	/// times 0, 1, 3. Otherwise frames are sorted by time, and each duration becomes the gap to the
	/// next frame: times 0, 1, 3 give durations 1, 2 and a closing value.
	/// </summary>
	public void ApplyKeyframes(bool byDuration, TM_WrapMode wrapMode)
	{
		if(byDuration) {
			// also calc times
			float time = 0.0f;
			for(int i = 0; i < keyframes.Length; i++) {
				keyframes[ i].index		= i;
				keyframes[ i].time		= time;
				time					+= keyframes[ i].duration;
			}
		} else {
			Array.Sort(keyframes, CompareKeyframes);

			for(int i = 0; i < keyframes.Length; i++) {
				keyframes[ i].index	= i;
				if(i == keyframes.Length - 1) {
					// Under Repeat the last frame gets a tiny positive duration, so trackTimeEnd
					// lies past its time and the last-to-first blend does not divide by zero.
					keyframes[ i].duration	= (wrapMode == TM_WrapMode.Repeat	)? LAST_FRAME_MIN_DURATION : 0.0f;
				} else {
					keyframes[ i].duration	= keyframes[ i+1].time - keyframes[ i].time;
				}
			}
		}
	}

	public int CompareKeyframes(KeyFrameT k1, KeyFrameT k2)
	{
		if(k1.time < k2.time) {
			return -1;
		}
		if(k1.time > k2.time) {
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// An empty curve gives null and a single frame answers every time, so the helpers below always
	/// see two or more frames.
	/// </summary>
	public KeyFrameT GetKeyFrameAtTime(float trackTime, TM_WrapMode wrapMode)
	{
		if(keyframes.Length == 0) {
			return null;
		}
		if(keyframes.Length == 1) {
			return keyframes[0];
		}

		if(wrapMode == TM_WrapMode.Clamp) {
			return GetKeyFrame_Clamp(trackTime);
		} else {
			return GetKeyFrame_Repeat(trackTime);
		}
	}

	KeyFrameT GetKeyFrame_Clamp(float trackTime)
	{
		if(trackTime < trackTimeStart) {
			return keyframes[ 0];
		}
		// Example: times 0, 1, 3 with durations 1, 2, 0 and trackTime 2 return the frame at 1,
		// whose span ends at 3. Times past the end fall through to the last frame.
		foreach(KeyFrameT k in keyframes) {
			if(trackTime < k.nextFrameTime) {
				return k;
			}
		}
		return keyframes[ keyframes.Length - 1];
	}

	KeyFrameT GetKeyFrame_Repeat(float trackTime)
	{
		trackTime = MathUtils.Wrap(trackTime, trackTimeStart, trackTimeEnd);
		foreach(KeyFrameT k in keyframes) {
			if(trackTime < k.nextFrameTime) {
				return k;
			}
		}
		return keyframes[ keyframes.Length - 1];
	}

	public T GetValueAtTime(float trackTime, bool interpolateKeyframes, TM_WrapMode wrapMode)
	{
		if(keyframes.Length == 0) {
			return default(T);
		}
		if(keyframes.Length == 1) {
			return keyframes[0].value;
		}

		if(interpolateKeyframes) {
			if(wrapMode == TM_WrapMode.Clamp) {
				return GetValue_LinearClamp(trackTime);
			} else {
				return GetValue_LinearRepeat(trackTime);
			}
		} else {
			if(wrapMode == TM_WrapMode.Clamp) {
				return GetValue_PointClamp(trackTime);
			} else {
				return GetValue_PointRepeat(trackTime);
			}
		}
	}

	T GetValue_PointClamp(float trackTime)
	{
		if(trackTime < trackTimeStart) {
			return keyframes[ 0].value;
		}
		foreach(KeyFrameT k in keyframes) {
			if(trackTime < k.nextFrameTime) {
				return k.value;
			}
		}
		return keyframes[ keyframes.Length - 1].value;
	}

	T GetValue_PointRepeat(float trackTime)
	{
		trackTime = MathUtils.Wrap(trackTime, trackTimeStart, trackTimeEnd);
		foreach(KeyFrameT k in keyframes) {
			if(trackTime < k.nextFrameTime) {
				return k.value;
			}
		}
		return keyframes[ keyframes.Length - 1].value;
	}

	T GetValue_LinearClamp(float trackTime)
	{
		if(trackTime < trackTimeStart) {
			return keyframes[ 0].value;
		}
		KeyFrameT k = keyframes[ 0];
		foreach(KeyFrameT k2 in keyframes) {
			k = k2;
			if(trackTime < k.nextFrameTime) {
				break;
			}
		}
		if(k.index == keyframes.Length - 1) {
			return k.value;
		}

		// Needs index to match the array position, as ApplyKeyframes sets it. Example: a frame at
		// 1 with duration 2 and trackTime 2 give t = 0.5 toward the frame at 3.
		float t = (trackTime - k.time)/k.duration;
		return Interpolate(k, keyframes[ k.index+1], t);
	}

	T GetValue_LinearRepeat(float trackTime)
	{
		trackTime = MathUtils.Wrap(trackTime, trackTimeStart, trackTimeEnd);
		KeyFrameT k = keyframes[ 0];
		int i = 0;
		// The loop stops before the last frame. If no earlier frame covers the time, i ends on the
		// last index and that frame blends toward the first, closing the loop.
		for(i = 0; i < keyframes.Length - 1; i++) {
			k = keyframes[ i];
			if(trackTime < k.nextFrameTime) {
				break;
			}
		}
		k = keyframes[ i];

		float t = (trackTime - k.time)/k.duration;

		if(i == keyframes.Length - 1) {
			return Interpolate(k, keyframes[ 0], t);
		} else {
			return Interpolate(k, keyframes[ i+1], t);
		}
	}
}
#endregion


#region TM_CurvePack
/// <summary>
/// Holds alternative curves plus the index of the selected one. CopyFrom builds fresh curves and
/// copies each one's frames into them.
/// </summary>
[Serializable]
public class TM_CurvePack<T, KeyFrameT, CurveT>
	where KeyFrameT : TM_KeyFrame<T>, new()
	where CurveT	: TM_Curve<T, KeyFrameT>, new()
{
	#region exposed to Inspector
	public CurveT[] curves;

	public int currentCurveIndex;
	#endregion

	public void CopyFrom(TM_CurvePack<T, KeyFrameT, CurveT> other)
	{
		this.currentCurveIndex = other.currentCurveIndex;

		this.curves = new CurveT[other.curves.Length];
		for(int i = 0; i < this.curves.Length; i++) {
			curves[i] = new CurveT();
			curves[i].CopyFrom(other.curves[i]);
		}
	}
}

/// <summary>
/// These subclasses give Unity's serializer and Inspector concrete, non-generic types to store.
/// </summary>
[Serializable]
public class TM_CurvePack_Vector2	: TM_CurvePack<Vector2, TM_KeyFrame_Vector2, TM_Curve_Vector2 >	{ }

[Serializable]
public class TM_CurvePack_Float		: TM_CurvePack<float, TM_KeyFrame_Float, TM_Curve_Float >	{ }

[Serializable]
public class TM_CurvePack_Sprite	: TM_CurvePack<TK2D_SpriteSelector, TM_KeyFrame_Sprite, TM_Curve_Sprite >	{ }
#endregion
