/*
 * A minimal mini-game HUD in which every override defers to UI_HUD, except SetState, which does
 * nothing, so its onFinished callback is never invoked.
 */
using System;

public class HUD_MiniGame : UI_HUD
{
	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
	}
	
	public override void OnEsc()
	{
		base.OnEsc();
	}
	
	protected override void InitHandler()
	{
		// Обязан быть тут, т.к. тут заполняются _buttons
		base.InitHandler();
	}
	
	protected override void OpenHandler()
	{
		base.OpenHandler();
	}
	
	protected override void CloseHandler()
	{
		base.CloseHandler ();
	}
	
	protected override void SetActiveHandler(Boolean active)
	{
		base.SetActiveHandler (active);
	}
	
	protected override void OnClickChild(UI_Element child)
	{
		base.OnClickChild(child);
	}
}
