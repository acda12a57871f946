/// <summary>
/// Concrete UI_Element whose handlers are all empty, so it has only the base open, close, fade,
/// hierarchy and event behaviour.
/// </summary>
public class UI_ElementSimple : UI_Element {
  /* to different element from UI_Element class */

  // INIT ///////////////////////////////////////////////////////////////////////////////////////////
  protected override void InitHandler() { }

  // MEMBER METHODS /////////////////////////////////////////////////////////////////////////////////
  protected override void OpenHandler() { }
  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  protected override void OnClickHandler() { }
  protected override void OnHoverHandler(bool isOver) { }

}
