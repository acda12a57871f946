/*
 * Final-scene find-objects HUD that colours each object caption by whether the scene manager rates
 * its object good or evil. Captions are coloured when the state switches to looking for objects,
 * and again after a replacement. ReplaceCaption stores the new object on the caption and hooks
 * reactivation and recolouring to its close finish. The side-choice message node opens with the
 * HUD. The hint board gets Disable(true) on open and Disable(false) when the side message is
 * shown.
 */
using UnityEngine;
using Game;

public class HUD_Final : HUD_FindObjects
{
	public UI_NodeMessage sideChosenMessageNode;
	private SceneManager_Final _sceneManager;

	public UnityEngine.Color goodColor = UnityEngine.Color.green;
	public UnityEngine.Color goodLabelColor = UnityEngine.Color.green;
	public UnityEngine.Color goodLineColor = UnityEngine.Color.green;
	
	public UnityEngine.Color evilColor = UnityEngine.Color.red;
	public UnityEngine.Color evilLabelColor = UnityEngine.Color.red;
	public UnityEngine.Color evilLineColor = UnityEngine.Color.red;

    /////

    public Message_InventoryChoice ShowMessageSideInfo(MessageData data)
    {
        hint.GetComponent<HintBoard>().Disable(false);
        return sideChosenMessageNode.ShowMessage(data) as Message_InventoryChoice;
    }

	private void SetCaptionColor(UI_Element element)
	{
		UI_ObjectToFindCaption cap = element as UI_ObjectToFindCaption;
        ChosenSide side = _sceneManager.IsGoodOrEvilObject(cap.Data.name);
        // An object rated neither good nor evil keeps the caption's current colours.
        if (side == ChosenSide.Good)
		{
			cap.BGColor = goodColor;
			cap.LabelColor = goodLabelColor;
			cap.LineColor = goodLineColor;
		}
        else if (side == ChosenSide.Evil)
		{
			cap.BGColor = evilColor;
			cap.LabelColor = evilLabelColor;
			cap.LineColor = evilLineColor;
		}
	}

	private void ReplaceCaption(UI_ObjectToFindCaption cap, ObjectToFind newOTF)
	{
		// SetCaptionColor reads the caption's Data, so it runs on the close finish that follows
		// OnReplace rather than now.
		cap.onCloseFinished_ArgElement += SetCaptionActive;
		cap.onCloseFinished_ArgElement += SetCaptionColor;

		cap.nextData = newOTF;
		cap.OnReplace();
	}

	public void ReplaceCaption(ObjectToFind otf, ObjectToFind newOTF)
	{
		var cap = _gridFind.GetCaption(otf);
		if (cap != null)
		{
			ReplaceCaption(cap, newOTF);
		}
	}

	public void ReplaceAllCaptions(ObjectToFind[] otfs)
	{
		// otfs is matched by caption position and needs at least as many entries as
		// CurrentElements.
		for (int i = 0; i < _gridFind.CurrentElements.Length; ++i)
		{
			ReplaceCaption(_gridFind.CurrentElements[i] as UI_ObjectToFindCaption, otfs[i]);
		}
	}

	public override void OnObjectToFindClick (ObjectToFind clickedObject)
	{
		_gridFind.OnObjectClick(clickedObject);
	}

	/////

	protected override bool CanActivateOTF ()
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

    /////

    public override void SetState(GameState state, UI_Delegates.VoidDelegate onFinished)
	{
		base.SetState(state, onFinished);

		switch (state)
		{
		// Any state other than these two throws, after the base has already handled it.
		case GameState.FindObjects_LookingForObjects:
			foreach (UI_Element el in _gridFind.CurrentElements)
			{
				UI_ObjectToFindCaption cap = el as UI_ObjectToFindCaption;
				SetCaptionColor(cap);
			}
			break;
		case GameState.FindObjects_AllObjectsAreFound:
				break;
			default:
				throw new System.Exception("Wrong state!");
		}
	}

	/////

	protected override void InitHandler()
	{
		base.InitHandler();
		_sceneManager = SceneManager.Instance<SceneManager_Final>();
	}

	protected override void OpenHandler()
	{
		base.OpenHandler();
		sideChosenMessageNode.Open(0.0f);
		
	    hint.GetComponent<HintBoard>().Disable(true);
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
