using UnityEngine;

namespace Game
{
	/// <summary>
	/// Software cursor: the view of the current state follows the pointer on the GUI camera while
	/// enabled. Position is the pointer all input reads; it follows the mouse even while hidden,
	/// stays at the screen centre while locked and, when unlocked confined, inside the screen.
	/// </summary>
	public class UI_Cursor : MonoBehaviour
	{
		public enum CursorState
		{
			Default,
			Inactive,
			Hand,
			Grab
		}

		public delegate void OnChangeStateDelegate(CursorState state, CursorState prevState);
		public OnChangeStateDelegate onChangeStateCallback;

		/// <summary>
		/// One view per CursorState, in the enum's order; only the current state's view shows.
		/// </summary>
		public GameObject[] stateViews = new GameObject[0];

		static UI_Cursor _instance;
		static CursorState _state = CursorState.Default;
		static bool _enabled;
		static bool _locked;
		static bool _confined;

		/// <summary>
		/// The cursor in the scene, or a new one when there is none.
		/// </summary>
		public static UI_Cursor Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<UI_Cursor>();
					if (_instance == null)
						_instance = new GameObject("UI_Cursor").AddComponent<UI_Cursor>();
				}
				return _instance;
			}
		}

		/// <summary>
		/// onChangeStateCallback runs only when the state changes.
		/// </summary>
		public static CursorState State
		{
			get { return _state; }
			set
			{
				if (_state == value)
					return;

				CursorState prevState = _state;
				_state = value;
				UI_Cursor cursor = Instance;
				cursor.ShowView();
				if (cursor.onChangeStateCallback != null)
					cursor.onChangeStateCallback(value, prevState);
			}
		}

		public static bool enable
		{
			set
			{
				_enabled = value;
				Instance.ShowView();
			}
		}

		/// <summary>
		/// The pointer in screen pixels.
		/// </summary>
		public static Vector3 Position
		{
			get
			{
				if (_locked)
					return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);

				Vector3 position = Input.mousePosition;
				if (_confined)
				{
					position.x = Mathf.Clamp(position.x, 0f, Screen.width);
					position.y = Mathf.Clamp(position.y, 0f, Screen.height);
				}
				return position;
			}
		}

		/// <summary>
		/// The pointer in pixels from the screen centre.
		/// </summary>
		public static Vector2 PositionFromCenter
		{
			get
			{
				Vector3 position = Position;
				return new Vector2(position.x - Screen.width * 0.5f, position.y - Screen.height * 0.5f);
			}
		}

		public static void LockCursor()
		{
			_locked = true;
		}

		/// <summary>
		/// confined keeps the pointer inside the screen (action play).
		/// </summary>
		public static void UnlockCursor(bool confined = false)
		{
			_locked = false;
			_confined = confined;
		}

		void ShowView()
		{
			for (int i = 0; i < stateViews.Length; i++)
			{
				if (stateViews[i] != null)
					stateViews[i].SetActive(_enabled && i == (int)_state);
			}
		}

		void Awake()
		{
			if (_instance == null)
				_instance = this;
			ShowView();
		}

		void LateUpdate()
		{
			if (!_enabled)
				return;
			Camera cam = GameManager.GUICamera;
			if (cam == null)
				return;

			Vector3 position = cam.ScreenToWorldPoint(Position);
			position.z = transform.position.z;
			transform.position = position;
		}

		void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}
	}
}
