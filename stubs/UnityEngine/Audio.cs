// Stand-in for the Unity engine: audio clips, sources and the listener; no sound is made, but each source keeps its playback clock (only what the game's scripts call).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		AudioClip() { }

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
	}

	/// <summary>
	/// Playback runs on real (unscaled) time, like Unity's audio; callers that follow Time.timeScale scale the pitch
	/// themselves. A non-looping clip stops at its end (time back to 0), a looping one wraps; a negative pitch plays
	/// backwards to 0. AudioListener.pause holds every source.
	/// </summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] float m_Pitch = 1f;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_PlayOnAwake = true;

		bool playing;
		float playTime;
		readonly List<float> oneShots = new List<float>();

		/// <summary>Changing the clip stops the source.</summary>
		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				if(m_Clip == value)
					return;
				m_Clip = value;
				playing = false;
				playTime = 0f;
			}
		}

		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public bool isPlaying { get { return playing || oneShots.Count > 0; } }

		/// <summary>The playback position in seconds, within the clip.</summary>
		public float time
		{
			get { return playTime; }
			set { playTime = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
		}

		/// <summary>Plays the clip on from the current time (where Pause left it); a playing source starts over.</summary>
		public void Play()
		{
			if(m_Clip == null)
				return;
			if(playing)
				playTime = m_Pitch < 0f ? m_Clip.length : 0f;
			playing = true;
		}

		/// <summary>Plays a clip beside the source's own one; the source counts as playing until it ends.</summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if(clip != null)
				oneShots.Add(clip.length);
		}

		public void Stop()
		{
			playing = false;
			playTime = 0f;
			oneShots.Clear();
		}

		/// <summary>Stops playback and keeps the time, so Play resumes there.</summary>
		public void Pause() { playing = false; }

		void OnEnable()
		{
			if(m_PlayOnAwake)
				Play();
		}

		void OnDisable() { Stop(); }

		void Update()
		{
			if(AudioListener.pause)
				return;
			float step = Time.unscaledDeltaTime * m_Pitch;
			for(int i = oneShots.Count - 1; i >= 0; i--)
			{
				oneShots[i] -= Math.Abs(step);
				if(oneShots[i] <= 0f)
					oneShots.RemoveAt(i);
			}
			if(!playing)
				return;
			float length = m_Clip == null ? 0f : m_Clip.length;
			float t = playTime + step;
			bool ended = m_Pitch >= 0f ? t >= length : t <= 0f;
			if(!ended)
				playTime = t;
			else if(m_Loop && length > 0f)
				playTime = t - (float)Math.Floor(t / length) * length;
			else
			{
				playing = false;
				playTime = 0f;
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
