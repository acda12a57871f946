using System;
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
			if(data == null)
			{
				data = Boot.NewDataFolder();
				Directory.CreateDirectory(Path.Combine(data, "Stats"));
				File.WriteAllText(Path.Combine(data, "Stats", "GlobalStats.xml"),
					"<?xml version=\"1.0\"?><GlobalStatistics><Players><Player Name=\"Ann\" /></Players><CurrentPlayer Name=\"Ann\" /></GlobalStatistics>");
			}
			BehindCheckGameManager gm = Boot.BehindCheck(data);
			gm.loadingScreenEndDelay = 0f;
			// What the editor's GUIResources.Refresh stores: no GUI prefabs but the windows given.
			GUIResources gui = gm.GetComponent<GUIResources>();
			gui.menus = gui.huds = gui.screens = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);
			gui.windows = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);
			return gm;
		}

		public static void Texts(params string[] keyValues)
		{
			for(int i = 0; i < keyValues.Length; i += 2)
				TextInterface.dictionary[keyValues[i]] = keyValues[i + 1];
		}

		public static GameObject Obj(string name, GameObject parent = null, float x = 0f, float y = 0f)
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent.transform;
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
			camera.cullingMask = ~(1 << LayerMask.NameToLayer("GUI"));
		}

		/// <summary>A clip of the given length (its curve animates nothing) with events (time, function, string argument).</summary>
		public static AnimationClip Clip(string name, float length, params (float time, string function, string arg)[] events)
		{
			var clip = new AnimationClip { name = name, legacy = true };
			clip.SetCurve("-", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(length, 0f)));
			foreach(var e in events)
				clip.AddEvent(new AnimationEvent { time = e.time, functionName = e.function, stringParameter = e.arg ?? "" });
			return clip;
		}

		/// <summary>A press and release over the object, seen through the GUI camera.</summary>
		public static void Click(GameObject go)
		{
			Input.SetMousePosition(GameManager.GUICamera.WorldToScreenPoint(go.transform.position));
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
		}

		public static void Seconds(float seconds)
		{
			EngineHost.RunFrames((int)Math.Ceiling(seconds * 30f));
		}

		/// <summary>Loads the next scene the way a scene's end does and runs until it is ready.</summary>
		public static T Enter<T>(string scene) where T : SceneManager
		{
			GameManager.ToNextScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == scene && SceneManager.IsReady(), 600));
			return SceneManager.Instance<T>();
		}
	}

	public class StoryTests
	{
		const string Story = "Long ago. The town slept.";

		static HUD_StoryScene BuildStoryScene()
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

			Fx.Enter<SceneManager_StoryScene>("Chapter1_Story");
			Assert.Equal(GameManager.CurrentSceneType.StoryBefore, GameManager.currentSceneType);
			Assert.Equal("CHAPTER ONE", hud.bigLabel.text);
			Assert.False(hud.typewriter.gameObject.activeSelf);
			Assert.False(hud.continueBtn.isOpened);

			Fx.Seconds(0.8f);
			UILabel text = hud.typewriter.GetComponent<UILabel>();
			Assert.True(hud.typewriter.gameObject.activeSelf);
			Assert.True(text.text.Length > 0 && text.text.Length < Story.Length && Story.StartsWith(text.text));

			hud.OnSkip();
			Assert.Equal(Story, text.text);

			Assert.True(EngineHost.RunUntil(() => hud.continueBtn.isOpened, 60));
			Fx.Seconds(0.1f);
			Fx.Click(hud.continueBtn.gameObject);
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 300));
			Assert.Equal(GameManager.CurrentSceneType.Playing, GameManager.currentSceneType);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
