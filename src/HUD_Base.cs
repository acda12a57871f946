/*
 * Base HUD with a pause button and a diary button that open the pause and diary menus. Button
 * clicks go to ProcessRelatedButtonClick. Menu open and close events arrive through Messenger
 * listeners that are added in OpenHandler and removed in CloseHandler. An open event sets the
 * menu's flag and attaches the menu as an inherit of its button. A close event from a menu whose
 * master is a registered button clears that flag. After each such click or close, every HUD
 * element's active state is recomputed from the virtual CanActivate rules, which subclasses
 * override.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUD_Base : UI_HUD
{
	public UI_Element pause;
	public UI_Element diary;

	protected bool _pauseOpened = false;
	protected bool _diaryOpened = false;

	public float grayscaleTime = 1.0f;
	public float grayscaleBrightness = 0.5f;

	protected List<UI_Button> _buttons = new List<UI_Button>();

	public bool isPauseOpened { get { return _pauseOpened; } }
	public bool isDiaryOpened { get { return _diaryOpened; } }

	public void ClosePause(UI_Delegates.VoidDelegate onFinished)
	{
		// Returns without calling onFinished when no pause menu is recorded as open.
		if (!isPauseOpened)
			return;

		Menu_Pause pause = Game.GUIManager.GetOpenedMenu<Menu_Pause>();
		Game.GUIManager.CloseMenu(pause, onFinished);
	}

	public void CloseDiary(UI_Delegates.VoidDelegate onFinished)
	{
		if (!isDiaryOpened)
			return;

		Menu_Diary diary = Game.GUIManager.GetOpenedMenu<Menu_Diary>();
		Game.GUIManager.CloseMenu(diary, onFinished);
	}

	/////

	protected virtual bool CanActivateDiaryBtn()
	{
		// The diary button and message node are usable only while neither menu is open; the
		// diary's own content stays active unless pause is open.
		return !_pauseOpened && !_diaryOpened;
	}

	protected virtual bool CanActivateMessageNode()
	{
		return !_pauseOpened && !_diaryOpened;
	}

	protected virtual bool CanActivateDiary()
	{
		return !_pauseOpened;
	}

	/////

	protected void UpdateActivityOfDiaryBtn()
	{
		diary.SetActive(CanActivateDiaryBtn(), true);
	}

	protected void UpdateActivityOfMessageNode()
	{
		messageNode.SetActive(CanActivateMessageNode(), true);
	}

	protected void UpdateActivityOfDiary()
	{
		bool active = CanActivateDiary();
		// Inherits of the diary button include the diary menu attached to it in
		// ProcessOpenedElement, so this enables or disables the opened diary itself.
		var inherits = diary.GetInherits();
		foreach (var inh in inherits)
		{
			inh.SetActive(active, true);
		}
	}

	/////

	protected virtual void UpdateActivityOfAllHUDElements()
	{
		UpdateActivityOfDiaryBtn();
		UpdateActivityOfMessageNode();
		UpdateActivityOfDiary();
	}

	////

	protected override bool CanFadeBG(UI_Element elem)
	{
		return elem is Menu_Pause || elem is Menu_Diary;
	}

	/////

	protected virtual void ProcessButtonRelatedElementClose(UI_Button button)
	{
		int id = button.GetInstanceID();
		// Buttons are matched by instance ID against the serialized fields; closing pause also
		// lifts the game pause set when it was opened.
		if (id == pause.GetInstanceID())
		{
			(button as UI_ButtonAnimatedHideable).Unhide();
			_pauseOpened = false;
			GamePause.SetActive(false);
		}
		else if (id == diary.GetInstanceID())
		{
			(button as UI_ButtonAnimatedHideable).Unhide();
			_diaryOpened = false;
		}
	}

	protected virtual Menu_Diary.DiaryMode GetDiaryMode()
	{
		return Menu_Diary.DiaryMode.Text;
	}

	protected virtual SpriteDrawData[] GetDiaryPhotos()
	{
		return null;
	}

	protected virtual void ProcessRelatedButtonClick(UI_Button button)
	{
		int id = button.GetInstanceID();
		if (id == pause.GetInstanceID())
		{
			Game.GUIManager.OpenMenu<Menu_Pause>();
			GamePause.SetActive(true);
		}
		else if (id == diary.GetInstanceID())
		{
			// Photos and mode come from the virtual getters and are set on the menu before it
			// opens, so subclasses can supply their own diary content.
			var m = Game.GUIManager.GetMenu<Menu_Diary>();
			m.SetData(GetDiaryPhotos(), GetDiaryMode());
			Game.GUIManager.OpenMenu<Menu_Diary>(m);
		}
	}

	protected virtual void ProcessOpenedElement(UI_Element element)
	{
		var panel = ToPanel(element);

		// Only menus flagged fadeBG fade the background; pause and diary then record themselves in
		// the flags that the CanActivate rules read.
		if (element is UI_Menu && (element as UI_Menu).fadeBG)
			FadeBG(true, element, panel);

		if (element is Menu_Pause)
		{
			this.pause.AddInherit(element);
			_pauseOpened = true;
		}
		else if (element is Menu_Diary)
		{
			this.diary.AddInherit(element);
			_diaryOpened = true;
		}
	}

	protected virtual void ProcessClosedElement(UI_Element element)
	{
		if (element is UI_Menu && (element as UI_Menu).fadeBG)
			FadeBG(false, element, null);
	}

	private void OnElementOpen(UI_Element element)
	{
		ProcessOpenedElement(element);
	}

	protected virtual void OnElementCloseFinished()
	{
	}

	private void OnElementClose(UI_Element element)
	{

		ProcessClosedElement(element);

		// if close finished element goes from our buttons
		UI_Element elementMaster = element.master;
		// Closes from elements whose master is not a UI_Button only undo the fade; the rest go on
		// only if that button is one registered in InitHandler.
		if (elementMaster == null || !(elementMaster is UI_Button))
			return;

		var b = elementMaster as UI_Button;
		foreach (UI_Button bn in _buttons)
		{
			if (bn != b)
				continue;

			ProcessButtonRelatedElementClose(bn);
			// The flags are cleared first, so the activity update sees the menu as closed.
			UpdateActivityOfAllHUDElements();
			OnElementCloseFinished();
			break;
		}
	}

	/////

	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
	}

	public override void OnEsc()
	{
		base.OnEsc();

		// Escape opens pause when the pause menu is not open, otherwise it closes the open pause menu.
		if (!_pauseOpened)
		{
			pause.OnClick();
		}
		else
		{
			Menu_Pause menu_pause = Game.GUIManager.GetOpenedMenu<Menu_Pause>();
			menu_pause.OnPressCloseButton();
		}
	}

	/////

	protected override void InitHandler()
	{
		base.InitHandler();

		// Only these two buttons are registered, so only their menus' closes reach
		// ProcessButtonRelatedElementClose.
		_buttons.Add(pause as UI_Button);
		_buttons.Add(diary as UI_Button);
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();

		pause.Open(0);
		diary.Open(0);

		// Event names are the enum values as strings; CloseHandler must remove the same names and
		// handlers, or the listeners outlive the HUD.
		Messenger.AddListener<UI_Element>(UI_Element.ElementEvent.Element_Close.ToString(), OnElementClose);
		Messenger.AddListener<UI_Element>(UI_Element.ElementEvent.Element_Open.ToString(), OnElementOpen);
	}

	protected override void CloseHandler()
	{
		base.CloseHandler();

		Messenger.RemoveListener<UI_Element>(UI_Element.ElementEvent.Element_Close.ToString(), OnElementClose);
		Messenger.RemoveListener<UI_Element>(UI_Element.ElementEvent.Element_Open.ToString(), OnElementOpen);
	}

	protected override void SetActiveHandler(bool active)
	{
		base.SetActiveHandler(active);
	}

	/////

	protected override void OnClickChild(UI_Element child)
	{
		base.OnClickChild(child);

		// Only children that carry a UI_Button are handled, and activity is recomputed after each
		// handled click.
		var button = child.GetComponent<UI_Button>();
		if (button == null)
			return;

		ProcessRelatedButtonClick(button);
		UpdateActivityOfAllHUDElements();
	}

	protected override void OnClickHandler()
	{
		base.OnClickHandler();
	}
}
