// Stand-in for the Unity engine: Input, fed by the caller (the start program or a test) through its Set* methods.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Holds key, mouse and typed-text state that the host feeds in, where Unity reads devices; a
	/// new press or release and the typed text last until EndFrame clears them, and mouse buttons
	/// are keys counted from Mouse0.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		static string typed = "";

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get { return typed; } }
		public static bool anyKey { get { return held.Count > 0; } }
		public static bool anyKeyDown { get { return pressed.Count > 0; } }

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
		public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return pressed.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return released.Contains(KeyCode.Mouse0 + button); }

		// Feeding, for the host and tests: a press or release shows as Down/Up during the next frame only.

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }

		public static void SetKey(KeyCode key, bool down)
		{
			if(down && held.Add(key))
				pressed.Add(key);
			else if(!down && held.Remove(key))
				released.Add(key);
		}

		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }

		public static void TypeText(string text) { typed += text; }

		internal static void EndFrame()
		{
			pressed.Clear();
			released.Clear();
			typed = "";
		}

		internal static void Reset()
		{
			EndFrame();
			held.Clear();
			mousePosition = Vector3.zero;
		}
	}
}
