using System;
using System.IO;
using System.Reflection;
using Game;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// The GameManager of the tests. The Steam and lock-date checks of GameManager.Init stay in force (the Steamworks
	/// stand-in always refuses), so tests begin behind them: this Awake, which the engine calls instead of
	/// GameManager's, does what GameManager.Awake and Init do after the two checks, on the same classes and in the
	/// same order, and sets GameManager's own state the same way.
	/// </summary>
	public class BehindCheckGameManager : GameManager
	{
		void Awake()
		{
			if(instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);

			Application.runInBackground = false;
			scenes.Init();
			Screen.fullScreen = true;
			Set("_resolutionLimit", Screen.currentResolution);
			bool startedCorrectly = scenes.IsMainMenu(Application.loadedLevelName);
			Set("_startedCorrectly", startedCorrectly);
			if(startedCorrectly)
				Set("_currentSceneType", CurrentSceneType.MainMenu);
			Set("_levelStarted", false);

			Waiter.Init();
			InputCustom.TouchTracker.Init();
			AudioManager.Init();
			AudioDataBase.Init();
			TextInterface.Init();
			ProfileManager.Init();
			Loading.SceneLoader.Init(GetComponent<Transform>());
			DataBase.Init();
			GUIManager.Init();
			AchievementsManager.Init();

			if(useLanguageForced && string.IsNullOrEmpty(languageForced) == false)
				TextInterface.language = languageForced;

			Set("_sfxLoaded", false);
			Set("_startTime", UnityEngine.Time.realtimeSinceStartup);
			Set("_updateTime", UnityEngine.Time.realtimeSinceStartup);
			QualitySettings.SetQualityLevel(DataBase.GetQuality(PLATFORM_STR));
		}

		void Set(string field, object value)
		{
			typeof(GameManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, value);
		}
	}

	/// <summary>Starts the game as the example does, from a clean engine and a fresh persistent-data folder.</summary>
	public static class Boot
	{
		public static string NewDataFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>A new data folder with the player Ann selected, and her saved statistics when given.</summary>
		public static string PlayerData(string playerStats = null)
		{
			string data = NewDataFolder();
			Directory.CreateDirectory(Path.Combine(data, "Stats", "Players"));
			File.WriteAllText(Path.Combine(data, "Stats", "GlobalStats.xml"),
				"<?xml version=\"1.0\"?><GlobalStatistics><Players><Player Name=\"Ann\" /></Players><CurrentPlayer Name=\"Ann\" /></GlobalStatistics>");
			if(playerStats != null)
				File.WriteAllText(Path.Combine(data, "Stats", "Players", "Ann_Stats.xml"), "<?xml version=\"1.0\"?><PlayerStatistics>" + playerStats + "</PlayerStatistics>");
			return data;
		}

		/// <summary>
		/// Loads the first scene with the given GameManager type; persistentDataPath is the given folder or a new one. The
		/// game's message listeners left by an earlier test (whose scene never ended) go with the old engine.
		/// </summary>
		public static T Start<T>(string persistentDataPath = null) where T : GameManager
		{
			EngineHost.Reset();
			// As in a new run: no listeners or help registrations left by the scene of an earlier test.
			Messenger.Cleanup();
			Messenger.CleanupPermanents();
			HelpControllerNGUI.Cleanup();
			EngineHost.SetDataPaths(Path.Combine(Program.FindRoot(), "src"), persistentDataPath ?? NewDataFolder());
			EngineHost.BuildScenes.AddRange(Program.SceneOrder);
			T gameManager = null;
			EngineHost.RegisterScene(Program.MainMenu, () => gameManager = Program.BuildFirstScene<T>());
			Application.LoadLevel(Program.MainMenu);
			return gameManager;
		}

		/// <summary>Starts behind the Steam check and runs a frame, so that what the managers load in their first frame is there.</summary>
		public static BehindCheckGameManager BehindCheck(string persistentDataPath = null)
		{
			BehindCheckGameManager gameManager = Start<BehindCheckGameManager>(persistentDataPath);
			EngineHost.Frame(1f / 30f);
			return gameManager;
		}
	}
}
