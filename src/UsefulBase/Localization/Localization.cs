using System;
using System.Collections.Generic;
using UnityEngine;

namespace UsefulBase.Localization
{
	/// <summary>
	/// Singleton component. Init binds it to the scene instance, and the static members read
	/// _instance, so they throw a NullReferenceException before Init or after Cleanup.
	/// </summary>
	public class Localization : MonoBehaviour
	{
		public delegate void OnLocalize();

		private const string LOCALIZATION_FOLDER = "Localization";
		private static string DEFAULT_LANG = "English";
		private static Localization _instance;
		private List<string> _langs;
		private Dictionary<string, string> _txtDict;
		private OnLocalize _onLocalize;
		private StreamingAssetsLoader _loader;
		private bool _isReading;
		private int _filesCount;
		private int _filesLoaded;
		private string _language = string.Empty;
		
		public static Localization instance { get { return _instance; } }
		
		private static System.Text.Encoding DefaultEncoding { get { return System.Text.Encoding.UTF8; } }
		
		private static char DefaultCsvDelimiter { get { return ','; } }
		
		/// <summary>
		/// Indicates if localization data is being loaded now.
		/// </summary>
		public static bool isReading
		{
			get { return _instance._isReading; }
		}
		
		/// <summary>
		/// Returns the path to the localization directory.
		/// </summary>
		public static string localizationPath
		{
			get
			{
				return string.Format("{0}/{1}", Application.streamingAssetsPath, LOCALIZATION_FOLDER);
			}
		}
		
		/// <summary>
		/// Returns current system language.
		/// </summary>
		public static string systemLanguage
		{
			get
			{
				return Application.systemLanguage.ToString();
			}
		}
		
		/// <summary>
		/// Returns defult language.
		/// </summary>
		public static string defaultLanguage
		{
			get
			{
				return DEFAULT_LANG;
			}
		}
		
		/// <summary>
		/// Each subfolder of the localization folder is a language, and its folder name is the
		/// language name.
		/// </summary>
		public static void ReadLanguageList(out string[] langs)
		{
			string langPath = string.Format("{0}/{1}", Application.streamingAssetsPath, LOCALIZATION_FOLDER);
			string[] dirsPaths = System.IO.Directory.GetDirectories(langPath);
			langs = new string[dirsPaths.Length];
			for (int i = 0; i < langs.Length; i++) {
				langs[i] = System.IO.Path.GetFileName(dirsPaths[i]);
			}
		}
		
		public static void ReadLanguageFiles(string lang, out string[] files, bool namesOnly)
		{
			string filesPath = string.Format("{0}/{1}/{2}", Application.streamingAssetsPath, LOCALIZATION_FOLDER, lang);
			files = System.IO.Directory.GetFiles(filesPath, "*.csv");
			if (namesOnly) {
				for (int i = 0; i < files.Length; i++) {
					files[i] = System.IO.Path.GetFileName(files[i]);
				}
			}
		}
		
		public static void ReadLanguageFileData(string lang, string file, out string[][] langFileData, System.Text.Encoding encoding, char csvDelimiter)
		{
			string filesPath = string.Format("{0}/{1}/{2}", Application.streamingAssetsPath, LOCALIZATION_FOLDER, lang);
			string filePath = string.Format("{0}/{1}", filesPath, file);
			byte[] bytes = StreamingAssetsLoader.GetBytes(filePath);
			List<List<string>> cells = FileBase.CSV.Csv.ReadValues(bytes, encoding, csvDelimiter);
			// Row 0 holds the file name, so CSV row n is stored at index n + 1 and the array is
			// one longer than the CSV.
			langFileData = new string[cells.Count + 1][];
			langFileData[0] = new string[] { file };// write file name at the first row
			for (int i = 0; i < cells.Count; i++) {
				langFileData[i + 1] = new string[cells[i].Count];// fill cells one by one
				for (int j = 0; j < cells[i].Count; j++) {
					langFileData[i + 1][j] = cells[i][j];
				}
			}
		}
		
		public static void ReadLanguageData(string lang, out string[][][] langData)
		{
			string filesPath = string.Format("{0}/{1}/{2}", Application.streamingAssetsPath, LOCALIZATION_FOLDER, lang);
			string[] filePaths = System.IO.Directory.GetFiles(filesPath, "*.csv");
			langData = new string[filePaths.Length][][];
			for (int i = 0; i < filePaths.Length; i++) {
				ReadLanguageFileData(lang, System.IO.Path.GetFileName(filePaths[i]), out langData[i], DefaultEncoding, DefaultCsvDelimiter);
			}
		}

		/// <summary>
		/// Returns array of loaded languages.
		/// </summary>
		public static string[] languages
		{
			get
			{
				return _instance._langs.ToArray();
			}
		}
		
		/// <summary>
		/// Returns dictionary of string key -> text correspondence.
		/// </summary>
		public static Dictionary<string, string> dictionary
		{
			get
			{
				return _instance._txtDict;
			}
		}
		
		/// <summary>
		/// Language setter and getter.
		/// </summary>
		public static string language
		{
			get { return _instance._language; }
			set
			{
				// Only one load may run at a time, because _filesLoaded and _txtDict are shared by
				// every pending file callback.
				if (_instance._isReading) {
					throw new Exception("Language data is loading now. You can run only one loading language process at once.");
				}
				if (_instance._langs == null || _instance._langs.Count == 0) {
					throw new Exception("No language files were found.");
				}
				// Fallback order is the requested language, then defaultLanguage, then the first
				// folder found.
				string lang = value;
				if (!_instance._langs.Contains(lang)) {
					lang = defaultLanguage;
				}
				if (!_instance._langs.Contains(lang)) {
					lang = _instance._langs[0];
				}
				if (!_instance._langs.Contains(lang)) {
					throw new Exception(string.Format("Trying to set an unknown language {0}.", lang));
				}
				// _language changes at once, but the texts arrive asynchronously. Until the load
				// completes, Get returns keys for missing entries.
				_instance._language = lang;
				_instance.ReadLanguageData(lang);
			}
		}
		
		private void ReadLanguages()
		{
			string langPath = string.Format("{0}/{1}", Application.streamingAssetsPath, LOCALIZATION_FOLDER);
			string[] dirsPaths = System.IO.Directory.GetDirectories(langPath);
			foreach (string dirPath in dirsPaths) {
				_langs.Add(System.IO.Path.GetFileName(dirPath));
			}
		}
		
		private void ReadLanguageData(string lang)
		{
			_isReading = true;
			_filesLoaded = 0;
			// Cleared so keys from the previous language do not survive into the new one.
			_txtDict.Clear();
			string langPath = string.Format("{0}/{1}/{2}", Application.streamingAssetsPath, LOCALIZATION_FOLDER, lang);
			string[] filePaths = System.IO.Directory.GetFiles(langPath, "*.csv");
			// Completion is counted per file, and OnFileLoaded fires OnLoadComplete when the count
			// reaches this value.
			_filesCount = filePaths.Length;
			for (int i = 0; i < filePaths.Length; i++) {
				string filePath = string.Format("{0}/{1}", langPath, System.IO.Path.GetFileName(filePaths[i]));
				_instance._loader.LoadBytes(filePath);
			}
			// With no files there is nothing to wait for, so the load completes at once.
			if (_filesCount == 0) {
				OnLoadComplete();
			}
		}
		
		private void LogDelegate()
		{
			string l = string.Empty;
			if (_onLocalize != null) {
				Delegate[] dels = _onLocalize.GetInvocationList();
				l = "Methods:";
				foreach (Delegate d in dels) {
					l += string.Format("\n{0} --- {1}", d.Target, d.Method);
				}
				Debug.Log(l);
			}
		}
		
		/// <summary>
		/// Listeners are called after every completed load, not once.
		/// </summary>
		private void OnLoadComplete()
		{
			_isReading = false;
			if (_onLocalize != null) {
				_onLocalize();
			}
		}
		
		/// <summary>
		/// A row is a comment when it is empty, its first cell is only spaces, tabs or newlines, or
		/// its first non-blank characters are "//". For example, "  // note" is a comment and "/x"
		/// is not.
		/// </summary>
		public static bool IsCommentary(string[] row)
		{
			if (row.Length == 0) {
				return true;
			}
			int i = 0;
			for (; i < row[0].Length; i++) {
				char ch = row[0][i];
				if (ch != ' ' && ch != '\t' && ch != '\n') {
					break;
				}
			}
			if (i == row[0].Length) {
				return true;
			}
			// Two characters must remain after the first non-blank one for the "//" check to index
			// safely.
			if (i < row[0].Length - 1) {
				if (row[0][i] == '/' && row[0][i + 1] == '/') {
					return true;
				}
			}
			return false;
		}
		
		private void OnFileLoaded(byte[] bytes)
		{
			List<List<string>> rows = FileBase.CSV.Csv.ReadValues(bytes, DefaultEncoding, DefaultCsvDelimiter);
			for (int row = 0; row < rows.Count; row++) {
				if (IsCommentary(rows[row].ToArray())) {
					continue;
				}
				// Every non-comment row needs at least two cells. Dictionary.Add throws on a key
				// repeated anywhere across the language's files.
				_txtDict.Add(rows[row][0], rows[row][1]);
			}
			_filesLoaded++;
			if (_filesLoaded == _filesCount) {
				OnLoadComplete();
			}
		}
		
		/// <summary>
		/// s[startIndex] is '{'. Returns the name in "{#NAME}" only when it holds letters, digits
		/// or '_'. "{#ROBO_1}" gives "ROBO_1", while "{#a b}", an unclosed tag or a '{' as the last
		/// character gives empty.
		/// </summary>
		private static string ReadTag(string s, int startIndex)
		{
			if (startIndex + 1 >= s.Length || s[startIndex + 1] != '#') {
				return string.Empty;
			}
			startIndex += 2;
			int idx = -1;
			for (int i = startIndex; i < s.Length; i++) {
				char ch = s[i];
				if (ch == '}') {
					idx = i;
					break;
				} else if (ch == '_'
				           || (ch >= 'a' && ch <= 'z')
				           || (ch >= 'A' && ch <= 'Z')
				           || (ch >= '0' && ch <= '9')
				           ) {
					continue;
				} else {
					return string.Empty;
				}
			}
			if (idx < 0) {
				return string.Empty;
			}
			return s.Substring(startIndex, idx - startIndex);
		}

		/// <summary>
		/// Returns text by its key.
		/// </summary>
		/// <param name="key">Key text defined in key column of localization files.</param>
		public static string Get(string key)
		{
			string res;
			// A missing key returns the key itself, so unloaded or unknown texts show their key.
			if (!_instance._txtDict.TryGetValue(key, out res)) {
				return key;
			}
			return res;
		}
		
		/// <summary>
		/// Returns text by its key. Works with inserted keywords.
		/// </summary>
		/// <param name="key">Key text defined in key column of localization file(s).</param>
		/// <param name="insertOrder">Inserted text keywords.</param>
		public static string Get(string key, string[] insertOrder)
		{
			string res;
			if (!_instance._txtDict.TryGetValue(key, out res)) {
				return key;
			}
			
			int length = res.Length;
			List<string> tags = new List<string>(insertOrder);
			// Tags are numbered by their place in insertOrder, then the others by first appearance,
			// and repeats share a number. With insertOrder {"GUN", "NAME"}, "Hi {#NAME}, take {#GUN},
			// {#NAME}" becomes "Hi {1}, take {0}, {1}", ready for string.Format.
			for (int i = 0; i < length; i++) {
				if (res[i] != '{') {
					continue;
				}
				string s = ReadTag(res, i);
				if (!string.IsNullOrEmpty(s) && !tags.Contains(s)) {
					tags.Add(s);
				}
			}
			length = tags.Count;
			for (int i = 0; i < length; i++) {
				res = res.Replace("{#" + tags[i] + "}", "{" + i + "}");
			}
			return res;
		}

		/// <summary>
		/// Call it once before inserting your first text to declare.
		/// Loads languages list from streaming assets.
		/// </summary>
		public static void Init()
		{
			// Repeated calls do nothing.
			if (_instance != null) {
				return;
			}
			// A Localization component must exist in the scene, or the next line throws.
			_instance = FindObjectOfType<Localization>();
			_instance._langs = new List<string>();
			_instance._txtDict = new Dictionary<string, string>();
			_instance._loader = new StreamingAssetsLoader();
			_instance._loader.Init(_instance);
			_instance._loader.onComplete = _instance.OnFileLoaded;
			
			_instance.ReadLanguages();// read languages
			// Uses the saved "Language" preference, and the setter falls back if that folder is
			// absent.
			language = PlayerPrefs.GetString("Language", defaultLanguage);
		}
		
		/// <summary>
		/// Empties the dictionary and complete cleanup.
		/// </summary>
		public static void Cleanup()
		{
			_instance._langs.Clear();
			_instance._langs = null;
			_instance._txtDict.Clear();
			_instance._txtDict = null;
			_instance._loader = null;
			_instance = null;
		}
		
		/// <summary>
		/// Adds listener to the one-shot event of changing language.
		/// </summary>
		/// <param name="onLocalize">Delegate function.</param>
		public static void AddListener(OnLocalize onLocalize)
		{
			// Listeners stay subscribed until removed. A component must remove itself before it is
			// destroyed.
			_instance._onLocalize += onLocalize;
		}
		
		/// <summary>
		/// Removes listener to the one-shot event of changing language.
		/// </summary>
		/// <param name="onLocalize">Delegate function.</param>
		public static void RemoveListener(OnLocalize onLocalize)
		{
			_instance._onLocalize -= onLocalize;
		}
		
		private void Awake()
		{
		}
		
		// Use this for initialization
		private void Start()
		{
			Init();
		}
	}
}
