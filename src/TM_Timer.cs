/*
 * Drives a game clock split into named phases. Once Init has run, each frame Tick advances the
 * clock by real frame time scaled by gameplaySpeed. It loops the current phase or, during a
 * transition, carries time into neighbouring phases, and it broadcasts change events through
 * Messenger. changeTime starts a coroutine that ramps the speed far backward or forward and waits
 * until Tick reaches phase 0 or phase 2. It then eases back to normal speed and calls the given
 * callback. Static accessors reach the instance found in the scene.
 */
using UnityEngine;
using System.Collections;

public class TM_Timer : MonoBehaviour {

	public float gameplaySpeed = 1.0f;

	[TM_IntervalIndexAttribute]
	public int gameplayInterval;

	public TM_Interval[] timeIntervals = new TM_Interval[] {
														new TM_Interval("Past", 3.0f),
														new TM_Interval("Present", 3.0f),
														new TM_Interval("Future", 3.0f),
													};

	public float intervalTime;
	public int intervalLoops;
	public float time;

	public float invokeIntervalInSeconds = 0.1f;
	public float transitionTimeSpeed = 5.0f;
	public float timeEaseInSpeed = 0.5f;
	public float timeEaseOutSpeed = 0.5f;

	private static TM_Timer _self;
	private float currentInterval;
	private float currentSpeed;
	private float timeToNextInvoke = 0.0f;
	private bool initialized = false;

	public bool onTransition {
		get; private set;
	}

	public bool transitionForward {
		get; private set;
	}

	/// <summary>
	/// Finds the scene's TM_Timer on first use and caches it, so later calls skip the search.
	/// </summary>
	public static TM_Timer self {
		get {
			if (_self != null)
				return _self;

			return _self = GameObject.FindObjectOfType<TM_Timer> ();
		}
	}

	public static TM_Interval[] GetTimeIntervalList() {
		return self.timeIntervals;
	}

	public static float GetCurrentDuration() {
		return self.timeIntervals [self.gameplayInterval].duration;
	}

	public static string[] GetTimeIntervalNameList() {
		TM_Interval[] timeIntervals = GetTimeIntervalList ();

		string[] list = new string[timeIntervals.Length];

		for (int i = 0; i < list.Length; i++) {
			list [i] = timeIntervals [i].name;
		}

		return list;
	}

	/// <summary>
	/// Returns the first phase whose name matches, or -1 when none does.
	/// </summary>
	public static int intervalNameToIndex(string intervalName) {
		string[] list = GetTimeIntervalNameList ();

		for (int i = 0; i < list.Length; i++) {
			if (list [i] == intervalName) {
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Nothing ticks until this runs. The broadcasts let listeners read the starting state.
	/// </summary>
	public static void Init() {
		self.intervalLoops = 0;

		Messenger.Broadcast (TM_Event.TM_ChangeTime.ToString());
		Messenger.Broadcast (TM_Event.TM_ChangeSpeed.ToString());
		Messenger.Broadcast (TM_Event.TM_ChangeInterval.ToString());
		Messenger.Broadcast<bool> (TM_Event.TM_TimeTransition.ToString(), self.onTransition);

		self.initialized = true;
	}

	private IEnumerator playTimeBack(System.Action onEnd) {
		transitionForward = false;
		onTransition = true;
		Messenger.Broadcast<bool> (TM_Event.TM_TimeTransition.ToString(), onTransition);

		// With the defaults the speed falls by 2.5 per second, so going from 1 to -5 takes about
		// 2.4 seconds.
		while (gameplaySpeed > -transitionTimeSpeed) {
			gameplaySpeed -= Time.deltaTime * Mathf.Abs (transitionTimeSpeed) * timeEaseInSpeed;
			yield return new WaitForEndOfFrame ();
		}

		// Tick moves the phase while time runs backward. This loop polls until phase 0 is reached.
		while (self.gameplayInterval != 0) {
			yield return new WaitForSeconds (0.1f);
		}

		while (gameplaySpeed < 1.0f) {
			gameplaySpeed += Time.deltaTime * Mathf.Abs(transitionTimeSpeed) * timeEaseOutSpeed;
			yield return new WaitForEndOfFrame();
		}

		// The ease-out loop can overshoot, so the speed is set back to exactly 1.
		gameplaySpeed = 1.0f;

		onTransition = false;
		Messenger.Broadcast<bool> (TM_Event.TM_TimeTransition.ToString(), onTransition);

		if (onEnd != null) {
			onEnd ();
			onEnd = null;
		}
	}

	private IEnumerator playTimeForward(System.Action onEnd) {
		transitionForward = true;
		onTransition = true;
		Messenger.Broadcast<bool> (TM_Event.TM_TimeTransition.ToString(), onTransition);

		while (gameplaySpeed < transitionTimeSpeed) {
			gameplaySpeed += Time.deltaTime * Mathf.Abs (transitionTimeSpeed) * timeEaseInSpeed;
			yield return new WaitForEndOfFrame ();
		}

		// Polls until Tick has carried time forward into phase 2.
		while (self.gameplayInterval != 2) {
			yield return new WaitForSeconds (0.1f);
		}

		while (gameplaySpeed > 1.0f) {
			gameplaySpeed -= Time.deltaTime * Mathf.Abs(transitionTimeSpeed) * timeEaseOutSpeed;
			yield return new WaitForEndOfFrame();
		}

		gameplaySpeed = 1.0f;

		onTransition = false;
		Messenger.Broadcast<bool> (TM_Event.TM_TimeTransition.ToString(), onTransition);

		if (onEnd != null) {
			onEnd ();
			onEnd = null;
		}
	}

	public static void changeTime(TimeType type, System.Action onEnd) {
		switch (type) {
		case TimeType.Past:
			// Past plays time backward and Present plays it forward. Other values start nothing.
			self.StartCoroutine (self.playTimeBack (onEnd));
			break;
		case TimeType.Present:
			self.StartCoroutine (self.playTimeForward (onEnd));
			break;
		}
	}

	public static float GetFullIntervalTime() {
		// Example: a phase duration of 3, two completed loops and 1.5 seconds into the phase give
		// 7.5.
		return self.timeIntervals[self.gameplayInterval].duration * self.intervalLoops + self.intervalTime;
	}

	void Tick() {
		// A negative gameplaySpeed makes both clocks run backward.
		float deltaTime = gameplaySpeed * Time.deltaTime;
		intervalTime += deltaTime;
		time += deltaTime;

		// During a transition, time moves across phase boundaries, carrying into the neighbouring
		// phase or stopping at the first and last ones. Otherwise the current phase loops.
		if (onTransition) {
			if (intervalTime < 0.0f) {
				if (gameplayInterval > 0) {
					gameplayInterval--;
					// Example: phase 1 at -0.5 moves to phase 0 at 2.5 when that phase lasts 3.
					intervalTime += timeIntervals[gameplayInterval].duration;
					intervalLoops = 0;
				} else {
					intervalTime = 0.0f;
					intervalLoops = 0;
				}
			} else if (intervalTime > timeIntervals[gameplayInterval].duration) {
				if (gameplayInterval < timeIntervals.Length - 1) {
					gameplayInterval++;
					// Carries the overshoot into the start of the next phase.
					intervalTime -= timeIntervals[gameplayInterval - 1].duration;
					intervalLoops = 0;
				} else {
					intervalTime = timeIntervals[gameplayInterval].duration;
					intervalLoops = 0;
				}
			}
		} else {
			float wrappedTime = MathUtils.Wrap (intervalTime, 0.0f, timeIntervals [gameplayInterval].duration);

			// Counts a loop only when wrapping lowered the time. The count feeds
			// GetFullIntervalTime.
			if (wrappedTime < intervalTime)
				intervalLoops++;

			intervalTime = wrappedTime;
		}

		// Uses unscaled frame time, so TM_ChangeTime fires every invokeIntervalInSeconds of real
		// time, whatever gameplaySpeed is.
		timeToNextInvoke -= Time.deltaTime;
		if (timeToNextInvoke <= 0.0f) {
			timeToNextInvoke = invokeIntervalInSeconds;

			Messenger.Broadcast (TM_Event.TM_ChangeTime.ToString ());
		}

		// Speed and phase events fire only on ticks where the value changed since the last tick.
		if (gameplaySpeed != currentSpeed) {
			currentSpeed = gameplaySpeed;
			Messenger.Broadcast (TM_Event.TM_ChangeSpeed.ToString());
		}

		if (gameplayInterval != currentInterval) {
			currentInterval = gameplayInterval;
			Messenger.Broadcast (TM_Event.TM_ChangeInterval.ToString());
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (!initialized)
			return;

		Tick ();
	}
}
