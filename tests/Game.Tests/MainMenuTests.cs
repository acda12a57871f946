/*
 * Builds the start scene and its GUI prefabs in code under the EngineHost test host, then drives
 * the main menu through clicks, key presses, typed text and frames. StartScene.Boot resets the
 * host and Messenger and registers a main menu builder, which configures the first-scene game
 * manager, registers the dialog and screen prefabs and builds the scene objects. Every later scene
 * gets a callback that only records its name in loaded. ToMenu runs frames until Play is wired,
 * and Profiles writes the statistics XML read from persistent data. MainMenuTests use these to
 * check profiles, settings, localization, the demo notice and clamping of saved data.
 */
using System.IO;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start scene built in code as the scene holds it (scene manager, parallax, quests, timer, input dispatcher,
	/// HUD_StartScene with its buttons and windows), and the GUI prefabs GUIResources lists (dialogs and screens).
	/// </summary>
	class StartScene
	{
		/// <summary>
		/// One frame step at 30 frames a second; Wait turns seconds into frames with it.
		/// </summary>
		public const float Dt = 1f / 30f;

		public SceneManager_StartScene manager;
		public HUD_StartScene hud;
		/// <summary>
		/// Kept so tests can click the menu buttons directly.
		/// </summary>
		public UI_ButtonToggle play, chapters, settings, exit;
		public UI_Button profilesBtn;
		public UILabel welcome;
		/// <summary>
		/// Name of the level loaded after the menu, set by the callbacks of the later scenes; tests
		/// poll for it becoming non-null to know that a scene was started.
		/// </summary>
		public string loaded;

		/// <summary>Boots behind the Steam check with the given persistent data and builds the start scene in the main menu.</summary>
		public static StartScene Boot(string data = null, bool showLogo = false, bool demo = false, string dataPath = null)
		{
			// A null data argument means a fresh empty persistent folder, which the game treats as
			// a first run.
			string folder = data ?? Tests.Boot.NewDataFolder();
			// The first scene: the GameManager object (as the start builds it) and the start scene's own objects.
			var scene = new StartScene();
			// Reset together with Messenger.Cleanup lets a second Boot within one test start from
			// a clean host with no listeners left from the previous scene.
			EngineHost.Reset();
			Messenger.Cleanup();
			// Game data comes from the repository's src folder unless a test passes its own copy,
			// as the language test does.
			EngineHost.SetDataPaths(dataPath ?? Path.Combine(Program.FindRoot(), "src"), folder);
			EngineHost.BuildScenes.AddRange(Program.SceneOrder);
			EngineHost.RegisterScene(Program.MainMenu, () =>
			{
				// The returned manager is configured only when it is non-null; the GUI and scene
				// are built either way.
				BehindCheckGameManager gm = Program.BuildFirstScene<BehindCheckGameManager>();
				if(gm != null)
				{
					// The scene data as the inspector holds it: images, and the first scene in the demo.
					gm.showLogo = showLogo;
					gm.isDemo = demo;
					gm.loadingScreenEndDelay = 0.5f;
					// Every playable scene gets an empty sprite reference, so the scene list needs
					// no atlas.
					foreach(GameManager.PlayableScene s in gm.scenes.chapters.SelectMany(c => c.scenes))
						s.image = new SpriteDrawData { atlasName = "", spriteName = "" };
					gm.scenes.chapters[0].scenes[0].useInDemo = true;
					// Called after the edits above so that it works from the changed scene data.
					gm.scenes.Init();
				}
				// RegisterGui finds GUIResources with FindObjectOfType, so it has to run after
				// BuildFirstScene has created the first scene's objects.
				RegisterGui();
				scene.Build();
			});
			// The first entry is the main menu itself; each later scene only records the loaded
			// level name, so a test can see which scene Play would start without building it.
			foreach(string name in Program.SceneOrder.Skip(1))
				EngineHost.RegisterScene(name, () => scene.loaded = Application.loadedLevelName);
			// Loading the main menu runs the registered builder above.
			Application.LoadLevel(Program.MainMenu);
			return scene;
		}

		/// <summary>Runs frames until the menu's buttons are wired (the opening animation has ended).</summary>
		public StartScene ToMenu()
		{
			// Allows up to 300 frames, which is ten seconds at Dt, for the opening animation to
			// finish.
			Assert.True(EngineHost.RunUntil(() => play.onClickCallback != null && play.CanListenOnClick(), 300));
			// The camera's focus on the menu ends before the player acts.
			Wait(manager.focusTime);
			return this;
		}

		/// <summary>A saved profile: the players, the current one and its finished scenes.</summary>
		public static string Profiles(string current, int finishedScenes, params string[] players)
		{
			// Layout read by the game: Stats/GlobalStats.xml lists the players and the current
			// one, and Stats/Players/<name>_Stats.xml holds that player's finished scenes.
			string data = Tests.Boot.NewDataFolder();
			Directory.CreateDirectory(Path.Combine(data, "Stats", "Players"));
			// Names go into the XML attributes as given, so tests pass plain names. The current
			// name need not be among the players, which one test uses deliberately.
			File.WriteAllText(Path.Combine(data, "Stats", "GlobalStats.xml"), "<?xml version=\"1.0\"?><GlobalStatistics><Players>"
				+ string.Concat(players.Select(p => "<Player Name=\"" + p + "\" />")) + "</Players><CurrentPlayer Name=\"" + current + "\" /></GlobalStatistics>");
			// Only the current player gets a statistics file; other listed players have none until
			// they are selected.
			File.WriteAllText(Path.Combine(data, "Stats", "Players", current + "_Stats.xml"),
				"<?xml version=\"1.0\"?><PlayerStatistics><ScenesFinished>" + finishedScenes + "</ScenesFinished></PlayerStatistics>");
			return data;
		}

		// Prefabs of the GUI ---------------------------------------------------------------------------------------

		static void RegisterGui()
		{
			GUIResources res = UnityEngine.Object.FindObjectOfType<GUIResources>();
			// Empty row arrays for the resource lists that have no entries.
			var none = new RowSS[0];
			// Two dialog prefabs under Windows; the logo screen animates in for 0.3 s and the
			// loading screen has an empty clip.
			res.windows = new GUIResources.GUIResourceData(new[] { Prefab(Dialog<DialogWindowNormal>(), "Windows"), Prefab(Dialog<DialogWindowBig>(), "Windows") }, none, none);
			res.screens = new GUIResources.GUIResourceData(new[] { Prefab(Screen<Screen_Logo>(0.3f), "Screens"), Prefab(Screen<Screen_Loading>(0f), "Screens") }, none, none);
			res.menus = new GUIResources.GUIResourceData(none, none, none);
			res.huds = new GUIResources.GUIResourceData(none, none, none);
		}

		/// <summary>
		/// Registers root at "GUI/&lt;kind&gt;/Default/&lt;object name&gt;", for example
		/// "GUI/Windows/Default/DialogWindowNormal", activates it, and returns a row pairing the
		/// full type name of its UI_Element with that path.
		/// </summary>
		static RowSS Prefab(GameObject root, string kind)
		{
			string path = "GUI/" + kind + "/Default/" + root.name;
			EngineHost.RegisterResource(path, root);
			root.SetActive(true);
			return new RowSS(root.GetComponent<UI_Element>().GetType().ToString(), path);
		}

		static GameObject Dialog<T>() where T : DialogWindow
		{
			// The root stays inactive while its fields are filled; Prefab activates it after
			// registration.
			GameObject root = Root(typeof(T).Name);
			T dialog = root.AddComponent<T>();
			root.AddComponent<UIPanel>();
			dialog.message = Add<UILabel>(root, "Message");
			dialog.input = Add<UIInput>(root, "Input");
			dialog.input.label = Add<UILabel>(dialog.input.gameObject, "Label");
			dialog.enterButton = Button<UI_Button>(root, "Enter");
			dialog.middleButton = Button<UI_Button>(root, "Middle");
			dialog.escButton = Button<UI_Button>(root, "Esc");
			return root;
		}

		static GameObject Screen<T>(float animationLength) where T : UI_Screen
		{
			GameObject root = Root(typeof(T).Name);
			// The clip length sets how long the screen's entry animation runs.
			root.AddComponent<T>().animationIn = Clip(animationLength);
			root.AddComponent<UIPanel>();
			return root;
		}

		// The scene --------------------------------------------------------------------------------------------

		void Build()
		{
			// The root stays inactive until the end of Build, so every reference is in place
			// before the scene's components become active.
			GameObject root = Root("StartScene");
			var mainCamera = Add<Camera>(root, "Main Camera");
			mainCamera.orthographic = true;
			mainCamera.gameObject.tag = "MainCamera";
			Add<ParallaxScript>(root, "Parallax").slideLength = new Vector2(10f, 10f);
			Add<QuestManager>(root, "Quests");
			Add<TM_Timer>(root, "Timer");
			Add<InputDispatcher>(root, "InputDispatcher");
			manager = Add<SceneManager_StartScene>(root, "SceneManager");
			// Focus time is kept short; ToMenu waits it out before the test acts.
			manager.focusObjectAtStart = root.transform;
			manager.focusTime = 0.2f;

			hud = Add<HUD_StartScene>(root, "HUD");
			hud.gameObject.AddComponent<UIPanel>();
			hud.animationComponent = hud.gameObject.AddComponent<Animation>();
			hud.animationMenuOpen = Clip(0.2f);
			var dialogs = Add<UIPanel>(hud.gameObject, "Dialogs");
			// Dialogs and the logo screen open under the Dialogs panel; windows are matched to the
			// layer by their type name.
			hud.hudLayers = new[] { new UI_HUD.HUDLayer { xform = dialogs.transform, types = new[] { "DialogWindowNormal", "DialogWindowBig", "Screen_Logo" } } };
			hud.fadeBG = Add<UISprite>(hud.gameObject, "FadeBG").gameObject;

			hud.playBtn = play = Button<UI_ButtonToggle>(hud.gameObject, "Play");
			hud.chaptersBtn = chapters = Button<UI_ButtonToggle>(hud.gameObject, "Chapters");
			hud.settingsBtn = settings = Button<UI_ButtonToggle>(hud.gameObject, "Settings");
			hud.exitBtn = exit = Button<UI_ButtonToggle>(hud.gameObject, "Exit");
			hud.profilesBtn = profilesBtn = Button<UI_Button>(hud.gameObject, "Profiles");
			// Passing true includes inactive children, which is needed because the whole tree is
			// still inactive here.
			welcome = profilesBtn.GetComponentInChildren<UILabel>(true);
			profilesBtn.gameObject.AddComponent<LabelsContainer>().labels = new[] { welcome };

			// The chapters window and its scene list.
			hud.chapters = Add<UI_WindowChapters>(hud.gameObject, "ChaptersWindow");
			UI_SceneList scenes = hud.chapters.sceneList = List<UI_SceneList>(hud.chapters.gameObject, "SceneList");
			// Matches the grid's 100-unit cell height set in List.
			scenes.chapterHeight = 100f;
			GameObject chapterCaption = Root("ChapterCaption");
			chapterCaption.AddComponent<Game.UI_ChapterCaption>().label_caption = Add<UILabel>(chapterCaption, "Label");
			chapterCaption.AddComponent<UIDragScrollView>();
			// The caption becomes a registered prefab template from which the list spawns its
			// entries.
			scenes.chapterCaptionPrefab = MakePrefab(chapterCaption).GetComponent<Game.UI_ChapterCaption>();
			GameObject sceneCaption = Root("SceneCaption");
			var sc = sceneCaption.AddComponent<Game.UI_SceneCaption>();
			sc.labelCaption = Add<UILabel>(sceneCaption, "Label");
			sc.image = Add<UISprite>(sceneCaption, "Image");
			sceneCaption.AddComponent<UIDragScrollView>();
			// The collider makes the scene captions clickable, as tests click them.
			sceneCaption.AddComponent<BoxCollider>();
			scenes.sceneCaptionPrefab = MakePrefab(sceneCaption).GetComponent<Game.UI_SceneCaption>();

			// The settings menu.
			Menu_Settings menu = hud.settings = Add<Menu_Settings>(hud.gameObject, "Settings");
			// Open and close both fade over 0.2 s, which the tests' 0.3 s waits cover.
			menu.smoothAppear = menu.smoothDisappear = true;
			menu.openLifespan = menu.closeLifespan = 0.2f;
			menu.sfxLabel = Add<UILabel>(menu.gameObject, "SfxLabel");
			menu.sfxSlider = Add<SliderAudioVolume>(menu.gameObject, "SfxSlider");
			menu.sfxSource = Source(menu.gameObject, "SfxSource");
			menu.musicLabel = Add<UILabel>(menu.gameObject, "MusicLabel");
			menu.musicSlider = Add<SliderAudioVolume>(menu.gameObject, "MusicSlider");
			menu.musicSource = Source(menu.gameObject, "MusicSource");
			menu.windowedToggleLabel = Add<UILabel>(menu.gameObject, "WindowedLabel");
			menu.windowedToggle = Add<UIToggle>(menu.gameObject, "Windowed");
			// The keys make these captions localized; the language test reads the Cancel label.
			menu.okBtn = Button<UI_Button>(menu.gameObject, "OK", "DlgWnd_OK");
			menu.cancelBtn = Button<UI_Button>(menu.gameObject, "Cancel", "DlgWnd_Cancel");

			// The profiles window and its list.
			UI_WindowProfile profiles = hud.profiles = Add<UI_WindowProfile>(hud.gameObject, "ProfilesWindow");
			profiles.profilesList = List<UI_ProfilesList>(profiles.gameObject, "ProfilesList");
			GameObject profileCaption = Root("ProfileCaption");
			profileCaption.AddComponent<Game.UI_ProfileCaption>().labelName = Add<UILabel>(profileCaption, "Label");
			profileCaption.AddComponent<UIDragScrollView>();
			profileCaption.AddComponent<BoxCollider>();
			profiles.profilesList.profileCaptionPrefab = MakePrefab(profileCaption).GetComponent<Game.UI_ProfileCaption>();
			profiles.okBtn = Button<UI_Button>(profiles.gameObject, "OK");
			profiles.newBtn = Button<UI_Button>(profiles.gameObject, "New");
			profiles.deleteBtn = Button<UI_Button>(profiles.gameObject, "Delete");

			// Activating the root last brings the whole scene up at once.
			root.SetActive(true);
		}

		/// <summary>
		/// A data list with a vertical scroll view on its own panel, a scrollbar, and a vertical
		/// grid of 100-unit cells inside the scroll view.
		/// </summary>
		static T List<T>(GameObject parent, string name) where T : UI_DataList
		{
			T list = Add<T>(parent, name);
			list.scrollView = Add<UIScrollView>(list.gameObject, "ScrollView");
			list.scrollView.movement = UIScrollView.Movement.Vertical;
			list.scrollView.gameObject.AddComponent<UIPanel>();
			list.scrollView.verticalScrollBar = Add<UIProgressBar>(list.gameObject, "ScrollBar");
			list.grid = Add<UIGrid>(list.scrollView.gameObject, "Grid");
			list.grid.arrangement = UIGrid.Arrangement.Vertical;
			list.grid.cellHeight = 100f;
			return list;
		}

		// Builders -----------------------------------------------------------------------------------------------

		static GameObject Root(string name)
		{
			// New roots start inactive and on the GUI layer; children made with Add inherit that
			// layer.
			var go = new GameObject(name);
			go.SetActive(false);
			go.layer = LayerMask.NameToLayer("GUI");
			return go;
		}

		static GameObject MakePrefab(GameObject root)
		{
			// The object becomes a registered prefab first and is activated only afterwards.
			EngineHost.MakePrefab(root);
			root.SetActive(true);
			return root;
		}

		/// <summary>
		/// Each component sits on its own new child object, named so that tests and Source can find
		/// it.
		/// </summary>
		static T Add<T>(GameObject parent, string name) where T : Component
		{
			var go = new GameObject(name);
			go.layer = parent.layer;
			go.transform.parent = parent.transform;
			return go.AddComponent<T>();
		}

		/// <summary>A button with a collider and a caption; a text key makes the caption a localized label.</summary>
		static T Button<T>(GameObject parent, string name, string textKey = null) where T : UI_Button
		{
			T button = Add<T>(parent, name);
			button.gameObject.AddComponent<BoxCollider>();
			UILabel caption = Add<UILabel>(button.gameObject, "Label");
			// Without a key the caption keeps its plain text.
			if(textKey != null)
				caption.gameObject.AddComponent<TextLocalize>().key = textKey;
			return button;
		}

		/// <summary>A preview sound: a clip that the menu plays on demand.</summary>
		static AudioSourceExtended Source(GameObject parent, string name)
		{
			// The AudioSource does not play on awake; the extended source is then added to that
			// same child, which is looked up by name.
			Add<AudioSource>(parent, name).playOnAwake = false;
			AudioSourceExtended source = parent.transform.Find(name).gameObject.AddComponent<AudioSourceExtended>();
			// 4410 samples at 44100 Hz on one channel make a 0.1 s clip.
			source.audioClip = AudioClip.Create(name, 4410, 1, 44100, false);
			return source;
		}

		static AnimationClip Clip(float length)
		{
			// A legacy clip named after its length, for example "Clip0.2". A positive length adds
			// a flat curve ending at that time, so the clip lasts that long; zero leaves the clip
			// without curves.
			var clip = new AnimationClip { legacy = true, name = "Clip" + length };
			if(length > 0f)
				clip.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 0f)));
			return clip;
		}

		// Driving ------------------------------------------------------------------------------------------------

		/// <summary>What the NGUI camera sends to the object under the pointer on a click; then a frame.</summary>
		public static void Click(Component target)
		{
			// No error is raised if nothing handles OnClick; one frame then lets the click take
			// effect.
			target.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			EngineHost.Frame(Dt);
		}

		/// <summary>A drag of the slider to the value (as the pointer sets it), then the release.</summary>
		public static void Drag(UIProgressBar slider, float value)
		{
			// The drag is started, the value set, and the press released before one frame is run,
			// so the slider applies the value on release.
			slider.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
			slider.value = value;
			slider.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			EngineHost.Frame(Dt);
		}

		public static void Press(KeyCode key)
		{
			// Key down for one frame and up on the next, two frames in all.
			Input.SetKey(key, true);
			EngineHost.Frame(Dt);
			Input.SetKey(key, false);
			EngineHost.Frame(Dt);
		}

		public static void Type(string text)
		{
			// Two frames let the input field take and filter the typed text.
			Input.TypeText(text);
			EngineHost.RunFrames(2);
		}

		public static void Wait(float seconds)
		{
			// Example: 0.5 s / Dt gives 15 frames; CeilToInt rounds a partial frame up, so any
			// wait lasts at least the given time.
			EngineHost.RunFrames(Mathf.CeilToInt(seconds / Dt));
		}

		public static T Opened<T>() where T : UI_Window
		{
			// The tests expect null when no window of that type is open.
			return GUIManager.GetOpenedWindow<T>();
		}
	}

	public class MainMenuTests
	{
		[Fact]
		public void TheMenuShowsAfterTheLogoAndPlaysTheChosenOrTheLastScene()
		{
			// Ann with one finished scene.
			string data = StartScene.Profiles("Ann", 1, "Ann");
			StartScene s = StartScene.Boot(data, showLogo: true);
			// Up to 100 frames for the logo state to start.
			Assert.True(EngineHost.RunUntil(() => SceneManager.IsReady() && SceneManager.GetState() == GameState.Logo, 100));
			Assert.NotNull(StartScene.Opened<Screen_Logo>());
			s.ToMenu();
			Assert.Equal(GameState.Menu, SceneManager.GetState());
			// The logo flag is cleared once the logo has been shown.
			Assert.False(GameManager.ShowLogo);
			Assert.Null(StartScene.Opened<Screen_Logo>());
			Assert.Equal("Welcome, Ann!", s.welcome.text);

			// The chapters window lists the unlocked scenes under their chapter; a confirmed choice loads that scene.
			StartScene.Click(s.chapters);
			UI_SceneList list = s.hud.chapters.sceneList;
			// The test expects one finished scene to unlock ids 0 and 1, listed after the chapter
			// caption.
			Assert.IsType<Game.UI_ChapterCaption>(list.CurrentElements[0]);
			Assert.Equal(new[] { 0, 1 }, list.CurrentElements.OfType<Game.UI_SceneCaption>().Select(c => c.data.GlobalId));
			// Element 1 is the caption of the scene with id 0.
			StartScene.Click(list.CurrentElements[1]);
			Assert.Equal("Play this scene?", StartScene.Opened<DialogWindowNormal>().message.text);
			StartScene.Press(KeyCode.Return);
			// Up to 600 frames, which is 20 s at Dt, for the loading screen and its 0.5 s end
			// delay.
			Assert.True(EngineHost.RunUntil(() => s.loaded != null, 600));
			Assert.Equal("Chapter1_Story", s.loaded);
			Assert.Equal(0, GameManager.SceneID);
			// Scene 0 starts with its story before play.
			Assert.Equal(GameManager.CurrentSceneType.StoryBefore, GameManager.currentSceneType);

			// Play continues at the player's frontier: the second scene, which has no story before it.
			s = StartScene.Boot(data).ToMenu();
			StartScene.Click(s.play);
			Assert.True(EngineHost.RunUntil(() => s.loaded != null, 600));
			// Play starts the first unfinished scene, scene 1, directly in play.
			Assert.Equal("Chapter1_MiniGame", s.loaded);
			Assert.Equal(GameManager.CurrentSceneType.Playing, GameManager.currentSceneType);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheFinishedDemoSaysSoAndExitQuits()
		{
			// In the demo, a player who has finished the demo scene sees the notice and Play stays
			// inactive until the notice is dismissed.
			StartScene s = StartScene.Boot(StartScene.Profiles("Ann", 1, "Ann"), demo: true).ToMenu();
			DialogWindow notice = StartScene.Opened<DialogWindowBig>();
			Assert.Equal("The demo is finished. Thank you for playing!", notice.message.text);
			Assert.False(s.play.IsActive());
			StartScene.Press(KeyCode.Return);
			StartScene.Wait(0.3f);
			Assert.Null(StartScene.Opened<DialogWindowBig>());
			Assert.True(s.play.IsActive());

			StartScene.Click(s.exit);
			Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 100));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void PlayersMakeSelectAndDeleteProfiles()
		{
			// With no profile, Play asks for a name; OK makes the profile, greets it and plays.
			StartScene s = StartScene.Boot().ToMenu();
			// With no profile, Play opens the name prompt without a middle button.
			StartScene.Click(s.play);
			DialogWindow dialog = StartScene.Opened<DialogWindowNormal>();
			Assert.Equal("Enter your name", dialog.message.text);
			Assert.False(dialog.middleButton.IsActive());
			// Return on an empty name leaves the prompt open.
			StartScene.Press(KeyCode.Return);
			Assert.NotNull(StartScene.Opened<DialogWindowNormal>());
			// The dots and the space are filtered out, leaving "Ann".
			StartScene.Type("A.n n");
			Assert.Equal("Ann", dialog.input.value);
			StartScene.Press(KeyCode.Return);
			Assert.Equal("Welcome, Ann!", s.welcome.text);
			// This is the fresh folder Boot created for this run.
			string data = Application.persistentDataPath;
			Assert.True(File.Exists(Path.Combine(data, "Stats", "Players", "Ann_Stats.xml")));
			Assert.Contains("Ann", File.ReadAllText(Path.Combine(data, "Stats", "GlobalStats.xml")));
			Assert.True(EngineHost.RunUntil(() => s.loaded != null, 600));
			Assert.Equal("Chapter1_Story", s.loaded);

			// The next boot selects Ann again; a second profile comes from the profiles window.
			s = StartScene.Boot(data).ToMenu();
			Assert.Equal("Welcome, Ann!", s.welcome.text);
			StartScene.Click(s.profilesBtn);
			UI_WindowProfile window = s.hud.profiles;
			Assert.True(window.IsFoldedOut);
			Assert.Equal("Ann", window.ChosenProfile);
			StartScene.Click(window.newBtn);
			dialog = StartScene.Opened<DialogWindowNormal>();
			// A name already taken disables Enter, and Return then keeps the prompt open.
			StartScene.Type("Ann");
			Assert.False(dialog.enterButton.IsActive());
			StartScene.Press(KeyCode.Return);
			Assert.NotNull(StartScene.Opened<DialogWindowNormal>());
			// Three backspaces remove "Ann" before "Bob" is typed.
			StartScene.Type("\b\b\bBob");
			Assert.True(dialog.enterButton.IsActive());
			StartScene.Press(KeyCode.Return);
			StartScene.Wait(0.3f);
			Assert.Equal("Bob", ProfileManager.CurrentPlayerName);
			Assert.Equal("Welcome, Bob!", s.welcome.text);
			// Creating the profile folds the window back in.
			Assert.True(window.IsFoldedIn);

			// Selecting Ann in the list, then deleting her with confirmation: Bob remains and is selected.
			// Changes of player while the chapters are open redraw their fading scene list once.
			UI_SceneList scenes = s.hud.chapters.sceneList;
			// The scene list fades out over 0.2 s when it is redrawn.
			scenes.smoothDisappear = true;
			scenes.closeLifespan = 0.2f;
			StartScene.Click(s.chapters);
			int entries = scenes.CurrentElements.Length;
			StartScene.Click(s.profilesBtn);
			Game.UI_ProfileCaption[] captions = window.profilesList.CurrentElements.Cast<Game.UI_ProfileCaption>().ToArray();
			Game.UI_ProfileCaption ann = captions.Single(c => c.data == "Ann");
			// Ann, Bob, Ann: three player changes in quick succession.
			StartScene.Click(ann);
			StartScene.Click(captions.Single(c => c.data == "Bob"));
			StartScene.Click(ann);
			StartScene.Wait(0.3f);
			// After they settle, the list has the same number of entries as before, since Ann's
			// progress is unchanged.
			Assert.Equal(entries, scenes.CurrentElements.Length);
			Assert.Equal("Ann", ProfileManager.CurrentPlayerName);
			// Deleting the selected player asks for confirmation first.
			StartScene.Click(window.deleteBtn);
			dialog = StartScene.Opened<DialogWindowNormal>();
			Assert.Equal("Delete the profile Ann?", dialog.message.text);
			StartScene.Press(KeyCode.Return);
			StartScene.Wait(0.3f);
			Assert.Equal(new[] { "Bob" }, ProfileManager.Players.Select(p => p.name));
			Assert.Equal("Bob", ProfileManager.CurrentPlayerName);
			Assert.Equal("Welcome, Bob!", s.welcome.text);
			Assert.Equal(new[] { "Bob" }, window.profilesList.CurrentElements.Cast<Game.UI_ProfileCaption>().Select(c => c.data));
			// The deleted player's statistics file is removed.
			Assert.False(File.Exists(Path.Combine(data, "Stats", "Players", "Ann_Stats.xml")));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SettingsApplyAtOnceOkSavesAndCancelRestores()
		{
			StartScene s = StartScene.Boot().ToMenu();
			Menu_Settings menu = s.hud.settings;
			StartScene.Click(s.settings);
			StartScene.Wait(0.3f);
			// The menu is open once its 0.2 s appearance has passed.
			Assert.True(menu.isOpened);

			// Dragging the sliders and clicking the windowed box apply at once; OK saves.
			StartScene.Drag(menu.sfxSlider, 0.25f);
			StartScene.Drag(menu.musicSlider, 0.5f);
			// The windowed box takes effect at once: the screen leaves full screen.
			StartScene.Click(menu.windowedToggle);
			Assert.Equal(0.25f, AudioManager.SfxVolume);
			Assert.Equal(0.5f, AudioManager.MusicVolume);
			Assert.False(Screen.fullScreen);
			StartScene.Click(menu.okBtn);
			StartScene.Wait(0.3f);
			Assert.False(menu.isOpened);
			Assert.False(s.settings.IsActivated);
			// OK has written the settings to Config/Config.xml.
			string config = File.ReadAllText(Path.Combine(Application.persistentDataPath, "Config", "Config.xml"));
			Assert.Contains("<SFXVolume>0.25</SFXVolume>", config);
			Assert.Contains("<Windowed>true</Windowed>", config);

			// Cancel puts back what the menu opened with.
			StartScene.Click(s.settings);
			StartScene.Wait(0.3f);
			// A second session changes all three settings before Cancel.
			StartScene.Drag(menu.sfxSlider, 1f);
			StartScene.Drag(menu.musicSlider, 0f);
			StartScene.Click(menu.windowedToggle);
			Assert.Equal(1f, AudioManager.SfxVolume);
			Assert.True(Screen.fullScreen);
			StartScene.Click(menu.cancelBtn);
			StartScene.Wait(0.3f);
			Assert.False(menu.isOpened);
			Assert.False(s.settings.IsActivated);
			Assert.Equal(0.25f, AudioManager.SfxVolume);
			Assert.Equal(0.5f, AudioManager.MusicVolume);
			// Cancel restores the values the menu opened with, which are the ones OK saved.
			Assert.False(Screen.fullScreen);

			// The next boot applies the saved config.
			Screen.fullScreen = true;
			// Rebooting on the same persistent folder reads the saved config and applies windowed
			// mode again.
			StartScene.Boot(Application.persistentDataPath).ToMenu();
			Assert.Equal(0.25f, AudioManager.SfxVolume);
			// The music volume is also held in the loaded config.
			Assert.Equal(0.5f, ProfileManager.Config.sound.musicVolume);
			Assert.False(Screen.fullScreen);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SwitchingLanguageRerendersTheLabels()
		{
			// The game's data with a second language folder beside English.
			string src = Path.Combine(Program.FindRoot(), "src"), dataPath = Tests.Boot.NewDataFolder();
			// Only the Resources and StreamingAssets trees are copied, keeping the relative paths.
			foreach(string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories).Where(f => f.Contains("Resources") || f.Contains("StreamingAssets")))
			{
				string copy = Path.Combine(dataPath, Path.GetRelativePath(src, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			// The German folder gets texts below; the French folder stays empty.
			Directory.CreateDirectory(Path.Combine(dataPath, "StreamingAssets", "Localization", "German"));
			Directory.CreateDirectory(Path.Combine(dataPath, "StreamingAssets", "Localization", "French"));
			// A comment line, then key,value rows; the greeting is quoted because it contains a
			// comma, and {#profile_name} is filled with the player's name.
			File.WriteAllText(Path.Combine(dataPath, "StreamingAssets", "Localization", "German", "Texts.csv"),
				"// German\nDlgWnd_OK,OK\nDlgWnd_Cancel,Abbrechen\nDlgWnd_EnterYourName,Wie heißt du?\nProfilesWnd_WelcomePlayer,\"Hallo, {#profile_name}!\"\n");

			StartScene s = StartScene.Boot(dataPath: dataPath).ToMenu();
			// The languages come from the folder names, including French, which has no texts.
			Assert.Equal(new[] { "English", "French", "German" }, TextInterface.languages.OrderBy(l => l));
			StartScene.Click(s.settings);
			UILabel cancel = s.hud.settings.cancelBtn.GetComponentInChildren<UILabel>();
			Assert.Equal("Cancel", cancel.text);

			TextInterface.language = "German";
			// One frame lets the labels take the new language.
			EngineHost.Frame(StartScene.Dt);
			Assert.Equal("German", TextInterface.language);
			Assert.Equal("Abbrechen", cancel.text);
			// A key without a German text comes back as the key itself.
			Assert.Equal("ProfilesWnd_EmptyPlayer", TextInterface.Get("ProfilesWnd_EmptyPlayer"));

			// A new profile: the name prompt and the greeting come in German, the name filled in.
			StartScene.Click(s.settings);
			StartScene.Wait(0.3f);
			// With no player yet, the profiles button opens the name prompt, here in German.
			StartScene.Click(s.profilesBtn);
			Assert.Equal("Wie heißt du?", StartScene.Opened<DialogWindowNormal>().message.text);
			StartScene.Type("Ann");
			StartScene.Press(KeyCode.Return);
			Assert.Equal("Hallo, Ann!", s.welcome.text);

			// A label given to a TextLocalize on another object is localized too.
			GameObject caption = new GameObject("Caption");
			caption.SetActive(false);
			TextLocalize localize = caption.AddComponent<TextLocalize>();
			localize.uiLabel = new GameObject("Label").AddComponent<UILabel>();
			localize.uiLabel.transform.parent = caption.transform;
			localize.key = "DlgWnd_Cancel";
			caption.SetActive(true);
			Assert.Equal("Abbrechen", localize.uiLabel.text);

			// A language folder with no texts loads at once, showing keys, and the next change is taken.
			TextInterface.language = "French";
			// The French folder has no texts, so the label shows the key at once, without a frame.
			Assert.Equal("DlgWnd_Cancel", localize.uiLabel.text);
			TextInterface.language = "German";
			EngineHost.Frame(StartScene.Dt);
			// Switching back to German re-renders the label after one frame.
			Assert.Equal("Abbrechen", localize.uiLabel.text);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void NamesKeepLettersDigitsUnderscoresAndHyphensAndCancelMakesNone()
		{
			StartScene s = StartScene.Boot(StartScene.Profiles("Ann", 0, "Ann")).ToMenu();
			// Every symbol other than underscore and hyphen is rejected by returning '\0'.
			Assert.All(DataBase.symbols.Where(c => c != '_' && c != '-'), c => Assert.Equal('\0', s.hud.OnValidateInput(null, "", 0, c)));

			StartScene.Click(s.profilesBtn);
			StartScene.Click(s.hud.profiles.newBtn);
			DialogWindow dialog = StartScene.Opened<DialogWindowNormal>();
			StartScene.Type("B_o-b 7!?");
			// The space, "!" and "?" are dropped.
			Assert.Equal("B_o-b7", dialog.input.value);
			Assert.True(dialog.enterButton.IsActive());
			// Escape cancels the prompt, so no profile is made.
			StartScene.Press(KeyCode.Escape);
			StartScene.Wait(0.3f);
			Assert.Null(StartScene.Opened<DialogWindowNormal>());
			Assert.Equal(new[] { "Ann" }, ProfileManager.Players.Select(p => p.name));
			Assert.Equal("Welcome, Ann!", s.welcome.text);
			Assert.True(s.play.IsActive());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void WithoutASelectedPlayerTheMenuAsksForAName()
		{
			// A current player missing from the list is dropped; Play then asks for a name (no cancel) and plays.
			StartScene s = StartScene.Boot(StartScene.Profiles("Ann", 3, "Bob")).ToMenu();
			Assert.False(ProfileManager.HasPlayer);
			Assert.Equal("Welcome, No profile!", s.welcome.text);
			// Chapters stays unavailable while no player is selected.
			Assert.False(s.chapters.IsActive());
			StartScene.Click(s.play);
			DialogWindow dialog = StartScene.Opened<DialogWindowNormal>();
			// Cancel is hidden because a name is required.
			Assert.False(dialog.escButton.gameObject.activeSelf);
			StartScene.Type("Cid");
			StartScene.Press(KeyCode.Return);
			// The new player Cid is added after Bob.
			Assert.Equal(new[] { "Bob", "Cid" }, ProfileManager.Players.Select(p => p.name));
			Assert.True(EngineHost.RunUntil(() => s.loaded != null, 600));

			// Deleting the only profile leaves none selected: a name is required again.
			s = StartScene.Boot(StartScene.Profiles("Ann", 0, "Ann")).ToMenu();
			StartScene.Click(s.profilesBtn);
			StartScene.Click(s.hud.profiles.deleteBtn);
			// Confirming the delete leaves no players and brings the required name prompt up at
			// once, with its middle button shown.
			StartScene.Press(KeyCode.Return);
			Assert.Empty(ProfileManager.Players);
			Assert.False(ProfileManager.HasPlayer);
			dialog = StartScene.Opened<DialogWindowNormal>();
			Assert.Equal("Enter your name", dialog.message.text);
			Assert.True(dialog.middleButton.gameObject.activeSelf);
			Assert.False(dialog.escButton.gameObject.activeSelf);
			StartScene.Type("Bob");
			StartScene.Press(KeyCode.Return);
			Assert.Equal("Bob", ProfileManager.CurrentPlayerName);
			Assert.Equal("Welcome, Bob!", s.welcome.text);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SavedDataIsMadeOnFirstRunAndReadBackClamped()
		{
			// The first run writes the default config and empty statistics.
			StartScene.Boot().ToMenu();
			string config = Path.Combine(Application.persistentDataPath, "Config", "Config.xml");
			Assert.Contains("<Windowed>false</Windowed>", File.ReadAllText(config));
			Assert.Contains("<Language>English</Language>", File.ReadAllText(config));
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Stats", "GlobalStats.xml")));
			// -1 means no scene has been played yet.
			Assert.Equal(-1, ProfileManager.LastPlayedScene);

			// A saved config out of range, in a language not shipped: clamped and English on load, and saved so.
			string data = StartScene.Profiles("Ann", 2, "Ann", "Bob");
			Directory.CreateDirectory(Path.Combine(data, "Config"));
			// Sound volumes of 1.5 and -0.5 fall outside the 0 to 1 range, and the language has no
			// folder.
			File.WriteAllText(Path.Combine(data, "Config", "Config.xml"), "<?xml version=\"1.0\"?><Settings><Screen><Width>1024</Width><Height>768</Height>"
				+ "<RefreshRate>60</RefreshRate><Windowed>true</Windowed></Screen><Sound><MasterVolume>1</MasterVolume><SFXVolume>1.5</SFXVolume>"
				+ "<MusicVolume>-0.5</MusicVolume></Sound><Language>Klingon</Language></Settings>");
			StartScene s = StartScene.Boot(data).ToMenu();
			// Expected on load: 1.5 is clamped to 1 and -0.5 to 0.
			Assert.Equal(1f, AudioManager.SfxVolume);
			Assert.Equal(0f, AudioManager.MusicVolume);
			Assert.False(Screen.fullScreen);
			// An unknown language falls back to English.
			Assert.Equal("English", ProfileManager.Config.language);
			// Saving writes the clamped values back.
			ProfileManager.SaveGameConfig();
			Assert.Contains("<SFXVolume>1</SFXVolume>", File.ReadAllText(Path.Combine(data, "Config", "Config.xml")));
			Assert.Contains("<MusicVolume>0</MusicVolume>", File.ReadAllText(Path.Combine(data, "Config", "Config.xml")));

			// A listed player without a statistics file starts anew when selected.
			StartScene.Click(s.profilesBtn);
			// Selecting Bob, who is listed but has no statistics file.
			StartScene.Click(s.hud.profiles.profilesList.CurrentElements.Cast<Game.UI_ProfileCaption>().Single(c => c.data == "Bob"));
			Assert.Equal("Bob", ProfileManager.CurrentPlayerName);
			Assert.Equal(0, ProfileManager.FinishedScenes);
			// Selecting him creates his statistics file with no finished scenes.
			Assert.True(File.Exists(Path.Combine(data, "Stats", "Players", "Bob_Stats.xml")));
			// Bob has finished nothing: the chapters window lists only the first scene.
			StartScene.Click(s.chapters);
			// With no finished scene, only scene id 0 is listed.
			Assert.Equal(new[] { 0 }, s.hud.chapters.sceneList.CurrentElements.OfType<Game.UI_SceneCaption>().Select(c => c.data.GlobalId));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
