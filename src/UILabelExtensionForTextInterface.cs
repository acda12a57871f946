/*
 * Extension methods that route a UILabel's text through its TextLocalize component, adding one and
 * linking the label when it is missing, so the text is localized again on each language change.
 */
using UnityEngine;

public static class UILabelExtensionForTextInterface
{
	public static void SetText(
		this UILabel target,
		string textKey,
		string[] insertionTags = null,
		object[] args = null
	) {
		TextLocalize tl = target.transform.GetComponent<TextLocalize>();
		if (tl == null) {
			tl = target.gameObject.AddComponent<TextLocalize>();
			tl.uiLabel = target;
		}
		// This overload leaves the component's forcedCase as it already is.
		tl.key = textKey;
		tl.insertionTags = insertionTags;
		tl.args = args;
		tl.Localize();
	}

	public static void SetText(
		this UILabel target,
		string textKey,
		string[] insertionTags,
		object[] args,
		TextInterface.ForcedCase forcedCase
	) {
		TextLocalize tl = target.transform.GetComponent<TextLocalize>();
		if (tl == null) {
			tl = target.gameObject.AddComponent<TextLocalize>();
			tl.uiLabel = target;
		}
		tl.forcedCase = forcedCase;
		tl.key = textKey;
		tl.insertionTags = insertionTags;
		tl.args = args;
		tl.Localize();
	}
	
	public static void SetPlainText(this UILabel target, string text)
	{
		TextLocalize tl = target.transform.GetComponent<TextLocalize>();
		if (tl != null) {
			tl.ApplyLanguageFont(TextInterface.language);
		}
		// If the component already holds a key, the next language change replaces this text with
		// that key's text.
		target.text = text;
	}
}
