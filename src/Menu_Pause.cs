/*
 * Pause menu actions: quitting, returning to the main menu, and opening settings while this menu
 * is hidden, then showing it again when settings finish.
 */
using Game;
using UnityEngine;

public class Menu_Pause : UI_Menu {

    public void QuitGame() {
        // The menu closes through its close-button path before the game quits.
        OnPressCloseButton();
        GameManager.QuitGame();
    }

    public void ToMainMenu() {
        GameManager.OpenMainMenu();
    }

    private void OnSettingsOk() {
        SetActive(true);
    }

    private void OnSettingsCancel() {
        SetActive(true);
    }

    /// <summary>
    /// The pause menu is deactivated while settings are open; both OK and Cancel call back to
    /// reactivate it.
    /// </summary>
    public void OpenSettingsMenu() {
        SetActive(false);
        Menu_Settings menu = GUIManager.OpenMenu<Menu_Settings>();
        menu.onClickOkCallback += OnSettingsOk;
        menu.onClickCancelCallback += OnSettingsCancel;
    }

    protected override void InitHandler() {
        base.InitHandler();

    }

    protected override void OpenHandler() {
        base.OpenHandler();

    }

    protected override void CloseHandler() {
        base.CloseHandler();

    }

    protected override void SetActiveHandler(bool active) {
        base.SetActiveHandler(active);

    }

    protected override void OnClickHandler() {
        base.OnClickHandler();

    }

    protected override void OnHoverHandler(bool isOver) {
        base.OnHoverHandler(isOver);

    }
}
