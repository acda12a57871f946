/*
 * Pans an orthographic camera, found on this object or its children, by single-finger swipes, and
 * fits its size to the screen's aspect ratio. The static Init must run first. It finds the one
 * instance, records the camera's starting size and position, applies the current resolution, and
 * subscribes to touch input and resolution changes. Cleanup removes those subscriptions. Each
 * resolution change rescales the camera and recomputes the limits that Move keeps it within. On
 * release, Stopping carries the last swipe velocity on and winds it down to zero.
 */
using UnityEngine;
using System.Collections;

public class CameraBehaviour : MonoBehaviour
{
	public float baseScreenRateW = 4f;
	public float baseScreenRateH = 3f;
	public Vector2 baseCameraShiftCoefs = Vector2.zero;
	private float _baseScreenRate = 1.333333f;
	private float _coefRate = 1f;

	public float speed = 0.5f;
	public float speedCoefOnMoving = 1f;
	public float speedCoefOnStopping = 1f;
	public float speedLimit = 0.1f;

	public float deadZone = 0.1f;
	public float stopTime = 1f;

	private Camera _cam;
	private float _baseCameraSize;

	private Vector3 _baseCameraLocalPosition = Vector3.zero;
	/// <summary>
	/// These are symmetric pan bounds for the camera's local x and y, recomputed on every
	/// resolution change, and Min is always the negation of Max.
	/// </summary>
	public Vector2 _cameraMoveLimitMin = Vector2.zero;
	public Vector2 _cameraMoveLimitMax = Vector2.zero;
	private Vector2 _moveVector = Vector3.zero;

	private bool _moving;
	private Coroutine stoppingCoroutine;

	private bool _usePlayerInput;

	/// <summary>
	/// This reads and writes through Instance, so Init must have run. InitLocal sets it to false,
	/// so swipes do nothing until something turns it on.
	/// </summary>
	public static bool UsePlayerInput
	{
		get { return Instance._usePlayerInput; }
		set { Instance._usePlayerInput = value; }
	}

	/// <summary>
	/// With the default 4:3 base on a 1920x1080 screen, the coefficient is 1.333 / 1.778 = 0.75.
	/// The orthographic size becomes 0.75 of the original, and the camera shifts by 0.125 ×
	/// baseCameraShiftCoefs.y on y. The limits are the absolute values of that new position, so the
	/// camera can pan as far as its mirrored position on each axis.
	/// </summary>
	void OnResolutionChange(int width, int height, int refreshRate)
	{
		//calc screen rate
		float screenRate = (float)width / (float)height;

		//calc & apply coef rate
		_coefRate = _baseScreenRate / screenRate;

		//edit camera size
		_cam.orthographicSize = _coefRate * _baseCameraSize;

		//add empty area
		_cam.transform.localPosition = _baseCameraLocalPosition + Vector3.up * baseCameraShiftCoefs.y * (1f - _coefRate) * 0.5f;

		//calc limits
		_cameraMoveLimitMax.Set(Mathf.Abs(_cam.transform.localPosition.x), Mathf.Abs(_cam.transform.localPosition.y));
		_cameraMoveLimitMin = _cameraMoveLimitMax * (-1f);
	}

	/// <summary>
	/// Each axis is tested on its own. If the step would leave the limits on that axis, the axis
	/// keeps its current value instead of being clamped to the edge, and the other axis still
	/// moves.
	/// </summary>
	private void Move(float smoothCoef)
	{
		var pos = _cam.transform.localPosition + (Vector3)_moveVector*Time.deltaTime*smoothCoef;
		if (pos.x < _cameraMoveLimitMin.x || pos.x > _cameraMoveLimitMax.x)
			pos.x = _cam.transform.localPosition.x;
		if (pos.y < _cameraMoveLimitMin.y || pos.y > _cameraMoveLimitMax.y)
			pos.y = _cam.transform.localPosition.y;
		_cam.transform.localPosition = pos;
	}

	private static CameraBehaviour _instance;
	public static CameraBehaviour Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// The coefficient starts at speedCoefOnStopping and drops by deltaTime / stopTime each frame
	/// while _moveVector stays fixed. With a coefficient of 1 and stopTime 1, the drift fades
	/// linearly over about one second.
	/// </summary>
	IEnumerator Stopping()
	{
		var coef = speedCoefOnStopping;
		while (coef > 0f)
		{
			Move(coef);
			yield return new WaitForEndOfFrame();
			coef -= Time.deltaTime/stopTime;
		}
	}

	void OnInput(InputCustom.TouchTracker input)
	{
		if (!UsePlayerInput)
		{
			return;
		}

		if (input.touchCount == 1 && input.GetActiveStatus(0))
		{
			var touchPhase = input.GetPhase(0);
			switch (touchPhase)
			{
				case TouchPhase.Began:
				{
					_moveVector = Vector2.zero;
					if (stoppingCoroutine != null)
						StopCoroutine(stoppingCoroutine);
					break;
				}
				case TouchPhase.Moved:
				{
					// deadZone is multiplied by Screen.dpi, so it is given in inches, and squared
					// lengths are compared. Once _moving is set, the dead zone is not checked
					// again until the touch ends.
					if (!_moving && input.GetDistanceVector(0).sqrMagnitude < deadZone*Screen.dpi*deadZone*Screen.dpi)
					{
						break;//swipe pixels
					} 
					_moving = true;
					_moveVector = - input.GetSwipeDeltaVector(0, 1f) * speed;
					_moveVector.x = Mathf.Clamp(_moveVector.x, -speedLimit, speedLimit);
					_moveVector.y = Mathf.Clamp(_moveVector.y, -speedLimit, speedLimit);
					_moveVector *= Screen.dpi;
					Move(speedCoefOnMoving);
					break;
				}
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
				{
					_moving = false;
					if (_moveVector != Vector2.zero)
					{
						stoppingCoroutine = StartCoroutine(Stopping());
					}
					break;
				}
			}
		}
	}

	private void InitLocal()
	{
		UsePlayerInput = false;
		_cam = GetComponentInChildren<Camera>();
		_baseCameraSize = _cam.orthographicSize;
		_baseCameraLocalPosition = _cam.transform.localPosition;
		_baseScreenRate = baseScreenRateW/baseScreenRateH;
		OnResolutionChange(Screen.width, Screen.height, Screen.currentResolution.refreshRate);
		InputCustom.TouchTracker.AddInputHandler(OnInput);
		Messenger.AddListener<int, int, int>(GameEvent.OnChangeResolution.ToString(), OnResolutionChange);
	}

	private void CleanupLocal()
	{
		InputCustom.TouchTracker.RemoveInputHandler(OnInput);
		if (Messenger.ContainsEvent(GameEvent.OnChangeResolution.ToString()))
		{
			Messenger.RemoveListener<int, int, int>(GameEvent.OnChangeResolution.ToString(), OnResolutionChange);
		}
	}

	public static void Init()
	{
		_instance = FindObjectOfType<CameraBehaviour>();
		_instance.InitLocal();
	}

	public static void Cleanup()
	{
		_instance.CleanupLocal();
		_instance = null;
	}
}
