/*
 * A clickable, hoverable element gated by one _ready flag. The flag is cleared by Init and Close,
 * set once the open animation finishes, and cleared again by each accepted click or hover until
 * the matching end method restores it. Clicks or hovers that arrive while it is not ready are
 * dropped. Keyboard triggers, checked each frame in Update, broadcast OnClick so they follow the
 * same path as a mouse click.
 */
using UnityEngine;

public class UI_Button : UI_Element {
	public delegate void OnClickDelegate();
	public delegate void OnHoverDelegate(bool isOver);
	public delegate void OnSetActiveDelegate(bool isActive);

	public enum KeyActivateMode {
		Hold,
		Down,
		Up,
	}

	public class KeyInfo {
		public KeyCode[] keys;
		public KeyActivateMode mode = KeyActivateMode.Up;

		public KeyInfo() {
			mode = KeyActivateMode.Up;
			keys = new KeyCode[0];
		}

		public KeyInfo(KeyCode[] keyCodes) {
			mode = KeyActivateMode.Up;
			keys = keyCodes;
		}

		public KeyInfo(KeyCode[] keyCodes, KeyActivateMode triggerMode) {
			mode = triggerMode;
			keys = keyCodes;
		}

		/// <summary>
		/// Returns true if any listed key passes the mode's input test this frame; an empty key
		/// list never triggers.
		/// </summary>
		public bool CheckKeys() {
			switch(mode) {
			case KeyActivateMode.Up:
				foreach(KeyCode key in keys) {
					if(Input.GetKeyUp(key)) {
						return true;
					}
				}
				break;
			case KeyActivateMode.Down:
				foreach(KeyCode key in keys) {
					if(Input.GetKeyDown(key)) {
						return true;
					}
				}
				break;
			case KeyActivateMode.Hold:
				foreach(KeyCode key in keys) {
					if(Input.GetKey(key)) {
						return true;
					}
				}
				break;
			}
			return false;
		}
	}

	protected bool _ready;
	protected bool _lastIsOver;

	public OnClickDelegate onClickCallback;
	public OnHoverDelegate onHoverCallback;
	public OnSetActiveDelegate onSetActiveCallback;
	public KeyInfo triggerKeys;

	protected virtual bool CheckHoverOnClickEnd {
		get {
			return true;
		}
	}

	protected virtual bool CheckHoverOnHoverEnd {
		get {
			return true;
		}
	}

	protected virtual void OnClickEnd() {
		_ready = true;
		_lastIsOver = _isOver;

		// If the pointer is still over the button, the hover is replayed now that input is
		// accepted again.
		if(_isOver && CanListenOnHover() && CheckHoverOnClickEnd) {
			OnHoverHandler(_isOver);
		}

		if(onClickCallback != null) {
			onClickCallback();
		}
	}

	protected virtual void OnHoverEnd() {
		_ready = true;

		if(onHoverCallback != null) {
			onHoverCallback(_lastIsOver);
		}

		// A hover state that changed meanwhile is handled again.
		if(_isOver == _lastIsOver) {
			return;
		}
		_lastIsOver = _isOver;
		if(CanListenOnHover() && CheckHoverOnHoverEnd) {
			OnHoverHandler(_isOver);
		}
	}

	protected virtual void OnOpenEnd() {
		// Unsubscribes itself, so it runs once for each OpenHandler call.
		onOpenFinished -= OnOpenEnd;
		_ready = true;
	}

	protected override void InitHandler() {
		_ready = false;
	}

	protected override void OpenHandler() {
		onOpenFinished += OnOpenEnd;
	}

	protected override void CloseHandler() {
		_ready = false;
	}

	protected override void SetActiveHandler(bool active) {
		if(onSetActiveCallback != null) {
			onSetActiveCallback(active);
		}
	}

	protected override void OnClickHandler() {
		if(!_ready) {
			return;
		}
		_ready = false;
		
		OnClickEnd();
	}

	protected override void OnHoverHandler(bool isOver) {
		if(!_ready) {
			return;
		}
		_ready = false;
		_lastIsOver = isOver;

		if(isOver) {
			OnHoverEnd();
		} else {
			OnHoverEnd();
		}
	}

	public override bool CanListenOnClick() {
		return _ready;
	}

	public override bool CanListenOnHover() {
		return _ready;
	}

	private void Update() {
		// A null or empty triggerKeys turns keyboard activation off.
		if(triggerKeys == null || triggerKeys.keys.Length == 0) {
			return;
		}

		// Keys count only while the element is active; BroadcastMessage also reaches its children.
		if(triggerKeys.CheckKeys() && IsActive()) {
			BroadcastMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
