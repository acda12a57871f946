/*
 * Runs a riddle-list message: it picks the icon and the Next and Prev buttons from the shown
 * MessageData_RiddleList, fades the text label in and out, and fills the found/total counter. Next
 * and Prev share one cooldown, so after either press both are ignored for textFadeTime seconds of
 * unscaled time, which keeps running even when the time scale is zero.
 */
using UnityEngine;
using System;

public partial class Message_RiddleList : UI_Message {
	[System.Flags]
	public enum ButtonActive {
		Next                = 1,
		Prev              = 2,

		All       = Next | Prev,
	}

	[Serializable]
	public class IcoTypeMapping {
		public MessageData_RiddleList.IcoType type;
		public GameObject go;
	}

	public float textFadeTime = 1.0f;
	/// <summary>
	/// Starts negative, so the first press is never blocked.
	/// </summary>
	private float _nextPressAllowedTime = -1.0f;
	private TextLocalize _statTxtLoc = null;

	public UILabel statLabel;//placeholders: number_of_found, total
	public IcoTypeMapping[] icoTypeMapping;
	public GameObject nextButton;
	public GameObject prevButton;

	public UI_Delegates.VoidDelegate onNext;
	public UI_Delegates.VoidDelegate onPrev;

	public void ActivateIcon(MessageData_RiddleList.IcoType icoType) {
		foreach (IcoTypeMapping entryIco in icoTypeMapping) {
			entryIco.go.SetActive(entryIco.type == icoType);
		}
	}

	public void ActivateButtons(ButtonActive active) {
		nextButton.SetActive((active & ButtonActive.Next) != 0);
		prevButton.SetActive((active & ButtonActive.Prev) != 0);
	}

	public void OnNext() {
		if(Time.unscaledTime < _nextPressAllowedTime) {
			return;
		}
		_nextPressAllowedTime = Time.unscaledTime + textFadeTime;

		if(onNext != null) {
			onNext();
		}
	}

	public void OnPrev() {
		if(Time.unscaledTime < _nextPressAllowedTime) {
			return;
		}
		_nextPressAllowedTime = Time.unscaledTime + textFadeTime;

		if(onPrev != null) {
			onPrev();
		}
	}

	protected override void OnSetData(string textKey, float lifespan) {
		base.OnSetData(textKey, lifespan);

		ActivateIcon((Data as MessageData_RiddleList).icoType);
		ActivateButtons((Data as MessageData_RiddleList).buttonActive);
	}

	public void HideText(Action<GameObject> onComplete) {
		// Fade time scales with the alpha still to change: at alpha 0.5 with textFadeTime 1,
		// hiding and showing each take 0.5 s.
		textLabel.gameObject.TweenAlpha(0f, textFadeTime * textLabel.gameObject.GetAlpha(), 0f, onComplete);
	}

	public void ShowText(Action<GameObject> onComplete) {
		textLabel.gameObject.TweenAlpha(1f, textFadeTime * (1f-textLabel.gameObject.GetAlpha()), 0f, onComplete);
	}

	public void UpdateStat(int found, int all) {
		// Needs InitHandler to have cached the label's TextLocalize first, because its key
		// supplies the text that the two values fill in.
		statLabel.SetText(_statTxtLoc.key, new string[]{"number_of_found", "total"}, new object[]{found, all});
	}

	protected override void InitHandler() {
		base.InitHandler();
		_statTxtLoc = statLabel.GetComponent<TextLocalize>();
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
