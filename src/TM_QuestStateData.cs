using System;

/// <summary>
/// A quest state key, picked in the inspector through [QuestState].
/// </summary>
[Serializable]
public class TM_QuestStateData
{
	public string value = string.Empty;

	public TM_QuestStateData()
	{
	}

	public TM_QuestStateData(TM_QuestStateData other)
	{
		this.value = other.value;
	}
}
