// Stand-in for the Unity engine: PlayerPrefs, read from the file PlayerPrefs.txt (key=value lines) under persistentDataPath.
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		public static string GetString(string key, string defaultValue)
		{
			string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
			if(File.Exists(file))
			{
				foreach(string line in File.ReadAllLines(file))
				{
					int split = line.IndexOf('=');
					if(split > 0 && line.Substring(0, split) == key)
						return line.Substring(split + 1);
				}
			}
			return defaultValue;
		}
	}
}
