using System.Collections.Generic;
using UnityEngine;
using UsefulBase;

public class TextInterface : MonoBehaviour
{
	[System.Serializable]
	public class TextData
	{
		public List<string> textParts;
		public int currentPart;
		
		public TextData(UILabel uiLabel, string text)
		{
			textParts = new List<string>();
			SliceText(uiLabel, text, ref textParts);
			currentPart = -1;//-1 -> empty
		}
		
		public void Set(UILabel uiLabel, string text)
		{
			textParts = new List<string>();
			SliceText(uiLabel, text, ref textParts);
			currentPart = -1;//-1 -> empty
		}
	}
	
	public enum ForcedCase
	{
		Unchanged,
		Upper,
		Lower
	}

	[System.Serializable]
	public class TechnicalFont
	{
		public string language;
		public Font trueTypeFont;
	}

	/// <summary>
	/// Page state per label. Entries are added by SetText and never removed here.
	/// </summary>
	private static Dictionary<UILabel, TextData> mTexts;
	private static TextInterface _instance = null;
	
	public static TextInterface instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(TextInterface)) as TextInterface;
				if (!_instance) {
					Debug.LogError("Can't find any " + typeof(TextInterface).ToString() + " on scene.");
				}
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Returns defult language.
	/// </summary>
	public static string defaultLanguage
	{
		get
		{
			return UsefulBase.Localization.Localization.defaultLanguage;
		}
	}
	
	/// <summary>
	/// TextInterface language setter and getter.
	/// </summary>
	public static string language
	{
		get { return UsefulBase.Localization.Localization.language; }
		set { UsefulBase.Localization.Localization.language = value; }
	}
	
	/// <summary>
	/// Returns list of loaded languages.
	/// </summary>
	public static List<string> languages
	{
		get
		{
			return new List<string>(UsefulBase.Localization.Localization.languages);
		}
	}
	
	/// <summary>
	/// Returns dictionary of string key -> text correspondence.
	/// </summary>
	public static Dictionary<string, string> dictionary
	{
		get
		{
			return UsefulBase.Localization.Localization.dictionary;
		}
	}
	
	/// <summary>
	/// Returns text by its text key.
	/// </summary>
	/// <param name="key">Key text defined in key column of localization file(s).</param>
	public static string Get(string key)
	{
		return UsefulBase.Localization.Localization.Get(key);
	}
	
	/// <summary>
	/// Returns text by its text key. Works with inserted keywords.
	/// </summary>
	/// <param name="key">Key text defined in key column of localization file(s).</param>
	/// <param name="insertOrder">Inserted text keywords.</param>
	public static string Get(string key, string[] insertOrder)
	{
		if (insertOrder == null || insertOrder.Length == 0) {
			return UsefulBase.Localization.Localization.Get(key);
		}
		return UsefulBase.Localization.Localization.Get(key, insertOrder);
	}

	/// <summary>
	/// Call it once before inserting your first text to declare.
	/// Loads languages list from streaming assets.
	/// </summary>
	public static void Init()
	{
		UsefulBase.Localization.Localization.Init();
	}

	/// <summary>
	/// Cuts text into pages, each being as much as the label shows at once. An empty or null text
	/// gives zero pages.
	/// </summary>
	private static void SliceText(UILabel uiLabel, string text, ref List<string> textParts)
	{
		textParts.Clear();
		while (!string.IsNullOrEmpty(text)) {
			textParts.Add(GetPartOfText(uiLabel, ref text));
		}
	}
	
	/// <summary>
	/// Puts the whole text into the label and reads processedText, which is what NGUI fits.
	/// Characters in it that differ from the source count as inserted, and are subtracted to get
	/// how many source characters fit.
	/// </summary>
	private static string GetPartOfText(UILabel uiLabel, ref string text)
	{
		string realText = text;
		uiLabel.text = text;
		string processedText = uiLabel.processedText;
		int length = processedText.Length;
		int carriageReturnCount = 0;
		for (int i = 0; i < length; i++) {
			if (processedText[i] != realText[i - carriageReturnCount]
			    && processedText[i] != '\n'
			    && realText[i - carriageReturnCount] != ' ') {
				carriageReturnCount++;
			}
		}
		length -= carriageReturnCount;
		// If the cut falls inside a word, it backs up to the previous space or newline. For "hello
		// world" with 7 fitting, the cut becomes 6 ("hello ") and the rest is "world".
		if (realText[length - 1] != ' '
		    && realText[length - 1] != '\n'
		    && realText.Length > length
		    && realText[length] != ' '
		    && realText[length] != '\n') {
			length--;
			for (int i = length - 1; i > 0; i--) {
				if (realText[i] == ' ' || realText[i] == '\n') {
					break;
				}
				length--;
			}
		}
		processedText = realText.Substring(0, length);
		// Leading spaces and newlines of the remainder are skipped. If only blanks remain, the
		// index equals the length, the remainder is empty and slicing stops.
		text = text.Substring(FindFirstLetter(text, processedText.Length));
		return processedText;
	}

	private static int FindFirstLetter(string text, int startIdx)
	{
		int idx = -1;
		for (idx = startIdx; idx < text.Length; idx++) {
			if (text[idx] != ' ' && text[idx] != '\n') {
				return idx;
			}
		}
		return idx;
	}
	
	/// <summary>
	/// Fits text to size of the uiLabel.
	/// </summary>
	/// <param name="uiLabel">UILabel.</param>
	/// <param name="key">Key.</param>
	/// <param name="insertionTags">Insertion tags of the name of variables. ex) {"ROBO_NAME", "MEGA_WEAPON"}.</param>
	/// <param name="args">Array of variables to insert into text.</param>
	/// <param name="forcedCase">Indicates if letters of the text should be rewritten in a specified case.</param>
	public static void SetText(UILabel uiLabel, string key, string[] insertionTags, object[] args, ForcedCase forcedCase)
	{
		if (string.IsNullOrEmpty(key)) {
			return;
		}
		if (!uiLabel) {
			return;
		}
		// With null tags, the plain lookup is used and "{#...}" tags stay as written.
		string s = (insertionTags == null) ? Get(key) : Get(key, insertionTags);
		if (mTexts == null) {
			mTexts = new Dictionary<UILabel, TextData>();
		}
		if (args != null) {
			// The text's {n} indices must be below args.Length, or string.Format throws
			// FormatException.
			s = string.Format(s, args);
		}
		switch (forcedCase) {
		case ForcedCase.Unchanged:
			break;
		case ForcedCase.Upper:
			s = s.ToUpper();
			break;
		case ForcedCase.Lower:
			s = s.ToLower();
			break;
		default:
			break;
		}
		TextData dat;
		bool dictContainsKey = mTexts.TryGetValue(uiLabel, out dat);
		if (dictContainsKey) {
			dat.Set(uiLabel, s);
		} else {
			mTexts.Add(uiLabel, new TextData(uiLabel, s));
			dat = mTexts[uiLabel];
		}
		// With zero pages, the label text is left as it was and currentPart stays -1.
		if (dat.textParts.Count > 0) {
			uiLabel.text = dat.textParts[0];
			dat.currentPart = 0;
		}
	}
	
	/// <summary>
	/// Goes to the next page of the text from this moment.
	/// The SetText function resets text parts.
	/// </summary>
	/// <returns><c>true</c>, if page was successfully seted, <c>false</c> otherwise.</returns>
	public static bool NextPage(UILabel uiLabel)
	{
		if (!uiLabel) {
			return false;
		}
		if (mTexts == null) {
			return false;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return false;
		}
		// With zero pages, currentPart -1 equals Count - 1, so this also returns false.
		if (dat.currentPart == dat.textParts.Count - 1) {
			return false;
		}
		dat.currentPart++;
		uiLabel.text = dat.textParts[dat.currentPart];
		return true;
	}
	
	/// <summary>
	/// Goes to the previous page of the text from this moment.
	/// SetText function resets text parts.
	/// </summary>
	/// <returns><c>true</c>, if page was successfully seted, <c>false</c> otherwise.</returns>
	public static bool PrevPage(UILabel uiLabel)
	{
		if (!uiLabel) {
			return false;
		}
		if (mTexts == null) {
			return false;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return false;
		}
		if (dat.currentPart <= 0) {
			return false;
		}
		dat.currentPart--;
		uiLabel.text = dat.textParts[dat.currentPart];
		return true;
	}
	
	/// <summary>
	/// Sets precisely needed page of the text from this moment.
	/// SetText function resets text parts.
	/// </summary>
	/// <param name="uiLabel">UILabel.</param>
	/// <param name="idx">Index of the text page.</param>
	public static void SetPage(UILabel uiLabel, int idx)
	{
		if (!uiLabel) {
			return;
		}
		if (mTexts == null) {
			return;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return;
		}
		if (idx < 0 || idx >= dat.textParts.Count) {
			return;
		}
		dat.currentPart = idx;
		uiLabel.text = dat.textParts[dat.currentPart];
	}
	
	/// <summary>
	/// Sets text of the uiLabel back to the first page.
	/// </summary>
	/// <param name="uiLabel">UILabel.</param>
	public static void Reset(UILabel uiLabel)
	{
		if (!uiLabel) {
			return;
		}
		if (mTexts == null) {
			return;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return;
		}
		if (dat.textParts.Count > 0) {
			uiLabel.text = dat.textParts[0];
			dat.currentPart = 0;
		}
	}
	
	/// <summary>
	/// Returns the count of the text pages.
	/// </summary>
	/// <returns>The text parts count.</returns>
	/// <param name="uiLabel">UILabel.</param>
	public static int GetTextPartsCount(UILabel uiLabel)
	{
		if (!uiLabel) {
			return 0;
		}
		if (mTexts == null) {
			return 0;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return 0;
		}
		return dat.textParts.Count;
	}
	
	/// <summary>
	/// Returns the length of indicated text page.
	/// </summary>
	/// <returns>The length of the text page.</returns>
	/// <param name="uiLabel">UILabel.</param>
	/// <param name="idx">Index of the text page.</param>
	public static int GetLengthOfTextPart(UILabel uiLabel, int idx)
	{
		if (!uiLabel) {
			return 0;
		}
		if (mTexts == null) {
			return 0;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return 0;
		}
		if (idx < 0 || idx >= dat.textParts.Count) {
			return 0;
		}
		return dat.textParts[idx].Length;
	}

	/// <summary>
	/// Indicates if the current text page is the last page of the text.
	/// </summary>
	/// <returns><c>true</c>, if current text page is the last page of the text, <c>false</c> otherwise.</returns>
	/// <param name="uiLabel">UILabel.</param>
	public static bool EndOfText(UILabel uiLabel)
	{
		// Unknown labels count as finished.
		if (!uiLabel) {
			return true;
		}
		if (mTexts == null) {
			return true;
		}
		TextData dat;
		if (!mTexts.TryGetValue(uiLabel, out dat)) {
			return true;
		}
		return dat.currentPart == dat.textParts.Count - 1;
	}

	private static bool GetLangs(out string[] langs)
	{
		langs = UsefulBase.Localization.Localization.languages;
		if (langs == null) {
			Debug.LogError("List of languages is null.");
			return false;
		}
		if (langs.Length == 0) {
			Debug.LogError("List of languages is empty.");
			return false;
		}
		return true;
	}
}
