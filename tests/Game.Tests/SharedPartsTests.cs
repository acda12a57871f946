/*
 * Drives the game's shared runtime pieces through the engine host and checks what they visibly do:
 * music crossfades and pause ducking, pooled sounds and objects, alpha fading, UI buttons,
 * scrolling lists, triggers, inventory data and animation-driven helpers. Every test begins with
 * Boot.BehindCheck and builds its scene objects and prefabs with the static helpers here. It then
 * advances time in fixed Dt frames through EngineHost while setting Input frame by frame, so
 * elapsed seconds are frame counts divided by 30. Click and Drag put a press and its release on
 * separate frames so components see each change. Most tests end by asserting that EngineHost
 * recorded no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Game.Tests
{
	/// <summary>The shared parts behind the Steam check: audio, pooling, fading, UI elements and lists, triggers, inventory data, animated helpers.</summary>
	public class SharedPartsTests
	{
		/// <summary>
		/// One frame at 30 frames per second; every wait below counts frames of this step, so 15
		/// frames are 0.5 s and 30 frames are 1 s.
		/// </summary>
		const float Dt = 1f / 30f;

		/// <summary>
		/// Builds a mono, non-streamed clip at 1000 samples per second, so the sample count equals
		/// the length in milliseconds: Clip("MenuA", 6f) has 6000 samples and lasts 6 s.
		/// </summary>
		static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

		/// <summary>AudioManager's point-source prefab: an AudioSourceExtended on a PointSound pool.</summary>
		static PoolInterface PointSourcePrefab()
		{
			var go = new GameObject("PointSource");
			// playOnAwake is cleared so a pooled instance sounds only when Play starts it, not
			// whenever the pool activates it.
			go.AddComponent<AudioSource>().playOnAwake = false;
			go.AddComponent<AudioSourceExtended>();
			go.AddComponent<PoolInterface>().poolType = PoolInterface.PoolType.PointSound;
			return EngineHost.MakePrefab(go).GetComponent<PoolInterface>();
		}

		/// <summary>
		/// Finds the music sources by object name, such as "Music_0" and "Music_1"; GameObject.Find
		/// returns null when no active object has that name, and GetComponent then throws.
		/// </summary>
		static AudioSource Source(string name) { return GameObject.Find(name).GetComponent<AudioSource>(); }

		/// <summary>An object of the GUI layer under the UI root, in front of the GUI camera.</summary>
		static GameObject Gui(string name, Transform parent = null)
		{
			var go = new GameObject(name);
			go.layer = LayerMask.NameToLayer("GUI");
			go.transform.parent = parent ?? GUIManager.guiRoot.transform;
			// Only a top-level object is pushed 10 units along z; a child stays at its parent's
			// origin, so a whole subtree shares one depth.
			go.transform.localPosition = parent == null ? new Vector3(0f, 0f, 10f) : Vector3.zero;
			return go;
		}

		/// <summary>
		/// Sets the left mouse button and advances one frame, so a press and the release after it
		/// land on separate frames.
		/// </summary>
		static void Click(bool down) { Input.SetMouseButton(0, down); EngineHost.Frame(Dt); }

		[Fact]
		public void MusicCrossfadesSoundsComeFromThePoolAndPauseAndVolumesApply()
		{
			Boot.BehindCheck();
			// Positional sound effects come from this pool prefab, which is why the finished sound
			// is later found among its despawned instances.
			AudioManager.Instance.pointSourcePrefab = PointSourcePrefab();
			// Makes the clip loadable under this resource path for the Play calls below that name
			// SFX_FoundObject.
			EngineHost.RegisterResource("Audio/SFX/SFX_FoundObject", Clip("SFX_FoundObject", 0.5f));
			AudioClip a = Clip("MenuA", 6f), b = Clip("MenuB", 6f);
			MusicManager music = MusicManager.Instance;
			music.specifiedClipsArray = new[] { new MusicManager.SpecifiedClips { name = "Menu", audioClips = new[] { a, b } } };
			// Ducking on pause is enabled on every music source before anything plays.
			foreach(MusicASE source in Object.FindObjectsOfType<MusicASE>())
				source.fadeOnGamePause = true;
			// Volumes multiply: music plays at master × music = 0.5 × 0.8 = 0.4, effects at master
			// × sfx = 0.5 × 0.5 = 0.25.
			AudioManager.MasterVolume = 0.5f;
			AudioManager.MusicVolume = 0.8f;
			AudioManager.SfxVolume = 0.5f;

			music.Play("Menu", true, 0f);
			EngineHost.Frame(Dt);
			// In this setup the first track starts on Music_1, and Music_0 stays idle for the
			// track after it.
			AudioSource first = Source("Music_1"), second = Source("Music_0");
			Assert.True(first.isPlaying && !second.isPlaying);
			Assert.Equal(0.4f, first.volume, 3);

			// Before the end the next track of the group starts on the other source; a different one fades in over the fading first.
			EngineHost.RunUntil(() => second.isPlaying, 300);
			// The 6 s first clip is already past 5.7 s, so the next track begins within its last
			// 0.3 s, before the first has ended.
			Assert.True(first.isPlaying && first.time > 5.7f);
			AudioClip firstClip = first.clip;
			EngineHost.Frame(Dt);
			// The crossfade volumes are asserted only when the second source plays a different
			// clip from the first; with the same clip nothing is checked here.
			if(second.clip != firstClip)
				Assert.True(first.volume < 0.4f && second.volume < first.volume);
			// 50 more frames, about 1.7 s, take the first clip past its 6 s end, leaving only the
			// second source playing a clip of the Menu group.
			EngineHost.RunFrames(50);
			Assert.False(first.isPlaying);
			Assert.Contains(second.clip, new[] { a, b });

			AudioSourceExtended sound = AudioSourceExtended.Play(new Vector3(1f, 2f, 0f), "SFX_FoundObject");
			AudioSource point = sound.GetComponent<AudioSource>();
			Assert.True(point.isPlaying);
			Assert.Equal(new Vector3(1f, 2f, 0f), sound.transform.position);
			// 0.25 is the effects volume worked out above, since no base volume is given.
			Assert.Equal(0.25f, point.volume, 3);

			// The pause pauses the sound and ducks the music that fades on pause.
			float musicVolume = second.volume;
			GamePause.SetActive(true);
			EngineHost.RunFrames(2);
			Assert.False(point.isPlaying);
			Assert.True(second.isPlaying);
			// Ducking keeps the source playing at 15% of its level before the pause: a source at
			// 0.4 would drop to 0.06.
			Assert.Equal(musicVolume * 0.15f, second.volume, 3);
			GamePause.SetActive(false);
			// Two frames after the pause ends, the paused effect plays again.
			EngineHost.RunFrames(2);
			Assert.True(point.isPlaying);

			// The 0.5 s clip is 15 frames long; with the 2 frames after the pause, 20 more frames
			// run past its end, and the instance is then back in the pool, inactive.
			EngineHost.RunFrames(20);
			Assert.False(sound.gameObject.activeSelf);
			Assert.Contains(sound.transform, PoolInterface.GetDespawned(AudioManager.Instance.pointSourcePrefab));

			// A base volume given to Play holds; a sound slowed to a longer length plays to its end.
			AudioSourceExtended quiet = AudioSourceExtended.Play(Vector3.zero, Clip("Knock", 0.5f), 0.5f, 1f, false, true, true, false);
			// The base volume multiplies in as well: 0.5 × master 0.5 × sfx 0.5 = 0.125.
			Assert.Equal(0.125f, quiet.GetComponent<AudioSource>().volume, 3);
			AudioSourceExtended slow = AudioSourceExtended.Play(Vector3.zero, "SFX_FoundObject", 1f, false, true, true, false, 1f);
			// 20 frames are about 0.67 s, beyond the clip's 0.5 s, yet the slowed sound is still
			// active and playing.
			EngineHost.RunFrames(20);
			Assert.True(slow.gameObject.activeSelf && slow.GetComponent<AudioSource>().isPlaying);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ANewTrackFadingInFadesTheOldOneOut()
		{
			Boot.BehindCheck();
			// Theme starts with no fade; one frame later Storm is started with a fade value of
			// 0.5.
			MusicManager.Instance.Play(new[] { Clip("Theme", 6f) }, true, 0f);
			EngineHost.Frame(Dt);
			MusicManager.Instance.Play(new[] { Clip("Storm", 6f) }, false, 0.5f);
			// After 30 frames, 1 s, exactly one of the two sources still plays and it holds Storm,
			// so the old track has been faded out and stopped.
			EngineHost.RunFrames(30);
			AudioSource playing = Assert.Single(new[] { Source("Music_0"), Source("Music_1") }, s => s.isPlaying);
			Assert.Equal("Storm", playing.clip.name);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void MusicThatPausesWithTheGameStaysPausedUntilThePauseEnds()
		{
			Boot.BehindCheck();
			// With zero delay the clip starts right away, so after 30 frames it is about 1 s in.
			MusicManager.Instance.PlayDelayed(new[] { Clip("Theme", 6f) }, true, 0f, 0f);
			EngineHost.RunFrames(30);
			AudioSource[] sources = { Source("Music_0"), Source("Music_1") };
			Assert.Single(sources, s => s.isPlaying);

			GamePause.SetActive(true);
			// Ten paused frames stop both sources rather than only lowering them.
			EngineHost.RunFrames(10);
			Assert.DoesNotContain(sources, s => s.isPlaying);
			GamePause.SetActive(false);
			EngineHost.RunFrames(2);
			AudioSource playing = Assert.Single(sources, s => s.isPlaying);
			// After 30 frames playing, 10 paused and 2 playing, a position near 32 × Dt ≈ 1.07 s
			// shows the paused frames did not advance the clip; the range allows for frame timing.
			Assert.InRange(playing.time, 1f, 1.2f);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>
		/// Each spawn despawns itself after 0.5 s (15 frames); the limit test turns limitInstances
		/// on with a cap of 2, and the child particle system shows whether a spawn restarts
		/// effects.
		/// </summary>
		static PoolInterface PooledPrefab(bool limit)
		{
			var go = new GameObject("Spark");
			PoolInterface pi = go.AddComponent<PoolInterface>();
			pi.poolSettings.limitInstances = limit;
			pi.poolSettings.limitAmount = 2;
			pi.poolSettings.limitFIFO = false;
			pi.poolSettings.spawnedLifespan = 0.5f;
			var particles = new GameObject("Particles");
			particles.transform.parent = go.transform;
			particles.AddComponent<ParticleSystem>();
			return EngineHost.MakePrefab(go).GetComponent<PoolInterface>();
		}

		[Fact]
		public void ThePoolSpawnsDespawnsAndReusesWithParticlesRestarted()
		{
			Boot.BehindCheck();
			PoolInterface prefab = PooledPrefab(false);

			// The first spawn puts the instance at the given position; the second uses the
			// overload that takes a bool.
			Transform one = PoolInterface.Spawn(prefab, new Vector3(1f, 0f, 0f), Quaternion.identity);
			Transform two = PoolInterface.Spawn(prefab, true);
			// GetSpawned lists the spawned instances in spawn order.
			Assert.Equal(new[] { one, two }, PoolInterface.GetSpawned(prefab));
			Assert.Equal(new Vector3(1f, 0f, 0f), one.position);
			ParticleSystem particles = one.GetComponentInChildren<ParticleSystem>();
			Assert.True(particles.isPlaying);

			// The lifespan despawns the second; a timed despawn of the first is reset by a newer one.
			PoolInterface.Despawn(one.GetComponent<PoolInterface>(), 0.2f);
			PoolInterface.Despawn(one.GetComponent<PoolInterface>(), 1f);
			// After 18 frames, 0.6 s, the second is past its 0.5 s lifespan and inactive, while
			// the first is still active although 0.2 s and 0.5 s have both passed: the 1 s despawn
			// set last is the one that counts.
			EngineHost.RunFrames(18);
			Assert.False(two.gameObject.activeSelf);
			Assert.True(one.gameObject.activeSelf);
			// 14 more frames make 32 in all, about 1.07 s, past the 1 s despawn; the child
			// particles stop along with the first.
			EngineHost.RunFrames(14);
			Assert.False(one.gameObject.activeSelf);
			Assert.False(particles.isPlaying);
			Assert.Equal(2, PoolInterface.GetDespawned(prefab).Count);

			// With both instances despawned, a spawn reuses one of them instead of creating a
			// third, and its particles play again.
			Transform again = PoolInterface.Spawn(prefab, false);
			Assert.Contains(again, new[] { one, two });
			Assert.True(again.gameObject.activeSelf && again.GetComponentInChildren<ParticleSystem>().isPlaying);
			// DespawnAll empties the spawned list in one call.
			PoolInterface.DespawnAll(prefab);
			Assert.Empty(PoolInterface.GetSpawned(prefab));

			// A scene object outside the pool is deactivated by each despawn, also after a fake spawn.
			PoolInterface door = new GameObject("Door").AddComponent<PoolInterface>();
			PoolInterface.Despawn(door);
			PoolInterface.FakeSpawn(door, Vector3.zero, Quaternion.identity);
			PoolInterface.Despawn(door);
			Assert.False(door.gameObject.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AReusedPooledObjectPlaysARandomClipOfItsOwnOnEachSpawn()
		{
			Boot.BehindCheck();
			PoolInterface prefab = PooledPrefab(false);
			// The sound child and the PlayASEOnSpawned link are added to the prefab object, and
			// the prefab is registered again, so spawned instances carry them.
			var crackle = new GameObject("Crackle");
			crackle.transform.parent = prefab.transform;
			crackle.AddComponent<AudioSource>().playOnAwake = false;
			RandomClipASE random = crackle.AddComponent<RandomClipASE>();
			AudioClip one = Clip("Crackle1", 0.2f), two = Clip("Crackle2", 0.2f);
			random.audioClips = new[] { one, two };
			// OnPlay mode picks one of the two clips when the source plays, so every spawn may
			// play either.
			random.randomMode = RandomClipASE.RandomMode.OnPlay;
			prefab.gameObject.AddComponent<PlayASEOnSpawned>().audioSources = new AudioSourceExtended[] { random };
			EngineHost.MakePrefab(prefab.gameObject);

			// The first spawn, of an instance that has not started yet, plays as well.
			Transform first = null;
			// Three rounds of spawn, play, finish and despawn; each spawn returns the same
			// instance, because the previous round despawned it.
			for(int spawn = 0; spawn < 3; spawn++)
			{
				Transform spark = PoolInterface.Spawn(prefab, false);
				first = first ?? spark;
				Assert.Same(first, spark);
				EngineHost.Frame(Dt);
				RandomClipASE sound = spark.GetComponentInChildren<RandomClipASE>();
				Assert.True(sound.isPlaying);
				Assert.Contains(sound.audioClip, new[] { one, two });
				// The 0.2 s clips last 6 frames, so 10 more frames see the sound ended.
				EngineHost.RunFrames(10);
				Assert.False(sound.isPlaying);
				PoolInterface.Despawn(spark.GetComponent<PoolInterface>());
			}
			// After the loop that one instance is all there is, resting in the despawned list.
			Assert.Single(PoolInterface.GetDespawned(prefab));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ALimitedPoolRefusesBeyondItsLimitAndAForcedSpawnLiftsItOnlyForItself()
		{
			Boot.BehindCheck();
			PoolInterface prefab = PooledPrefab(true);

			// With limitInstances on and limitAmount 2, two spawns are available before any exist.
			Assert.Equal(2, PoolInterface.AvailableToSpawnCount(prefab));
			PoolInterface.Spawn(prefab, false);
			PoolInterface.Spawn(prefab, false);
			Assert.Equal(0, PoolInterface.AvailableToSpawnCount(prefab));
			// A third plain spawn returns null instead of an instance.
			Assert.Null(PoolInterface.Spawn(prefab, false));

			// The third argument forces the spawn past the limit, giving three spawned.
			Transform forced = PoolInterface.Spawn(prefab, false, true);
			Assert.NotNull(forced);
			Assert.Equal(3, PoolInterface.GetSpawned(prefab).Count);
			PoolInterface.Despawn(forced.GetComponent<PoolInterface>());

			// The despawned one is reused, and then the limit holds again.
			Assert.Same(forced, PoolInterface.Spawn(prefab, false));
			// A spawn that would need a new instance is refused again, leaving three spawned: the
			// two from the start and the reused one.
			Assert.Null(PoolInterface.Spawn(prefab, false));
			Assert.Equal(3, PoolInterface.GetSpawned(prefab).Count);
		}

		[Fact]
		public void FadingAnObjectFadesEverythingUnderItAndNestedFadersMultiply()
		{
			Boot.BehindCheck();
			var root = new GameObject("Window");
			UIWidget widget = new GameObject("Label").AddComponent<UILabel>();
			widget.transform.parent = root.transform;
			var panelObject = new GameObject("Panel");
			panelObject.transform.parent = root.transform;
			UIPanel panel = panelObject.AddComponent<UIPanel>();
			tk2dSprite sprite = new GameObject("Sprite").AddComponent<tk2dSprite>();
			sprite.transform.parent = root.transform;
			sprite.color = new Color(1f, 0f, 0f, 0.6f);
			tk2dTextMesh text = new GameObject("Text").AddComponent<tk2dTextMesh>();
			text.transform.parent = root.transform;
			ParticleSystem particles = new GameObject("Sparks").AddComponent<ParticleSystem>();
			particles.transform.parent = root.transform;
			particles.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1f, 1f, 1f, 1f));
			var inner = new GameObject("Inner");
			inner.transform.parent = root.transform;
			UISprite innerSprite = inner.AddComponent<UISprite>();

			// The inner object gets its own factor of 0.5 before the root fades, so its sprite
			// ends at 0.5 times the root's alpha.
			inner.SetAlpha(0.5f);
			root.TweenAlpha(0.2f, 1f);
			// After 15 frames (0.5 s) the root sits between 0.45 and 0.75, and after 35 frames
			// (about 1.17 s) at 0.2, so the fade from 1 to 0.2 takes longer than 0.5 s and at most
			// about 1.17 s.
			EngineHost.RunFrames(15);
			float half = root.GetAlpha();
			Assert.InRange(half, 0.45f, 0.75f);
			Assert.Equal(half, widget.alpha, 3);
			EngineHost.RunFrames(20);

			// Every kind of child follows the root: widgets and panels take 0.2 directly, the tk2d
			// sprite multiplies its own 0.6 to reach 0.12 with red untouched, text and particle
			// tint take 0.2, and the inner sprite gets 0.5 × 0.2 = 0.1 while the inner object
			// still reports its own 0.5.
			Assert.Equal(0.2f, root.GetAlpha(), 3);
			Assert.Equal(0.2f, widget.alpha, 3);
			Assert.Equal(0.2f, panel.alpha, 3);
			Assert.Equal(0.12f, sprite.color.a, 3);
			Assert.Equal(1f, sprite.color.r);
			Assert.Equal(0.2f, text.color.a, 3);
			Assert.Equal(0.2f, particles.GetComponent<Renderer>().material.GetColor("_TintColor").a, 3);
			Assert.Equal(0.1f, innerSprite.alpha, 3);
			Assert.Equal(0.5f, inner.GetAlpha(), 3);

			// Setting the root back to 1 restores each child's own value, 0.6 on the sprite and
			// 0.5 on the inner sprite, so each child's alpha is kept as a base to multiply, not
			// overwritten.
			root.SetAlpha(1f);
			Assert.Equal(0.6f, sprite.color.a, 3);
			Assert.Equal(0.5f, innerSprite.alpha, 3);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AButtonOpensWithAFadeAndTakesClicksHoversAndKeysOnlyWhileActive()
		{
			Boot.BehindCheck();
			GameObject go = Gui("OkButton");
			// The collider lets mouse clicks hit the button; the Look sprite under it shows the
			// open and close fade through its alpha.
			go.AddComponent<BoxCollider>();
			UISprite look = Gui("Look", go.transform).AddComponent<UISprite>();
			UI_Button button = go.AddComponent<UI_Button>();
			// Both fades take 0.5 s, 15 frames, and Return counts as a click through triggerKeys.
			button.smoothAppear = button.smoothDisappear = true;
			button.openLifespan = button.closeLifespan = 0.5f;
			button.triggerKeys = new UI_Button.KeyInfo(new[] { KeyCode.Return });
			var events = new List<string>();
			button.onClickCallback = () => events.Add("click");
			button.onHoverCallback = over => events.Add("hover " + over);
			// Init runs while the object is active; it is then deactivated so Open starts from an
			// inactive button.
			button.Init();
			go.SetActive(false);

			button.onOpenFinished = () => events.Add("opened");
			button.Open();
			// A press at the screen centre while the button is still fading in: two frames in, the
			// look is partly visible and the click adds no event, since the expected list starts
			// with "opened".
			Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
			Click(true);
			Click(false);
			Assert.InRange(look.alpha, 0.01f, 0.99f);
			// 20 frames, about 0.67 s, finish the 0.5 s fade and fire onOpenFinished.
			EngineHost.RunFrames(20);
			Assert.Equal(1f, look.alpha);
			// Once open, a click at the centre registers; moving the mouse to the corner ends the
			// hover, and a Return press clicks again.
			Click(true);
			Click(false);
			Input.SetMousePosition(Vector3.zero);
			EngineHost.Frame(Dt);
			Input.SetKey(KeyCode.Return, true);
			EngineHost.Frame(Dt);
			Input.SetKey(KeyCode.Return, false);
			EngineHost.Frame(Dt);
			// Hover-enter events are left out of the ordered check because only their presence is
			// asserted, not their count or place.
			Assert.Equal(new[] { "opened", "click", "hover False", "click" }, events.Where(e => e != "hover True"));
			Assert.Contains("hover True", events);

			events.Clear();
			// While inactive, the same click and key press produce no callback.
			button.SetActive(false);
			Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
			Click(true);
			Click(false);
			Input.SetKey(KeyCode.Return, true);
			EngineHost.Frame(Dt);
			Input.SetKey(KeyCode.Return, false);
			EngineHost.Frame(Dt);
			Assert.Empty(events);

			button.SetActive(true);
			// Two dependents fading out over 0.2 and 0.4 s close first; the button starts closing after both.
			Input.SetMousePosition(Vector3.zero);
			// Each tip is added with AddInherit as a dependent that closes before the button;
			// their close fades last 0.2 s and 0.4 s.
			for(int i = 1; i <= 2; i++)
			{
				UI_Button tip = Gui("Tip" + i).AddComponent<UI_Button>();
				tip.smoothDisappear = true;
				tip.closeLifespan = 0.2f * i;
				tip.Init();
				tip.Open();
				button.AddInherit(tip);
			}
			button.onCloseFinished = () => events.Add("closed");
			// The button waits for the slower tip (0.4 s) and then fades for 0.5 s, about 0.9 s or
			// 27 frames in all: still fully visible after 9 frames (0.3 s), closed after 29.
			button.Close();
			EngineHost.RunFrames(9);
			Assert.Equal(1f, look.alpha);
			EngineHost.RunFrames(20);
			Assert.False(button.isOpened);
			Assert.Equal(0f, look.alpha);
			Assert.Equal(new[] { "closed" }, events);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>A profiles list in a vertical scroll view (cells of 100 units), its caption prefab a dragged entry with a label.</summary>
		static UI_ProfilesList ProfilesList(out UIScrollView scrollView)
		{
			GameObject listObject = Gui("ProfilesList");
			listObject.SetActive(false);
			// The 0.01 scale turns each 100-unit cell into one world unit, as Drag assumes.
			listObject.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			GameObject view = Gui("View", listObject.transform);
			// The clip area spans 400 by 300 units around the panel centre, room for three
			// 100-unit rows.
			view.AddComponent<UIPanel>().clipRect = new Rect { x = -200f, y = -150f, width = 400f, height = 300f };
			scrollView = view.AddComponent<UIScrollView>();
			scrollView.movement = UIScrollView.Movement.Vertical;
			UIGrid grid = Gui("Grid", view.transform).AddComponent<UIGrid>();
			grid.cellHeight = 100f;
			grid.transform.localPosition = new Vector3(0f, 100f, 0f);

			var caption = new GameObject("Caption");
			caption.layer = LayerMask.NameToLayer("GUI");
			caption.AddComponent<BoxCollider>().size = new Vector3(300f, 90f, 1f);
			caption.AddComponent<UIDragScrollView>();
			Gui("Name", caption.transform).AddComponent<UILabel>();
			UI_ProfileCaption prefab = caption.AddComponent<UI_ProfileCaption>();
			// The label is wired on the prefab so each created caption shows its profile name
			// there.
			prefab.labelName = caption.GetComponentInChildren<UILabel>();
			EngineHost.MakePrefab(caption);

			UI_ProfilesList list = listObject.AddComponent<UI_ProfilesList>();
			list.grid = grid;
			list.scrollView = scrollView;
			list.profileCaptionPrefab = prefab;
			list.rows = 10;
			// All references are set while the object is inactive; activating it last lets its
			// components start with them in place.
			listObject.SetActive(true);
			return list;
		}

		/// <summary>A data folder whose saved statistics hold four profiles.</summary>
		static string ProfilesData()
		{
			string data = Boot.NewDataFolder();
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(data, "Stats"));
			// Four Player entries in the order Ann, Bob, Cid, Dee, which the list tests expect as
			// captions in that order.
			System.IO.File.WriteAllText(System.IO.Path.Combine(data, "Stats", "GlobalStats.xml"),
				"<?xml version=\"1.0\"?><GlobalStatistics><Players><Player Name=\"Ann\" /><Player Name=\"Bob\" /><Player Name=\"Cid\" /><Player Name=\"Dee\" /></Players></GlobalStatistics>");
			return data;
		}

		/// <summary>Drags from the screen centre by tenths of an entry (one entry is one world unit), lets go and lets the panel spring.</summary>
		static void Drag(int tenths)
		{
			Vector3 start = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
			Input.SetMousePosition(start);
			Click(true);
			// One tenth per frame, each Screen.height / 100 pixels, so Drag(13) ends 13% of the
			// screen height from the centre; the sign picks the direction.
			for(int i = 1; i <= System.Math.Abs(tenths); i++)
			{
				Input.SetMousePosition(start + new Vector3(0f, System.Math.Sign(tenths) * i * 0.1f * Screen.height / 10f, 0f));
				EngineHost.Frame(Dt);
			}
			Click(false);
			// 60 frames, 2 s, let the panel spring to rest before positions are checked.
			EngineHost.RunFrames(60);
		}

		[Fact]
		public void AListBuildsOneEntryPerProfileAndSnapsToTheNearestAfterADrag()
		{
			Boot.BehindCheck(ProfilesData());
			UIScrollView scrollView;
			UI_ProfilesList list = ProfilesList(out scrollView);
			list.Init();
			string selected = null;
			list.onProfileSelectedCallback = name => selected = name;

			// One caption per saved profile is created and opened, in file order.
			list.SetObjects();
			list.Open();
			EngineHost.Frame(Dt);
			Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dee" }, list.CurrentElements.Select(e => ((UI_ProfileCaption)e).data));
			Assert.True(list.CurrentElements.All(e => e.isOpened));
			Assert.Equal("Bob", list.CurrentElements[1].GetComponentInChildren<UILabel>().text);

			// Drag the list up by 1.3 entries, then let go: it springs to the nearest, the second, at the centre.
			Drag(13);
			// With no page threshold set, the 1.3-entry drag springs to the nearest whole entry,
			// leaving the view one 100-unit cell from its start.
			Assert.Equal(100f, scrollView.transform.localPosition.y, 3);

			// A click on the caption at the centre selects its profile.
			Input.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
			EngineHost.Frame(Dt);
			Click(true);
			Click(false);
			Assert.Equal("Bob", selected);
			// After selection the chosen caption is no longer active.
			Assert.False(list.CurrentElements[1].IsActive());

			// Filled again, it holds just the new captions, each wired to the selection.
			list.SetObjects();
			Assert.Equal(new[] { "Ann", "Bob", "Cid", "Dee" }, list.CurrentElements.Select(e => ((UI_ProfileCaption)e).data));
			Assert.All(list.CurrentElements, e => Assert.NotNull(((UI_ProfileCaption)e).onProfileSelectedCallback));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ALongDragFlipsOneEntryAlsoAfterTheListWasFilled()
		{
			Boot.BehindCheck(ProfilesData());
			UIScrollView scrollView;
			UI_ProfilesList list = ProfilesList(out scrollView);
			// With a 15-pixel threshold, a 0.3-entry drag of about 23 pixels pages a whole entry
			// instead of springing back to the nearest one.
			list.nextPageThreshold = 15f;
			list.Init();
			list.SetObjects();
			list.Open();
			EngineHost.Frame(Dt);

			// A drag of 0.3 entry (23 pixels, over the threshold) goes on to the next entry, and back.
			Drag(-3);
			Assert.Equal(100f, scrollView.transform.localPosition.y, 3);
			Drag(3);
			// Drag(3) pages back from 100 to 0.
			Assert.Equal(0f, scrollView.transform.localPosition.y, 3);

			// Paging steps over an inactive entry: back from the second stays there, forward goes to the third.
			list.CurrentElements[0].gameObject.SetActive(false);
			Drag(-3);
			Assert.Equal(100f, scrollView.transform.localPosition.y, 3);
			// From the second entry, paging back would reach the inactive first, so the view stays
			// at 100.
			Drag(3);
			Assert.Equal(100f, scrollView.transform.localPosition.y, 3);
			Drag(-3);
			// Paging forward reaches the third entry at 200.
			Assert.Equal(200f, scrollView.transform.localPosition.y, 3);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>A caption prefab of the GUI layer with a label child (and an image when asked), dragging its scroll view.</summary>
		static T Caption<T>(string name, bool image = false) where T : UI_Element
		{
			var go = new GameObject(name);
			go.layer = LayerMask.NameToLayer("GUI");
			go.AddComponent<BoxCollider>().size = new Vector3(300f, 90f, 1f);
			go.AddComponent<UIDragScrollView>();
			Gui("Label", go.transform).AddComponent<UILabel>();
			if(image)
				Gui("Image", go.transform).AddComponent<UISprite>();
			T caption = go.AddComponent<T>();
			EngineHost.MakePrefab(go);
			return caption;
		}

		[Fact]
		public void ASceneListPutsEachChapterBeforeItsScenesAndReportsTheChosenScene()
		{
			BehindCheckGameManager gameManager = Boot.BehindCheck();
			foreach(GameManager.Chapter chapter in gameManager.scenes.chapters)
				foreach(GameManager.PlayableScene scene in chapter.scenes)
					scene.image = new SpriteDrawData { atlasName = "", spriteName = "photo_" + scene.name };
			GameObject listObject = Gui("SceneList");
			listObject.SetActive(false);
			listObject.transform.localScale = new Vector3(0.01f, 0.01f, 1f);
			GameObject view = Gui("View", listObject.transform);
			view.AddComponent<UIPanel>().clipRect = new Rect { x = -200f, y = -150f, width = 400f, height = 300f };
			UIScrollView scrollView = view.AddComponent<UIScrollView>();
			scrollView.movement = UIScrollView.Movement.Vertical;
			// A vertical scroll bar is attached to the scroll view, placed under the list object
			// beside the view.
			scrollView.verticalScrollBar = Gui("Bar", listObject.transform).AddComponent<UIProgressBar>();
			UI_SceneList list = listObject.AddComponent<UI_SceneList>();
			list.grid = Gui("Grid", view.transform).AddComponent<UIGrid>();
			list.grid.cellHeight = 100f;
			list.scrollView = scrollView;
			list.rows = 10;
			list.chapterHeight = 60f;
			UI_ChapterCaption chapterPrefab = Caption<UI_ChapterCaption>("Chapter");
			chapterPrefab.label_caption = chapterPrefab.GetComponentInChildren<UILabel>();
			UI_SceneCaption scenePrefab = Caption<UI_SceneCaption>("Scene", true);
			scenePrefab.labelCaption = scenePrefab.GetComponentInChildren<UILabel>();
			scenePrefab.image = scenePrefab.GetComponentInChildren<UISprite>();
			list.chapterCaptionPrefab = chapterPrefab;
			list.sceneCaptionPrefab = scenePrefab;
			// As with the profiles list, every reference is set before the object is activated.
			listObject.SetActive(true);
			int chosen = -1;
			list.Init();
			list.onSceneSelectedCallback = id => chosen = id;

			list.Open();
			EngineHost.Frame(Dt);
			UI_Element[] entries = list.CurrentElements;
			GameManager.Chapter[] available = GameManager.AvailableChapters;
			// One entry per available chapter plus one per scene in it: two chapters of three
			// scenes each would give 8 entries.
			Assert.Equal(available.Length + available.Sum(c => c.scenes.Length), entries.Length);
			// Entry 0 is the first chapter's caption and entry 1 its first scene, so each chapter
			// comes before its scenes.
			Assert.Equal("Chapter1_name", ((UI_ChapterCaption)entries[0]).data);
			var first = (UI_SceneCaption)entries[1];
			Assert.Equal("photo_Chapter1_FindObjects", first.image.spriteName);
			Assert.True(first.isOpened);

			// An OnClick message on the first scene caption reports scene id 0.
			first.gameObject.SendMessage("OnClick");
			Assert.Equal(0, chosen);
			// Two frames after Close, the list holds no elements.
			list.Close();
			EngineHost.RunFrames(2);
			Assert.Empty(list.CurrentElements);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void APastDeskShowsTheItemsOverTheirIconsAndAClickedOneCloses()
		{
			Boot.BehindCheck();
			var holder = new GameObject("Collection");
			// The holder stays inactive until its collection is assigned, so its components wake
			// with the reference in place; the desk is built the same way.
			holder.SetActive(false);
			tk2dSpriteCollectionData collection = holder.AddComponent<tk2dSpriteCollectionData>();
			// The second bounds vector is what each item's collider size and height offset are
			// checked against below.
			collection.spriteDefinitions = new[]
			{
				new tk2dSpriteDefinition { name = "key", boundsData = new[] { Vector3.zero, new Vector3(2f, 1f, 0f) } },
				new tk2dSpriteDefinition { name = "map", boundsData = new[] { Vector3.zero, new Vector3(2f, 3f, 0f) } },
			};
			holder.AddComponent<CollectionHolder>().collection = collection;
			holder.SetActive(true);
			GameObject deskObject = Gui("Desk");
			deskObject.SetActive(false);
			deskObject.AddComponent<UIPanel>();
			UI_ChangePastDesk desk = deskObject.AddComponent<UI_ChangePastDesk>();
			desk.grid = Gui("Grid", deskObject.transform).AddComponent<UIGrid>();
			// Items sit 5 units apart in x, and each is raised by itemPositionShift plus half its
			// sprite height.
			desk.grid.cellWidth = 5f;
			desk.itemPositionShift = new Vector2(0f, 1f);
			var itemObject = new GameObject("Item");
			itemObject.AddComponent<BoxCollider>();
			UI_InventoryItem prefab = itemObject.AddComponent<UI_InventoryItem>();
			prefab.sprite = Gui("Icon", itemObject.transform).AddComponent<tk2dSprite>();
			prefab.shadow = Gui("Shadow", itemObject.transform).AddComponent<tk2dSprite>();
			desk.objectToFindCaptionPrefab = (UI_InventoryItem)EngineHost.MakePrefab(itemObject).GetComponent<UI_InventoryItem>();
			deskObject.SetActive(true);
			var clicked = new List<TalviTra.Item>();
			Messenger.AddListener<TalviTra.Item>(GameEvent.UI_OnClickInventoryItem.ToString(), clicked.Add);
			TalviTra.Item key = new TalviTra.Item("Key", 0, "key", "", Vector3.zero), map = new TalviTra.Item("Map", 1, "map", "key", Vector3.one);
			desk.Init();

			desk.SetObjects(new[] { key, map });
			desk.Open();
			EngineHost.Frame(Dt);
			var items = desk.CurrentElements.Cast<UI_InventoryItem>().ToArray();
			Assert.Equal(new[] { key, map }, items.Select(i => i.data));
			// Key: y = 1 + 1 / 2 = 1.5 at x 0; map: y = 1 + 3 / 2 = 2.5 at x 5, with its collider
			// matching the 2 by 3 sprite.
			Assert.Equal(new Vector3(0f, 1.5f, 0f), items[0].transform.localPosition);
			Assert.Equal(new Vector3(5f, 2.5f, 0f), items[1].transform.localPosition);
			Assert.Equal(new Vector3(2f, 3f, 0f), items[1].GetComponent<BoxCollider>().size);

			// A click raises UI_OnClickInventoryItem with that item through the Messenger; only
			// the onObjectClick call then closes the map, leaving the key open.
			items[1].gameObject.SendMessage("OnClick");
			Assert.Equal(new[] { map }, clicked);
			desk.onObjectClick(map);
			EngineHost.Frame(Dt);
			Assert.False(items[1].isOpened);
			Assert.True(items[0].isOpened);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AToggleSwitchesItsLookAHideableHidesAfterAClickAndAScreenCompletesOnce()
		{
			Boot.BehindCheck();
			GameObject toggleObject = Gui("Toggle");
			UI_ButtonToggle toggle = toggleObject.AddComponent<UI_ButtonToggle>();
			toggle.onActivated = Gui("On", toggleObject.transform);
			UISprite onLook = toggle.onActivated.AddComponent<UISprite>();
			// A tweenTime of 0.1 s is 3 frames, so 5 frames finish each switch of the On look.
			toggle.tweenTime = 0.1f;
			GameObject hideObject = Gui("Hint");
			UI_ButtonAnimatedHideable hideable = hideObject.AddComponent<UI_ButtonAnimatedHideable>();
			hideable.hideGameEvent = UI_ButtonAnimatedHideable.HideGameEvent.OnClick;
			GameObject screenObject = Gui("Screen");
			screenObject.AddComponent<BoxCollider>();
			UI_Screen screen = screenObject.AddComponent<UI_Screen>();
			foreach(UI_Element element in new UI_Element[] { toggle, hideable, screen })
			{
				element.Init();
				element.Open();
			}
			EngineHost.Frame(Dt);
			// Opened in the off state, the On look is invisible.
			Assert.Equal(0f, onLook.alpha);

			toggleObject.SendMessage("OnClick");
			EngineHost.RunFrames(5);
			Assert.True(toggle.IsActivated);
			Assert.Equal(1f, onLook.alpha);
			toggleObject.SendMessage("OnClick");
			EngineHost.RunFrames(5);
			Assert.False(toggle.IsActivated);
			Assert.Equal(0f, onLook.alpha);

			int clicks = 0;
			hideable.onClickCallback = () => clicks++;
			hideObject.SendMessage("OnClick");
			hideObject.SendMessage("OnClick");
			// The first click hides the element and runs the callback; the second, on the hidden
			// element, runs nothing.
			Assert.True(hideable.IsHidden);
			Assert.Equal(1, clicks);
			// Unhide restores click handling, so the next click counts again.
			hideable.Unhide();
			hideObject.SendMessage("OnClick");
			Assert.Equal(2, clicks);

			int completed = 0;
			screen.onComplete = () => completed++;
			screen.onComplete_ArgElement = element => completed += element == screen ? 10 : 100;
			screen.TurnComplete();
			screen.TurnComplete();
			// 11 is 1 from onComplete plus 10 from onComplete_ArgElement receiving the screen
			// itself; the second TurnComplete adds nothing, so completion fires once.
			Assert.Equal(11, completed);
			Assert.False(screen.IsActive());
			// A completed screen turns inactive and disables its collider.
			Assert.False(screenObject.GetComponent<BoxCollider>().enabled);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>
		/// Counts its activations; onActivate runs once per trigger action, ignoring the picker.
		/// </summary>
		class Door : TriggerScript
		{
			public int opened;
			protected override void onActivate(GameObject picker) { opened++; }
		}

		[Fact]
		public void ATriggerActsAfterThePlayerEntersAndAOnceOnlyOneRemovesItself()
		{
			Boot.BehindCheck();
			// Tagged Player so the triggers react to it; it starts 10 units from the zone at the
			// origin.
			var player = new GameObject("Player") { tag = "Player" };
			player.AddComponent<BoxCollider>();
			player.transform.position = new Vector3(10f, 0f, 0f);
			var zone = new GameObject("Zone");
			zone.AddComponent<BoxCollider>().isTrigger = true;
			Door door = zone.AddComponent<Door>();
			door.activationType = TriggerScript.TriggerActivationType.TriggerEnter;
			var exit = new GameObject("Exit");
			exit.transform.position = new Vector3(20f, 0f, 0f);
			exit.AddComponent<BoxCollider>().isTrigger = true;
			Door leave = exit.AddComponent<Door>();
			leave.activationType = TriggerScript.TriggerActivationType.TriggerExit;
			leave.triggerOnce = false;
			// One frame with the player away, so physics knows every collider before the player
			// moves in.
			EngineHost.Frame(Dt);

			player.transform.position = Vector3.zero;
			// After 6 frames (0.2 s) inside, nothing has happened; by 12 frames (0.4 s) the door
			// has acted once, so activation comes a while after entering, not on entry.
			EngineHost.RunFrames(6);
			Assert.Equal(0, door.opened);
			EngineHost.RunFrames(6);
			Assert.Equal(1, door.opened);
			// The zone keeps triggerOnce at its default, and three frames later its object is
			// destroyed; Unity's overloaded equality reports a destroyed object as null.
			EngineHost.RunFrames(3);
			Assert.True(zone == null);

			// Two visits in and out of the exit: each departure acts once, and with triggerOnce
			// off the collider stays enabled.
			for(int visit = 0; visit < 2; visit++)
			{
				player.transform.position = new Vector3(20f, 0f, 0f);
				EngineHost.RunFrames(2);
				player.transform.position = new Vector3(30f, 0f, 0f);
				EngineHost.RunFrames(20);
			}
			Assert.Equal(2, leave.opened);
			Assert.True(exit.GetComponent<Collider>().enabled);

			// A stay trigger acts while the player is inside.
			var hold = new GameObject("Hold");
			hold.transform.position = new Vector3(40f, 0f, 0f);
			hold.AddComponent<BoxCollider>().isTrigger = true;
			Door stay = hold.AddComponent<Door>();
			stay.activationType = TriggerScript.TriggerActivationType.StayInTrigger;
			player.transform.position = hold.transform.position;
			// 15 frames, 0.5 s, inside the hold zone give exactly one action.
			EngineHost.RunFrames(15);
			Assert.Equal(1, stay.opened);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheInventoryHoldsItemsByTheScenesGroup()
		{
			BehindCheckGameManager gameManager = Boot.BehindCheck();
			DataBase dataBase = gameManager.GetComponent<DataBase>();
			dataBase.inventoryData = gameManager.gameObject.AddComponent<TalviTra.InventoryData>();
			TalviTra.InventoryData inventory = DataBase.GetInventoryData();
			string group = TalviTra.Tools.GetGroupName();

			TalviTra.Item key = inventory.AddItem(group, "Key", "key", "", Vector3.zero);
			inventory.AddItem(group, "Map", "map", "map_shadow", Vector3.one);
			// The Other group keeps its own Key, separate from the one in the scenes' group.
			inventory.AddItem("Other", "Key", "key", "", Vector3.zero);
			// Adding a label that already exists in the group returns the existing item, even with
			// a different sprite.
			Assert.Same(key, inventory.AddItem(group, "Key", "other", "", Vector3.zero));

			Assert.Equal(new[] { "Key", "Map" }, inventory.GetItems(group).Select(i => i.label));
			Assert.Equal(group, key.groupName);
			Assert.True(inventory.Contains(group, "Map"));
			// Removing by label also clears the item's group.
			inventory.RemoveItem(group, "Key");
			Assert.False(inventory.Contains(group, "Key"));
			Assert.False(key.HasGroup());
			Assert.True(inventory.Contains("Other", "Key"));
			// Removal by index 0 empties Other; an emptied group yields an empty list, while a
			// group never added yields null.
			inventory.RemoveItem("Other", 0);
			Assert.Empty(inventory.GetItems("Other"));
			Assert.Null(inventory.GetItems("Missing"));
		}

		/// <summary>
		/// Both tangents equal the slope to − from, so the Hermite curve is a straight line:
		/// Line(1f, 2f) gives 1.5 at time 0.5.
		/// </summary>
		static AnimationCurve Line(float from, float to) { return new AnimationCurve(new Keyframe(0f, from, to - from, to - from), new Keyframe(1f, to, to - from, to - from)); }

		[Fact]
		public void AnimatedHelpersPassTheirValueWhileTheAnimationPlays()
		{
			Boot.BehindCheck();
			var go = new GameObject("Animated");
			// Kept inactive while components are added, so none starts before the animation,
			// sprite, bar, camera and material are in place.
			go.SetActive(false);
			var clip = new AnimationClip { name = "Show", legacy = true };
			// Each curve animates a helper's own field; the helper passes the value on to the
			// sprite, progress bar, colour curve or shader.
			clip.SetCurve("", typeof(AnimatedAlphaTk2d), "alpha", Line(0f, 1f));
			clip.SetCurve("", typeof(AnimatedSlider), "sliderValue", Line(0f, 0.5f));
			clip.SetCurve("", typeof(AnimateColorCorrectionCurves), "red", Line(1f, 2f));
			clip.SetCurve("", typeof(AnimateShader_CustomRefraction), "refractionIntensity", Line(0f, 0.8f));
			Animation animation = go.AddComponent<Animation>();
			animation.clip = clip;
			animation.playAutomatically = false;
			tk2dSprite sprite = go.AddComponent<tk2dSprite>();
			go.AddComponent<AnimatedAlphaTk2d>();
			UIProgressBar bar = go.AddComponent<UIProgressBar>();
			go.AddComponent<AnimatedSlider>();
			go.AddComponent<Camera>();
			ColorCorrectionCurves curves = go.AddComponent<ColorCorrectionCurves>();
			curves.redChannel = Line(0f, 1f);
			go.AddComponent<AnimateColorCorrectionCurves>();
			var material = new Material((Shader)null);
			go.GetComponent<MeshRenderer>().sharedMaterial = material;
			go.AddComponent<AnimateShader_CustomRefraction>();
			go.SetActive(true);

			animation.Play();
			// 15 frames are 0.5 s of the 1 s clip, so red is near 1.5 and must lie between 1.3 and
			// 1.7.
			EngineHost.RunFrames(15);
			AnimateColorCorrectionCurves red = go.GetComponent<AnimateColorCorrectionCurves>();
			Assert.InRange(red.red, 1.3f, 1.7f);
			Assert.Equal(go.GetComponent<AnimatedAlphaTk2d>().alpha, sprite.color.a);
			Assert.Equal(go.GetComponent<AnimatedSlider>().sliderValue, bar.value);
			// The red value lands on the second key of the red channel curve, and the refraction
			// value on the material's _RefractionIntensity.
			Assert.Equal(red.red, curves.redChannel[1].value);
			Assert.Equal(go.GetComponent<AnimateShader_CustomRefraction>().refractionIntensity, material.GetFloat("_RefractionIntensity"));

			// Once the clip has ended, the curves and the shader are left as the last playing frame set them.
			EngineHost.RunFrames(20);
			Assert.False(animation.isPlaying);
			// The clip ends at 1 s; the sprite and bar keep the final values 1 and 0.5.
			Assert.Equal(1f, sprite.color.a);
			Assert.Equal(0.5f, bar.value);
			// Red ends between 1.9 and 2, the value at the last frame sampled before the clip's
			// end.
			Assert.InRange(curves.redChannel[1].value, 1.9f, 2f);
			// With the clip stopped, a new red value is no longer copied into the curve.
			red.red = 1f;
			EngineHost.Frame(Dt);
			Assert.InRange(curves.redChannel[1].value, 1.9f, 2f);
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
