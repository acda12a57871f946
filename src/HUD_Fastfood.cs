/*
 * Fast-food mini-game HUD built on HUD_Base. It runs the orders panel, opening it when an order is
 * added, and forwards object-to-find clicks to the desk taken from its children at init. Opening
 * pause or diary switches the scene manager to Pause, and closing either restores the state cached
 * before that. The diary also toggles the game pause, which the base class sets only for the pause
 * menu.
 */
using UnityEngine;
using System.Collections.Generic;
using Custom;
using Game;

public class HUD_Fastfood : HUD_Base
{
	public FastfoodOrders orders;
	public UISprite[] stars;
    /////

    protected UI_ObjectsToFindDesk _gridFind;
	
    protected MiniGameState _lastNotPauseStateCached;

    public FastfoodOrder AddOrder()
    {
        if(!orders.isOpened)
        {
            // The panel is opened first if it is closed, so an order added at any time is visible.
            orders.Open(0f);
        }
        return orders.AddOrder();
    }

    public void RemoveOrder(UI_Element el)
    {
        orders.Remove(el);
    }

	protected override void ProcessButtonRelatedElementClose(UI_Button button)
	{
		base.ProcessButtonRelatedElementClose(button);

		var id = button.GetInstanceID();
		if (id == diary.GetInstanceID())
			GamePause.SetActive(false);

		// This runs for either button, so closing a menu restores the cached state; with stacked
		// menus, it is the one cached by the first open.
		SceneManager.Instance<SceneManager_Fastfood>().State = _lastNotPauseStateCached;
	}

	protected override void ProcessRelatedButtonClick(UI_Button button)
	{
		base.ProcessRelatedButtonClick(button);

		var id = button.GetInstanceID();
		if (id == diary.GetInstanceID())
			GamePause.SetActive(true);

		// Must be read before switching to Pause, or Pause would be cached and restored; a menu
		// opened over the other keeps the state cached by the first.
		if (SceneManager.Instance<SceneManager_Fastfood>().State != MiniGameState.Pause)
			_lastNotPauseStateCached = SceneManager.Instance<SceneManager_Fastfood>().State;

		SceneManager.Instance<SceneManager_Fastfood>().State = MiniGameState.Pause;
	}

	public void OnObjectToFindClick(ObjectToFind clickedObject)
	{
		_gridFind.OnObjectClick(clickedObject);
	}

    /////

    public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		switch (state)
		{
			case GameState.MiniGame_Started:
				break;
			case GameState.MiniGame_Finished:
				break;
		}
	}

	/////

	protected override void InitHandler()
	{
		base.InitHandler();

        _gridFind = this.GetFirstChild<UI_ObjectsToFindDesk>();
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();

        orders.Open(0f);
	}

	protected override void CloseHandler()
	{
		base.CloseHandler();
	}

	protected override void SetActiveHandler(bool active)
	{
		base.SetActiveHandler(active);
	}

	protected override void OnClickChild(UI_Element child)
	{
		base.OnClickChild(child);

	}


}
