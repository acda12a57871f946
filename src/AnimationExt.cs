using System;
using System.Collections.Generic;
using UnityEngine;

namespace Custom
{
	/// <summary>
	/// Plays the legacy Animation clips of its object on a clock the caller gives, so that a clip
	/// also plays while Time.timeScale is 0, and reports when a clip ends. Each Play waits its
	/// delay, then a StopOthers clip stops the other clips of the object and plays at once, and a
	/// Queued clip plays after the current one. The delays and the clips advance by the clock's
	/// delta time each frame while the object is active. The clip's time is set by hand (its
	/// state's speed is 0) and sampled at once; the Animation goes on showing the clip at that
	/// time and sends its events.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class AnimationExt : MonoBehaviour
	{
		public enum Mode
		{
			StopOthers,
			Queued
		}

		public enum Direction
		{
			Forward
		}

		public delegate float OnGetTimeDelegate();
		public delegate float OnGetDeltaTimeDelegate();

		private class Request
		{
			public float delay;
			public Mode mode;
			public AnimationClip clip;
			public Action onStart;
			public Action onEnd;
			public OnGetDeltaTimeDelegate onGetDeltaTime;
			public float played;

			public float DeltaTime()
			{
				return onGetDeltaTime != null ? onGetDeltaTime() : Time.deltaTime;
			}
		}

		private readonly List<Request> _waiting = new List<Request>();
		private readonly List<Request> _queue = new List<Request>();
		private Request _current;
		private float _pitch = 1f;
		private bool _paused;

		/// <summary>
		/// The AnimationExt of the object, added if it has none.
		/// </summary>
		public static AnimationExt Get(GameObject go)
		{
			AnimationExt animExt = go.GetComponent<AnimationExt>();
			if (animExt == null)
				animExt = go.AddComponent<AnimationExt>();
			return animExt;
		}

		public static void Play(GameObject go, float delay, Mode mode, AnimationClip clip, Direction direction, Action onStart, Action onEnd,
			OnGetTimeDelegate onGetTime, OnGetDeltaTimeDelegate onGetDeltaTime)
		{
			Get(go).Play(delay, mode, clip, direction, onStart, onEnd, onGetTime, onGetDeltaTime);
		}

		/// <summary>
		/// Plays clip after delay seconds of the given clock. onStart is called when the clip starts
		/// and onEnd when it reaches its end, not when it is stopped or replaced before that.
		/// </summary>
		public void Play(float delay, Mode mode, AnimationClip clip, Direction direction, Action onStart, Action onEnd,
			OnGetTimeDelegate onGetTime, OnGetDeltaTimeDelegate onGetDeltaTime)
		{
			if (clip == null)
				throw new ArgumentNullException("clip");
			Request request = new Request();
			request.delay = delay;
			request.mode = mode;
			request.clip = clip;
			request.onStart = onStart;
			request.onEnd = onEnd;
			request.onGetDeltaTime = onGetDeltaTime;
			if (delay > 0f)
				_waiting.Add(request);
			else
				Begin(request);
		}

		/// <summary>
		/// Drops the waiting and queued clips and stops the current one, with no callbacks.
		/// </summary>
		public void Stop()
		{
			_waiting.Clear();
			_queue.Clear();
			if (_current != null)
			{
				GetComponent<Animation>().Stop(_current.clip.name);
				_current = null;
			}
		}

		/// <summary>
		/// A paused AnimationExt holds its clip and its delays where they are.
		/// </summary>
		public void SetPause(bool pause)
		{
			_paused = pause;
		}

		/// <summary>
		/// Multiplies the clock's time steps, for the delays and the clips; 1 is normal speed.
		/// </summary>
		public void SetPitch(float pitch)
		{
			_pitch = pitch;
		}

		/// <summary>
		/// True while a clip is playing, queued or waiting for its delay.
		/// </summary>
		public bool IsPlaying()
		{
			return _current != null || _queue.Count > 0 || _waiting.Count > 0;
		}

		private void Begin(Request request)
		{
			if (request.mode == Mode.StopOthers)
			{
				_queue.Clear();
				_current = null;
				GetComponent<Animation>().Stop();
				StartClip(request);
			}
			else if (_current == null)
			{
				StartClip(request);
			}
			else
			{
				_queue.Add(request);
			}
		}

		private void StartClip(Request request)
		{
			_current = request;
			request.played = 0f;
			Animation anim = GetComponent<Animation>();
			if (anim[request.clip.name] == null)
				anim.AddClip(request.clip, request.clip.name);
			AnimationState state = anim[request.clip.name];
			state.speed = 0f;
			state.weight = 1f;
			state.time = 0f;
			state.enabled = true;
			if (request.onStart != null)
				request.onStart();
		}

		/// <summary>
		/// The current clip advances first, so a clip that starts in this frame starts at its
		/// beginning.
		/// </summary>
		private void Update()
		{
			float scale = _paused ? 0f : _pitch;
			if (_current != null)
				Advance(_current, scale);

			foreach (Request request in _waiting.ToArray())
			{
				if (!_waiting.Contains(request))
					continue;
				request.delay -= request.DeltaTime() * scale;
				if (request.delay <= 0f)
				{
					_waiting.Remove(request);
					Begin(request);
				}
			}
		}

		private void Advance(Request current, float scale)
		{
			current.played += current.DeltaTime() * scale;
			float length = current.clip.length;
			float time = Mathf.Clamp(current.played, 0f, length);
			AnimationState state = GetComponent<Animation>()[current.clip.name];
			if (state != null)
				state.time = time;
			current.clip.SampleAnimation(gameObject, time);
			if (current.played < length)
				return;

			// The state stays enabled at its end, so the Animation shows the last frame and then
			// stops it as a clip that plays once.
			_current = null;
			if (current.onEnd != null)
				current.onEnd();
			if (_current == null && _queue.Count > 0)
			{
				Request next = _queue[0];
				_queue.RemoveAt(0);
				StartClip(next);
			}
		}
	}

	/// <summary>
	/// AnimationExt and Waiter called on a GameObject.
	/// </summary>
	public static class GameObjectExt
	{
		public static void Play(this GameObject go, float delay, AnimationExt.Mode mode, AnimationClip clip,
			AnimationExt.Direction direction = AnimationExt.Direction.Forward, Action onStart = null, Action onEnd = null,
			AnimationExt.OnGetTimeDelegate onGetTime = null, AnimationExt.OnGetDeltaTimeDelegate onGetDeltaTime = null)
		{
			AnimationExt.Get(go).Play(delay, mode, clip, direction, onStart, onEnd, onGetTime, onGetDeltaTime);
		}

		/// <summary>
		/// A Waiter timer owned by the object: onEnd is called after duration seconds of the clock.
		/// </summary>
		public static void Run(this GameObject go, string id, float duration, Waiter.OnGetTimeDelegate onGetTime,
			Waiter.OnGetDeltaTimeDelegate onGetDeltaTime, Action onEnd)
		{
			Waiter.Run(go, id, duration, onGetTime, onGetDeltaTime, null, onEnd);
		}
	}
}
