using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Game
{
	/// <summary>
	/// Creates menus, windows and screens from the prefabs GUIResources registers under GUI/..., one
	/// instance per type under the GUI root, and tells which are open. Opened means the element's
	/// GameObject is active. The scene hooks initialise, open and close the HUD placed in the scene.
	/// </summary>
	public static class GUIManager
	{
		static GUIResources _resources;
		static Transform _guiRoot;
		static readonly Dictionary<Type, UI_Element> _elements = new Dictionary<Type, UI_Element>();

		public static Transform guiRoot
		{
			get { return _guiRoot; }
		}

		static GUIResources resources
		{
			get
			{
				if (_resources == null)
					_resources = Object.FindObjectOfType<GUIResources>();
				return _resources;
			}
		}

		/// <summary>
		/// The GUI root is the UIRoot under the GameManager, which outlives scene loads, else any
		/// UIRoot; without one a new root is made under the GameManager.
		/// </summary>
		public static void Init()
		{
			UIRoot root = GameManager.instance.GetComponentInChildren<UIRoot>(true);
			if (root == null)
				root = Object.FindObjectOfType<UIRoot>();
			if (root == null)
			{
				var go = new GameObject("UI Root");
				go.transform.parent = GameManager.instance.transform;
				root = go.AddComponent<UIRoot>();
			}
			_guiRoot = root.transform;
		}

		public static void Clear()
		{
			DestroyElements();
			_resources = null;
			_guiRoot = null;
		}

		#region Scene hooks

		public static void OnSceneBegin()
		{
			var hud = Object.FindObjectOfType<UI_HUD>();
			if (hud != null)
				hud.Init();
		}

		public static void OnScenePreprocess()
		{
			if (UI_HUD.current != null)
				UI_HUD.current.Open(0f);
		}

		public static void OnScenePostprocess()
		{
			if (UI_HUD.current != null)
				UI_HUD.current.Close();
		}

		/// <summary>
		/// Everything made for the scene goes; the next scene creates its own.
		/// </summary>
		public static void OnSceneEnd()
		{
			DestroyElements();
			UI_HUD.current = null;
		}

		#endregion

		#region Menus

		public static T GetMenu<T>() where T : UI_Menu
		{
			return Get<T>(type => resources.LoadMenu(type));
		}

		public static T GetOpenedMenu<T>() where T : UI_Menu
		{
			return GetOpened<T>();
		}

		public static T OpenMenu<T>() where T : UI_Menu
		{
			return OpenMenu(GetMenu<T>());
		}

		/// <summary>
		/// The callbacks run once, when this open and the next close finish.
		/// </summary>
		public static T OpenMenu<T>(T menu, float delay = 0f, UI_Delegates.VoidDelegate onOpenFinished = null, UI_Delegates.VoidDelegate onCloseFinished = null) where T : UI_Menu
		{
			if (menu == null)
				return null;

			if (onOpenFinished != null)
				menu.onOpenFinished += onOpenFinished;
			if (onCloseFinished != null)
				menu.onCloseFinished += onCloseFinished;
			menu.Open(delay);
			return menu;
		}

		/// <summary>
		/// onFinished runs when the close finishes, or at once when there is nothing open to close.
		/// </summary>
		public static void CloseMenu(UI_Menu menu, UI_Delegates.VoidDelegate onFinished = null)
		{
			if (menu == null || !menu.isOpened)
			{
				if (onFinished != null)
					onFinished();
				return;
			}

			if (onFinished != null)
				menu.onCloseFinished += onFinished;
			menu.Close();
		}

		#endregion

		#region Windows

		public static T GetWindow<T>() where T : UI_Window
		{
			return Get<T>(type => resources.LoadWindow(type));
		}

		public static T GetOpenedWindow<T>() where T : UI_Window
		{
			return GetOpened<T>();
		}

		public static void OpenWindow(UI_Window window, float delay)
		{
			if (window != null)
				window.Open(delay);
		}

		public static void CloseWindow(UI_Window window)
		{
			if (window != null && window.isOpened)
				window.Close();
		}

		/// <summary>
		/// A new, initialised and closed window of the given type under parent, not tracked here
		/// (UI_NodeMessage keeps its messages itself).
		/// </summary>
		internal static UI_Window CreateWindow(Type type, Transform parent)
		{
			return Create(resources.LoadWindow(type), type, parent) as UI_Window;
		}

		#endregion

		#region Screens

		/// <summary>
		/// onOpened runs once, when the open finishes.
		/// </summary>
		public static T OpenScreen<T>(UI_Delegates.VoidDelegate onOpened) where T : UI_Screen
		{
			T screen = Get<T>(type => resources.LoadScreen(type));
			if (screen == null)
				return null;

			if (onOpened != null)
				screen.onOpenFinished += onOpened;
			screen.Open(0f);
			return screen;
		}

		public static void CloseScreen<T>() where T : UI_Screen
		{
			T screen = GetOpened<T>();
			if (screen != null)
				screen.Close();
		}

		#endregion

		/// <summary>
		/// The message of that category in the current HUD, or null.
		/// </summary>
		public static T GetHUDsMessage<T>(MessageCategory category) where T : UI_Message
		{
			if (UI_HUD.current == null)
				return null;

			foreach (T message in UI_HUD.current.GetComponentsInChildren<T>(true))
			{
				if (message.Data != null && message.Data.GetMessageCategory() == category)
					return message;
			}
			return null;
		}

		static T Get<T>(Func<Type, Object> load) where T : UI_Element
		{
			UI_Element element;
			if (_elements.TryGetValue(typeof(T), out element) && element != null)
				return (T)element;

			element = Create(load(typeof(T)), typeof(T), _guiRoot);
			if (element != null)
				_elements[typeof(T)] = element;
			return (T)element;
		}

		static T GetOpened<T>() where T : UI_Element
		{
			UI_Element element;
			if (_elements.TryGetValue(typeof(T), out element) && element != null && element.isOpened)
				return (T)element;
			return null;
		}

		static UI_Element Create(Object prefab, Type type, Transform parent)
		{
			var original = prefab as GameObject;
			if (original == null)
			{
				Debug.LogError("GUIManager: no GUI prefab for " + type);
				return null;
			}

			GameObject go = Object.Instantiate<GameObject>(original, parent);
			go.name = original.name;

			var element = go.GetComponent(type) as UI_Element;
			element.Init();
			go.SetActive(false);
			return element;
		}

		static void DestroyElements()
		{
			foreach (var element in _elements.Values)
			{
				if (element != null)
					Object.Destroy(element.gameObject);
			}
			_elements.Clear();
		}
	}
}
