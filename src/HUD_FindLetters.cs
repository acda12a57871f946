/*
 * A HUD for the word-from-letters mode that forwards every override straight to HUD_FindObjects.
 * Its only difference is in SetState, which accepts just three game states.
 */
using UnityEngine;
using System;

using Game;

/// <summary>
/// HUD для режима составления слов из букв
/// </summary>
public class HUD_FindLetters : HUD_FindObjects
{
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

	protected override void OnOTFCaptionFound(UI_Element caption)
	{
		base.OnOTFCaptionFound(caption);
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

		case GameState.FindLetters_MakingWords:
			break;

		// This branch runs for any state outside the three listed cases. By then base.SetState has
		// already run, so its effects for that state stay in place when the exception escapes.
		default:
			throw new Exception("Wrong state!");
		}
	}

	protected override void InitHandler()
	{
		base.InitHandler();
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();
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
