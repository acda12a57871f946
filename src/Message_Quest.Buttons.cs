/*
 * Drives a quest message's icon and its Replay, Next and Skip buttons from the shown
 * MessageData_Quest, and counts how many times in a row OnSetData receives the same text key. That
 * count is updated before ActivateButtons runs, so once a key repeats more than showCountToSkip
 * times, Next is hidden and Skip is offered in its place. Replay and Skip close the message and
 * Next turns the page, each first storing its own delegate in onCloseFinished.
 */
using UnityEngine;
using System;

public partial class Message_Quest : UI_Message {
	[System.Flags]
	public enum ButtonActive {
		Next                = 1,
		Replay              = 2,
		Skip                = 4,

		NextAndReplay       = Next | Replay,
		ReplayAndSkip		= Replay | Skip,
	}

	[Serializable]
	public class IcoTypeMapping {
		public MessageData_Quest.IcoType type;
		public GameObject go;
	}

	public IcoTypeMapping[] icoTypeMapping;
	public GameObject replayButton;
	public GameObject nextButton;
	public GameObject skipButton;

	public UI_Delegates.VoidDelegate onReplay;
	public UI_Delegates.VoidDelegate onNext;
	public UI_Delegates.VoidDelegate onSkip;

	/// <summary>
	/// With the default of 2, the third consecutive showing of one key gives a count of 3, which
	/// hides Next and shows Skip, provided the data's CanSkip allows it.
	/// </summary>
	public int showCountToSkip = 2;
	private int _sameKeyCount = 0;
	private string _lastKey = string.Empty;

	public void ActivateIcon(MessageData_Quest.IcoType icoType) {
		foreach (IcoTypeMapping entryIco in icoTypeMapping) {
			entryIco.go.SetActive(entryIco.type == icoType);
		}
	}

	public void ActivateButtons(ButtonActive active) {
		replayButton.SetActive((active & ButtonActive.Replay) != 0);
		nextButton.SetActive(((active & ButtonActive.Next) != 0) && _sameKeyCount <= showCountToSkip);
		skipButton.SetActive(((active & ButtonActive.Skip) != 0 || _sameKeyCount > showCountToSkip) && (Data as MessageData_Quest).CanSkip());
	}

	public void OnReplay() {
		onCloseFinished = onReplay;
		Close();
	}

	public void OnNext() {
		onCloseFinished = onNext;
		NextPage();
	}

	public void OnSkip() {
		onCloseFinished = onSkip;
		Close();
	}

	protected override void OnSetData(string textKey, float lifespan) {
		base.OnSetData(textKey, lifespan);

		if(_lastKey != textKey) {
			_lastKey = textKey;
			_sameKeyCount = 1;
		}
		else {
			++_sameKeyCount;
		}

		ActivateIcon((Data as MessageData_Quest).icoType);
		ActivateButtons((Data as MessageData_Quest).buttonActive);
	}

	protected override void InitHandler() {
		base.InitHandler();

		if(!IsInitialized()) {
			_lastKey = string.Empty;
			_sameKeyCount = 0;
		}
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
}
