/*
 * Extends the text input so that a custom caret image or label follows the input's own caret every
 * frame, and raises OnSelectEvent after each selection change.
 */
using UnityEngine;

public class UIInputSelected : UIInput {
	public UITexture caretImage;
	public UILabel caretLabel;

	protected override void OnSelect (bool isSelected) {
		base.OnSelect (isSelected);
		OnSelectEvent ();
	}

	protected override void Update () {
		base.Update();

		//check if caret is present
		if (!mCaret.geometry.hasVertices) return;
		// Midpoint of the caret's first two vertices; the image takes precedence over the label,
		// and either one is kept at least one depth above the caret.
		Vector3 pos = (mCaret.geometry.verts[0] + mCaret.geometry.verts[1]) * 0.5f;
		if (caretImage != null) {
			if (caretImage.depth < (mCaret.depth + 1)) caretImage.depth = mCaret.depth + 1;
			caretImage.transform.localPosition = pos;
			caretImage.gameObject.SetActive (mCaret.enabled);
		} else if (caretLabel != null) {
			if (caretLabel.depth < (mCaret.depth + 1)) caretLabel.depth = mCaret.depth + 1;
			caretLabel.transform.localPosition = pos;
			caretLabel.gameObject.SetActive (mCaret.enabled);
		}
	}
}
