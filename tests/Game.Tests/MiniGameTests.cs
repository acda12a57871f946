using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>A mini-game of the shared flow, as SeaFight and BattleSpace join it: the yes/no prompts run from its Update.</summary>
	public class FlowMiniGame : SceneManager_MiniGames
	{
		public int replays;
		public override void SetData() { State = MiniGameState.Game; }
		public override void Replay() { replays++; State = MiniGameState.Game; }
		public void Win() { State = MiniGameState.EndGame; onComplete(); }
		public void Lose() { State = MiniGameState.EndGame; onEnd(); }
		protected override void Update()
		{
			if(State == MiniGameState.Pause)
				PauseUpdate();
			else if(State == MiniGameState.EndGame)
				EndGameUpdate();
		}
		protected override void NoYesClickPause(bool yes)
		{
			if(yes)
				onClose();
			else
				State = MiniGameState.Game;
		}
	}

	/// <summary>The objects every mini-game scene holds, built in code.</summary>
	public static class MiniGameScene
	{
		public const string Name = "Chapter1_MiniGame";

		public static GameObject Go(string name, Transform parent = null, params Type[] components)
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			foreach(Type t in components)
				go.AddComponent(t);
			return go;
		}

		public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size)
		{
			GameObject go = Go(name, parent);
			go.transform.position = position;
			var box = go.AddComponent<BoxCollider>();
			box.size = size;
			return box;
		}

		/// <summary>Boots behind the Steam check with a player who may play the mini-game (scene 1), and registers its scene.</summary>
		public static BehindCheckGameManager Boot(Action build)
		{
			string data = Tests.Boot.NewDataFolder();
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Stats"));
			System.IO.File.WriteAllText(System.IO.Path.Combine(data, "Stats", "GlobalStats.xml"),
				"<?xml version=\"1.0\"?><GlobalStatistics><Players><Player Name=\"Ann\" /></Players><CurrentPlayer Name=\"Ann\" /></GlobalStatistics>");
			BehindCheckGameManager gm = Tests.Boot.BehindCheck(data);
			ProfileManager.FinishedScenes = 1;
			ProfileManager.LastPlayedScene = 1;
			EngineHost.RegisterScene(Name, build);
			return gm;
		}

		/// <summary>The main menu's Continue: GameManager goes on to the mini-game scene, which is run until its flow has started.</summary>
		public static void Enter()
		{
			GameManager.ToNextScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Name && SceneManager.IsReady(), 600));
			EngineHost.RunFrames(2);
		}

		/// <summary>The main camera (layer Default only), the input dispatcher and a HUD whose message node holds Message_Quest windows.</summary>
		public static T BuildCommon<T>(Transform root, Type hudType, params string[] messageKeys) where T : SceneManager_MiniGames
		{
			GameObject cam = Go("Main Camera", root);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			Camera camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 20;
			camera.cullingMask = 1;
			Go("InputDispatcher", root, typeof(InputDispatcher));

			GameObject window = Go("Message_Quest", null, typeof(FadableObject));
			var message = window.AddComponent<Message_Quest>();
			message.textLabel = Go("Text", window.transform).AddComponent<UILabel>();
			message.icoTypeMapping = new Message_Quest.IcoTypeMapping[0];
			message.nextButton = Go("Next", window.transform);
			message.replayButton = Go("Replay", window.transform);
			message.skipButton = Go("Skip", window.transform);
			EngineHost.RegisterResource("GUI/Windows/Default/Message_Quest", window);
			// The first scene's GUI table: the message window; no menus, HUDs or screens.
			GUIResources gui = GameManager.instance.GetComponent<GUIResources>();
			gui.windows = new GUIResources.GUIResourceData(
				new[] { new RowSS(typeof(Message_Quest).ToString(), "GUI/Windows/Default/Message_Quest") }, new RowSS[0], new RowSS[0]);
			gui.menus = gui.huds = gui.screens = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);

			GameObject hud = Go("HUD", root, typeof(FadableObject));
			var ui = (UI_HUD)hud.AddComponent(hudType);
			ui.hudLayers = new UI_HUD.HUDLayer[0];
			ui.messageNode = Go("Messages", hud.transform, typeof(FadableObject)).AddComponent<UI_NodeMessage>();

			var db = Go("Messages", root).AddComponent<MessagesDataBase>();
			db.questMessages = messageKeys.Select(k => new MessageDataMap_Quest
			{
				key = k,
				message = new MessageData_Quest { textKey = k, buttonActive = k == "Start" ? Message_Quest.ButtonActive.Next : k == "Fail" ? Message_Quest.ButtonActive.ReplayAndSkip : Message_Quest.ButtonActive.NextAndReplay }
			}).ToArray();

			GameObject sm = Go("SceneManager", root);
			return sm.AddComponent<T>();
		}

		public static Message_Quest Message()
		{
			return UnityEngine.Object.FindObjectOfType<Message_Quest>();
		}
	}

	public class MiniGameTests
	{
		static FlowMiniGame BuildFlowScene()
		{
			var root = MiniGameScene.Go("Scene").transform;
			return MiniGameScene.BuildCommon<FlowMiniGame>(root, typeof(HUD_MiniGame), "Start", "Complete", "Fail");
		}

		[Fact]
		public void TheMiniGameFlowShowsStartThenCompleteOrFailAndGoesOn()
		{
			FlowMiniGame game = null;
			MiniGameScene.Boot(() => game = BuildFlowScene());
			MiniGameScene.Enter();

			Message_Quest message = MiniGameScene.Message();
			Assert.True(message.isOpened);
			Assert.Equal("Start", message.Data.textKey);
			message.OnNext();
			EngineHost.RunFrames(2);
			Assert.Equal(MiniGameState.Game, game.State);

			game.Lose();
			EngineHost.RunFrames(2);
			Assert.Equal("Fail", message.Data.textKey);
			message.OnReplay();
			EngineHost.RunFrames(2);
			Assert.Equal(1, game.replays);

			game.Win();
			EngineHost.RunFrames(2);
			Assert.True(message.isOpened);
			Assert.Equal("Complete", message.Data.textKey);
			message.OnNext();
			bool ok = EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 600);
			Console.WriteLine("level " + Application.loadedLevelName + " ready " + SceneManager.IsReady() + " inst " + (SceneManager.Instance() != null) + " msg " + message.isOpened + " exc " + string.Join("\n", EngineHost.Exceptions.Select(e => e.ToString())));
			Assert.True(ok);
			Assert.Equal(2, ProfileManager.FinishedScenes);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
