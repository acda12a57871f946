/*
 * Keeps one UILabel showing localized text in the current language. When the component is enabled
 * it subscribes Localize to the Localization change event and runs it once. Localize finds the
 * LanguageFont whose language matches the current language, falling back to defaultFont, and
 * copies its font, colour, spacing, effect and scale onto the label. It then passes key,
 * insertionTags, args and forcedCase to TextInterface.SetText, which splits the text into pages.
 * Disabling the component unsubscribes it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UsefulBase.Localization;

public class TextLocalize : MonoBehaviour
{
	private string _language;

	public UILabel uiLabel;
	public string key;
	/// <summary>
	/// When null, TextInterface.SetText skips string.Format; otherwise these fill the {n} slots
	/// after the tags are numbered.
	/// </summary>
	public object[] args;
	/// <summary>
	/// When null, the key is looked up without numbering its {#NAME} tags.
	/// </summary>
	public string[] insertionTags;
	public TextInterface.ForcedCase forcedCase;

	public enum FontType
	{
		TrueType,
		Bitmap
	}

	[System.Serializable]
	public class LanguageFont
	{
		public string language = String.Empty;
		public FontType fontType = FontType.Bitmap;
		public Font trueTypeFont = null;
		public UIFont bitmapFont = null;
		public Color color = Color.white;
		public int size = 48;
		public UILabel.Effect effectStyle = UILabel.Effect.None;
		public Color effectColor = Color.black;
		public Vector2 effectDistance = Vector2.zero;
		public int spacingX = 0;
		public int spacingY = 0;
		public Vector3 scale = Vector3.one;
		
		public LanguageFont()
		{
			language = String.Empty;
			fontType = FontType.Bitmap;
			trueTypeFont = null;
			bitmapFont = null;
			color = Color.white;
			size = 48;
			effectStyle = UILabel.Effect.None;
			effectColor = Color.black;
			effectDistance = Vector2.zero;
			spacingX = 0;
			spacingY = 0;
		}
		
		public LanguageFont(LanguageFont reference)
		{
			// The language is not copied, so a copy matches no language until one is set.
			language = String.Empty;
			fontType = reference.fontType;
			trueTypeFont = reference.trueTypeFont;
			bitmapFont = reference.bitmapFont;
			color = reference.color;
			size = reference.size;
			effectStyle = reference.effectStyle;
			effectColor = reference.effectColor;
			effectDistance = reference.effectDistance;
			spacingX = reference.spacingX;
			spacingY = reference.spacingY;
			scale = reference.scale;
		}
	}
	public LanguageFont defaultFont;
	public List<LanguageFont> languageFonts = new List<LanguageFont>();
	
	public string text;

	public void ApplyLanguageFont(LanguageFont font)
	{
		if (font == null) {
			return;
		}
		// A label with neither a bitmap nor a TrueType font keeps all its current settings.
		if (uiLabel.bitmapFont == null && uiLabel.trueTypeFont == null) {
			return;
		}
		if (font.fontType == FontType.Bitmap) {
			uiLabel.bitmapFont = font.bitmapFont;
		} else {
			uiLabel.keepCrispWhenShrunk = UILabel.Crispness.Never;
			uiLabel.trueTypeFont = font.trueTypeFont;
		}
		Color c = font.color;
		// Only the RGB comes from the font; the label's current alpha is kept.
		c.a = uiLabel.color.a;
		uiLabel.color = c;
		uiLabel.fontSize = font.size;
		uiLabel.spacingX = font.spacingX;
		uiLabel.spacingY = font.spacingY;
		uiLabel.effectStyle = font.effectStyle;
		uiLabel.effectColor = font.effectColor;
		uiLabel.effectDistance = font.effectDistance;
		// The size is divided by the new scale so the on-screen size stays the same. For example,
		// width 200 at scale x 1 with a font scale x 2 gives width 100, shown at 200. ResizeFreely
		// labels size themselves, so they are skipped.
		if (uiLabel.overflowMethod != UILabel.Overflow.ResizeFreely) {
			// The anchor offsets are saved before resizing and written back afterwards, so the
			// resize leaves them unchanged.
			int leftOffset = uiLabel.leftAnchor.absolute;
			int rightOffset = uiLabel.rightAnchor.absolute;
			int bottomOffset = uiLabel.bottomAnchor.absolute;
			int topOffset = uiLabel.topAnchor.absolute;
			uiLabel.width = Mathf.FloorToInt(uiLabel.width * uiLabel.transform.localScale.x / font.scale.x);
			if (uiLabel.overflowMethod != UILabel.Overflow.ResizeHeight) {
				uiLabel.height = Mathf.FloorToInt(uiLabel.height * uiLabel.transform.localScale.y / font.scale.y);
			}
			uiLabel.leftAnchor.absolute = leftOffset;
			uiLabel.rightAnchor.absolute = rightOffset;
			uiLabel.bottomAnchor.absolute = bottomOffset;
			uiLabel.topAnchor.absolute = topOffset;
		}
		uiLabel.transform.localScale = font.scale;
	}
	
	public void ApplyLanguageFont(string language)
	{
		LanguageFont chosenFont = defaultFont;
		// The first matching entry wins. If none matches, defaultFont is used; when that is null,
		// nothing is applied.
		foreach (LanguageFont font in languageFonts) {
			if (language == font.language) {
				chosenFont = font;
				break;
			}
		}
		ApplyLanguageFont(chosenFont);
	}
	
	public void Localize()
	{
		_language = TextInterface.language;
		// The font is applied before SetText because SetText splits pages using the label's
		// processedText, which depends on font, size and width.
		ApplyLanguageFont(_language);
		TextInterface.SetText(uiLabel, key, insertionTags, args, forcedCase);
	}
	
	private void OnEnable()
	{
		if (!uiLabel) {
			// If no UILabel is found here, nothing is subscribed and no text is set.
			uiLabel = GetComponent<UILabel>();
		}
		if (uiLabel) {
			UsefulBase.Localization.Localization.AddListener(Localize);
			Localize();
		}
	}

	private void OnDisable()
	{
		if (uiLabel) {
			UsefulBase.Localization.Localization.RemoveListener(Localize);
		}
	}
}
