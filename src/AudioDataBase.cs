using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The registry of sound-effect clips by key, each with its own volume. The map is the text asset
/// Resources/Audio/AudioMap: a header line, then one "key,clip,volume,persistent" line per entry,
/// where clip is the clip's Resources path and persistent is 1 for clips kept for the whole session.
/// The other clips are loaded per scene (LoadClips, or on first use) and dropped by ClearClips.
/// A clip that cannot be loaded stays null, so playing its key does nothing.
/// </summary>
public static class AudioDataBase
{
	private const string MAP_PATH = "Audio/AudioMap";
	private const string EMPTY_KEY = "-";

	private class Entry
	{
		public string key;
		public string clipPath;
		public float volume = 1f;
		public bool persistent;
		public AudioClip clip;
		public bool tried;
	}

	private static Dictionary<string, Entry> _entries = null;
	private static string[] _keys = new string[0];

	private static bool _mapIsLoaded = false;
	private static bool _persistentAreLoaded = false;
	private static bool _clipsAreLoaded = false;

	public static bool MapIsLoaded { get { return _mapIsLoaded; } }
	public static bool PersistentAreLoaded { get { return _persistentAreLoaded; } }
	public static bool ClipsAreLoaded { get { return _clipsAreLoaded; } }

	public static void Init()
	{
		LoadMap();
		foreach (Entry entry in _entries.Values)
		{
			if (entry.persistent)
				LoadClip(entry);
		}
		_persistentAreLoaded = true;
	}

	public static void Cleanup()
	{
		_entries = null;
		_keys = new string[0];
		_mapIsLoaded = false;
		_persistentAreLoaded = false;
		_clipsAreLoaded = false;
	}

	private static void LoadMap()
	{
		_entries = new Dictionary<string, Entry>();
		var keys = new List<string>();
		TextAsset map = Resources.Load<TextAsset>(MAP_PATH);
		if (map == null)
		{
			Debug.LogWarning("AudioDataBase: no map at Resources/" + MAP_PATH);
		}
		else
		{
			string[] lines = map.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			// The first line is the header.
			for (int i = 1; i < lines.Length; i++)
			{
				string[] cells = lines[i].Split(',');
				if (cells.Length < 2 || IsEmptyKey(cells[0].Trim()))
					continue;
				var entry = new Entry();
				entry.key = cells[0].Trim();
				entry.clipPath = cells[1].Trim();
				float volume;
				if (cells.Length > 2 && float.TryParse(cells[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
					entry.volume = Mathf.Clamp01(volume);
				entry.persistent = cells.Length > 3 && cells[3].Trim() == "1";
				_entries[entry.key] = entry;
				keys.Add(entry.key);
			}
		}
		_keys = keys.ToArray();
		_mapIsLoaded = true;
	}

	private static void LoadClip(Entry entry)
	{
		if (entry.tried)
			return;
		entry.tried = true;
		entry.clip = Resources.Load<AudioClip>(entry.clipPath);
		if (entry.clip == null)
			Debug.LogWarning("AudioDataBase: no clip at Resources/" + entry.clipPath + " for key " + entry.key);
	}

	/// <summary>
	/// Loads the clips of these keys; unknown keys are skipped. Loading is done when this returns.
	/// </summary>
	public static void LoadClips(string[] keys)
	{
		_clipsAreLoaded = false;
		if (_entries == null)
			LoadMap();
		foreach (string key in keys)
		{
			Entry entry;
			if (!IsEmptyKey(key) && _entries.TryGetValue(key, out entry))
				LoadClip(entry);
		}
		_clipsAreLoaded = true;
	}

	/// <summary>
	/// Drops the clips of the scene that ends; the persistent ones stay.
	/// </summary>
	public static void ClearClips()
	{
		_clipsAreLoaded = false;
		if (_entries == null)
			return;
		foreach (Entry entry in _entries.Values)
		{
			if (entry.persistent)
				continue;
			entry.clip = null;
			entry.tried = false;
		}
	}

	public static string[] GetKeys()
	{
		if (_entries == null)
			LoadMap();
		return _keys;
	}

	public static bool IsEmptyKey(string key)
	{
		return string.IsNullOrEmpty(key) || key == EMPTY_KEY;
	}

	/// <summary>
	/// Returns the clip of the key, loading it if the scene did not, or null; dataKey is the entry's
	/// key for GetVolumeOf.
	/// </summary>
	public static AudioClip GetClip(string key, out string dataKey)
	{
		dataKey = null;
		Entry entry;
		if (_entries == null || IsEmptyKey(key) || !_entries.TryGetValue(key, out entry))
			return null;
		dataKey = entry.key;
		LoadClip(entry);
		return entry.clip;
	}

	/// <summary>
	/// The volume of the entry with this key or with a clip of this name; 1 for anything else
	/// (music, clips set in the inspector).
	/// </summary>
	public static float GetVolumeOf(string name)
	{
		if (_entries == null || string.IsNullOrEmpty(name))
			return 1f;
		Entry entry;
		if (_entries.TryGetValue(name, out entry))
			return entry.volume;
		foreach (Entry e in _entries.Values)
		{
			if ((e.clip != null && e.clip.name == name) || System.IO.Path.GetFileName(e.clipPath) == name)
				return e.volume;
		}
		return 1f;
	}
}
