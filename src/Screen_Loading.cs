/*
 * A loading screen with no behaviour of its own: every override forwards straight to UI_Screen, so
 * opening, closing, timing, clicks and hovers all behave as in the base class.
 */
using UnityEngine;

public class Screen_Loading : UI_Screen {
	protected override void InitHandler() {
		base.InitHandler();
	}

	protected override void SetActiveHandler(bool active) {
		base.SetActiveHandler(active);
	}

	protected override void OpenHandler() {
		base.OpenHandler();
	}

	protected override void CloseHandler() {
		base.CloseHandler();
	}

	/// <summary>
	/// Open and close durations come unchanged from the base.
	/// </summary>
	public override float GetOpenTime() {
		return base.GetOpenTime();
	}

	public override float GetCloseTime() {
		return base.GetCloseTime();
	}

	protected override void OnClickHandler() {
		base.OnClickHandler();
	}

	protected override void OnClickChild(UI_Element child) {
		base.OnClickChild(child);
	}

	protected override void OnHoverHandler(bool isOver) {
		base.OnHoverHandler(isOver);
	}

	protected override void OnHoverChild(UI_Element child, bool isOver) {
		base.OnHoverChild(child, isOver);
	}
}
