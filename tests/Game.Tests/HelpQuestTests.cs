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
		/// <summary>
		/// Passes the ids, the forced flag, the delay, the checks and the finish callback to
		/// ShowHelps, with null for its two other arguments; in these tests each checks array has
		/// one entry per id, in the same order.
		/// </summary>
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
			// The template is put together inactive and switched on only after it is registered at
			// the end, the same pattern BuildFindScene uses for the hint effect.
			prefab.SetActive(false);
			prefab.AddComponent<HelpElementNGUI>();
			Animation arrow = Fx.Add<Animation>(prefab, "Arrow");
			arrow.AddClip(Fx.Clip("Arrow", 1f), "Arrow");
			Fx.Add<UISprite>(arrow.gameObject, "Sprite").height = 20;
			UISprite back = Fx.Add<UISprite>(prefab, "Back");
			back.width = 100;
			// The 40-unit height matters to the first test: the Lamp point is 7 units above the
			// bottom edge, too little room for the box below it, so the tip is expected to stand
			// above the point.
			back.height = 40;
			Fx.Add<UILabel>(back.gameObject, "Label");
			// Registered under this path, so Resources.Load of the path gives this template, as
			// the 2D Toolkit test relies on for its own prefabs.
			EngineHost.RegisterResource("GUI/Help/HelpElementNGUI", prefab);
			prefab.SetActive(true);
		}

		/// <summary>Enters the story scene built by BuildTipsScene and returns its manager.</summary>
		static TipsScene EnterTipsScene()
		{
			TipsScene sm = null;
			// The builder sets sm when the scene is loaded, so the method relies on that having
			// happened by the time Fx.Enter returns.
			EngineHost.RegisterScene("Chapter1_Story", () => sm = BuildTipsScene());
			Fx.Enter<TipsScene>("Chapter1_Story");
			return sm;
		}

		/// <summary>A story scene with the help container (tips Lamp, at a target, and Door, with no arrow; 1 s minimum).</summary>
		static TipsScene BuildTipsScene()
		{
			Fx.SceneBase();
			RegisterHelpPrefab();
			TipsScene sm = Fx.Obj("SceneManager").AddComponent<TipsScene>();
			HelpContainerNGUI container = Fx.Obj("Help").AddComponent<HelpContainerNGUI>();
			// The 1 s minimum is what the first test measures between a tip appearing and closing,
			// even when its check allows the close at once.
			container.minLifespan = 1f;
			Fx.Add<UIRoot>(container.gameObject, "Root").gameObject.AddComponent<UIPanel>();
			// Lamp stands at x 1, y 2, and the first test expects the tip at (1, 2, 1).
			Transform lamp = Fx.Obj("Lamp", null, 1f, 2f).transform;
			// With usePersonalMinLifespan off, each element falls back to the container's 1 s
			// minimum.
			container.elements.Add(new HelpControllerNGUI.HelpElement("Lamp", "", lamp, HelpDir.Left) { usePersonalMinLifespan = false });
			// Door has a fixed point and HelpDir.None, so its tip is expected to come without an
			// arrow Animation.
			container.elements.Add(new HelpControllerNGUI.HelpElement("Door", "", Vector3.zero, HelpDir.None) { usePersonalMinLifespan = false });
			return sm;
		}

		static HelpElementNGUI ShownTip()
		{
			// Gives the first tip object found, or null; the tests read null as "no tip on
			// screen".
			return UnityEngine.Object.FindObjectOfType<HelpElementNGUI>();
		}

		[Fact]
		public void TheScenesTipsShowInTurnAndTheirShowingIsSavedWithThePlayer()
		{
			// The data folder is kept so the saved statistics can be read once the scene has
			// ended.
			string data = Boot.PlayerData();
			Fx.StartWithPlayer(data);
			// The Lamp text has a {0} slot; SetHelpParameters("Lamp", 3) below fills it, giving
			// "Light 3 lamps".
			Fx.Texts("Chapter1_FindObjects_Help_Lamp", "Light {0} lamps", "Chapter1_FindObjects_Help_Door", "Open the door");
			TipsScene sm = EnterTipsScene();

			bool lampDone = false, finished = false;
			SceneManager.SetHelpParameters("Lamp", 3);
			// Delay 0.5 s. Lamp may close only once lampDone is set; Door may close at once. The
			// last callback runs after both tips have been shown.
			sm.Tips(new[] { "Lamp", "Door" }, false, 0.5f, new Func<bool>[] { () => lampDone, () => true }, () => finished = true);
			float askedAt = Time.unscaledTime;
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 60));
			// The tip appears after its 0.5 s delay, with up to about a frame of slack allowed on
			// either side.
			Assert.InRange(Time.unscaledTime - askedAt, 0.49f, 0.55f);
			float shownAt = Time.unscaledTime;
			EngineHost.Frame(1f / 30f);
			HelpElementNGUI tip = ShownTip();
			Assert.Equal("Light 3 lamps", tip.GetComponentInChildren<UILabel>().text);
			Assert.Equal(HelpDir.Left, tip.dir);
			Assert.Equal(new Vector3(1f, 2f, 1f), tip.transform.position);
			// HelpDir.Left turns the arrow (child 0) to 270° about z; adding 360 and taking the
			// remainder also accepts it when read as -90°. The comparison uses 3 decimal places.
			Assert.Equal(270f, (tip.transform.GetChild(0).localEulerAngles.z + 360f) % 360f, 3);
			// 7 units above the bottom edge, too little for the 40-unit box: it stands above the point.
			Assert.Equal(UIWidget.Pivot.BottomLeft, tip.transform.GetChild(1).GetComponent<UISprite>().pivot);
			// The tip is expected under the container's UI root, not under Lamp.
			Assert.Same(tip.transform.parent, UnityEngine.Object.FindObjectOfType<HelpContainerNGUI>().uiRoot.transform);

			// Its check allows the close at once, but it stays its minimum second; the next one follows after its own
			// delay (0.5 s), without an arrow.
			lampDone = true;
			// lampDone allows the close, but the tip still lives its 1 s minimum, so it goes
			// 0.99–1.05 s after it appeared.
			Assert.True(EngineHost.RunUntil(() => ShownTip() == null, 60));
			Assert.InRange(Time.unscaledTime - shownAt, 0.99f, 1.05f);
			// Once closed, Lamp counts as shown.
			Assert.True(SceneManager.HelpIsShown("Lamp"));
			float closedAt = Time.unscaledTime;
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 60));
			Assert.InRange(Time.unscaledTime - closedAt, 0.49f, 0.55f);
			EngineHost.Frame(1f / 30f);
			tip = ShownTip();
			Assert.Equal("Open the door", tip.GetComponentInChildren<UILabel>().text);
			// Door has HelpDir.None, so no arrow Animation is expected under its tip.
			Assert.Null(tip.GetComponentInChildren<Animation>());
			// 1.1 s covers Door's 1 s minimum; its check is always true, so it closes, and as the
			// last tip it sets finished.
			Fx.Seconds(1.1f);
			Assert.Null(ShownTip());
			Assert.True(finished);

			// A tip shown by name waits for its delay too.
			HelpControllerNGUI.Show("Door", Vector3.zero, HelpDir.None, 0.5f);
			askedAt = Time.unscaledTime;
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 60));
			Assert.InRange(Time.unscaledTime - askedAt, 0.49f, 0.55f);

			sm.EndScene();
			// Ending the story scene is expected to load Chapter1_FindObjects and save both tips
			// as seen to Ann's statistics file.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 300));
			string saved = File.ReadAllText(Path.Combine(data, "Stats", "Players", "Ann_Stats.xml"));
			Assert.Contains("ID=\"Chapter1_FindObjects_Help_Lamp\" NeedShow=\"false\"", saved);
			Assert.Contains("ID=\"Chapter1_FindObjects_Help_Door\" NeedShow=\"false\"", saved);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>Enters the chapter's first playable scene straight from the main menu (its story left out of the scene data).</summary>
		static T EnterPlaying<T>(BehindCheckGameManager gm, string scene, Func<T> build) where T : SceneManager
		{
			// With no story before the first ordered scene, entering it from the main menu goes
			// straight to the playing scene.
			gm.scenes.ScenesOrdered[0].storyBefore = null;
			// The builder's return value is dropped here; the manager returned comes from
			// Fx.Enter.
			EngineHost.RegisterScene(scene, () => build());
			return Fx.Enter<T>(scene);
		}

		static ObjectToFind Otf(GameObject parent, string name, float x)
		{
			// Each object gets a collider and two children at its own x: the idle sprite and the
			// on-click sprite, which also gets a UIPlayAnimation. Its caption is its name.
			GameObject go = Fx.Obj(name, parent, x, 0f);
			go.AddComponent<BoxCollider>();
			ObjectToFind otf = go.AddComponent<ObjectToFind>();
			otf.caption = name;
			otf.idleSprite = Fx.Obj("Idle", go, x, 0f);
			otf.onClickSprite = Fx.Obj("OnClick", go, x, 0f);
			otf.onClickSprite.AddComponent<UIPlayAnimation>();
			return otf;
		}

		/// <summary>
		/// A hidden-object scene: parallax root, timer, quests (Q1, Q2), the objects Cup and Key, no messages, and the HUD
		/// with pause, diary and the hint board (filling in 1 s).
		/// </summary>
		static MessagesDataBase messages;

		/// <summary>
		/// The builder runs inside the scene load and returns the manager, so the hint board comes
		/// out through hint. The static messages field is set to this scene's MessagesDataBase so
		/// callers can fill its quest messages straight after.
		/// </summary>
		static SceneManager_FindObjects BuildFindScene(out HintBoard hint)
		{
			Fx.SceneBase();
			// An empty object registered as Prefabs/Camera_Focus, so loading that resource in this
			// scene gives an object.
			EngineHost.RegisterResource("Prefabs/Camera_Focus", new GameObject("Camera_Focus"));
			GameObject layers = Fx.Obj("Layers");
			ParallaxScript parallax = layers.AddComponent<ParallaxScript>();
			parallax.useParallax = false;
			Fx.Obj("Timer").AddComponent<TM_Timer>();
			QuestManager quests = Fx.Obj("Quests").AddComponent<QuestManager>();
			quests.quests = new[] { new QuestManager.QuestData { key = "Q1" }, new QuestManager.QuestData { key = "Q2" } };
			// Q1 is the starting quest state; the start message test expects TestQuest("Q1") until
			// it changes the state to Q2.
			quests.defaultState = new TM_QuestStateData { value = "Q1" };
			// Cup at x -3 and Key at x 3, both under the layers root, which becomes the manager's
			// sceneRoot.
			Otf(layers, "Cup", -3f);
			Otf(layers, "Key", 3f);
			messages = Fx.Obj("Messages").AddComponent<MessagesDataBase>();
			SceneManager_FindObjects sm = Fx.Obj("SceneManager").AddComponent<SceneManager_FindObjects>();
			sm.sceneRoot = layers;

			GameObject hudObject = Fx.Obj("HUD_FindObjects");
			HUD_FindObjects hud = hudObject.AddComponent<HUD_FindObjects>();
			hud.fadeBG = Fx.Obj("FadeBG", hudObject);
			hud.messageNode = Fx.Add<UI_NodeMessage>(hudObject, "Messages");
			hud.pause = Fx.Button<UI_Button>(hudObject, "Pause", -4f, 3f);
			hud.diary = Fx.Button<UI_Button>(hudObject, "Diary", -3f, 3f);
			hint = Fx.Button<HintBoard>(hudObject, "Hint", 4f, 3f);
			// With fillTime 1 s, the bar is expected to be about half full (0.3–0.7) after 0.5 s.
			hint.fillTime = 1f;
			hint.changeAlphaTime = 0.5f;
			hint.hintDelay = 0.2f;
			hint.hintSimulationTime = 0.5f;
			hint.hintProgress = Fx.Add<UIProgressBar>(hint.gameObject, "Progress");
			hint.hintProgressFocused = Fx.Add<UIProgressBar>(hint.gameObject, "ProgressFocused");
			hint.hintFocusedAlpha = Fx.Add<AnimatedAlpha>(hint.gameObject, "Focused");
			hint.hintProgressFocusedAlpha = Fx.Add<AnimatedAlpha>(hint.gameObject, "ProgressFocusedAlpha");
			hint.particleEffect = Fx.Add<ParticleSystem>(hint.gameObject, "Particles");
			GameObject effect = new GameObject("HintEffect");
			// The effect is made a prefab while inactive and activated afterwards; the hint test
			// later expects the effect object to be inactive once the hint is out.
			effect.SetActive(false);
			hint.hintEffect = effect.AddComponent<HintEffect>();
			EngineHost.MakePrefab(effect);
			effect.SetActive(true);
			hud.hint = hint;
			return sm;
		}

		[Fact]
		public void AFullHintBarShowsAnObjectStillToFindAndCountsTheUse()
		{
			BehindCheckGameManager gm = Fx.StartWithPlayer();
			HintBoard hint = null;
			SceneManager_FindObjects sm = EnterPlaying(gm, "Chapter1_FindObjects", () => BuildFindScene(out hint));
			// Hints are tested only once the search state has begun.
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetState() == GameState.FindObjects_LookingForObjects, 30));
			ObjectToFind[] objects = sm.GetCurrentObjectsToFind();
			Assert.Equal(2, objects.Length);
			// With Cup found, Key is the only object left for the hint to show.
			objects[0].MarkAsFound();
			Transform hinted = null;
			bool hintOut = false;
			// The listeners record which transform OnHintIn carries and whether OnHintOut has
			// fired.
			Messenger.AddListener<Transform>(GameEvent.OnHintIn.ToString(), t => hinted = t);
			Messenger.AddListener(GameEvent.OnHintOut.ToString(), () => hintOut = true);

			Fx.Seconds(0.5f);
			Assert.InRange(hint.hintProgress.value, 0.3f, 0.7f);
			// A click on a bar that is not yet full shows nothing and counts no use.
			Fx.Click(hint.gameObject);
			Assert.Null(hinted);
			Assert.Equal(0, ProfileManager.playerStats.helpUsedCount);

			// It fills in 0.05 s steps, each waiting whole frames.
			Assert.True(EngineHost.RunUntil(() => hint.hintProgress.value > 0.99f, 20));
			Fx.Seconds(0.1f);
			Fx.Click(hint.gameObject);
			// A click on a full bar is expected to hint the one object still to find, add 1 to
			// helpUsedCount and start the bar again from near empty.
			Assert.Same(objects[1].transform, hinted);
			Assert.Equal(1, ProfileManager.playerStats.helpUsedCount);
			Assert.True(hint.hintProgress.value < 0.2f);

			// The two waits bracket hintDelay plus hintSimulationTime (0.2 + 0.5 = 0.7 s): at 0.25
			// s the effect sits on the object and there is no OnHintOut yet; by 0.75 s OnHintOut
			// has fired and the effect is off.
			Fx.Seconds(0.25f);
			HintEffect effect = UnityEngine.Object.FindObjectOfType<HintEffect>();
			Assert.Equal(objects[1].transform.position, effect.transform.position);
			Assert.False(hintOut);
			Fx.Seconds(0.5f);
			Assert.True(hintOut);
			Assert.False(effect.gameObject.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>The quest message window prefab (icons Info and BadOutcome, buttons Next, Replay and Skip), closing in 0.3 s; gives its text label.</summary>
		static UILabel RegisterQuestMessage()
		{
			Message_Quest message = Fx.Window<Message_Quest>();
			// A smooth close of 0.3 s; the start message test looks at the state 0.2 s into it.
			message.smoothDisappear = true;
			message.closeLifespan = 0.3f;
			GameObject prefab = message.gameObject;
			// Entry 0 is Info and entry 1 is BadOutcome; the tests read the icons by these
			// indexes.
			message.icoTypeMapping = new[]
			{
				new Message_Quest.IcoTypeMapping { type = MessageData_Quest.IcoType.Info, go = Fx.Obj("Info", prefab) },
				new Message_Quest.IcoTypeMapping { type = MessageData_Quest.IcoType.BadOutcome, go = Fx.Obj("Bad", prefab) }
			};
			message.nextButton = Fx.Obj("Next", prefab);
			message.replayButton = Fx.Obj("Replay", prefab);
			message.skipButton = Fx.Obj("Skip", prefab);
			return message.textLabel;
		}

		static MessageDataMap_Quest QuestMessage(string key, MessageData_Quest.IcoType icon, Message_Quest.ButtonActive buttons)
		{
			// The key doubles as the text key, and the window's label shows it with the scene's
			// name in front: "Start" shows the text under "Chapter1_FindObjects_Start". With no
			// text registered, "Use" shows as "Chapter1_Story_Use".
			return new MessageDataMap_Quest { key = key, message = new MessageData_Quest { textKey = key, icoType = icon, buttonActive = buttons } };
		}

		[Fact]
		public void TheStartMessageShowsItsIconTextAndButtonsAndTheSearchBeginsWhenItsCloseEnds()
		{
			BehindCheckGameManager gm = Fx.StartWithPlayer();
			Fx.Texts("Chapter1_FindObjects_Start", "Find what was lost. Look in the house.");
			// Two lines of twelve glyphs a page.
			UILabel label = RegisterQuestMessage();
			// Clamped at 32 units high, the label is expected to split the start text into two
			// pages: "Find what was lost." and "Look in the house.".
			label.overflowMethod = UILabel.Overflow.ClampContent;
			label.height = 32;
			HintBoard hint;
			SceneManager_FindObjects sm = EnterPlaying(gm, "Chapter1_FindObjects", () =>
			{
				SceneManager_FindObjects scene = BuildFindScene(out hint);
				// The quest messages are set inside the builder, after BuildFindScene has set
				// messages and before the scene starts.
				messages.questMessages = new[] { QuestMessage("Start", MessageData_Quest.IcoType.Info, Message_Quest.ButtonActive.NextAndReplay) };
				// The key is to be found only in quest Q2.
				var condition = new ObjectToFindCondition { timeIntervals = { 0 }, quests = { new TM_QuestStateData { value = "Q2" } } };
				// The Key object is enabled only under the condition above, which lists quest Q2.
				scene.objectsToFindSettings = new[] { new ObjectToFindSpecialSetting { keyName = "Key", enabledCondition = new[] { condition } } };
				return scene;
			});

			Message_Quest message = null;
			Assert.True(EngineHost.RunUntil(() => (message = UnityEngine.Object.FindObjectOfType<Message_Quest>()) != null, 10));
			Assert.Equal("Find what was lost.", message.textLabel.text);
			Assert.True(message.icoTypeMapping[0].go.activeSelf);
			Assert.False(message.icoTypeMapping[1].go.activeSelf);
			// NextAndReplay shows the Next and Replay buttons and hides Skip.
			Assert.True(message.nextButton.activeSelf && message.replayButton.activeSelf);
			Assert.False(message.skipButton.activeSelf);

			// Next shows the second page; Next on the last page closes.
			message.OnNext();
			Assert.Equal("Look in the house.", message.textLabel.text);
			Assert.True(message.isOpened);
			message.OnNext();
			// 0.2 s into the 0.3 s close the search has not begun, so the state is still
			// SceneStarted; it is expected to change once the close has ended.
			Fx.Seconds(0.2f);
			Assert.Equal(GameState.SceneStarted, SceneManager.GetState());
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetState() == GameState.FindObjects_LookingForObjects, 10));
			Assert.False(message.isOpened);

			ObjectToFind key = Array.Find(QuestManager.otfAll, o => o.name == "Key");
			Assert.True(QuestManager.TestQuest("Q1"));
			// In Q1 the Key fails its condition; after the change to Q2 it passes.
			Assert.False(key.Evaluate());
			sm.ChangeQuestState("Q2");
			Assert.True(QuestManager.TestQuest("Q2"));
			Assert.True(key.Evaluate());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AMiniGameCompletedThreeTimesInARowCanBeSkippedAndEnds()
		{
			// G12: the third Complete in a row shows Skip instead of Next; Skip must end the mini-game like Next.
			Fx.StartWithPlayer(Boot.PlayerData("<ScenesFinished>1</ScenesFinished><LastScene>1</LastScene>"));
			RegisterQuestMessage();
			EngineHost.RegisterScene("Chapter1_MiniGame", () =>
			{
				Fx.SceneBase();
				Fx.Obj("Messages").AddComponent<MessagesDataBase>().questMessages =
					new[] { QuestMessage("Complete", MessageData_Quest.IcoType.Info, Message_Quest.ButtonActive.NextAndReplay) };
				Fx.Obj("SceneManager").AddComponent<SceneManager_MiniGames>();
				GameObject hud = Fx.Obj("HUD_MiniGame");
				hud.AddComponent<HUD_MiniGame>().messageNode = Fx.Add<UI_NodeMessage>(hud, "Messages");
			});
			SceneManager_MiniGames sm = Fx.Enter<SceneManager_MiniGames>("Chapter1_MiniGame");
			// The test waits until the manager has set onComplete, which the loop then calls
			// directly.
			Assert.True(EngineHost.RunUntil(() => sm.onComplete != null, 10));

			Message_Quest message = null;
			for(int showing = 1; showing <= 3; showing++)
			{
				sm.onComplete();
				Assert.True(EngineHost.RunUntil(() => (message = UnityEngine.Object.FindObjectOfType<Message_Quest>()) != null, 10));
				// The first two showings have Next and no Skip; the third has Skip instead of
				// Next.
				Assert.Equal(showing < 3, message.nextButton.activeSelf);
				Assert.Equal(showing == 3, message.skipButton.activeSelf);
				if(showing < 3)
				{
					// Replay closes the window. The test waits for the close and then 0.1 s more
					// before the next Complete.
					message.OnReplay();
					Assert.True(EngineHost.RunUntil(() => !message.isOpened, 30));
					Fx.Seconds(0.1f);
				}
			}
			message.OnSkip();
			// Skip is expected to leave the mini-game scene; 300 bounds the wait.
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName != "Chapter1_MiniGame", 300));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TipsShowInASceneStartedDirectlyWithNoProfile()
		{
			// G13: with no profile there is nothing to read or save the tips' showing from, but the scene still runs.
			EngineHost.Reset();
			Messenger.Cleanup();
			EngineHost.SetDataPaths(Path.Combine(Program.FindRoot(), "src"), Boot.NewDataFolder());
			EngineHost.BuildScenes.AddRange(Program.SceneOrder);
			TipsScene sm = null;
			EngineHost.RegisterScene("Chapter1_Story", () =>
			{
				Program.BuildFirstScene<BehindCheckGameManager>();
				sm = BuildTipsScene();
			});
			Application.LoadLevel("Chapter1_Story");
			Assert.True(EngineHost.RunUntil(() => SceneManager.IsReady(), 60));
			Assert.False(ProfileManager.HasPlayer);

			// Delay 0 and a check that is always true: the tip should appear within 5 and close
			// within 45 of the run's steps, after its 1 s minimum.
			sm.Tips(new[] { "Lamp" }, false, 0f, new Func<bool>[] { () => true });
			Assert.True(EngineHost.RunUntil(() => ShownTip() != null, 5));
			Assert.True(EngineHost.RunUntil(() => ShownTip() == null, 45));
			sm.EndScene();
			// After EndScene the test waits until Lamp is no longer registered.
			Assert.True(EngineHost.RunUntil(() => !SceneManager.HelpRegistered("Lamp"), 60));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ATipTheProfileHasSeenIsLeftOutUnlessForced()
		{
			// The profile has Lamp marked as seen (NeedShow false) and says nothing of Door.
			Fx.StartWithPlayer(Boot.PlayerData("<HelpsStatistics><Help ID=\"Chapter1_FindObjects_Help_Lamp\" NeedShow=\"false\" /></HelpsStatistics>"));
			TipsScene sm = EnterTipsScene();
			Assert.True(SceneManager.HelpIsShown("Lamp"));
			Assert.False(SceneManager.HelpIsShown("Door"));
			// Window is not one of the container's tips, yet it is expected to count as shown.
			Assert.True(SceneManager.HelpIsShown("Window"));

			// Not forced: Lamp is left out as seen, so Door becomes the current element after one
			// frame.
			sm.Tips(new[] { "Lamp", "Door" }, false, 0f, new Func<bool>[] { () => true, () => true });
			EngineHost.Frame(1f / 30f);
			Assert.Equal("Door", HelpControllerNGUI.currentElement.name);
			Assert.True(EngineHost.RunUntil(() => ShownTip() == null, 45));

			// Forced: Lamp is shown even though the profile has seen it.
			sm.Tips(new[] { "Lamp" }, true, 0f, new Func<bool>[] { () => true });
			EngineHost.Frame(1f / 30f);
			Assert.Equal("Lamp", HelpControllerNGUI.currentElement.name);
			sm.EndScene();
			Assert.True(EngineHost.RunUntil(() => !SceneManager.HelpRegistered("Lamp"), 60));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ClosingATipShownByNameLeavesTheShowingQueueHeadAsItIs()
		{
			Fx.StartWithPlayer();
			TipsScene sm = EnterTipsScene();
			// Forced, with a check that never allows the close, so Lamp stays on screen for the
			// rest of the test.
			sm.Tips(new[] { "Lamp" }, true, 0f, new Func<bool>[] { () => false });
			EngineHost.Frame(1f / 30f);
			// Door is shown by name, with no delay and a check that allows its close.
			HelpControllerNGUI.Show("Door", Vector3.zero, HelpDir.None, 0f, null, null, () => true);
			Assert.True(EngineHost.RunUntil(() => !HelpControllerNGUI.IsShowing("Door"), 60));
			// A second after Door has closed, only one tip should be on screen, and Lamp should
			// still be the current element.
			Fx.Seconds(1f);
			Assert.Single(UnityEngine.Object.FindObjectsOfType<HelpElementNGUI>());
			Assert.Equal("Lamp", HelpControllerNGUI.currentElement.name);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheHintCountsOnlyDuringTheSearchAndPrefersTheSetTarget()
		{
			BehindCheckGameManager gm = Fx.StartWithPlayer();
			RegisterQuestMessage();
			HintBoard hint = null;
			SceneManager_FindObjects sm = EnterPlaying(gm, "Chapter1_FindObjects", () =>
			{
				SceneManager_FindObjects scene = BuildFindScene(out hint);
				messages.questMessages = new[] { QuestMessage("Start", MessageData_Quest.IcoType.Info, Message_Quest.ButtonActive.Next) };
				return scene;
			});
			Transform hinted = null;
			Messenger.AddListener<Transform>(GameEvent.OnHintIn.ToString(), t => hinted = t);

			// Full while the start message is still open: the click is not taken.
			Assert.True(EngineHost.RunUntil(() => hint.hintProgress.value > 0.99f, 60));
			Fx.Seconds(0.1f);
			Fx.Click(hint.gameObject);
			// The click while the message is open counts no use and sends no OnHintIn.
			Assert.Null(hinted);
			Assert.Equal(0, ProfileManager.playerStats.helpUsedCount);

			// The message has a single page, so one Next closes it.
			UnityEngine.Object.FindObjectOfType<Message_Quest>().OnNext();
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetState() == GameState.FindObjects_LookingForObjects, 30));
			ObjectToFind[] objects = sm.GetCurrentObjectsToFind();
			objects[0].MarkAsFound();
			// The target is an object already found, yet the hint is expected to go to it rather
			// than to the one still to find.
			hint.SetTargetObject(objects[0]);
			Fx.Click(hint.gameObject);
			Assert.Same(objects[0].transform, hinted);
			Assert.Equal(1, ProfileManager.playerStats.helpUsedCount);

			// With every object found and no target, a full bar is emptied but shows nothing and counts no use.
			hinted = null;
			hint.SetTargetObject(null);
			objects[1].MarkAsFound();
			// Finding the last object is expected to start the bar filling again; the test waits
			// until it is full.
			Assert.True(EngineHost.RunUntil(() => hint.hintProgress.value > 0.99f, 60));
			Fx.Seconds(0.1f);
			Fx.Click(hint.gameObject);
			Assert.Null(hinted);
			Assert.True(hint.hintProgress.value < 0.2f);
			Assert.Equal(1, ProfileManager.playerStats.helpUsedCount);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AHintBarQuickerThanItsPressClipStillTakesTheNextClick()
		{
			// G45: the press clip (0.6 s) ends after the refill (0.4 s), and the bar must not stay blocked.
			BehindCheckGameManager gm = Fx.StartWithPlayer();
			HintBoard hint = null;
			EnterPlaying(gm, "Chapter1_FindObjects", () =>
			{
				SceneManager_FindObjects scene = BuildFindScene(out hint);
				// The bar refills in 0.4 s while the press clip lasts 0.6 s, so each refill ends
				// before the clip does.
				hint.fillTime = 0.4f;
				hint.changeAlphaTime = 0.2f;
				hint.onClick = Fx.Clip("Press", 0.6f);
				return scene;
			});
			Assert.True(EngineHost.RunUntil(() => SceneManager.GetState() == GameState.FindObjects_LookingForObjects, 30));
			for(int use = 1; use <= 2; use++)
			{
				Assert.True(EngineHost.RunUntil(() => hint.hintProgress.value > 0.99f, 60));
				// 0.7 s after the bar is full, which is past the 0.6 s clip. The second pass
				// checks that the bar refilled and that a click is taken again, bringing
				// helpUsedCount to 2.
				Fx.Seconds(0.7f);
				Fx.Click(hint.gameObject);
				Assert.Equal(use, ProfileManager.playerStats.helpUsedCount);
			}
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheRiddleListStepsWithAPauseBetweenPressesAndTheInventoryChoiceClosesOnAClick()
		{
			Fx.StartWithPlayer();
			Fx.Texts("Chapter1_Story_Riddle", "What has keys but opens no lock?", "RiddleStat", "{#number_of_found} of {#total}");
			Message_RiddleList window = Fx.Window<Message_RiddleList>();
			GameObject prefab = window.gameObject;
			window.textFadeTime = 0.5f;
			window.statLabel = Fx.Add<UILabel>(prefab, "Stat");
			// The stat label takes its text from the RiddleStat key, whose {#number_of_found} and
			// {#total} tags UpdateStat fills: UpdateStat(1, 3) gives "1 of 3".
			window.statLabel.gameObject.AddComponent<TextLocalize>().key = "RiddleStat";
			window.icoTypeMapping = new[] { new Message_RiddleList.IcoTypeMapping { type = MessageData_RiddleList.IcoType.Question, go = Fx.Obj("Question", prefab) } };
			window.nextButton = Fx.Obj("Next", prefab);
			window.prevButton = Fx.Obj("Prev", prefab);
			Message_InventoryChoice choice = Fx.Window<Message_InventoryChoice>();
			choice.gameObject.layer = LayerMask.NameToLayer("GUI");
			// A 4 × 2 collider on the GUI layer gives the choice window an area for a click to
			// land on.
			choice.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 1f);
			HUD_StoryScene hud = null;
			EngineHost.RegisterScene("Chapter1_Story", () =>
			{
				hud = StoryTests.BuildStoryScene();
				hud.messageNode = Fx.Add<UI_NodeMessage>(hud.gameObject, "Messages");
			});
			Fx.Enter<SceneManager_StoryScene>("Chapter1_Story");

			var data = new MessageData_RiddleList { textKey = "Riddle", icoType = MessageData_RiddleList.IcoType.Question, buttonActive = Message_RiddleList.ButtonActive.Next };
			// ShowMessage gives back the window it opened, cast here to the riddle list type.
			var riddles = (Message_RiddleList)hud.messageNode.ShowMessage(data);
			int next = 0, prev = 0;
			riddles.onNext += () => next++;
			riddles.onPrev += () => prev++;
			riddles.UpdateStat(1, 3);
			Assert.Equal("What has keys but opens no lock?", riddles.textLabel.text);
			Assert.Equal("1 of 3", riddles.statLabel.text);
			// The words go in by their tags' names, in whatever order the text has them.
			Fx.Texts("RiddleStat", "{#total} riddles, {#number_of_found} solved");
			riddles.UpdateStat(1, 3);
			Assert.Equal("3 riddles, 1 solved", riddles.statLabel.text);
			Assert.True(riddles.icoTypeMapping[0].go.activeSelf);
			Assert.True(riddles.nextButton.activeSelf);
			Assert.False(riddles.prevButton.activeSelf);

			riddles.OnNext();
			// A Prev straight after a Next is not taken; after the 0.5 s pause (textFadeTime) the
			// next Prev counts.
			riddles.OnPrev();
			Assert.Equal(1, next);
			Assert.Equal(0, prev);
			Fx.Seconds(0.5f);
			riddles.OnPrev();
			Assert.Equal(1, prev);
			// A text of no pages has no page before it either.
			Fx.Texts("Chapter1_Story_Blank", "");
			riddles.textLabel.SetText("Chapter1_Story_Blank", null, null);
			Assert.False(TextInterface.PrevPage(riddles.textLabel));

			// The inventory choice closes on a click anywhere on it.
			var ask = new MessageData_InventoryChoice { textKey = "Use", invObject = "Key" };
			var asked = (Message_InventoryChoice)hud.messageNode.ShowMessage(ask);
			// No text is registered for this key, so the label shows the key itself with the
			// scene's name in front.
			Assert.Equal("Chapter1_Story_Use", asked.textLabel.text);
			Fx.Click(asked.gameObject);
			Assert.False(asked.isOpened);
			Assert.Empty(EngineHost.Exceptions);
		}

		static void Prefab<T>(string path) where T : Component
		{
			// The template is named by its path, carries one component of the given type and is
			// registered under that same path.
			GameObject prefab = new GameObject(path);
			prefab.AddComponent<T>();
			EngineHost.RegisterResource(path, prefab);
		}

		[Fact]
		public void The2DToolkitTipsShowInTheOrderGivenEachAfterTheOneBeforeCloses()
		{
			Fx.StartWithPlayer();
			Prefab<Animation>("GUI/Help/HelpElementArrow");
			((GameObject)Resources.Load("GUI/Help/HelpElementArrow")).GetComponent<Animation>().AddClip(Fx.Clip("Arrow", 1f), "Arrow");
			Prefab<tk2dTiledSprite>("GUI/Help/HelpElementBack");
			Prefab<tk2dTextMesh>("GUI/Help/HelpText");
			GameObject tips = Fx.Obj("Tips");
			HelpControllerTK controller = tips.AddComponent<HelpControllerTK>();
			// Both elements stand at x 10 under Tips; their names are then set to First and
			// Second, the names the controller is asked for.
			HelpElementTK first = Fx.Add<HelpElementTK>(tips, "A", 10f, 0f);
			first.name = "First";
			first.text = "Drag the sail";
			first.dir = HelpDir.Left;
			HelpElementTK second = Fx.Add<HelpElementTK>(tips, "B", 10f, 0f);
			second.name = "Second";
			second.text = "Fire!";
			second.dir = HelpDir.None;
			EngineHost.Frame(1f / 30f);

			int shown = 0, closed = 0;
			// "Third" is no element of the controller, so nothing is shown and the show callback
			// does not run.
			controller.Show(() => shown++, () => closed++, "Third");
			Assert.Equal(0, shown);
			controller.Show(() => shown++, () => closed++, "First", "Second");
			Assert.Equal("First", controller.GetShowName());
			// The first tip adds three children under First, and its arrow (child 0) is turned 90°
			// about z for HelpDir.Left; Second, with HelpDir.None, gets two.
			Assert.Equal(3, first.transform.childCount);
			Assert.Equal("Drag the sail", first.GetComponentInChildren<tk2dTextMesh>().text);
			Assert.Equal(90f, first.transform.GetChild(0).localEulerAngles.z, 3);
			Assert.Equal(1, shown);

			// Close removes First's children, runs the close callback once and leaves no name
			// showing.
			controller.Close();
			Assert.Equal(0, first.transform.childCount);
			Assert.Equal(1, closed);
			Assert.Equal(string.Empty, controller.GetShowName());
			// The next tip follows between 0.4 s and 0.6 s after the close: nothing is showing at
			// 0.4 s, and Second is showing by 0.6 s.
			Fx.Seconds(0.4f);
			Assert.Equal(string.Empty, controller.GetShowName());
			Fx.Seconds(0.2f);
			Assert.Equal("Second", controller.GetShowName());
			Assert.Equal(2, second.transform.childCount);
			Assert.Equal(2, shown);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ATipStillWaitingForItsDelayIsDroppedWhenTheSceneEnds()
		{
			Fx.StartWithPlayer();
			TipsScene sm = EnterTipsScene();
			// The 1 s delay is still pending when the scene ends.
			sm.Tips(new[] { "Lamp" }, false, 1f);
			sm.EndScene();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "Chapter1_FindObjects", 300));
			// A further second in the next scene, which is past the tip's delay, still shows no
			// tip.
			Fx.Seconds(1f);
			Assert.Null(ShownTip());
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
