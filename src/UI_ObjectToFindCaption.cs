using System.Collections;
using UnityEngine;
using Game;

/// <summary>
/// Name of one object to find on the search desk; a strike-through plays when it is found.
/// </summary>
public class UI_ObjectToFindCaption : UI_Element, IDataApplyable<ObjectToFind> {
  // VARIABLES //////////////////////////////////////////////////////////////

  private Animation _strikethroughAnim;
  private UIWidget _line;
  private Color _bgColor, _labelColor, _lineColor;

  // References
  public UILabel label_caption;
  public UIWidget background;
  public GameObject strikethroughLine;

  // Events
  public UI_Delegates.VoidElementDelegate onFound_ArgElement;

  // SFX
  [AudioKeySelectorAttribute]
  public string strikethroughSfxKey = string.Empty;


  // GETTERS/SETTERS ////////////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// The object that takes this caption's place after the next close (OnReplace).
  /// </summary>
  public ObjectToFind nextData { get; set; }

  public ObjectToFind data { get; private set; }
  public ObjectToFind Data {
    get { return data; }
    set {
      data = value;
      // A new caption always starts without strike-through.
      strikethroughLine.SetActive(false);
      label_caption.SetText(GameManager.MakeKey_UseLoadedSceneAsPrefix(data.caption));
    }
  }

  // Colours of the normal (not grayed) state
  public Color BGColor { set { _bgColor = background.color = value; } }
  public Color LabelColor { set { _labelColor = label_caption.color = value; } }
  public Color LineColor { set { _lineColor = _line.color = value; } }


  /// PRIVATE METHODS ////////////////////////////////////////////////////////////////////////////////

  private void OnCompleteStrikethroughAnimation() {
    if (onFound_ArgElement != null) onFound_ArgElement(this);
  }

  private void OnReplaceClosed(UI_Element element) {
    Data = nextData;
    nextData = null;
    Open(0);
  }

  // Moves c toward its gray (luminance times brightness) by part, from 0 to 1.
  private static Color Gray(Color c, float brightness, float part) {
    float g = (0.299f * c.r + 0.587f * c.g + 0.114f * c.b) * brightness;
    return new Color(Mathf.Lerp(c.r, g, part), Mathf.Lerp(c.g, g, part), Mathf.Lerp(c.b, g, part), c.a);
  }

  private void SetGray(Color bg, Color label, Color line, float brightness, float part) {
    background.color = Gray(bg, brightness, part);
    label_caption.color = Gray(label, brightness, part);
    _line.color = Gray(line, brightness, part);
  }

  // Runs on unscaled time, like the strike-through.
  private IEnumerator Grayscale(float time, float brightness) {
    Color bg = background.color, label = label_caption.color, line = _line.color;
    for (float t = 0.0f; t < time; t += Time.unscaledDeltaTime) {
      SetGray(bg, label, line, brightness, t / time);
      yield return null;
    }
    SetGray(bg, label, line, brightness, 1.0f);
  }


  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// Plays the strike-through, then reports the caption through onFound_ArgElement.
  /// </summary>
  public void OnFound() {
    strikethroughLine.SetActive(true);
    Custom.AnimationExt.Play(_strikethroughAnim.gameObject, 0.0f, Custom.AnimationExt.Mode.StopOthers, _strikethroughAnim.clip, Custom.AnimationExt.Direction.Forward, null, OnCompleteStrikethroughAnimation, GameManager.UnscaledTime, GameManager.UnscaledDeltaTime);
    AudioSourceExtended.Play(transform.position, strikethroughSfxKey);
  }

  /// <summary>
  /// Closes, takes nextData and opens again. The swap runs before the other close handlers, so
  /// they already see the new object.
  /// </summary>
  public void OnReplace() {
    onCloseFinished_ArgElement = (UI_Delegates.VoidElementDelegate)OnReplaceClosed + onCloseFinished_ArgElement;
    Close();
  }

  /// <summary>
  /// Fades the caption to gray over time seconds; brightness scales the gray.
  /// </summary>
  public void ToGrayscale(float time, float brightness) {
    StopAllCoroutines();
    // An inactive caption cannot run a coroutine, so it turns gray at once.
    if (gameObject.activeInHierarchy) StartCoroutine(Grayscale(time, brightness));
    else Grayscale(0.0f, brightness).MoveNext();
  }

  public void ToNormalColor() {
    StopAllCoroutines();
    background.color = _bgColor;
    label_caption.color = _labelColor;
    _line.color = _lineColor;
  }

  protected override void InitHandler() {
    // strikethroughLine must carry an Animation component and a widget, or OnFound and the colours fail.
    _strikethroughAnim = strikethroughLine.GetComponent<Animation>();
    _line = strikethroughLine.GetComponent<UIWidget>();
    _bgColor = background.color;
    _labelColor = label_caption.color;
    _lineColor = _line.color;
  }

  #region ELEMENT HANDLERS

  protected override void OpenHandler() { }
  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  protected override void OnClickHandler() { }
  protected override void OnHoverHandler(bool isOver) { }

  #endregion // ELEMENT HANDLERS
}
