/*
 * Drives a hidden-object game end to end in tests. A builder assembles a camera, a two-layer
 * parallax with five findable objects, managers and a HUD, and registers GUI prefabs and resources
 * with the engine host. Simulated mouse and keyboard input then steps frames while the tests
 * assert on game state, captions, alpha and audio. HiddenObjectScene and MindScreen hold the
 * construction and input helpers, and HiddenObjectTests reaches them through Load or
 * MindScreen.Open before giving any input. Every input helper writes the shared Input state and
 * advances time at 1/30 s per frame, so a press or a move takes effect only on a later stepped
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The objects of a hidden-object scene, built in code: the scene data are fixtures.</summary>
	public class HiddenObjectScene
	{
		/// <summary>
		/// Load registers the builder and loads the level under this name, and the quest text keys
		/// the tests expect carry it as a prefix, as in Chapter1_FindObjects_Start.
		/// </summary>
		public const string Name = "Chapter1_FindObjects";
		public SceneManager_FindObjects manager;
		public HUD_FindObjects hud;
		public Camera mainCamera;
		/// <summary>
		/// Object appends in build order: 0 Cup, 1 Key, 2 Hat, 3 LetterA, 4 LetterB; the tests
		/// index the list by these positions.
		/// </summary>
		public readonly List<ObjectToFind> objects = new List<ObjectToFind>();
		public GameObject dependent, onFoundTarget;
		/// <summary>
		/// Kept static so a test can find the very clip object RegisterFixtures created among the
		/// playing audio sources.
		/// </summary>
		public static AudioClip wrongPlaceClip;

		/// <summary>
		/// Creates a named GameObject, adds a FadableObject and then the element of type T, and
		/// returns the element. A null parent leaves it at the root, which is how prefabs are built
		/// here.
		/// </summary>
		public static T Element<T>(string name, Transform parent) where T : UI_Element
		{
			var go = new GameObject(name);
			if(parent != null)
				go.transform.parent = parent;
			go.AddComponent<FadableObject>();
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Unlike Element, the parent is assigned without a null check.
		/// </summary>
		public static GameObject Child(string name, Transform parent)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			return go;
		}

		/// <summary>A legacy clip that lasts the given time.</summary>
		public static AnimationClip Clip(string name, float length)
		{
			// Legacy, so that an Animation component can play it.
			var clip = new AnimationClip { name = name, legacy = true };
			// A flat curve that holds localScale.z at 1 from 0 to length gives the clip that
			// length without changing the scale; Strike lasts 0.2 s, Focus 1 s, Solved 0.3 s.
			clip.SetCurve("", typeof(Transform), "localScale.z", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(length, 1f)));
			return clip;
		}

		/// <summary>Fixtures the first scene and the GUI resources would hold: messages, sound sources, the focus camera.</summary>
		public static void RegisterFixtures()
		{
			var message = Element<Message_Quest>("Message_Quest", null);
			message.textLabel = Child("Text", message.transform).AddComponent<UILabel>();
			// An empty array rather than none.
			message.icoTypeMapping = new Message_Quest.IcoTypeMapping[0];
			message.nextButton = Child("Next", message.transform);
			message.replayButton = Child("Replay", message.transform);
			message.skipButton = Child("Skip", message.transform);
			// RegisterGui runs only after every field of the message is set, because it stores the
			// GameObject as the resource.
			RegisterGui(message, "GUI/Windows/Default/Message_Quest");
			RegisterGui(Element<Menu_Pause>("Menu_Pause", null), "GUI/Menus/Default/Menu_Pause");

			// The point-source prefab carries AudioSourceExtended and a PoolInterface on one
			// object, and the audio manager is handed the PoolInterface.
			var source = new GameObject("PointSource");
			source.AddComponent<AudioSourceExtended>();
			AudioManager.Instance.pointSourcePrefab = source.AddComponent<PoolInterface>();
			EngineHost.MakePrefab(source);
			// 4410 samples, mono, at 44100 Hz: a clip of 0.1 s.
			wrongPlaceClip = AudioClip.Create("SFX_ClickWrongPlace", 4410, 1, 44100, false);
			// The resource name matches the manager's onClickWrongPlaceSfxKey set in Build.
			EngineHost.RegisterResource("Audio/SFX/SFX_ClickWrongPlace", wrongPlaceClip);
			// A bare GameObject is registered under the manager's focus-camera path constant.
			EngineHost.RegisterResource(SceneManager_FindObjects.FOCUS_CAMERA_PATH, new GameObject("Camera_Focus"));
		}

		/// <summary>A GUI prefab at its Resources path, listed in the GUIResources table of its kind.</summary>
		public static void RegisterGui(UI_Element prefab, string path)
		{
			EngineHost.RegisterResource(path, prefab.gameObject);
			// FindObjectOfType needs a GUIResources in the loaded scene; every caller runs after
			// Boot.BehindCheck.
			var gui = UnityEngine.Object.FindObjectOfType<GUIResources>();
			// A row pairs the prefab's full type name with its path.
			var row = new[] { new RowSS(prefab.GetType().ToString(), path) };
			var empty = new RowSS[0];
			// The kind is chosen by type: a screen first, then a menu, and anything else goes to
			// windows. The new row is put in front of the existing default array, so earlier
			// registrations stay, and the two other arrays are set empty; `?.` with `?? empty`
			// covers a kind with no data yet.
			if(prefab is UI_Screen)
				gui.screens = new GUIResources.GUIResourceData(row.Concat(gui.screens?.defaultArray ?? empty).ToArray(), empty, empty);
			else if(prefab is UI_Menu)
				gui.menus = new GUIResources.GUIResourceData(row.Concat(gui.menus?.defaultArray ?? empty).ToArray(), empty, empty);
			else
				gui.windows = new GUIResources.GUIResourceData(row.Concat(gui.windows?.defaultArray ?? empty).ToArray(), empty, empty);
		}

		/// <summary>
		/// The scene: camera, parallax with two layers holding three objects and a group of two, a dependent
		/// picture, the managers with their quest messages, and the HUD with its desk of captions.
		/// </summary>
		public static HiddenObjectScene Build<T>(int targetCount) where T : SceneManager_FindObjects
		{
			var s = new HiddenObjectScene();
			var root = new GameObject("Scene");
			root.SetActive(false);
			Transform r = root.transform;

			var cam = Child("Main Camera", r);
			cam.tag = "MainCamera";
			cam.transform.position = new Vector3(0f, 0f, -10f);
			s.mainCamera = cam.AddComponent<Camera>();
			s.mainCamera.orthographic = true;
			// The main camera renders only the Default layer; the Mind screen's elements go to the
			// GUI layer and are located through GameManager.GUICamera instead.
			s.mainCamera.cullingMask = 1 << LayerMask.NameToLayer("Default");

			var px = Child("Parallax", r);
			var parallax = px.AddComponent<ParallaxScript>();
			var back = Child("Back", px.transform);
			var front = Child("Front", px.transform);
			// Two layers with different parallaxOffset values, the front one twice the back one.
			parallax.layers = new[]
			{
				new ParallaxScript.ParallaxLayer { layer = back.transform, parallaxOffset = new Vector2(1f, 0.5f) },
				new ParallaxScript.ParallaxLayer { layer = front.transform, parallaxOffset = new Vector2(2f, 1f) },
			};
			// Cup and Key sit on the back layer, Hat and the two letters on the front one.
			s.Object("Cup", OTFType.Default, back.transform, new Vector3(-3f, 1.5f, 0f));
			s.Object("Key", OTFType.Default, back.transform, new Vector3(3f, 1.5f, 0f));
			s.Object("Hat", OTFType.Default, front.transform, new Vector3(-3f, -1.5f, 0f));
			// Both group members get the caption "letters", which Object also uses as the
			// GameObject name, so the names are overwritten afterwards to tell them apart. The
			// tests expect the group drawn once, by LetterA.
			s.Object("letters", OTFType.Group, front.transform, new Vector3(0f, -2f, 0f)).name = "LetterA";
			s.Object("letters", OTFType.Group, front.transform, new Vector3(3f, -1.5f, 0f)).name = "LetterB";

			s.dependent = Child("Picture", back.transform);
			s.dependent.AddComponent<PI_Label>();
			var dep = s.dependent.AddComponent<OTFDependableObject>();
			// No object is named Vase: the picture fades on Cup alone.
			dep.objectNames = new[] { "Cup", "Vase" };
			// The FindObjects test expects the picture at alpha 0 after the search.
			dep.deactivateOnFound = true;
			s.onFoundTarget = Child("Shelf", front.transform);
			// Key, index 1, carries the OTFOnFound for the shelf, which starts at alpha 0; the
			// FindObjects test expects alpha 1 once all are found.
			var onFound = s.objects[1].gameObject.AddComponent<OTFOnFound>();
			onFound._objects = new[] { s.onFoundTarget };
			s.onFoundTarget.SetAlpha(0f);

			var managers = Child("Managers", r);
			managers.AddComponent<InputDispatcher>();
			s.manager = managers.AddComponent<T>();
			// The number of objects to draw: 3 or 5 from four candidates (the group counting as
			// one), or 10 when only three are left to draw.
			s.manager.targetCount = targetCount;
			// An empty array, so no object gets a special setting.
			s.manager.objectsToFindSettings = new ObjectToFindSpecialSetting[0];
			s.manager.onClickWrongPlaceSfxKey = "SFX_ClickWrongPlace";
			s.manager.onFoundObjectSfxKey = "SFX_FoundObject";
			managers.AddComponent<QuestManager>();
			managers.AddComponent<TM_Timer>();
			managers.AddComponent<GameplayTime>();
			// Start and Found are the quest messages the tests read, as Chapter1_FindObjects_Start
			// and Chapter1_FindObjects_Found.
			managers.AddComponent<MessagesDataBase>().questMessages = new[] { Quest("Start"), Quest("Found") };

			// The HUD sits under the root, so it wakes with the scene.
			s.hud = Element<HUD_FindObjects>("HUD", r);
			Transform h = s.hud.transform;
			s.hud.hudLayers = new UI_HUD.HUDLayer[0];
			s.hud.fadeBG = Child("FadeBG", h);
			s.hud.messageNode = Element<UI_NodeMessage>("Messages", h);
			s.hud.pause = Element<UI_ButtonAnimatedHideable>("Pause", h);
			s.hud.diary = Element<UI_Button>("Diary", h);
			s.hud.hint = Element<UI_Button>("Hint", h);
			var desk = Element<UI_ObjectsToFindDesk>("Desk", h);
			desk.grid = desk.gameObject.AddComponent<UIGrid>();
			// The desk builds a caption per listed object from this prefab; the draw test reads a
			// group caption's strikethrough line.
			desk.captionPrefab = CaptionPrefab();
			root.SetActive(true);
			return s;
		}

		static MessageDataMap_Quest Quest(string key)
		{
			// The one key serves both as the map key and as the message's text key.
			return new MessageDataMap_Quest { key = key, message = new MessageData_Quest { textKey = key } };
		}

		static UI_ObjectToFindCaption CaptionPrefab()
		{
			// Built at the root and made into a prefab, so it belongs to no scene object.
			var caption = Element<UI_ObjectToFindCaption>("Caption", null);
			caption.label_caption = Child("Label", caption.transform).AddComponent<UILabel>();
			caption.background = Child("Back", caption.transform).AddComponent<UISprite>();
			caption.strikethroughLine = Child("Line", caption.transform);
			caption.strikethroughLine.AddComponent<UISprite>();
			var anim = caption.strikethroughLine.AddComponent<Animation>();
			// The strike clip lasts 0.2 s and is also added under its own name.
			anim.clip = Clip("Strike", 0.2f);
			anim.AddClip(anim.clip, anim.clip.name);
			EngineHost.MakePrefab(caption.gameObject);
			return caption;
		}

		/// <summary>
		/// Builds one findable object under a layer, gives it a click collider, idle and focus
		/// children and a 1 s focus clip, and appends it to objects.
		/// </summary>
		ObjectToFind Object(string caption, OTFType type, Transform layer, Vector3 position)
		{
			var go = Child(caption, layer);
			// Sets the world position, not the local one.
			go.transform.position = position;
			// The draw test checks that this collider is off for an object found before the draw.
			go.AddComponent<BoxCollider>();
			go.AddComponent<PI_Label>();
			var otf = go.AddComponent<ObjectToFind>();
			otf.caption = caption;
			otf.type = type;
			otf.idleSprite = Child("Idle", go.transform);
			otf.onClickSprite = Child("Focus", go.transform);
			// The focus child starts inactive; the FindObjects test expects the last found
			// object's focus child active and its animation playing.
			otf.onClickSprite.SetActive(false);
			var anim = otf.onClickSprite.AddComponent<Animation>();
			anim.clip = Clip("Focus", 1f);
			anim.AddClip(anim.clip, anim.clip.name);
			otf.onClickSprite.AddComponent<UIPlayAnimation>();
			objects.Add(otf);
			return otf;
		}

		// Input, as the player gives it -----------------------------------------------------------------------

		public static Message_Quest OpenQuestMessage()
		{
			Message_Quest message = null;
			// RunUntil polls for up to 300 frames for an opened Quest message in the HUD. On
			// timeout the last lookup is returned, which may be null or a message not yet opened.
			EngineHost.RunUntil(() => (message = GUIManager.GetHUDsMessage<Message_Quest>(MessageCategory.Quest)) != null && message.isOpened, 300);
			return message;
		}

		public Vector3 ScreenPoint(Component c)
		{
			// Projects through the main camera, so it fits scene objects on the Default layer
			// only.
			return mainCamera.WorldToScreenPoint(c.transform.position);
		}

		/// <summary>A click at a screen point: the pointer rests there a frame, presses, releases; then a pause.</summary>
		public static void Click(Vector3 point, int framesAfter = 18)
		{
			// The pointer rests one frame before the press, and the press lasts one frame. The
			// default 18 frames after the release are 0.6 s at 1/30 s a frame.
			Input.SetMousePosition(point);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, false);
			EngineHost.RunFrames(framesAfter);
		}

		public static void Drag(Vector3 from, Vector2 step, int steps)
		{
			// A pan drag: press, then steps moves, then release. From (512, 700) with step (-20,
			// 0) and 4 steps, the pointer passes 492, 472, 452 and ends at 432.
			Input.SetMousePosition(from);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			for(int i = 1; i <= steps; i++)
			{
				// The offset is cumulative, step times i, not from the last position.
				Input.SetMousePosition(from + (Vector3)(step * i));
				EngineHost.Frame(1f / 30f);
			}
			Input.SetMouseButton(0, false);
			// Only one frame follows the release, so a test can read the offset right after it.
			EngineHost.Frame(1f / 30f);
		}

		/// <summary>Clicks the listed objects not yet found, one by one, until the search ends; returns them.</summary>
		public List<ObjectToFind> FindEveryObject()
		{
			var found = new List<ObjectToFind>();
			// The state is checked again before each click, so the loop stops as soon as the
			// manager leaves the looking state; eight is a bound on the clicks.
			for(int i = 0; i < 8 && manager.currentState == GameState.FindObjects_LookingForObjects; i++)
			{
				// Reads the full current list, which holds a group's second member too, and takes
				// its first object not yet found.
				ObjectToFind next = manager.GetCurrentObjectsToFind().First(o => !o.isFound);
				Click(ScreenPoint(next));
				found.Add(next);
			}
			return found;
		}

		public static bool Playing(AudioClip clip)
		{
			// Looks at every AudioSource in the scene for this clip in play.
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.clip == clip && a.isPlaying);
		}
	}

	/// <summary>The Mind screen's GUI prefab with its letter pool, phrase, tag cloud and exit button, and input on it.</summary>
	public static class MindScreen
	{
		public static Screen_Mind Register()
		{
			var mind = HiddenObjectScene.Element<Screen_Mind>("Screen_Mind", null);
			// The screen stays inactive while it is configured and made into a prefab.
			mind.gameObject.SetActive(false);
			Transform m = mind.transform;
			// At z 5 in local space.
			m.localPosition = new Vector3(0f, 0f, 5f);
			mind.uppercaseOnly = true;
			mind.sentenceDelay = 0.1f;
			mind.fadeBG = HiddenObjectScene.Child("FadeBG", m);
			mind.exitBtn = HiddenObjectScene.Element<UI_Button>("Exit", m);
			mind.mindPhrases = new[] { "ONE", "TWO", "THREE", "FOUR" };
			mind.letterList = HiddenObjectScene.Element<UI_LetterList>("Pool", m);
			// The letter pool sits at (-2.5, -3) and the sentence at (-5, 2), both on grids with
			// cells 1 wide.
			mind.letterList.grid = Grid(mind.letterList, new Vector3(-2.5f, -3f, 0f));
			mind.letterList.letterPrefab = Letter();
			mind.sentence = HiddenObjectScene.Element<UI_Sentence>("Sentence", m);
			mind.sentence.grid = Grid(mind.sentence, new Vector3(-5f, 2f, 0f));
			mind.sentence.letterPrefab = Letter();
			var slot = HiddenObjectScene.Element<UI_LetterContainer>("Slot", null);
			// The slot collider is 0.9 wide; the phrase test expects this width on an empty slot
			// between empty ones.
			slot.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.9f, 0.9f, 0.2f);
			slot.leftLabel = HiddenObjectScene.Child("Left", slot.transform).AddComponent<UILabel>();
			slot.rightLabel = HiddenObjectScene.Child("Right", slot.transform).AddComponent<UILabel>();
			slot.back = HiddenObjectScene.Child("Back", slot.transform);
			mind.sentence.containerPrefab = Prefab(slot);
			mind.phraseSphere = HiddenObjectScene.Element<UI_TagCloud>("Cloud", m);
			mind.phraseSphere.axisX = new UI_TagCloud.AxisRotationInfo();
			// Only the Y axis turns, in the positive direction.
			mind.phraseSphere.axisY = new UI_TagCloud.AxisRotationInfo { enabled = true, direction = UI_TagCloud.RotateDirection.Positive };
			mind.phraseSphere.axisZ = new UI_TagCloud.AxisRotationInfo();
			var tag = HiddenObjectScene.Element<UI_TagCloudLabel>("Tag", null);
			HiddenObjectScene.Child("Text", tag.transform).AddComponent<UILabel>();
			mind.phraseSphere.labelPrefab = Prefab(tag);
			// One queue plays the 0.3 s Solved clip on the sentence at completion; a test replaces
			// it with an empty array to complete at once.
			mind.animateOnComplete = new[] { new Screen_Mind.AnimationQueue { target = mind.sentence.gameObject, clips = new[] { HiddenObjectScene.Clip("Solved", 0.3f) } } };
			// The return value is not needed: the call moves the whole screen to the GUI layer and
			// makes it a prefab.
			Prefab(mind);
			HiddenObjectScene.RegisterGui(mind, "GUI/Screens/Default/Screen_Mind");
			return mind;
		}

		static UIGrid Grid(UI_Element list, Vector3 position)
		{
			list.transform.localPosition = position;
			var grid = list.gameObject.AddComponent<UIGrid>();
			grid.cellWidth = 1f;
			return grid;
		}

		static UI_Letter Letter()
		{
			var letter = HiddenObjectScene.Element<UI_Letter>("Letter", null);
			var box = letter.gameObject.AddComponent<BoxCollider>();
			// The letter collider is 0.8 square and set 0.1 back along z from the letter.
			box.size = new Vector3(0.8f, 0.8f, 0.2f);
			box.center = new Vector3(0f, 0f, -0.1f);
			letter.label = HiddenObjectScene.Child("Char", letter.transform).AddComponent<UILabel>();
			letter.gameObject.AddComponent<DragLetter>();
			return Prefab(letter);
		}

		static T Prefab<T>(T element) where T : Component
		{
			// Every Transform, including those of inactive children, gets the GUI layer before the
			// object becomes a prefab.
			int gui = LayerMask.NameToLayer("GUI");
			foreach(Transform t in element.GetComponentsInChildren<Transform>(true))
				t.gameObject.layer = gui;
			EngineHost.MakePrefab(element.gameObject);
			return element;
		}

		public static Vector3 ScreenPoint(Component c)
		{
			// GUI-layer objects are projected through the GUI camera, not the scene's main one.
			return GameManager.GUICamera.WorldToScreenPoint(c.transform.position);
		}

		/// <summary>The Mind screen opened on its own, behind the Steam check, with the phrase set.</summary>
		public static Screen_Mind Open(string phrase)
		{
			// Boots, registers the screen, opens it with no caller, sets the phrase and lets 5
			// frames pass for the slots and the pool to be built.
			Boot.BehindCheck();
			Register();
			Screen_Mind mind = GUIManager.OpenScreen<Screen_Mind>(null);
			mind.SetData(phrase);
			EngineHost.RunFrames(5);
			return mind;
		}

		public static UI_Letter[] Pool(Screen_Mind mind)
		{
			// In the grid's child order; the tests pick letters by Data, not by position.
			return mind.letterList.grid.GetChildList().Select(t => t.GetComponent<UI_Letter>()).ToArray();
		}

		public static UI_LetterContainer[] Slots(Screen_Mind mind)
		{
			// Cast expects every sentence element to be a letter container.
			return mind.sentence.CurrentElements.Cast<UI_LetterContainer>().ToArray();
		}

		/// <summary>Presses on the letter, moves the pointer to the point and lets go.</summary>
		public static void Drag(UI_Letter letter, Vector3 to, int framesAfter = 15)
		{
			// Three moves at 1/3, 2/3 and the whole way, so the last frame is exactly on the
			// target. The default 15 frames after the release let the drop settle; the solving
			// loop passes 1.
			Vector3 from = ScreenPoint(letter);
			Input.SetMousePosition(from);
			EngineHost.Frame(1f / 30f);
			Input.SetMouseButton(0, true);
			EngineHost.Frame(1f / 30f);
			for(int i = 1; i <= 3; i++)
			{
				Input.SetMousePosition(from + (to - from) * (i / 3f));
				EngineHost.Frame(1f / 30f);
			}
			Input.SetMouseButton(0, false);
			EngineHost.RunFrames(framesAfter);
		}

		public static void DoubleClick(Component c)
		{
			Input.SetMousePosition(ScreenPoint(c));
			// Two press-and-release cycles with the pointer held still, each press a frame after
			// the last change.
			for(int i = 0; i < 2; i++)
			{
				EngineHost.Frame(1f / 30f);
				Input.SetMouseButton(0, true);
				EngineHost.Frame(1f / 30f);
				Input.SetMouseButton(0, false);
			}
			EngineHost.RunFrames(15);
		}
	}

	public class HiddenObjectTests
	{
		/// <summary>Boots behind the Steam check with the fixtures, and loads the scene as the first scene of the order.</summary>
		static HiddenObjectScene Load<T>(int targetCount) where T : SceneManager_FindObjects
		{
			Boot.BehindCheck();
			HiddenObjectScene.RegisterFixtures();
			HiddenObjectScene s = null;
			// The engine calls the builder when the level loads, and the lambda stores the built
			// scene in s.
			EngineHost.RegisterScene(HiddenObjectScene.Name, () => s = HiddenObjectScene.Build<T>(targetCount));
			// Scene index 0, the first of the order.
			GameManager.SceneID = 0;
			Application.LoadLevel(HiddenObjectScene.Name);
			// Null when no quest message opens within 300 frames.
			return HiddenObjectScene.OpenQuestMessage() != null ? s : null;
		}

		[Fact]
		public void FindLetters_AfterTheSearchThePhraseIsMadeOfTheMissingLettersAndTheSceneEnds()
		{
			// Five asked from four candidates.
			HiddenObjectScene s = Load<SceneManager_FindLetters>(5);
			MindScreen.Register();
			((SceneManager_FindLetters)s.manager).textKey = "Phrase";
			UsefulBase.Localization.Localization.dictionary["Chapter1_FindObjects_Phrase"] = "[My] cat, Tom.";
			GUIManager.GetHUDsMessage<Message_Quest>(MessageCategory.Quest).OnNext();
			EngineHost.RunFrames(3);
			s.FindEveryObject();
			// The second quest message, after the search, is closed to go on to the phrase.
			HiddenObjectScene.OpenQuestMessage().OnNext();
			Assert.True(EngineHost.RunUntil(() => s.manager.currentState == GameState.FindLetters_MakingWords, 120));
			Screen_Mind mind = UnityEngine.Object.FindObjectOfType<Screen_Mind>();
			EngineHost.RunFrames(10);

			// Letters became slots; [MY] and the punctuation are given, the pool holds exactly the missing letters.
			UI_LetterContainer[] slots = MindScreen.Slots(mind);
			// "[My] cat, Tom." in upper case gives one slot per character, the punctuation kept
			// out of the character column and the trailing space trimmed: MY CAT TOM.
			Assert.Equal("MY CAT TOM", new string(slots.Select(c => c.GetData().ch).ToArray()).Trim());
			Assert.Equal(new[] { "M", "Y" }, slots.Where(c => c.IsPredefined() && c.GetData().isLetter).Select(c => c.GetLetter().label.text));
			// The letters of CAT and TOM, sorted: A C M O T T.
			Assert.Equal("ACMOTT", new string(MindScreen.Pool(mind).Select(l => l.Data).OrderBy(c => c).ToArray()));
			UI_LetterContainer[] open = slots.Where(c => !c.IsPredefined()).ToArray();
			// Six: the three letters of CAT and the three of TOM.
			Assert.Equal(6, open.Length);

			// A drop elsewhere or on a given letter sends the letter back to the pool.
			UI_Letter t = MindScreen.Pool(mind).First(l => l.Data == 'T');
			// The point (512, 100) is expected to hit no slot.
			MindScreen.Drag(t, new Vector3(512f, 100f, 0f));
			Assert.Null(t.container);
			// slots[0] holds the given M.
			MindScreen.Drag(t, MindScreen.ScreenPoint(slots[0]));
			Assert.Null(t.container);
			Assert.Equal("M", slots[0].GetLetter().label.text);
			Assert.Contains(t, MindScreen.Pool(mind));

			// Esc offers the pause menu, with its way to the main menu; closing it goes back to the phrase.
			Input.SetKey(KeyCode.Escape, true);
			EngineHost.Frame(1f / 30f);
			Input.SetKey(KeyCode.Escape, false);
			EngineHost.RunFrames(2);
			Menu_Pause pause = GUIManager.GetOpenedMenu<Menu_Pause>();
			Assert.NotNull(pause);
			pause.OnPressCloseButton();
			EngineHost.RunFrames(2);
			Assert.False(GamePause.IsActive());

			// A double click places a letter in the first empty slot; the rest are dragged to theirs.
			MindScreen.DoubleClick(MindScreen.Pool(mind).First(l => l.Data == 'C'));
			// open[0] is the C of CAT, the first empty slot.
			Assert.Equal('C', open[0].GetLetter().Data);
			foreach(UI_LetterContainer slot in open.Skip(1))
			{
				Assert.False(mind.sentence.AllCorrect());
				// Any pool letter that fits the slot is taken, since Pool is read again after each
				// drop.
				MindScreen.Drag(MindScreen.Pool(mind).First(l => slot.IsCorrect(l)), MindScreen.ScreenPoint(slot), 1);
				Assert.True(slot.IsCorrect());
			}
			Assert.True(mind.sentence.AllCorrect());
			// The scene ends once no SceneManager instance remains, within 120 frames.
			Assert.True(EngineHost.RunUntil(() => SceneManager.Instance() == null, 120));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FindObjects_TheSearchRunsFromTheStartMessageToTheFoundMessageAndTheSceneEnds()
		{
			HiddenObjectScene s = Load<SceneManager_FindObjects>(3);
			Message_Quest start = HiddenObjectScene.OpenQuestMessage();
			Assert.Equal("Chapter1_FindObjects_Start", start.Data.TextKey);
			// The offset is sampled while the start message is open; the fly-over is expected to
			// move it within 5 frames.
			Vector2 flying = ParallaxScript.GetOffset();
			EngineHost.RunFrames(5);
			Assert.NotEqual(flying, ParallaxScript.GetOffset());
			start.OnNext();
			Assert.True(EngineHost.RunUntil(() => s.manager.currentState == GameState.FindObjects_LookingForObjects, 60));

			// Three drawn from the four candidates; the group counts once and brings its second member.
			ObjectToFind[] listed = s.manager.GetCurrentObjectsToFind_Base();
			// Three objects, none twice.
			Assert.Equal(3, listed.Distinct().Count());
			// LetterB is never drawn by itself.
			Assert.DoesNotContain(s.objects[4], listed);
			// Four when the group was drawn, as LetterB joins the current list; otherwise three.
			Assert.Equal(listed.Contains(s.objects[3]) ? 4 : 3, s.manager.GetCurrentObjectsToFind().Length);
			var desk = s.hud.GetFirstChild<UI_ObjectsToFindDesk>();
			// The desk captions follow the drawn order.
			Assert.Equal(listed, desk.CurrentElements.Select(e => ((UI_ObjectToFindCaption)e).Data));

			// The fly-over has stopped; a drag pans the view and it glides on after the release.
			EngineHost.RunFrames(40);
			Vector2 before = ParallaxScript.GetOffset();
			EngineHost.RunFrames(3);
			// After 40 frames the offset is expected to hold still.
			Assert.Equal(before, ParallaxScript.GetOffset());
			// A drag to the left moves the pointer 80 pixels, and the offset x is expected to
			// grow.
			HiddenObjectScene.Drag(new Vector3(512f, 700f, 0f), new Vector2(-20f, 0f), 4);
			Vector2 released = ParallaxScript.GetOffset();
			Assert.True(released.x > before.x);
			EngineHost.RunFrames(3);
			// Three frames after the release the offset has grown further.
			Assert.True(ParallaxScript.GetOffset().x > released.x);
			EngineHost.RunFrames(40);

			// No object lies at (512, 740); 2 frames after the release the wrong-place sound
			// plays, and the 16 frames that follow make up the default 18.
			HiddenObjectScene.Click(new Vector3(512f, 740f, 0f), 2);
			Assert.True(HiddenObjectScene.Playing(HiddenObjectScene.wrongPlaceClip));
			EngineHost.RunFrames(16);

			// All five are clicked, as each search leaves the looking state only when none
			// remains.
			List<ObjectToFind> found = s.FindEveryObject();
			Assert.Equal(GameState.FindObjects_AllObjectsAreFound, s.manager.currentState);
			// Every candidate was found, so the one left out at first took a found object's caption.
			Assert.Equal(s.objects.OrderBy(o => o.name), found.OrderBy(o => o.name));
			Assert.All(found, o => Assert.True(o.isFound));
			// Each found object's idle sprite is at alpha 0 and its focus child on the focused
			// layer.
			Assert.All(found, o => Assert.Equal(0f, o.idleSprite.GetAlpha()));
			Assert.All(found, o => Assert.Equal(LayerMask.NameToLayer(ObjectToFind.FOCUSED_LAYER), o.onClickSprite.layer));
			Assert.True(found.Last().onClickSprite.activeSelf && found.Last().onClickSprite.GetComponent<Animation>().isPlaying);
			// Cup was found, which is enough for the picture to fade.
			Assert.Equal(0f, s.dependent.GetAlpha());
			Assert.Equal(1f, s.onFoundTarget.GetAlpha());

			Message_Quest end = HiddenObjectScene.OpenQuestMessage();
			Assert.Equal("Chapter1_FindObjects_Found", end.Data.TextKey);
			end.OnNext();
			Assert.True(EngineHost.RunUntil(() => SceneManager.Instance() == null, 120));
			Assert.Empty(EngineHost.Exceptions);
		}
	
		[Fact]
		public void AScriptedPanStopsAtTheEdgeAndItsOnStopCanChainTheNextPan()
		{
			HiddenObjectScene s = Load<SceneManager_FindObjects>(3);
			HiddenObjectScene.OpenQuestMessage().OnNext();
			Assert.True(EngineHost.RunUntil(() => s.manager.currentState == GameState.FindObjects_LookingForObjects, 60));
			EngineHost.RunFrames(40);
			ParallaxScript parallax = ParallaxScript.Instance;
			// The pan starts from the origin.
			ParallaxScript.SetOffset(Vector2.zero);

			// A waypoint far past the right edge, straight along x: the pan stops at the edge, and its onStop pans back.
			int stops = 0;
			float edge = 0f;
			// The first stop records the edge, starts the pan back and replaces the handler, so
			// the second stop only counts.
			parallax.onStop = () =>
			{
				stops++;
				edge = ParallaxScript.GetOffset().x;
				parallax.MoveWaypoints(new[] { Vector2.zero }, 1f);
				parallax.onStop = () => stops++;
			};
			// A waypoint at x 2000 lies far past the right edge.
			parallax.MoveWaypoints(new[] { new Vector2(2000f, 0f) }, 1f);
			Assert.True(EngineHost.RunUntil(() => stops == 2, 100));
			Assert.Equal(ParallaxScript.GetMaxOffset().x, edge);
			// A squared distance of at most 0.02 means within about 0.14 of the origin.
			Assert.True(ParallaxScript.GetOffset().sqrMagnitude <= 0.02f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheDrawSkipsFoundObjectsListsAGroupOnceAndStrikesItsCaptionWhenAllItsMembersAreFound()
		{
			// Ten asked, with only three candidates left.
			HiddenObjectScene s = Load<SceneManager_FindObjects>(10);
			// Key is found before the draw.
			s.objects[1].MarkAsFound();
			HiddenObjectScene.OpenQuestMessage().OnNext();
			Assert.True(EngineHost.RunUntil(() => s.manager.currentState == GameState.FindObjects_LookingForObjects, 60));

			// Ten asked, three left to draw: the found Key stays out and the group comes once, by its first member.
			ObjectToFind[] listed = s.manager.GetCurrentObjectsToFind_Base();
			Assert.Equal(new[] { "Cup", "Hat", "LetterA" }, listed.Select(o => o.name).OrderBy(n => n));
			Assert.Equal(4, s.manager.GetCurrentObjectsToFind().Length);
			// In build order Cup, Key, Hat, LetterA, LetterB: only Key's collider is off.
			Assert.Equal(new[] { true, false, true, true, true }, s.objects.Select(o => o.GetComponent<Collider>().enabled));
			// Nothing remains to draw.
			Assert.Null(s.manager.GetNewObjectToFind());

			var desk = s.hud.GetFirstChild<UI_ObjectsToFindDesk>();
			UI_ObjectToFindCaption group = desk.GetCaption(s.objects[3]);
			HiddenObjectScene.Click(s.ScreenPoint(s.objects[3]));
			Assert.False(group.strikethroughLine.activeSelf);
			Assert.Equal(GameState.FindObjects_LookingForObjects, s.manager.currentState);
			HiddenObjectScene.Click(s.ScreenPoint(s.objects[4]));
			Assert.True(group.strikethroughLine.activeSelf);
			Assert.Equal(GameState.FindObjects_LookingForObjects, s.manager.currentState);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void APhraseGivesBracketedTextPunctuationAndNumbersAndPoolsOnlyTheLettersToPlace()
		{
			Screen_Mind mind = MindScreen.Open("Tom's [ok-go], 2 dogs!");

			UI_LetterContainer[] slots = MindScreen.Slots(mind);
			// One slot per character: apostrophe, comma and exclamation mark are not characters
			// but the left mark of the next slot, so the phrase gives 18 slots ending in a space.
			Assert.Equal("TOMS OK-GO 2 DOGS ", new string(slots.Select(c => c.GetData().ch).ToArray()));
			Assert.Equal("   '      ,      !", new string(slots.Select(c => c.GetData().left).ToArray()));
			// The hyphen at index 7 and the 2 at index 11 are not letters.
			Assert.Equal("111101101100011110", new string(slots.Select(c => c.GetData().isLetter ? '1' : '0').ToArray()));
			// The bracketed "ok-go", the spaces around it and the 2, and the trailing space are
			// given.
			Assert.Equal("000011111111100001", new string(slots.Select(c => c.IsPredefined() ? '1' : '0').ToArray()));
			// A slot is given exactly when it already holds its own character.
			Assert.All(slots, c => Assert.Equal(c.IsPredefined(), !c.IsEmpty() && c.GetLetter().Data == c.GetData().ch));
			// The letters of TOMS and DOGS, sorted: D G M O O S S T.
			Assert.Equal("DGMOOSST", new string(MindScreen.Pool(mind).Select(l => l.Data).OrderBy(c => c).ToArray()));
			// An empty slot between empty ones keeps its collider; one before a given letter widens towards it.
			Assert.Equal(0.9f, slots[1].GetComponent<BoxCollider>().size.x, 3);
			Assert.Equal(0.225f, slots[3].GetComponent<BoxCollider>().center.x, 3);

			// A given letter cannot be dragged out of its slot.
			UI_Letter given = slots[5].GetLetter();
			MindScreen.Drag(given, new Vector3(512f, 100f, 0f));
			Assert.Same(slots[5], given.container);
			Assert.Same(given, slots[5].GetLetter());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AWrongLetterStaysUnsolvedARightOneSendsItBackAndTheSkipPlacesTheRest()
		{
			Screen_Mind mind = MindScreen.Open("[A] big cat");
			int placed = 0;
			// Counts each LetterPlaced event for the rest of the test.
			Messenger.AddListener(GameEvent.LetterPlaced.ToString(), () => placed++);
			// Index 2 is the B: A, space, B, I, G.
			UI_LetterContainer b = MindScreen.Slots(mind)[2];

			UI_Letter wrong = MindScreen.Pool(mind).First(l => l.Data == 'C');
			MindScreen.Drag(wrong, MindScreen.ScreenPoint(b));
			Assert.Same(wrong, b.GetLetter());
			Assert.False(b.IsCorrect());
			Assert.False(mind.sentence.AllCorrect());

			UI_Letter right = MindScreen.Pool(mind).First(l => l.Data == 'B');
			MindScreen.Drag(right, MindScreen.ScreenPoint(b));
			Assert.Same(right, b.GetLetter());
			Assert.True(b.IsCorrect());
			Assert.Null(wrong.container);
			Assert.Contains(wrong, MindScreen.Pool(mind));
			// Two: the wrong drop and the right one each count as a placement.
			Assert.Equal(2, placed);

			MindScreen.Drag(wrong, MindScreen.ScreenPoint(MindScreen.Slots(mind)[3]));
			// With no clips to play on completion, the screen completes at once.
			mind.animateOnComplete = new Screen_Mind.AnimationQueue[0];
			int completed = 0;
			mind.onComplete = () => completed++;
			mind.AutoCompletion();
			Assert.True(mind.sentence.AllCorrect());
			Assert.Equal(1, completed);
			// Every remaining letter has left the pool.
			Assert.Empty(MindScreen.Pool(mind));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheTagCloudFadesItsPhrasesWithDepth()
		{
			Screen_Mind mind = MindScreen.Open("cat");
			UI_TagCloudLabel[] labels = mind.phraseSphere.GetComponentsInChildren<UI_TagCloudLabel>();
			// Two labels, from the four phrases.
			Assert.Equal(2, labels.Length);
			float radius = mind.phraseSphere.radius;
			// The alpha falls with z: z = -radius gives 1, z = 0 gives 0.5, z = radius gives 0.
			Assert.All(labels, l => Assert.Equal((radius - l.transform.localPosition.z) / (2f * radius), l.GetAlpha(), 3));
			Assert.Contains(labels, l => l.GetAlpha() < 0.9f);

			// Every updateDataInterval the labels close and open again on new phrases.
			bool closed = false;
			// The flag is set when the first label finishes closing, within 200 frames.
			labels[0].onCloseFinished += () => closed = true;
			Assert.True(EngineHost.RunUntil(() => closed, 200));
			// After closing, every label is expected open again.
			Assert.All(labels, l => Assert.True(l.isOpened));
		}
	}
}
