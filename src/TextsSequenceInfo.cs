using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
#endif

public class TextsSequenceInfo : ScriptableObject {
	public string language = string.Empty;
	public List<string> keyList;
	public List<string> keyRemovedList;
	public int selectedFiles = -1;
}
