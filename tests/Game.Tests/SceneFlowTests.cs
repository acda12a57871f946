/*
 * Drives a booted game through its scenes on a simulated engine host, with scenes, GUI prefabs,
 * clicks and key presses built by hand. The static Flow helpers make each scene from a registered
 * factory when it loads, build the menus and HUD, and read the saved stats and achievements back
 * from the data folder. Each test in SceneFlowTests starts the game, moves it on with ToNextScene
 * or the menus, and advances time with EngineHost frames until a scene is ready or the main menu
 * returns. The steps share static state: GameManager, ProfileManager, InputDispatcher, GamePause
 * and Time.timeScale, and the files under Application.persistentDataPath.
 */
using System.IO;
using System.Reflection;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The scenes of Program.SceneOrder as the tests build them, and a started game with a player.</summary>
	static class Flow
	{
		/// <summary>
		/// These names are given to EngineHost.RegisterScene and compared with
		/// Application.loadedLevelName, so a factory registered under one of them is the scene that
		/// RunUntilReady waits for.
		/// </summary>
		public const string Story = "Chapter1_Story", Find = "Chapter1_FindObjects", MiniGame = "Chapter1_MiniGame";

		/// <summary>Boots behind the check with player Ann (her stats file is the given XML body, if any) and registers the scenes.</summary>
		public static BehindCheckGameManager Start(string playerStats = null)
		{
			// Tests that pass ScenesFinished and LastScene in the XML begin with that progress
			// already in the player's stats.
			BehindCheckGameManager gameManager = Boot.BehindCheck(Boot.PlayerData(playerStats));
			// Keeps the loading screen up half a second after a load completes; the loading-screen
			// test raises this to 1 and measures the hold.
			gameManager.loadingScreenEndDelay = 0.5f;
			// The loading screen prefab is registered at GUI/Screens/Default/Screen_Loading; the
			// first test expects it open right after ToNextScene and destroyed once the story
			// scene is ready.
			Gui<Screen_Loading>("Screens");
			// Each factory runs on every load of its scene, so each load gets a new camera, root
			// and manager. Find and MiniGame both use SceneManager_MiniGames with a
			// MessagesDataBase beside it.
			EngineHost.RegisterScene(Story, () => Scene<SceneManager_StoryScene>());
			EngineHost.RegisterScene(Find, () => Scene<SceneManager_MiniGames>().gameObject.AddComponent<MessagesDataBase>());
			EngineHost.RegisterScene(MiniGame, () => Scene<SceneManager_MiniGames>().gameObject.AddComponent<MessagesDataBase>());
			return gameManager;
		}

		/// <summary>Adds what build makes to the mini-game scene, then plays on from the menu into it (the player's stats lead there).</summary>
		public static void EnterMiniGame(System.Action<SceneManager_MiniGames> build)
		{
			// Registers MiniGame again so that the next load of it runs build after the manager
			// and its MessagesDataBase exist, letting a test put its own objects into the loaded
			// scene.
			EngineHost.RegisterScene(MiniGame, () =>
			{
				var manager = Scene<SceneManager_MiniGames>();
				manager.gameObject.AddComponent<MessagesDataBase>();
				build(manager);
			});
			// Callers start with ScenesFinished 1 and LastScene 1 in the stats. With those, the
			// next scene is MiniGame, not the Story scene that begins the order.
			GameManager.ToNextScene();
			RunUntilReady(MiniGame);
		}

		/// <summary>A scene's objects: the main camera with the input dispatcher, and the scene root with its manager.</summary>
		public static T Scene<T>() where T : SceneManager
		{
			// The MainCamera tag lets Camera.main find this camera. The InputDispatcher on it is
			// the one that the click tests reach through InputDispatcher.instance.
			var cameraObject = new GameObject("Main Camera");
			cameraObject.tag = "MainCamera";
			cameraObject.AddComponent<Camera>().orthographic = true;
			cameraObject.AddComponent<InputDispatcher>();
			var root = new GameObject("Scene");
			T manager = root.AddComponent<T>();
			// The manager's sceneRoot is the same object it sits on.
			manager.sceneRoot = root;
			return manager;
		}

		/// <summary>A GUI prefab of the given element type, registered in Resources and in the GameManager's GUIResources table of that kind.</summary>
		public static GameObject Gui<T>(string kind, System.Action<GameObject> build = null) where T : UI_Element
		{
			// The object is named after the type, so for Menu_Pause of kind Menus the path becomes
			// GUI/Menus/Default/Menu_Pause.
			var go = new GameObject(typeof(T).Name);
			go.AddComponent<FadableObject>();
			go.AddComponent<T>();
			// build runs before registration, so the registered prefab already holds the children
			// and fields that build adds.
			if(build != null)
				build(go);
			string path = "GUI/" + kind + "/Default/" + go.name;
			EngineHost.RegisterResource(path, go);
			// Needs the GUIResources created by the boot, so it works only after Flow.Start. The
			// table is the public field named by kind in lower case, e.g. "Menus" gives menus.
			GUIResources resources = Object.FindObjectOfType<GUIResources>();
			FieldInfo table = typeof(GUIResources).GetField(kind.ToLower());
			// When the field is null, a new data with three empty arrays is made; only
			// defaultArray gets the new row.
			var data = (GUIResources.GUIResourceData)table.GetValue(resources) ?? new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);
			// Append yields a new array holding the old rows plus one row pairing the element
			// type's full name with its resource path.
			data.defaultArray = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(data.defaultArray, new RowSS(typeof(T).ToString(), path)));
			// The whole data is written back, so the new array stays in the table whether GetValue
			// handed out a copy or not.
			table.SetValue(resources, data);
			return go;
		}

		/// <summary>A scene object on the Default layer with a collider, at the given position.</summary>
		public static Clicks Target(Vector3 position)
		{
			// At z 10 in front of the orthographic main camera at the origin, the target lies
			// under the screen centre, where the click tests press; the BoxCollider lets that
			// click hit it.
			var go = new GameObject("Target");
			go.transform.position = position;
			go.AddComponent<BoxCollider>();
			return go.AddComponent<Clicks>();
		}

		/// <summary>The left button pressed and released at a screen point, a frame each.</summary>
		public static void Click(float x, float y)
		{
			// Pressing and releasing take one frame of 1/30 s each, so two clicks in a row fall
			// about 0.07 s apart, close enough for the second to count as a double-click.
			Input.SetMousePosition(new Vector3(x, y, 0f));
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
		}

		/// <summary>The pause, settings, diary and plot-card menus as GUI prefabs.</summary>
		public static void Menus()
		{
			// The pause menu has no wiring; the tests only open it, close it and call its methods.
			Gui<Menu_Pause>("Menus");
			// The settings menu gets buttons, sliders, a toggle and audio sources, so opening and
			// cancelling it have every field they touch.
			Gui<Menu_Settings>("Menus", go =>
			{
				var menu = go.GetComponent<Menu_Settings>();
				menu.okBtn = Element<UI_Button>(go, "Ok");
				menu.cancelBtn = Element<UI_Button>(go, "Cancel");
				menu.sfxSlider = go.AddComponent<SliderAudioVolume>();
				menu.musicSlider = Child(go, "Music").AddComponent<SliderAudioVolume>();
				menu.windowedToggle = go.AddComponent<UIToggle>();
				menu.sfxSource = Child(go, "Sfx").AddComponent<AudioSourceExtended>();
				menu.musicSource = Child(go, "MusicSource").AddComponent<AudioSourceExtended>();
			});
			// The diary gets a text sheet and a photo sheet with four photos, each with a sprite
			// and a Story label; the diary test reads the fourth photo's sprite name and its
			// label's TextLocalize key.
			Gui<Menu_Diary>("Menus", go =>
			{
				var menu = go.GetComponent<Menu_Diary>();
				menu.questName = Child(go, "Quest").AddComponent<UILabel>();
				menu.textSheet = Child(go, "Text").AddComponent<MDiary_TextSheet>();
				menu.textSheet.text = Child(menu.textSheet.gameObject, "Story").AddComponent<UILabel>();
				MDiary_PhotoSheet sheet = menu.photoSheet = Child(go, "Photos").AddComponent<MDiary_PhotoSheet>();
				sheet.text = Child(sheet.gameObject, "Story").AddComponent<UILabel>();
				var photos = new MDiary_Photo[4];
				for(int i = 0; i < 4; i++)
				{
					photos[i] = Child(sheet.gameObject, "Photo" + i).AddComponent<MDiary_Photo>();
					photos[i].photo = photos[i].gameObject.AddComponent<UISprite>();
					photos[i].label = Child(photos[i].gameObject, "Story").AddComponent<UILabel>();
				}
				sheet.photo1 = photos[0];
				sheet.photo2 = photos[1];
				sheet.photo3 = photos[2];
				sheet.photo4 = photos[3];
			});
			// The plot-card menu is on the GUI layer with a collider at depth 1, so GuiClick
			// through the GUI camera hits it. Its 0.5 s open clip is expected to have stopped
			// after 20 frames.
			Gui<Menu_PlotCards>("Menus", go =>
			{
				go.layer = LayerMask.NameToLayer("GUI");
				go.AddComponent<BoxCollider>().center = new Vector3(0f, 0f, 1f);
				go.GetComponent<Menu_PlotCards>().openAnimation = Clip(0.5f);
				UI_PlotCards cards = go.GetComponent<Menu_PlotCards>().cards = go.AddComponent<UI_PlotCards>();
				// Only the old card root is given to UI_PlotCards.
				cards.oldCard = new UI_PlotCards.Card { root = Child(go, "OldCard") };
			});
		}

		/// <summary>A HUD_Base with its pause and diary buttons and a message node, on the GUI layer before the GUI camera.</summary>
		public static HUD_Base Hud()
		{
			// On the GUI layer, the HUD is what the GUI camera sees; the pause and diary buttons
			// sit at x -2 and 2, so GuiClick projects them to different screen points.
			var go = new GameObject("HUD");
			go.layer = LayerMask.NameToLayer("GUI");
			go.AddComponent<FadableObject>();
			HUD_Base hud = go.AddComponent<HUD_Base>();
			hud.pause = Button(go, "Pause", new Vector3(-2f, 0f, 1f));
			hud.diary = Button(go, "Diary", new Vector3(2f, 0f, 1f));
			hud.messageNode = Element<UI_NodeMessage>(go, "Messages");
			return hud;
		}

		static UI_ButtonAnimatedHideable Button(GameObject parent, string name, Vector3 position)
		{
			// The collider added after the element makes a GUI click on the button reach it.
			var button = Element<UI_ButtonAnimatedHideable>(parent, name);
			button.transform.position = position;
			button.gameObject.AddComponent<BoxCollider>();
			return button;
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.layer = parent.layer;
			// The child takes the parent's layer, so elements under the GUI-layer HUD and menus
			// stay on the GUI layer.
			go.transform.parent = parent.transform;
			return go;
		}

		static T Element<T>(GameObject parent, string name) where T : UI_Element
		{
			GameObject go = Child(parent, name);
			go.AddComponent<FadableObject>();
			return go.AddComponent<T>();
		}

		public static void GuiClick(Component target)
		{
			// Projects through the GUI camera, not the main camera, since the HUD and menus are on
			// the GUI layer.
			Vector3 point = GameManager.GUICamera.WorldToScreenPoint(target.transform.position);
			Click(point.x, point.y);
		}

		public static void Key(KeyCode key)
		{
			// Like Click, the key is held one frame of 1/30 s and released the next.
			Input.SetKey(key, true);
			EngineHost.Frame(1f / 30f);
			Input.SetKey(key, false);
			EngineHost.Frame(1f / 30f);
		}

		/// <summary>An animation clip of the given length (a scene fade).</summary>
		public static AnimationClip Clip(float length)
		{
			// legacy is set so the clip can play on a legacy Animation component; the name is e.g.
			// Fade0.5.
			var clip = new AnimationClip { name = "Fade" + length, legacy = true };
			// A flat curve on localPosition.z from 0 to length sets the clip's length without
			// moving the object.
			clip.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 0f)));
			return clip;
		}

		/// <summary>The achievements the GameManager object's AchievementsManager holds, cached as its Init does.</summary>
		public static void Achievements(params AchievementsManager.AchievementInfo[] achievements)
		{
			var manager = Object.FindObjectOfType<AchievementsManager>();
			// OfType splits the given list by type into the two arrays the manager checks; each
			// achievement lands in the array matching its type.
			manager.achievements_FinishScene = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<AchievementsManager.Ach_FinishScene>(achievements));
			manager.achievements_AccumInScene = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<AchievementsManager.Ach_AccumInScene>(achievements));
			// CacheAchArray gets the full list in the given order.
			manager.CacheAchArray(achievements);
		}

		/// <summary>The achievements saved in Stats/GlobalStats.xml (after a save, when now is set).</summary>
		public static string[] Awarded(bool now = false)
		{
			// Without now only achievements already saved are read; with now everything is saved
			// first, so the list shows those awarded so far in the scene.
			if(now)
				ProfileManager.SaveAll();
			// The IDs come back in the order the file stores them, which the tests compare
			// exactly.
			return Load<GlobalStats>("Stats/GlobalStats.xml").achInfos.ConvertAll(a => a.achID).ToArray();
		}

		public static bool Playing(string clip)
		{
			// Matches by clip name, not resource path: the clip registered under SFX_BreakingNews
			// is named Rain, so Playing("Rain") finds the ambience.
			return System.Array.Exists(Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying && a.clip != null && a.clip.name == clip);
		}

		public static T Load<T>(string relative)
		{
			// Reads the file from the persistent data folder and deserializes it as XML into T.
			return UsefulBase.SerializationBase.XmlSerialization.Deserialize<T>(File.ReadAllText(DataFile(relative)));
		}

		public static string DataFile(string relative) { return Path.Combine(Application.persistentDataPath, relative); }

		/// <summary>Runs frames until the scene is loaded and its manager is ready.</summary>
		public static void RunUntilReady(string scene)
		{
			// The level name and the manager's readiness must hold together; if they never do, the
			// failure message names the scene.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == scene && SceneManager.IsReady(), 200, 0.1f), "scene " + scene + " did not become ready");
		}

		/// <summary>Ends the current scene as the player does: a mini-game won (its onComplete), a story's continue button (EndScene).</summary>
		public static void FinishScene()
		{
			// A story scene ends at once through EndScene. Any other manager is cast to
			// SceneManager_MiniGames, so a different type throws InvalidCastException.
			SceneManager manager = SceneManager.Instance();
			if(manager is SceneManager_StoryScene)
				((SceneManager_StoryScene)manager).EndScene();
			else
			{
				var miniGame = (SceneManager_MiniGames)manager;
				// onComplete is null until the mini-game sets it, so the wait lasts up to 30
				// frames before calling it.
				Assert.True(EngineHost.RunUntil(() => miniGame.onComplete != null, 30));
				miniGame.onComplete();
			}
		}

		/// <summary>The current mini-game's best score of this play, as a mini-game keeps it.</summary>
		public static void Score(int score)
		{
			// Writes the private scoreBest of the current scene's manager, which the stats tests
			// then expect as BestScore.
			typeof(SceneManager_MiniGames).GetField("scoreBest", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(SceneManager.Instance(), score);
		}
	}

	/// <summary>
	/// Every test checks EngineHost.Exceptions at its end, so an exception thrown during any frame
	/// fails it even when the other assertions pass.
	/// </summary>
	public class SceneFlowTests
	{
		[Fact]
		public void PlayGoesFromTheMenuThroughStoriesAndScenesBackToTheMenu()
		{
			BehindCheckGameManager gameManager = Flow.Start();
			// With a story after the first ordered scene, play runs Story (before), Find, Story
			// (after), MiniGame, then back to the menu.
			gameManager.scenes.ScenesOrdered[0].storyAfter = new[] { new GameManager.StoryScene { sceneName = Flow.Story } };

			GameManager.ToNextScene();
			// Right after ToNextScene the loading screen is open; once the story is ready it is
			// destroyed.
			Assert.True(Object.FindObjectOfType<Screen_Loading>().isOpened);
			Flow.RunUntilReady(Flow.Story);
			Assert.Null(Object.FindObjectOfType<Screen_Loading>());
			Assert.Equal(GameManager.CurrentSceneType.StoryBefore, GameManager.currentSceneType);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.Find);
			Assert.Equal(GameManager.CurrentSceneType.Playing, GameManager.currentSceneType);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.Story);
			Assert.Equal(GameManager.CurrentSceneType.StoryAfter, GameManager.currentSceneType);
			// The Find scene counts as finished already during the story after it, before MiniGame
			// is played.
			Assert.Equal(1, ProfileManager.FinishedScenes);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.MiniGame);
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));

			Assert.Equal(GameManager.CurrentSceneType.MainMenu, GameManager.currentSceneType);
			Assert.Equal(2, ProfileManager.FinishedScenes);
			// The count of 2 is also saved in Ann's stats file, not only kept in ProfileManager.
			Assert.Contains("<ScenesFinished>2</ScenesFinished>", File.ReadAllText(Flow.DataFile("Stats/Players/Ann_Stats.xml")));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void APlayedSceneBeginsRunsCountsItsStatsAndEnds()
		{
			// With one scene finished and LastScene 1, EnterMiniGame leads to MiniGame. The 0.5 s
			// fade clips make the fade-in measurable below.
			BehindCheckGameManager gameManager = Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			gameManager.fadeSceneIn = Flow.Clip(0.5f);
			gameManager.fadeSceneOut = Flow.Clip(0.5f);
			// A one-minute, one-channel clip at 44100 Hz keeps playing for the whole test.
			AudioClip music = AudioClip.Create("Theme", 44100 * 60, 1, 44100, false);
			EngineHost.RegisterResource("Audio/SFX/SFX_BreakingNews", AudioClip.Create("Rain", 44100 * 60, 1, 44100, false));
			var source = new GameObject("PointSource");
			source.AddComponent<AudioSource>();
			source.AddComponent<AudioSourceExtended>();
			// The pooled prefab supplies point sources for the ambience sound.
			AudioManager.Instance.pointSourcePrefab = EngineHost.MakePrefab(source).AddComponent<PoolInterface>();
			int started = 0, finished = 0;
			float fadedInAt = 0f;
			// Listening before the scene loads lets the start event be counted; the finish
			// listener is added after the load.
			Messenger.AddListener(GameEvent.OnSceneStarted.ToString(), () => started++);

			SceneManager_MiniGames miniGame = null;
			Flow.EnterMiniGame(manager =>
			{
				miniGame = manager;
				manager.musicClips = new[] { music };
				manager.ambience = "SFX_BreakingNews";
			});
			// Taken once the scene is ready, so the fade-in measured below starts here.
			float readyAt = Time.unscaledTime;
			miniGame.onSceneBeginFinished += () => fadedInAt = Time.unscaledTime;
			Messenger.AddListener(GameEvent.OnSceneFinished.ToString(), () => finished++);
			EngineHost.RunFrames(20);
			Assert.Equal(1, started);
			// With a 0.5 s fade-in clip, the begin-finished event comes more than 0.3 s after the
			// scene was ready.
			Assert.True(fadedInAt - readyAt > 0.3f);
			Assert.True(MusicManager.isPlaying);
			Assert.True(Flow.Playing("Rain"));
			Flow.Score(7);
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));

			Assert.Equal(1, finished);
			// After the menu returns, neither the music nor the Rain ambience is still playing.
			Assert.False(MusicManager.isPlaying || Flow.Playing("Rain"));
			SceneStats stats = ProfileManager.playerStats.GetSceneStats(1, Flow.MiniGame);
			Assert.Equal(new[] { 1, 1, 7 }, new[] { stats.nStart, stats.nFinish, stats.bestScore });
			// One play gives equal shortest and longest times, longer than 0.3 s because of the
			// fade-in.
			Assert.True(stats.minTime > 0.3f && stats.minTime == stats.maxTime);
			string saved = File.ReadAllText(Flow.DataFile("Stats/Players/Ann_Stats.xml"));
			// The scene's stats are saved as attributes of one element with its ID and name.
			Assert.Contains("StartCount=\"1\" FinishCount=\"1\" BestScore=\"7\" ID=\"1\" Name=\"Chapter1_MiniGame\"", saved);

			// Destroying the game manager's object, then running a frame, makes the session times
			// land in the file: one session gives equal min and max, and minConsumedTime equals
			// the scene's time.
			Object.Destroy(gameManager.gameObject);
			EngineHost.Frame(0.1f);
			PlayerStats final = Flow.Load<PlayerStats>("Stats/Players/Ann_Stats.xml");
			Assert.True(final.minSessionTime > 0f && final.minSessionTime == final.maxSessionTime);
			Assert.Equal(stats.minTime, final.minConsumedTime);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FinishingASceneOnASideAndQuickCountersAwardAchievementsOnce()
		{
			// CurrentMoral Good selects the Good side, so of the two finish-scene achievements for
			// MiniGame only MINIGAME_GOOD may be awarded.
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene><CurrentMoral>Good</CurrentMoral>");
			Flow.Achievements(
				new AchievementsManager.Ach_FinishScene { apiName = "MINIGAME_GOOD", scene = Flow.MiniGame, side = ChosenSide.Good },
				new AchievementsManager.Ach_FinishScene { apiName = "MINIGAME_EVIL", scene = Flow.MiniGame, side = ChosenSide.Evil },
				new AchievementsManager.Ach_AccumInScene { apiName = "THREE_MISSES", itemsKey = "TORPEDOESMISS", targetCount = 3,
					comparationMode = AchievementsManager.CounterComparationMode.GreaterOrEqual, timeout = 1f });

			GameManager.ToNextScene();
			Flow.RunUntilReady(Flow.MiniGame);
			// Four misses with ten frames between; three inside the 1 s window reach the target,
			// and the fourth does not award THREE_MISSES again.
			for(int i = 0; i < 4; i++)
			{
				Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), "TORPEDOESMISS", 1);
				EngineHost.RunFrames(10);
			}
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));

			// The counter awards during play, the finish-scene achievement at the end, hence this
			// order.
			Assert.Equal(new[] { "THREE_MISSES", "MINIGAME_GOOD" }, Flow.Awarded());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ClicksOnASceneObjectReachItAndTheSceneManagersCallbacks()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			Clicks target = null;
			// The target is made in build, so it belongs to the loaded MiniGame scene.
			Flow.EnterMiniGame(manager => target = Flow.Target(new Vector3(0f, 0f, 10f)));
			var calls = new System.Collections.Generic.List<string>();
			// go ? go.name : "" uses Unity's object truth test, logging an empty name when the
			// press hit nothing.
			InputDispatcher.instance.onPressCallback += go => calls.Add("press " + (go ? go.name : ""));
			InputDispatcher.instance.onReleaseCallback += go => calls.Add("release " + (go ? go.name : ""));
			InputDispatcher.instance.onClickCallback += go => calls.Add("click " + (go ? go.name : ""));

			// The first click at the screen centre hits the target: one OnClick and the press,
			// release and click callbacks in that order.
			Flow.Click(Screen.width / 2, Screen.height / 2);
			Assert.Equal(new[] { 1, 0 }, new[] { target.clicks, target.doubleClicks });
			Assert.Equal(new[] { "press Target", "release Target", "click Target" }, calls.ToArray());
			// A second click right after counts as a double-click, and clicks stays 1.
			Flow.Click(Screen.width / 2, Screen.height / 2);
			Assert.Equal(new[] { 1, 1 }, new[] { target.clicks, target.doubleClicks });
			EngineHost.RunFrames(10);
			// Ten frames later a click at (10, 10) misses the target: no counter changes, and the
			// click callback gets no object.
			Flow.Click(10, 10);
			Assert.Equal(new[] { 1, 1 }, new[] { target.clicks, target.doubleClicks });
			Assert.Equal("click ", calls[calls.Count - 1]);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void EscPausesThePauseMenuLeadsOnAndTheDiaryAndPlotCardsOpenAndClose()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			HUD_Base hud = null;
			Flow.Menus();
			Flow.EnterMiniGame(manager => hud = Flow.Hud());

			// Esc opens the pause menu, sets the game pause and stops time with timeScale 0.
			Flow.Key(KeyCode.Escape);
			Menu_Pause pause = GUIManager.GetOpenedMenu<Menu_Pause>();
			Assert.True(pause != null && hud.isPauseOpened && GamePause.IsActive());
			Assert.Equal(0f, Time.timeScale);
			// Opening settings deactivates the pause menu; cancelling settings closes it and
			// brings the pause menu back.
			pause.OpenSettingsMenu();
			Assert.False(pause.IsActive());
			GUIManager.GetOpenedMenu<Menu_Settings>().OnCancelClicked();
			Assert.True(pause.IsActive() && GUIManager.GetOpenedMenu<Menu_Settings>() == null);
			// A second Esc closes the pause menu and restores timeScale 1.
			Flow.Key(KeyCode.Escape);
			Assert.True(GUIManager.GetOpenedMenu<Menu_Pause>() == null && !hud.isPauseOpened);
			Assert.Equal(1f, Time.timeScale);

			Flow.GuiClick(hud.diary);
			Menu_Diary diary = GUIManager.GetOpenedMenu<Menu_Diary>();
			// The diary opens without pausing the game, on the text sheet.
			Assert.True(diary != null && hud.isDiaryOpened && !GamePause.IsActive());
			Assert.True(diary.textSheet.gameObject.activeSelf && !diary.photoSheet.gameObject.activeSelf);
			// The text key is the scene name plus _story.
			Assert.Equal("Chapter1_MiniGame_story", diary.textSheet.text.GetComponent<TextLocalize>().key);
			diary.OnPressCloseButton();
			Assert.False(hud.isDiaryOpened);
			// In photo mode the photos take the given sprite names; each label key is the scene
			// name, an underscore and the sprite name, e.g. Chapter1_MiniGame_d.
			diary.SetData(System.Array.ConvertAll(new[] { "a", "b", "c", "d" }, n => new SpriteDrawData { spriteName = n }), Menu_Diary.DiaryMode.Photos);
			GUIManager.OpenMenu(diary);
			Assert.True(diary.photoSheet.gameObject.activeSelf && !diary.textSheet.gameObject.activeSelf);
			Assert.Equal("d", diary.photoSheet.photo4.photo.spriteName);
			Assert.Equal("Chapter1_MiniGame_d", diary.photoSheet.photo4.label.GetComponent<TextLocalize>().key);
			diary.OnPressCloseButton();

			// GetMenu fetches the menu without opening it; Set chooses the open mode before
			// OpenMenu.
			Menu_PlotCards cards = GUIManager.GetMenu<Menu_PlotCards>();
			cards.Set(Menu_PlotCards.ShowMode.Open);
			GUIManager.OpenMenu(cards, 0, null, null);
			// Opening plays the 0.5 s open clip, which has stopped 20 frames later; a click on the
			// menu's collider then closes it.
			Assert.True(cards.GetComponent<Custom.AnimationExt>().IsPlaying());
			EngineHost.RunFrames(20);
			Assert.False(cards.GetComponent<Custom.AnimationExt>().IsPlaying());
			Flow.GuiClick(cards);
			Assert.Null(GUIManager.GetOpenedMenu<Menu_PlotCards>());

			// Leaving for the main menu from the pause menu puts timeScale back to 1.
			Flow.GuiClick(hud.pause);
			GUIManager.GetOpenedMenu<Menu_Pause>().ToMainMenu();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));
			Assert.Equal(1f, Time.timeScale);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void EscOverAHelpsPauseStacksThePauseMenuAndQuitLeavesTheSceneUnfinished()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			HUD_Base hud = null;
			Flow.Menus();
			Flow.EnterMiniGame(manager => hud = Flow.Hud());

			// A pause already active before Esc: Esc opens the pause menu over it, and the second
			// Esc closes the menu.
			GamePause.SetActive(true);
			Flow.Key(KeyCode.Escape);
			Assert.True(hud.isPauseOpened);
			Flow.Key(KeyCode.Escape);
			Assert.False(hud.isPauseOpened);
			// Closing the menu keeps the earlier pause: GamePause stays active and time stays
			// stopped until it is cleared.
			Assert.True(GamePause.IsActive() && Time.timeScale == 0f);
			GamePause.SetActive(false);
			Assert.Equal(1f, Time.timeScale);

			Flow.GuiClick(hud.pause);
			// Quitting from the pause menu asks the host to quit, and the scene counts one start
			// and no finish.
			GUIManager.GetOpenedMenu<Menu_Pause>().QuitGame();
			Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 100, 0.1f));
			SceneStats stats = ProfileManager.playerStats.GetSceneStats(1, Flow.MiniGame);
			Assert.Equal(new[] { 1, 0 }, new[] { stats.nStart, stats.nFinish });
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AnExitWhileTheSceneEndsEndsItOnceAndLeadsToTheMenu()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			Flow.EnterMiniGame(manager => { });

			// Finishing starts the scene's end; once the manager is no longer ready, OpenMainMenu
			// is called while that end is under way, and the menu is still reached without
			// exceptions.
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => !SceneManager.IsReady(), 30));
			GameManager.OpenMainMenu();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheLoadingScreenHoldsALoadedSceneForTheEndDelayAndReloadStartsItAgain()
		{
			BehindCheckGameManager gameManager = Flow.Start();
			// A one-second hold; the game manager is also moved under another kept root to check
			// that both survive the loads.
			gameManager.loadingScreenEndDelay = 1f;
			// The loader's root sits under another kept root object.
			var holder = new GameObject("Holder");
			Object.DontDestroyOnLoad(holder);
			gameManager.transform.parent = holder.transform;

			GameManager.ToNextScene();
			// Time is taken once the loader has finished but before the scene is activated.
			Assert.True(EngineHost.RunUntil(() => Loading.SceneLoader.IsFinished(), 100));
			float loadedAt = Time.unscaledTime;
			// A load asked for before the loaded scene is activated is ignored.
			Loading.SceneLoader.LoadScene(Flow.Find, false);
			// Loading screen still open, main menu still loaded: the loaded scene waits for the
			// end delay.
			Assert.True(Object.FindObjectOfType<Screen_Loading>().isOpened);
			Assert.Equal(Program.MainMenu, Application.loadedLevelName);
			// The scene that arrives is Story, not the Find asked for above, and it arrives at
			// least the 1 s delay after loading finished.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Flow.Story, 100));
			Assert.True(Time.unscaledTime - loadedAt >= 1f);
			Assert.Null(Object.FindObjectOfType<Screen_Loading>());

			Flow.RunUntilReady(Flow.Story);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.Find);
			// Keeps the first Find manager, so the reload can be seen as a new instance of the
			// same scene.
			SceneManager first = SceneManager.Instance();
			EngineHost.RunFrames(2);
			GameManager.ReloadScene();
			Assert.True(EngineHost.RunUntil(() => SceneManager.IsReady() && SceneManager.Instance() != first, 200, 0.1f));
			Assert.Equal(Flow.Find, Application.loadedLevelName);
			EngineHost.RunFrames(2);
			// The reload counts as a second start of Find, scene 0 in the stats.
			Assert.Equal(2, ProfileManager.playerStats.GetSceneStats(0, Flow.Find).nStart);
			// The kept holder outlives the loads.
			Assert.False(holder == null);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ScenesLoadOnlyUpToTheFrontierAndAReplayReturnsToTheMenu()
		{
			// With no scene finished, LastScene 1 lies past the frontier: after 30 frames of 0.1 s
			// nothing loads, the menu stays and LastPlayedScene reads 0.
			BehindCheckGameManager gameManager = Flow.Start("<ScenesFinished>0</ScenesFinished><LastScene>1</LastScene>");
			GameManager.ToNextScene();
			EngineHost.RunFrames(30, 0.1f);
			Assert.True(Loading.SceneLoader.IsNotLoading() && Application.loadedLevelName == Program.MainMenu);
			Assert.Equal(0, ProfileManager.LastPlayedScene);

			ProfileManager.FinishedScenes = 2;
			// With two scenes finished, scene 0 replays with its story after it.
			gameManager.scenes.ScenesOrdered[0].storyAfter = new[] { new GameManager.StoryScene { sceneName = Flow.Story } };
			GameManager.ToNextScene();
			Flow.RunUntilReady(Flow.Story);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.Find);
			Flow.FinishScene();
			Flow.RunUntilReady(Flow.Story);
			Assert.Equal(GameManager.CurrentSceneType.StoryAfter, GameManager.currentSceneType);
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));
			// A replay of an earlier scene leaves FinishedScenes at 2.
			Assert.Equal(2, ProfileManager.FinishedScenes);

			// Choosing scene 1 replays MiniGame, after which both counts are unchanged.
			ProfileManager.LastPlayedScene = 1;
			GameManager.ToNextScene();
			Flow.RunUntilReady(Flow.MiniGame);
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));
			Assert.Equal(new[] { 2, 1 }, new[] { ProfileManager.FinishedScenes, ProfileManager.LastPlayedScene });
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ReplaysKeepTheBestScoreAndTheShortestAndLongestTimes()
		{
			// Two finished scenes and LastScene 1 make each ToNextScene replay MiniGame.
			Flow.Start("<ScenesFinished>2</ScenesFinished><LastScene>1</LastScene>");
			// Each pair is a score and a frame count: score 7 over 10 frames, then score 3 over 40
			// frames.
			foreach(int[] play in new[] { new[] { 7, 10 }, new[] { 3, 40 } })
			{
				GameManager.ToNextScene();
				Flow.RunUntilReady(Flow.MiniGame);
				Flow.Score(play[0]);
				EngineHost.RunFrames(play[1]);
				Flow.FinishScene();
				Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));
			}

			// MiniGame is the only entry in the saved scene stats.
			SceneStats stats = Flow.Load<PlayerStats>("Stats/Players/Ann_Stats.xml").sceneStats[0];
			Assert.Equal(new[] { 2, 2, 7 }, new[] { stats.nStart, stats.nFinish, stats.bestScore });
			// The plays differ by 30 frames, expected as about one second between the shortest and
			// longest times; the best score stays 7.
			Assert.InRange(stats.maxTime - stats.minTime, 0.9f, 1.1f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CountersAwardOnlyInsideTheirWindowModeAndScene()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			var atLeast = AchievementsManager.CounterComparationMode.GreaterOrEqual;
			// SLOW needs three A within 1 s; SINGLE needs one B broadcast of 2 without adding;
			// AT_END is checked only at finish; ELSEWHERE counts only in scenes whose name begins
			// with Chapter1_FindObjects.
			Flow.Achievements(
				new AchievementsManager.Ach_AccumInScene { apiName = "SLOW", itemsKey = "A", targetCount = 3, comparationMode = atLeast, timeout = 1f },
				new AchievementsManager.Ach_AccumInScene { apiName = "SINGLE", itemsKey = "B", targetCount = 2, dontAccum = true },
				new AchievementsManager.Ach_AccumInScene { apiName = "AT_END", itemsKey = "C", targetCount = 2, comparationMode = atLeast, checkOnFinishScene = true },
				new AchievementsManager.Ach_AccumInScene { apiName = "ELSEWHERE", itemsKey = "C", targetCount = 1, comparationMode = atLeast,
					checkSpecifiedScene = true, specifiedScenePrefix = Flow.Find });

			GameManager.ToNextScene();
			Flow.RunUntilReady(Flow.MiniGame);
			// Each broadcast is followed by 9 frames of 1/15 s, 0.6 s in all, so the three A
			// arrive at 0, 1.8 and 3.6 s, never three within 1 s.
			foreach(var item in new[] { ("A", 1), ("B", 1), ("C", 1), ("A", 1), ("B", 1), ("C", 1), ("A", 1), ("B", 2) })
			{
				Messenger.Broadcast<string, int>(GameEvent.OnAccumItem.ToString(), item.Item1, item.Item2);
				EngineHost.RunFrames(9, 0.2f / 3f);
			}
			// Before the finish only SINGLE is awarded, through the B of 2; AT_END has its two C
			// but waits for the end of the scene.
			Assert.Equal(new[] { "SINGLE" }, Flow.Awarded(true));
			Flow.FinishScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 200, 0.1f));

			// After the finish AT_END is added; ELSEWHERE never is, since the scene is MiniGame.
			Assert.Equal(new[] { "SINGLE", "AT_END" }, Flow.Awarded());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FastClicksLockTheCursorOnlyWhileAllowedAndADragIsNoClick()
		{
			Flow.Start("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>");
			Clicks target = null;
			Flow.EnterMiniGame(manager =>
			{
				// Set in build, so the dispatcher of the MiniGame scene has an inactiveTime of 1
				// s.
				Object.FindObjectOfType<InputDispatcher>().inactiveTime = 1f;
				target = Flow.Target(new Vector3(0f, 0f, 10f));
			});
			int released = 0;
			InputDispatcher.instance.onReleaseCallback += go => released++;
			// Six clicks at the centre, each followed by 8 frames.
			System.Action sixClicks = () =>
			{
				for(int i = 0; i < 6; i++)
				{
					Flow.Click(Screen.width / 2, Screen.height / 2);
					EngineHost.RunFrames(8);
				}
			};

			// With canLockCursor off, six fast clicks never lock the cursor.
			sixClicks();
			Assert.False(InputDispatcher.isCursorLocked);
			InputDispatcher.canLockCursor = true;
			int unlocked = target.clicks;
			// With locking allowed, the same clicks lock the cursor and make it Inactive.
			sixClicks();
			Assert.True(InputDispatcher.isCursorLocked);
			Assert.Equal(UI_Cursor.CursorState.Inactive, UI_Cursor.State);
			// The click that locks and the one after it reach no object.
			Assert.Equal(unlocked + 4, target.clicks);
			// After 30 frames the lock ends and the cursor returns to Default.
			EngineHost.RunFrames(30);
			Assert.False(InputDispatcher.isCursorLocked);
			Assert.Equal(UI_Cursor.CursorState.Default, UI_Cursor.State);

			int clicks = target.clicks + target.doubleClicks;
			// A press, a 10-pixel move and a release form a drag.
			Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMousePosition(new Vector3(Screen.width / 2 + 10, Screen.height / 2, 0f));
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
			// Twelve clicks and the drag give 13 releases; the drag adds no click or double-click
			// to the target.
			Assert.Equal(13, released);
			Assert.Equal(clicks, target.clicks + target.doubleClicks);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ASceneStartedDirectlyRunsAgainAndSavesNothing()
		{
			// Starts with no boot: a reset host, a new data folder, the src folder and the scene
			// order.
			EngineHost.Reset();
			string data = Boot.NewDataFolder();
			EngineHost.SetDataPaths(Path.Combine(Program.FindRoot(), "src"), data);
			EngineHost.BuildScenes.AddRange(Program.SceneOrder);
			EngineHost.RegisterScene(Flow.MiniGame, () =>
			{
				// The scene makes its own game manager, as a game started from this scene does.
				Program.BuildFirstScene<BehindCheckGameManager>();
				Flow.Scene<SceneManager_MiniGames>().gameObject.AddComponent<MessagesDataBase>();
			});
			// Loads MiniGame directly instead of arriving from the menu.
			Application.LoadLevel(Flow.MiniGame);
			Flow.RunUntilReady(Flow.MiniGame);
			SceneManager first = SceneManager.Instance();
			Flow.FinishScene();
			// Finishing loads the same scene again with a new manager instead of going to the
			// menu.
			Assert.True(EngineHost.RunUntil(() => SceneManager.IsReady() && SceneManager.Instance() != first, 200, 0.1f));

			Assert.False(GameManager.StartedCorrectly);
			Assert.Equal(Flow.MiniGame, Application.loadedLevelName);
			// No player stats file is written.
			Assert.Empty(Directory.GetFiles(Path.Combine(data, "Stats", "Players")));
			Assert.Empty(EngineHost.Exceptions);
		}
	}

	/// <summary>A scene object's receiver of the dispatcher's messages.</summary>
	public class Clicks : MonoBehaviour
	{
		/// <summary>
		/// Counters that the dispatcher's OnClick and OnDoubleClick messages raise, read by the
		/// click tests.
		/// </summary>
		public int clicks, doubleClicks;
		void OnClick() { clicks++; }
		void OnDoubleClick() { doubleClicks++; }
	}
}
