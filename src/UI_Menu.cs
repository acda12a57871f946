/// <summary>
/// Window opened as a menu through Game.GUIManager; a HUD dims its backdrop under it when fadeBG
/// is set.
/// </summary>
public class UI_Menu : UI_Window {

  // PROPS & FIELDS /////////////////////////////////////////////////////////////////////////////////

  public bool fadeBG;

  // METHODS ////////////////////////////////////////////////////////////////////////////////////////

  /* close this menu */
  public void OnPressCloseButton() {
    Game.GUIManager.CloseMenu(this);
  }

}
