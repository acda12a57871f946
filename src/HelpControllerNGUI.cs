/*
 * Keeps a static registry of named help tips and a queue that shows them one at a time, each tip
 * spawning a HelpElementNGUI widget from a Resources prefab. Callers register tips with
 * AddElement, then either show one directly with Show(name, ...) or append tips with AddSequence
 * and start the queue with the parameterless Show. A show request takes the shared current-element
 * slot before any delay runs. Close frees that slot, removes the queue head, then starts the next
 * head or, once the queue is empty, invokes the sequence-finished callback. Cleanup resets the
 * queue, the callback, the current element and the registry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Game;

public static class HelpControllerNGUI
{
	/// <summary>
	/// Delay in seconds before a tip appears when a caller gives none; ShowDelayed shows at once
	/// only when the delay is zero or negative.
	/// </summary>
	public const float DEFAULT_DELAY = 0.5f;

	/// <summary>
	/// Set by ShowDelayed as soon as a show is requested, before the delay elapses, so the
	/// parameterless Show will not start the queue head while another tip is pending or visible.
	/// </summary>
	private static HelpElement _currentElement = null;
	/// <summary>
	/// Keyed by element name; AddElement throws on a name already present and every name-based
	/// lookup below throws for an unknown name, so Contains is the check to make first.
	/// </summary>
	private static Dictionary<string, HelpElement> _elements = new Dictionary<string, HelpElement>();
	/// <summary>
	/// Index 0 is the head: Close removes it only when the closing tip is that head, then shows
	/// whatever has become index 0.
	/// </summary>
	private static List<HelpElement> _sequence = new List<HelpElement>();

	/// <summary>
	/// Run by Close whenever a tip finishes closing and the queue is empty afterwards, including
	/// tips shown outside the queue.
	/// </summary>
	private static Action _onSequenceFinished = null;

	[Serializable]
	public class HelpElement
	{
		/// <summary>
		/// When not empty, Show replaces _text with the string TextInterface returns for this key
		/// and locTextInsertTags.
		/// </summary>
		public string uniqueID = string.Empty;
		
		/// <summary>
		/// Set true by Close and by MarkShown, so it records that a tip has been seen; only
		/// UnmarkShown sets it back to false.
		/// </summary>
		public bool isShown = false;

		public string[] locTextInsertTags;

		[SerializeField]
		private string _name;

		[SerializeField]
		private float _minLifespan = 0f;
		public bool usePersonalMinLifespan = true;
		private float _lastShowTime;

		/// <summary>
		/// Widget spawned by the last Show; Close destroys it through HelpElementNGUI.Close.
		/// </summary>
		private HelpElementNGUI _helpElement;

		private Action _onShow;
		private Action _onClose;
		private Func<bool> _checkClose;
        
		[SerializeField]
		private Transform _target;

		[SerializeField]
		private Vector3 _targetPosition;

		/// <summary>
		/// Snapshot of position taken by Init; stays the zero vector until Init is called.
		/// </summary>
		private Vector3 _identPosition;

		[SerializeField]
		private HelpDir _direction;
        
		[TextArea]
		[SerializeField]
		private string _text;
        
		[SerializeField]
		private float _delayBeforeShow;

		/// <summary>
		/// When non-empty, Show passes these to string.Format on the resolved text, e.g. "Collect
		/// {0} coins" with {5} becomes "Collect 5 coins".
		/// </summary>
		private object[] _locTextArgs = null;

		/// <summary>
		/// True from Show until a Close that passes its guards; HelpElementNGUI.Update keeps
		/// calling Close, so a blocked close is retried each frame while checkClose returns true.
		/// </summary>
		private bool _isShowing;

		/// <summary>
		/// Leaves the target unset, the position at the zero vector and all callbacks null, so
		/// until SetData gives a place the tip spawns at the origin with HelpDir.Down.
		/// </summary>
		public HelpElement(string name, string text)
		{
			this._name = name;
			this._text = text;
			this._delayBeforeShow = DEFAULT_DELAY;
			this._direction = HelpDir.Down;
			this._isShowing = false;
		}

		public HelpElement(string name, string text, Transform target, HelpDir dir, float delayBeforeShow = DEFAULT_DELAY, Action onShow = null, Action onClose = null, Func<bool> checkClose = null)
		{
			this._name = name;
			this._text = text;
			this._target = target;
			this._direction = dir;
			this._delayBeforeShow = delayBeforeShow;
			this._onShow = onShow;
			this._onClose = onClose;
			this._checkClose = checkClose;
			this._isShowing = false;
		}

		public HelpElement(string name, string text, Vector3 position, HelpDir dir, float delayBeforeShow = DEFAULT_DELAY, Action onShow = null, Action onClose = null, Func<bool> checkClose = null)
		{
			this._name = name;
			this._text = text;
			this._targetPosition = position;
			this._direction = dir;
			this._delayBeforeShow = delayBeforeShow;
			this._onShow = onShow;
			this._onClose = onClose;
			this._checkClose = checkClose;
			this._isShowing = false;
		}

		public float minLifespan
		{
			get { return _minLifespan; }
			set {_minLifespan = value;}
		}

		public string name { get { return this._name; } }

		public Vector3 position
		{
			// A set target always wins over the stored position, here and in Show; a Vector3 given
			// through SetData is used only while _target is null.
			get { return (this._target != null ? this._target.position : this._targetPosition); }
			set
			{
				// Moves the target Transform itself when there is one, rather than the tip's
				// stored position.
				if (this._target != null)
					this._target.position = value;
				else
					this._targetPosition = value;
			}
		}

		public Vector3 identPosition { get { return this._identPosition; } }

		public void Init()
		{
			this._identPosition = this.position;
		}

		public bool isShowing { get { return _isShowing; } }

		public float delay { get { return _delayBeforeShow; } set { _delayBeforeShow = value; } }

		public void SetTextParameters(object[] args)
		{
			this._locTextArgs = args;
		}

		public void Show()
		{
			// Claims the current slot before the widget exists, so the static Show sees this tip
			// as active at once.
			_currentElement = this;
			
			this._isShowing = true;

			// Instantiate runs Awake on an active prefab, which parents the widget under the UI
			// root; its Start, which reads dir, specification and transform position to lay out
			// the box, runs later, so every assignment below lands before layout.
			this._helpElement = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUI/Help/HelpElementNGUI"))).GetComponent<HelpElementNGUI>();
			this._helpElement.dir = this._direction;
			
			this._helpElement.onShow = this._onShow;
			this._helpElement.onClose = this._onClose;

			// Text resolves in two steps: the localisation key, if any, replaces the raw text,
			// then format arguments are applied.
			string locText = this._text;
			if (!string.IsNullOrEmpty(this.uniqueID)) {
				locText = TextInterface.Get(this.uniqueID, this.locTextInsertTags);
			}
			if (this._locTextArgs != null && this._locTextArgs.Length > 0) {
				locText = string.Format(locText, this._locTextArgs);
			}
			this._helpElement.specification = locText;

			this._helpElement.checkClose = this._checkClose;
			if (this._target != null)
				this._helpElement.transform.position = this._target.transform.position;
			else
				this._helpElement.transform.position = this._targetPosition;

			this._helpElement.parent = this;

			// Unscaled time, so minLifespan counts real seconds even when the game's time scale
			// changes.
			this._lastShowTime = Time.unscaledTime;
		}

		public void ShowDelayed()
		{
			// Set before the wait so anything checking _currentElement during the delay sees this
			// tip as pending.
			_currentElement = this;

			// A zero or negative delay shows within this call; otherwise Waiter.Run is given the
			// delay, GameManager's unscaled time members and Show to call.
			if (this._delayBeforeShow <= 0)
				Show();
			else
				Waiter.Run(null, "ShowSequence", this._delayBeforeShow, Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime, null, Show);
		}

		/// <summary>
		/// Keeps the stored delay, unlike the static Show(name, ...) overloads, which overwrite it.
		/// </summary>
		public void Show(Transform target, HelpDir dir, Action onShow = null, Action onClose = null, Func<bool> checkClose = null)
		{
			this.SetData(target, dir);
			this.SetData(onShow, onClose, checkClose);

			this.ShowDelayed();
		}

		public void Show(Vector3 position, HelpDir dir, Action onShow = null, Action onClose = null, Func<bool> checkClose = null)
		{
			this.SetData(position, dir);
			this.SetData(onShow, onClose, checkClose);
			
			this.ShowDelayed();
		}

		public void Close()
		{
			// Guards: a tip not showing is ignored, and so is one closed before its minimum
			// lifespan; e.g. shown at 10.0 with minLifespan 2, a Close at 11.5 returns and one at
			// 12.0 proceeds.
			if(!this._isShowing)
			{
				return;
			}
			if(this._lastShowTime + this.minLifespan > Time.unscaledTime)
			{
				return;
			}

			this._isShowing = false;
			this.isShown = true;
			
			this._helpElement.Close();
			
			// Cleared before the queue is examined so the queue head can take the slot again
			// below.
			_currentElement = null;
			
			// Only the queue head is removed. Closing a standalone tip while a queue exists still
			// starts the queue head below, or makes it current again if it is already showing.
			if(_sequence.Count > 0 && _sequence[0] == this)
			{
				_sequence.RemoveAt(0);
			}

			if(_sequence.Count > 0)
			{
				// A head that is already up only regains the current slot instead of spawning a
				// second widget.
				if(_sequence[0].isShowing)
					_currentElement = _sequence[0];
				else
					_sequence[0].ShowDelayed();
			}
			else
			{
				if(_onSequenceFinished != null)
				{
					_onSequenceFinished();
				}
			}
		}

		public void SetData(Transform target, HelpDir dir)
		{
			this._target = target;
			this._direction = dir;
		}

		/// <summary>
		/// Leaves _target as it is; the position getter and Show prefer a non-null target, so this
		/// position takes effect only for tips with no target.
		/// </summary>
		public void SetData(Vector3 position, HelpDir dir)
		{
			this._targetPosition = position;
			this._direction = dir;
		}

		/// <summary>
		/// Replaces all three callbacks, so passing null clears one set earlier.
		/// </summary>
		public void SetData(float delayBeforeShow, Action onShow, Action onClose, Func<bool> checkClose)
		{
			this._delayBeforeShow = delayBeforeShow;
			this._onShow = onShow;
			this._onClose = onClose;
			this._checkClose = checkClose;
		}

		public void SetData(Action onShow, Action onClose, Func<bool> checkClose)
		{
			this._onShow = onShow;
			this._onClose = onClose;
			this._checkClose = checkClose;
		}
	}

	/// <summary>
	/// Callback and queue are cleared first, so the Close calls below neither advance the queue nor
	/// fire the sequence-finished callback.
	/// </summary>
	public static void Cleanup()
	{
		_onSequenceFinished = null;
		_currentElement = null;
		_sequence.Clear();

		List<HelpElement> elements = new List<HelpElement>(_elements.Values);
		for(int i = 0, count = elements.Count; i < count; ++i)
		{
			if(!elements[i].isShowing)
				continue;

			elements[i].Close();
		}
		elements.Clear();

		_elements.Clear();
	}

	public static bool Contains(string name)
	{
		return _elements.ContainsKey(name);
	}

	public static HelpElement currentElement
	{
		get { return _currentElement; }
	}

	public static int sequenceSize 
	{ 
		get { return _sequence.Count; }
	}

	/// <summary>
	/// Iterates a copy of the values, so the callback may add or remove registry entries without
	/// breaking enumeration; a null callback does nothing.
	/// </summary>
	public static void ProcessHelps(Action<HelpElement> processHelpMethod)
	{
		if(processHelpMethod == null)
			return;

		List<HelpElement> elements = new List<HelpElement>(_elements.Values);
		for(int i = 0, count = elements.Count; i < count; ++i)
		{
			processHelpMethod(elements[i]);
		}
	}

	public static void SetOnSequenceFinished(Action onSequenceFinished)
	{
		_onSequenceFinished = onSequenceFinished;
	}

	public static Vector3 GetPositionOf(string name)
	{
		return _elements[name].position;
	}

	public static Vector3 GetIdentPositionOf(string name)
	{
		return _elements[name].identPosition;
	}

	public static void SetPositionOf(string name, Vector3 position)
	{
		_elements[name].position = position;
	}

	public static void SetTextParameters(string name, object[] args)
	{
		_elements[name].SetTextParameters(args);
	}

	public static bool IsShown(string name)
	{
		return _elements[name].isShown;
	}

	public static void MarkShown(string name)
	{
		Debug.Log(name + ": Mark shown");
		_elements[name].isShown = true;
	}

	public static void UnmarkShown(string name)
	{
		_elements[name].isShown = false;
	}

	public static void AddElement(HelpElement element)
	{
		// Registers under element.name; a duplicate name throws and leaves the existing entry in
		// place.
		_elements.Add(element.name, element);
	}

	public static void AddElement(string name, string text)
	{
		_elements.Add(name, new HelpElement(name, text));
	}

	public static void AddElement(string name,
	                              string text, 
	                              Transform target, 
	                              HelpDir dir,
	                              float delayBeforeShow = DEFAULT_DELAY,
	                              Action onShow = null, 
	                              Action onClose = null,
	                              Func<bool> checkClose = null)
	{
		_elements.Add(name, new HelpElement(name, text, target, dir, delayBeforeShow, onShow, onClose, checkClose));
	}

	public static void AddElement(string name, 
	                              string text, 
	                              Vector3 position, 
	                              HelpDir dir,
	                              float delayBeforeShow = DEFAULT_DELAY,
	                              Action onShow = null, 
	                              Action onClose = null,
	                              Func<bool> checkClose = null)
	{
		_elements.Add(name, new HelpElement(name, text, position, dir, delayBeforeShow, onShow, onClose, checkClose));
	}

	/// <summary>
	/// AddSequence overloads only configure the element and append it; nothing appears until the
	/// parameterless Show runs or a Close advances the queue. Overloads without a delay keep the
	/// element's stored delay, and those without a target keep its stored target and direction.
	/// </summary>
	public static void AddSequence(HelpElement element, 
	                               Transform target, 
	                               HelpDir dir, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(target, dir);
		element.SetData(delayBeforeShow, onShow, onClose, checkClose);

		// An element may be appended more than once; each addition is a separate queue entry.
		_sequence.Add(element);
	}

	public static void AddSequence(HelpElement element, 
	                               Vector3 targetPosition, 
	                               HelpDir dir, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(targetPosition, dir);
		element.SetData(delayBeforeShow, onShow, onClose, checkClose);
		
		_sequence.Add(element);
	}

	public static void AddSequence(HelpElement element, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(delayBeforeShow, onShow, onClose, checkClose);

		_sequence.Add(element);
	}

	public static void AddSequence(HelpElement element, 
	                               Transform target, 
	                               HelpDir dir, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(target, dir);
		element.SetData(onShow, onClose, checkClose);
		
		_sequence.Add(element);
	}
	
	public static void AddSequence(HelpElement element, 
	                               Vector3 targetPosition, 
	                               HelpDir dir, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(targetPosition, dir);
		element.SetData(onShow, onClose, checkClose);
		
		_sequence.Add(element);
	}
	
	public static void AddSequence(HelpElement element, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		element.SetData(onShow, onClose, checkClose);
		
		_sequence.Add(element);
	}
	
	public static void AddSequence(string name, 
	                               Transform target, 
	                               HelpDir dir, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		// Name overloads look the element up in the registry and throw for an unknown name.
		AddSequence(_elements[name], target, dir, delayBeforeShow, onShow, onClose, checkClose);
	}
	
	public static void AddSequence(string name, 
	                               Vector3 targetPosition, 
	                               HelpDir dir, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		AddSequence(_elements[name], targetPosition, dir, delayBeforeShow, onShow, onClose, checkClose);
	}
	
	public static void AddSequence(string name, 
	                               float delayBeforeShow = DEFAULT_DELAY,
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		AddSequence(_elements[name], delayBeforeShow, onShow, onClose, checkClose);
	}
	
	public static void AddSequence(string name, 
	                               Transform target, 
	                               HelpDir dir, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		AddSequence(_elements[name], target, dir, onShow, onClose, checkClose);
	}
	
	public static void AddSequence(string name, 
	                               Vector3 targetPosition, 
	                               HelpDir dir, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		AddSequence(_elements[name], targetPosition, dir, onShow, onClose, checkClose);
	}
	
	public static void AddSequence(string name, 
	                               Action onShow = null, 
	                               Action onClose = null,
	                               Func<bool> checkClose = null)
	{
		AddSequence(_elements[name], onShow, onClose, checkClose);
	}

	public static void Show()
	{
		// Starts the queue head only when no tip is current or pending; otherwise the head waits
		// for the current tip's Close.
		if(_currentElement != null || _sequence.Count == 0)
			return;

		_sequence[0].ShowDelayed();
	}

	/// <summary>
	/// Shows the named tip after delayBeforeShow.
	/// </summary>
	public static void Show(string name, 
	                        Transform target, 
	                        HelpDir dir, 
	                        float delayBeforeShow = DEFAULT_DELAY,
	                        Action onShow = null, 
	                        Action onClose = null,
	                        Func<bool> checkClose = null)
	{
		// Bypasses the queue and the current-slot check: ShowDelayed takes the slot even if
		// another tip is showing, and this call overwrites the delay and all callbacks.
		HelpElement element = _elements[name];
		element.SetData(target, dir);
		element.SetData(delayBeforeShow, onShow, onClose, checkClose);
		
		element.ShowDelayed();
	}

	public static void Show(string name, 
	                        Vector3 position, 
	                        HelpDir dir, 
	                        float delayBeforeShow = DEFAULT_DELAY,
	                        Action onShow = null, 
	                        Action onClose = null,
	                        Func<bool> checkClose = null)
	{
		HelpElement element = _elements[name];
		element.SetData(position, dir);
		element.SetData(delayBeforeShow, onShow, onClose, checkClose);
		
		element.ShowDelayed();
	}

	public static bool IsShowing(string name)
	{
		return _elements[name].isShowing;
	}
}
