/*
 * Runs the HUD for the item-choosing mode. Beyond the search HUD, it owns photo and watch buttons,
 * a node for item-choice messages, and an inventory desk filled from SceneManager_PastChanging.
 * Private flags record open plot cards, a photo click, the inventory lock and whether the cards
 * were shown once. The Can* checks read these flags, and UpdateActivityOfAllHUDElements applies
 * them. Inventory clicks arrive through Messenger and are passed to the desk and then the scene
 * manager. Showing plot cards locks the inventory and parallax input, and closing them unhides the
 * photo button and reverses both.
 */
using System;

using UnityEngine;

using Game;

using TalviTra;

/// <summary>
/// Интерфейс в режиме выбора предмета
/// </summary>
public class HUD_PastChanging : HUD_FindObjects
{	public UI_Element 					photo;
	public UI_Element		 			watch;

	public UI_NodeMessage 				itemSelectedMessageNode;

	public float						openInventoryDelay = 0.2f;

	/// <summary>
	/// Set while plot cards are shown. It blocks the object to find, the inventory, and the diary,
	/// hint, photo and watch buttons, and it keeps the background faded.
	/// </summary>
	private Boolean						_photoOpened = false;
	/// <summary>
	/// Set by a photo button click and cleared when the photo unhides. While it is set, the message
	/// node stays inactive.
	/// </summary>
	private Boolean 					_photoClicked = false;
	/// <summary>
	/// Remembered so that a lock requested before the inventory opens is reapplied when the
	/// change-past state opens it.
	/// </summary>
	private Boolean						_inventoryLocked = false;

	private Boolean						_invChoiceMessageOpened = false;

	/// <summary>
	/// Becomes true after the first FirstTime cards close. It switches the diary to progress mode
	/// with outcome sprites.
	/// </summary>
	private Boolean						_cardsShownOnce = false;

	private UI_ChangePastDesk 			_gridInventory = null;

	/// <summary>
	/// Mode of the last ShowPlotCards call, read later by OpenPlotCards and when placing the
	/// message node.
	/// </summary>
	private Menu_PlotCards.ShowMode		lastCardsShowMode;
	
	
	/// <summary>
	/// True when any current inventory element is highlighted under the UI camera; an empty desk
	/// gives false.
	/// </summary>
	public Boolean IsCursorOverInventory()
	{
		var elements = _gridInventory.CurrentElements;
		foreach(var elem in elements)
		{
			if(UICamera.IsHighlighted(elem.gameObject))
			{
				return true;
			}
		}
		
		return false;
	}
	
	public Vector3 GridInventoryPosition()
	{
		return _gridInventory.transform.position;
	}
	
	public Message_InventoryChoice ShowMessageInvChoice(MessageData data)
	{
		return itemSelectedMessageNode.ShowMessage(data) as Message_InventoryChoice;
	}
	
	private void HidePhotos(UI_Delegates.VoidDelegate onHideEnd)
	{
		(photo as UI_ButtonAnimatedHideable).onHideEnd = onHideEnd;
		(photo as UI_ButtonAnimatedHideable).Hide();
	}
	
	private void UnhidePhotos()
	{
		(photo as UI_ButtonAnimatedHideable).Unhide();
		(photo as UI_ButtonAnimatedHideable).onUnhideEnd += OnPhotosUnhideEnd;
		// onUnhideEnd is subscribed after Unhide starts, and OnPhotosUnhideEnd removes it so it
		// runs once per unhide.
		ParallaxScript.UsePlayerInput = true;
	}
	
	private void OnPhotosUnhideEnd()
	{
		(photo as UI_ButtonAnimatedHideable).onUnhideEnd -= OnPhotosUnhideEnd;
		// Clearing the click flag lets the message node reactivate. LockInventory(false) unlocks
		// only if no photo, pause or diary block remains.
		_photoClicked = false;
		
		UpdateActivityOfAllHUDElements();
		
		LockInventory(false);
	}
	
	private void ActivateDiary()
	{
		_cardsShownOnce = true;
	}

	private void OpenPlotCards()
	{
		var plotCards = GUIManager.GetMenu<Menu_PlotCards>();
		plotCards.Set(lastCardsShowMode);
		Game.GUIManager.OpenMenu<Menu_PlotCards>(plotCards, 0, null, null);
		// UnhidePhotos runs after the cards close. In FirstTime mode, the close also marks the
		// cards as shown once, which enables the diary's progress mode.
		plotCards.onCloseFinished += UnhidePhotos;
		
		if(lastCardsShowMode == Menu_PlotCards.ShowMode.FirstTime)
		{
			plotCards.onCloseFinished += ActivateDiary;
		}
	}
	
	/// <summary>
	/// Marks the cards open, refreshes the HUD, and locks the inventory and parallax input before
	/// any menu work starts.
	/// </summary>
	public Menu_PlotCards ShowPlotCards(Menu_PlotCards.ShowMode showMode)
	{
		_photoOpened = true;
		UpdateActivityOfAllHUDElements();
		
		LockInventory(true);
		
		ParallaxScript.UsePlayerInput = false;

		lastCardsShowMode = showMode;

		// Cards that are already open are closed first and reopened after their close time plus
		// one second for the fade; a 0.5 s close waits 1.5 s. The old UnhidePhotos handler is
		// removed so that closing them does not unhide the photo button.
		var menu = GUIManager.GetOpenedMenu<Menu_PlotCards>();
		if(menu != null)
		{
			menu.onCloseFinished -= UnhidePhotos;
			GUIManager.CloseMenu(menu);
			var waitTime = menu.GetCloseTime() + 1.0f; // 1 секунда на растворение затемнения
			Waiter.Run(
				menu.gameObject,
				"WaitToOpen",
				waitTime,
				GameManager.Time,
				GameManager.DeltaTime,
				null,
				OpenPlotCards);
		}
		else
		{
			menu = Game.GUIManager.GetMenu<Menu_PlotCards>();
			menu.Init();
			// First-time cards open straight away. In other modes the photo button hides first,
			// and the cards open when the hide ends.
			if(showMode == Menu_PlotCards.ShowMode.FirstTime)
			{
				OpenPlotCards();
			}
			else
			{
				HidePhotos(OpenPlotCards);
			}
		}

		return menu;
	}
	
	/// <summary>
	/// Sets the lock flag and disables the desk if it is open; the flag alone covers a desk that is
	/// not yet opened.
	/// </summary>
	public void LockInventory()
	{
		_inventoryLocked = true;
		if(_gridInventory.isOpened)
			_gridInventory.SetActive(false, true);
	}
	
	public void UnlockInventory()
	{
		_inventoryLocked = false;
		if(_gridInventory.isOpened)
			_gridInventory.SetActive(true, true);
	}
	
	/// <summary>
	/// The argument is unused; every check reads TM_Timer.self.onTransition itself.
	/// </summary>
	public void OnTimeTransitionLock(Boolean onTransition)
	{
		UpdateActivityOfAllHUDElements();
	}

	/// <summary>
	/// Blocked while plot cards are open, and CanActivateInventory reuses this rule.
	/// </summary>
	protected override bool CanActivateOTF()
	{
		return base.CanActivateOTF() && !_photoOpened;
	}
	
	protected override bool CanFadeBG(UI_Element elem)
	{
		// The background fades wherever the base allows it, and also whenever plot cards are open.
		return base.CanFadeBG(elem) || _photoOpened;
	}
	
	protected Boolean CanActivateInventory()
	{
		return CanActivateOTF();
	}
	
	protected override bool CanActivateDiaryBtn()
	{
		return base.CanActivateDiaryBtn()
			&& (!_photoOpened) 
			&& (!TM_Timer.self.onTransition)
			&& (SceneManager.GetState() != GameState.Ending);
	}
	
	protected override bool CanActivateHintBtn()
	{
		return base.CanActivateHintBtn()
			&& (!_photoOpened)
			&& (!TM_Timer.self.onTransition)
			&& SceneManager.GetState() != GameState.Ending;
	}
	
	protected override bool CanActivateMessageNode()
	{
		return base.CanActivateMessageNode()
			&& (!_photoClicked)
			&& (!TM_Timer.self.onTransition);
	}
	
	private Boolean CanActivatePhotoBtn()
	{
		return 	(!_pauseOpened) &&
			(!_diaryOpened) &&
				(!_photoOpened) &&
				(!TM_Timer.self.onTransition) &&
				(SceneManager.GetState() != GameState.Ending);
	}
	
	private Boolean CanActivateWatchBtn()
	{
		return 	(!_pauseOpened) &&
			(!_diaryOpened) &&
				(!_photoOpened) &&
				(!TM_Timer.self.onTransition) &&
				(SceneManager.GetState() != GameState.Ending);
	}
	
	/// <summary>
	/// Elements attached to the photo button through AddInherit, such as opened plot cards, stay
	/// active unless pause is open.
	/// </summary>
	private Boolean CanActivatePhotos()
	{
		return (!_pauseOpened);
	}
	
	private void UpdateActivityOfPhotoBtn()
	{
		photo.SetActive(CanActivatePhotoBtn());
	}
	
	private void UpdateActivityOfWatchBtn()
	{
		watch.SetActive(CanActivateWatchBtn());
	}
	
	private void UpdateActivityOfPhotos()
	{
		var active = CanActivatePhotos();
		var elements = photo.GetInherits();
		foreach(var elem in elements)
		{
			elem.SetActive(active);
		}
	}
	
	protected override void UpdateActivityOfAllHUDElements()
	{
		base.UpdateActivityOfAllHUDElements();

		UpdateActivityOfPhotoBtn();
		UpdateActivityOfWatchBtn();
		UpdateActivityOfPhotos();
	}
	
	/// <summary>
	/// Locking is unconditional, while unlocking happens only when CanActivateInventory passes. For
	/// example, closing the diary while plot cards are open keeps the inventory locked.
	/// </summary>
	protected void LockInventory(Boolean locked)
	{
		if(locked)
		{
			LockInventory();
		}
		else if(CanActivateInventory())
		{
			UnlockInventory();
		}
	}

	protected override void ProcessButtonRelatedElementClose(UI_Button button)
	{
		base.ProcessButtonRelatedElementClose(button);
		
		var buttonID = button.GetInstanceID();
		if (buttonID == pause.GetInstanceID())
		{
			LockInventory(false);
		}
		else if (buttonID == photo.GetInstanceID())
		{
			// Clears both photo flags here; unlocking the inventory happens in OnPhotosUnhideEnd.
			_photoOpened = false;
			_photoClicked = false;
		}
		else if (buttonID == diary.GetInstanceID())
		{
			LockInventory(false);
		}
	}
	
	protected override void ProcessRelatedButtonClick(UI_Button button)
	{
		base.ProcessRelatedButtonClick(button);
		
		var buttonID = button.GetInstanceID();
		if (buttonID == pause.GetInstanceID())
		{
			LockInventory(true);
		}
		else if (buttonID == photo.GetInstanceID())
		{
			// Open plot cards
			ShowPlotCards(Menu_PlotCards.ShowMode.Open);
			// Set after ShowPlotCards, which has already set _photoOpened. The current object to
			// find is then deactivated.
			_photoOpened = true;
			_photoClicked = true;
			
			SceneManager.Instance<SceneManager_FindObjects>().SetCurrentOTFActive(false);
		}
		else if (buttonID == diary.GetInstanceID())
		{
			LockInventory(true);
		}
	}
	
	protected override void ProcessOpenedElement(UI_Element element)
	{
		base.ProcessOpenedElement(element);

		// Opened plot cards become inherits of the photo button, so UpdateActivityOfPhotos
		// controls them.
		if (element is Menu_PlotCards)
		{
			photo.AddInherit(element);
			_photoOpened = true;
		}
		else if (element is Message_InventoryChoice)
		{

		}

		// The message node moves onto the plot cards panel only when the cards are open in a mode
		// other than Open and that panel exists. Otherwise it returns to its default panel.
		if(_photoOpened
		   && lastCardsShowMode != Menu_PlotCards.ShowMode.Open)
		{
			var plotCards = GetPanel<Menu_PlotCards>();
			if(plotCards != null)
			{
				ToPanel(messageNode.gameObject, plotCards);
			}
			else
			{
				ToPanel(messageNode.gameObject, messageNode.defaultPanelID);
			}
		}
		else
		{
			ToPanel(messageNode.gameObject, messageNode.defaultPanelID);
		}
	}
	
	protected override void ProcessClosedElement(UI_Element element)
	{
		base.ProcessClosedElement(element);
		
		if (element is Menu_Pause)
		{
			
		}
		else if (element is Menu_PlotCards)
		{
			
		}
		else if (element is Message_InventoryChoice)
		{
			// Ничего не происходит. Закрытия, как такового не было.
		}
	}

	protected override void OnOTFCaptionFound(UI_Element caption)
	{
		base.OnOTFCaptionFound(caption);
	}

	public void OnClickInventoryItem(Item invItem)
	{
		// The desk sees the click before the scene manager applies the item.
		_gridInventory.onObjectClick(invItem);
		SceneManager.Instance<SceneManager_PastChanging>().ApplyInventoryItem(invItem);
	}

	/// <summary>
	/// Until the cards are first shown, the diary gives hints and shows the base diary image.
	/// Afterwards it shows progress with the current outcome sprites.
	/// </summary>
	protected override Menu_Diary.DiaryMode GetDiaryMode()
	{
		return _cardsShownOnce ? Menu_Diary.DiaryMode.CurrentProgress : Menu_Diary.DiaryMode.GiveHint;
	}
	
	protected override SpriteDrawData[] GetDiaryPhotos()
	{
		return _cardsShownOnce 
			? Outcomes.currentOutcomeSprites
			: base.GetDiaryPhotos();
	}

	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		base.SetState(state, onFinished);
		
		switch (state)
		{
		case GameState.FindObjects_LookingForObjects:
			
			break;
			
		case GameState.FindObjects_AllObjectsAreFound:

			break;
			
		case GameState.PastChanging_TimeTransition:
			
			break;
			
		case GameState.PastChanging_ChangePast:
			// Entering change-past fills the desk from the scene's inventory and opens it after
			// openInventoryDelay seconds. It then reapplies any lock requested earlier.
			_gridInventory.SetObjects (SceneManager_PastChanging.GetInventoryItems());
			_gridInventory.Open(openInventoryDelay);
			
			if(_inventoryLocked)
			{
				LockInventory(true);
			}
			break;
			
		case GameState.PastChanging_ChoiceIsMade:
			// The caller's onFinished waits for the inventory desk to finish closing.
			_gridInventory.onCloseFinished += onFinished;
			_gridInventory.Close();
			break;

		case GameState.Ending:
			// The refresh disables the diary, hint, photo and watch buttons, because their checks
			// exclude the Ending state.
			UpdateActivityOfAllHUDElements();
			break;
			
		default:
			// Other states are ignored here without an exception.
			break;
		}
	}

	protected override void InitHandler()
	{
		// Обязан быть тут, т.к. тут заполняются _buttons
		base.InitHandler();
		
		_buttons.Add(photo as UI_Button);
		_buttons.Add(watch as UI_Button);

		_gridInventory = this.GetFirstChild<UI_ChangePastDesk>();
		// The desk starts hidden until the change-past state opens it.
		_gridInventory.gameObject.SetActive(false);

		_cardsShownOnce = false;

		// Inventory item clicks arrive as a Messenger event keyed by the event's name string and
		// are routed to OnClickInventoryItem.
		Messenger.AddListener<Item>(GameEvent.UI_OnClickInventoryItem.ToString(),OnClickInventoryItem);
	}
	
	protected override void OpenHandler()
	{
		base.OpenHandler();

		photo.Open(0);
		watch.Open(0);

		itemSelectedMessageNode.Open(0);
	}

	protected override void CloseHandler()
	{
		base.CloseHandler();
	}

	protected override void SetActiveHandler(Boolean active)
	{
		base.SetActiveHandler(active);
	}

	protected override void OnClickChild(UI_Element child)
	{
		base.OnClickChild(child);
	}
}
