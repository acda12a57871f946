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
		const float Dt = 0.05f;

		/// <summary>Adds a component on an inactive object, sets its serialized fields, then activates it as a scene load does.</summary>
		static T Add<T>(GameObject go, Action<T> set = null) where T : Component
		{
			bool active = go.activeSelf;
			go.SetActive(false);
			T c = go.AddComponent<T>();
			if(set != null)
				set(c);
			go.SetActive(active);
			return c;
		}

		static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			return Add(go, set);
		}

		static void Start()
		{
			Messenger.Cleanup();
			Messenger.CleanupPermanents();
			Boot.BehindCheck();
		}

		/// <summary>A timer of three one-second intervals, starting in the given one, fast to change.</summary>
		static TM_Timer Timer(int interval)
		{
			return Make<TM_Timer>("Timer", t =>
			{
				foreach(TM_Interval i in t.timeIntervals)
					i.duration = 1f;
				t.gameplayInterval = interval;
				t.timeEaseInSpeed = t.timeEaseOutSpeed = 10f;
			});
		}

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

		static TM_QuestStateData State(string value) { return new TM_QuestStateData { value = value }; }

		static bool RunTimeChange(TimeType type)
		{
			bool done = false;
			TM_Timer.changeTime(type, () => done = true);
			EngineHost.RunUntil(() => done, 200, Dt);
			return done;
		}

		[Fact]
		public void TheTimelineLoopsInItsIntervalTravelsToThePastAndBackAndTheSceneFollows()
		{
			Start();
			var events = new List<string>();
			Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), () => events.Add("interval"));
			Messenger.AddListener<bool>(TM_Event.TM_TimeTransition.ToString(), on => events.Add("transition " + on));
			TM_Timer timer = Timer(2);
			Quests("Q1", "Q2");
			Make<Clock>("Clock", c => c.phaseTimes = new[] { new Clock.TimeInterval(8 * 3600, 9 * 3600), new Clock.TimeInterval(9 * 3600, 17 * 3600), new Clock.TimeInterval(17 * 3600, 18 * 3600) });
			var collection = Make<tk2dSpriteCollectionData>("Sprites", c => c.spriteDefinitions = new[] { new tk2dSpriteDefinition { name = "old" }, new tk2dSpriteDefinition { name = "new" } });
			Func<string, string, bool, TM_Curve_Sprite> curve = (quest, sprite, empty) => new TM_Curve_Sprite { wealth = State(quest), keyframes = new[] {
				new TM_KeyFrame_Sprite { value = new TK2D_SpriteSelector { collection = collection, spriteName = sprite }, duration = 1f, isEmptySprite = empty } } };
			var house = new GameObject("House");
			house.AddComponent<tk2dSprite>();
			TM_Sprite track = Add<TM_Sprite>(house, t =>
			{
				t.fadeTime = 0.1f;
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
				s.onPast = new SkyColor.SkyColorOnTime(new Clock.TimeInterval(8 * 3600, 9 * 3600), Color.red, Color.red);
				s.onPresent = new SkyColor.SkyColorOnTime(new Clock.TimeInterval(17 * 3600, 18 * 3600), Color.black, Color.black);
			});
			Transform minutes = new GameObject("Minutes").transform, hours = new GameObject("Hours").transform;
			Make<WatchScript>("Watch", w => { w.minutesHand = minutes; w.hourHand = hours; });

			TM_Timer.Init();
			EngineHost.RunFrames(50, Dt);

			Assert.Equal(2, timer.gameplayInterval);
			Assert.True(timer.intervalLoops >= 2);
			Assert.InRange(TM_Timer.GetFullIntervalTime(), 2.4f, 2.6f);
			Assert.Equal(0f, house.GetAlpha());
			Assert.False(particles.isPlaying);
			Assert.False(oldTree.activeSelf);
			Assert.Equal(Color.black, skySprite.color);
			Clock.TimeData now = Clock.instance.GetCurrentTime();
			Assert.Equal(17f, now.hours);
			Assert.InRange(minutes.localEulerAngles.z, (now.minutes - 0.1f) * 6f, (now.minutes + 0.1f) * 6f);
			Assert.InRange(hours.localEulerAngles.z, 17 * 30 - 360, 18 * 30 - 360);

			events.Clear();
			Assert.True(RunTimeChange(TimeType.Past));
			Assert.Equal(new[] { "transition True", "interval", "interval", "transition False" }, events);
			Assert.Equal(0, timer.gameplayInterval);
			Assert.Equal(1f, timer.gameplaySpeed);
			EngineHost.RunFrames(4, Dt);
			Assert.Equal(1f, house.GetAlpha());
			Assert.Equal("old", track.GetComponent<tk2dSprite>().CurrentSprite.name);
			Assert.True(particles.isPlaying);
			Assert.True(oldTree.activeSelf);
			Assert.Equal(Color.red, skySprite.color);
			Assert.Equal(8f, Clock.instance.GetCurrentTime().hours);

			QuestManager.ChangeQuestState("Q2");
			EngineHost.RunFrames(4, Dt);
			Assert.Equal("new", track.GetComponent<tk2dSprite>().CurrentSprite.name);

			Assert.True(RunTimeChange(TimeType.Present));
			EngineHost.RunFrames(4, Dt);
			Assert.Equal(2, timer.gameplayInterval);
			Assert.Equal(0f, house.GetAlpha());
			Assert.False(particles.isPlaying);
			Assert.Equal(Color.black, skySprite.color);
			Assert.Empty(EngineHost.Exceptions);
		}
			[Fact]
		public void TimeChangesCarryAcrossIntervalBoundariesAndStopAtTheEdges()
		{
			Start();
			TM_Timer timer = Timer(1);
			Quests("Q1");
			var entered = new List<string>();
			Messenger.AddListener(TM_Event.TM_ChangeInterval.ToString(), () => entered.Add(timer.gameplayInterval + "@" + timer.intervalTime.ToString("0.0")));
			TM_Timer.Init();
			EngineHost.Frame(Dt);
			timer.intervalTime = 0.5f;
			entered.Clear();

			Assert.True(RunTimeChange(TimeType.Past));
			// Going back, the overshoot below 0 is carried to the end of the previous interval; at the first one time holds at 0.
			Assert.True(entered.Count == 1, string.Join(",", entered));
			Assert.StartsWith("0@0.", entered[0]);
			Assert.NotEqual("0@0.0", entered[0]);
			Assert.Equal(0, timer.gameplayInterval);
			Assert.InRange(timer.intervalTime, 0f, 1f);
			Assert.False(timer.onTransition);

			entered.Clear();
			Assert.True(RunTimeChange(TimeType.Present));
			Assert.Equal(new[] { "1@0.0", "2@0.0" }, entered.ConvertAll(e => e.Substring(0, 2) + "0.0"));
			Assert.Equal(2, timer.gameplayInterval);
			Assert.True(timer.transitionForward);

			// Already at the last interval the forward run ends there; time then loops within it again.
			Assert.True(RunTimeChange(TimeType.Present));
			Assert.Equal(2, timer.gameplayInterval);
			int loops = timer.intervalLoops;
			EngineHost.RunFrames(30, Dt);
			Assert.Equal(2, timer.gameplayInterval);
			Assert.True(timer.intervalLoops > loops);
			Assert.InRange(timer.intervalTime, 0f, 1f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void CurvesStepOrBlendKeysAndHoldOrLoopAtTheEnd()
		{
			Func<TM_Curve_Float> curve = () => new TM_Curve_Float { keyframes = new[] {
				new TM_KeyFrame_Float { value = 0f, duration = 1f }, new TM_KeyFrame_Float { value = 10f, duration = 1f }, new TM_KeyFrame_Float { value = 20f, duration = 1f } } };
			TM_Curve_Float byDuration = curve();
			byDuration.ApplyKeyframes(true, TM_WrapMode.Repeat);
			Assert.Equal(new[] { 0f, 1f, 2f }, Array.ConvertAll(byDuration.keyframes, k => k.time));
			Assert.Equal(5f, byDuration.GetValueAtTime(0.5f, true, TM_WrapMode.Clamp));
			Assert.Equal(20f, byDuration.GetValueAtTime(2.5f, true, TM_WrapMode.Clamp));
			Assert.Equal(20f, byDuration.GetValueAtTime(9f, false, TM_WrapMode.Clamp));
			// Looping, the last key blends back towards the first, and time past the end starts over.
			Assert.Equal(10f, byDuration.GetValueAtTime(2.5f, true, TM_WrapMode.Repeat));
			Assert.Equal(15f, byDuration.GetValueAtTime(4.5f, true, TM_WrapMode.Repeat));
			Assert.Equal(10f, byDuration.GetValueAtTime(4.5f, false, TM_WrapMode.Repeat));
			Assert.Equal(2, byDuration.GetKeyFrameAtTime(2.5f, TM_WrapMode.Repeat).index);

			// By time, keys are sorted and each lasts until the next; a looping track's last key is only a moment long.
			TM_Curve_Float byTime = curve();
			byTime.keyframes[0].time = 2f;
			byTime.keyframes[2].time = 1f;
			byTime.ApplyKeyframes(false, TM_WrapMode.Repeat);
			Assert.Equal(new[] { 10f, 20f, 0f }, Array.ConvertAll(byTime.keyframes, k => k.value));
			Assert.Equal(new[] { 1f, 1f, TM_Curve_Float.LAST_FRAME_MIN_DURATION }, Array.ConvertAll(byTime.keyframes, k => k.duration));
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
			Outcomes.Init();
			Assert.Same(bad, Outcomes.currentOutcomeSprites);

			QuestOutcome outcome;
			Assert.False(Outcomes.OnObjectClick(new TalviTra.Item { label = "Stone" }, out outcome));
			Assert.Null(outcome);
			Assert.True(Outcomes.OnObjectClick(new TalviTra.Item { label = "Rope" }, out outcome));
			Assert.Equal("Good", outcome.questState.value);
			Assert.Same(bridge, Outcomes.GetAppliedObject("Good"));
			Assert.Null(Outcomes.GetAppliedObject("Other"));
			Outcomes.SetOutcome("Good");
			Assert.Same(good, Outcomes.currentOutcomeSprites);
			Outcomes.SetOutcome("Other");
			Assert.Same(good, Outcomes.currentOutcomeSprites);

			// Found objects become inventory items: a second find counts, the desk takes them once, and spent items are left out.
			var rope = new TalviTra.Item { label = "Rope", count = 0 };
			TalviTra.InventoryRuntime.AddItem(rope);
			TalviTra.InventoryRuntime.AddItem(rope);
			TalviTra.InventoryRuntime.AddItem(new TalviTra.Item { label = "Stone" });
			TalviTra.InventoryRuntime.GetItems()[1].count = 0;
			TalviTra.Item[] desk = SceneManager_PastChanging.GetInventoryItems();
			Assert.Equal(new[] { "Rope" }, Array.ConvertAll(desk, i => i.label));
			Assert.Equal(2, desk[0].count);
			Assert.Equal(0, rope.count);
			Assert.Empty(SceneManager_PastChanging.GetInventoryItems());
		}

		[Fact]
		public void TheSideIsDecidedByTheQuestStateGoodFirst()
		{
			Start();
			Quests("Start", "Good1", "Evil1", "Good2");
			var scene = new GameObject("Scene");
			scene.SetActive(false);
			SceneManager_Final final = scene.AddComponent<SceneManager_Final>();
			final.goodStates = new[] { State("Good1"), State("Good2") };
			final.evilStates = new[] { State("Evil1"), State("Good2") };
			final.turnQuest = new[]
			{
				new SceneManager_Final.TurnQuest { inState = State("Start"), outState = State("Good1"), objectNames = new[] { "Dove" } },
				new SceneManager_Final.TurnQuest { inState = State("Start"), outState = State("Evil1"), objectNames = new[] { "Knife" } },
			};

			Assert.Equal(ChosenSide.Neutral, final.GoodOrEvil());
			Assert.Equal(ChosenSide.Good, final.IsGoodOrEvilObject("Dove"));
			Assert.Equal(ChosenSide.Evil, final.IsGoodOrEvilObject("Knife"));
			Assert.Equal(ChosenSide.Neutral, final.IsGoodOrEvilObject("Cup"));
			QuestManager.ChangeQuestState("Evil1");
			Assert.Equal(ChosenSide.Evil, final.GoodOrEvil());
			Assert.Equal(ChosenSide.Evil, final.IsGoodOrEvilObject("Dove"));
			QuestManager.ChangeQuestState("Good2");
			Assert.Equal(ChosenSide.Good, final.GoodOrEvil());
			Assert.Equal(ChosenSide.Evil, final.GoodOrEvil("Evil1"));
		}
	}
}
