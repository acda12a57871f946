/*
 * Builds a touch-like record for each mouse button every frame and passes the whole tracker to
 * registered handlers. Init must be called before anything else: it sizes the per-slot data from
 * MBtnID.Count, and Update does nothing until it has run. Update clears every slot, fills one slot
 * for each button that is pressed, held or released, and uses the extra NoBtn slot for the bare
 * pointer, including hover movement. It then rebuilds activeTouches and invokes the handlers on
 * every frame, whether or not anything changed. The getters return zero, Canceled or false for
 * out-of-range or inactive slots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InputCustom
{

[System.Serializable]
public class TouchData
{
	public bool active;
	public Vector2 origin;
	public Vector2 deltaPosition;
	public Vector2 position;
	public TouchPhase phase;
	public float startTime;
	public int tapCount;
	
	public TouchData()
	{
        active = false;
        origin = Vector2.zero;
        deltaPosition = Vector2.zero;
        position = Vector2.zero;
        phase = TouchPhase.Canceled;
        startTime = 0;
        tapCount = 0;
    }
}

public class TouchTracker : MonoBehaviour
{
	public int maxFingers = 5;
	
	public delegate Vector3 OnGetMousePosition();
	/// <summary>
	/// When set, this replaces Input.mousePosition as the source of pointer coordinates.
	/// InputDispatcher sets it to UI_Cursor.Position.
	/// </summary>
	public OnGetMousePosition onGetMousePosition;
	
	/// <summary>
	/// Rebuilt on every Update with the indexes of the slots active this frame.
	/// </summary>
	public List<int> activeTouches = new List<int>();

	static TouchTracker _instance = null;
	public static TouchTracker instance
	{
		get { return TouchTracker._instance; }
	}
	
	int _touchCount;
	public int touchCount
	{
		get { return _touchCount; }
	}
	
	TouchData[] _touchData;
	
	public delegate void OnInputDelegate(TouchTracker input);
	OnInputDelegate _onInput;

    Vector3 MousePosition
    {
        get
        {
            if (onGetMousePosition == null)
                return Input.mousePosition;
            
            return onGetMousePosition();
        }
    }
	
	bool _initialized;
	
	public static bool UseTouch
	{
		get { return false; }
	}
	
	public static bool UseMouse
	{
		get { return true; }
	}
	
	/// <summary>
	/// Writes through _instance directly, so it needs Init to have run.
	/// </summary>
	public static void SetOnGetMousePositionHandler(OnGetMousePosition callback)
	{
		_instance.onGetMousePosition = callback;
	}

	public static void Init()
	{
		_instance = FindObjectOfType(typeof(TouchTracker)) as TouchTracker;
		_instance._onInput = null;
		_instance.maxFingers = (int)MBtnID.Count;
		_instance._touchData = new TouchData[_instance.maxFingers];
		// One TouchData per MBtnID value, so button indexes and MBtnID.NoBtn both index this array
		// directly.
		for(int i = _instance.maxFingers - 1; i >= 0; i--)
			_instance._touchData[i] = new TouchData();
		_instance._initialized = true;
	}
	
	/// <summary>
	/// After this call, the static Add and Remove handler methods do nothing until Init runs again.
	/// </summary>
	public static void Cleanup()
	{
		_instance._initialized = false;
        _instance._onInput = null;
        _instance._touchData = null;
		_instance = null;
	}
	
	public float GetDeltaTime()
	{
		return Time.unscaledDeltaTime;
	}

	public static void AddInputHandler(OnInputDelegate onInput)
	{
		if(_instance == null)
			return;
			
		_instance._onInput += onInput;
    }

    public static void RemoveInputHandler(OnInputDelegate onInput)
    {
        if (_instance == null)
            return;

        _instance._onInput -= onInput;
    }

    /// <summary>
    /// The default coefficient of 0.01 scales a 50-pixel frame delta down to 0.5.
    /// </summary>
    public Vector2 GetSwipeDeltaVector(int touchId, float swipeCoef = 0.01f)
	{
		if(touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
			return _touchData[touchId].deltaPosition * swipeCoef;
		return Vector3.zero;
	}

    /// <summary>
    /// Gives the offset from where the press began. A release frame does not update position, so on
    /// release this measures up to the last held frame.
    /// </summary>
    public Vector2 GetDistanceVector(int touchId)
    {
        if (touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
            return _touchData[touchId].position - _touchData[touchId].origin;
        return Vector3.zero;
    }

    public Vector2 GetOrigin(int touchId)
	{
		if(touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
			return _touchData[touchId].origin;
		return Vector3.zero;
	}

    public Vector2 GetPosition(int touchId)
    {
        if (touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
            return _touchData[touchId].position;
        return Vector3.zero;
    }

    public TouchPhase GetPhase(int touchId)
	{
		if(touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
			return _touchData[touchId].phase;
		return TouchPhase.Canceled;
	}
	
	public int GetTapCount(int touchId)
	{
		if(touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
			return _touchData[touchId].tapCount;
		return 0;
	}
	
	public float GetTime(int touchId)
	{
		if(touchId >= 0 && touchId < maxFingers && _touchData[touchId].active)
			return Time.unscaledTime - _touchData[touchId].startTime;
		return 0f;
	}
	
	public bool GetActiveStatus(int touchId)
	{
		if(touchId >= 0 && touchId < maxFingers)
			return _touchData[touchId].active;
		return false;
	}

	void Update()
	{
		if(!_initialized)
			return;
		
		// Slots become active again only if this frame's input touches them. Stale state stays in
		// the data but reads as inactive.
		for(int i = 0; i < maxFingers; i++)
			_touchData[i].active = false;
		
		bool hasMouseEvent = false;

		_touchCount = 0;
		
//Mouse
		hasMouseEvent = true;
		bool clicked = false;
		bool pressed = false;
		bool released = false;
		
		// Buttons below NoBtn are passed straight to Input as mouse button indexes.
		for(int btn = 0; btn < (int)MBtnID.NoBtn; btn++)
		{
			if(Input.GetMouseButtonDown(btn))
			{
				_touchData[btn].active = true;
				_touchData[btn].tapCount = 0;
				Vector3 pos = MousePosition;
				_touchData[btn].origin.Set(pos.x, pos.y);
				_touchData[btn].deltaPosition = Vector2.zero;
				_touchData[btn].position.Set(pos.x, pos.y);
				_touchData[btn].phase = TouchPhase.Began;
				_touchData[btn].startTime = Time.unscaledTime;
				
				clicked = true;
			}
			else if(Input.GetMouseButton(btn))
			{
				_touchData[btn].active = true;
				_touchData[btn].tapCount = 0;
				Vector3 pos = MousePosition;
				// The delta is measured against last frame's stored position, so the phase reads
				// Moved only when the pointer actually changed position.
				_touchData[btn].deltaPosition.Set(pos.x - _touchData[btn].position.x, pos.y - _touchData[btn].position.y);
				_touchData[btn].position.Set(pos.x, pos.y);
				_touchData[btn].phase = (_touchData[btn].deltaPosition != Vector2.zero) ? TouchPhase.Moved : TouchPhase.Stationary;
				
				pressed = true;
			}
			else if(Input.GetMouseButtonUp(btn))
			{
				_touchData[btn].active = true;
				_touchData[btn].tapCount = 0;
				_touchData[btn].phase = TouchPhase.Ended;
				
				released = true;
			}
			
			_touchCount += (_touchData[btn].active)? 1:0;
		}
		
		// If no button is active, the NoBtn slot tracks the hovering pointer. It reads Moved or
		// Stationary by comparing with its own last stored position.
		if(_touchCount == 0)
		{
			_touchCount = 1;
			_touchData[(int)MBtnID.NoBtn].active = true;
			_touchData[(int)MBtnID.NoBtn].tapCount = 0;
			Vector3 pos = MousePosition;
			_touchData[(int)MBtnID.NoBtn].deltaPosition.Set(pos.x - _touchData[(int)MBtnID.NoBtn].position.x, pos.y - _touchData[(int)MBtnID.NoBtn].position.y);
			_touchData[(int)MBtnID.NoBtn].position.Set(pos.x, pos.y);
			_touchData[(int)MBtnID.NoBtn].phase = (_touchData[(int)MBtnID.NoBtn].deltaPosition != Vector2.zero) ? TouchPhase.Moved : TouchPhase.Stationary;
		}
		else if(clicked && !pressed && !released)
		{
			_touchCount++;
			_touchData[(int)MBtnID.NoBtn].active = true;
			_touchData[(int)MBtnID.NoBtn].tapCount = 0;
			_touchData[(int)MBtnID.NoBtn].phase = TouchPhase.Ended;
		}
		else if(released && !pressed && !clicked)
		{
			_touchCount++;
			_touchData[(int)MBtnID.NoBtn].active = true;
			_touchData[(int)MBtnID.NoBtn].tapCount = 0;
			Vector3 pos = MousePosition;
			_touchData[(int)MBtnID.NoBtn].origin.Set(pos.x, pos.y);
			_touchData[(int)MBtnID.NoBtn].deltaPosition = Vector2.zero;
			_touchData[(int)MBtnID.NoBtn].position.Set(pos.x, pos.y);
			_touchData[(int)MBtnID.NoBtn].phase = TouchPhase.Began;
			_touchData[(int)MBtnID.NoBtn].startTime = Time.unscaledTime;
		}
		
		activeTouches.Clear();
		for(int i = 0; i < maxFingers; i++)
			if(_touchData[i].active)
				activeTouches.Add(i);
			
		if(hasMouseEvent)
		{
			if(_onInput != null)
			{
				_onInput(this);
			}
		}
	}
}

}
