/*
 * Plays the sound keyed by clipKey in step with the TM_Animation on the same object. When the
 * animation enters Animate, the clip starts at this object's position, seeked to the animation's
 * progress. OnPlaying then tracks gameplay speed and the optional volume curve each frame. Leaving
 * Animate fades out a looping clip and cancels any pending repeat. With repeat on, WaitForRepeat
 * replays the clip after repeatInterval real seconds.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(TM_Animation))]
public class PlayAudioTMAnimation : MonoBehaviour
{
	[AudioKeySelector("")] public string clipKey = string.Empty;
	[Range(0f, 1f)] public float volume = 1f;
	[Range(0f, 5f)] public float pitch = 1f;
	public bool loop = false;
	public bool useTimeScale = false;
	public bool useGamePause = false;
	public bool fadeOnGamePause = false;
	public bool repeat = false;
	public float repeatInterval = 10f;
	public Coroutine _waitForRepeat;
	public bool useCurve = false;
	public AnimationCurve curve;

	private TM_Animation _tmAnim;
	private TM_Timer _tmTimer;
	private AudioSourceExtended _ase = null;
	private Coroutine _playing = null;

	void Awake()
	{
		_tmTimer = TM_Timer.self;
		_tmAnim = GetComponent<TM_Animation>();
		_tmAnim.onChangeState += OnChangeTMState;
		if (AudioDataBase.IsEmptyKey(clipKey))
		{
			Debug.LogError("Clip key is empty.");
		}
	}

	void PlayClip(AnimationState animState)
	{
		if (repeat)
		{
			_waitForRepeat = StartCoroutine(WaitForRepeat());
		}
		// A clip that is still playing fades out over 0.1 s, and its OnPlaying coroutine is
		// stopped before the new clip starts.
		if (_ase != null && _ase.isPlaying)
		{
			if (_playing != null)
			{
				StopCoroutine(_playing);
				_playing = null;
			}
			_ase.Stop(0.1f);
		}
		_ase = AudioSourceExtended.Play(transform.position, clipKey, pitch, loop, useTimeScale, useGamePause, fadeOnGamePause);
		if (_ase == null)
			return;

		_ase.Volume = volume;
		// For example, a 4 s clip with the animation at normalizedTime 0.25 starts 1 s in.
		_ase.PlaybackTime = _ase.Length * animState.normalizedTime;
		_playing = StartCoroutine(OnPlaying());
	}

	void OnChangeTMState(TM_Animation.TM_AnimationState state)
	{
		var animState = _tmAnim.CurrentAnimationState;

		switch (state)
		{
			case TM_Animation.TM_AnimationState.Animate:
			{
				if (_waitForRepeat != null)
				{
					StopCoroutine(_waitForRepeat);
					_waitForRepeat = null;
				}
				PlayClip(animState);
				break;
			}
			case TM_Animation.TM_AnimationState.WaitForAnimate:
			case TM_Animation.TM_AnimationState.WaitForNextLoop:
			case TM_Animation.TM_AnimationState.Hide:
			{
				// Only looping clips are cut short, and a one-shot clip is left to finish.
				if (_ase != null && (_ase.Loop && _ase.isPlaying))
				{
					_ase.Stop(0.5f);
				}
				if (_waitForRepeat != null)
				{
					StopCoroutine(_waitForRepeat);
					_waitForRepeat = null;
				}
				break;
			}
		}
	}

	IEnumerator OnPlaying()
	{
		while (_ase != null && !_ase.isStopped)
		{
			if (!_tmAnim.ignoreGameplaySpeed)
			{
				_ase.Pitch = pitch * _tmTimer.gameplaySpeed;
			}
			if (useCurve)
			{
				var animState = _tmAnim.CurrentAnimationState;
				// The animation time wraps over the curve's last key time, so the volume curve
				// repeats every loop. A curve with its last key at time zero is read at zero.
				_ase.Volume = Mathf.Clamp01(curve.Evaluate(MathUtils.Wrap(animState.time, 0f, curve.keys[curve.length - 1].time)));
			}
			yield return null;
		}
		_playing = null;
	}


	/// <summary>
	/// Each PlayClip with repeat on starts a fresh countdown, so the clip recurs every interval
	/// until a non-Animate state cancels it.
	/// </summary>
	IEnumerator WaitForRepeat()
	{
		float countdown = repeatInterval;
		while (countdown > 0f)
		{
			yield return null;
			countdown -= Time.unscaledDeltaTime;
		}
		_waitForRepeat = null;
		PlayClip(_tmAnim.CurrentAnimationState);
	}
}
