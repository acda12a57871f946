/*
 * Builds minimal scenes in code and drives the game through them frame by frame at 1/30 s. Each
 * test first starts behind the Steam check with the player Ann and registers a builder under the
 * story scene's name. It then enters that scene through GameManager.ToNextScene, so the builder
 * runs during the load and fills in the objects the test reads afterwards. Time passes only
 * through EngineHost frames (Seconds, Click, RunUntil), and clicks reach buttons only through the
 * GUI camera, which is why buttons sit on the GUI layer with colliders. Each test ends by checking
 * that the next scene loaded and that no engine exception was recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Scene fixtures of issue 12: objects, clips with events, clicks through the GUI camera.</summary>
	public static class Fx
	{
		/// <summary>Starts behind the check with the player Ann selected and no loading-screen wait.</summary>
		public static BehindCheckGameManager StartWithPlayer(string data = null)
		{
			// The player data folder exists before boot, so the managers find Ann as the current
			// player when they load. A folder the caller passes in replaces it, for example one
			// made by Boot.PlayerData with saved statistics.
			BehindCheckGameManager gm = Boot.BehindCheck(data ?? Boot.PlayerData());
			gm.loadingScreenEndDelay = 0f;
			// What the editor's GUIResources.Refresh stores: no GUI prefabs but the windows given.
			GUIResources gui = gm.GetComponent<GUIResources>();
			// Menus, HUDs and screens share one empty object, but windows gets its own because
			// Window replaces windows.defaultArray; if windows were that shared object too, each
			// added window would also appear in the other three lists.
			gui.menus = gui.huds = gui.screens = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);
			gui.windows = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);
			return gm;
		}

		/// <summary>A message window prefab under GUI/Windows/Default, listed in the GUI resources with the others so made.</summary>
		public static T Window<T>() where T : UI_Message
		{
			GameObject prefab = new GameObject(typeof(T).Name);
			// The prefab is built while inactive and activated only once textLabel is set and it
			// is registered, so textLabel is already in place if activation starts the components.
			prefab.SetActive(false);
			T window = prefab.AddComponent<T>();
			window.textLabel = Add<UILabel>(prefab, "Text");
			string path = "GUI/Windows/Default/" + typeof(T).Name;
			// Registered under the path that Resources.Load looks up, so loading this path returns
			// the prefab, or its T component when a component type is asked for.
			EngineHost.RegisterResource(path, prefab);
			prefab.SetActive(true);
			GUIResources.GUIResourceData windows = GameManager.instance.GetComponent<GUIResources>().windows;
			// Copies the current rows, appends this window's (name, path) row and stores a new
			// array, so each call adds one row. StartWithPlayer must run first, because this reads
			// GameManager.instance and relies on windows starting empty.
			windows.defaultArray = new List<RowSS>(windows.defaultArray) { new RowSS(typeof(T).Name, path) }.ToArray();
			return window;
		}

		public static void Texts(params string[] keyValues)
		{
			// Arguments come in pairs, key then text, written straight into
			// TextInterface.dictionary and overwriting any existing key; Texts("A", "x", "B", "y")
			// sets two keys.
			for(int i = 0; i < keyValues.Length; i += 2)
				TextInterface.dictionary[keyValues[i]] = keyValues[i + 1];
		}

		public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f)
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent.transform;
			// x and y place the object in the world; z is always 1.
			go.transform.position = new Vector3(x, y, 1f);
			return go;
		}

		public static T Add<T>(GameObject parent, string name, float x = 0f, float y = 0f) where T : Component
		{
			return Obj(name, parent, x, y).AddComponent<T>();
		}

		/// <summary>A button on the GUI layer with a collider, at (x, y).</summary>
		public static T Button<T>(GameObject parent, string name, float x, float y) where T : Component
		{
			GameObject go = Obj(name, parent, x, y);
			// The GUI layer and the collider let Click hit the object through the GUI camera;
			// SceneBase's main camera leaves this layer out.
			go.layer = LayerMask.NameToLayer("GUI");
			go.AddComponent<BoxCollider>();
			return go.AddComponent<T>();
		}

		/// <summary>What every scene holds: the input dispatcher and the main camera (which does not see the GUI layer).</summary>
		public static void SceneBase()
		{
			Obj("Input").AddComponent<InputDispatcher>();
			GameObject cam = Obj("Main Camera");
			cam.tag = "MainCamera";
			Camera camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			// Clears only the GUI layer's bit in the mask, so the main camera still sees every
			// other layer.
			camera.cullingMask = ~(1 << LayerMask.NameToLayer("GUI"));
		}

		/// <summary>A clip of the given length (its curve animates nothing) with events (time, function, string argument).</summary>
		public static AnimationClip Clip(string name, float length, params (float time, string function, string arg)[] events)
		{
			var clip = new AnimationClip { name = name, legacy = true };
			// The flat curve on the path "-" moves nothing; its keys run from 0 to length, for
			// example 0 to 4 s for the cut scene's base clip.
			clip.SetCurve("-", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 0f)));
			foreach(var e in events)
				clip.AddEvent(new AnimationEvent { time = e.time, functionName = e.function, stringParameter = e.arg ?? "" });
			return clip;
		}

		/// <summary>A press and release over the object, seen through the GUI camera.</summary>
		public static void Click(GameObject go)
		{
			// The pointer moves in a frame of its own, the press comes in the next and the release
			// a frame later, so input sees the pointer over the object, then a down, then an up.
			// The screen point comes from the GUI camera, not the main one.
			Input.SetMousePosition(GameManager.GUICamera.WorldToScreenPoint(go.transform.position));
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
		}

		public static void Seconds(float seconds)
		{
			// Rounds up to whole frames of 1/30 s, and any part of a frame counts as a whole one:
			// 0.5 s runs 15 frames.
			EngineHost.RunFrames((int)Math.Ceiling(seconds * 30f));
		}

		/// <summary>Loads the next scene the way a scene's end does and runs until it is ready.</summary>
		public static T Enter<T>(string scene) where T : SceneManager
		{
			GameManager.ToNextScene();
			// Waits at most 600 frames for both the level name and SceneManager.IsReady; the test
			// fails here if the scene never gets ready.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == scene && SceneManager.IsReady(), 600));
			return SceneManager.Instance<T>();
		}
	}

	public class StoryTests
	{
		/// <summary>
		/// 25 characters; at the 10 per second set in BuildStoryScene they take about 2.5 s to
		/// type.
		/// </summary>
		const string Story = "Long ago. The town slept.";

		internal static HUD_StoryScene BuildStoryScene()
		{
			Fx.SceneBase();
			Fx.Obj("SceneManager").AddComponent<SceneManager_StoryScene>();
			GameObject hudObject = Fx.Obj("HUD_StoryScene");
			Animation intro = hudObject.AddComponent<Animation>();
			HUD_StoryScene hud = hudObject.AddComponent<HUD_StoryScene>();
			hud.bigLabel = Fx.Add<UILabel>(hudObject, "Title");
			hud.typewriter = Fx.Add<Typewriter>(hudObject, "Text");
			hud.typewriter.charsPerSecond = 10f;
			// The intro clip shows Continue when it ends; the Continue button's click clip calls the HUD's OnContinue.
			hud.delayedAnimations = new[] { new HUD_StoryScene.AnimInfo { anim = intro, clips = new[]
			{
				new HUD_StoryScene.ClipInfo { clip = Fx.Clip("Intro", 1f, (1f, "ShowContinueButton", null)), typewriterDelay = 0.5f }
			} } };
			var continueBtn = Fx.Button<UI_ButtonAnimated>(hudObject, "Continue", 2f, -2f);
			continueBtn.gameObject.AddComponent<AnimationEventListner>();
			continueBtn.onClick = Fx.Clip("Press", 0.2f, (0.2f, "GetEvent", "HUD_StoryScene;OnContinue"));
			hud.continueBtn = continueBtn;
			return hud;
		}

		[Fact]
		public void TheStoryTypesOutAfterTheIntroAndContinueGoesOnToTheChapter()
		{
			Fx.StartWithPlayer();
			Fx.Texts("Chapter1_name", "Chapter one", "Chapter1_FindObjects_story", Story);
			HUD_StoryScene hud = null;
			EngineHost.RegisterScene("Chapter1_Story", () => hud = BuildStoryScene());

			// The builder registered above runs during this load, so hud is set once Enter
			// returns.
			Fx.Enter<SceneManager_StoryScene>("Chapter1_Story");
			Assert.Equal(GameManager.CurrentSceneType.StoryBefore, GameManager.currentSceneType);
			// The title is the Chapter1_name text in upper case.
			Assert.Equal("CHAPTER ONE", hud.bigLabel.text);
			Assert.False(hud.typewriter.gameObject.activeSelf);
			Assert.False(hud.continueBtn.isOpened);

			// By 0.8 s the intro's 0.5 s typewriter delay has passed and about 0.3 s of typing at
			// 10 characters per second has run, so the label holds a few leading characters of
			// Story, not all 25.
			Fx.Seconds(0.8f);
			UILabel text = hud.typewriter.GetComponent<UILabel>();
			Assert.True(hud.typewriter.gameObject.activeSelf);
			Assert.True(text.text.Length > 0 && text.text.Length < Story.Length && Story.StartsWith(text.text));

			hud.OnSkip();
			Assert.Equal(Story, text.text);

			Assert.True(EngineHost.RunUntil(() => hud.continueBtn.isOpened, 60));
			Fx.Seconds(0.1f);
			Fx.Click(hud.continueBtn.gameObject);
			// The Press clip runs 0.2 s before its event fires, so the next scene comes some
			// frames after the click; the wait is capped at 300 frames.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 300));
			Assert.Equal(GameManager.CurrentSceneType.Playing, GameManager.currentSceneType);
			Assert.Empty(EngineHost.Exceptions);
		}

		static AudioSourceExtended Source(GameObject parent, string name)
		{
			// With playOnAwake off, a source plays only when scene code starts it, so the
			// isPlaying checks show what the scene did.
			var source = Fx.Add<AudioSourceExtended>(parent, name);
			source.GetComponent<AudioSource>().playOnAwake = false;
			return source;
		}

		/// <summary>
		/// Mono, at 1000 samples per second, with seconds times 1000 samples, so the clip lasts the
		/// given time: Sound("Voice1", 2f) is 2000 samples.
		/// </summary>
		static AudioClip Sound(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

		/// <summary>
		/// Returns the volume of the first playing MusicASE whose clip is the given one, or -1 when
		/// none plays it, so a result above 0 also shows that the clip is playing.
		/// </summary>
		static float MusicVolume(AudioClip clip)
		{
			foreach(MusicASE source in UnityEngine.Object.FindObjectsOfType<MusicASE>())
			{
				if(source.audioClip == clip && source.isPlaying)
					return source.Volume;
			}
			return -1f;
		}

		/// <summary>
		/// A cut scene: the base clip (on the scene manager, whose events pause it at 1 s, 2 s and 3 s and start the rain
		/// track) ends the scene at 4 s; three text lines with voices; the HUD's finishing clip.
		/// </summary>
		static SceneManager_CutScene BuildCutScene(out HUD_CutScene hud)
		{
			Fx.SceneBase();
			GameObject smObject = Fx.Obj("SceneManager");
			Animation baseAnim = smObject.AddComponent<Animation>();
			SceneManager_CutScene sm = smObject.AddComponent<SceneManager_CutScene>();
			sm.baseAnimation = new SceneManager_CutScene.AnimInfo { anim = baseAnim,
				clip = Fx.Clip("Base", 4f, (0.1f, "PlayAdditionalTrack", "Rain"), (1f, "PauseAnimation", null), (2f, "PauseAnimation", null), (3f, "PauseAnimation", null)) };
			// The keys are looked up with the chapter's story prefix, since EnterCutScene sets
			// Chapter1_Story_Line1 and the label then reads "Line one.". They pair with the voices
			// by index, so Line2 goes with Voice2.
			sm.textKeys = new[] { "Line1", "Line2", "Line3" };
			sm.voice = new[] { Sound("Voice1", 2f), Sound("Voice2", 2f), Sound("Voice3", 2f) };
			sm.voiceSource = Source(smObject, "Voice");
			// The test expects Theme under the first line and Theme2 playing by the third.
			sm.orderedTracks = new[] { Sound("Theme", 60f), Sound("Theme2", 60f) };
			sm.additionalTracks = new[] { new SceneManager_CutScene.TrackKeyValue { key = "Rain",
				value = new SceneManager_CutScene.TrackInfo { source = Source(smObject, "RainSource"), clip = Sound("Rain", 30f) } } };

			GameObject hudObject = Fx.Obj("HUD_CutScene");
			hud = hudObject.AddComponent<HUD_CutScene>();
			hud.textDelay = 0.2f;
			hud.typewriter = Fx.Add<Typewriter>(hudObject, "Text");
			hud.typewriter.gameObject.AddComponent<UI_ElementSimple>();
			// The third line has 29 characters, which take about 1.45 s at 20 characters per
			// second.
			hud.typewriter.charsPerSecond = 20f;
			hud.continueBtn = Fx.Button<UI_Button>(hudObject, "Continue", 2f, -2f);
			hud.skipBtn = Fx.Button<UI_Button>(hudObject, "Skip", -2f, -2f);
			Animation outro = Fx.Add<Animation>(hudObject, "Outro");
			hud.animOnFinish = new HUD_CutScene.AnimInfo { anim = outro, clips = new[] { new HUD_CutScene.ClipInfo { clip = Fx.Clip("Outro", 0.5f) } } };
			return sm;
		}

		/// <summary>Boots with a player and enters the cut scene with its three text lines.</summary>
		static SceneManager_CutScene EnterCutScene(out HUD_CutScene hud)
		{
			Fx.StartWithPlayer();
			Fx.Texts("Chapter1_Story_Line1", "Line one.", "Chapter1_Story_Line2", "Line two.", "Chapter1_Story_Line3", "The third line is a long one.");
			HUD_CutScene builtHud = null;
			SceneManager_CutScene sm = null;
			// hud is an out parameter, which a lambda cannot capture, so the builder writes
			// builtHud and the value is copied out after the load has run it.
			EngineHost.RegisterScene("Chapter1_Story", () => sm = BuildCutScene(out builtHud));
			Fx.Enter<SceneManager_CutScene>("Chapter1_Story");
			hud = builtHud;
			return sm;
		}

		[Fact]
		public void TheCutSceneVoicesEachLineOverDuckedMusicAndContinueLeadsToTheEnd()
		{
			HUD_CutScene hud;
			SceneManager_CutScene sm = EnterCutScene(out hud);
			UILabel text = hud.typewriter.GetComponent<UILabel>();

			Assert.True(EngineHost.RunUntil(() => hud.continueBtn.isOpened, 60));
			Assert.True(sm.IsPaused());
			Assert.Equal("Line one.", text.text);
			Assert.True(sm.voiceSource.isPlaying && sm.voiceSource.audioClip == sm.voice[0]);
			// The value must be 0.7 to two decimal places while the first voice plays over the
			// theme.
			Assert.Equal(0.7f, MusicVolume(sm.orderedTracks[0]), 2);
			Assert.True(sm.additionalTracks[0].value.source.isPlaying);

			Fx.Seconds(0.1f);
			Fx.Click(hud.continueBtn.gameObject);
			Assert.False(sm.IsPaused());
			Assert.False(sm.voiceSource.isPlaying);
			// Fast-forward before the line starts: it shows once, at once, with its own voice.
			hud.ShowTextImmediate();
			Assert.Equal("Line two.", text.text);
			Assert.Same(sm.voice[1], sm.voiceSource.audioClip);
			Fx.Seconds(0.4f);
			Assert.Equal("Line two.", text.text);
			Assert.Same(sm.voice[1], sm.voiceSource.audioClip);
			// At most 8 frames, because fast-forward is expected to reopen Continue almost at
			// once.
			Assert.True(EngineHost.RunUntil(() => hud.continueBtn.isOpened, 8));

			Fx.Seconds(0.1f);
			Fx.Click(hud.continueBtn.gameObject);
			// After the second click, the third voice must start within 30 frames while Theme2 is
			// playing.
			Assert.True(EngineHost.RunUntil(() => sm.voiceSource.isPlaying, 30));
			Assert.Same(sm.voice[2], sm.voiceSource.audioClip);
			Assert.True(MusicVolume(sm.orderedTracks[1]) > 0f);

			// Fast-forward: the whole line at once, and the clips at fastForwardSpeed reach the next pause (0.8 s of clip) in a few frames.
			Fx.Seconds(0.1f);
			// After 0.1 s the 29-character line is still far from complete.
			Assert.NotEqual("The third line is a long one.", text.text);
			hud.ShowTextImmediate();
			Assert.Equal("The third line is a long one.", text.text);
			Assert.True(EngineHost.RunUntil(() => hud.continueBtn.isOpened, 8));
			Assert.Same(sm.voice[2], sm.voiceSource.audioClip);

			Fx.Seconds(0.1f);
			Fx.Click(hud.continueBtn.gameObject);
			// The final click starts the HUD's Outro clip at once.
			Assert.True(hud.animOnFinish.anim["Outro"].enabled);
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 150));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SkipStopsTheVoiceTracksAndClipsAndEndsTheCutSceneOnce()
		{
			HUD_CutScene hud;
			SceneManager_CutScene sm = EnterCutScene(out hud);
			int ends = 0;
			// Counts the onCutsceneEnd calls: the count must be 1 right after the click and still
			// 1 once the next scene has loaded.
			sm.onCutsceneEnd = () => ends++;
			Assert.True(EngineHost.RunUntil(() => hud.skipBtn.isOpened, 60));
			Fx.Seconds(0.1f);
			// Voice and rain are both playing before the skip, so the checks after the click show
			// that the skip stopped them.
			Assert.True(sm.voiceSource.isPlaying && sm.additionalTracks[0].value.source.isPlaying);

			Fx.Click(hud.skipBtn.gameObject);
			Assert.Equal(1, ends);
			Assert.False(sm.voiceSource.isPlaying);
			Assert.False(sm.additionalTracks[0].value.source.isPlaying);
			Assert.False(sm.baseAnimation.anim["Base"].enabled);
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 150));
			Assert.Equal(1, ends);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OnlyTheIntroClipsForTheChaptersSceneRunAndTheLongestOfTheirDelaysHoldsTheText()
		{
			Fx.StartWithPlayer();
			HUD_StoryScene hud = null;
			EngineHost.RegisterScene("Chapter1_Story", () =>
			{
				hud = BuildStoryScene();
				Animation intro = hud.delayedAnimations[0].anim;
				// Conditions name the playable scene the story belongs to, not the story scene itself.
				hud.delayedAnimations[0].clips = new[]
				{
					new HUD_StoryScene.ClipInfo { clip = Fx.Clip("Short", 1f), typewriterDelay = 0.3f, scenesCondition = new[] { "Chapter1_FindObjects" } },
					new HUD_StoryScene.ClipInfo { clip = Fx.Clip("Long", 1f), typewriterDelay = 0.6f, scenesCondition = new[] { "Chapter1_MiniGame", "Chapter1_FindObjects" } },
					new HUD_StoryScene.ClipInfo { clip = Fx.Clip("Other", 1f), typewriterDelay = 2f, scenesCondition = new[] { "Chapter1_Story" } }
				};
			});
			Fx.Enter<SceneManager_StoryScene>("Chapter1_Story");
			Animation anim = hud.delayedAnimations[0].anim;
			Assert.True(anim["Long"].enabled);
			Assert.Null(anim["Other"]);
			// The matching clips' delays are 0.3 s and 0.6 s, and the longer one holds: the text
			// is still hidden at 0.5 s and shows at 0.7 s, while Other's 2 s delay plays no part.
			Fx.Seconds(0.5f);
			Assert.False(hud.typewriter.gameObject.activeSelf);
			Fx.Seconds(0.2f);
			Assert.True(hud.typewriter.gameObject.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
