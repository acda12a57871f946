/*
 * Base component for a UI element that fades in and out through its FadableObject and links to
 * other elements in two ways: children found under its transform at Init, and inherits that must
 * finish closing before it does. Init walks the hierarchy, gathers colliders and the nearest
 * nested elements, and initializes those children recursively. Open and Close set guard flags,
 * then DoOpen/DoClose run the subclass handler, broadcast an event, tween alpha and start a Waiter
 * under a named key whose completion calls OnOpenFinished or OnCloseFinished. Each direction stops
 * the other's pending keys, and the finish methods fire one-shot delegates and then clear them.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(FadableObject))]
public abstract class UI_Element : MonoBehaviour {
  // VARIABLES //////////////////////////////////////////////////////////////

  protected const string
    ONOPEN = "OnOpenElementFinish",
    ONOPENDELAYED = "OpenDelayed",
    ONCLOSE = "OnCloseElementFinish",
    ONHOVERHOLD = "OnHoverHold";

  /// <summary>
  /// Fired once when the current open finishes, then set to null; Init and OnDestroy also clear it,
  /// so a caller must subscribe again for each open.
  /// </summary>
  public UI_Delegates.VoidDelegate onOpenFinished;
  /// <summary>
  /// Same one-shot rule, but the handler receives the finishing element, so one handler can serve
  /// several elements.
  /// </summary>
  public UI_Delegates.VoidElementDelegate onOpenFinished_ArgElement;

  public UI_Delegates.VoidDelegate onCloseFinished;
  /// <summary>
  /// OnInheritClosed is attached here by a master's DoClose to learn when this element's close is
  /// complete.
  /// </summary>
  public UI_Delegates.VoidElementDelegate onCloseFinished_ArgElement;

  /// <summary>
  /// Enabled colliders on this element's own subtree, stopping at nested elements; SetActive
  /// toggles exactly these.
  /// </summary>
  List<UnityEngine.Collider> _colliders;
  /// <summary>
  /// Nearest nested elements found at Init plus any added through AddChild or the parent setter.
  /// </summary>
  List<UI_Element> _children;
  UI_Element _parent;
  /// <summary>
  /// Elements that DoClose closes first; this element's own close waits until all of them have
  /// finished.
  /// </summary>
  List<UI_Element> _inherits;
  UI_Element _master;
  /// <summary>Dependents that DoClose closed and that have not finished closing yet.</summary>
  int _inheritsClosing;

  bool _isInitialized;
  protected bool _isOver;

  bool _opening, _closing;

  public enum ElementEvent {
    Element_Init,
    Element_Open,
    Element_Close
  }
  //.......................................................................
  public enum TimeMode {
    Scaled,
    Unscaled,
    Gameplay
  }
  //.......................................................................
  public TimeMode timeMode = TimeMode.Unscaled;

  /// <summary>
  /// Copies of alphaOnOpen and alphaOnClose, refreshed in DoOpen and DoClose, so inspector edits
  /// take effect on the next open or close.
  /// </summary>
  protected float
    _targetAlphaOnOpen,
    _targetAlphaOnClose;
  /// <summary>
  /// Set by the parent's GatherElements to the child's activeSelf at that moment; false keeps
  /// OpenChildren/CloseChildren from driving this element.
  /// </summary>
  bool _listenParent = true;
  /// <summary>
  /// Interactivity flag reported by IsActive; unrelated to the GameObject's active state.
  /// </summary>
  bool _lastActive = true;

  public bool
    smoothAppear,
    smoothDisappear;

  /// <summary>
  /// The lifespans are fade durations across the full alpha range; a partial fade uses a
  /// proportional share.
  /// </summary>
  public float
    alphaOnClose = 0.0f,
    alphaOnOpen = 1.0f,

    openLifespan = -1.0f,
    closeLifespan = -1.0f;
  /// <summary>
  /// Duration of the fade in progress; only set when a smooth fade runs, otherwise it keeps its
  /// last value, -1 at start, which GetOpenTime/GetCloseTime turn into 0.
  /// </summary>
  float
    _openLifespan = -1.0f,
    _closeLifespan = -1.0f;

  FadableObject _fadableScript;

  // PROPERTIES /////////////////////////////////////////////////////////////

  /* returns true if this element is opened */
  public bool isOpened { get { return gameObject.activeSelf; } }

  // GETTERS/SETTERS ////////////////////////////////////////////////////////////////////////////////

  /* return true if this element is initialized */
  public bool IsInitialized() { return _isInitialized; }
  //.......................................................................
  protected void OnOpenFinished() {
    // Cleared before the callbacks run, so a handler can call Open again without being ignored by
    // the guard in Open.
    _opening = false;
    // INVOKE EVENTS
    if (onOpenFinished != null) { // BROADCAST WITHOUT ELEMENT ARG
      onOpenFinished();
      onOpenFinished = null;
    }
    if (onOpenFinished_ArgElement != null) { // BROADCAST WITH ELEMENT ARG
      onOpenFinished_ArgElement(this);
      onOpenFinished_ArgElement = null;
    }
  }
  //.......................................................................
  protected void OnCloseFinished() {
    // Without a smooth fade the alpha only drops to the closed value here, when the close wait
    // ends, not when Close is called.
    if (!smoothDisappear) _fadableScript.AlphaSelf = _targetAlphaOnClose;
    // After this isOpened reports false.
    gameObject.SetActive(false);
    _closing = false;
    // INVOKE EVENTS
    if (onCloseFinished != null) { // BROADCAST WITHOUT ELEMENT ARG
      onCloseFinished();
      onCloseFinished = null;
    }
    if (onCloseFinished_ArgElement != null) { // BROADCAST WITH ELEMENT ARG
      onCloseFinished_ArgElement(this);
      onCloseFinished_ArgElement = null;
    }
  }

  // PRIVATE METHODS ////////////////////////////////////////////////////////////////////////////////

  void GatherColliders(Transform t, ref List<UnityEngine.Collider> list) {
    // Stops at any transform carrying another UI_Element, so a nested element's colliders belong
    // to it and not to this one.
    var component = t.GetComponent<UI_Element>();
    if (component != null && component != this) return;

    var allcolliders = t.GetComponents<UnityEngine.Collider>();
    // Colliders disabled at Init are never gathered, so SetActive never turns them on.
    foreach (var col in allcolliders)
      if (col.enabled) list.Add(col);

    /* recursion */
    foreach (Transform child in t)
      GatherColliders(child, ref list);
  }
  //.......................................................................
  void GatherElements(Transform t, ref List<UI_Element> elems) {
    var component = t.GetComponent<UI_Element>();
    // Only the nearest nested elements are collected; their own descendants are gathered by that
    // child's Init. When the component is this element, the walk goes on into its children.
    if (component != null && component != this) {
      component._listenParent = t.gameObject.activeSelf;
      elems.Add(component);
    }
    else {
      /* recursion */
      foreach (Transform child in t)
        GatherElements(child, ref elems);
    }
  }

  // PUBLIC METHODS /////////////////////////////////////////////////////////////////////////////////

  /* initialize */
  public void Init() {
    _fadableScript = gameObject.GetComponent<FadableObject>();
    _fadableScript.Init();

    // Subscriptions made before Init do not survive it.
    onOpenFinished =
    onCloseFinished = null;
    onOpenFinished_ArgElement =
    onCloseFinished_ArgElement = null;
    _lastActive = true;

    // The first Init creates the lists; later calls reuse and refill them.
    if (!_isInitialized) _colliders = new List<UnityEngine.Collider>(); else _colliders.Clear();
    GatherColliders(transform, ref _colliders);

    if (!_isInitialized) {
      _inherits = new List<UI_Element>();
      _children = new List<UI_Element>();
    }
    else {
      // Re-init drops all links; inherits are not regathered from the hierarchy, so AddInherit
      // must be called again afterwards.
      RemoveInherits();
      RemoveChildren();
    }
    GatherElements(transform, ref _children);
    // Children are initialized before this element's InitHandler, so a subclass handler sees them
    // ready.
    foreach (var child in _children) {
      child._parent = this;
      child.Init();
    }

    _isOver = false;

    InitHandler();

    _targetAlphaOnOpen = alphaOnOpen;
    _targetAlphaOnClose = alphaOnClose;
    // The element starts at the closed alpha, though its GameObject keeps whatever active state it
    // had.
    _fadableScript.AlphaSelf = _targetAlphaOnClose;

    gameObject.SendMessage("OnUiElementInit", this, SendMessageOptions.DontRequireReceiver);
    Messenger.Broadcast(ElementEvent.Element_Init.ToString(), this);

    // Set last, so IsInitialized is still false on the first run of InitHandler and the init
    // broadcasts.
    _isInitialized = true;
  }
  //.......................................................................
  void DoOpen() {
    var isClosing = _closing;
    if (_closing) {
      // Reversing a close part way: stopping ONCLOSE keeps OnCloseFinished from deactivating the
      // element after it has reopened.
      Waiter.Stop(gameObject, ONOPENDELAYED);

      Waiter.Stop(gameObject, ONCLOSE);
      _closing = false;
    }

    _targetAlphaOnOpen = alphaOnOpen;
    // Activated before OpenHandler and the messages, so receivers run on an active object.
    gameObject.SetActive(true);
    OpenHandler();
    gameObject.SendMessage("OnUiElementOpen", this, SendMessageOptions.DontRequireReceiver);
    Messenger.Broadcast(ElementEvent.Element_Open.ToString(), this);
    if (smoothAppear) {
      // A reversed close starts from the current alpha, clamped into the open/close range;
      // otherwise from the closed alpha.
      var startAlpha = Mathf.Clamp(isClosing ? _fadableScript.AlphaSelf : _targetAlphaOnClose, _targetAlphaOnClose, _targetAlphaOnOpen);
      // Shortens the fade by the distance left: close 0, open 1, openLifespan 0.5, close
      // interrupted at alpha 0.4 gives 0.5 × (1 − 0.4) / (1 − 0) = 0.3. Equal targets use the full
      // lifespan to avoid dividing by zero.
      _openLifespan = openLifespan * (_targetAlphaOnOpen == _targetAlphaOnClose ? 1.0f : (_targetAlphaOnOpen - startAlpha) / (_targetAlphaOnOpen - _targetAlphaOnClose));
      _fadableScript.AlphaSelf = startAlpha;
      _fadableScript.TweenAlpha(_targetAlphaOnOpen, _openLifespan);
    }
    else _fadableScript.AlphaSelf = _targetAlphaOnOpen;

    // The wait length comes from GetOpenTime, so a subclass override changes when OnOpenFinished
    // fires independently of the tween.
    float duration = GetOpenTime();
    if (duration > 0.0f) {
      // timeMode picks which GameManager clock the Waiter counts with; the ONOPEN key lets DoClose
      // stop it.
      switch (timeMode) {
        case TimeMode.Scaled:
          Waiter.Run(gameObject, ONOPEN, duration,
                      Game.GameManager.Time, Game.GameManager.DeltaTime,
                      onComplete: OnOpenFinished);
          break;
        case TimeMode.Unscaled:
          Waiter.Run(gameObject, ONOPEN, duration,
                     Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime,
                      onComplete: OnOpenFinished);
          break;
        case TimeMode.Gameplay:
          Waiter.Run(gameObject, ONOPEN, duration,
                     Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime,
                      onComplete: OnOpenFinished);
          break;
      }
    }
    else OnOpenFinished();
  }
  //.......................................................................
  /* opens this element */
  public void Open(float delay = 0.0f) {
    // A repeated Open is ignored until OnOpenFinished or DoClose clears the flag.
    if (_opening) return;
    _opening = true;

    if (delay > 0.0f) {
      // Hidden during the delay; DoOpen activates it again.
      gameObject.SetActive(false);
      switch (timeMode) {
        case TimeMode.Scaled:
          Waiter.Run(gameObject, ONOPENDELAYED, delay,
                      Game.GameManager.Time, Game.GameManager.DeltaTime,
                      onComplete: DoOpen);
          break;
        case TimeMode.Unscaled:
          Waiter.Run(gameObject, ONOPENDELAYED, delay,
                     Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime,
                     onComplete: DoOpen);
          break;
        case TimeMode.Gameplay:
          Waiter.Run(gameObject, ONOPENDELAYED, delay,
                     Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime,
                     onComplete: DoOpen);
          break;
      }
    } else DoOpen();
  }
  //.......................................................................
  void OnInheritClosed(UI_Element inherit) {
    // Closes once every dependent closed by DoClose has finished closing.
    lock (_inherits) {
      // Unsubscribes so a later close of that element no longer reaches this one.
      inherit.onCloseFinished_ArgElement -= OnInheritClosed;
      // With two inherits the count starts at 2 and each finish lowers it; at 0 DoClose runs
      // again, and since each inherit removed itself from _inherits when its close began, the list
      // is now empty and this element's own close runs.
      if (--_inheritsClosing == 0) DoClose();
    }
  }
  //.......................................................................
  void DoClose() {
    var isOpening = _opening;
    if (_opening) {
      Waiter.Stop(gameObject, ONOPENDELAYED);

      Waiter.Stop(gameObject, ONOPEN);
      _opening = false;
    }
    _targetAlphaOnClose = alphaOnClose;

    // With dependents pending, this element's own close is deferred until OnInheritClosed has
    // heard each of them finish.
    if (_inherits.Count > 0) {
      lock (_inherits) {
        // Set before any Close, because an inherit whose close takes no time finishes inside this
        // loop and decrements the count at once.
        _inheritsClosing = _inherits.Count;
        // Iterates a copy: an inherit's close calls RemoveInherit on this element, which changes
        // _inherits while the loop runs.
        foreach (var inherit in _inherits.ToArray()) {
          inherit.onCloseFinished_ArgElement += OnInheritClosed;
          inherit.Close();
        }
      }
    }
    else {
      // Resets hover so the next OnHover(true) after reopening is not filtered out as unchanged.
      _isOver = false;

      CloseHandler();

      gameObject.SendMessage("OnUiElementClose", this, SendMessageOptions.DontRequireReceiver);
      Messenger.Broadcast(ElementEvent.Element_Close.ToString(), this);

      // Leaves the master's list as the close begins; a master waits for its end in OnInheritClosed.
      if (_master != null) _master.RemoveInherit(this);

      if (smoothDisappear) {
        // An interrupted open starts the fade from the current alpha; otherwise from the open
        // alpha.
        var startAlpha = Mathf.Clamp(isOpening ? _fadableScript.AlphaSelf : _targetAlphaOnOpen, _targetAlphaOnClose, _targetAlphaOnOpen);
        // Open 1, close 0, closeLifespan 0.8, open interrupted at alpha 0.25 gives 0.8 × (0.25 −
        // 0) / 1 = 0.2.
        _closeLifespan = closeLifespan * (_targetAlphaOnOpen == _targetAlphaOnClose ? 1.0f : (startAlpha - _targetAlphaOnClose) / (_targetAlphaOnOpen - _targetAlphaOnClose));
        _fadableScript.AlphaSelf = startAlpha;
        _fadableScript.TweenAlpha(_targetAlphaOnClose, _closeLifespan);
      }

      float duration = GetCloseTime();
      if (duration > 0.0f) {
        switch (timeMode) {
          case TimeMode.Scaled:
            Waiter.Run(gameObject, ONCLOSE, duration,
                        Game.GameManager.Time, Game.GameManager.DeltaTime,
                        onComplete: OnCloseFinished);
            break;
          case TimeMode.Unscaled:
            Waiter.Run(gameObject, ONCLOSE, duration,
                       Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime,
                        onComplete: OnCloseFinished);
            break;
          case TimeMode.Gameplay:
            Waiter.Run(gameObject, ONCLOSE, duration,
                       Game.GameManager.GameplayTime, Game.GameManager.GameplayDeltaTime,
                        onComplete: OnCloseFinished);
            break;
        }
      }
      else OnCloseFinished();
    }
  }
  //.......................................................................
  /* closes this element */
  public void Close() {
    // Cleared again in OnCloseFinished or when DoOpen reverses the close.
    if (_closing) return;
    _closing = true;

    DoClose();
  }
  //.......................................................................
  /* open children elements that inherite their parents' state */
  public void OpenChildren() {
    foreach (var child in _children) {
      // Children that were inactive when the parent gathered them are left alone.
      if (!child._listenParent) continue;
      child.Open();
    }
  }
  //.......................................................................
  /* close children elements that inherite their parents' state */
  public void CloseChildren() {
    foreach (var child in _children) {
      if (!child._listenParent) continue;
      child.Close();
    }
  }
  /* returns true if active */
  public bool IsActive() { return _lastActive; }
  //.......................................................................
  /* set active */
  public void SetActive(bool active, bool withChildren = true) {
    _lastActive = active;

    // Only colliders gathered at Init are switched.
    foreach (var collider in _colliders) collider.enabled = active;
    if (withChildren) {
      foreach (var child in _children) {
        if (this == child) continue;
        // Children always recurse with their own children included, whatever withChildren was.
        child.SetActive(active);
      }
    }

    SetActiveHandler(active);

    // SendMessage only reaches components on this GameObject.
    if (active) transform.SendMessage("OnUiElementEnable", this, SendMessageOptions.DontRequireReceiver);
    else transform.SendMessage("OnUiElementDisable", this, SendMessageOptions.DontRequireReceiver);
  }
  //.......................................................................
  public float GetAlpha() { return _fadableScript.AlphaSelf; }
  public void SetAlpha(float alpha) { _fadableScript.AlphaSelf = alpha; }

  /* get/set direct parent */
  public UI_Element parent {
    get { return _parent; }
    set {
      // Moves both the FadableObject link and the _children entry, so the old parent no longer
      // lists this element.
      if (_parent != null) {
        _parent._fadableScript.RemoveChild(_fadableScript);
        _parent._children.Remove(this);
      }
      if (value != null) {
        value._fadableScript.AddChild(_fadableScript);
        value._children.Add(this);
      }
      _parent = value;
    }
  }
  //.......................................................................
  /* get/set direct inherit containeer */
  public UI_Element master {
    get { return _master; }
    set {
      // Keeps _inherits of both masters consistent with _master.
      if (_master != null) _master._inherits.Remove(this);
      if (value != null) value._inherits.Add(this);
      _master = value;
    }
  }
  //.......................................................................
  #region CHILDREN
  /* add direct child */
  public void AddChild(UI_Element element) {
    // Links the fadables as the parent setter does, then records the back-link and the list entry.
    _fadableScript.AddChild(element._fadableScript);
    element._parent = this;
    _children.Add(element);
  }
  //.......................................................................
  /* remove direct child */
  public void RemoveChild(UI_Element element) {
    _fadableScript.RemoveChild(element._fadableScript);
    element._parent = null;
    _children.Remove(element);
  }
  //.......................................................................
  /* remove all direct children */
  public void RemoveChildren() {
    foreach (var child in _children) {
      // Skips entries that compare to null, such as destroyed elements.
      if (child == null) continue;
      child._parent = null;
    }
    _children.Clear();
  }
  //.......................................................................
  /* get direct children */
  public UI_Element[] GetChildren() { return _children.ToArray(); }
  //.......................................................................
  /* get all children */
  public UI_Element[] GetAllChildren() {
    // Depth-first, parent before its subtree: children A and B, with A1 under A, give [A, A1, B].
    var list = new List<UI_Element>();
    foreach (var child in _children) {
      list.Add(child);
      list.AddRange(child.GetAllChildren());
    }
    return list.ToArray();
  }
  //.......................................................................
  /* get all children with filtered type */
  public T[] GetAllChildren<T>() where T : UI_Element {
    var list = new List<T>();
    foreach (var child in _children) {
      // Recurses into every child, matching or not, so matches below a non-matching element are
      // still found.
      if (child is T) list.Add(child as T);
      list.AddRange(child.GetAllChildren<T>());
    }
    return list.ToArray();
  }
  //.......................................................................
  /* get type filtered child */
  public T GetFirstChild<T>() where T : UI_Element {
    foreach (var child in _children) {
      // Returns the first match in the same depth-first order as GetAllChildren.
      if (child is T) return child as T;

      var childOfChild = child.GetFirstChild<T>();
      if (childOfChild != null) return childOfChild;
    }
    return null;
  }
  #endregion // CHILDREN
  //.......................................................................
  #region INHERITS
  /* add inherit relation */
  public void AddInherit(UI_Element element) {
    // Does not touch the _inherits list of the element's previous master.
    element._master = this;
    _inherits.Add(element);
  }
  //.......................................................................
  /* remove inherit relation */
  public void RemoveInherit(UI_Element element) {
    element._master = null;
    _inherits.Remove(element);
  }
  //.......................................................................
  /* remove all inherits */
  public void RemoveInherits() {
    foreach (var inherit in _inherits) {
      if (inherit == null) continue;
      inherit._master = null;
    }
    _inherits.Clear();
  }
  //.......................................................................
  /* get inherits */
  public UI_Element[] GetInherits() { return _inherits.ToArray(); }
  //.......................................................................
  /* checks if element have relation with given entity */
  public bool HasInherit(UI_Element element) { return _inherits.Count > 0 && _inherits.Contains(element); }
  #endregion // INHERITS
  //.......................................................................
  /* destroy this element */
  public void DestroySelf() { Destroy(this); }
  //.......................................................................
  /* destroy given element */
  public static void Destroy(UI_Element element) {
    // Unity's null check also catches elements that were already destroyed.
    if (element == null) return;

    /* destroy inherited elements */
    foreach (var inherit in element._inherits) Destroy(inherit);

    /* destroy children */
    foreach (var child in element._children) Destroy(child);

    // Unity destroys at the end of the frame, so the RemoveChild/RemoveInherit calls in OnDestroy
    // come after these loops have finished.
    Object.Destroy(element.gameObject);
  }
  //.......................................................................
  /* on mouse left-button click or touch */
  public void OnClick() {
    // A click that is not listened to does not reach the parent either.
    if (!CanListenOnClick()) return;

    OnClickHandler();

    // Goes up one level only; the parent's OnClickChild does not pass it on.
    if (_parent != null) _parent.OnClickChild(this);
  }
  //.......................................................................
  /* on mouse hover or drag */
  public void OnHover(bool isOver) {
    // The state is stored before the listen check, so repeated equal calls stay filtered even
    // while hover listening is off.
    if (isOver == _isOver) return;
    _isOver = isOver;

    if (!CanListenOnHover()) return;

    OnHoverHandler(isOver);

    if (_parent != null) _parent.OnHoverChild(this, isOver);
  }

  // ABSTRACT METHODS ///////////////////////////////////////////////////////////////////////////////

  protected abstract void InitHandler();
  protected abstract void OpenHandler();
  protected abstract void CloseHandler();
  protected abstract void SetActiveHandler(bool active);
  protected abstract void OnClickHandler();
  protected abstract void OnHoverHandler(bool isOver);
  /// <summary>
  /// Zero makes DoOpen finish synchronously.
  /// </summary>
  public virtual float GetOpenTime() { return (_openLifespan > 0.0f ? _openLifespan : 0.0f); }
  public virtual float GetCloseTime() { return (_closeLifespan > 0.0f ? _closeLifespan : 0.0f); }
  protected virtual void OnClickChild(UI_Element child) { }
  protected virtual void OnHoverChild(UI_Element child, bool isOver) { }
  /* checks if element can listen says when element clicked. */
  public virtual bool CanListenOnClick() { return true; }
  /* checks if element can listen says when element hovers. */
  public virtual bool CanListenOnHover() { return true; }

  // INTERNAL EVENTS ////////////////////////////////////////////////////////////////////////////////

  protected virtual void OnValidate() { }
  //.......................................................................
  protected virtual void OnDestroy() {
    // Detaches so the parent and master lists no longer hold this element.
    if (_parent != null) _parent.RemoveChild(this);
    if (_master != null) _master.RemoveInherit(this);
    onOpenFinished = null;
    onOpenFinished_ArgElement = null;
    onCloseFinished = null;
    onCloseFinished_ArgElement = null;
  }

}
