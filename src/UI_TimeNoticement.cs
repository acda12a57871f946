/// <summary>
/// Notice beside the watch, opened while the cursor is over it during a time transition; it only
/// fades in and out.
/// </summary>
public class UI_TimeNoticement : UI_Element {
  protected override void InitHandler() { }
  protected override void OpenHandler() { }
  protected override void CloseHandler() { }
  protected override void SetActiveHandler(bool active) { }
  protected override void OnClickHandler() { }
  protected override void OnHoverHandler(bool isOver) { }
}
