using UnityEngine;

/// <summary>
/// Marks the persistent AudioListener object; MusicManager parents its music sources to it.
/// </summary>
public class AudioListenerExtended : MonoBehaviour
{
	private static AudioListenerExtended _instance = null;
	public static AudioListenerExtended Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<AudioListenerExtended>();
			}
			return _instance;
		}
	}
}
