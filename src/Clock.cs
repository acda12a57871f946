using System;
using UnityEngine;

/// <summary>
/// The in-game time of day, shown by the watch and used to tint the sky. Each phase of the scene's
/// TM_Timer spans a part of the day, set in phaseTimes in the timer's phase order, and the time
/// moves through that part as the phase runs.
/// </summary>
public class Clock : MonoBehaviour
{
	/// <summary>
	/// A span of the day, in seconds from midnight.
	/// </summary>
	[Serializable]
	public class TimeInterval
	{
		public float begin;
		public float end;

		public TimeInterval()
		{
		}

		public TimeInterval(float begin, float end)
		{
			this.begin = begin;
			this.end = end;
		}

		public bool Contain(float time)
		{
			return time >= begin && time <= end;
		}

		public bool OnLeft(float time)
		{
			return time < begin;
		}

		public bool OnRight(float time)
		{
			return time > end;
		}

		/// <summary>
		/// Where time lies in the span, from 0 at begin to 1 at end, clamped.
		/// </summary>
		public float GetPart(float time)
		{
			if (end == begin)
				return time < begin ? 0f : 1f;
			return Mathf.Clamp01((time - begin) / (end - begin));
		}
	}

	/// <summary>
	/// A time of day: whole hours and the minutes past them, with fractions of a minute.
	/// </summary>
	public class TimeData
	{
		public float hours;
		public float minutes;

		public float GetSeconds()
		{
			return hours * 3600f + minutes * 60f;
		}
	}

	public TimeInterval[] phaseTimes = new TimeInterval[0];

	private static Clock _instance;

	/// <summary>
	/// The scene's clock. It is looked up on first use, so it is there for Awake of the other
	/// components too.
	/// </summary>
	public static Clock instance
	{
		get
		{
			if (_instance == null)
				_instance = FindObjectOfType<Clock>();
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// The time in the current phase's span at the phase's progress. It is midnight when the scene
	/// has no timer or the phase has no span.
	/// </summary>
	public TimeData GetCurrentTime()
	{
		float seconds = 0f;
		TM_Timer timer = TM_Timer.self;
		if (timer != null && timer.gameplayInterval >= 0 && timer.gameplayInterval < phaseTimes.Length)
		{
			TimeInterval span = phaseTimes[timer.gameplayInterval];
			float duration = timer.timeIntervals[timer.gameplayInterval].duration;
			float part = duration > 0f ? Mathf.Clamp01(timer.intervalTime / duration) : 0f;
			seconds = span.begin + (span.end - span.begin) * part;
		}
		TimeData data = new TimeData();
		data.hours = (float)Math.Floor(seconds / 3600f);
		data.minutes = (seconds - data.hours * 3600f) / 60f;
		return data;
	}
}
