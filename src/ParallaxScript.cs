/*
 * Pans a set of parallax layers through touch drags or scripted moves, tracking one offset in
 * inches. That offset is limited to half of slideLength divided by screen dpi. Each step turns the
 * offset into a fraction of that limit and passes the fraction, negated and scaled, to every
 * layer. Each layer then shifts from its start position by its own parallaxOffset and can also
 * scale. Static Init must run first: it finds the scene instance, caches the main camera,
 * initialises layers, applies the resolution and subscribes to input and resolution events, while
 * Cleanup undoes this. Drags, target, waypoint and ellipse coroutines, and an easing stop all
 * share _moveVector, _currentOffset and _lastSpeedCoef.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System;
using MathBase;

public class ParallaxScript : MonoBehaviour
{
	private static ParallaxScript _instance;
	public static ParallaxScript Instance { get { return _instance; } }
	
	
	/// <summary>
	/// Squared inches, so scripted moves count as arrived within about 0.14 inch.
	/// </summary>
	private const float SQRMAGNITUDE_MIN = 0.02f;
	
	public delegate void OnStopDelegate();
	
	public bool useParallax = true;
	
	/// <summary>
	/// Aspect ratio the camera size was set up for; OnResolutionChange compares it with the real
	/// screen.
	/// </summary>
	public Vector2 baseScreenRate = new Vector2(4.0f, 3.0f);
	
	/// <summary>
	/// Full pan range in screen pixels; half of it divided by dpi is the inch limit _maxOffset.
	/// </summary>
	public Vector2 slideLength = new Vector2(500, 500);
	
	public float offsetScaleFactor = 1.0f;
	
	public float speed = 1.0f;
	
	public float speedLimit = 4.0f;
	
	/// <summary>
	/// Inches a drag must travel before panning starts.
	/// </summary>
	public float deadZone = 0.1f;
	
	/// <summary>
	/// Seconds the easing stop takes to fall from the last speed coefficient to zero.
	/// </summary>
	public float stopTime = 1.0f;
	
	public float allowedMistakeOffset = 0.2f;
	
	public OnStopDelegate onStop;
	
	public ParallaxLayer[] layers;
	
	
	
	private Vector2 _maxOffset;
	private Vector2 _currentOffset;
	/// <summary>
	/// Velocity in inches per second; Move multiplies it by deltaTime and a speed coefficient.
	/// </summary>
	private Vector2 _moveVector = Vector3.zero;
	private Coroutine stoppingCoroutine;
	private Coroutine movingCoroutine;	
	private bool _moving = false;
	private float _baseScreenRate = 1.333333f;
	private float _rateCoef = 1.0f;
	
	private Camera _cam;
	private float _baseCameraSize;
	
	private Vector2 _axesCoef = new Vector2(1, 1);
	private Vector2 _addOffset = new Vector2(0, 0);
	private bool _usePlayerInput;
	private int _playerInputLockCount;
	
	/// <summary>
	/// Counted switch: each false adds a lock and each true removes one, never going below zero,
	/// and the flag turns true only when no locks remain. Starting from InitLocal's count of 0,
	/// false gives 1 and off, then true gives 0 and on; false, false, true leaves 1 and off. The
	/// getter needs Init to have set the instance.
	/// </summary>
	public static bool UsePlayerInput
	{
		get
		{
			return _instance._usePlayerInput;
		}
		set
		{
			if (Instance == null) return;
			_instance._playerInputLockCount += value? -1 : 1;
			if (Instance._playerInputLockCount < 0) Instance._playerInputLockCount = 0;
			if (value && Instance._playerInputLockCount > 0) return;
			if (!value && Instance._playerInputLockCount > 1) return;
			Instance._usePlayerInput = value;
			
		}
	}
	
	public static Vector2 MinOffsetD
	{
		get { return -_instance.slideLength * 0.5f; }
	}
	
	public static Vector2 MaxOffsetD
	{
		get { return _instance.slideLength * 0.5f; }
	}
	
	/// <summary>
	/// The same bounds in inches, matching _maxOffset.
	/// </summary>
	public static Vector2 MinOffsetI
	{
		get
		{
			return -_instance.slideLength * 0.5f / Screen.dpi;
		}
	}
	
	public static Vector2 MaxOffsetI
	{
		get
		{
			return _instance.slideLength * 0.5f / Screen.dpi;
		}
	}
	
	private float _lastSpeedCoef = 1.0f;
	
	/// <summary>
	/// Eases out linearly: with coef 1 and stopTime 1, step is 1, so about 60 frames at 60 fps.
	/// Frames with zero deltaTime are waited out without reducing coef.
	/// </summary>
	IEnumerator Stopping()
	{
		float coef = _lastSpeedCoef;
		float step = coef/stopTime;
		while (coef > 0.0f)
		{
			if (Time.deltaTime == 0)
			{
				yield return null;
				continue;
			}
			Move(coef);
			yield return new WaitForEndOfFrame();
			coef -= step * Time.deltaTime;
		}
		stoppingCoroutine = null;
	}	
	
	void OnResolutionChange(int width, int height, int refreshRate)
	{
		_maxOffset = slideLength * 0.5f;
		_maxOffset /= Screen.dpi;
		// Example: base 4:3 (1.333) on a 16:9 screen (1.778) gives _rateCoef 0.75, so the
		// orthographic size shrinks to 0.75 of its base value.
		float sr = (float)width/(float)height;
		_rateCoef = _baseScreenRate / sr;
		
		_cam.orthographicSize = _rateCoef * _baseCameraSize;
		
		_axesCoef.x = 1.0f;
		_axesCoef.y = 1.0f/_rateCoef;
		// Padding only grows on screens wider than the base aspect: in the 16:9 case y becomes
		// (1.333 - 1) * 0.5 ≈ 0.167. x is always 0, and narrower screens clamp to 0.
		_addOffset.x = Mathf.Clamp01(_axesCoef.x - 1.0f);
		_addOffset.y = Mathf.Clamp01(_axesCoef.y - 1.0f);
		_addOffset *= 0.5f;
		
		// Projects one vertical world unit to screen to get pixels per unit, which converts the
		// screen-height fraction into world units.
		Vector3 p1 = new Vector3(0, 0, 0);
		Vector3 p2 = new Vector3(0, 1, 0);
		Vector3 sp1 = _cam.WorldToScreenPoint(p2);
		Vector3 sp2 = _cam.WorldToScreenPoint(p1);
		Vector3 dp = sp1-sp2;
		
		_addOffset *= (1.0f / dp.y);
		_addOffset.x *= Screen.width;
		_addOffset.y *= Screen.height;
		
		Vector2 cur;
		cur.x = _currentOffset.x / _maxOffset.x;
		cur.y = _currentOffset.y / _maxOffset.y;
		// Reapplies the current offset so the layers pick up the new padding and limits at once.
		foreach (var layer in layers)
			layer.Move( - cur * offsetScaleFactor, _addOffset );
		
		Messenger.Broadcast(GameEvent.OnMainCameraChanged.ToString());
	}
	
	private void OnInput(InputCustom.TouchTracker input)
	{
		if (!useParallax)
			return;
		if (!UsePlayerInput)
			return;
		// Only the first touch pans.
		if (input.GetActiveStatus(0)) 
		{
			{
				TouchPhase phase = input.GetPhase(0);
				switch (phase)
				{
				case TouchPhase.Began:
					_moveVector = Vector2.zero;
					StopRoutine(ref stoppingCoroutine);
					break;
				case TouchPhase.Moved:
					if (!_moving)
					{
						// Until a drag passes the dead zone, moves are ignored; after that every
						// move counts until the touch ends.
						if (input.GetDistanceVector(0).sqrMagnitude < deadZone * Screen.dpi * deadZone * Screen.dpi)
							break;
					}
					_moving = true;
					// The pixel swipe delta becomes inches per second; each axis is capped at
					// ±speedLimit.
					_moveVector = - input.GetSwipeDeltaVector(0, 1f) / Screen.dpi * speed;
					_moveVector.x = Mathf.Clamp(_moveVector.x, -speedLimit, speedLimit);
					_moveVector.y = Mathf.Clamp(_moveVector.y, -speedLimit, speedLimit);
					Move(1.0f);
					break;
				case TouchPhase.Stationary:
					// A pause zeroes velocity, so lifting the finger afterwards starts no easing
					// stop.
					_moveVector = Vector2.zero;
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					OnStopMoving();
					break;
				}
			}
		}		
	}
	
	/// <summary>
	/// Integrates velocity, then clamps each axis only on the side it is heading toward, using
	/// Unity's Sign, where zero counts as positive. Example: limit 2, offset 1.9, velocity 3, dt
	/// 0.05 and coef 1 gives 2.05, which is clamped to 2.
	/// </summary>
	void Move(float speedCoef)
	{
		_lastSpeedCoef = speedCoef;
		Vector3 cur = _currentOffset + _moveVector * Time.deltaTime * speedCoef;
		
		float sx = Mathf.Sign(_moveVector.x);
		float sy = Mathf.Sign(_moveVector.y);
		
		if (cur.x * sx > _maxOffset.x)
			cur.x = _maxOffset.x * sx;
		if (cur.y * sy > _maxOffset.y)
			cur.y = _maxOffset.y * sy;
		_currentOffset = cur;
		
		
		Vector2 sc;
		// Layers receive a fraction from -1 to 1 of the limit.
		sc.x = _currentOffset.x / _maxOffset.x;
		sc.y = _currentOffset.y / _maxOffset.y;
		foreach (var layer in layers)
			layer.Move(- sc * offsetScaleFactor, _addOffset );
	}
	
	/// <summary>
	/// Jumps directly to an offset in inches, clamped by the offset's own sign so both sides are
	/// limited; no velocity or coroutine is touched.
	/// </summary>
	public static void SetOffset(Vector2 offset)
	{
		float sx = Mathf.Sign(offset.x);
		float sy = Mathf.Sign(offset.y);
		
		if (offset.x * sx > Instance._maxOffset.x)
			offset.x = Instance._maxOffset.x * sx;
		if (offset.y * sy > Instance._maxOffset.y)
			offset.y = Instance._maxOffset.y * sy;
		Instance._currentOffset = offset;
		
		
		Vector2 sc;
		sc.x = Instance._currentOffset.x / Instance._maxOffset.x;
		sc.y = Instance._currentOffset.y / Instance._maxOffset.y;
		foreach (var layer in Instance.layers)
			layer.Move(- sc * Instance.offsetScaleFactor, Instance._addOffset );
	}
	
	public static Vector2 GetOffset()
	{
		return Instance._currentOffset;
	}
	
	public static Vector2 GetMaxOffset()
	{
		return Instance._maxOffset;
	}
	
	
	/// <summary>
	/// A layer moves from its Init position by its parallaxOffset plus aspect padding, times the
	/// fraction. When scaleOffset is non-zero, it also grows by up to scaleOffset.
	/// </summary>
	[Serializable]
	public class ParallaxLayer
	{
		public Transform layer;
		public Vector2 parallaxOffset = new Vector2(0f, 0f);
		public Vector2 scaleOffset = new Vector2(0f, 0f);
		private Vector3 _startPos;
		private Vector3 _startScale;
		
		private Vector3 _positionOffset;
		private Vector3 _scale;
		
		/// <summary>
		/// Must run before Move, because Move positions the layer relative to what is captured
		/// here.
		/// </summary>
		public void Init()
		{
			_startPos = layer.transform.position;
			_startScale = layer.localScale;
			_positionOffset = new Vector3(0f, 0f, 0f);
			_scale = new Vector3(1f, 1f, 1f);
		}
		
		public void Move(Vector2 offsetFactor, Vector2 offsetAdd)
		{
			_positionOffset.x = offsetFactor.x * (parallaxOffset.x + offsetAdd.x);
			_positionOffset.y = offsetFactor.y * (parallaxOffset.y + offsetAdd.y);
			_positionOffset.z = 0f;
			
			layer.position = _startPos + _positionOffset;
			
			if (scaleOffset != Vector2.zero)
			{
				// Only a positive vertical fraction scales: a factor of 0.5 with scaleOffset 0.2
				// gives 1.1 times the start scale, and negative factors keep the start scale.
				float sc = Mathf.Clamp(offsetFactor.y, 0f, 1f);
				_scale.x = _startScale.x * (1f + sc * scaleOffset.x);
				_scale.y = _startScale.y * (1f + sc * scaleOffset.y);
				_scale.z = _startScale.z;
				layer.localScale = _scale;
				
			}
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Coroutine fields always hold either null or a running routine; StartRoutine stops the
	/// previous one, so each field runs at most one.
	/// </summary>
	void StopRoutine(ref Coroutine routine)
	{
		if (routine == null) return;
		StopCoroutine(routine);
		routine = null;
	}
	
	void StartRoutine(ref Coroutine routine, IEnumerator method)
	{
		StopRoutine(ref routine);
		routine = StartCoroutine(method);
	}
	
	
	/// <summary>
	/// True when the last step covered less than 90% of the intended distance on both axes (an axis
	/// with no intended motion counts as stopped), meaning a clamp stopped motion; scripted moves use
	/// this to avoid waiting forever at an edge.
	/// </summary>
	bool NullShift(Vector2 prev, Vector2 cur)
	{
		Vector2 diff = _moveVector * Time.deltaTime * _lastSpeedCoef;
		return Mathf.Abs(cur.x - prev.x) <= Mathf.Abs(diff.x)*0.9f && Mathf.Abs(cur.y - prev.y) <= Mathf.Abs(diff.y)*0.9f;
	}
	
	/// <summary>
	/// Walks up from the target's parent and returns the layer entry for the ancestor that is a
	/// direct child of this object; returns null if there is none.
	/// </summary>
	ParallaxLayer GetParallaxLayer(Transform target)
	{
		Transform p = target.parent;
		while (p != null)
		{// find layer
			Transform l = p.parent;
			
			if (l != null && l == transform)
			{// target is child of layer
				for(int i = 0; i < layers.Length; i++)
				{//match target parent with any layer
					if (layers[i].layer == p)
						return layers[i];
				}// if null layer not found
			}
			p = l;
		}//if null target has no layer parent
		return null;
	}
	
	/// <summary>
	/// Returns the inch vector from screen centre to the target, flipped per axis by its layer's
	/// parallaxOffset sign and shortened so the resulting offset stays within the limit. The debug
	/// lines appear only in the editor Scene view.
	/// </summary>
	Vector2 CalcDirectionInches(Transform target)
	{
		Vector3 worldPos = target.position;
		Vector3 camPos = _cam.WorldToScreenPoint(worldPos);
		var v = new Vector3(camPos.x - Screen.width * 0.5f, camPos.y - Screen.height * 0.5f);

		Vector3 lineStart = _cam.transform.position;
		lineStart.z = worldPos.z;
		Debug.DrawLine(lineStart, lineStart + new Vector3(v.x, v.y, 0), Color.red);
		v /= Screen.dpi;
		Debug.DrawLine(lineStart, lineStart + new Vector3(v.x, v.y, 0), Color.green);

		Vector2 mult = new Vector2(1.0f, 1.0f);
		ParallaxLayer pl = GetParallaxLayer(target);
		if (pl != null)
			mult.Set(Mathf.Sign(pl.parallaxOffset.x), Mathf.Sign(pl.parallaxOffset.y));
		
		v.x *= mult.x;
		v.y *= mult.y;
		
		Vector2 curPos = _currentOffset + new Vector2(v.x, v.y);
		
		float sx = Mathf.Sign(curPos.x);
		float sy = Mathf.Sign(curPos.y);
		if (curPos.x * sx > _maxOffset.x)
			v.x = _maxOffset.x * sx - _currentOffset.x;
		if (curPos.y * sy > _maxOffset.y)
			v.y = _maxOffset.y * sy - _currentOffset.y;
		return v;
	}
	
	
	IEnumerator ToTarget(Transform target, float speedCoef)
	{
		// The remaining distance in inches is used as velocity, so each frame covers deltaTime ×
		// speedCoef of what is left and the move slows as it closes in. For example, 2 inches,
		// coef 1 and dt 0.02 give a 0.04 inch step.
		_moveVector = CalcDirectionInches(target);
		Vector2 tgtOffset = _currentOffset + _moveVector;
		
		_moving = true;
		Vector2 prevOffset = _currentOffset;
		while((_currentOffset - tgtOffset).sqrMagnitude > SQRMAGNITUDE_MIN)
		{
			if (Time.deltaTime == 0) 
			{
				yield return null;
				continue;
			}
			Move(speedCoef);
			if (NullShift(prevOffset, _currentOffset))
				break;
			prevOffset = _currentOffset;
			
			yield return new WaitForEndOfFrame();
			// Recomputed each frame, because panning moves the target on screen.
			_moveVector = CalcDirectionInches(target);
			tgtOffset = _currentOffset + _moveVector;
		}
		_moveVector = Vector2.zero;
		StopMoving();
	}
	
	
	
	public void MoveToTarget(Transform target, float speedCoef)
	{
		if (!useParallax)
			return;
		if (target == null)
			return;
		_moveVector = Vector2.zero;
		StopRoutine(ref stoppingCoroutine);
		StartRoutine(ref movingCoroutine, ToTarget(target, speedCoef));
	}
	
	
	IEnumerator MovingByWay(Vector2[] wayPointsOffset, float speedCoef)
	{
		_moving = true;
		for (int wpIndex = 0; wpIndex < wayPointsOffset.Length; wpIndex++)
		{
			// Waypoints are in pixels; velocity is set once per leg, so each leg runs at constant
			// speed.
			Vector2 tgtOffset = wayPointsOffset[wpIndex] / Screen.dpi;
			_moveVector = tgtOffset - _currentOffset;
			
			Vector2 prevOffset = _currentOffset;
			while((_currentOffset - tgtOffset).sqrMagnitude > SQRMAGNITUDE_MIN)
			{
				if (Time.deltaTime == 0) 
				{
					yield return null;
					continue;
				}
				Move(speedCoef);
				if (NullShift(prevOffset, _currentOffset))
					break;
				
				prevOffset = _currentOffset;
				yield return new WaitForEndOfFrame();
			}
		}
		_moveVector = Vector2.zero;
		StopMoving();
	}
	
	public void MoveWaypoints(Vector2[] wayPointsOffset, float speedCoef)
	{
		if (!useParallax)
			return;
		_moveVector = Vector2.zero;
		StopRoutine(ref stoppingCoroutine);
		StartRoutine(ref movingCoroutine, MovingByWay(wayPointsOffset, speedCoef));
	}
	
	
	
	IEnumerator MovingByEllipse(float startAngle, float angleStep, float loopCount, float speedCoefOnAligning, float speedCoefOnEllipse)
	{
		angleStep = Mathf.Clamp(angleStep, -360, 360);
		_moving = true;
		// Example: loopCount 1 with angleStep 30 gives ceil(12) + 1 = 13 points, covering 0°
		// through 360°. A loopCount of 0 or less loops until stopped.
		float itersCount = loopCount > 0? Mathf.Ceil(Mathf.Abs((360 * loopCount) / angleStep)) + 1 : 0;
		for(float i = 0; itersCount == 0 || i < itersCount; i++)
		{
			float angle = Misc.ClampAngle360(startAngle + i * angleStep);
			angle *= Mathf.Deg2Rad;
			// Points lie on an ellipse whose radii are the inch limits; the first leg uses the
			// aligning speed.
			Vector2 tgtOffset = new Vector2(Mathf.Cos(angle) * _maxOffset.x, Mathf.Sin(angle) * _maxOffset.y);
			_moveVector = tgtOffset - _currentOffset;
			Vector2 prevOffset = _currentOffset;
			while((_currentOffset - tgtOffset).sqrMagnitude > SQRMAGNITUDE_MIN)
			{
				if (Time.deltaTime == 0) 
				{
					yield return null;
					continue;
				}					
				Move(i > 0? speedCoefOnEllipse : speedCoefOnAligning);
				if (NullShift(prevOffset, _currentOffset))
					break;
				
				prevOffset = _currentOffset;
				
				yield return new WaitForEndOfFrame();
			}
		}
		_moveVector = Vector2.zero;
		StopMoving();
	}
	
	public void MoveByEllipse(float startAngle, float angleStep, float loopCount, float speedCoefOnAligning, float speedCoefOnEllipse)
	{
		if (!useParallax)
			return;
		_moveVector = Vector2.zero;
		StopRoutine(ref stoppingCoroutine);
		StartRoutine(ref movingCoroutine, MovingByEllipse(startAngle, angleStep, loopCount, speedCoefOnAligning, speedCoefOnEllipse));
	}
	
	/// <summary>
	/// Only drops the reference, because callers either stop the routine first or are the routine
	/// ending. Easing starts only when velocity remains and no stop is already running.
	/// </summary>
	void OnStopMoving()
	{
		_moving = false;
		movingCoroutine = null;
		if (stoppingCoroutine == null && _moveVector != Vector2.zero)
			StartRoutine(ref stoppingCoroutine, Stopping());
	}	
	/// <summary>
	/// onStop runs after OnStopMoving and is cleared before it is called, so each callback fires at
	/// most once per move and may start another move with its own onStop.
	/// </summary>
	public void StopMoving()
	{
		StopRoutine(ref movingCoroutine);
		OnStopMoving();		
		if (onStop != null)
		{
			OnStopDelegate stopped = onStop;
			onStop = null;
			stopped();
		}
	}
	
	/// <summary>
	/// Layers are initialised before OnResolutionChange, which moves them relative to their start
	/// positions; player input starts off.
	/// </summary>
	void InitLocal()
	{
		_playerInputLockCount = 0;
		_usePlayerInput = false;
		
		_cam = Camera.main;
		_baseCameraSize = _cam.orthographicSize;
		_baseScreenRate = baseScreenRate.x/baseScreenRate.y;
		
		if ((slideLength.x == 0) || (slideLength.y == 0))
		{
			Debug.LogError("Error! Slide lenght components (x and y) must be greater than zero.");
		}
		
		foreach (ParallaxLayer layer in layers)
		{
			layer.Init();
		}
		
		OnResolutionChange(Screen.width, Screen.height, Screen.currentResolution.refreshRate);
		
		InputCustom.TouchTracker.AddInputHandler(Instance.OnInput);
		Messenger.AddListener<int, int, int>(GameEvent.OnChangeResolution.ToString(), OnResolutionChange);	
	}
	
	void CleanupLocal()
	{
		// Replaces the array with an empty one, so any later Move updates nothing.
		layers = new ParallaxLayer[0];
		onStop = null;
		StopRoutine(ref movingCoroutine);
		StopRoutine(ref stoppingCoroutine);
		InputCustom.TouchTracker.RemoveInputHandler(Instance.OnInput);
		if (Messenger.ContainsEvent(GameEvent.OnChangeResolution.ToString()))
			Messenger.RemoveListener<int, int, int>(GameEvent.OnChangeResolution.ToString(), OnResolutionChange);
		
	}
	
	
	
	/// <summary>
	/// Needs a ParallaxScript in the scene; pair each Init with Cleanup.
	/// </summary>
	public static void Init()
	{
		_instance = FindObjectOfType(typeof(ParallaxScript)) as ParallaxScript;
		_instance.InitLocal();
	}
	public static void Cleanup()
	{
		_instance.CleanupLocal();
		_instance = null;
	}
	
}
