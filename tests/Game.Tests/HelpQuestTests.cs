using System;
using System.IO;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A story scene whose manager shows the scene's tips through SceneManager.ShowHelps, as the game's scene managers do.</summary>
	public class TipsScene : SceneManager_StoryScene
	{
		public void Tips(string[] ids, bool forced, float delay, Func<bool>[] checks = null, Action onFinished = null)
		{
			ShowHelps(ids, forced, delay, null, null, checks, onFinished);
		}
	}

	public class HelpQuestTests
	{
		/// <summary>The help tip prefab: child 0 the arrow (clip "Arrow", a sprite), child 1 the back sprite with its label.</summary>
		static void RegisterHelpPrefab()
		{
			GameObject prefab = new GameObject("HelpElementNGUI");
			prefab.SetActive(false);
			prefab.AddComponent<HelpElementNGUI>();
			Animation arrow = Fx.Add<Animation>(prefab, "Arrow");
			arrow.AddClip(Fx.Clip("Arrow", 1f), "Arrow");
			Fx.Add<UISprite>(arrow.gameObject, "Sprite").height = 20;
			UISprite back = Fx.Add<UISprite>(prefab, "Back");
			back.width = 100;
			back.height = 40;
			Fx.Add<UILabel>(back.gameObject, "Label");
			EngineHost.RegisterResource("GUI/Help/HelpElementNGUI", prefab);
			prefab.SetActive(true);
		}

		/// <summary>A story scene with the help container (tips Lamp, at a target, and Door, with no arrow; 1 s minimum).</summary>
		static TipsScene BuildTipsScene()
		{
			Fx.SceneBase();
			RegisterHelpPrefab();
			TipsScene sm = Fx.Obj("SceneManager").AddComponent<TipsScene>();
			HelpContainerNGUI container = Fx.Obj("Help").AddComponent<HelpContainerNGUI>();
			container.minLifespan = 1f;
			Fx.Add<UIRoot>(container.gameObject, "Root").gameObject.AddComponent<UIPanel>();
			Transform lamp = Fx.Obj("Lamp", null, 1f, 2f).transform;
			container.elements.Add(new HelpControllerNGUI.HelpElement("Lamp", "", lamp, HelpDir.Left) { usePersonalMinLifespan = false });
			container.elements.Add(new HelpControllerNGUI.HelpElement("Door", "", Vector3.zero, HelpDir.None) { usePersonalMinLifespan = false });
			return sm;
		}

		static HelpElementNGUI ShownTip()
		{
			return UnityEngine.Object.FindObjectOfType<HelpElementNGUI>();
		}

		[Fact]
		public void TheScenesTipsShowInTurnAndTheirShowingIsSavedWithThePlayer()
		{
			string data = Boot.NewDataFolder();
			Directory.CreateDirectory(Path.Combine(data, "Stats"));
			File.WriteAllText(Path.Combine(data, "Stats", "GlobalStats.xml"),
				"<?xml version=\"1.0\"?><GlobalStatistics><Players><Player Name=\"Ann\" /></Players><CurrentPlayer Name=\"Ann\" /></GlobalStatistics>");
			Fx.StartWithPlayer(data);
			Fx.Texts("Chapter1_FindObjects_Help_Lamp", "Light {0} lamps", "Chapter1_FindObjects_Help_Door", "Open the door");
			TipsScene sm = null;
			EngineHost.RegisterScene("Chapter1_Story", () => sm = BuildTipsScene());
			Fx.Enter<TipsScene>("Chapter1_Story");

			bool lampDone = false, finished = false;
			SceneManager.SetHelpParameters("Lamp", 3);
			sm.Tips(new[] { "Lamp", "Door" }, false, 0.5f, new Func<bool>[] { () => lampDone, () => true }, () => finished = true);
			float askedAt = Time.unscaledTime;
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 60));
			Assert.InRange(Time.unscaledTime - askedAt, 0.49f, 0.55f);
			float shownAt = Time.unscaledTime;
			EngineHost.Frame(1f / 30f);
			HelpElementNGUI tip = ShownTip();
			Assert.Equal("Light 3 lamps", tip.GetComponentInChildren<UILabel>().text);
			Assert.Equal(HelpDir.Left, tip.dir);
			Assert.Equal(new Vector3(1f, 2f, 1f), tip.transform.position);
			Assert.Equal(270f, (tip.transform.GetChild(0).localEulerAngles.z + 360f) % 360f, 3);
			Assert.Same(tip.transform.parent, UnityEngine.Object.FindObjectOfType<HelpContainerNGUI>().uiRoot.transform);

			// Its check allows the close at once, but it stays its minimum second; the next one follows after its own
			// delay (0.5 s), without an arrow.
			lampDone = true;
			Assert.True(EngineHost.RunUntil(() => ShownTip() == null, 60));
			Assert.InRange(Time.unscaledTime - shownAt, 0.99f, 1.05f);
			Assert.True(SceneManager.HelpIsShown("Lamp"));
			float closedAt = Time.unscaledTime;
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 60));
			Assert.InRange(Time.unscaledTime - closedAt, 0.49f, 0.55f);
			EngineHost.Frame(1f / 30f);
			tip = ShownTip();
			Assert.Equal("Open the door", tip.GetComponentInChildren<UILabel>().text);
			Assert.Null(tip.GetComponentInChildren<Animation>());
			Fx.Seconds(1.1f);
			Assert.Null(ShownTip());
			Assert.True(finished);

			sm.EndScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 300));
			string saved = File.ReadAllText(Path.Combine(data, "Stats", "Players", "Ann_Stats.xml"));
			Assert.Contains("ID=\"Chapter1_FindObjects_Help_Lamp\" NeedShow=\"false\"", saved);
			Assert.Contains("ID=\"Chapter1_FindObjects_Help_Door\" NeedShow=\"false\"", saved);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
