// The start: does what Unity does with the game's first scene. It creates the GameManager object with the
// components that GameManager.Init and the managers it starts look up, gives the game a plain scene order (a main
// menu and one chapter) and its data paths, loads the main menu and runs frames until Application.Quit.
using System;
using System.IO;
using Game;
using UnityEngine;

public static class Program
{
	public const string MainMenu = "MainMenu";
	public static readonly string[] SceneOrder = { MainMenu, "Chapter1_Story", "Chapter1_FindObjects", "Chapter1_MiniGame" };

	public static int Main()
	{
		string root = FindRoot();
		EngineHost.SetDataPaths(Path.Combine(root, "src"), Path.Combine(root, "run"));
		EngineHost.BuildScenes.AddRange(SceneOrder);
		EngineHost.RegisterScene(MainMenu, () => BuildFirstScene<GameManager>());
		Application.LoadLevel(MainMenu);
		for(int frame = 0; frame < 100000 && !EngineHost.QuitRequested; frame++)
			EngineHost.Frame(1f / 30f);
		Console.WriteLine(EngineHost.QuitRequested ? "Application.Quit: the game has ended." : "Stopped after 100000 frames.");
		return 0;
	}

	/// <summary>The folder that holds src/Game.csproj, searched upward from the working folder and from this program.</summary>
	public static string FindRoot()
	{
		foreach(string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for(DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if(File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj")))
					return dir.FullName;
			}
		}
		return Directory.GetCurrentDirectory();
	}

	/// <summary>
	/// The first scene's objects, built inactive and then activated as a scene load does: the GameManager object with the
	/// managers its Init finds, the GUI root with its camera, and the scene order.
	/// </summary>
	public static T BuildFirstScene<T>() where T : GameManager
	{
		var go = new GameObject("GameManager");
		go.SetActive(false);
		go.AddComponent<ProfileManager>();
		DataBase dataBase = go.AddComponent<DataBase>();
		dataBase.allScenes = SceneOrder;
		dataBase.platformQuality = new[] { new PlatformQuality { platform = GameManager.PLATFORM_STR } };
		go.AddComponent<Loading.SceneLoader>();
		go.AddComponent<AchievementsManager>();
		go.AddComponent<AudioListener>();
		go.AddComponent<AudioListenerExtended>();
		GameObject music = EngineHost.MakePrefab(new GameObject("Music"));
		music.AddComponent<MusicASE>().GetComponent<AudioSource>().playOnAwake = false;
		go.AddComponent<MusicManager>().musicSourcePrefab = music;
		go.AddComponent<AudioManager>();
		go.AddComponent<UsefulBase.Localization.Localization>();
		go.AddComponent<TextInterface>();
		go.AddComponent<InputCustom.TouchTracker>();
		go.AddComponent<GUIResources>();

		var gui = new GameObject("UI Root");
		gui.transform.parent = go.transform;
		gui.layer = LayerMask.NameToLayer("GUI");
		gui.AddComponent<UIRoot>();
		gui.AddComponent<UIPanel>();
		var cameraObject = new GameObject("Camera");
		cameraObject.transform.parent = gui.transform;
		cameraObject.layer = gui.layer;
		Camera guiCamera = cameraObject.AddComponent<Camera>();
		guiCamera.orthographic = true;
		guiCamera.cullingMask = 1 << gui.layer;
		cameraObject.AddComponent<UICamera>();

		T gameManager = go.AddComponent<T>();
		gameManager.guiCamera = guiCamera;
		gameManager.scenes.mainMenu = MainMenu;
		gameManager.scenes.chapters = new[]
		{
			new GameManager.Chapter("Chapter1_name", new[]
			{
				new GameManager.PlayableScene
				{
					name = "Chapter1_FindObjects", keyPrefix = "Chapter1_FindObjects",
					storyBefore = new[] { new GameManager.StoryScene { sceneName = "Chapter1_Story" } }
				},
				new GameManager.PlayableScene { name = "Chapter1_MiniGame", keyPrefix = "Chapter1_MiniGame" }
			})
		};
		go.SetActive(true);
		return gameManager;
	}
}
