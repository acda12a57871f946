/*
 * Runs the HUD for the riddle scene: on top of the search HUD, it shows a riddle-list message in
 * riddleNode. Diary, hint, message and riddle elements are disabled while TM_Timer reports a
 * transition. Switching riddles happens in three steps: the current text hides, then the new key
 * and icon are applied and the text is shown, then the matching object is activated and the hint
 * board is pointed at it. Clicks on objects to find are ignored.
 */
using Game;
using UnityEngine;
using System;


public class HUD_Hill : HUD_FindObjects
{
	public UI_NodeMessage riddleNode;

	/// <summary>
	/// Holds the hint button cast to HintBoard in InitHandler, and stays null if that element is
	/// not a HintBoard.
	/// </summary>
	private HintBoard	_hintBoard = null;
	
	private MessageData_RiddleList 		_messageData = null;
	private Message_RiddleList 			_message = null;
	
	/// <summary>
	/// The text key on screen. Comparing against it lets a repeated request for the same key skip
	/// the hide/show animation.
	/// </summary>
	private string _currentKey = string.Empty;

	private SceneManager_Hill 			_sceneManager = null;
	
	protected override bool CanActivateDiaryBtn()
	{
		return base.CanActivateDiaryBtn() && !TM_Timer.self.onTransition;
	}
	
	protected override bool CanActivateHintBtn()
	{
		return base.CanActivateHintBtn() && !TM_Timer.self.onTransition;
	}
	
	protected override bool CanActivateMessageNode()
	{
		return base.CanActivateMessageNode() && !TM_Timer.self.onTransition;
	}
	
	protected Boolean CanActivateRiddleNode()
	{
		return CanActivateMessageNode();
	}
	
	protected void UpdateActivityOfRiddleNode()
	{
		riddleNode.SetActive(CanActivateRiddleNode());
	}
	
	protected override void UpdateActivityOfAllHUDElements()
	{
		base.UpdateActivityOfAllHUDElements();

		UpdateActivityOfRiddleNode();
	}
	
	/// <summary>
	/// The argument is unused, because each check reads TM_Timer.self.onTransition directly.
	/// </summary>
	public void OnTimeTransitionLock(Boolean onTransition)
	{
		UpdateActivityOfDiaryBtn();
		UpdateActivityOfHintBtn();
		UpdateActivityOfMessageNode();
		UpdateActivityOfRiddleNode();
	}
	
	/// <summary>
	/// Overridden as empty, so object clicks never reach the desk.
	/// </summary>
	public override void OnObjectToFindClick(ObjectToFind clickedObject)
	{
		// NOTE: Disable any mouse dealing with objects to find.
	}

	protected override bool CanActivateOTF()
	{
		return base.CanActivateOTF();
	}
	
	protected override void ProcessButtonRelatedElementClose(UI_Button button)
	{
		base.ProcessButtonRelatedElementClose(button);
	}
	
	protected override void ProcessRelatedButtonClick(UI_Button button)
	{
		base.ProcessRelatedButtonClick(button);
	}
	
	protected override void ProcessOpenedElement(UI_Element element)
	{
		base.ProcessOpenedElement(element);
	}
	
	/// <summary>
	/// Second step of a text change: once the old text has hidden, the icon and new key are applied
	/// and the text is shown, and OnShowTextEnd runs last.
	/// </summary>
	public void OnHideTextEnd(GameObject go)
	{		
		_message.ActivateIcon(GetTargetIcoType());
		
		_messageData.TextKey = _currentKey;
		_message.SetData(_messageData);
		
		_message.ShowText(OnShowTextEnd);
	}
	
	public void OnShowTextEnd(GameObject go)
	{
		_sceneManager.ActivateCurrentOtf();
		_hintBoard.SetTargetObject(_sceneManager.GetCurrentOTF());
	}
	
	/// <summary>
	/// Shows the Accept icon when the scene manager reports the current riddle found, and Question
	/// otherwise.
	/// </summary>
	private MessageData_RiddleList.IcoType GetTargetIcoType()
	{
		return _sceneManager.GetIsFound() ? 
		       MessageData_RiddleList.IcoType.Accept : 
		       MessageData_RiddleList.IcoType.Question;
	}
	
	public void NextMessage()
	{
		_message.OnNext();
	}
	
	/// <summary>
	/// Stats always update, and an empty key stops there. The same key only refreshes the icon:
	/// solving the riddle on screen turns Question into Accept without re-animating. A new key
	/// switches the text.
	/// </summary>
	public void MarkRiddleAsSolved(string key, int solved, int all)
	{		
		_message.UpdateStat(solved, all);

		if(string.IsNullOrEmpty(key))
			return;
		
		if(_currentKey == key)
		{
			_message.ActivateIcon(GetTargetIcoType());
			return;
		}
		
		_currentKey = key;
		_message.HideText(OnHideTextEnd);
	}
	
	/// <summary>
	/// Unlike MarkRiddleAsSolved, the scene manager is told about the key before the empty check.
	/// An empty key therefore still reaches OnNextText but changes no text.
	/// </summary>
	private void SetText(string key)
	{
		if(_currentKey == key)
			return;
			
		SceneManager.Instance<SceneManager_Hill>().OnNextText(key);
		
		if(string.IsNullOrEmpty(key))
			return;
		
		_currentKey = key;
		_message.HideText(OnHideTextEnd);
	}
	
	private void NextText()
	{
		SetText(_sceneManager.GetNextTextKey());
	}
	
	private void PrevText()
	{
		SetText(_sceneManager.GetPrevTextKey());
	}
	
	public void IsSuccessMessageShown()
	{
	}

	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		base.SetState(state, onFinished);
		
		switch (state)
		{
		case GameState.FindObjects_LookingForObjects:
			// The message starts with all buttons, a Question icon and lifespan 0. Its stat shows
			// 0 solved out of the current object count.
			_messageData.buttonActive = Message_RiddleList.ButtonActive.All;
			_messageData.icoType = MessageData_RiddleList.IcoType.Question;
			_messageData.lifespan = 0;
			_messageData._windowTypeId = 0;

			_message = riddleNode.ShowMessage(_messageData) as Message_RiddleList;
			_message.onNext += NextText;
			_message.onPrev += PrevText;
			_message.UpdateStat(0, _sceneManager.GetCurrentObjectsToFind().Length);

			break;
			
		case GameState.FindObjects_AllObjectsAreFound:
			// The caller's onFinished runs once the riddle message has finished closing.
			_message.onCloseFinished += onFinished;
			_message.Close();

			break;
			
		case GameState.PastChanging_TimeTransition:
			
			break;

		default:
			// States outside the three listed ones throw, after base.SetState has already handled
			// them.
			throw new Exception ("Wrong state!");
		}
	}

	protected override void InitHandler()
	{
		// Обязан быть тут, т.к. тут заполняются _buttons
		base.InitHandler();

		_sceneManager = SceneManager.Instance<SceneManager_Hill>();

		// Created once and reused, with fields overwritten, for the shown message and for each
		// text change.
		_messageData = new MessageData_RiddleList();

		_hintBoard = hint as HintBoard;
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();
		
		riddleNode.Open(0);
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
