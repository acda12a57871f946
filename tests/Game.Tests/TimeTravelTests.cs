/*
 * Exercises the timeline driven by TM_Timer and the find-objects scenes that travel in time, each
 * scene test first booting the game behind its start check. Helpers build scene objects in code
 * the way a scene file would hold them. Components are added on an inactive object, their
 * serialized fields are set, and only then is the object activated, so the components wake with
 * finished fields. Scenes are registered with EngineHost under a name, loaded with
 * Application.LoadLevel, and driven frame by frame with the fixed step Dt until a condition holds.
 * Most tests end by asserting that the engine host recorded no exceptions.
 */
using System;
using System.Collections.Generic;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The timeline (TM_Timer and what follows it) and the time-travel scenes built on it.</summary>
	public class TimeTravelTests
	{
		/// <summary>
		/// Fixed step of each simulated frame, in seconds: twenty frames make one second, so a
		/// one-second interval spans twenty frames.
		/// </summary>
		const float Dt = 0.05f;

		/// <summary>Adds a component on an inactive object, sets its serialized fields, then activates it as a scene load does.</summary>
		static T Add<T>(GameObject go, Action<T> set = null) where T : Component
		{
			// Remembers the object's own active flag so it ends as it began; an object that was
			// inactive stays inactive and its component does not wake here.
			bool active = go.activeSelf;
			// Deactivating first holds back the new component's Awake and OnEnable until set has
			// filled its fields, as serialized values are already in place when a scene loads.
			go.SetActive(false);
			T c = go.AddComponent<T>();
			if(set != null)
				set(c);
			go.SetActive(active);
			return c;
		}

		/// <summary>
		/// A new GameObject starts active, so Add wakes the component right after set runs; parent
		/// is applied before that, so the component wakes already in its place in the hierarchy.
		/// </summary>
		static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			return Add(go, set);
		}

		static void Start(bool withPlayer = false)
		{
			// Only the final decision test passes withPlayer; every other test starts from a new
			// data folder.
			Boot.BehindCheck(withPlayer ? Boot.PlayerData() : Boot.NewDataFolder());
		}

		/// <summary>A timer of three one-second intervals, starting in the given one, fast to change.</summary>
		static TM_Timer Timer(int interval)
		{
			return Make<TM_Timer>("Timer", t =>
			{
				// Each interval is set to one second, so interval times in the tests run from 0 to
				// 1.
				foreach(TM_Interval i in t.timeIntervals)
					i.duration = 1f;
				t.gameplayInterval = interval;
				// Both ease speeds are raised to 10 so a time change eases in and out quickly and
				// finishes within RunTimeChange's frames.
				t.timeEaseInSpeed = t.timeEaseOutSpeed = 10f;
			});
		}

		/// <summary>
		/// Builds a quest manager whose quests are the given keys in order, each with an empty out
		/// state and no items; the first key becomes the default state and the last the last state,
		/// then QuestManager.Init runs on that data. With no keys, keys[0] throws inside the setup,
		/// so at least one key is required.
		/// </summary>
		static QuestManager Quests(params string[] keys)
		{
			QuestManager qm = Make<QuestManager>("Quests", q =>
			{
				q.quests = Array.ConvertAll(keys, k => new QuestManager.QuestData { key = k, outState = State(""), items = new string[0] });
				q.defaultState = State(keys[0]);
				q.lastState = State(keys[keys.Length - 1]);
			});
			QuestManager.Init();
			return qm;
		}

		/// <summary>
		/// Wraps a quest state string in the data type held by fields such as defaultState,
		/// outState, inState and a curve's wealth.
		/// </summary>
		static TM_QuestStateData State(string value) { return new TM_QuestStateData { value = value }; }

		/// <summary>
		/// Asks TM_Timer for a change towards the given time and steps frames with Dt until the
		/// completion callback sets done; the result is false if the callback has still not run
		/// when RunUntil stops, so callers can assert the change finished.
		/// </summary>
		static bool RunTimeChange(TimeType type)
		{
			bool done = false;
			TM_Timer.changeTime(type, () => done = true);
			EngineHost.RunUntil(() => done, 200, Dt);
			return done;
		}

		// ---- A find-objects scene, built as its scene file would hold it ----

		static T Ui<T>(string name, Transform parent, Action<T> set = null) where T : Component
		{
			// Like Make, but moves the object onto the layer named GUI, where the HUD and window
			// elements in these scenes sit.
			T c = Make(name, set, parent);
			c.gameObject.layer = LayerMask.NameToLayer("GUI");
			return c;
		}

		static GameObject Prefab<T>(string path, Action<T> set = null) where T : UI_Element
		{
			// The element is named after its type, made a prefab and registered at the path, so a
			// resource load by that path returns it.
			GameObject go = Ui(typeof(T).Name, null, set).gameObject;
			EngineHost.MakePrefab(go);
			EngineHost.RegisterResource(path, go);
			return go;
		}

		/// <summary>The GUI prefabs the scenes open (registered by type name, as GUIResources.Refresh finds them).</summary>
		static void GuiPrefabs()
		{
			// Each row pairs a type's full name, as typeof(T).ToString() gives it, with the path
			// its prefab is registered at; the rows become the window table handed to GUIResources
			// below.
			var rows = new List<RowSS>();
			rows.Add(new RowSS(typeof(Window_TimeEffect).ToString(), "GUI/Windows/Default/Window_TimeEffect"));
			Prefab<Window_TimeEffect>("GUI/Windows/Default/Window_TimeEffect");
			rows.Add(new RowSS(typeof(Message_RiddleList).ToString(), "GUI/Windows/Default/Message_RiddleList"));
			Prefab<Message_RiddleList>("GUI/Windows/Default/Message_RiddleList", m =>
			{
				// A short text fade lets riddle text changes settle within a few frames.
				m.textFadeTime = 0.1f;
				m.textLabel = Ui<UILabel>("Text", m.transform);
				m.statLabel = Ui<UILabel>("Stat", m.transform);
				// The stat label carries a TextLocalize keyed Riddles_Stat; the Hill test reads
				// its args as the solved count and the total, such as 1 of 2.
				Add<TextLocalize>(m.statLabel.gameObject, t => t.key = "Riddles_Stat");
				m.nextButton = Ui<BoxCollider>("Next", m.transform).gameObject;
				m.prevButton = Ui<BoxCollider>("Prev", m.transform).gameObject;
				// One icon object for each of the Question and Accept types a riddle list can
				// show.
				m.icoTypeMapping = new[] { new Message_RiddleList.IcoTypeMapping { type = MessageData_RiddleList.IcoType.Question, go = new GameObject("Question") },
					new Message_RiddleList.IcoTypeMapping { type = MessageData_RiddleList.IcoType.Accept, go = new GameObject("Accept") } };
			});
			rows.Add(new RowSS(typeof(Message_Quest).ToString(), "GUI/Windows/Default/Message_Quest"));
			Prefab<Message_Quest>("GUI/Windows/Default/Message_Quest", m =>
			{
				m.textLabel = Ui<UILabel>("Text", m.transform);
				m.nextButton = Ui<BoxCollider>("Next", m.transform).gameObject;
				m.replayButton = Ui<BoxCollider>("Replay", m.transform).gameObject;
				m.skipButton = Ui<BoxCollider>("Skip", m.transform).gameObject;
				m.icoTypeMapping = new Message_Quest.IcoTypeMapping[0];
			});
			rows.Add(new RowSS(typeof(Message_InventoryChoice).ToString(), "GUI/Windows/Default/Message_InventoryChoice"));
			Prefab<Message_InventoryChoice>("GUI/Windows/Default/Message_InventoryChoice", m => m.textLabel = Ui<UILabel>("Text", m.transform));
			// Only the first table of the window data is filled; the second and third arrays are
			// given empty.
			UnityEngine.Object.FindObjectOfType<GUIResources>().windows = new GUIResources.GUIResourceData(rows.ToArray(), new RowSS[0], new RowSS[0]);
			Prefab<Menu_PlotCards>("GUI/Menus/Default/Menu_PlotCards", m =>
			{
				// The plot cards menu holds a single card whose root is its own sprite object; the
				// past-changing test reads that sprite's name as the outcome on show.
				m.cards = Ui<UI_PlotCards>("Cards", m.transform, c => c.cards = new[] { new UI_PlotCards.Card { root = Ui<UISprite>("Card", c.transform).gameObject } });
				// The photo is set after the card exists, pointing at the same sprite as its root.
				m.cards.cards[0].photo = m.cards.cards[0].root.GetComponent<UISprite>();
				// The old card is built the other way round: the photo first, then its object as
				// the root.
				m.cards.oldCard = new UI_PlotCards.Card { photo = Ui<UISprite>("OldCard", m.cards.transform) };
				m.cards.oldCard.root = m.cards.oldCard.photo.gameObject;
			});
			UnityEngine.Object.FindObjectOfType<GUIResources>().menus = new GUIResources.GUIResourceData(
				new[] { new RowSS(typeof(Menu_PlotCards).ToString(), "GUI/Menus/Default/Menu_PlotCards") }, new RowSS[0], new RowSS[0]);
			// An empty object is made a prefab and registered at the path SceneManager_FindObjects
			// gives for its focus camera.
			var focus = new GameObject("Camera_Focus");
			EngineHost.MakePrefab(focus);
			EngineHost.RegisterResource(SceneManager_FindObjects.FOCUS_CAMERA_PATH, focus);
		}

		/// <summary>An object to find: a collider, its idle sprite and its photo (shown on click) as children.</summary>
		static ObjectToFind Otf(string name, string caption, Transform parent)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			// The collider on the object itself is what makes it clickable; tests send OnClick to
			// it directly.
			go.AddComponent<BoxCollider>();
			var idle = new GameObject(name + "_idle");
			idle.transform.parent = go.transform;
			idle.AddComponent<tk2dSprite>();
			var photo = new GameObject(name + "_photo");
			photo.transform.parent = go.transform;
			photo.AddComponent<tk2dSprite>();
			// The photo also gets a collider, an Animation and a UIPlayAnimation, so it can be
			// clicked and animated once shown.
			photo.AddComponent<BoxCollider>();
			photo.AddComponent<Animation>();
			photo.AddComponent<UIPlayAnimation>();
			// ObjectToFind is added last, after both children exist, so idleSprite and
			// onClickSprite point at real objects when it wakes.
			return Add<ObjectToFind>(go, o =>
			{
				// The caption doubles as the riddle key: the Hill test expects the riddle text key
				// Hill_ plus this caption.
				o.caption = caption;
				o.type = OTFType.Default;
				o.idleSprite = idle;
				o.onClickSprite = photo;
				o.hideFocusAfterAnimation = false;
			});
		}

		/// <summary>The objects every find-objects scene holds: camera, timer, quests, messages, parallax and input.</summary>
		static GameObject FindObjectsScene<T>(Action<T> set, params string[] quests) where T : SceneManager_FindObjects
		{
			// The camera is orthographic, and its MainCamera tag lets Camera.main find it.
			var camera = Make<Camera>("Main Camera", c => { c.orthographic = true; c.orthographicSize = 10; });
			camera.gameObject.tag = "MainCamera";
			// Every scene's timer starts in interval 2 with one-second intervals; the time-change
			// tests reach interval 2 by moving towards the present.
			Timer(2);
			// Built like Quests but without calling QuestManager.Init; the first key is the
			// default state, so at least one quest key must be given.
			Make<QuestManager>("Quests", q =>
			{
				q.quests = Array.ConvertAll(quests, k => new QuestManager.QuestData { key = k, outState = State(""), items = new string[0] });
				q.defaultState = State(quests[0]);
				q.lastState = State(quests[quests.Length - 1]);
			});
			// Both message tables start empty; the final decision test fills them after this
			// helper returns.
			Make<MessagesDataBase>("Messages", m => { m.questMessages = new MessageDataMap_Quest[0]; m.invChoiceMessages = new MessageDataMap_InventoryChoice[0]; });
			Make<InputDispatcher>("Input");
			Make<GameplayTime>("GameplayTime");
			// The scene root is a ParallaxScript with parallax off and no layers; tests parent
			// their objects to find under it, which is why it is returned.
			var root = Make<ParallaxScript>("SceneRoot", p => { p.useParallax = false; p.layers = new ParallaxScript.ParallaxLayer[0]; }).gameObject;
			var effectCamera = Make<Camera>("TimeEffectCamera");
			// The scene manager comes last so every object above already exists when it wakes; set
			// then adds what a particular scene needs on top of the shared fields.
			Make<T>("Scene", m =>
			{
				m.sceneRoot = root;
				m.objectsToFindSettings = new ObjectToFindSpecialSetting[0];
				set(m);
			});
			return root;
		}

		/// <summary>
		/// Builds the HUD under the GUI root with the parts every HUD_FindObjects holds, the hint
		/// board with its progress bars and alphas, then lets set add the fields a scene's own HUD
		/// type adds; GUIManager.guiRoot must already exist, as it does after a boot.
		/// </summary>
		static T Hud<T>(Action<T> set) where T : HUD_FindObjects
		{
			return Ui<T>("HUD", GUIManager.guiRoot, h =>
			{
				h.fadeBG = Ui<tk2dSprite>("FadeBG", h.transform).gameObject;
				h.messageNode = Ui<UI_NodeMessage>("Messages", h.transform);
				h.pause = Ui<UI_Button>("Pause", h.transform);
				h.diary = Ui<UI_Button>("Diary", h.transform);
				h.hint = Ui<HintBoard>("Hint", h.transform, b =>
				{
					b.hintProgress = Ui<UIProgressBar>("Progress", b.transform);
					b.hintProgressFocused = Ui<UIProgressBar>("ProgressFocused", b.transform);
					b.hintFocusedAlpha = Ui<AnimatedAlpha>("Focused", b.transform);
					b.hintProgressFocusedAlpha = Ui<AnimatedAlpha>("ProgressFocusedAlpha", b.transform);
				});
				set(h);
			});
		}

		/// <summary>
		/// An empty clip carrying only a name, enough for fields that just need some clip to play.
		/// </summary>
		static AnimationClip Clip(string name) { return new AnimationClip { name = name }; }

		/// <summary>
		/// Steps frames with Dt until the condition holds, passing RunUntil a count of 600 where
		/// RunTimeChange passes 200, for whole scene flows; the result tells whether the condition
		/// held.
		/// </summary>
		static bool Run(Func<bool> until) { return EngineHost.RunUntil(until, 600, Dt); }

		[Fact]
		public void TheHillGoesToThePastAndPosesOneRiddleAtATimeUntilAllAreSolved()
		{
			Start();
			GuiPrefabs();
			ObjectToFind lamp = null, key = null;
			SceneManager_Hill hill = null;
			HUD_Hill hud = null;
			// The builder runs only when the level loads, so lamp, key, hill and hud are still
			// null until LoadLevel below.
			EngineHost.RegisterScene("Hill", () =>
			{
				GameObject root = FindObjectsScene<SceneManager_Hill>(m =>
				{
					hill = m;
					// With hasTimeRewindAtBeginning set, the scene leaves its starting interval 2,
					// and the assert below expects interval 0 once the search begins.
					m.hasTimeRewindAtBeginning = true;
					m.timeEffectCamera = GameObject.Find("TimeEffectCamera").GetComponent<Camera>();
					m.timeEffectCameraAnimationIn = Clip("In");
					m.timeEffectCameraAnimationOut = Clip("Out");
					m.onOtfHide = Clip("Hide");
				}, "Q");
				lamp = Otf("Lamp", "Riddle_Lamp", root.transform);
				key = Otf("Key", "Riddle_Key", root.transform);
				hud = Hud<HUD_Hill>(h =>
				{
					h.riddleNode = Ui<UI_NodeMessage>("Riddles", h.transform);
				});
			});
			bool ended = false;
			Application.LoadLevel("Hill");
			// The handler can only be attached after LoadLevel, because hill is assigned by the
			// scene builder.
			hill.onPostprocessFinished += () => ended = true;

			Assert.True(Run(() => hill.currentState == GameState.FindObjects_LookingForObjects));
			Assert.Equal(0, TM_Timer.self.gameplayInterval);
			var riddles = hud.riddleNode.GetComponentInChildren<Message_RiddleList>();
			Func<string> riddle = () => riddles.Data.TextKey;
			// The riddles come in the scene's (random) order: one is open, the other blocked.
			Assert.True(Run(() => !lamp.isBlocked || !key.isBlocked));
			// If the lamp is blocked, the key is the open riddle and comes first; the second is
			// whichever object remains.
			ObjectToFind first = lamp.isBlocked ? key : lamp, second = first == lamp ? key : lamp;
			Assert.Equal("Hill_" + first.caption, riddle());
			Assert.True(second.isBlocked);
			// The riddles are shut while time changes.
			Assert.True(hud.riddleNode.IsActive());
			bool changed = false;
			TM_Timer.changeTime(TimeType.Present, () => changed = true);
			// Waiting for onTransition catches the riddle node while time is still moving, which
			// is when it must be hidden.
			Assert.True(Run(() => TM_Timer.self.onTransition));
			Assert.False(hud.riddleNode.IsActive());
			Assert.True(Run(() => changed));
			Assert.True(hud.riddleNode.IsActive());

			// OnNext opens the other riddle and blocks the first; after four frames OnPrev brings
			// the first one back.
			riddles.OnNext();
			Assert.True(Run(() => !second.isBlocked));
			Assert.Equal("Hill_" + second.caption, riddle());
			Assert.True(first.isBlocked);
			EngineHost.RunFrames(4, Dt);
			riddles.OnPrev();
			Assert.True(Run(() => !first.isBlocked));
			Assert.Equal("Hill_" + first.caption, riddle());

			// Clicking the object of a riddle that is not open finds nothing; only the open
			// riddle's object can be found.
			second.SendMessage("OnClick");
			Assert.False(second.isFound);
			first.SendMessage("OnClick");
			Assert.True(first.isFound);
			Assert.True(Run(() => riddle() == "Hill_" + first.caption + "_solved"));
			// The stat reads 1 solved of 2.
			Assert.Equal(new object[] { 1, 2 }, riddles.statLabel.GetComponent<TextLocalize>().args);
			// With hideFocusAfterAnimation off, as Otf sets it, the photo stays shown once its
			// click animation completes.
			first.onClickAnimationComplete();
			Assert.True(first.onClickSprite.activeInHierarchy);
			// A press with no target moves on from the solved riddle to the next unsolved one.
			InputDispatcher.instance.onPressCallback(null);
			Assert.True(Run(() => !second.isBlocked));
			Assert.Equal("Hill_" + second.caption, riddle());
			Assert.True(first.onClickSprite.activeInHierarchy);

			second.SendMessage("OnClick");
			second.onClickAnimationComplete();
			Assert.True(Run(() => riddle() == "Hill_" + second.caption + "_solved"));
			Assert.Equal(new object[] { 2, 2 }, riddles.statLabel.GetComponent<TextLocalize>().args);
			// With both riddles solved the scene still waits: ten frames pass without the end,
			// until the next press.
			EngineHost.RunFrames(10, Dt);
			Assert.False(ended);
			InputDispatcher.instance.onPressCallback(null);
			// The result of this run is not asserted here because the state and the ended flag are
			// checked right after.
			Run(() => ended);
			Assert.Equal(GameState.FindObjects_AllObjectsAreFound, hill.currentState);
			Assert.True(ended);
			// Once the ending is over, the scene manager instance is gone.
			Assert.True(Run(() => SceneManager.Instance() == null));
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>The list of objects to find on the HUD, with its caption prefab.</summary>
		static UI_ObjectsToFindDesk Desk(Transform hud)
		{
			var caption = Ui<UI_ObjectToFindCaption>("Caption", null, c =>
			{
				c.label_caption = Ui<UILabel>("Label", c.transform);
				c.background = Ui<UISprite>("Background", c.transform);
				var line = Ui<UISprite>("Line", c.transform).gameObject;
				line.AddComponent<Animation>().clip = Clip("Strike");
				c.strikethroughLine = line;
			});
			// The caption is made a prefab so the desk can create its own captions from
			// captionPrefab; its strike line carries a clip named Strike.
			EngineHost.MakePrefab(caption.gameObject);
			return Ui<UI_ObjectsToFindDesk>("Desk", hud, d => { d.grid = Ui<UIGrid>("Grid", d.transform); d.captionPrefab = caption; });
		}

		static MessageDataMap_Quest QuestMessage(string key)
		{
			// The text key is the message key itself; the scene shows it with its own prefix, so
			// EndForGood is read as Final_EndForGood in the final test.
			return new MessageDataMap_Quest { key = key, message = new MessageData_Quest { textKey = key } };
		}

		/// <summary>Presses Next on the quest messages as they come, recording their keys, until the condition holds.</summary>
		static List<string> ReadMessages(UI_HUD hud, Func<bool> until)
		{
			var read = new List<string>();
			Run(() =>
			{
				foreach(Message_Quest m in hud.messageNode.GetComponentsInChildren<Message_Quest>())
				{
					// A message is pressed only while opened and holding a Next handler, and each
					// key is recorded and pressed once, so a message still on screen is not read
					// twice.
					if(m.isOpened && m.onNext != null && !read.Contains(m.Data.TextKey))
					{
						read.Add(m.Data.TextKey);
						m.OnNext();
					}
				}
				return until();
			});
			return read;
		}

		[Fact]
		public void TheFinalDecisionTakesASideSwapsTheCaptionsAndPlaysThatEnding()
		{
			Start(withPlayer: true);
			GuiPrefabs();
			var objects = new Dictionary<string, ObjectToFind>();
			SceneManager_Final final = null;
			HUD_Final hud = null;
			GameObject sun = null, storm = null;
			EngineHost.RegisterScene("Final", () =>
			{
				GameObject root = FindObjectsScene<SceneManager_Final>(m =>
				{
					final = m;
					// Good1 and Good2 make up the good side, Evil1 and Evil2 the evil side.
					m.goodStates = new[] { State("Good1"), State("Good2") };
					m.evilStates = new[] { State("Evil1"), State("Evil2") };
					// Each turn moves the quest from one state to another when its object is
					// found: from Start, Dove leads to Good1 and Knife to Evil1; Olive then leads
					// from Good1 to Good2 and Skull from Evil1 to Evil2.
					Func<string, string, string, SceneManager_Final.TurnQuest> turn = (from, to, name) =>
						new SceneManager_Final.TurnQuest { inState = State(from), outState = State(to), objectNames = new[] { name } };
					m.turnQuest = new[] { turn("Start", "Good1", "Dove"), turn("Start", "Evil1", "Knife"), turn("Good1", "Good2", "Olive"), turn("Evil1", "Evil2", "Skull") };
					m.nextStateDelay = 0.1f;
					m.waitTimeAfterEnd = 0.2f;
					// Both endings share one focus object.
					m.focusOnEndingGood = m.focusOnEndingEvil = new GameObject("Focus").transform;
					sun = new GameObject("Sun");
					storm = new GameObject("Storm");
					// At the end the sun fades in for Good2 and the storm for Evil2, each over 0.2
					// seconds; the test waits for the sun to reach alpha 1 and checks the storm
					// stays at 0.
					m.showOnEnd = new[] { new SceneManager_Final.ShowOnEnd { inState = State("Good2"), fadeTime = 0.2f, objects = new[] { sun } },
						new SceneManager_Final.ShowOnEnd { inState = State("Evil2"), fadeTime = 0.2f, objects = new[] { storm } } };
				}, "Start", "Good1", "Evil1", "Good2", "Evil2");
				var messages = UnityEngine.Object.FindObjectOfType<MessagesDataBase>();
				messages.questMessages = new[] { QuestMessage("EndForGood"), QuestMessage("EndForEvil"), QuestMessage("FinalMessageGood"), QuestMessage("FinalMessageEvil") };
				messages.invChoiceMessages = new[] { new MessageDataMap_InventoryChoice { key = "Good", message = new MessageData_InventoryChoice { textKey = "SideGood" } },
					new MessageDataMap_InventoryChoice { key = "Evil", message = new MessageData_InventoryChoice { textKey = "SideEvil" } } };
				foreach(string name in new[] { "Dove", "Knife", "Olive", "Skull" })
				{
					objects[name] = Otf(name, name + "_Caption", root.transform);
					// Each object is set to the Item type after Otf, which sets Default.
					objects[name].type = OTFType.Item;
				}
				hud = Hud<HUD_Final>(h =>
				{
					h.sideChosenMessageNode = Ui<UI_NodeMessage>("Side", h.transform);
					Desk(h.transform);
				});
			});
			bool ended = false;
			Application.LoadLevel("Final");
			// Attached after the load, since final is only assigned by the scene builder.
			final.onPostprocessFinished += () => ended = true;
			var desk = hud.GetComponentInChildren<UI_ObjectsToFindDesk>();
			// Reads the names of the captions now on the desk, in desk order.
			Func<string[]> captions = () => Array.ConvertAll(desk.CurrentElements, e => ((UI_ObjectToFindCaption)e).Data.name);

			Assert.True(Run(() => final.currentState == GameState.FindObjects_LookingForObjects));
			// At Start the desk offers the two turning objects, Dove colored green for good and
			// Knife red for evil.
			Assert.Equal(new[] { "Dove", "Knife" }, captions());
			Assert.Equal(Color.green, ((UI_ObjectToFindCaption)desk.CurrentElements[0]).label_caption.color);
			Assert.Equal(Color.red, ((UI_ObjectToFindCaption)desk.CurrentElements[1]).label_caption.color);

			// Finding Dove turns the quest to Good1, records the good side in the profile, puts
			// Olive in Knife's place on the desk and opens the Final_SideGood message.
			objects["Dove"].SendMessage("OnClick");
			Assert.True(Run(() => QuestManager.TestQuest("Good1")));
			Assert.True(Run(() => captions()[1] == "Olive"));
			Assert.Equal(ChosenSide.Good, ProfileManager.ChosenSide);
			var side = hud.sideChosenMessageNode.GetComponentInChildren<Message_InventoryChoice>();
			Assert.Equal("Final_SideGood", side.Data.TextKey);
			Assert.True(side.isOpened);

			objects["Olive"].SendMessage("OnClick");
			// Reads quest messages until the ending state holds and the sun is fully shown.
			List<string> read = ReadMessages(hud, () => final.currentState == GameState.Ending && sun.GetAlpha() == 1f);
			Assert.Equal(0f, storm.GetAlpha());
			read.AddRange(ReadMessages(hud, () => ended));
			Assert.True(Run(() => SceneManager.Instance() == null));
			// Only the good ending's two messages were read, and in this order.
			Assert.Equal(new[] { "Final_EndForGood", "Final_FinalMessageGood" }, read);
			Assert.Equal(ChosenSide.Good, ProfileManager.ChosenSide);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>
		/// A single card sprite from the Cards atlas.
		/// </summary>
		static SpriteDrawData[] Card(string sprite) { return new[] { new SpriteDrawData { atlasName = "Cards", spriteName = sprite } }; }

		static QuestManager.QuestData Quest(string key, string outState, params string[] items)
		{
			// A quest with its out state and the item names it holds.
			return new QuestManager.QuestData { key = key, outState = State(outState), items = items };
		}

		[Fact]
		public void ThePastIsChangedWithFoundItemsUntilTheGoodOutcome()
		{
			Start();
			GuiPrefabs();
			var objects = new Dictionary<string, ObjectToFind>();
			SceneManager_PastChanging scene = null;
			HUD_PastChanging hud = null;
			GameObject flowers = null;
			EngineHost.RegisterScene("PastChanging", () =>
			{
				GameObject root = FindObjectsScene<SceneManager_PastChanging>(m =>
				{
					scene = m;
					m.targetCount = 1;
					m.timeEffectCamera = GameObject.Find("TimeEffectCamera").GetComponent<Camera>();
					m.timeEffectCameraAnimationIn = Clip("In");
					m.timeEffectCameraAnimationOut = Clip("Out");
					m.focusOnEnding = new GameObject("Focus").transform;
					m.waitTimeAfterEnd = 0.2f;
					flowers = new GameObject("Flowers");
					m.showOnEnd = new[] { new SceneManager_PastChanging.ShowOnEnd { fadeTime = 0.2f, objects = new[] { flowers } } };
				}, "Start");
				// Start leads to Past1, whose items are Cup and Stone; Bad leads to Past2, whose
				// item is Rope; Good has an empty out state.
				UnityEngine.Object.FindObjectOfType<QuestManager>().quests = new[]
					{ Quest("Start", "Past1"), Quest("Past1", "", "Cup", "Stone"), Quest("Bad", "Past2"), Quest("Past2", "", "Rope"), Quest("Good", "") };
				// outcomes is not public, so it is set by reflection; each outcome ties a quest
				// state to the object that triggers it and the cards it shows.
				Make<Outcomes>("Outcomes", o => typeof(Outcomes).GetField("outcomes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, new[]
				{
					new QuestOutcome { questState = State("Start"), triggerObject = "", cards = Card("start") },
					new QuestOutcome { questState = State("Bad"), triggerObject = "Stone", cards = Card("bad") },
					new QuestOutcome { questState = State("Good"), triggerObject = "Rope", cards = Card("good") },
				}));
				// One sprite definition named item serves every inventory item below.
				var sprites = Make<tk2dSpriteCollectionData>("Items", c => c.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "item" } });
				Make<CollectionHolder>("CollectionHolder", c => c.collection = sprites);
				// The private group array is set empty by reflection before one group is added and
				// filled with the three items.
				var inventory = Make<TalviTra.InventoryData>("Inventory", d => typeof(TalviTra.InventoryData).GetField("_itemGroups", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(d, new TalviTra.ItemGroup[0]));
				TalviTra.ItemGroup group = inventory.AddGroup("PastChanging");
				foreach(string item in new[] { "Cup", "Stone", "Rope" })
					group.AddItem(item, "item", "item", Vector3.zero);
				UnityEngine.Object.FindObjectOfType<DataBase>().inventoryData = inventory;
				// Only Cup has a choice message, the one shown when it is used without any
				// outcome.
				UnityEngine.Object.FindObjectOfType<MessagesDataBase>().invChoiceMessages = new[] { new MessageDataMap_InventoryChoice { key = "Cup",
					message = new MessageData_InventoryChoice { textKey = "Cup_Useless", invObject = "Cup" } } };
				objects["Vase"] = Otf("Vase", "Vase", root.transform);
				foreach(string item in new[] { "Cup", "Stone", "Rope" })
				{
					objects[item] = Otf(item, item, root.transform);
					// Quest-type objects with an inventory item name are the ones that become
					// items once found.
					objects[item].type = OTFType.Quest;
					objects[item].invItemIdName = item;
				}
				hud = Hud<HUD_PastChanging>(h =>
				{
					h.photo = Ui<UI_ButtonAnimatedHideable>("Photo", h.transform, b => { b.onHide = Clip("Hide"); b.onUnhide = Clip("Unhide"); });
					h.watch = Ui<UI_Button>("Watch", h.transform);
					h.itemSelectedMessageNode = Ui<UI_NodeMessage>("ItemMessages", h.transform);
					h.openInventoryDelay = 0f;
					Desk(h.transform);
					Ui<UIPanel>("Inventory", h.transform, p =>
					{
						// The inventory item prefab has a sprite, a shadow and a collider so its
						// items can be clicked.
						var item = Ui<UI_InventoryItem>("Item", null, i => { i.sprite = Ui<tk2dSprite>("Sprite", i.transform); i.shadow = Ui<tk2dSprite>("Shadow", i.transform); i.gameObject.AddComponent<BoxCollider>(); });
						EngineHost.MakePrefab(item.gameObject);
						Add<UI_ChangePastDesk>(p.gameObject, d => { d.grid = Ui<UIGrid>("Grid", d.transform); d.objectToFindCaptionPrefab = item; });
					});
				});
			});
			bool ended = false;
			Application.LoadLevel("PastChanging");
			scene.onPostprocessFinished += () => ended = true;
			Func<Menu_PlotCards> cards = () => GUIManager.GetOpenedMenu<Menu_PlotCards>();
			Func<string> card = () => cards().cards.cards[0].photo.spriteName;
			var inventory = hud.GetComponentInChildren<UI_ChangePastDesk>(true);
			// Finds an item on the change-past desk by its label, or null if none is shown.
			Func<string, UI_InventoryItem> item = label => Array.Find(inventory.GetComponentsInChildren<UI_InventoryItem>(), i => i.data.label == label);
			Func<GameState, bool> inState = state => Run(() => scene.currentState == state);

			// In the present: find the ordinary object, then the plot cards show the default outcome.
			Assert.True(inState(GameState.FindObjects_LookingForObjects));
			// The scene starts in the present, interval 2.
			Assert.Equal(2, TM_Timer.self.gameplayInterval);
			// Finding the ordinary vase opens the plot cards, which show the start card while the
			// quest is at Start.
			objects["Vase"].SendMessage("OnClick");
			Assert.True(Run(() => cards() != null));
			Assert.Equal("start", card());
			// Clicking the cards, while they are open, leads into the time change to the past.
			Assert.True(Run(() => { if(cards() != null) cards().SendMessage("OnClick"); return TM_Timer.self.onTransition; }));

			// In the past: the quest objects are found and become the inventory; an item without an outcome only shows its message.
			Assert.True(inState(GameState.FindObjects_LookingForObjects));
			Assert.Equal(0, TM_Timer.self.gameplayInterval);
			// Arriving in the past moves the quest from Start to its out state Past1.
			Assert.Equal("Past1", QuestManager.GetCurrentQuestValue());
			objects["Cup"].SendMessage("OnClick");
			objects["Stone"].SendMessage("OnClick");
			// With both quest objects found the scene turns to changing the past, and both show up
			// as items.
			Assert.True(inState(GameState.PastChanging_ChangePast));
			Assert.True(Run(() => item("Stone") != null && item("Cup") != null));
			// Cup has an inventory choice message but no outcome, so it only opens that message
			// and the quest stays at Past1.
			item("Cup").SendMessage("OnClick");
			var message = hud.itemSelectedMessageNode.GetComponentInChildren<Message_InventoryChoice>();
			Assert.Equal("PastChanging_Cup_Useless", message.Data.TextKey);
			Assert.True(message.isOpened);
			Assert.Equal("Past1", QuestManager.GetCurrentQuestValue());
			// Stone is the trigger object of the Bad outcome, so using it sets the quest to Bad at
			// once.
			item("Stone").SendMessage("OnClick");
			Assert.Equal("Bad", QuestManager.GetCurrentQuestValue());

			// Back in the present the cards show the bad outcome; the second visit starts from it.
			Assert.True(Run(() => cards() != null && TM_Timer.self.gameplayInterval == 2));
			Assert.Equal("bad", card());
			// Closing the bad cards returns to the past with the quest at Past2, the out state of
			// Bad.
			Assert.True(Run(() => { if(cards() != null) cards().SendMessage("OnClick"); return QuestManager.GetCurrentQuestValue() == "Past2"; }));
			Assert.True(Run(() => TM_Timer.self.gameplayInterval == 0 && scene.currentState == GameState.FindObjects_LookingForObjects));
			objects["Rope"].SendMessage("OnClick");
			Assert.True(Run(() => item("Rope") != null));
			// Stone is not offered again on this visit; Rope, the Good outcome's trigger, is.
			Assert.Null(item("Stone"));
			item("Rope").SendMessage("OnClick");
			Assert.Equal("Good", QuestManager.GetCurrentQuestValue());
			Assert.True(Run(() => cards() != null && TM_Timer.self.gameplayInterval == 2));
			Assert.Equal("good", card());
			// Closing the good cards leads to the ending, where the flowers fade fully in.
			Assert.True(Run(() => { if(cards() != null) cards().SendMessage("OnClick"); return scene.currentState == GameState.Ending && flowers.GetAlpha() == 1f; }));
			Assert.True(Run(() => ended && SceneManager.Instance() == null));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheTimelineLoopsInItsIntervalTravelsToThePastAndBackAndTheSceneFollows()
		{
			Start();
			var events = new List<string>();
			// The listeners record interval changes and time transitions in the order they are
			// raised.
			Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), () => events.Add("interval"));
			Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), on => events.Add("transition " + on));
			TM_Timer timer = Timer(2);
			Quests("Q1", "Q2", "Q3");
			// Three clock phases in seconds of the day, 8 to 9 hours, 9 to 17 and 17 to 18, one
			// per interval; 8 * 3600 is 28800.
			Make<Clock>("Clock", c => c.phaseTimes = new[] { new Clock.TimeInterval(8 * 3600, 9 * 3600), new Clock.TimeInterval(9 * 3600, 17 * 3600), new Clock.TimeInterval(17 * 3600, 18 * 3600) });
			var collection = Make<tk2dSpriteCollectionData>("Sprites", c => c.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "old" }, new tk2dSpriteDefinition { name = "new" } });
			// A sprite curve for one quest state: a single one-second keyframe showing the named
			// sprite, or an empty sprite.
			Func<string, string, bool, TM_Curve_Sprite> curve = (quest, sprite, empty) => new TM_Curve_Sprite { wealth = State(quest), keyframes = new[] {
				new TM_KeyFrame_Sprite { value = new TK2D_SpriteSelector { collection = collection, spriteName = sprite }, duration = 1f, isEmptySprite = empty } } };
			var house = new GameObject("House");
			house.AddComponent<tk2dSprite>();
			TM_Sprite track = Add<TM_Sprite>(house, t =>
			{
				t.fadeTime = 0.1f;
				// Only interval 0 shows the house, with the old sprite at Q1 and the new one at
				// Q2; intervals 1 and 2 are empty, so the house is transparent in the present.
				t.curvePacks = new[]
				{
					new TM_CurvePack_Sprite { curves = new[] { curve("Q1", "old", false), curve("Q2", "new", false) } },
					new TM_CurvePack_Sprite { curves = new[] { curve("Q1", "", true), curve("Q2", "", true) } },
					new TM_CurvePack_Sprite { curves = new[] { curve("Q1", "", true), curve("Q2", "", true) } },
				};
			});
			var smoke = new GameObject("Smoke");
			ParticleSystem particles = Make<ParticleSystem>("Particles", null, smoke.transform);
			Func<string, bool, TM_Curve_Float> fcurve = (quest, empty) => new TM_Curve_Float { wealth = State(quest), keyframes = new[] { new TM_KeyFrame_Float { isEmptySprite = empty } } };
			// Particles are on only in interval 0, as the empty keyframes of intervals 1 and 2
			// turn them off.
			Add<TM_Particles>(smoke, t => t.curvePacks = new[]
			{
				new TM_CurvePack_Float { curves = new[] { fcurve("Q1", false), fcurve("Q2", false) } },
				new TM_CurvePack_Float { curves = new[] { fcurve("Q1", true), fcurve("Q2", true) } },
				new TM_CurvePack_Float { curves = new[] { fcurve("Q1", true), fcurve("Q2", true) } },
			});
			GameObject oldTree = Make<TimeDependableObject>("OldTree").gameObject;
			var sky = new GameObject("Sky");
			tk2dSprite skySprite = sky.AddComponent<tk2dSprite>();
			Add<SkyColor>(sky, s =>
			{
				s.sky = new[] { sky };
				// The sky is red over the 8 to 9 phase of the past and black over the 17 to 18
				// phase of the present.
				s.onPast = new SkyColor.SkyColorOnTime(new Clock.TimeInterval(8 * 3600, 9 * 3600), Color.red, Color.red);
				s.onPresent = new SkyColor.SkyColorOnTime(new Clock.TimeInterval(17 * 3600, 18 * 3600), Color.black, Color.black);
			});
			Transform minutes = new GameObject("Minutes").transform, hours = new GameObject("Hours").transform;
			Make<WatchScript>("Watch", w => { w.minutesHand = minutes; w.hourHand = hours; });

			TM_Timer.Init();
			// Fifty frames of 0.05 run the timeline for 2.5 seconds.
			EngineHost.RunFrames(50, Dt);

			Assert.Equal(2, timer.gameplayInterval);
			// 2.5 seconds inside a one-second interval make it loop at least twice.
			Assert.True(timer.intervalLoops >= 2);
			Assert.InRange(TM_Timer.GetFullIntervalTime(), 2.4f, 2.6f);
			Assert.Equal(0f, house.GetAlpha());
			Assert.False(particles.isPlaying);
			Assert.False(oldTree.activeSelf);
			Assert.Equal(Color.black, skySprite.color);
			Clock.TimeData now = Clock.instance.GetCurrentTime();
			// In the present phase the clock reads 17 hours, so the hour hand lies between 17 * 30
			// - 360 = 150 and 18 * 30 - 360 = 180 degrees, 30 degrees an hour; the minute hand
			// turns 6 degrees a minute.
			Assert.Equal(17f, now.hours);
			Assert.InRange(minutes.localEulerAngles.z, (now.minutes - 0.1f) * 6f, (now.minutes + 0.1f) * 6f);
			Assert.InRange(hours.localEulerAngles.z, 17 * 30 - 360, 18 * 30 - 360);

			events.Clear();
			Assert.True(RunTimeChange(TimeType.Past));
			// Going from interval 2 to 0 passes through 1 and then 0, raising one interval event
			// each, between the transition starting and ending.
			Assert.Equal(new[] { "transition True", "interval", "interval", "transition False" }, events);
			Assert.Equal(0, timer.gameplayInterval);
			// Once the change has eased out, gameplay runs at normal speed again.
			Assert.Equal(1f, timer.gameplaySpeed);
			EngineHost.RunFrames(4, Dt);
			Assert.Equal(1f, house.GetAlpha());
			Assert.Equal("old", track.GetComponent<tk2dSprite>().CurrentSprite.name);
			Assert.True(particles.isPlaying);
			Assert.True(oldTree.activeSelf);
			Assert.Equal(Color.red, skySprite.color);
			Assert.Equal(8f, Clock.instance.GetCurrentTime().hours);

			// Moving to Q2 in the past switches the house sprite to the new one.
			QuestManager.ChangeQuestState("Q2");
			EngineHost.RunFrames(4, Dt);
			Assert.Equal("new", track.GetComponent<tk2dSprite>().CurrentSprite.name);
			// A quest state that no curve names keeps the current curves.
			QuestManager.ChangeQuestState("Q3");
			EngineHost.RunFrames(4, Dt);
			Assert.Equal("new", track.GetComponent<tk2dSprite>().CurrentSprite.name);
			Assert.True(particles.isPlaying);
			UnityEngine.Object.Destroy(oldTree);
			// One frame lets the destroy take effect, as Unity destroys at the end of the frame,
			// before time changes again.
			EngineHost.Frame(Dt);

			Assert.True(RunTimeChange(TimeType.Present));
			EngineHost.RunFrames(4, Dt);
			Assert.Equal(2, timer.gameplayInterval);
			Assert.Equal(0f, house.GetAlpha());
			Assert.False(particles.isPlaying);
			Assert.Equal(Color.black, skySprite.color);
			// Destroyed in the past, the old tree no longer follows the time.
			Assert.True(oldTree.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}
			[Fact]
		public void TimeChangesCarryAcrossIntervalBoundariesAndStopAtTheEdges()
		{
			Start();
			// The timer starts in interval 1, the middle one.
			TM_Timer timer = Timer(1);
			Quests("Q1");
			var entered = new List<string>();
			Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), () => entered.Add(timer.gameplayInterval + "@" + timer.intervalTime.ToString("0.0")));
			TM_Timer.Init();
			EngineHost.Frame(Dt);
			// Clearing after Init and a frame drops the events from starting; interval time 0.5
			// makes the backward run cross into interval 0 with some overshoot.
			timer.intervalTime = 0.5f;
			entered.Clear();

			Assert.True(RunTimeChange(TimeType.Past));
			// Going back, the overshoot below 0 is carried to the end of the previous interval; at the first one time holds at 0.
			Assert.True(entered.Count == 1, string.Join(",", entered));
			Assert.StartsWith("0@0.", entered[0]);
			Assert.NotEqual("0@0.0", entered[0]);
			Assert.Equal(0, timer.gameplayInterval);
			// The carried time lands inside the one-second interval 0 and the transition is over.
			Assert.InRange(timer.intervalTime, 0f, 1f);
			Assert.False(timer.onTransition);

			entered.Clear();
			Assert.True(RunTimeChange(TimeType.Present));
			Assert.Equal(new[] { "1@0.0", "2@0.0" }, entered.ConvertAll(e => e.Substring(0, 2) + "0.0"));
			Assert.Equal(2, timer.gameplayInterval);
			// A forward run leaves transitionForward set.
			Assert.True(timer.transitionForward);

			// Already at the last interval the forward run ends there; time then loops within it again.
			Assert.True(RunTimeChange(TimeType.Present));
			Assert.Equal(2, timer.gameplayInterval);
			// The loop count is taken so the frames below can show that time keeps looping in
			// interval 2.
			int loops = timer.intervalLoops;
			EngineHost.RunFrames(30, Dt);
			Assert.Equal(2, timer.gameplayInterval);
			Assert.True(timer.intervalLoops > loops);
			Assert.InRange(timer.intervalTime, 0f, 1f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AnAnimationHiddenWhenEmptyComesBackAfterItsWaitAndStopsListeningOnceDestroyed()
		{
			Start();
			Timer(0);
			Quests("Q1", "Q2");
			// The lamp highlight listens for Q1 in interval 0; it only serves to show that a
			// destroyed highlight no longer reacts.
			HighlightUsedObject lamp = Make<HighlightUsedObject>("Lamp", h => { h.quest = State("Q1"); h.timeInterval = 0; h.onTimeTransitionActive = false; h.playOnce = false; h.playTime = 0f; });
			Func<string, bool, TM_Curve_Float> curve = (quest, empty) => new TM_Curve_Float { wealth = State(quest), keyframes = new[] {
				new TM_KeyFrame_Float { value = 1f, time = 10f, isEmptySprite = empty, waitBefore = 0.5f } } };
			var bird = new GameObject("Bird");
			AnimationClip clip = Clip("Fly");
			// A flat curve on localPosition.z gives the clip a one-second length without moving
			// the bird.
			clip.SetCurve("", typeof(Transform), "localPosition.z", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f)));
			bird.AddComponent<Animation>().clip = clip;
			TM_Animation anim = Add<TM_Animation>(bird, a =>
			{
				// With deactivateOnEmpty set, the empty Q1 curve deactivates the bird as soon as
				// the timeline starts.
				a.deactivateOnEmpty = true;
				a.tweenAlpha = false;
				a.forcedUpdate = true;
				a.curvePacks = new[] { new TM_CurvePack_Float { curves = new[] { curve("Q1", true), curve("Q2", false) } } };
			});
			TM_Timer.Init();
			Assert.False(bird.activeSelf);

			// A keyframe that waits before animating shows the object again once the wait is over.
			QuestManager.ChangeQuestState("Q2");
			Assert.True(Run(() => bird.activeSelf && bird.GetAlpha() == 1f));

			// Destroyed, it and a used-object highlight no longer hear quest changes.
			var states = new List<TM_Animation.TM_AnimationState>();
			// Any state change after the destroy would land in this list, which must stay empty.
			anim.onChangeState += s => states.Add(s);
			UnityEngine.Object.Destroy(bird);
			UnityEngine.Object.Destroy(lamp.gameObject);
			// One frame lets both destroys take effect before the quest changes.
			EngineHost.Frame(Dt);
			QuestManager.ChangeQuestState("Q1");
			Assert.Empty(states);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AScrollingTiledSpriteKeepsItsAreaCoveredWhileItWraps()
		{
			Start();
			Timer(0);
			var water = new GameObject("Water");
			water.AddComponent<MeshFilter>();
			tk2dTiledSprite sprite = water.AddComponent<tk2dTiledSprite>();
			// The left edge is the anchor, so the sprite grows to the right of its position.
			sprite.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
			Add<TM_TextureOffset>(water, t => t.curvePacks = new[] { new TM_CurvePack_Vector2 { curves = new[] {
				new TM_Curve_Vector2 { keyframes = new[] { new TM_KeyFrame_Vector2 { value = new Vector2(20f, 0f) } } } } } });
			TM_Timer.Init();
			EngineHost.RunFrames(30, Dt);

			// Tripled to the right of its left anchor, the sprite covers its own 50 wide area only while the anchor stays within one width left of the start.
			Assert.Equal(150f, sprite.dimensions.x);
			// Spanning x to x + 150, the sprite covers the area from 0 to 50 for every anchor x
			// from -50 to 0; at -50 it spans -50 to 100.
			Assert.InRange(water.transform.localPosition.x, -50f, 0f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CurvesStepOrBlendKeysAndHoldOrLoopAtTheEnd()
		{
			// Three keys of value 0, 10 and 20, each lasting one second.
			Func<TM_Curve_Float> curve = () => new TM_Curve_Float { keyframes = new[] {
				new TM_KeyFrame_Float { value = 0f, duration = 1f }, new TM_KeyFrame_Float { value = 10f, duration = 1f }, new TM_KeyFrame_Float { value = 20f, duration = 1f } } };
			TM_Curve_Float byDuration = curve();
			// Laid out by duration, each key starts where the last one ends, giving times 0, 1 and
			// 2.
			byDuration.ApplyKeyframes(true, TM_WrapMode.Repeat);
			Assert.Equal(new[] { 0f, 1f, 2f }, Array.ConvertAll(byDuration.keyframes, k => k.time));
			// At 0.5 the value blends halfway from 0 to 10, giving 5; clamped, 2.5 holds the last
			// value 20, and so does 9 without blending.
			Assert.Equal(5f, byDuration.GetValueAtTime(0.5f, true, TM_WrapMode.Clamp));
			Assert.Equal(20f, byDuration.GetValueAtTime(2.5f, true, TM_WrapMode.Clamp));
			Assert.Equal(20f, byDuration.GetValueAtTime(9f, false, TM_WrapMode.Clamp));
			// Looping, the last key blends back towards the first, and time past the end starts over.
			Assert.Equal(10f, byDuration.GetValueAtTime(2.5f, true, TM_WrapMode.Repeat));
			Assert.Equal(15f, byDuration.GetValueAtTime(4.5f, true, TM_WrapMode.Repeat));
			Assert.Equal(10f, byDuration.GetValueAtTime(4.5f, false, TM_WrapMode.Repeat));
			// 2.5 falls in the third key, index 2.
			Assert.Equal(2, byDuration.GetKeyFrameAtTime(2.5f, TM_WrapMode.Repeat).index);

			// By time, keys are sorted and each lasts until the next; a looping track's last key is only a moment long.
			TM_Curve_Float byTime = curve();
			byTime.keyframes[0].time = 2f;
			byTime.keyframes[2].time = 1f;
			// Sorted by time, key 1 comes first at its unset time, then key 2 at time 1 and key 0
			// at time 2, so the values read 10, 20, 0.
			byTime.ApplyKeyframes(false, TM_WrapMode.Repeat);
			Assert.Equal(new[] { 10f, 20f, 0f }, Array.ConvertAll(byTime.keyframes, k => k.value));
			Assert.Equal(new[] { 1f, 1f, TM_Curve_Float.LAST_FRAME_MIN_DURATION }, Array.ConvertAll(byTime.keyframes, k => k.duration));
			// At 0.5 the blend lies halfway from 10 to 20, giving 15, which puts the first key at
			// time 0.
			Assert.Equal(15f, byTime.GetValueAtTime(0.5f, true, TM_WrapMode.Repeat));
		}

		[Fact]
		public void AnAppliedItemPicksTheOutcomeItTriggersAndTheOutcomeSetsTheCards()
		{
			Start();
			var good = new[] { new SpriteDrawData { atlasName = "Cards", spriteName = "good" } };
			var bad = new[] { new SpriteDrawData { atlasName = "Cards", spriteName = "bad" } };
			Transform bridge = new GameObject("Bridge").transform;
			Make<Outcomes>("Outcomes", o => typeof(Outcomes).GetField("outcomes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, new[]
			{
				new QuestOutcome { questState = State("Bad"), triggerObject = "", cards = bad },
				new QuestOutcome { questState = State("Good"), triggerObject = "Rope", appliedObject = bridge, cards = good },
			}));
			// After Init the cards are those of Bad, the outcome with no trigger object.
			Outcomes.Init();
			Assert.Same(bad, Outcomes.currentOutcomeSprites);

			QuestOutcome outcome;
			// Stone triggers no outcome: the call returns false and the outcome comes back null.
			Assert.False(Outcomes.OnObjectClick(new TalviTra.Item { label = "Stone" }, out outcome));
			Assert.Null(outcome);
			Assert.True(Outcomes.OnObjectClick(new TalviTra.Item { label = "Rope" }, out outcome));
			Assert.Equal("Good", outcome.questState.value);
			// The applied object is looked up by quest state; a state without an outcome gives
			// null.
			Assert.Same(bridge, Outcomes.GetAppliedObject("Good"));
			Assert.Null(Outcomes.GetAppliedObject("Other"));
			Outcomes.SetOutcome("Good");
			Assert.Same(good, Outcomes.currentOutcomeSprites);
			// Setting an unknown state keeps the cards already shown.
			Outcomes.SetOutcome("Other");
			Assert.Same(good, Outcomes.currentOutcomeSprites);

			// Found objects become inventory items: a second find counts, the desk takes them once, and spent items are left out.
			var rope = new TalviTra.Item { label = "Rope", count = 0 };
			TalviTra.InventoryRuntime.AddItem(rope);
			TalviTra.InventoryRuntime.AddItem(rope);
			TalviTra.InventoryRuntime.AddItem(new TalviTra.Item { label = "Stone" });
			// The second runtime item is Stone, set to count 0 so it counts as spent.
			TalviTra.InventoryRuntime.GetItems()[1].count = 0;
			TalviTra.Item[] desk = SceneManager_PastChanging.GetInventoryItems();
			Assert.Equal(new[] { "Rope" }, Array.ConvertAll(desk, i => i.label));
			Assert.Equal(2, desk[0].count);
			Assert.Equal(0, rope.count);
			// A second call finds nothing, because the desk takes the items only once.
			Assert.Empty(SceneManager_PastChanging.GetInventoryItems());
		}

		[Fact]
		public void TheSideIsDecidedByTheQuestStateGoodFirst()
		{
			Start();
			Quests("Start", "Good1", "Evil1", "Good2");
			var scene = new GameObject("Scene");
			// The scene object stays inactive, so the manager never wakes and only its methods are
			// tested.
			scene.SetActive(false);
			SceneManager_Final final = scene.AddComponent<SceneManager_Final>();
			final.goodStates = new[] { State("Good1"), State("Good2") };
			// Good2 is in both lists so the test can show which side is checked first.
			final.evilStates = new[] { State("Evil1"), State("Good2") };
			final.turnQuest = new[]
			{
				new SceneManager_Final.TurnQuest { inState = State("Start"), outState = State("Good1"), objectNames = new[] { "Dove" } },
				new SceneManager_Final.TurnQuest { inState = State("Start"), outState = State("Evil1"), objectNames = new[] { "Knife" } },
			};

			// At Start the quest is in neither list, so no side is chosen yet; each object then
			// reports the side its turn leads to.
			Assert.Equal(ChosenSide.Neutral, final.GoodOrEvil());
			Assert.Equal(ChosenSide.Good, final.IsGoodOrEvilObject("Dove"));
			Assert.Equal(ChosenSide.Evil, final.IsGoodOrEvilObject("Knife"));
			Assert.Equal(ChosenSide.Neutral, final.IsGoodOrEvilObject("Cup"));
			QuestManager.ChangeQuestState("Evil1");
			Assert.Equal(ChosenSide.Evil, final.GoodOrEvil());
			// Once the quest is on the evil side, Dove also reports Evil.
			Assert.Equal(ChosenSide.Evil, final.IsGoodOrEvilObject("Dove"));
			QuestManager.ChangeQuestState("Good2");
			// Good2 is in both lists and is decided Good, since the good states are checked first;
			// passing Evil1 decides by that state instead of the current one.
			Assert.Equal(ChosenSide.Good, final.GoodOrEvil());
			Assert.Equal(ChosenSide.Evil, final.GoodOrEvil("Evil1"));
		}
	}
}
