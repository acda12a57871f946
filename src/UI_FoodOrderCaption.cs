public class UI_FoodOrderCaption : UI_Element, IDataApplyable<string> {
  // VARIABLES //////////////////////////////////////////////////////////////

  private UnityEngine.Animation _strikethroughAnim;
  private string _labelKey = string.Empty;

  // References
  public UILabel label_caption;
  public UnityEngine.GameObject strikethroughLine;

  // Events
  public UI_Delegates.VoidDelegate onFound;
  public UI_Delegates.VoidElementDelegate onFound_ArgElement;

  // SFX
  [AudioKeySelectorAttribute]
  public string strikethroughSfxKey = string.Empty;


  // GETTERS/SETTERS ////////////////////////////////////////////////////////////////////////////////

  // Caption
  public string data { get; private set; }
  public string Data {
    get { return data; }
    set {
      data = value;
      // The label key is built from the data with the loaded scene as prefix.
      _labelKey = Game.GameManager.MakeKey_UseLoadedSceneAsPrefix(data);
      // A new caption always starts without strike-through.
      strikethroughLine.SetActive(false);
      if (string.IsNullOrEmpty(data)) {
        label_caption.text = string.Empty;
      } else {
        label_caption.SetText(_labelKey);
      }
    }
  }


  /// PRIVATE METHODS ////////////////////////////////////////////////////////////////////////////////

  // strikethroughAnimation.OnComplete
  private void OnCompleteStrikethroughAnimation() {
    // Fires after the strike-through animation ends, not when OnFound is called; unlike the open
    // and close callbacks these are not cleared.
    if (onFound != null) onFound();
    if (onFound_ArgElement != null) onFound_ArgElement(this);
  }


  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// Call this when the food has been found
  /// </summary>
  public void OnFound() {
    strikethroughLine.SetActive(true);
    // Runs on unscaled time, so the strike-through plays even while game time is paused or scaled.
    Custom.AnimationExt.Play(_strikethroughAnim.gameObject, 0.0f, Custom.AnimationExt.Mode.StopOthers, _strikethroughAnim.clip, Custom.AnimationExt.Direction.Forward, null, OnCompleteStrikethroughAnimation, Game.GameManager.UnscaledTime, Game.GameManager.UnscaledDeltaTime);
    AudioSourceExtended.Play(transform.position, strikethroughSfxKey);
  }

  protected override void InitHandler() {
    // strikethroughLine must carry an Animation component, or OnFound fails.
    _strikethroughAnim = strikethroughLine.GetComponent<UnityEngine.Animation>();
  }

  #region ELEMENT HANDLERS

  /// <summary>
  /// Overridden open handler
  /// </summary>
  protected override void OpenHandler() { }

  /// <summary>
  /// Overriden close handler
  /// </summary>
  protected override void CloseHandler() { }

  /// <summary>
  /// Overridden Set Activation Handler
  /// </summary>
  /// <param name="active">if set to <c>true</c> [active].</param>
  protected override void SetActiveHandler(bool active) { }

  /// <summary>
  /// Overriden on-click handler
  /// </summary>
  protected override void OnClickHandler() { OnFound(); }

  /// <summary>
  /// Overriden on-hover handler
  /// </summary>
  /// <param name="isOver">If set to <c>true</c> [is over].</param>
  protected override void OnHoverHandler(bool isOver) { }

  #endregion // ELEMENT HANDLERS
}
