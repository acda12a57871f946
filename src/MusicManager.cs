/*
 * Plays background music through two MusicASE sources that take turns, so one can fade out while
 * the next clip fades in on the other. Init finds the one instance and builds both sources. The
 * Play overloads pick a clip set (a single clip, an array, a named group or the default
 * audioClips) and start the Checker coroutine. Checker calls Check every frame, which near the end
 * of the active clip picks a random successor and hands over to the other source. Stop and Pause
 * halt Checker so no new clip gets scheduled.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;
using UsefulBase;

public class MusicManager : MonoBehaviour
{
	///////////////////////////////// STATICS /////////////////////////////////////////////////////////////////////////////////////////////
	private static MusicManager _instance = null;
	public static MusicManager Instance
	{
		get
		{
			return _instance;
		}
	}

	private const float INTERVAL = 0.02f;

	[System.Serializable]
	public class SpecifiedClips
	{
		public AudioClip[] audioClips;
		public string name = string.Empty;
		public bool useCommonClips = true;
	}

	public GameObject musicSourcePrefab;
	public AudioClip[] audioClips;
	public SpecifiedClips[] specifiedClipsArray;
	/// <summary>
	/// There are two sources once InitLocal has run. PlayNextClip advances _activeId modulo the
	/// array length, so it alternates between 0 and 1.
	/// </summary>
	private MusicASE[] _sources = new MusicASE[] {};
	private int _activeId;
	private MusicASE _activeSource;

	private Coroutine _delaying;
	private Coroutine _checker;
	/// <summary>
	/// Check picks random clips from this set. Each array Play replaces it, while the single-clip
	/// Play leaves it unchanged.
	/// </summary>
	private List<AudioClip> _audioClipsList;
	private string _lastSelectedGroup = string.Empty;

	public float fadeDuration = 1.5f;
	public float overlapTime = 0.2f;
	private AudioClip _nextClip;
	private AudioClip _lastClip;
	/// <summary>
	/// PlayNextClip arms this and Check clears it after the fade-out step, so each clip is faded
	/// out at most once.
	/// </summary>
	private bool _checkFadedStop;

	private IEnumerator Checker()
	{
		while (true)
		{
			Check();
			yield return null;
		}
	}

	private void CreateSource(ref MusicASE source)
	{
		var go = Instantiate(musicSourcePrefab);
		go.transform.parent = AudioListenerExtended.Instance.transform;
		go.transform.localPosition = Vector3.zero;
		source = go.GetComponent<MusicASE>();
		source.Init();
	}

	private void InitLocal()
	{
		_audioClipsList = new List<AudioClip>();
		_sources = new MusicASE[2];
		CreateSource(ref _sources[0]);
		CreateSource(ref _sources[1]);
		// Cutting each clone's name back to the prefab's name length and appending _0 or _1 tells
		// the two sources apart.
		var musicPrefabNameLength = musicSourcePrefab.name.Length;
		_sources[0].name = _sources[0].name.Substring(0, musicPrefabNameLength) + "_0";
		_sources[1].name = _sources[1].name.Substring(0, musicPrefabNameLength) + "_1";
		_activeId = 0;
		_activeSource = _sources[_activeId];

		DebugSource(0);
		DebugSource(1);
	}

	public static void Init()
	{
		_instance = FindObjectOfType<MusicManager>();
		Instance.InitLocal();
	}

	private string DebugSource(int index)
	{
		var source = _sources[index];
		return "Source " + source + (source == _activeSource ? "(Active)" : string.Empty) + ":\n" + source.DebugString;
	}

	private void PlayNextClip()
	{
		if (_nextClip == null)
		{
			return;
		}

		// Switching to the other source leaves the previous one free to finish its fade-out. With
		// no queued clip, nothing changes.
		_activeId = (_activeId + 1) % _sources.Length;
		_activeSource = _sources[_activeId];
		_activeSource.Set(_nextClip, 1f);
		_activeSource.Play();
		_lastClip = _nextClip;
		_nextClip = null;
		_checkFadedStop = true;
	}

	private void PlayNextClip(float fadeInDuration)
	{
		if (_nextClip == null)
		{
			return;
		}

		_activeId = (_activeId + 1) % _sources.Length;
		_activeSource = _sources[_activeId];
		_activeSource.Set(_nextClip, 1f);
		_activeSource.Play(fadeInDuration);
		_lastClip = _nextClip;
		_nextClip = null;
		_checkFadedStop = true;
	}

	/// <summary>
	/// Take a 60 s clip with fadeDuration 1.5 and overlapTime 0.2. At 58.5 s a successor is chosen
	/// and the current clip starts fading out. At 59.8 s, if the source still reports playing, the
	/// successor starts on the other source with a 1.5 s fade-in. If the pick equals the clip just
	/// played, there is no fade-out and no fade-in.
	/// </summary>
	private void Check()
	{
		// A source paused with the game has not ended, so nothing is scheduled until it resumes.
		if (GameManager.appPaused || _activeSource.isPaused)
		{
			return;
		}

		// A looping clip never reaches its end, so no successor is scheduled.
		if (_activeSource.isPlaying && _activeSource.Loop)
		{
			return;
		}

		if (_checkFadedStop && _activeSource.isPlaying && fadeDuration > 0 &&
			_activeSource.PlaybackTime + fadeDuration >= _activeSource.Length)
		{
			if (_nextClip == null && _audioClipsList.Count > 0)
			{
				_nextClip = _audioClipsList[Random.Range(0, _audioClipsList.Count)];
			}
			if (_lastClip != _nextClip)
			{
				_activeSource.Stop(fadeDuration);
			}
			_checkFadedStop = false;
		}
		else if (_activeSource.isPlaying && overlapTime > 0 && _activeSource.PlaybackTime + overlapTime >= _activeSource.Length)
		{
			if (_nextClip == null && _audioClipsList.Count > 0)
			{
				_nextClip = _audioClipsList[Random.Range(0, _audioClipsList.Count)];
			}
			if (_lastClip != _nextClip)
			{
				PlayNextClip(fadeDuration);
			}
			else
			{
				PlayNextClip();
			}
		}
		else if (!_activeSource.isPlaying)
		{
			if (_nextClip == null && _audioClipsList.Count > 0)
			{
				_nextClip = _audioClipsList[Random.Range(0, _audioClipsList.Count)];
			}
			PlayNextClip();
		}
	}

	public void StartChecking()
	{
		UtilsBase.StopCoroutine(this, ref _checker);
		UtilsBase.StartCoroutine(this, ref _checker, Checker());
	}

	public void StopChecking()
	{
		UtilsBase.StopCoroutine(this, ref _checker);
	}

	///////////////////////////////// PLAY /////////////////////////////////////////////////////////////////////////////////////////////

	//changing audio, also modifier for stop (can be altered between several clips)
	public void Play(AudioClip[] audioClips, bool forced, float fadeInDuration)
	{
		if (forced)
		{
			// A forced change stops the music unless the active clip's name matches a clip in the
			// new set, so switching to a set that contains the current track keeps it playing.
			var isSame = false;
			if (_activeSource.audioClip != null)
			{
				foreach (var audioClip in audioClips)
				{
					if (_activeSource.audioClip.name == audioClip.name)
					{
						isSame = true;
						break;
					}
				}
			}
			if (!isSame)
			{
				Stop();
			}
		}

		if (_activeSource.isPaused)
		{
			_activeSource.Play();
		}

		_audioClipsList.Clear();
		if (audioClips.Length > 0)
		{
			_audioClipsList.AddRange(audioClips);
		}

		// An empty set returns before StartChecking.
		if (_audioClipsList.Count == 0)
		{
			return;
		}

		if (fadeInDuration > 0)
		{
			if (_nextClip == null && _audioClipsList.Count > 0)
			{
				_nextClip = _audioClipsList[Random.Range(0, _audioClipsList.Count)];
			}
			// The old source fades out while the next clip fades in on the other one.
			_activeSource.Stop(fadeInDuration);
			PlayNextClip(fadeInDuration);
		}

		StartChecking();
	}

	//delayed clip changing
	public void PlayDelayed(AudioClip[] audioClips, bool forced, float fadeInDuration, float delay)
	{
		// Any pending delayed play is cancelled, so only the latest request takes effect.
		UtilsBase.StopCoroutine(this, ref _delaying);

		if (delay > 0f)
		{
			UtilsBase.StartCoroutine(this, ref _delaying, Delaying(audioClips, forced, fadeInDuration, delay));
		}
		else
		{
			Play(audioClips, forced, fadeInDuration);
		}
	}

	private IEnumerator Delaying(AudioClip[] audioClips, bool forced, float fadeInDuration, float delay)
	{
		// The delay is counted in unscaled time, so it runs in real seconds whatever the time
		// scale is.
		var countdown = delay;
		while (countdown > 0f)
		{
			yield return null;
			countdown -= Time.unscaledDeltaTime;
		}

		Play(audioClips, forced, fadeInDuration);
	}

	//changing audio, also modifier for stop (can be altered between several clips)
	public void Play(AudioClip audioClip, bool forced, float fadeInDuration)
	{
		if (forced)
		{
			Stop();
		}

		// The clip is queued. Without a fade, it starts when Check next finds the active source
		// stopped or near its end.
		_nextClip = audioClip;
		if (fadeInDuration > 0 && _nextClip != null)
		{
			_activeSource.Stop(fadeInDuration);
			PlayNextClip(fadeInDuration);
		}

		StartChecking();
	}

	//delayed clip changing
	public void PlayDelayed(AudioClip audioClip, bool forced, float fadeInDuration, float delay)
	{
		UtilsBase.StopCoroutine(this, ref _delaying);

		if (delay > 0f)
		{
			UtilsBase.StartCoroutine(this, ref _delaying, Delaying(audioClip, forced, fadeInDuration, delay));
		}
		else
		{
			Play(audioClip, forced, fadeInDuration);
		}
	}

	private IEnumerator Delaying(AudioClip audioClip, bool forced, float fadeInDuration, float delay)
	{
		var countdown = delay;
		while (countdown > 0f)
		{
			yield return null;
			countdown -= Time.unscaledDeltaTime;
		}
		Play(audioClip, forced, fadeInDuration);
	}

	public void Play(bool forced, float fadeInDuration)
	{
		_lastSelectedGroup = string.Empty;
		Play(audioClips, forced, fadeInDuration);
	}

	public void PlayDelayed(bool forced, float fadeInDuration, float delay)
	{
		_lastSelectedGroup = string.Empty;
		PlayDelayed(audioClips, forced, fadeInDuration, delay);
	}

	public void Play(string key, bool forced, float fadeInDuration)
	{
		_lastSelectedGroup = string.Empty;
		// Names must match exactly. An unknown key falls back to the default audioClips and leaves
		// the group empty.
		foreach (var specifiedClips in specifiedClipsArray)
		{
			if (specifiedClips.name.Equals(key))
			{
				_lastSelectedGroup = key;
				Play(specifiedClips.audioClips, forced, fadeInDuration);
				return;
			}
		}
		Play(forced, fadeInDuration);
	}

	public void PlayDelayed(string key, bool forced, float fadeInDuration, float delay)
	{
		_lastSelectedGroup = string.Empty;
		foreach (var specifiedClips in specifiedClipsArray)
		{
			if (specifiedClips.name.Equals(key))
			{
				_lastSelectedGroup = key;
				PlayDelayed(specifiedClips.audioClips, forced, fadeInDuration, delay);
				return;
			}
		}
		PlayDelayed(forced, fadeInDuration, delay);
	}

	public void PlayLastGroup(bool forced, float fadeInDuration)
	{
		if (!string.IsNullOrEmpty(_lastSelectedGroup))
		{
			Play(_lastSelectedGroup, forced, fadeInDuration);
		}
		else
		{
			Play(forced, fadeInDuration);
		}
	}

	/// <summary>
	/// Checker stops first so Check does not start a new clip the moment the source goes quiet. The
	/// queued clip is dropped too.
	/// </summary>
	public void Stop()
	{
		StopChecking();
		_nextClip = null;
		_activeSource.Stop();
	}

	public void Stop(float fadeOutDuration)
	{
		StopChecking();
		_nextClip = null;
		_activeSource.Stop(fadeOutDuration);
	}

	public void Pause()
	{
		StopChecking();
		_activeSource.Pause();
	}

	///////////////////////////////// PROPERTIES /////////////////////////////////////////////////////////////////////////////////////////////

	public static float Volume
	{
		get { return Instance._activeSource.Volume; }
		// The setter writes to both sources so they stay level across a crossfade.
		set
		{
			foreach (var source in Instance._sources)
			{
				source.Volume = value;
			}
		}
	}

	public static float GlobalVolume
	{
		get { return MusicASE.musicVolumeCoefGlobal; }
		set
		{
			MusicASE.musicVolumeCoefGlobal = value;

			foreach (var source in Instance._sources)
			{
				// Assigning each source its own Volume runs the setter again after the global
				// coefficient has changed.
				source.Volume = source.Volume;
			}
		}
	}

	public static bool isPlaying
	{
		get
		{
			foreach (var source in Instance._sources)
			{
				if (source.isPlaying)
				{
					return true;
				}
			}

			return false;
		}
	}
}
