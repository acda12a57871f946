/*
 * Turns the per-frame pointer state from TouchTracker into press, release, click and double-click
 * events on whatever object lies under the pointer. UI colliders are tested before scene
 * colliders. Start registers OnInput with TouchTracker, so TouchTracker.Init must already have
 * run. Each frame, OnInput records the previous target and then calls ProcessTouch. On release,
 * ProcessTouch discards drags, measures the time since the last click for double-click detection
 * and asks CheckClick whether rapid clicking should lock the cursor for a while. Escape presses
 * are forwarded to SceneManager.
 */
using UnityEngine;
using InputCustom;

namespace Game
{

public class InputDispatcher : MonoBehaviour
{
	const float DOUBLECLICK_INTERVAL = 0.25f;
	public float maxClickPerSecond = 2f;
	/// <summary>
	/// Number of consecutive too-fast clicks that locks the cursor.
	/// </summary>
	public int maxOverLimits = 5;
	public float inactiveTime = 5f;
	public float positionThreshold = 5f;
    /// <summary>
    /// Start replaces this initial value with positionThreshold squared.
    /// </summary>
    float _positionThresholdSqr = 0.01f;

	public delegate void OnClickDelegate(GameObject target);
	public OnClickDelegate onClickCallback;

	public delegate void OnPressDelegate(GameObject target);
	public OnPressDelegate onPressCallback;
	
	public delegate void OnReleaseDelegate(GameObject target);
	public OnReleaseDelegate onReleaseCallback;

	static InputDispatcher _instance = null;
	public static InputDispatcher instance
	{
		get { return _instance; }
	}
	
	bool _cursorLocked;
	int _overLimitsCount;
	float _lastClickTime;
    GameObject _prevObject;
	GameObject _currentObject;
    Camera _uiCamera;
    Vector3 _distFromMainCamToUI = Vector3.zero;

    Camera _mainCam;

    /// <summary>
    /// Waits inactiveTime seconds of unscaled time, so it keeps counting while the game is paused
    /// through timeScale, and then unlocks the cursor.
    /// </summary>
    System.Collections.IEnumerator WaitForInactive()
	{
		float countdown = inactiveTime;
		while(countdown > 0f)
		{
			yield return null;
			countdown -= Time.unscaledDeltaTime;
		}
		_cursorLocked = false;
		UI_Cursor.State = UI_Cursor.CursorState.Default;
	}
	
	public static bool isCursorLocked
	{
		get { return instance._cursorLocked; }
	}
	
	public static bool canLockCursor
	{
		get { return instance._canLockCursor; }
		set	{ instance._canLockCursor = value; }
	}
	
	bool _canLockCursor;
	float _minClickInterval = 1f;
	/// <summary>
	/// Rate limiter. _minClickInterval is 1/maxClickPerSecond, so 2 clicks per second gives 0.5 s.
	/// Each click that comes less than 0.5 s after the previous one raises the counter, and a
	/// slower click resets it to 0. With maxOverLimits at 5, the fifth fast click in a row locks
	/// the cursor. Clicks during a lock still refresh _lastClickTime, so continued clicking keeps
	/// measuring from the latest click.
	/// </summary>
	bool CheckClick(float now)
	{
		if(!canLockCursor)
			return true;
			
		if(_cursorLocked)
		{
			_lastClickTime = now;
			return false;
		}
		
		if(now - _lastClickTime < _minClickInterval)
			_overLimitsCount++;
		else
			_overLimitsCount = 0;
			
		_lastClickTime = now;
		
		if(_overLimitsCount >= maxOverLimits)
		{
			_cursorLocked = true;
			UI_Cursor.State = UI_Cursor.CursorState.Inactive;
			StartCoroutine(WaitForInactive());
			return false;
		}
		else
			return true;
	}

    /// <summary>
    /// Maps the screen point into the UI camera's space by scaling its offset from the main camera
    /// by the ratio of the orthographic sizes. For example, with a UI size of 1 and a main size of
    /// 5, an offset of 10 units becomes 2. The ray then runs along the UI camera's forward axis for
    /// up to 1000 units.
    /// </summary>
    GameObject GetUIHit(Vector2 point, int layer)
    {
        Vector3 PointFromCenter = _mainCam.ScreenToWorldPoint(point);
        UIRoot root = GUIManager.guiRoot.GetComponent<UIRoot>();
        Vector3 fromMainCamToPoint = PointFromCenter - _mainCam.transform.position;
        RaycastHit hit = new RaycastHit();

        float orthoSizeRatio = _uiCamera.orthographicSize / _mainCam.orthographicSize;
        Ray ray = new Ray(_uiCamera.transform.position + fromMainCamToPoint * orthoSizeRatio, _uiCamera.transform.forward);
        if (Physics.Raycast(ray, out hit, 1000f, layer))
            return hit.collider.gameObject;

        return null;
    }

    GameObject GetSceneHit(Vector2 point, int layer)
    {
        RaycastHit hit = new RaycastHit();
        Ray ray = UnityEngine.Camera.main.ScreenPointToRay(point);
        if (Physics.Raycast(ray, out hit, 1000f, layer))
            return hit.collider.gameObject;

        return null;
    }

    /// <summary>
    /// UI hits take priority over scene hits. Both tests use only the Default layer.
    /// </summary>
    GameObject RevealCurrentObject(Vector2 point)
    {
        GameObject go = GetUIHit(point, 1 << LayerMask.NameToLayer("Default"));
        if (go != null)
            return go;

        go = GetSceneHit(point, 1 << LayerMask.NameToLayer("Default"));
        if (go != null)
            return go;

        return null;
    }

    void ProcessClick()
    {
        if (onClickCallback != null)
            onClickCallback(_currentObject);

        // OnClick is sent only when the pointer was over the same object on the previous frame.
        // The callback, by contrast, runs even when the target is null.
        if (_currentObject != null && _currentObject == _prevObject)
            _currentObject.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }

    void ProcessDoubleClick()
    {
        if (_currentObject != null && _currentObject == _prevObject)
            _currentObject.SendMessage("OnDoubleClick", null, SendMessageOptions.DontRequireReceiver);
    }

    void ProcessTouch(TouchTracker input)
	{
		// Only the left-button slot drives presses and clicks.
		int touchId = (int)MBtnID.Left;
		
		if(input.GetActiveStatus(touchId))
		{
            Vector2 position = input.GetPosition(touchId);
			Vector2 delta = input.GetSwipeDeltaVector(touchId);
            _currentObject = RevealCurrentObject(position);

            switch (input.GetPhase(touchId))
			{
				case TouchPhase.Began :
					if(onPressCallback != null)
						onPressCallback(_currentObject);

                    break;

				case TouchPhase.Moved :
                    break;

				case TouchPhase.Ended:
				case TouchPhase.Canceled :
					if(onReleaseCallback != null)
						onReleaseCallback(_currentObject);

                    // A release counts as a click only if the pointer moved less than
                    // positionThreshold from where the press began. The distance is compared
                    // squared, so 5 pixels becomes 25. A drag exits here before the click time is
                    // updated.
                    Vector2 dv = input.GetDistanceVector(touchId);
                    if (dv.sqrMagnitude > _positionThresholdSqr)
                        break;

                    float now = Time.unscaledTime;

                    // This is measured before CheckClick overwrites _lastClickTime. A release
                    // within 0.25 s of the previous click becomes a double-click instead of a
                    // click, as long as the rate limiter lets it through.
                    bool isDoubleClick = now - _lastClickTime < DOUBLECLICK_INTERVAL;
                    if (CheckClick(now))
                    {
                        if (isDoubleClick)
                            ProcessDoubleClick();
                        else
                            ProcessClick();
                    }
                    _lastClickTime = now;
					break;

                case TouchPhase.Stationary:
                    break;
			}
		}
	}
	
	void ProcessNoMouseBtn(TouchTracker input)
	{
	}
	
	void OnInput(TouchTracker input)
	{
		// When the scene is not ready, the frame is skipped without updating _prevObject.
		if(!SceneManager.IsReady())
			return;

        // The cameras are found lazily on the first ready frame. The UI camera is the first camera
        // whose culling mask includes the GUI layer, and its UICamera is made to read the pointer
        // position from UI_Cursor.
        if (_mainCam == null || _uiCamera == null)
        {
            _mainCam = Camera.main;
            Camera[] cameras = Camera.allCameras;
            int iGUIMask = 1 << LayerMask.NameToLayer("GUI");
            foreach (Camera cam in cameras)
            {
                if((cam.cullingMask & iGUIMask) == iGUIMask)
                {
                    _uiCamera = cam;
                    _uiCamera.GetComponent<UICamera>().onGetMousePosition = GetMousePosition;
                    break;
                }
            }

            _distFromMainCamToUI = _uiCamera.transform.position - _mainCam.transform.position;
        }

        // Must come before ProcessTouch, which overwrites _currentObject. The click checks compare
        // against this value.
        _prevObject = _currentObject;

        ProcessTouch(input);

		if(TouchTracker.UseMouse)
			ProcessNoMouseBtn(input);
	}
    
    Vector3 GetMousePosition()
    {
        return UI_Cursor.Position;
    }
    
    void Start()
	{
		_instance = this;
		
		_cursorLocked = false;
		_overLimitsCount = 0;
		// Guards against division by zero. A non-positive maxClickPerSecond is treated as 0.01,
		// which gives a 100 s interval.
		_minClickInterval = 1f / (maxClickPerSecond > 0 ? maxClickPerSecond : 0.01f);
		_lastClickTime = 0f;
        _uiCamera = null;
        _mainCam = null;

        _positionThresholdSqr = positionThreshold * positionThreshold;

        TouchTracker.AddInputHandler(OnInput);
        TouchTracker.SetOnGetMousePositionHandler(GetMousePosition);
    }

    void OnDestroy()
	{
		_cursorLocked = false;
		_overLimitsCount = 0;
		_lastClickTime = 0f;

        TouchTracker.RemoveInputHandler(OnInput);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            SceneManager.Instance().OnEsc();
    }
}

}
