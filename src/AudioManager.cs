using UnityEngine;

/// <summary>
/// Holds the pooled point-source prefab for positional sound effects and the master, sfx and music
/// levels. Master is a factor on both channels. Call Init once at start-up; it also starts
/// MusicManager.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private static AudioManager _instance = null;
	public static AudioManager Instance
	{
		get
		{
			return _instance;
		}
	}

	public PoolInterface pointSourcePrefab;

	private static float _masterVolume = 1f;
	private static float _sfxVolume = 1f;
	private static float _musicVolume = 1f;

	public static void Init()
	{
		_instance = FindObjectOfType<AudioManager>();
		MusicManager.Init();
		ApplyVolumes();
	}

	/// <summary>
	/// Sound effects pick up the new level when their Volume is next assigned (every Play does);
	/// the music sources are updated at once.
	/// </summary>
	private static void ApplyVolumes()
	{
		AudioSourceExtended.volumeCoefGlobal = _masterVolume * _sfxVolume;
		if (MusicManager.Instance != null)
		{
			MusicManager.GlobalVolume = _masterVolume * _musicVolume;
		}
	}

	public static float MasterVolume
	{
		get { return _masterVolume; }
		set
		{
			_masterVolume = Mathf.Clamp01(value);
			ApplyVolumes();
		}
	}

	public static float SfxVolume
	{
		get { return _sfxVolume; }
		set
		{
			_sfxVolume = Mathf.Clamp01(value);
			ApplyVolumes();
		}
	}

	public static float MusicVolume
	{
		get { return _musicVolume; }
		set
		{
			_musicVolume = Mathf.Clamp01(value);
			ApplyVolumes();
		}
	}
}
