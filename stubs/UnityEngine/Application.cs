// Stand-in for the Unity engine: Application (data paths set by the host, level loading, Quit).
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { LinuxPlayer = 13 }

	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }

	public static class Application
	{
		static string data = Path.Combine(Directory.GetCurrentDirectory(), "src");
		static string persistent = Path.Combine(Path.GetTempPath(), "unity-persistent");

		/// <summary>The game's asset folder: src/, so that data files ship under src/Resources and src/StreamingAssets.</summary>
		public static string dataPath { get { return data; } internal set { data = value; } }
		public static string persistentDataPath { get { Directory.CreateDirectory(persistent); return persistent; } internal set { persistent = value; } }
		public static string streamingAssetsPath { get { return data + "/StreamingAssets"; } }

		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Fixed here; Unity gives the platform that is actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>
		/// Settable and English by default here; Unity's is read-only and comes from the system.
		/// </summary>
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get { return EngineHost.BuildScenes.IndexOf(loadedLevelName); } }

		public static void LoadLevel(string name) { EngineHost.LoadScene(name, false); }
		public static void LoadLevel(int index) { EngineHost.LoadScene(EngineHost.SceneName(index), false); }
		public static AsyncOperation LoadLevelAsync(string levelName) { return EngineHost.LoadScene(levelName, true); }
		public static AsyncOperation LoadLevelAsync(int index) { return EngineHost.LoadScene(EngineHost.SceneName(index), true); }

		/// <summary>
		/// Only sets a flag; Unity's Quit closes the player.
		/// </summary>
		public static void Quit() { EngineHost.QuitRequested = true; }
	}
}
