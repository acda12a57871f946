/*
 * Play-mode tests of the BattleSpace and SeaFight mini-games and of darts balloon and paper
 * placement, each building its scene from GameObjects in code. Load registers a builder under one
 * scene name, loads that level, and runs frames until the scene manager is ready and, when asked,
 * the game is in the Game state. Objects the game spawns by path are registered first as resources
 * through Prefab. Tests drive the mouse and keys through Input setters, advance time with
 * EngineHost frames, and read results from the manager, from the Messenger OnAccumItem events, or
 * from Outcome's recorder. Every test ends by asserting that EngineHost recorded no exceptions.
 */
using System;
using System.IO;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The arcade mini-games (BattleSpace, SeaFight) and the darts placement, each in a scene built in code.</summary>
	public class MiniGameArcadeTests
	{
		/// <summary>
		/// Every builder is registered and loaded under this one scene name.
		/// </summary>
		const string Scene = "Chapter1_MiniGame";
		static readonly Vector3 ScreenCentre = new Vector3(512f, 384f, 0f);

		// Fixtures ---------------------------------------------------------------------------------------------

		static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
		{
			// The position is set after parenting, so x, y and z are world coordinates.
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			go.transform.position = new Vector3(x, y, z);
			return go;
		}

		static GameObject Box(GameObject go, float w, float h, float d = 1f)
		{
			// Only the collider size is set; depth defaults to 1.
			go.AddComponent<BoxCollider>().size = new Vector3(w, h, d);
			return go;
		}

		static GameObject Sprite(GameObject go, int order = 0)
		{
			go.AddComponent<tk2dTiledSprite>().SortingOrder = order;
			return go;
		}

		static GameObject Prefab(string path, GameObject go)
		{
			// Registers the object under path so that game code loading that resource gets this
			// object, then returns it for further setup.
			EngineHost.RegisterResource(path, go);
			return go;
		}

		static AudioSourceExtended Sound(string name, Transform parent)
		{
			var go = Obj(name, parent);
			// playOnAwake is off so the sound does not start when created; the clip is 4410 mono
			// samples at 44100 Hz, which is 0.1 s.
			go.AddComponent<AudioSource>().playOnAwake = false;
			AudioSourceExtended sound = go.AddComponent<AudioSourceExtended>();
			sound.audioClip = AudioClip.Create(name, 4410, 1, 44100, false);
			return sound;
		}

		static GameObject[] Objs(string name, int count, Transform parent)
		{
			// Children are named name0, name1 and so on.
			var list = new GameObject[count];
			for(int i = 0; i < count; i++)
				list[i] = Obj(name + i, parent);
			return list;
		}

		/// <summary>What every mini-game scene holds besides its manager: the main camera, the input dispatcher, the quest messages (none: each is passed at once) and the helps, already seen by this player.</summary>
		static Transform CommonScene(params string[] helps)
		{
			var root = Obj("Scene").transform;
			var cam = Obj("Main Camera", root, 0f, 0f, -10f);
			// The MainCamera tag lets the game find this camera; it is orthographic with a
			// half-height of 20 units and sits at z -10.
			cam.tag = "MainCamera";
			Camera camera = cam.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 20f;
			Obj("Input", root).AddComponent<InputDispatcher>();
			Obj("Messages", root).AddComponent<MessagesDataBase>().questMessages = new MessageDataMap_Quest[0];
			var helpObject = Obj("Helps", root);
			HelpContainerNGUI container = helpObject.AddComponent<HelpContainerNGUI>();
			foreach(string help in helps)
			{
				var element = new HelpControllerNGUI.HelpElement(help, help) { uniqueID = "Help_" + help };
				container.elements.Add(element);
				// The player's stats entry is keyed by the same "Help_" + name ID the element
				// carries, and is set to show = false.
				ProfileManager.playerStats.GetHelp(element.uniqueID).show = false;
			}
			var helpRoot = Obj("UI Root", helpObject.transform);
			helpRoot.AddComponent<UIRoot>();
			helpRoot.AddComponent<UIPanel>();
			return root;
		}

		static void SetCommon(SceneManager_MiniGames sm, Transform root)
		{
			// Fills the UI fields shared by every mini-game manager: the exit prompt, yes/no
			// buttons, game-over object, exit button and both score texts.
			sm.exitObj = Sprite(Obj("ExitPrompt", root));
			sm.buttonYes = Obj("yes", root);
			sm.buttonNo = Obj("no", root);
			sm.gameOverObj = Obj("GameOver", root);
			sm.buttonExit = Obj("ExitButton", root);
			sm.scoreText = Obj("Score", root).AddComponent<tk2dTextMesh>();
			sm.scoreBestText = Obj("Best", root).AddComponent<tk2dTextMesh>();
		}

		static T Load<T>(Vector3 mouse, Func<T> build, bool play = true) where T : SceneManager_MiniGames
		{
			// Runs the boot check with player data before any scene is built.
			Boot.BehindCheck(Boot.PlayerData());
			// The mouse is placed before loading so the first frames already see it.
			Input.SetMousePosition(mouse);
			T sm = null;
			// The builder runs when the level loads and stores the manager it returns in sm.
			EngineHost.RegisterScene(Scene, () => sm = build());
			Application.LoadLevel(Scene);
			// Waits at most 300 frames; with play false, only readiness is awaited and the state
			// is not checked.
			Assert.True(EngineHost.RunUntil(() => SceneManager.IsReady() && (!play || sm.State == MiniGameState.Game), 300));
			return sm;
		}

		static void Click()
		{
			// Holds the button for one 1/30 s frame, then releases it for another.
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.Frame(1f / 30f);
		}

		/// <summary>Replaces the flow's outcome callbacks with a record of the outcome.</summary>
		static Func<string> Outcome(SceneManager_MiniGames sm)
		{
			string outcome = null;
			sm.onComplete = () => outcome = "Complete";
			sm.onEnd = () => outcome = "Fail";
			// Reading clears the stored value, so each call reports only what happened since the
			// previous read; null means no outcome yet.
			return () => { string o = outcome; outcome = null; return o; };
		}

		static void Press(KeyCode key, int frames = 1)
		{
			// Holds the key for the given number of frames, then releases it for one 1/30 s frame.
			Input.SetKey(key, true);
			EngineHost.RunFrames(frames);
			Input.SetKey(key, false);
			EngineHost.Frame(1f / 30f);
		}

		// BattleSpace ------------------------------------------------------------------------------------------

		static SceneManager_BattleSpace BuildBattleSpace()
		{
			// These four help IDs are marked as seen before the manager starts.
			Transform root = CommonScene("FirstController", "Fire", "Score", "Exit");
			// The ship comes first: its Start registers it, and the manager's first frame places it.
			var ship = Box(Obj("ship", root), 2f, 2f).AddComponent<BattleSpaceShip>();
			ship.shipLeft = Obj("ShipLeft", ship.transform);
			ship.shipForward = Obj("ShipForward", ship.transform);
			ship.shipRight = Obj("ShipRight", ship.transform);
			// Only the forward sprite starts active; turning swaps in the side ones.
			ship.shipLeft.SetActive(false);
			ship.shipRight.SetActive(false);
			ship.ejectionLeft = Obj("EjectionLeft", ship.transform);
			ship.ejectionForward = Obj("EjectionForward", ship.transform);
			ship.ejectionRight = Obj("EjectionRight", ship.transform);
			// One object serves as the first gun for every heading, and another as the second, so
			// shells leave from the same two points whatever the ship's sprite.
			ship.shellStartPosLeft1 = ship.shellStartPosForward1 = ship.shellStartPosRight1 = Obj("Gun1", ship.transform, -0.5f, 1.6f);
			ship.shellStartPosLeft2 = ship.shellStartPosForward2 = ship.shellStartPosRight2 = Obj("Gun2", ship.transform, 0.5f, 1.6f);

			var sm = Obj("SceneManager", root).AddComponent<SceneManager_BattleSpace>();
			SetCommon(sm, root);
			sm.barriers = Objs("Barrier", 4, root);
			foreach(GameObject barrier in sm.barriers)
				barrier.transform.position = new Vector3(60f, -100f, 0f);
			sm.space = Objs("Space", 2, root);
			sm.lifeObjs = Objs("Life", 3, root);
			sm.joystickObjs = Objs("Joystick", 2, root);
			sm.buttonFire = Obj("Fire", root);
			sm.buttonStart = Obj("Start", root);
			sm.topSpacePos = Obj("TopSpace", root, 0f, 40f).transform;
			sm.downSpacePos = Obj("DownSpace", root, 0f, -40f).transform;
			// The ship's horizontal range is x -5 to 5; the movement test expects it to stop at 5.
			sm.leftPos = Obj("Left", root, -5f).transform;
			sm.rightPos = Obj("Right", root, 5f).transform;
			sm.topPos = Obj("Top", root, 0f, 15f).transform;
			sm.downPos = Obj("Down", root, 0f, -17f).transform;
			sm.onStart = Sound("OnStart", root);
			sm.onDanger = Sound("OnDanger", root);
			sm.onGameOver = Sound("OnGameOver", root);

			Prefab("Shell", Box(Obj("Shell"), 0.2f, 0.6f)).AddComponent<BattleSpaceShell>();
			Prefab("EnemyShell", Box(Obj("EnemyShell"), 0.2f, 0.6f)).AddComponent<BattleSpaceEnemyShell>();
			var explosion = Prefab("Explosion", Obj("Explosion"));
			explosion.AddComponent<BattleSpaceExplosion>();
			// The explosion prefab gets three frame children and the fragments prefab gets four
			// pieces.
			Objs("Frame", 3, explosion.transform);
			var fragments = Prefab("Fragments", Obj("Fragments"));
			fragments.AddComponent<BattleSpaceFragment>();
			Objs("Piece", 4, fragments.transform);
			for(int type = 1; type <= 2; type++)
				Prefab(type + "Asteroids", Box(Obj(type + "Asteroids"), 20f, 40f)).AddComponent<BattleSpaceAsteroid>();
			// The enemy is 12 wide; each of its three side objects gets two sprite parts before
			// the whole ship is registered as the "Enemy" prefab.
			var enemy = Box(Obj("Enemy"), 12f, 2f).AddComponent<BattleSpaceEnemyShip>();
			enemy.shipLeft = Obj("EnemyLeft", enemy.transform);
			enemy.shipRight = Obj("EnemyRight", enemy.transform);
			enemy.shipForward = Obj("EnemyForward", enemy.transform);
			foreach(GameObject side in new[] { enemy.shipLeft, enemy.shipRight, enemy.shipForward })
			{
				foreach(GameObject part in Objs("Part", 2, side.transform))
					Sprite(part);
			}
			enemy.ejectionLeft = Obj("EjectionLeft", enemy.transform);
			enemy.ejectionRight = Obj("EjectionRight", enemy.transform);
			enemy.ejectionForward = Obj("EjectionForward", enemy.transform);
			enemy.shellStartPos = Obj("Gun", enemy.transform, 0f, -1.6f);
			Prefab("Enemy", enemy.gameObject);
			return sm;
		}

		[Fact]
		public void BattleSpaceShipMovesShootsAnAsteroidAndLosesALifeWhenHit()
		{
			SceneManager_BattleSpace sm = Load(ScreenCentre, BuildBattleSpace);
			BattleSpaceShip ship = SceneManager_BattleSpace.ship;

			// Twenty-four frames of the right arrow push the ship to the rightPos limit at x = 5.
			Press(KeyCode.RightArrow, 24);
			Assert.Equal(5f, ship.transform.position.x, 3);
			// A pointer 40 px left of centre moves the ship left in one frame, to between 4.5 and
			// 4.9, and shows the left-turn sprite.
			Input.SetMousePosition(ScreenCentre + Vector3.left * 40f);
			EngineHost.Frame(1f / 30f);
			Assert.InRange(ship.transform.position.x, 4.5f, 4.9f);
			Assert.True(ship.shipLeft.activeSelf);
			Assert.False(ship.shipForward.activeSelf);
			// With the pointer resting at the screen edge the keys still move the ship.
			Input.SetMousePosition(new Vector3(10f, 384f, 0f));
			EngineHost.Frame(1f / 30f);
			float x = ship.transform.position.x;
			Press(KeyCode.LeftArrow, 6);
			Assert.True(ship.transform.position.x < x - 1f);
			Input.SetMousePosition(ScreenCentre);
			EngineHost.Frame(1f / 30f);

			// A falling shell that finds a thin plate within its next step stops on it.
			GameObject plate = Box(Obj("Plate", null, -15f, 0f), 4f, 0.1f);
			GameObject shell = BattleSpaceEnemyShell.CreateShell(new Vector3(-15f, 0.5f, 0f));
			EngineHost.RunFrames(3);
			// Unity's overloaded == makes a destroyed object compare equal to null.
			Assert.True(shell == null);
			UnityEngine.Object.Destroy(plate);

			// A shell 4 units above the ship hits it within 6 frames: lives drop from 3 to 2, the
			// third life icon hides, one explosion appears, and the ship's collider is disabled.
			BattleSpaceEnemyShell.CreateShell(ship.transform.position + Vector3.up * 4f);
			EngineHost.RunFrames(6);
			Assert.Equal(2, sm.Life);
			Assert.False(sm.lifeObjs[2].activeSelf);
			Assert.True(sm.lifeObjs[1].activeSelf);
			Assert.Equal(1, GameObject.Find("Explosions").transform.childCount);
			Assert.False(ship.GetComponent<BoxCollider>().enabled);

			// While the ship blinks, an asteroid (tall enough to stay in the line of fire) falls through it; tapping fires faster.
			BattleSpaceAsteroid.CreateAsteroid();
			EngineHost.Frame(1f / 30f);
			GameObject asteroid = GameObject.Find("Asteroids").transform.GetChild(0).gameObject;
			// The asteroid is placed 22 units above the ship.
			asteroid.transform.position = ship.transform.position + Vector3.up * 22f;
			int type = asteroid.name == "1Asteroid" ? 1 : 2;
			// Space alternates on and off each frame to produce repeated taps, for at most 60
			// frames or until the asteroid is gone.
			for(int frame = 0; frame < 60 && asteroid != null; frame++)
			{
				Input.SetKey(KeyCode.Space, frame % 2 == 0);
				EngineHost.Frame(1f / 30f);
			}
			Input.SetKey(KeyCode.Space, false);
			EngineHost.Frame(1f / 30f);
			Assert.True(asteroid == null);
			// A shot asteroid scores 100 per type, and no life is lost while the collider is off.
			Assert.Equal(100 * type, sm.Score);
			Assert.Equal(2, sm.Life);
			Assert.NotNull(GameObject.Find("Fragments(Clone)"));

			// Escape pauses by setting timeScale to 0 and showing the exit prompt.
			Press(KeyCode.Escape);
			Assert.Equal(MiniGameState.Pause, sm.State);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(sm.exitObj.activeSelf);
			Assert.Empty(EngineHost.Exceptions);
		}

		/// <summary>Barrier speed in units per second, from one frame of a barrier that is not the current one.</summary>
		static float BarrierSpeed(SceneManager_BattleSpace sm)
		{
			// Reads the first barrier before and after one 0.1 s frame; the drop divided by 0.1
			// gives units per second.
			float y = sm.barriers[0].transform.position.y;
			EngineHost.Frame(0.1f);
			return (y - sm.barriers[0].transform.position.y) / 0.1f;
		}

		[Fact]
		public void BattleSpaceEvery3000PointsALifeAndALevelEvery4000AnEvent()
		{
			SceneManager_BattleSpace.level = 4;  // left from an earlier visit
			SceneManager_BattleSpace sm = Load(ScreenCentre, BuildBattleSpace);
			int gained = 0;
			// Sums every STARSHIPPOINTS amount sent through OnAccumItem.
			Messenger.AddListener<string, int>(GameEvent.OnAccumItem.ToString(), (key, value) => gained += key == "STARSHIPPOINTS" ? value : 0);
			// Loading resets the static level to 1, and the barrier speed is 3 at that level.
			Assert.Equal(1, SceneManager_BattleSpace.level);
			Assert.Equal(3f, BarrierSpeed(sm), 3);
			sm.Life = 2;

			// Below 3000 no life is added; crossing 3000 adds one, raises the level to 2, and the
			// speed to 4.
			sm.Score = 2900;
			Assert.Equal(2, sm.Life);
			sm.Score = 3100;
			Assert.Equal(3, sm.Life);
			Assert.Equal(2, SceneManager_BattleSpace.level);
			Assert.Equal(4f, BarrierSpeed(sm), 3);
			Assert.Equal(BattleSpaceEvent.None, sm.eventType);

			// Crossing 4000 starts an event without changing the level.
			sm.Score = 4100;
			Assert.NotEqual(BattleSpaceEvent.None, sm.eventType);
			Assert.Equal(2, SceneManager_BattleSpace.level);
			// Crossing 6000, 9000 and 12000 raises the level to 5 and the speed to 6, while lives
			// stay capped at 3.
			foreach(int score in new[] { 5900, 6100, 8900, 9100, 11900, 12100 })
				sm.Score = score;
			Assert.Equal(3, sm.Life);
			Assert.Equal(5, SceneManager_BattleSpace.level);
			Assert.Equal(6f, BarrierSpeed(sm), 3);
			// The reported points add up to the final score of 12100.
			Assert.Equal(12100, gained);
			Assert.Equal(12100, sm.GetScore());
			Assert.Empty(EngineHost.Exceptions);
		}

		static BattleSpaceEnemyShip NewEnemy()
		{
			// Creates an enemy, runs one frame, and returns the last child of EnemyShips.
			BattleSpaceEnemyShip.CreateEnemyShip();
			Transform ships = GameObject.Find("EnemyShips").transform;
			EngineHost.Frame(1f / 30f);
			return ships.GetChild(ships.childCount - 1).GetComponent<BattleSpaceEnemyShip>();
		}

		[Fact]
		public void BattleSpaceEnemyShipsScore300OnlyWhenShotDown()
		{
			SceneManager_BattleSpace sm = Load(ScreenCentre, BuildBattleSpace);
			Transform ship = SceneManager_BattleSpace.ship.transform;

			BattleSpaceEnemyShip ram = NewEnemy();
			// An enemy 1.5 units above the ship rams it in one frame: the enemy is destroyed and a
			// life is lost, but no score is added.
			ram.transform.position = ship.position + Vector3.up * 1.5f;
			EngineHost.Frame(1f / 30f);
			Assert.True(ram == null);
			Assert.Equal(2, sm.Life);
			Assert.Equal(0, sm.Score);

			// The enemy (wide enough to stay in the line of fire) comes down from above while the ship blinks.
			BattleSpaceEnemyShip enemy = NewEnemy();
			enemy.transform.position = new Vector3(enemy.transform.position.x, 10f, 0f);
			// Fire taps continue for at most 90 frames or until the enemy is gone; only the
			// shot-down enemy scores 300.
			for(int frame = 0; frame < 90 && enemy != null; frame++)
			{
				Input.SetKey(KeyCode.Space, frame % 2 == 0);
				EngineHost.Frame(1f / 30f);
			}
			Assert.True(enemy == null);
			Assert.Equal(300, sm.Score);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void BattleSpaceEndsCompleteAboveTheThresholdThatDropsPerReplayAndReplayResets()
		{
			SceneManager_BattleSpace sm = Load(ScreenCentre, BuildBattleSpace);
			Func<string> outcome = Outcome(sm);
			// Score and live objects are set up first, so the replay can be seen to clear them.
			sm.Score = 3100;
			BattleSpaceAsteroid.CreateAsteroid();
			BattleSpaceEnemyShip.CreateEnemyShip();
			EngineHost.Frame(1f / 30f);

			sm.Score = 5000;
			// Losing the last life ends the first play as Fail even with a score of 5000.
			sm.Life = 0;
			Assert.Equal("Fail", outcome());
			Assert.Equal(MiniGameState.EndGame, sm.State);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(sm.gameOverObj.activeSelf);
			// The game-over object is hidden again within 13 frames.
			EngineHost.RunFrames(13);
			Assert.False(sm.gameOverObj.activeSelf);

			// Replay counts one replay and restores score 0, 3 lives with their icons, no
			// asteroids or enemies, the ship at y -10, level 1 and speed 3.
			sm.Replay();
			EngineHost.Frame(1f / 30f);
			Assert.Equal(1, sm.ReplaysCount);
			Assert.Equal(MiniGameState.Game, sm.State);
			Assert.Equal(0, sm.Score);
			Assert.Equal(3, sm.Life);
			Assert.All(sm.lifeObjs, life => Assert.True(life.activeSelf));
			Assert.Null(GameObject.Find("Asteroids"));
			Assert.Null(GameObject.Find("EnemyShips"));
			Assert.Equal(-10f, SceneManager_BattleSpace.ship.transform.position.y, 3);
			Assert.Equal(1, SceneManager_BattleSpace.level);
			Assert.Equal(3f, BarrierSpeed(sm), 3);

			// After one replay, 4001 points are enough for Complete.
			sm.Score = 4001;
			sm.Life = 0;
			Assert.Equal("Complete", outcome());
			Assert.Empty(EngineHost.Exceptions);
		}

		// SeaFight ---------------------------------------------------------------------------------------------

		static readonly Vector3 OverSea = new Vector3(512f, 100f, 0f);

		/// <summary>Seven lines whose hit points lie on the ship lane under the sea, 4 apart; ships as wide as the view (shipWidth 26) or without a collider (0).</summary>
		static SceneManager_SeaFight BuildSeaFight(float shipWidth)
		{
			Transform root = CommonScene("FirstController", "EnemyShip", "Fire", "Score", "DontDestroy", "Exit");
			// The sea is nested under Layers and holds Left, Right and the seven hit points.
			Transform sea = Obj("sea", Obj("Layers", root).transform).transform;
			// A large, deep box collider on the background sits behind everything at z 10; the
			// exit box sits in front at z -2.
			Sprite(Box(Obj("Background", root, 0f, 0f, 10f), 200f, 200f, 22f));
			Box(Obj("Exit", root, 20f, 17f, -2f), 4f, 4f);
			var sm = Obj("SceneManager", root).AddComponent<SceneManager_SeaFight>();
			SetCommon(sm, root);
			sm.seaObj = sea.gameObject;
			sm.leftObj = Obj("Left", sea, -12f);
			sm.rightObj = Obj("Right", sea, 12f);
			sm.explosionObjs = Objs("Explosion", 7, root);
			sm.lines = new SeaFightLine[7];
			for(int i = 0; i < 7; i++)
				sm.lines[i] = new SeaFightLine { lineObjs = Objs("Line", 7, root), hitPoint = Obj("HitPoint", sea, (i - 3) * 4f) };
			sm.blackOut = Obj("BlackOut", root);
			sm.light = Obj("Light", root);
			sm.launchObj = Obj("Launch", root);
			sm.strip = Obj("Strip", root);

			// The torpedo prefab gets one lamp child and the hit prefab gets two marks.
			Objs("Lamp", 1, Prefab("Torpeda", Obj("Torpeda")).transform);
			Objs("Mark", 2, Prefab("Hit", Obj("Hit")).transform);
			for(int type = 1; type <= 4; type++)
			{
				GameObject ship = Sprite(Obj("Ship" + type), 1);
				// A width of 0 leaves ships without a collider, so every torpedo misses.
				if(shipWidth > 0f)
					Box(ship, shipWidth, 2f);
				Prefab("Ship" + type, ship);
			}
			return sm;
		}

		[Fact]
		public void SeaFightPeriscopePansFiresAtAShipAndPauses()
		{
			SceneManager_SeaFight sm = Load(OverSea, () => BuildSeaFight(26f));
			Transform sea = sm.seaObj.transform;

			// The first ship comes 1 s in (the sea holds Left, Right and the seven hit points before it).
			Assert.True(EngineHost.RunUntil(() => sea.childCount > 9, 60));
			// Clone names look like "Ship1(Clone)", so index 4 holds the type digit.
			string ship = sea.GetChild(sea.childCount - 1).name;
			sm.Score = 500;
			Press(KeyCode.Space);
			EngineHost.RunFrames(75);
			// After the hit, the score reads the value for the ship's type: 800, 700, 200 or 100
			// for types 1 to 4.
			int[] scores = { 0, 800, 700, 200, 100 };
			Assert.Equal(scores[ship[4] - '0'], sm.Score);

			// A pointer 100 px right of centre pans the sea to x -4 within 40 frames; 40 frames of
			// the left arrow bring it back to 0.
			Input.SetMousePosition(OverSea + Vector3.right * 100f);
			EngineHost.RunFrames(40);
			Assert.Equal(-4f, sea.position.x, 3);
			Press(KeyCode.LeftArrow, 40);
			Assert.Equal(0f, sea.position.x, 3);

			Press(KeyCode.Escape);
			EngineHost.RunFrames(10);
			Assert.Equal(MiniGameState.Pause, sm.State);
			Assert.Equal(1f, sm.exitObj.GetAlpha());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SeaFightSevenTorpedoesWithACooldownThenTheRoundEndsOnTheThreshold()
		{
			SceneManager_SeaFight sm = Load(OverSea, () => BuildSeaFight(0f));
			Func<string> outcome = Outcome(sm);
			int misses = 0;
			// Counts every TORPEDOESMISS amount, one per torpedo that lands.
			Messenger.AddListener<string, int>(GameEvent.OnAccumItem.ToString(), (key, value) => misses += key == "TORPEDOESMISS" ? value : 0);
			Transform sea = sm.seaObj.transform;
			var exitButton = new Vector3(896f, 710f, 0f);

			// Clicking the exit button pauses the game, and Return resumes it.
			Input.SetMousePosition(exitButton);
			Click();
			Assert.Equal(MiniGameState.Pause, sm.State);
			Press(KeyCode.Return);
			Assert.Equal(MiniGameState.Game, sm.State);
			Input.SetMousePosition(OverSea);

			// Each torpedo misses 2.8 s after it leaves (0.2 s frames); the cooldown is 3 s.
			Func<int, bool> landed = count => EngineHost.RunUntil(() => misses == count, 20, 0.2f);
			Press(KeyCode.Space);
			// Return right after Space is still inside the cooldown, so after the first miss the
			// count stays at 1.
			Press(KeyCode.Return);
			Assert.True(landed(1));
			EngineHost.RunFrames(2, 0.2f);
			Assert.Equal(1, misses);
			// A click fires the second torpedo; after that, Return fires each next one once the
			// cooldown has passed.
			Click();
			for(int count = 2; count < 7; count++)
			{
				Assert.True(landed(count));
				EngineHost.RunFrames(2, 0.2f);
				Press(KeyCode.Return);
			}
			// All seven torpedoes have landed, and 8 more frames still produce no outcome before
			// the round ends.
			Assert.True(landed(7));
			EngineHost.RunFrames(8, 0.2f);
			Assert.Null(outcome());

			// The round ends 2 s after the last torpedo, here in the middle of a pan.
			sm.Score = 990;
			Press(KeyCode.LeftArrow);
			EngineHost.RunFrames(5, 0.1f);
			Assert.Equal("Fail", outcome());
			Assert.Equal(MiniGameState.EndGame, sm.State);

			// Clicking exit after the round has ended still brings up the exit prompt.
			Input.SetMousePosition(exitButton);
			Click();
			EngineHost.RunFrames(10);
			Assert.Equal(1f, sm.exitObj.GetAlpha());

			Input.SetMousePosition(OverSea);
			// Replay re-centres the sea at x 0, and panning right for 40 frames reaches -4 again.
			sm.Replay();
			EngineHost.RunFrames(40);
			Assert.Equal(0f, sea.position.x);
			Press(KeyCode.RightArrow, 40);
			Assert.Equal(-4f, sea.position.x, 3);
			// With 1000 points, seven more misses end the replayed round as Complete.
			sm.Score = 1000;
			for(int count = 8; count <= 14; count++)
			{
				Press(KeyCode.Space);
				Assert.True(landed(count));
				EngineHost.RunFrames(2, 0.2f);
			}
			EngineHost.RunFrames(10, 0.2f);
			Assert.Equal(14, misses);
			Assert.Equal("Complete", outcome());
			Assert.Empty(EngineHost.Exceptions);
		}

		// Darts ------------------------------------------------------------------------------------------------

		[Fact]
		public void DartsBalloonAndPaperArePlacedOnTheirCellsUnderTheContainers()
		{
			// play is false, so Load waits only for the scene to be ready.
			SceneManager_BallonDarts sm = Load(ScreenCentre, () =>
			{
				Transform root = CommonScene();
				Transform cells = Obj("Cells", Obj("Layers", root).transform).transform;
				// A 3 × 3 grid of cells named CellXY, placed at (3x, 3y).
				for(int x = 0; x < 3; x++)
					for(int y = 0; y < 3; y++)
						Obj("Cell" + x + y, cells, x * 3f, y * 3f);
				var darts = Obj("SceneManager", root).AddComponent<SceneManager_BallonDarts>();
				darts.ballonObj = Obj("Balloons", root);
				darts.paperObj = Obj("Papers", root);
				// Each balloon colour prefab and the rabbit paper prefab gets one art child, which
				// the spawned object must carry.
				foreach(DartsBalloonColor color in new[] { DartsBalloonColor.Blue, DartsBalloonColor.Lilac })
					Obj(color + "Art", Prefab("Balloon" + color, Obj("Balloon" + color)).transform);
				Obj("RabbitArt", Prefab("PaperRabbit", Obj("PaperRabbit")).transform);
				return darts;
			}, false);

			// The balloon spawns on cell (2, 1) at (6, 3, 0) under Balloons, and the paper on cell
			// (1, 2) at (3, 6, 0) under Papers.
			var balloon = new DartsBalloon(2, 1, DartsBalloonColor.Lilac);
			var paper = new DartsPaper(1, 2, DartsPaperType.Rabbit);

			Assert.Equal("BallonLilac", balloon.obj.name);
			Assert.Equal("LilacArt", balloon.obj.transform.GetChild(0).name);
			Assert.Same(sm.ballonObj.transform, balloon.obj.transform.parent);
			Assert.Equal(new Vector3(6f, 3f, 0f), balloon.obj.transform.position);
			Assert.Equal("PaperRabbit", paper.obj.name);
			Assert.Equal("RabbitArt", paper.obj.transform.GetChild(0).name);
			Assert.Same(sm.paperObj.transform, paper.obj.transform.parent);
			Assert.Equal(new Vector3(3f, 6f, 0f), paper.obj.transform.position);
			// CheckPaper is true for the paper's own cell (1, 2) and false for the swapped (2, 1).
			Assert.True(paper.CheckPaper(1, 2));
			Assert.False(paper.CheckPaper(2, 1));
			Assert.Empty(EngineHost.Exceptions);
		}
	}
}
