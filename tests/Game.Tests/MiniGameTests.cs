/*
 * Builds mini-game scenes entirely in code and drives them frame by frame through the engine host
 * to check the shared mini-game flow, the Exchange game and the Fastfood game. MiniGameScene.Boot
 * registers a scene-build callback and must come before Enter, which loads the scene; the callback
 * fills the scene manager that the caller captured in a local, so that local is read only after
 * Enter. The static scene classes place objects at known world points so that Click can hit their
 * colliders through the main camera. Private state is read and private methods are called by
 * reflection. The tests share static state such as the ProfileManager counters,
 * HelpControllerNGUI.currentElement and the share buttons' static event, so each start resets what
 * it relies on.
 */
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
		/// <summary>
		/// Counts the calls to Replay; the first flow test expects 1 after the Fail message's
		/// Replay.
		/// </summary>
		public int replays;
		/// <summary>
		/// Has no data to prepare: it only switches to Game.
		/// </summary>
		public override void SetData() { State = MiniGameState.Game; }
		/// <summary>
		/// Returns to Game after counting, so the next Win or Lose can end the round again.
		/// </summary>
		public override void Replay() { replays++; State = MiniGameState.Game; }
		/// <summary>
		/// Sets EndGame before raising onComplete; the tests then expect the Complete message to
		/// open.
		/// </summary>
		public void Win() { State = MiniGameState.EndGame; onComplete(); }
		/// <summary>
		/// Same as Win but raises onEnd, after which the tests expect the Fail message.
		/// </summary>
		public void Lose() { State = MiniGameState.EndGame; onEnd(); }
		/// <summary>
		/// Escape only matters in Game, where it pauses. Pause and EndGame hand each frame to the
		/// base class's prompt handlers, which read the arrows, Enter and the mouse. Any other
		/// state does nothing.
		/// </summary>
		protected override void Update()
		{
			switch(State)
			{
			case MiniGameState.Game:
				if(Input.GetKeyDown(KeyCode.Escape))
					State = MiniGameState.Pause;
				break;
			case MiniGameState.Pause:
				PauseUpdate();
				break;
			case MiniGameState.EndGame:
				EndGameUpdate();
				break;
			}
		}
		/// <summary>
		/// Yes closes the mini-game, which the pause test expects to reach the main menu without
		/// counting a finished scene. No resumes play.
		/// </summary>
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
		/// <summary>
		/// Serves as the key under which Boot registers the scene, as the level name Enter waits
		/// for, as the prefix of the help keys, and as the scenePrefix of the star bonus.
		/// </summary>
		public const string Name = "Chapter1_MiniGame";

		/// <summary>
		/// The parent is set only when one is given, so a null parent leaves the object at the top
		/// level. Components are added in the order listed, and none is also valid.
		/// </summary>
		public static GameObject Go(string name, Transform parent = null, params Type[] components)
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			foreach(Type t in components)
				go.AddComponent(t);
			return go;
		}

		/// <summary>
		/// The position is set after parenting, so it is a world position. The collider size is in
		/// world units as long as every parent keeps unit scale, which holds for everything built
		/// here.
		/// </summary>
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
			// With FinishedScenes at 1 as the baseline, a completed or skipped game is expected to
			// leave 2 and an exit to the menu to leave 1.
			BehindCheckGameManager gm = Tests.Boot.BehindCheck(Tests.Boot.PlayerData());
			ProfileManager.FinishedScenes = 1;
			ProfileManager.LastPlayedScene = 1;
			EngineHost.RegisterScene(Name, build);
			return gm;
		}

		/// <summary>The main menu's Continue: GameManager goes on to the mini-game scene, which is run until its flow has started.</summary>
		public static void Enter()
		{
			// Waits up to 600 frames for the level to load and report ready. The two extra frames
			// let the flow open the Start message, which the first flow test checks right after
			// Enter.
			GameManager.ToNextScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Name && SceneManager.IsReady(), 600));
			EngineHost.RunFrames(2);
		}

		/// <summary>The main camera (layer Default only), the input dispatcher, a HUD whose message node holds Message_Quest windows and the Start, Complete and Fail messages.</summary>
		public static T BuildCommon<T>(Transform root, Type hudType) where T : SceneManager_MiniGames
		{
			// Click converts world points through Camera.main, which needs the MainCamera tag.
			// With orthographicSize 20 the view is 40 units high around the origin, so points such
			// as y = -15 or y = 15 are on screen.
			GameObject cam = Go("Main Camera", root);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0, 0, -10);
			Camera camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 20;
			// Mask 1 is the bit of layer 0, Default, so only Default objects are drawn.
			camera.cullingMask = 1;
			Go("InputDispatcher", root, typeof(InputDispatcher));

			// The window is a top-level prefab, not under root, registered under the path the GUI
			// table below points to. Its Next, Replay and Skip children are the objects whose
			// activeSelf the flow tests check.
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
			// The chained assignment gives menus, HUDs and screens one shared empty table.
			gui.menus = gui.huds = gui.screens = new GUIResources.GUIResourceData(new RowSS[0], new RowSS[0], new RowSS[0]);

			GameObject hud = Go("HUD", root, typeof(FadableObject));
			// The cast requires hudType to derive from UI_HUD. The Fastfood scene later finds this
			// component again as HUD_Fastfood.
			var ui = (UI_HUD)hud.AddComponent(hudType);
			ui.hudLayers = new UI_HUD.HUDLayer[0];
			ui.messageNode = Go("Messages", hud.transform, typeof(FadableObject)).AddComponent<UI_NodeMessage>();

			var db = Go("Messages", root).AddComponent<MessagesDataBase>();
			// Three quest messages: Start offers Next only, Fail offers Replay and Skip, and
			// Complete offers Next and Replay.
			db.questMessages = new[] { "Start", "Complete", "Fail" }.Select(k => new MessageDataMap_Quest
			{
				key = k,
				message = new MessageData_Quest { textKey = k, buttonActive = k == "Start" ? Message_Quest.ButtonActive.Next : k == "Fail" ? Message_Quest.ButtonActive.ReplayAndSkip : Message_Quest.ButtonActive.NextAndReplay }
			}).ToArray();

			// Unity runs Awake as soon as a component is added to an active object, so the scene
			// manager comes last, once the camera, HUD and messages exist. Fields that callers
			// assign afterwards are set before its Start.
			GameObject sm = Go("SceneManager", root);
			return sm.AddComponent<T>();
		}

		/// <summary>A help container whose tips (text only, no arrow) can be shown and closed, and the tip prefab.</summary>
		public static void BuildHelps(Transform root, params string[] names)
		{
			// Each tip's key and text are the same string, with no position offset, no arrow
			// direction and a zero minimum lifespan. The tip prefab has an Arrow child and a Back
			// sprite holding the Text label.
			GameObject container = Go("Helps", root);
			Go("UI Root", container.transform, typeof(UIRoot), typeof(UIPanel));
			var helps = container.AddComponent<HelpContainerNGUI>();
			helps.minLifespan = 0f;
			foreach(string n in names)
				helps.elements.Add(new HelpControllerNGUI.HelpElement(n, n, Vector3.zero, HelpDir.None, 0f));
			GameObject tip = Go("HelpElementNGUI");
			Go("Arrow", tip.transform);
			Go("Text", Go("Back", tip.transform, typeof(UISprite)).transform, typeof(UILabel));
			EngineHost.RegisterResource("GUI/Help/HelpElementNGUI", tip);
			tip.AddComponent<HelpElementNGUI>();
		}

		/// <summary>Presses the left button over the world point (as the main camera sees it) and releases it, a frame each.</summary>
		public static void Click(Vector3 world)
		{
			// The press lasts one 1/30 s frame and the release another, so each Click advances the
			// game by 1/15 s.
			Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
		}

		public static Message_Quest Message()
		{
			// Returns the first window found, so it relies on only one message window existing at
			// a time.
			return UnityEngine.Object.FindObjectOfType<Message_Quest>();
		}
	}

	/// <summary>The Exchange scene: four share rows with their buttons and texts, the timeline with the events, the clock and the prompt.</summary>
	public static class ExchangeScene
	{
		/// <summary>
		/// The tip keys of the Exchange scene; BuildHelps turns each one into a help element.
		/// </summary>
		public static readonly string[] Helps = { "Funds", "Fortune", "Action", "ForecastUp", "Buy", "QuantityAction", "WaitEndDay",
			"ProfitUp", "FortuneUp", "Events", "EventFlood", "Sell", "OccuredFlood", "Tax", "WatchEvents", "Increase", "SkipDay" };

		/// <summary>
		/// Rows are 6 units apart starting at y = 10, so row 0 sits at y 10 and row 3 at y -8. The
		/// 3-unit boxes at x -10 and -6 leave a gap of 1 unit between Buy and Sell.
		/// </summary>
		public static Vector3 BuyAt(int row) { return new Vector3(-10, 10 - 6 * row, 0); }
		public static Vector3 SellAt(int row) { return new Vector3(-6, 10 - 6 * row, 0); }
		/// <summary>
		/// Time, Yes, No and Exit share the bottom line at y = -15.
		/// </summary>
		public static readonly Vector3 TimeAt = new Vector3(20, -15, 0), YesAt = new Vector3(-3, -15, 0), NoAt = new Vector3(3, -15, 0), ExitAt = new Vector3(-20, -15, 0);

		/// <summary>
		/// num is the share row; the prompt and exit buttons use -1 because they belong to no row.
		/// </summary>
		static ExchangeButton Button(string name, Transform parent, Vector3 at, int num)
		{
			BoxCollider box = MiniGameScene.Box(name, parent, at, new Vector3(3, 3, 1));
			box.gameObject.AddComponent<tk2dSprite>();
			var button = box.gameObject.AddComponent<ExchangeButton>();
			button.num = num;
			return button;
		}

		static T Text<T>(string name, Transform parent) where T : Component
		{
			return MiniGameScene.Go(name, parent).AddComponent<T>();
		}

		public static SceneManager_Exchange Build()
		{
			// The share buttons' event is static: a scene a previous test left running would still hold it (its end unhooks it).
			typeof(ExchangeButton).GetField("onExchangeButtonClickNum", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			Transform root = MiniGameScene.Go("Scene").transform;
			MiniGameScene.BuildHelps(root, Helps);
			var sm = MiniGameScene.BuildCommon<SceneManager_Exchange>(root, typeof(HUD_MiniGame));
			Transform board = MiniGameScene.Go("Board", root).transform;
			// The four arrays are indexed by row and filled together in the loop below.
			sm.buttonBuys = new ExchangeButton[4];
			sm.buttonSells = new ExchangeButton[4];
			sm.quantity = new tk2dTextMesh[4];
			sm.purshasePrice = new tk2dTextMesh[4];
			sm.profit = new tk2dTextMesh[4];
			for(int i = 0; i < 4; i++)
			{
				sm.buttonBuys[i] = Button("Buy", board, BuyAt(i), i);
				sm.buttonSells[i] = Button("Sell", board, SellAt(i), i);
				sm.quantity[i] = Text<tk2dTextMesh>("Quantity" + i, board);
				sm.purshasePrice[i] = Text<tk2dTextMesh>("PurchasePrice" + i, board);
				sm.profit[i] = Text<tk2dTextMesh>("Profit" + i, board);
			}
			// The three column parents are created at the top level, outside root.
			foreach(string parent in new[] { "YesterdayParent", "TodayParent", "ForecastParent" })
				MiniGameScene.Go(parent);
			sm.uiRoot = Text<UIRoot>("UI Root", root);
			sm.fortuneText = Text<UILabel>("Fortune", board);
			sm.fundsText = Text<UILabel>("Funds", board);
			sm.dayNumbText = Text<UILabel>("Day", board);
			sm.textSpecifyEvent = Text<UILabel>("EventName", board);
			sm.tickerText = Text<UILabel>("Ticker", board);
			sm.tickerRightPos = MiniGameScene.Go("TickerRight", board).transform;
			sm.tickerRightPos.position = new Vector3(25, 18, 0);
			sm.textChangePosLeft = MiniGameScene.Go("MoneyLeft", board).transform;
			sm.textChangePosRight = MiniGameScene.Go("MoneyRight", board).transform;
			sm.textChangePosRight.position = new Vector3(10, 0, 0);
			sm.cursorObj = MiniGameScene.Go("Cursor", root).transform;

			// Left, today and right marks sit at x -20, 0 and 20 on y = 15. The trading test
			// expects a coming event's object to lie to the right of today's mark.
			Transform line = MiniGameScene.Go("MindLine", root).transform;
			sm.leftMind = MiniGameScene.Go("Left", line);
			sm.todayMind = MiniGameScene.Go("Today", line);
			sm.rightMind = MiniGameScene.Go("Right", line);
			sm.leftMind.transform.position = new Vector3(-20, 15, 0);
			sm.todayMind.transform.position = new Vector3(0, 15, 0);
			sm.rightMind.transform.position = new Vector3(20, 15, 0);
			sm.sinFlow = MiniGameScene.Go("Marker", line).AddComponent<MathAdv.SinFlow>();
			sm.mindEventsObj = MiniGameScene.Go("MindEvent", line).transform;
			// Creates one child per event id of a fresh ExchangeLocalizeInfo, each with a sprite
			// and an Animation that holds a clip named "Event".
			foreach(ExchangeEventLocalizeInfo e in new ExchangeLocalizeInfo().eventNames)
				MiniGameScene.Go(e.id, sm.mindEventsObj, typeof(tk2dSprite)).AddComponent<Animation>().AddClip(new AnimationClip { name = "Event" }, "Event");
			// The clock is a 4x4 collider at TimeAt; clicking it is how a day is ended.
			sm.clock = MiniGameScene.Box("time", root, TimeAt, new Vector3(4, 4, 1)).gameObject.AddComponent<UISprite>();

			sm.exitObj = MiniGameScene.Go("Prompt", root);
			sm.windowText = Text<UILabel>("Question", sm.exitObj.transform);
			sm.buttonYes = Button("yes", sm.exitObj.transform, YesAt, -1).gameObject;
			sm.buttonNo = Button("no", sm.exitObj.transform, NoAt, -1).gameObject;
			// Exit sits under root rather than the prompt, so it stays clickable while the prompt
			// is hidden.
			sm.buttonExit = Button("exit", root, ExitAt, -1).gameObject;

			// These top-level prefabs are registered under the names the scene loads them by: the
			// up and down arrows, the price text, and the money-change label.
			foreach(string icon in new[] { "IconUp", "IconDown" })
				EngineHost.RegisterResource(icon, MiniGameScene.Go(icon, null, typeof(tk2dTiledSprite)));
			EngineHost.RegisterResource("TextPrice", MiniGameScene.Go("TextPrice", null, typeof(tk2dTextMesh)));
			GameObject money = MiniGameScene.Go("MoneyChange");
			Text<UILabel>("Label", money.transform);
			EngineHost.RegisterResource("MoneyChange", money);
			return sm;
		}

		public static List<ExchangeParametersEvent> Events(SceneManager_Exchange sm)
		{
			return Field<List<ExchangeParametersEvent>>(sm, "events");
		}

		/// <summary>Ends the day by clicking the time once more than 1.2 s of it has passed.</summary>
		public static void NextDay(SceneManager_Exchange sm)
		{
			// Three frames of 0.5 s let 1.5 s pass, which is more than the 1.2 s the day needs, so
			// the click on the time must advance exactly one day.
			int day = sm.dayNumb;
			EngineHost.RunFrames(3, 0.5f);
			MiniGameScene.Click(TimeAt);
			Assert.Equal(day + 1, sm.dayNumb);
		}

		public static T Field<T>(object target, string name)
		{
			// Finds only instance non-public fields declared on the runtime type, not private
			// fields of its base classes. A wrong name makes GetField return null and the call
			// throw. The cast unboxes, so T must match the field type exactly, for example float
			// for the prices and int for startPrice.
			return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
		}

		/// <summary>The trend arrows on the board: yesterday's, today's and the forecast's of each share.</summary>
		public static List<GameObject> Arrows(SceneManager_Exchange sm)
		{
			// Flattens each share's three arrows (yesterday, today, forecast), giving 12 objects
			// for the four rows.
			return Actions(sm).SelectMany(a => Field<tk2dTiledSprite[]>(a, "icon")).Select(icon => icon.gameObject).ToList();
		}

		public static ExchangeAction[] Actions(SceneManager_Exchange sm)
		{
			return Field<ExchangeAction[]>(sm, "actions");
		}

		/// <summary>Into the game past the Start message and the tutorial question (yes or no).</summary>
		public static SceneManager_Exchange Start(bool tutorial)
		{
			SceneManager_Exchange sm = null;
			// The build lambda stores the scene manager in sm when the scene loads, during Enter.
			MiniGameScene.Boot(() => sm = Build());
			MiniGameScene.Enter();
			MiniGameScene.Message().OnNext();
			EngineHost.RunFrames(2);
			// After the Start message the game waits on the tutorial question, which is answered
			// by clicking Yes or No.
			Assert.Equal(MiniGameState.EducationQuest, sm.State);
			MiniGameScene.Click(tutorial ? YesAt : NoAt);
			return sm;
		}
	}

	/// <summary>The Fastfood scene: the dish layers, the 3x6 tray, four seats, the TVs, the HUD with its orders and 15 stars.</summary>
	public static class FastfoodScene
	{
		/// <summary>A click on the tray, the player's next one coming after the double-click time.</summary>
		public static void ClickDish(Vector3 world)
		{
			MiniGameScene.Click(world);
			// The eight extra frames keep the player's next click from counting as a double click.
			EngineHost.RunFrames(8);
		}

		public static readonly string[] Helps = { "NewClient", "IconMood", "Angry", "NewOrder", "FindDishes", "AddStar", "LostClient", "Win1" };

		static GameObject Prefab(string name, params string[] children)
		{
			GameObject go = MiniGameScene.Go(name, null, typeof(tk2dSprite));
			foreach(string path in children)
			{
				Transform parent = go.transform;
				foreach(string part in path.Split('/'))
					parent = parent.Find(part) ?? MiniGameScene.Go(part, parent).transform;
			}
			EngineHost.RegisterResource(name, go);
			return go;
		}

		static UI_FoodOrderCaption Caption(Transform parent, int i)
		{
			GameObject go = MiniGameScene.Go("Caption" + i, parent, typeof(FadableObject));
			var caption = go.AddComponent<UI_FoodOrderCaption>();
			caption.label_caption = MiniGameScene.Go("Label", go.transform).AddComponent<UILabel>();
			caption.strikethroughLine = MiniGameScene.Go("Line", go.transform);
			// The served-order test expects each caption's strike line to be active once its dish
			// has been served.
			caption.strikethroughLine.AddComponent<Animation>().clip = new AnimationClip { name = "Strike" };
			return caption;
		}

		public static SceneManager_Fastfood Build()
		{
			Transform root = MiniGameScene.Go("Scene").transform;
			MiniGameScene.BuildHelps(root, Helps);
			var sm = MiniGameScene.BuildCommon<SceneManager_Fastfood>(root, typeof(HUD_Fastfood));
			sm.tv = new[] { MiniGameScene.Go("TV", root, typeof(tk2dSprite)) };
			MiniGameScene.Go("Timer", root, typeof(TM_Timer));

			Transform layers = MiniGameScene.Go("Layers").transform;
			string[] kinds = { "Main", "Dessert", "Beverages" };
			for(int type = 0; type < 3; type++)
			{
				Transform layer = MiniGameScene.Go(kinds[type], layers).transform;
				// The layers get 11 - type dishes each: 11 Main, 10 Dessert and 9 Beverages. All
				// start inactive at the origin.
				for(int i = 0; i < 11 - type; i++)
				{
					BoxCollider dish = MiniGameScene.Box(kinds[type] + i, layer, Vector3.zero, new Vector3(3, 2.5f, 4));
					dish.gameObject.AddComponent<tk2dTiledSprite>();
					dish.gameObject.AddComponent<FastfoodDish>();
					dish.gameObject.SetActive(false);
				}
			}
			Transform grid = MiniGameScene.Go("Grid", layers).transform;
			// Eighteen cells: x at -8, 0 and 8, and y from 10 down in steps of 5.5 to -17.5.
			for(int x = 0; x < 3; x++)
				for(int y = 0; y < 6; y++)
					MiniGameScene.Box("Cell" + x + y, grid, new Vector3(-8 + 8 * x, 10 - 5.5f * y, 0), new Vector3(3, 2.5f, 1));
			Transform seats = MiniGameScene.Go("ClientPosition", layers).transform;
			for(int i = 1; i <= 4; i++)
			{
				GameObject seat = MiniGameScene.Go("Client" + i, seats);
				seat.AddComponent<Animation>().AddClip(new AnimationClip { name = "Head" }, "Head");
				// With -15 + 10 * i, seats 1 to 4 sit at x -5, 5, 15 and 25 on y = 14.
				seat.transform.position = new Vector3(-15 + 10 * i, 14, 0);
				MiniGameScene.Go("Face", seat.transform, typeof(tk2dSprite));
			}

			var hud = UnityEngine.Object.FindObjectOfType<HUD_Fastfood>();
			hud.pause = MiniGameScene.Go("Pause", hud.transform, typeof(FadableObject)).AddComponent<UI_ButtonAnimatedHideable>();
			hud.diary = MiniGameScene.Go("Diary", hud.transform, typeof(FadableObject)).AddComponent<UI_ButtonAnimatedHideable>();
			hud.stars = new UISprite[15];
			for(int i = 0; i < 15; i++)
				hud.stars[i] = MiniGameScene.Go("Star" + i, hud.transform).AddComponent<UISprite>();
			GameObject list = MiniGameScene.Go("Orders", hud.transform, typeof(FadableObject));
			// Unity defers Awake on an inactive object until it is activated, so the orders
			// component first sees its grid and prefab when the list is switched back on.
			list.SetActive(false);
			hud.orders = list.AddComponent<FastfoodOrders>();
			hud.orders.grid = MiniGameScene.Go("Grid", list.transform).AddComponent<UIGrid>();
			GameObject note = MiniGameScene.Go("Order", null, typeof(FadableObject));
			// The order note is made a prefab and is not placed under the HUD; FastfoodOrders
			// receives it as prefab.
			EngineHost.MakePrefab(note);
			MiniGameScene.Go("Back", note.transform, typeof(UISprite));
			var order = note.AddComponent<FastfoodOrder>();
			order.black = MiniGameScene.Go("Black", note.transform).AddComponent<UISprite>();
			order.numbSprite = MiniGameScene.Go("Number", note.transform).AddComponent<UISprite>();
			order.ok = MiniGameScene.Go("Ok", note.transform);
			order.fail = MiniGameScene.Go("Fail", note.transform);
			order.texts = new[] { Caption(note.transform, 0), Caption(note.transform, 1), Caption(note.transform, 2) };
			hud.orders.prefab = order;
			list.SetActive(true);

			// The Hand prefab gets a hand/Food path, and the tiled sprite goes on the hand child.
			Prefab("Hand", "hand/Food").transform.Find("hand").gameObject.AddComponent<tk2dTiledSprite>();
			Prefab("Eating");
			Prefab("Payment", "Star/Score", "Star/ScoreHalf");
			Prefab("NumbOrder", "Digit").AddComponent<tk2dTextMesh>();
			for(int i = 0; i < 3; i++)
				Prefab("Emotion" + i);
			return sm;
		}

		/// <summary>Past the Start message, for a player who has seen the tips before (the forced ones still show).</summary>
		public static SceneManager_Fastfood Start(params SceneManager_Fastfood.AddStarsForScene[] bonus)
		{
			SceneManager_Fastfood sm = null;
			// With no arguments, bonus is an empty array, so the scene gets no extra stars.
			MiniGameScene.Boot(() => (sm = Build()).addStarsInfo = bonus);
			// Marks every tip as already seen; tips the scene forces still appear and are closed
			// with CloseHelp.
			foreach(string help in Helps)
				ProfileManager.playerStats.GetHelp(MiniGameScene.Name + "_Help_" + help).show = false;
			MiniGameScene.Enter();
			MiniGameScene.Message().OnNext();
			EngineHost.RunFrames(2);
			return sm;
		}

		/// <summary>Waits for a tip; it blocks clicks for a second of real time, then a click anywhere closes it.</summary>
		public static void CloseHelp(SceneManager_Fastfood sm)
		{
			// Waits up to 60 frames for the tip. The next 32 frames outlast the one-second block,
			// and the click at (20, -18) lands away from the tray.
			Assert.True(EngineHost.RunUntil(() => sm.State == MiniGameState.Help, 60));
			EngineHost.RunFrames(32);
			FastfoodScene.ClickDish(new Vector3(20, -18, 0));
			Assert.NotEqual(MiniGameState.Help, sm.State);
		}

		/// <summary>Serves the first waiting order whose dishes are all on the tray; false when there is none.</summary>
		public static bool ServeOne(SceneManager_Fastfood sm)
		{
			// Only orders with all three dishes already on the tray qualify, so the dishes the
			// clicks below need are on the grid.
			FastfoodOrder order = Orders(sm).FirstOrDefault(o => o.eats.Count == 3 && o.eats.All(e => e.Cell != null));
			if(order == null)
				return false;
			// Iterates over a copy, because each served dish is removed from eats during the loop.
			foreach(FastfoodEat eat in order.eats.ToArray())
			{
				// A forced tip can open partway through serving and would otherwise swallow the
				// next click.
				if(sm.State == MiniGameState.Help)
					CloseHelp(sm);
				FastfoodScene.ClickDish(eat.obj.transform.position);
			}
			Assert.Empty(order.eats);
			return true;
		}

		public static List<FastfoodOrder> Orders(SceneManager_Fastfood sm)
		{
			return ExchangeScene.Field<List<FastfoodOrder>>(sm, "orders");
		}
	}

	public class MiniGameTests
	{
		/// <summary>
		/// The flow scene's yes and no boxes are 4 units wide at x = -5 and 5, so they span -7 to
		/// -3 and 3 to 7, leaving a gap between them.
		/// </summary>
		static readonly Vector3 YesAt = new Vector3(-5, 0, 0), NoAt = new Vector3(5, 0, 0);

		static FlowMiniGame StartFlow()
		{
			FlowMiniGame game = null;
			MiniGameScene.Boot(() =>
			{
				var root = MiniGameScene.Go("Scene").transform;
				MiniGameScene.Box("yes", root, YesAt, new Vector3(4, 4, 1));
				MiniGameScene.Box("no", root, NoAt, new Vector3(4, 4, 1));
				game = MiniGameScene.BuildCommon<FlowMiniGame>(root, typeof(HUD_MiniGame));
			});
			MiniGameScene.Enter();
			MiniGameScene.Message().OnNext();
			EngineHost.RunFrames(2);
			return game;
		}

		/// <summary>
		/// Holds the key for one frame and releases it on the next, so key-down and key-up each
		/// fall in their own frame.
		/// </summary>
		static void Key(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineHost.Frame(1f / 30f);
			Input.SetKey(key, false);
			EngineHost.Frame(1f / 30f);
		}

		static void ToMainMenu()
		{
			// Waits up to 600 frames for the main menu, then requires that no exception was raised
			// along the way.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == Program.MainMenu, 600));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheMiniGameFlowShowsStartThenCompleteOrFailAndGoesOn()
		{
			FlowMiniGame game = null;
			// The bare scene has only the common objects; the build lambda fills game when the
			// scene loads.
			MiniGameScene.Boot(() => game = MiniGameScene.BuildCommon<FlowMiniGame>(MiniGameScene.Go("Scene").transform, typeof(HUD_MiniGame)));
			MiniGameScene.Enter();

			Message_Quest message = MiniGameScene.Message();
			Assert.True(message.isOpened);
			Assert.Equal("Start", message.Data.textKey);
			message.OnNext();
			EngineHost.RunFrames(2);
			Assert.Equal(MiniGameState.Game, game.State);

			game.Lose();
			EngineHost.RunFrames(2);
			// Losing opens Fail, and its Replay leads back through Replay to play.
			Assert.Equal("Fail", message.Data.textKey);
			message.OnReplay();
			EngineHost.RunFrames(2);
			Assert.Equal(1, game.replays);

			game.Win();
			EngineHost.RunFrames(2);
			Assert.True(message.isOpened);
			Assert.Equal("Complete", message.Data.textKey);
			message.OnNext();
			ToMainMenu();
			// Completing the game counts the scene as finished, going from the boot value of 1 to
			// 2.
			Assert.Equal(2, ProfileManager.FinishedScenes);
		}

		[Fact]
		public void SkippingAFailedMiniGameEndsItAndCountsTheSkip()
		{
			FlowMiniGame game = StartFlow();
			game.Lose();
			EngineHost.RunFrames(2);
			Message_Quest message = MiniGameScene.Message();
			// Fail offers Skip and not Next; skipping it is counted as a used skip and also
			// finishes the scene.
			Assert.True(message.skipButton.activeSelf);
			Assert.False(message.nextButton.activeSelf);
			message.OnSkip();
			ToMainMenu();
			Assert.Equal(1, ProfileManager.playerStats.skipUsedCount);
			Assert.Equal(2, ProfileManager.FinishedScenes);
		}

		[Fact]
		public void AThirdWinInARowOffersSkipInsteadOfNextAndSkipGoesOn()
		{
			FlowMiniGame game = StartFlow();
			Message_Quest message = null;
			for(int win = 1; win <= 3; win++)
			{
				game.Win();
				EngineHost.RunFrames(2);
				message = MiniGameScene.Message();
				// The first two wins offer Next, and the third in a row shows Skip in its place;
				// each earlier win is replayed to reach the next.
				Assert.Equal(win < 3, message.nextButton.activeSelf);
				Assert.Equal(win == 3, message.skipButton.activeSelf);
				if(win < 3)
				{
					message.OnReplay();
					EngineHost.RunFrames(2);
				}
			}
			message.OnSkip();
			ToMainMenu();
			// Skipping after three wins is expected not to count as a used skip.
			Assert.Equal(0, ProfileManager.playerStats.skipUsedCount);
		}

		[Fact]
		public void ThePausePromptAnswersToArrowsEnterEscapeAndTheMouse()
		{
			FlowMiniGame game = StartFlow();
			// A second Escape inside the prompt closes it and resumes play.
			Key(KeyCode.Escape);
			Assert.Equal(MiniGameState.Pause, game.State);
			Key(KeyCode.Escape);
			Assert.Equal(MiniGameState.Game, game.State);

			Key(KeyCode.Escape);
			// Left and then Right leave the right-hand answer, No, selected, so Return resumes
			// play.
			Key(KeyCode.LeftArrow);
			Key(KeyCode.RightArrow);
			Key(KeyCode.Return);
			Assert.Equal(MiniGameState.Game, game.State);

			Key(KeyCode.Escape);
			// Clicking No resumes play but leaves the pointer over the No box.
			MiniGameScene.Click(NoAt);
			Assert.Equal(MiniGameState.Game, game.State);

			// The pointer over an answer selects it every frame; away from both, the arrows choose.
			Input.SetMousePosition(Vector3.zero);
			// Screen point zero is a corner, far from both boxes. Left selects Yes, and
			// KeypadEnter confirms it, so the game closes to the menu with FinishedScenes still 1.
			Key(KeyCode.Escape);
			Key(KeyCode.LeftArrow);
			Key(KeyCode.KeypadEnter);
			ToMainMenu();
			Assert.Equal(1, ProfileManager.FinishedScenes);

			// A fresh run checks that clicking Yes also closes to the menu.
			game = StartFlow();
			Key(KeyCode.Escape);
			MiniGameScene.Click(YesAt);
			ToMainMenu();
		}

		[Fact]
		public void TheExchangeTradesSharesDayByDay()
		{
			SceneManager_Exchange sm = ExchangeScene.Start(false);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Equal(1, sm.dayNumb);
			// Without the tutorial exactly one event is scheduled, and it must lie ahead of
			// today's mark.
			ExchangeParametersEvent coming = ExchangeScene.Events(sm).Single();
			Assert.True(EngineHost.RunUntil(() => sm.buttonBuys[0].Active, 40));
			Assert.True(coming.obj.transform.position.x > sm.todayMind.transform.position.x);

			ExchangeAction share = ExchangeScene.Actions(sm)[0];
			int price = share.GetPrice();
			// Row 0 starts between 20 and 39. With, say, price 30, buying one share leaves Funds
			// at 170, while Fortune stays 200 because the share is worth what it cost.
			Assert.InRange(price, 20, 39);
			MiniGameScene.Click(ExchangeScene.BuyAt(0));
			Assert.Equal(1, share.GetCount());
			Assert.Equal(200 - price, sm.Funds);
			Assert.Equal(200, sm.Fortune);
			Assert.Equal("1K", sm.quantity[0].text);

			// Held down, Buy repeats after 0.7 s; the release buys once more.
			Input.SetMouseButton(0, true);
			// Assuming the default frame time is 1/30 s, the button is held for 25 frames, about
			// 0.83 s, past the 0.7 s repeat delay.
			EngineHost.RunFrames(25);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
			Assert.Equal(3, share.GetCount());
			Assert.Equal(200 - 3 * price, sm.Funds);
			MiniGameScene.Click(ExchangeScene.SellAt(0));
			Assert.Equal(2, share.GetCount());
			Assert.Equal(200 - 2 * price, sm.Funds);
			// The fortune is the funds plus the held shares at today's price: 2 × price on top of
			// the funds.
			Assert.Equal(sm.Funds + 2 * price, sm.Fortune);

			// Clicking the time ends the day; the price rolls and the event comes a day nearer.
			MiniGameScene.Click(ExchangeScene.TimeAt);
			Assert.Equal(2, sm.dayNumb);
			// After the day rolls, today's price becomes yesterday's, and the event moves from two
			// days away to one.
			Assert.Equal(price, share.GetPriceYesterday());
			Assert.Equal(1, coming.dayThere);
			// Forty frames let the 1.2 s the next click needs pass.
			EngineHost.RunFrames(40);
			MiniGameScene.Click(ExchangeScene.TimeAt);
			Assert.Equal(0, coming.dayThere);
			// On its day the event strikes a third of the way in, with the breaking news on the ticker.
			Assert.True(EngineHost.RunUntil(() => sm.tickerText.text.StartsWith("Breaking news:"), 200, 0.1f));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ExchangePricesRollWithinTheirBounds()
		{
			SceneManager_Exchange sm = ExchangeScene.Start(false);
			ExchangeAction[] shares = ExchangeScene.Actions(sm);
			// The start-price bands of rows 0 to 3, low and high inclusive.
			int[][] bands = { new[] { 20, 39 }, new[] { 50, 119 }, new[] { 80, 199 }, new[] { 150, 449 } };
			for(int i = 0; i < 4; i++)
				Assert.InRange(ExchangeScene.Field<int>(shares[i], "startPrice"), bands[i][0], bands[i][1]);
			// The first row's first forecast is a fixed +5; from day 3 every row follows the rule.
			ExchangeScene.NextDay(sm);
			// Days 3 to 14 give twelve checked days after day 2.
			for(int day = 3; day <= 14; day++)
			{
				ExchangeScene.NextDay(sm);
				EngineHost.RunFrames(3, 0.5f);
				foreach(ExchangeAction share in shares)
				{
					// Each arrow shows its column's change: yesterday's, today's and the forecast's.
					float before = ExchangeScene.Field<float>(share, "priceBeforYesterday"), last = ExchangeScene.Field<float>(share, "priceYesterday");
					float now = ExchangeScene.Field<float>(share, "price"), next = ExchangeScene.Field<float>(share, "priceForecast");
					tk2dTiledSprite[] arrows = ExchangeScene.Field<tk2dTiledSprite[]>(share, "icon");
					Assert.Equal(new[] { last > before, now > last, next > now }.Select(up => up ? "Up" : "Down"), arrows.Select(a => a.name));
					int start = ExchangeScene.Field<int>(share, "startPrice");
					int price = share.GetPrice(), yesterday = share.GetPriceYesterday(), forecast = share.GetPriceForecast();
					// Today's price is yesterday's forecast (at most 10 % off yesterday's price) moved by at most 5 %, within half to five times the start.
					Assert.InRange(price, start / 2, start * 5);
					// For example, yesterday 30 allows today 30 × 0.9 × 0.95 - 1 = 24.65 up to 30
					// × 1.1 × 1.05 + 1 = 35.65. The ±1 leaves room for rounding to whole prices.
					Assert.InRange(price, yesterday * 0.9f * 0.95f - 1, yesterday * 1.1f * 1.05f + 1);
					Assert.InRange(forecast, price * 0.9f - 1, price * 1.1f + 1);
					Assert.InRange(forecast, start / 2, start * 5);
				}
			}
			// Without a trade there is no tax, and the fortune stays in the game's range.
			Assert.Equal(200, sm.Funds);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheExchangeTaxesFromDayFourOnceThePlayerHasTradedAndPausesOnExit()
		{
			SceneManager_Exchange sm = ExchangeScene.Start(false);
			ExchangeScene.NextDay(sm);
			Assert.True(EngineHost.RunUntil(() => sm.buttonBuys[0].Active, 10, 0.5f));
			// Buying and selling on the same day at one price leaves Funds back at 200, but counts
			// the player as having traded.
			MiniGameScene.Click(ExchangeScene.BuyAt(0));
			Assert.Equal(1, ExchangeScene.Actions(sm)[0].GetCount());
			MiniGameScene.Click(ExchangeScene.SellAt(0));
			Assert.Equal(0, ExchangeScene.Actions(sm)[0].GetCount());
			Assert.Equal(200, sm.Funds);
			// Day 3 brings no tax yet.
			ExchangeScene.NextDay(sm);
			Assert.Equal(200, sm.Funds);
			// Day 4 takes 10 % of the fortune.
			ExchangeScene.NextDay(sm);
			// Day 4's tax is 10 % of 200, leaving 180. With no shares held, the fortune equals the
			// funds.
			Assert.Equal(180, sm.Funds);
			Assert.Equal(180, sm.Fortune);

			// Exit pauses the game and shows the prompt. No hides it and resumes; Exit then Yes
			// leaves for the menu without finishing the scene.
			MiniGameScene.Click(ExchangeScene.ExitAt);
			Assert.Equal(MiniGameState.Pause, sm.State);
			Assert.True(sm.exitObj.activeSelf);
			Assert.Equal("Exit to the main menu?", sm.windowText.text);
			MiniGameScene.Click(ExchangeScene.NoAt);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.False(sm.exitObj.activeSelf);
			MiniGameScene.Click(ExchangeScene.ExitAt);
			MiniGameScene.Click(ExchangeScene.YesAt);
			ToMainMenu();
			Assert.Equal(1, ProfileManager.FinishedScenes);
		}

		[Fact]
		public void TheExchangeIsWonAtAFortuneOf1000AndLostBelow100()
		{
			SceneManager_Exchange sm = ExchangeScene.Start(false);
			EngineHost.RunFrames(2, 0.5f);
			// No shares are held, so the fortune here equals the funds set directly: 999 keeps the
			// game going, and 1000 reaches the win line.
			sm.Funds = 999;
			ExchangeScene.NextDay(sm);
			EngineHost.RunFrames(4, 0.5f);
			Assert.Equal(MiniGameState.Game, sm.State);
			sm.Funds = 1000;
			ExchangeScene.NextDay(sm);
			EngineHost.RunFrames(4, 0.5f);
			Assert.Equal(MiniGameState.EndGame, sm.State);
			Message_Quest message = MiniGameScene.Message();
			Assert.Equal("Complete", message.Data.textKey);

			// Replay clears the board: the old arrows go with their shares.
			List<GameObject> arrows = ExchangeScene.Arrows(sm);
			message.OnReplay();
			EngineHost.RunFrames(2);
			Assert.Equal(MiniGameState.EducationQuest, sm.State);
			Assert.Equal(200, sm.Funds);
			// Unity's == operator reports destroyed objects as null, so this checks that the old
			// arrows were destroyed.
			Assert.All(arrows, arrow => Assert.True(arrow == null));
			MiniGameScene.Click(ExchangeScene.NoAt);
			EngineHost.RunFrames(2, 0.5f);
			// 100 stays in the game and 99 ends it with Fail, so the losing line lies just below
			// 100.
			sm.Funds = 100;
			ExchangeScene.NextDay(sm);
			EngineHost.RunFrames(4, 0.5f);
			Assert.Equal(MiniGameState.Game, sm.State);
			sm.Funds = 99;
			ExchangeScene.NextDay(sm);
			EngineHost.RunFrames(4, 0.5f);
			Assert.Equal(MiniGameState.EndGame, sm.State);
			Assert.Equal("Fail", MiniGameScene.Message().Data.textKey);
			Assert.Empty(EngineHost.Exceptions);
		}

		static void AwaitHelp(string name)
		{
			// Waits up to 120 frames until the named tip is the one shown and the game is in its
			// Help state.
			Assert.True(EngineHost.RunUntil(() => HelpControllerNGUI.currentElement != null && HelpControllerNGUI.currentElement.name == name
				&& SceneManager.Instance<SceneManager_Exchange>().State == MiniGameState.Help, 120));
		}

		[Fact]
		public void TheExchangeTutorialWalksThroughShortDaysWithTips()
		{
			SceneManager_Exchange sm = ExchangeScene.Start(true);
			Assert.True(sm.education);
			Assert.Equal("Flood", ExchangeScene.Events(sm).Single().name);
			// The point (0, -18) lies below every button, including the 3x3 Yes box that spans
			// -16.5 to -13.5 in y, so clicking there only closes the tip.
			Vector3 away = new Vector3(0, -18, 0);
			foreach(string tip in new[] { "Funds", "Fortune", "Action", "ForecastUp" })
			{
				AwaitHelp(tip);
				MiniGameScene.Click(away);
			}
			// The Buy tip stays until two shares of the first row are bought.
			AwaitHelp("Buy");
			MiniGameScene.Click(away);
			MiniGameScene.Click(ExchangeScene.BuyAt(0));
			// After one purchase the Buy tip is still the current one.
			Assert.Equal("Buy", HelpControllerNGUI.currentElement.name);
			MiniGameScene.Click(ExchangeScene.BuyAt(0));
			Assert.Equal(2, ExchangeScene.Actions(sm)[0].GetCount());
			foreach(string tip in new[] { "QuantityAction", "WaitEndDay" })
			{
				AwaitHelp(tip);
				MiniGameScene.Click(away);
			}
			Assert.Equal(MiniGameState.Game, sm.State);

			// Through day 3 the buttons stay off and the time cannot be clicked away; the days last a quarter.
			EngineHost.RunFrames(3, 0.5f);
			// Neither click changes anything: the count stays 2 and the day stays 1.
			MiniGameScene.Click(ExchangeScene.BuyAt(0));
			MiniGameScene.Click(ExchangeScene.TimeAt);
			Assert.Equal(2, ExchangeScene.Actions(sm)[0].GetCount());
			Assert.Equal(1, sm.dayNumb);
			// The shortened day ends by itself within 8 frames of 0.5 s, that is 4 s.
			Assert.True(EngineHost.RunUntil(() => sm.dayNumb == 2, 8, 0.5f));
			AwaitHelp("ProfitUp");
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FastfoodDinersOrderAndPayForTheirDishes()
		{
			SceneManager_Fastfood sm = FastfoodScene.Start();
			Assert.Equal(MiniGameState.Game, sm.State);
			// The first diner sits after a second and orders a second later.
			Assert.True(EngineHost.RunUntil(() => FastfoodScene.Orders(sm).Count == 1, 40, 0.1f));
			FastfoodOrder order = FastfoodScene.Orders(sm)[0];
			// Each order is expected to ask for one dish of each type: Main, Dessert and
			// Beverages, in that order.
			Assert.Equal(new[] { 0, 1, 2 }, order.eats.Select(e => e.type));
			foreach(FastfoodEat eat in order.eats.ToArray())
				FastfoodScene.ClickDish(eat.obj.transform.position);
			Assert.Empty(order.eats);
			Assert.All(order.texts, t => Assert.True(t.strikethroughLine.activeSelf));
			// A second later the diner eats and pays a full star: served at once, its mood is still in the top third.
			Assert.True(EngineHost.RunUntil(() => sm.GetStarNumb() == 1, 20, 0.1f));
			UISprite star = (UI_HUD.current as HUD_Fastfood).stars[0];
			Assert.True(star.gameObject.activeSelf);
			Assert.Equal("full_star", star.spriteName);
			// Eating(Clone) is the instantiated copy of the Eating prefab.
			Assert.NotNull(GameObject.Find("Eating(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FastfoodRatesByMoodAndADinerWhoLeavesCostsAStar()
		{
			SceneManager_Fastfood sm = FastfoodScene.Start();
			Assert.True(EngineHost.RunUntil(() => FastfoodScene.Orders(sm).Count == 1, 40, 0.1f));
			FastfoodOrder order = FastfoodScene.Orders(sm)[0];
			FastfoodClient diner = order.client;
			// A star value of 2 pays a full star and 1 pays half.
			Assert.Equal(2, diner.GetStar());
			// Waiting drains the mood below two thirds: the diner now pays half a star.
			Assert.True(EngineHost.RunUntil(() => diner.GetStar() == 1, 60, 1f));
			foreach(FastfoodEat eat in order.eats.ToArray())
				FastfoodScene.ClickDish(eat.obj.transform.position);
			Assert.True(EngineHost.RunUntil(() => sm.GetStarNumb() == 1, 20, 0.1f));
			UISprite star = ((HUD_Fastfood)UI_HUD.current).stars[0];
			Assert.Equal("half_star", star.spriteName);
			// A forced tip opens after the first payment and must be closed before play continues.
			FastfoodScene.CloseHelp(sm);
			// The next diner, never served, runs out of patience and leaves: the newest star drops a step.
			Assert.True(EngineHost.RunUntil(() => star.spriteName != "half_star", 100, 1f));
			Assert.Equal("empty_star", star.spriteName);
			// The star count stays 1: the dropped star still takes its place.
			Assert.Equal(1, sm.GetStarNumb());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void WrongDishClicksLockTheInputForAWhile()
		{
			SceneManager_Fastfood sm = FastfoodScene.Start();
			Assert.True(EngineHost.RunUntil(() => FastfoodScene.Orders(sm).Count == 1, 40, 0.1f));
			FastfoodOrder order = FastfoodScene.Orders(sm)[0];
			// GetEmptyEats supplies dishes that are not part of the order, so clicking them counts
			// as wrong.
			List<FastfoodEat> wrong = sm.GetEmptyEats();

			// Two wrong clicks within a second lock the input for the dispatcher's inactive time.
			FastfoodScene.ClickDish(wrong[0].obj.transform.position);
			Assert.Equal(MiniGameState.Game, sm.State);
			FastfoodScene.ClickDish(wrong[1].obj.transform.position);
			Assert.Equal(MiniGameState.Throw, sm.State);
			Assert.Equal(UI_Cursor.CursorState.Inactive, UI_Cursor.State);
			FastfoodScene.ClickDish(order.eats[0].obj.transform.position);
			// A click on a right dish while locked is ignored, leaving all three dishes in the
			// order.
			Assert.Equal(3, order.eats.Count);
			// The lock is still on after eight 0.5 s frames (4 s plus the click frames) and gone
			// after two more.
			EngineHost.RunFrames(8, 0.5f);
			Assert.Equal(MiniGameState.Throw, sm.State);
			EngineHost.RunFrames(2, 0.5f);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Equal(UI_Cursor.CursorState.Default, UI_Cursor.State);

			// Spread out, the third wrong click in a row locks; a right click between them starts the row again.
			FastfoodScene.ClickDish(wrong[0].obj.transform.position);
			// With 1.5 s between clicks, two wrong clicks are not close enough to lock.
			EngineHost.RunFrames(3, 0.5f);
			FastfoodScene.ClickDish(wrong[1].obj.transform.position);
			EngineHost.RunFrames(3, 0.5f);
			FastfoodScene.ClickDish(order.eats[0].obj.transform.position);
			// The right click serves a dish, leaving 2, and starts the row of wrong clicks again.
			Assert.Equal(2, order.eats.Count);
			EngineHost.RunFrames(3, 0.5f);
			FastfoodScene.ClickDish(wrong[0].obj.transform.position);
			EngineHost.RunFrames(3, 0.5f);
			FastfoodScene.ClickDish(wrong[1].obj.transform.position);
			EngineHost.RunFrames(3, 0.5f);
			Assert.Equal(MiniGameState.Game, sm.State);
			FastfoodScene.ClickDish(wrong[2].obj.transform.position);
			// The third wrong click after that reset locks the input.
			Assert.Equal(MiniGameState.Throw, sm.State);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Theory]
		[InlineData(10, "Complete")]
		[InlineData(11, "Fail")]
		public void FastfoodEndsAfterFifteenStarsByTheFullOnesAndReplayStartsAfresh(int bonusStars, string outcome)
		{
			// The scene asks for 5 full stars plus its bonus: 15 full stars make 15 or 16.
			SceneManager_Fastfood sm = FastfoodScene.Start(new SceneManager_Fastfood.AddStarsForScene { scenePrefix = MiniGameScene.Name, addStars = bonusStars });
			// Runs at most 600 iterations: each serves a ready order or advances one second. A
			// forced tip is closed first.
			for(int frame = 0; frame < 600 && sm.State != MiniGameState.EndGame; frame++)
			{
				if(sm.State == MiniGameState.Help)
					FastfoodScene.CloseHelp(sm);
				if(!FastfoodScene.ServeOne(sm))
					EngineHost.Frame(1f);
			}
			Assert.Equal(15, sm.GetStarNumb());
			HUD_Fastfood hud = (HUD_Fastfood)UI_HUD.current;
			// All 15 stars are full. With bonus 10 the target is 15 and the game is won; with 11
			// the target is 16 and it is lost.
			Assert.All(hud.stars, star => Assert.Equal("full_star", star.spriteName));
			EngineHost.RunFrames(2);
			Message_Quest message = MiniGameScene.Message();
			Assert.Equal(outcome, message.Data.textKey);

			message.OnReplay();
			EngineHost.RunFrames(2);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Equal(0, sm.GetStarNumb());
			Assert.All(hud.stars, star => Assert.False(star.gameObject.activeSelf));
			Assert.Empty(FastfoodScene.Orders(sm));
			sm.GetEmptyCells()[0].Eat = null;  // clearing an empty cell leaves it empty
			// After the restart 15 of the 18 cells hold a dish, so three are empty.
			Assert.Equal(15, 18 - sm.GetEmptyCells().Count);
			Assert.True(EngineHost.RunUntil(() => FastfoodScene.Orders(sm).Count == 1, 40, 0.1f));

			// The ten minutes run out with no full star: the game is lost and ends.
			EngineHost.Frame(600f);
			Assert.Equal(MiniGameState.EndGame, sm.State);
			EngineHost.RunFrames(2);
			Assert.Equal("Fail", MiniGameScene.Message().Data.textKey);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>Calls the scene's technical-skip method of that name (the offer or the skip itself).</summary>
		static object Technical(SceneManager_Fastfood sm, string method)
		{
			// Invokes the private parameterless instance method by name. ShowSkipButton_Technical
			// returns a bool, and OnSkip_Technical returns null.
			return typeof(SceneManager_Fastfood).GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(sm, null);
		}

		[Fact]
		public void FastfoodOffersSkipOnlyOnceTheGameRunsAndSkipCompletesIt()
		{
			SceneManager_Fastfood sm = null;
			MiniGameScene.Boot(() => sm = FastfoodScene.Build());
			MiniGameScene.Enter();
			Flow.Menus();
			// The pause menu opened over the Start message pauses a game that has no outcome to skip to yet.
			Flow.Key(KeyCode.Escape);
			Assert.Equal(MiniGameState.Pause, sm.State);
			// While the Start message is still open, no skip is offered.
			Assert.False((bool)Technical(sm, "ShowSkipButton_Technical"));
			Flow.Key(KeyCode.Escape);
			MiniGameScene.Message().OnNext();
			EngineHost.RunFrames(2);
			// Once play has started, the skip is offered, and using it gives the Complete message.
			Assert.True((bool)Technical(sm, "ShowSkipButton_Technical"));
			Technical(sm, "OnSkip_Technical");
			EngineHost.RunFrames(2);
			Assert.Equal("Complete", MiniGameScene.Message().Data.textKey);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FastfoodPauseOverTheDiaryResumesTheGameWhenBothClose()
		{
			SceneManager_Fastfood sm = FastfoodScene.Start();
			Flow.Menus();
			HUD_Fastfood hud = (HUD_Fastfood)UI_HUD.current;
			// The diary pauses the game; Esc opens the pause menu over it, and closing both plays on.
			hud.diary.OnClick();
			Assert.Equal(MiniGameState.Pause, sm.State);
			Flow.Key(KeyCode.Escape);
			// Escape over the open diary opens the pause menu too, so both are open together.
			Assert.True(hud.isPauseOpened && hud.isDiaryOpened);
			Flow.Key(KeyCode.Escape);
			GUIManager.GetOpenedMenu<Menu_Diary>().OnPressCloseButton();
			EngineHost.RunFrames(2);
			// After Escape closes the pause menu and the diary's close button closes the diary,
			// neither is open and play resumes.
			Assert.False(hud.isPauseOpened || hud.isDiaryOpened);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
