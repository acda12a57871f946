/*
 * Runs the HUD for the object-search mode, using the hint button and an objects-to-find desk taken
 * from its children. The desk is refilled with the scene's current objects when the search state
 * begins, and it is closed when all objects are found. Opening pause or diary turns off the
 * current object, parallax input and cursor locking. Closing them restores input, and the current
 * object comes back after a 0.2 s wait. Each caption marked found is either swapped for the next
 * object from the scene manager or greyed out and disabled.
 */
using System;
using UnityEngine;

using Game;

/// <summary>
/// HUD для режима поиска
/// </summary>
public class HUD_FindObjects : HUD_Base
{
	/// <summary>
	/// The hint button is registered in _buttons by InitHandler, and its active state follows
	/// CanActivateHintBtn.
	/// </summary>
	public UI_Element 					hint;
	/// <summary>
	/// Stays null when InitHandler finds no such child, and OnObjectToFindClick and SetState skip
	/// their work in that case.
	/// </summary>
	protected UI_ObjectsToFindDesk 		_gridFind = null;

	public Vector3 GridFindPosition()
	{
		return _gridFind.transform.position;
	}

	protected virtual Boolean CanActivateHintBtn()
	{
		return !_pauseOpened && !_diaryOpened;
	}

	protected void UpdateActivityOfHintBtn()
	{
		hint.SetActive(CanActivateHintBtn());
	}

	protected override void UpdateActivityOfAllHUDElements()
	{
		base.UpdateActivityOfAllHUDElements();
		UpdateActivityOfHintBtn();
	}

	protected virtual Boolean CanActivateOTF()
	{
		return (!_pauseOpened && !_diaryOpened);
	}

	protected override void ProcessButtonRelatedElementClose(UI_Button button)
	{
		base.ProcessButtonRelatedElementClose(button);

		// Buttons are matched by Unity instance ID against the pause and diary fields.
		var buttonID = button.GetInstanceID();
		if (buttonID == pause.GetInstanceID())
		{
			ParallaxScript.UsePlayerInput = true;
			// Cursor locking returns only while the scene is searching for objects and the other
			// overlay (the diary here, the pause menu below) is not still open.
			InputDispatcher.canLockCursor = 
				(SceneManager.GetState() == GameState.FindObjects_LookingForObjects
				&& !isDiaryOpened);
		}
		else if (buttonID == diary.GetInstanceID())
		{
			ParallaxScript.UsePlayerInput = true;
			InputDispatcher.canLockCursor = 
				(SceneManager.GetState() == GameState.FindObjects_LookingForObjects
				&& !isPauseOpened);
		}
	}

	protected override SpriteDrawData[] GetDiaryPhotos()
	{
		return new SpriteDrawData[] {SceneManager_FindObjects.GetDiaryImage()};
	}

	protected override void ProcessRelatedButtonClick(UI_Button button)
	{
		base.ProcessRelatedButtonClick(button);

		var buttonID = button.GetInstanceID();
		if (buttonID == pause.GetInstanceID())
		{
			// Opening pause or diary deactivates the current object and stops parallax input and
			// cursor locking, until ProcessButtonRelatedElementClose restores them.
			SceneManager.Instance<SceneManager_FindObjects>().SetCurrentOTFActive(false);

			ParallaxScript.UsePlayerInput = false;
			InputDispatcher.canLockCursor = false;
		}
		else if (buttonID == diary.GetInstanceID())
		{
			SceneManager.Instance<SceneManager_FindObjects>().SetCurrentOTFActive(false);

			ParallaxScript.UsePlayerInput = false;
			InputDispatcher.canLockCursor = false;
		}
	}

	/// <summary>
	/// Клик по объекту. Передаем событие в список объектов поиска
	/// </summary>
	/// <param name="clickedObject"></param>
	public virtual void OnObjectToFindClick(ObjectToFind clickedObject)
	{
		if (_gridFind != null)
		{
			_gridFind.OnObjectClick(clickedObject);
		}
	}

	private void ActivateOTFsDelayed()
	{
		SceneManager.Instance<SceneManager_FindObjects>().SetCurrentOTFActive(true);
	}

	protected override void OnElementCloseFinished()
	{
		base.OnElementCloseFinished();

		// Waiter runs on the game clock under the key ActivateOTFsDelayed. The current object
		// reactivates 0.2 s after an element finishes closing, and only while CanActivateOTF
		// holds.
		if (CanActivateOTF())
		{
			Waiter.Run(
				gameObject,
				"ActivateOTFsDelayed",
				0.2f,
				GameManager.Time,
				GameManager.DeltaTime,
				null,
				ActivateOTFsDelayed);
		}
	}

	/// <summary>
	/// Runs once a found caption finishes closing, and it unsubscribes itself first. If a next
	/// object was queued, the scene manager swaps it in and the caption reopens showing it;
	/// otherwise the caption is greyed out.
	/// </summary>
	private void OnOTFCaptionClose(UI_Element caption)
	{
		var c = caption as UI_ObjectToFindCaption;
		c.onCloseFinished_ArgElement -= OnOTFCaptionClose;
		
		if (c.nextData == null)
		{
			SetCaptionInactive(c);
		}
		else
		{
			SceneManager.Instance<SceneManager_FindObjects>().
				ReplaceObjectToFind(c.data, c.nextData);

			c.Data = c.nextData;
			c.nextData = null;
			caption.Open(0);
		}
	}

	/// <summary>
	/// Disables the caption and fades it to grayscale using the grayscaleTime and
	/// grayscaleBrightness values.
	/// </summary>
	public void SetCaptionInactive(UI_ObjectToFindCaption caption)
	{
		caption.SetActive(false, true);
		caption.ToGrayscale(grayscaleTime, grayscaleBrightness);
	}

	/// <summary>
	/// Undoes SetCaptionInactive. It can serve as a close-finished handler, which it removes itself
	/// from, and elements that are not captions are ignored.
	/// </summary>
	public void SetCaptionActive(UI_Element caption)
	{
		var c = caption as UI_ObjectToFindCaption;
		if (c != null)
		{
			c.onCloseFinished_ArgElement -= SetCaptionActive;
			c.SetActive(true, true);
			c.ToNormalColor();
		}
	}

	/// <summary>
	/// Queues the next object on the caption unless one is already queued. With a next object, the
	/// caption closes and OnOTFCaptionClose swaps it in; without one, the caption greys out at
	/// once.
	/// </summary>
	protected virtual void OnOTFCaptionFound(UI_Element caption)
	{
		var c = caption as UI_ObjectToFindCaption;

		if(c.nextData == null)
		{
			c.nextData = GetNextOTF();
		}
			
		if(c.nextData != null)
		{
			c.onCloseFinished_ArgElement += OnOTFCaptionClose;
			c.Close();
		}
		else
		{
			SetCaptionInactive(c);
		}
	}

	/// <summary>
	/// Gives a new object only when SceneManager_FindObjects.IsLastTimeSetOTF() is true. Otherwise
	/// it returns null, which leaves the found caption greyed out.
	/// </summary>
	protected ObjectToFind GetNextOTF() 
	{
		return SceneManager_FindObjects.IsLastTimeSetOTF() 
			? SceneManager.Instance<SceneManager_FindObjects>().GetNewObjectToFind()
			: null;
	}

	public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		base.SetState(state, onFinished);

		switch (state)
		{
		case GameState.FindObjects_LookingForObjects:
			if (_gridFind != null)
			{
				// Each time search begins, the desk is refilled and reopened. Every caption's
				// found handler is assigned rather than added, so repeated entries do not stack
				// handlers.
				_gridFind.SetObjects (SceneManager.Instance<SceneManager_FindObjects>().GetCurrentObjectsToFind_Base());
				_gridFind.Open (0);

				foreach (var child in _gridFind.CurrentElements)
				{
					var uiobj = (child as UI_ObjectToFindCaption);
					uiobj.onFound_ArgElement = OnOTFCaptionFound;
				}
			}
			break;
			
		case GameState.FindObjects_AllObjectsAreFound:
			if (_gridFind != null)
			{
				// The caller's onFinished waits for the desk to close. Without a desk, onFinished
				// is not called here.
				_gridFind.onCloseFinished += onFinished;
				_gridFind.Close();
			}
			break;
		}
	}

	protected override void InitHandler()
	{
		base.InitHandler();
		
		// The fade background starts fully transparent with a zeroed counter.
		fadeBGCounter = 0;
		fadeBG.SetAlpha(0);
		
		_buttons.Add(pause as UI_Button);
		_buttons.Add(hint as UI_Button);
		_buttons.Add(diary as UI_Button);
		
		_gridFind = GetFirstChild<UI_ObjectsToFindDesk>();
		if (_gridFind != null)
		{
			// The desk starts hidden until the search state opens it.
			_gridFind.gameObject.SetActive(false);
		}
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();

		hint.Open(0);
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

	protected override void OnClickHandler()
	{
		base.OnClickHandler();
	}
}
