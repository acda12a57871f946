/*
 * Keeps one persistent scene-flow controller alive across scene loads: Awake claims the static
 * instance, Init numbers the playable scenes across chapters and brings up subsystems, and
 * OnDestroy saves session statistics and tears subsystems down largely in reverse. ToNextScene is
 * a small state machine over CurrentSceneType that picks an optional story before a level, the
 * level, an optional story after it, or the main menu, from ProfileManager progress counters.
 * LoadScene loads directly or behind a loading screen whose end waits for sound clips, a delay and
 * a fade. Nearly every static member reads through instance.
 */
using UnityEngine;
using System.Collections;
using System;
using Custom;

namespace Game
{
	public class GameManager : MonoBehaviour
	{
		public const string PLATFORM_STR = "Standalone";

		/// <summary>
		/// Set by the first Awake; any later GameManager destroys itself, so this stays the first
		/// one.
		/// </summary>
		private static GameManager _instance = null;

		[Serializable]
		public class LockDateInfo
		{
			public bool needLock = false;
			public int day = 0;
			public int month = 0;
			public int year = 0;
			public DateTime date;
			/// <summary>
			/// True only when locking is enabled, day, month and year are all positive, and the
			/// current UTC time has reached midnight of that date; Init quits the application when
			/// this returns true.
			/// </summary>
			public bool NeedLock()
			{
				return needLock && day > 0 && month > 0 && year > 0 && DateTime.UtcNow >= new DateTime(year, month, day);
			}
		}

		[Serializable]
		public class StorySceneCondition
		{
			public ChosenSide chosenSide = ChosenSide.None;

			/// <summary>
			/// A condition left at None matches any side; otherwise the player's side must equal it
			/// exactly.
			/// </summary>
			public bool Evaluate(ChosenSide chosenSide)
			{
				if(this.chosenSide == ChosenSide.None)
				{
					return true;
				}

				return (chosenSide == this.chosenSide);
			}
		}

		[Serializable]
		public class StoryScene
		{
			[SceneSelector]
			public string sceneName = string.Empty;
			public StorySceneCondition condition = new StorySceneCondition();
		}

		[Serializable]
		public class PlayableScene
		{
			[SceneSelector]
			public string name = string.Empty;
			public bool useInDemo = false;
			public string keyPrefix = string.Empty;

			public SpriteDrawData image = null;
			/// <summary>
			/// The first entry whose condition matches the player's side is used, so a None entry
			/// placed first hides every entry after it.
			/// </summary>
			public StoryScene[] storyBefore = null;
			public StoryScene[] storyAfter = null;

			/// <summary>
			/// Set by Scenes.Init: ChapterId indexes chapters, LocalId indexes the scene inside its
			/// chapter, and GlobalId is its position in the play order, or -1 when excluded from a
			/// demo build.
			/// </summary>
			private int chapterId = 0;
			private int globalId = 0;
			private int localId = 0;

			public int ChapterId{ get{ return chapterId; } set{ chapterId = value; } }
			public int GlobalId{ get{ return globalId; } set{ globalId = value; } }
			public int LocalId{ get{ return localId; } set{ localId = value; } }

			public string VisibleNameKey
			{
				get 
				{
					// A prefix p gives the key p_name here and p_story below.
					return string.Format("{0}_{1}", keyPrefix, "name");
				}
			}

			public string StoryTextKey
			{
				get
				{
					return string.Format("{0}_{1}", keyPrefix, "story");
				}
			}
		}

		[Serializable]
		public class Chapter
		{
			public string nameKey = string.Empty;
			public PlayableScene[] scenes = new PlayableScene[0];

			public Chapter()
			{
				this.nameKey = string.Empty;
				this.scenes = new PlayableScene[0];
			}

			public Chapter(string nameKey, PlayableScene[] scenes)
			{
				this.nameKey = nameKey;
				this.scenes = scenes;
			}

			/// <summary>
			/// Walks scenes in order and stops at the first whose GlobalId exceeds FinishedScenes,
			/// so it returns the finished scenes plus the next unfinished one; GlobalId -1 scenes
			/// are skipped without ending the walk. Example: GlobalIds 3, 4, 5 with FinishedScenes
			/// 4 yield the scenes numbered 3 and 4. Relies on Scenes.Init having assigned the ids.
			/// </summary>
			public PlayableScene[] AvailableScenes
			{
				get
				{
					System.Collections.Generic.List<PlayableScene> list = new System.Collections.Generic.List<PlayableScene>();

					for(int i = 0, imax = this.scenes.Length; i < imax; ++i)
					{
						PlayableScene scene = this.scenes[i];
						if(scene.GlobalId > ProfileManager.FinishedScenes)
						{
							break;
						}
						if(scene.GlobalId < 0)
						{
							continue;
						}
						list.Add(scene);
					}

					return list.ToArray();
				}
			}
		}

		[Serializable]
		public class Scenes
		{
			[SceneSelector]
			public string mainMenu= string.Empty;
			public Chapter[] chapters = new Chapter[0];
			
			/// <summary>
			/// Flattened play order built by Init; an index here equals the scene's GlobalId, and
			/// every order-based lookup below bounds-checks against it.
			/// </summary>
			private PlayableScene[] scenesOrdered = new PlayableScene[0];

			/// <summary>
			/// Assigns consecutive GlobalIds in chapter then scene order. Example: chapters of 2
			/// and 3 scenes give ids 0 to 4, and the second chapter's first scene gets GlobalId 2,
			/// ChapterId 1, LocalId 0. In a demo build scenes without useInDemo get -1 and take no
			/// id, so later scenes close the gap. IsDemo reads GameManager.instance, which must be
			/// set first.
			/// </summary>
			public void Init()
			{
				System.Collections.Generic.List<PlayableScene> list = new System.Collections.Generic.List<PlayableScene>();

				for(int j = 0, jmax = chapters.Length; j < jmax; ++j)
				{
					Chapter chapter = chapters[j];
					for(int i = 0, imax = chapter.scenes.Length; i < imax; ++i)
					{
						PlayableScene scene = chapter.scenes[i];
						if(IsDemo && !scene.useInDemo)
						{
							scene.GlobalId = -1;
							continue;
						}
						scene.GlobalId = list.Count;
						scene.ChapterId = j;
						scene.LocalId = i;
						list.Add(scene);
					}
				}

				this.scenesOrdered = list.ToArray();
			}

			public PlayableScene[] ScenesOrdered
			{
				get{ return this.scenesOrdered; }
			}

			public Chapter[] Chapters
			{
				get{ return this.chapters; }
			}

			/// <summary>
			/// The order-based getters return an empty string for an index outside the play order,
			/// except GetSceneName, which falls back to the main menu scene; SceneID starts at -1,
			/// so before a level is chosen they take that fallback.
			/// </summary>
			public string GetChapterNameKey(int order)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return string.Empty;
				}

				return chapters[scenesOrdered[order].ChapterId].nameKey;
			}

			public string GetStoryKey(int order)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return string.Empty;
				}
				return scenesOrdered[order].StoryTextKey;			
			}

			public string GetSceneName(int order)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return mainMenu;
				}
				
				return scenesOrdered[order].name;
			}

			public string GetKeyPrefix(int order)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return string.Empty;
				}
				
				return scenesOrdered[order].keyPrefix;
			}

			public string GetVisibleNameKey(int order)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return string.Empty;
				}
				return scenesOrdered[order].VisibleNameKey;
			}

			public string GetMainMenuName()
			{
				return mainMenu;
			}

			/// <summary>
			/// Returns the first story scene whose condition matches chosenSide; storyName is
			/// written only on success, so callers keep their default on false. The after-story
			/// version below works the same way.
			/// </summary>
			public bool TryGetStoryBeforeSceneName(int order, ChosenSide chosenSide, ref string storyName)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return false;
				}

				PlayableScene scene = scenesOrdered[order];
				StoryScene[] storyScenes = scene.storyBefore;
				if(storyScenes == null)
				{
					return false;
				}
				for(int j = 0, jmax = storyScenes.Length; j < jmax; ++j)
				{					
					StoryScene storyScene = storyScenes[j];
					if(storyScene.condition.Evaluate(chosenSide))
					{
						storyName = storyScene.sceneName;
						return true;
					}
				}
				return false;
			}

			public bool TryGetStoryAfterSceneName(int order, ChosenSide chosenSide, ref string storyName)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return false;
				}
				
				PlayableScene scene = scenesOrdered[order];
				StoryScene[] storyScenes = scene.storyAfter;
				if(storyScenes == null)
				{
					return false;
				}
				for(int j = 0, jmax = storyScenes.Length; j < jmax; ++j)
				{
					
					StoryScene storyScene = storyScenes[j];
					if(storyScene.condition.Evaluate(chosenSide))
					{
						storyName = storyScene.sceneName;
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Same match as TryGetStoryAfterSceneName without returning the name; ToNextScene uses
			/// it to decide whether a finished level goes straight back to the menu.
			/// </summary>
			public bool HasStoryAfterScene(int order, ChosenSide chosenSide)
			{
				if(order < 0 || order >= scenesOrdered.Length)
				{
					return false;
				}
				
				PlayableScene scene = scenesOrdered[order];
				StoryScene[] storyScenes = scene.storyAfter;
				if(storyScenes == null)
				{
					return false;
				}
				for(int j = 0, jmax = storyScenes.Length; j < jmax; ++j)
				{					
					StoryScene storyScene = storyScenes[j];
					if(storyScene.condition.Evaluate(chosenSide))
					{						
						return true;
					}
				}
				return false;
			}
			
			public bool IsMainMenu(string name)
			{
				return (name == mainMenu);
			}

			/// <summary>
			/// Linear scan of both story lists of every ordered scene, skipping null entries;
			/// stories attached only to demo-excluded levels are not in scenesOrdered and so never
			/// match.
			/// </summary>
			public bool IsStoryScene(string name)
			{
				for(int j = 0, jmax = scenesOrdered.Length; j < jmax; ++j)
				{
					PlayableScene scene = scenesOrdered[j];
					StoryScene[] storyScenes = scene.storyBefore;
					if(storyScenes != null)
					{
						for(int i = 0, imax = storyScenes.Length; i < imax; ++i)
						{
							StoryScene storyScene = storyScenes[i];
							if(storyScene == null)
								continue;
							if(storyScene.sceneName.Equals(name))
								return true;
						}
					}

					storyScenes = scene.storyAfter;
					if(storyScenes != null)
					{
						for(int i = 0, imax = storyScenes.Length; i < imax; ++i)
						{
							StoryScene storyScene = storyScenes[i];
							if(storyScene == null)
								continue;
							if(storyScene.sceneName.Equals(name))
								return true;
						}
					}
				}
				return false;
			}
		}

	    /// <summary>
	    /// Where the flow stands; ToNextScene switches on it to pick the next load and updates it
	    /// after each successful load.
	    /// </summary>
	    public enum CurrentSceneType
	    {
	        None,
	        MainMenu,
	        StoryBefore,
			Playing,
	        StoryAfter,
	    }
		
		private CurrentSceneType _currentSceneType = CurrentSceneType.None;

		private bool _levelStarted = false;
		
		public LockDateInfo lockDate = new LockDateInfo();

		/// <summary>
		/// Seconds, timed with the unscaled clock, that the loading screen stays up after sound
		/// clips are ready and before the fade-out starts.
		/// </summary>
		public float loadingScreenEndDelay = 4f;
		public Camera guiCamera = null;
		public Camera blackCamera = null;
		public AnimationClip fadeSceneIn = null;
		public AnimationClip fadeSceneOut = null;

		public string gameVersion = "1.0";

		public bool isDemo = false;

		public bool showLogo = true;

		public Scenes scenes = new Scenes();

		public string languageForced = string.Empty;
		public bool useLanguageForced = false;

		private bool _startedCorrectly = false;
		/// <summary>
		/// Desktop resolution captured in Init; IsApplyableResolution rejects anything wider or
		/// taller than this.
		/// </summary>
		private Resolution _resolutionLimit;

		private Screen_Loading screenLoading = null;

		public static GameManager instance
		{
			get { return _instance; }
			set { _instance = value; }
		}
		
		public static CurrentSceneType currentSceneType
	    {
			get { return instance._currentSceneType; }
	    }

		public static float Time() 
		{ 
			return UnityEngine.Time.time;
		}
		public static float DeltaTime() 
		{ 
			return UnityEngine.Time.deltaTime; 
		}
		public static float UnscaledTime() 
		{ 
			return UnityEngine.Time.unscaledTime;
		}
		public static float UnscaledDeltaTime() 
		{ 
			return UnityEngine.Time.unscaledDeltaTime;
		}
		public static float GameplayTime() 
		{ 
			return global::GameplayTime.time; 
		}
		public static float GameplayDeltaTime() 
		{ 
			return global::GameplayTime.deltaTime;
		}
		
		public static bool IsDemo { get { return instance.isDemo; } }
		
		public static void EnableBlackCamera(bool isEnabled)
		{
			if(instance.blackCamera == null)
				return;
			instance.blackCamera.gameObject.SetActive(isEnabled);
		}

		private bool _sfxLoaded = false;

		/// <summary>
		/// Real-time stamps; Update keeps _updateTime current so Cleanup can compute session length
		/// as their difference.
		/// </summary>
		private float _startTime;
		private float _updateTime;
		
		private bool _appPaused = false;
		public static bool appPaused { get { return instance._appPaused; } }

        
		public uint steamAppID;
		/// <summary>
		/// Called from Awake once instance is set. The app quits before any setup if the platform
		/// manager fails to initialize or the lock date has passed; after that only the registered
		/// instance goes on to number scenes, record the startup resolution and bring up
		/// subsystems.
		/// </summary>
		public void Init()
		{
			SteamManager.Init(transform, steamAppID);
			if(!SteamManager.initialized)
			{
				Application.Quit();
				return;
			}

			if(lockDate.NeedLock())
			{
				Application.Quit();
				return;
			}

			if(instance != this)
				return;
            
			Application.runInBackground = false;

			Debug.Log("GM: Initialization");
			
			{
				scenes.Init();
				Screen.fullScreen = true;
				this._resolutionLimit = Screen.currentResolution;
				// True only when the app was launched in the main menu scene; otherwise
				// ReloadScene and ToNextScene just reload the scene that was loaded, and key
				// prefixes come from the loaded scene's name.
				this._startedCorrectly = scenes.IsMainMenu(Application.loadedLevelName);

				if(this._startedCorrectly)
				{
					this._currentSceneType = CurrentSceneType.MainMenu;
				}

				_levelStarted = false;
			
				// Cleanup tears these subsystems down largely in the reverse of this order.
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

				// Applied after TextInterface.Init, so the forced value is the one left in place.
				if(useLanguageForced && string.IsNullOrEmpty(languageForced) == false)
				{
					TextInterface.language = languageForced;
				}

				_sfxLoaded = false;

				_startTime = UnityEngine.Time.realtimeSinceStartup;
				_updateTime = _startTime;

				QualitySettings.SetQualityLevel(DataBase.GetQuality(PLATFORM_STR));
			}
		}

		private void Cleanup()
		{
			if(instance != this)
				return;

			// Statistics are written only for a correctly started session with a player profile.
			// Totals are recomputed from the per-scene minimum and maximum times rather than added
			// to, so running this twice does not double them.
			if(StartedCorrectly && ProfileManager.HasPlayer)
			{
				PlayerStats stats = ProfileManager.playerStats;

				float minConsumedTimeTotal = 0;
				float maxConsumedTimeTotal = 0;

				foreach(SceneStats sceneStats in stats.sceneStats)
				{
					minConsumedTimeTotal += sceneStats.minTime;
					maxConsumedTimeTotal += sceneStats.maxTime;
				}

				stats.minConsumedTime = minConsumedTimeTotal;
				stats.maxConsumedTime = maxConsumedTimeTotal;

				// Session length in real seconds; a stored minimum of zero or less counts as
				// unset. Example: a 300 s session with stored min 0 and max 200 sets both min and
				// max to 300.
				float curSessionTime = _updateTime - _startTime;
				if(curSessionTime > stats.maxSessionTime)
				{
					stats.maxSessionTime = curSessionTime;
				}
				if(stats.minSessionTime <= 0 || curSessionTime < stats.minSessionTime)
				{
					stats.minSessionTime = curSessionTime;
				}

				ProfileManager.SaveAll();
			}

			Debug.Log("GM: Clear All");

			_levelStarted = false;

			GUIManager.Clear();
			DataBase.Clear();
			Loading.SceneLoader.Cleanup();
			ProfileManager.Cleanup();
			AudioDataBase.Cleanup();
			InputCustom.TouchTracker.Cleanup();
			Waiter.Cleanup();
			Messenger.CleanupPermanents();
		}
		
		private string _cachedSceneName = string.Empty;
		/// <summary>
		/// Run through SceneBegin when a scene starts. LastPlayedScene is recorded only for
		/// playable levels, so story scenes and the menu leave it untouched; clips load here unless
		/// EndLoading already loaded them, and _levelStarted is set only after that wait.
		/// </summary>
		private IEnumerator OnSceneBegin()
		{
			_cachedSceneName = Application.loadedLevelName;
			Debug.Log("GM: Start Level "+_cachedSceneName);
			
			if(_currentSceneType == CurrentSceneType.Playing)
			{
				ProfileManager.LastPlayedScene = SceneID;
			}

			if(_sfxLoaded == false)
			{
				yield return StartCoroutine(LoadSFX());
			}

			_levelStarted = true;
			
			yield break;
		}
		
		private IEnumerator OnSceneEnd()
		{
			Debug.Log("GM: End Level "+_cachedSceneName);
			// Clearing this makes the next scene load its own clips.
			_sfxLoaded = false;
			_levelStarted = false;

			yield break;
		}
		
		/// <summary>
		/// Index into the play order of the level being entered or played; -1 until a level is
		/// chosen.
		/// </summary>
		private int _nextScene = -1;
		public static int SceneID
		{
			get { return instance._nextScene; }
			set { instance._nextScene = value;}
		}
		
		#region Scenes Stuff

		public static PlayableScene[] ScenesOrdered { get { return instance.scenes.ScenesOrdered; } }
		public static string StoryKey { get { return instance.scenes.GetStoryKey(SceneID); } }
		public static string ChapterNameKey { get { return instance.scenes.GetChapterNameKey(SceneID); } }
		public static string SceneName { get { return instance.scenes.GetSceneName(SceneID); } }
		public static string ScenePrefix { get { return instance.scenes.GetKeyPrefix(SceneID); } }
		public static string SceneVisibleNameKey { get { return instance.scenes.GetVisibleNameKey(SceneID); } }

		#endregion
		public static bool sfxLoaded { get { return instance._sfxLoaded; } }
		
		public static IEnumerator SceneBegin() 
		{
			yield return instance.StartCoroutine(instance.OnSceneBegin());
		}
		public static IEnumerator SceneEnd() 
		{
			yield return instance.StartCoroutine(instance.OnSceneEnd());
		}

		/// <summary>
		/// A null or empty key yields an empty string rather than a bare prefix; otherwise prefix
		/// and key are joined with an underscore.
		/// </summary>
		public static string MakeKey(string prefix, string key)
		{
			if(string.IsNullOrEmpty(key))
				return string.Empty;

			return string.Format("{0}_{1}", prefix, key);
		}
		public static string MakeKey_UseScenePrefixKey(string key)
		{
			// SceneID only means something after starting from the main menu, so otherwise the
			// loaded scene's name serves as the prefix.
			string prefix = StartedCorrectly ? instance.scenes.GetKeyPrefix(SceneID) : Application.loadedLevelName;
			return MakeKey(prefix, key);
		}
		public static string MakeKey_UseLoadedSceneAsPrefix(string key)
		{
			return MakeKey(Application.loadedLevelName, key);
		}

		public static Chapter[] Chapters { get { return instance.scenes.Chapters; } }
		/// <summary>
		/// Copies each chapter with only its available scenes and stops at the first chapter with
		/// none, which also happens for a chapter whose scenes are all demo-excluded. Example:
		/// FinishedScenes 1 with chapters of 2 and 3 scenes returns only the first chapter, holding
		/// both its scenes.
		/// </summary>
		public static Chapter[] AvailableChapters
		{
			get
			{
				System.Collections.Generic.List<Chapter> list = new System.Collections.Generic.List<Chapter>();
				
				Chapter[] chapters = GameManager.Chapters;
				for(int j = 0, jmax = chapters.Length; j < jmax; ++j)
				{
					Chapter chapter = chapters[j];
					
					PlayableScene[] scenes = chapter.AvailableScenes;
					if(scenes.Length == 0)
					{
						break;
					}
					list.Add(new Chapter(chapter.nameKey, scenes));
				}

				return list.ToArray();
			}
		}

		public static bool StartedCorrectly
		{
			get{ return instance._startedCorrectly; }
		}

		public static bool ShowLogo { get { return instance.showLogo; } set { instance.showLogo = value; } }

		public static Camera GUICamera { get { return instance.guiCamera; } }
		public static float FadeInDuration
		{
			get 
			{
				// A missing clip counts as zero length.
				return (instance.fadeSceneIn == null) ? 0f : instance.fadeSceneIn.length;
			}
		}
		public static float FadeOutDuration
		{
			get 
			{
				return (instance.fadeSceneOut == null) ? 0f : instance.fadeSceneOut.length;
			}
		}

		/// <summary>
		/// Equal dimensions pass; refresh rate is not compared.
		/// </summary>
		public static bool IsApplyableResolution(Resolution resolution)
		{
			if(resolution.height > instance._resolutionLimit.height ||
			   resolution.width > instance._resolutionLimit.width)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Allows any finished level plus the next one: id must be inside the play order and at
		/// most FinishedScenes. Example: FinishedScenes 2 allows ids 0, 1 and 2.
		/// </summary>
		private static bool CanLoadScene(int id)
		{
			if(id < 0 || id >= ScenesOrdered.Length)
			{
				return false;
			}

            return (id <= ProfileManager.FinishedScenes);
		}

		private static void FixLastPlayedScene()
		{
			// Clamps progress into the play order, e.g. FinishedScenes 5 with 5 levels gives 4, so
			// continuing from the menu resumes at the last level.
			ProfileManager.LastPlayedScene = Mathf.Clamp(ProfileManager.FinishedScenes, 0, GameManager.ScenesOrdered.Length - 1);
		}

		/// <summary>
		/// Last step of a screened load: closes the loading screen and drops its reference before
		/// the loaded scene is activated.
		/// </summary>
		private static void ActivateScene()
		{
			GUIManager.CloseScreen<Screen_Loading>();
			instance.screenLoading = null;
			
			Loading.SceneLoader.ActivateScene();
		}
		private static void DelayedEndLoading()
		{
			instance.StartCoroutine(FadeSceneOut(ActivateScene));
		}

		/// <summary>
		/// Waits frame by frame for the audio map, then the persistent clips, and only then
		/// requests the clip keys listed for the loaded scene and waits for those clips to finish
		/// loading.
		/// </summary>
		public IEnumerator LoadSFX()
		{
			while(AudioDataBase.MapIsLoaded == false)
			{
				yield return null;
			}
			while(AudioDataBase.PersistentAreLoaded == false)
			{
				yield return null;
			}
			AudioDataBase.LoadClips(DataBase.GetClipKeys(UnityEngine.Application.loadedLevelName));
			while(AudioDataBase.ClipsAreLoaded == false)
			{
				yield return null;
			}
			_sfxLoaded = true;
		}
		
		/// <summary>
		/// Runs when the scene loader reports finished: waits for clips, then a Waiter timer of
		/// loadingScreenEndDelay on unscaled time, after which DelayedEndLoading fades out and
		/// activates the scene.
		/// </summary>
		private IEnumerator EndLoading()
		{		
			yield return StartCoroutine(LoadSFX());

			Waiter.Run(instance.gameObject, "GM_WaitForSceneLoading", instance.loadingScreenEndDelay, UnscaledTime, UnscaledDeltaTime, null, DelayedEndLoading, null);
		}

		private static void OnLoadingFinished()
		{
			instance.StartCoroutine(instance.EndLoading());
		}
		/// <summary>
		/// Without a screen, the scene loader is asked to load with its flag set and nothing else
		/// happens here. With a screen, the loading screen opens and fades in, and the loader gets
		/// false plus OnLoadingFinished, so activation waits for the EndLoading chain. Only the
		/// main menu and story-before scenes use the screen.
		/// </summary>
		private static void LoadScene(string sceneName, bool showScreen)
		{
			if(showScreen == false)
			{
				Loading.SceneLoader.LoadScene(sceneName, true);
				return;
			}

			instance.screenLoading = GUIManager.OpenScreen<Screen_Loading>(null);
			FadeSceneIn();

			Loading.SceneLoader.instance.onFinishedCallback = OnLoadingFinished;
			Loading.SceneLoader.LoadScene(sceneName, !showScreen);
		}
		public static void LoadMainMenu()
		{
			instance._currentSceneType = CurrentSceneType.MainMenu;

			string sceneName = instance.scenes.GetMainMenuName();
			LoadScene(sceneName, true);
		}
		public static bool TryLoadStoryBeforeScene(int order)
		{
			string storyScene = string.Empty;
			if(instance.scenes.TryGetStoryBeforeSceneName(order, ProfileManager.ChosenSide, ref storyScene) == false)
			{
				return false;
			}
			
			LoadScene(storyScene, true);
			return true;
		}
		public static bool TryLoadStoryAfterScene(int order)
		{
			string storyScene = string.Empty;
			if(instance.scenes.TryGetStoryAfterSceneName(order, ProfileManager.ChosenSide, ref storyScene) == false)
			{
				return false;
			}
			
			// Story-after scenes load without the loading screen.
			LoadScene(storyScene, false);
			return true;
		}
		/// <summary>
		/// Loads a level only if CanLoadScene allows it; callers fall back to the menu on false.
		/// </summary>
		public static bool TryLoadScene(int order)
		{
			if(CanLoadScene(order) == false)
			{
				return false;
			}
			
			string scene = instance.scenes.GetSceneName(order);
			LoadScene(scene, false);
			return true;
		}
		/// <summary>
		/// Replays LastPlayedScene; if that index is past the unlocked range the call loads
		/// nothing.
		/// </summary>
		public static void ReloadScene()
		{
			if(StartedCorrectly == false)
			{
				LoadScene(instance._cachedSceneName, false);
				return;
			}
			TryLoadScene(ProfileManager.LastPlayedScene);
		}
		/// <summary>
		/// Advances the flow one step after the current scene ends: progress is settled and saved
		/// first, then the switch picks the next load from _currentSceneType.
		/// </summary>
		public static void ToNextScene()
		{
			if(StartedCorrectly == false)
			{
				LoadScene(instance._cachedSceneName, false);
				return;
			}
			bool hasStoryAfterScene = instance.scenes.HasStoryAfterScene(SceneID, ProfileManager.ChosenSide);
			// Return to the menu after replaying: the after-story of a level older than the newest
			// unlocked one, or a level with no after-story. Example: FinishedScenes 3 and
			// LastPlayedScene 0 in StoryAfter give 1 < 3, so the menu loads.
			bool needReturnMenu = (instance._currentSceneType == CurrentSceneType.StoryAfter && ProfileManager.LastPlayedScene + 1 < ProfileManager.FinishedScenes) || 
				(!hasStoryAfterScene && instance._currentSceneType == CurrentSceneType.Playing);

			// Finishing the newest unlocked level unlocks the next and overrides the return to the
			// menu, so play continues. Example: LastPlayedScene 2 with FinishedScenes 2 makes
			// FinishedScenes 3.
			if(instance._currentSceneType == CurrentSceneType.Playing &&
			   ProfileManager.LastPlayedScene == ProfileManager.FinishedScenes)
			{
				ProfileManager.FinishedScenes = ProfileManager.LastPlayedScene + 1;
				needReturnMenu = false;
			}
			// Saved before any load, so the unlock persists even when the menu is the next stop.
			ProfileManager.SaveAll();

			if(needReturnMenu)
			{
				LoadMainMenu();
				return;
			}

			
			switch(instance._currentSceneType)
			{
				case CurrentSceneType.MainMenu:
					{
						// Continue from the menu resumes at LastPlayedScene, clamped into the play
						// order.
						SceneID = Mathf.Clamp(ProfileManager.LastPlayedScene, 0, GameManager.ScenesOrdered.Length - 1);
						if(GameManager.TryLoadStoryBeforeScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.StoryBefore;
						}
						else if(GameManager.TryLoadScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.Playing;
						}
						else
						{
							GameManager.FixLastPlayedScene();
							LoadMainMenu();
						}
					}
					break;
				case CurrentSceneType.StoryBefore:
					if(GameManager.TryLoadScene(SceneID))
					{
						instance._currentSceneType = CurrentSceneType.Playing;
					}
					else
					{
						GameManager.FixLastPlayedScene();
						LoadMainMenu();
					}
					break;
				case CurrentSceneType.Playing:
					if(GameManager.TryLoadStoryAfterScene(SceneID))
					{
						instance._currentSceneType = CurrentSceneType.StoryAfter;
					}
					else
					{
						// No after-story, so move on to the level after the last one played; past
						// the final level both loads fail and progress is clamped before returning
						// to the menu.
						SceneID = ProfileManager.LastPlayedScene + 1;
						if(GameManager.TryLoadStoryBeforeScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.StoryBefore;
						}
						else if(GameManager.TryLoadScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.Playing;
						}
						else
						{
							GameManager.FixLastPlayedScene();
							LoadMainMenu();
						}
					}					
					break;
				case CurrentSceneType.StoryAfter:
					{
						SceneID = ProfileManager.LastPlayedScene + 1;
						if(GameManager.TryLoadStoryBeforeScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.StoryBefore;
						}
						else if(GameManager.TryLoadScene(SceneID))
						{
							instance._currentSceneType = CurrentSceneType.Playing;
						}
						else
						{
							GameManager.FixLastPlayedScene();
							LoadMainMenu();
						}
					}
					break;
				default:
					GameManager.FixLastPlayedScene();
					LoadMainMenu();
					break;
			}
			
		}
		public static void OpenMainMenu()
		{
			// SceneManager's scene-end handling runs first; the callback then saves, only for a
			// correctly started session, and loads the menu.
			SceneManager.CallSceneEnd(null, delegate()
			{
				if(StartedCorrectly)
				{
					ProfileManager.SaveAll();
				}
				
				LoadMainMenu();
			});
		}
		public static void QuitGame()
		{
			SceneManager.CallSceneEnd(null, delegate()
			{
				Application.Quit();
			});
		}
		
		/// <summary>
		/// Plays the fade-in clip on the GUI camera and yields each frame until its end callback
		/// fires, then calls onFinished; with no camera or clip, onFinished runs at once so callers
		/// still proceed.
		/// </summary>
		public static IEnumerator FadeSceneIn(System.Action onFinished)
		{
			bool finished = false;

			if(instance.guiCamera == null ||
			   instance.fadeSceneIn == null)
			{
				if(onFinished != null)
					onFinished();
				yield break;
			}

			instance.guiCamera.gameObject.Play(0f, AnimationExt.Mode.StopOthers, instance.fadeSceneIn, AnimationExt.Direction.Forward,
			                                   null, delegate{ finished = true; }, UnscaledTime, UnscaledDeltaTime);

			while(!finished)
				yield return null;

			if(onFinished != null)
				onFinished();
		}
		/// <summary>
		/// Fire-and-forget form, used by LoadScene when nothing waits for the fade to end.
		/// </summary>
		public static void FadeSceneIn()
		{
			if(instance.guiCamera == null ||
			   instance.fadeSceneIn == null)
			{
				return;
			}
			
			instance.guiCamera.gameObject.Play(0f, AnimationExt.Mode.StopOthers, instance.fadeSceneIn, AnimationExt.Direction.Forward, null, null, UnscaledTime, UnscaledDeltaTime);
		}
		
		
		public static IEnumerator FadeSceneOut(System.Action onFinished)
		{
			bool finished = false;
			
			if(instance.guiCamera == null ||
			   instance.fadeSceneOut == null)
			{
				if(onFinished != null)
					onFinished();
				yield break;
			}
			
			instance.guiCamera.gameObject.Play(0f, AnimationExt.Mode.StopOthers, instance.fadeSceneOut, AnimationExt.Direction.Forward,
			                                   null, delegate{ finished = true; }, UnscaledTime, UnscaledDeltaTime);
			
			while(!finished)
				yield return null;
			
			if(onFinished != null)
				onFinished();
		}
		public static void FadeSceneOut()
		{
			if(instance.guiCamera == null ||
			   instance.fadeSceneOut == null)
			{
				return;
			}
			
			instance.guiCamera.gameObject.Play(0f, AnimationExt.Mode.StopOthers, instance.fadeSceneOut, AnimationExt.Direction.Forward, null, null, UnscaledTime, UnscaledDeltaTime);
		}
		
		/// <summary>
		/// A second GameManager destroys its own object at once, so only the first survives scene
		/// loads and runs Init.
		/// </summary>
		private void Awake()
		{
			if(GameManager.instance != null)
			{
				UnityEngine.Object.DestroyImmediate(gameObject);
				return;
			}

			GameManager.instance = this;
			UnityEngine.Object.DontDestroyOnLoad(gameObject);

			Init();
		}
		
		private void Update()
		{
			// Real time, unaffected by timeScale, feeding the session length computed in Cleanup.
			_updateTime = UnityEngine.Time.realtimeSinceStartup;
		}

		private void OnDestroy()
		{
			Cleanup();
		}

		public void OnApplicationPause(bool isActive)
		{
			// Unity passes true while the application is paused, so appPaused mirrors that state.
			_appPaused = isActive;
		}

		private void OnGUI()
		{
			GUI.contentColor = new Color(0,0,0,0);
			GUILayout.Label("Test");
		}
	}
}
