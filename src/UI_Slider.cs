/*
 * UI_Slider reuses UISlider unchanged. The remaining classes describe a scene-object layout for
 * XmlSerializer: layer elements under layers, each with source, x and y attributes and a list of
 * commands whose values become value elements.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

public class UI_Slider : UISlider {
}

[Serializable]
public class SceneObjectsData {
	[XmlArray("layers")]
	[XmlArrayItem("layer")]
	public List<SceneLayer> layers = new List<SceneLayer>();
}

[Serializable]
public class SceneLayer {
	[XmlAttribute("source")]
	public string source;
	[XmlAttribute("x")]
	public float x;
	[XmlAttribute("y")]
	public float y;
	[XmlArray("commands")]
	[XmlArrayItem("command")]
	public List<SceneObjectCommand> commands = new List<SceneObjectCommand>();
}

[Serializable]
public class SceneObjectCommand {
	[XmlAttribute("type")]
	public string type;
	/// <summary>
	/// Although named commands, this list holds SceneObjectValue items, written under values.
	/// </summary>
	[XmlArray("values")]
	[XmlArrayItem("value")]
	public List<SceneObjectValue> commands = new List<SceneObjectValue>();
}

[Serializable]
public class SceneObjectValue {
	[XmlAttribute("value")]
	public string val;
}
