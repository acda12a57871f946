using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named timers, one per (owner, id), each on a clock the caller gives. A timer measures the time
/// passed as the clock's time now minus its time at the start. The timers are ticked once a frame
/// by a hidden object that Init creates (Run creates it too if it is missing).
/// A timer whose owner has been destroyed is dropped without any callback; a null owner makes a
/// timer that only Stop(null, id) or StopAll ends early.
/// </summary>
public static class Waiter
{
	public delegate float OnGetTimeDelegate();
	public delegate float OnGetDeltaTimeDelegate();

	public class TimeInfo
	{
		/// <summary>
		/// Seconds of the timer's clock since the timer started.
		/// </summary>
		public float timePassed;
	}

	private class Timer
	{
		public GameObject owner;
		public string id;
		public float duration;
		public float startTime;
		public OnGetTimeDelegate onGetTime;
		public Action<TimeInfo> onUpdate;
		public Func<TimeInfo, bool> keepRunning;
		public Action onComplete;
		public Action onStop;
		public bool active = true;
		public readonly TimeInfo info = new TimeInfo();

		/// <summary>
		/// False once the owner has been destroyed; an owner-less timer always counts as alive.
		/// </summary>
		public bool IsAlive
		{
			get { return ReferenceEquals(owner, null) || owner != null; }
		}
	}

	/// <summary>
	/// Runs Tick every frame. Its object survives scene loads.
	/// </summary>
	private sealed class Driver : MonoBehaviour
	{
		private void Update()
		{
			Tick();
		}
	}

	private static readonly List<Timer> _timers = new List<Timer>();
	private static Driver _driver;

	public static void Init()
	{
		if (_driver != null)
			return;
		GameObject go = new GameObject("Waiter");
		go.hideFlags = HideFlags.HideAndDontSave;
		UnityEngine.Object.DontDestroyOnLoad(go);
		_driver = go.AddComponent<Driver>();
	}

	/// <summary>
	/// Drops every timer without callbacks and removes the driver.
	/// </summary>
	public static void Cleanup()
	{
		foreach (Timer timer in _timers)
			timer.active = false;
		_timers.Clear();
		if (_driver != null)
			UnityEngine.Object.Destroy(_driver.gameObject);
		_driver = null;
	}

	/// <summary>
	/// Calls onComplete once, when duration seconds of the clock have passed, and onUpdate every
	/// frame before that check. onStop is called instead when the timer is stopped by Stop or
	/// StopAll. A timer with the same owner and id is replaced without callbacks.
	/// </summary>
	public static void Run(GameObject owner, string id, float duration, OnGetTimeDelegate onGetTime, OnGetDeltaTimeDelegate onGetDeltaTime,
		Action<TimeInfo> onUpdate = null, Action onComplete = null, Action onStop = null)
	{
		Timer timer = Add(owner, id, duration, onGetTime);
		timer.onUpdate = onUpdate;
		timer.onComplete = onComplete;
		timer.onStop = onStop;
	}

	/// <summary>
	/// Calls onUpdate every frame with the time passed, the last time when duration has passed.
	/// </summary>
	public static void RunWithInfo(GameObject owner, string id, float duration, OnGetTimeDelegate onGetTime, OnGetDeltaTimeDelegate onGetDeltaTime,
		Action<TimeInfo> onUpdate)
	{
		Run(owner, id, duration, onGetTime, onGetDeltaTime, onUpdate);
	}

	/// <summary>
	/// Calls keepRunning every frame and onComplete once it returns false. The timer ends only
	/// then: duration does not end it, so a duration of 0 still runs the condition to its end.
	/// </summary>
	public static void RunWithCondition(GameObject owner, string id, float duration, OnGetTimeDelegate onGetTime, OnGetDeltaTimeDelegate onGetDeltaTime,
		Func<TimeInfo, bool> keepRunning, Action onComplete)
	{
		Timer timer = Add(owner, id, duration, onGetTime);
		timer.keepRunning = keepRunning;
		timer.onComplete = onComplete;
	}

	/// <summary>
	/// Ends the timer and calls its onStop, unless its owner has been destroyed.
	/// </summary>
	public static void Stop(GameObject owner, string id)
	{
		Timer timer = Find(owner, id);
		if (timer == null)
			return;
		Remove(timer);
		if (timer.IsAlive && timer.onStop != null)
			timer.onStop();
	}

	/// <summary>
	/// Calls the timer's onComplete now. The timer keeps running; callers stop it next.
	/// </summary>
	public static void ExecuteOnEnd(GameObject owner, string id)
	{
		Timer timer = Find(owner, id);
		if (timer != null && timer.IsAlive && timer.onComplete != null)
			timer.onComplete();
	}

	/// <summary>
	/// Ends every timer, owner-less ones included, and calls their onStop. Timers started from
	/// those callbacks keep running.
	/// </summary>
	public static void StopAll()
	{
		Timer[] stopped = _timers.ToArray();
		foreach (Timer timer in stopped)
			timer.active = false;
		_timers.Clear();
		foreach (Timer timer in stopped)
		{
			if (timer.IsAlive && timer.onStop != null)
				timer.onStop();
		}
	}

	private static Timer Add(GameObject owner, string id, float duration, OnGetTimeDelegate onGetTime)
	{
		Init();
		Timer old = Find(owner, id);
		if (old != null)
			Remove(old);
		Timer timer = new Timer();
		timer.owner = owner;
		timer.id = id;
		timer.duration = duration;
		timer.onGetTime = onGetTime;
		timer.startTime = onGetTime();
		_timers.Add(timer);
		return timer;
	}

	private static Timer Find(GameObject owner, string id)
	{
		foreach (Timer timer in _timers)
		{
			if (ReferenceEquals(timer.owner, owner) && timer.id == id)
				return timer;
		}
		return null;
	}

	private static void Remove(Timer timer)
	{
		timer.active = false;
		_timers.Remove(timer);
	}

	/// <summary>
	/// Callbacks may start and stop timers, so the timers of this frame are walked over a copy.
	/// </summary>
	private static void Tick()
	{
		foreach (Timer timer in _timers.ToArray())
		{
			if (!timer.active)
				continue;
			if (!timer.IsAlive)
			{
				Remove(timer);
				continue;
			}
			timer.info.timePassed = timer.onGetTime() - timer.startTime;
			bool finished;
			if (timer.keepRunning != null)
			{
				finished = !timer.keepRunning(timer.info);
			}
			else
			{
				if (timer.onUpdate != null)
					timer.onUpdate(timer.info);
				finished = timer.info.timePassed >= timer.duration;
			}
			if (finished && timer.active)
			{
				Remove(timer);
				if (timer.onComplete != null)
					timer.onComplete();
			}
		}
	}
}
