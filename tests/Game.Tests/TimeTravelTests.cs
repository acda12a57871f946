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
	}
}
