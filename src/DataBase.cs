/*
 * Holds per-scene configuration set in the Inspector and exposes it through static methods:
 * platform quality levels, fade settings, inventory data, the ordered scene list and per-scene
 * audio clip keys, plus two character tables for classifying text input. The static methods all
 * read through one instance, so Init must run before any lookup and Clear ends that access.
 * Lookups are linear scans that return the first match, and each has a fallback when nothing
 * matches.
 */
using UnityEngine;

[System.Serializable]
public class SceneClips
{
	[SceneSelector]
	public string scene = string.Empty;
	
	/// <summary>
	/// The empty string passed to the selector is left as it stands.
	/// </summary>
	[AudioKeySelector("")]
	public string[] clipKeys = new string[0];
}

[System.Serializable]
public class PlatformQuality
{
    public string platform;
    public int qualityLevel = -1;

    /// <summary>
    /// The constructor sets qualityLevel to 0 and so replaces the field's -1 initializer for
    /// instances built through this constructor.
    /// </summary>
    public PlatformQuality()
    {
        platform = string.Empty;
        qualityLevel = 0;
    }
}

public class DataBase : MonoBehaviour
{
    /// <summary>
    /// IsSymbol scans this table. It includes the space character, so a space counts as a symbol.
    /// </summary>
    public static char[] symbols = new char[] { '`', '-', '=', '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+', '[', ']', ';', '\'', '\\', ',', '.', '/', '{', '}', ':', '"', '|', '<', '>', '?', '№', ' '};
    public static char[] numbers = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };

    static DataBase _instance;
	/// <summary>
	/// Every public static method reads through this property without a null check, so Init must
	/// have found a DataBase in the scene first.
	/// </summary>
	static DataBase instance
	{
		get { return _instance; }
		set { _instance = value; }
	}
	
	public FadeData objectsToFindFadeSettings;
	public TalviTra.InventoryData inventoryData;
    public PlatformQuality[] platformQuality;

	public string[] allScenes = new string[0];

	public SceneClips[] sceneClips = new SceneClips[0];

    /// <summary>
    /// Returns the level of the first entry whose platform string matches exactly. When no entry
    /// matches, it logs a warning and falls back to quality level 0.
    /// </summary>
    public static int GetQuality(string platform)
    {
        foreach (PlatformQuality pq in instance.platformQuality)
        {
            if(pq.platform == platform)
                return pq.qualityLevel;
        }

        Debug.LogWarning("A quality settings for target platform " + platform + " was not found.");
        return 0;
    }

    public static bool IsSymbol(char ch)
    {
        int nLen = symbols.Length;
        for (int i = 0; i < nLen; i++)
        {
            if (ch == symbols[i])
                return true;
        }

        return false;
    }

    public static bool IsNumber(char ch)
    {
        int nLen = numbers.Length;
        for (int i = 0; i < nLen; i++)
        {
            if (ch == numbers[i])
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the position in allScenes, so the id is the array index. For allScenes
    /// {"Menu","Level1"}, "Level1" gives 1 and an unknown name gives -1.
    /// </summary>
    public static int SceneNameToId(string name)
    {
        if (instance.allScenes == null || instance.allScenes.Length == 0)
            return -1;

        int nLen = instance.allScenes.Length;
        for (int i = 0; i < nLen; i++)
        {
            if (name == instance.allScenes[i])
                return i;
        }

        return -1;
    }

    /// <summary>
    /// This is the inverse of SceneNameToId. An id outside 0..Length-1 gives an empty string, not
    /// an exception.
    /// </summary>
    public static string SceneIdToName(int id)
    {
        if(instance.allScenes == null || instance.allScenes.Length == 0)
            return string.Empty;

        if (id >= instance.allScenes.Length || id < 0)
            return string.Empty;

        return instance.allScenes[id];
    }
    
    public static void Init()
	{
		// Takes the first DataBase found among loaded objects. The result is null if none exists.
		instance = FindObjectOfType(typeof(DataBase)) as DataBase;
	}
	
	public static void Clear()
	{
		instance = null;
	}
	
	public static FadeData GetObjectsToFindFadeSettings()
	{
		return instance.objectsToFindFadeSettings;
	}

	public static TalviTra.InventoryData GetInventoryData()
	{
		return instance.inventoryData;
	}
	
	/// <summary>
	/// Matches on the exact scene string and returns the first entry's own array. When no entry
	/// matches, a new empty array is returned, so callers can iterate the result without a null
	/// check.
	/// </summary>
	public static string[] GetClipKeys(string scene)
	{
		foreach(SceneClips sc in instance.sceneClips)
		{
			if(sc.scene.Equals(scene))
				return sc.clipKeys;
		}
		
		return new string[0];
	}
}
