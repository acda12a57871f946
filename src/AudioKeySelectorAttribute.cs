/*
 * Inspector string selector whose choices are the keys returned by AudioDataBase.GetKeys.
 */
using UnityEngine;

public class AudioKeySelectorAttribute : StringSelectorAttribute
{

	public AudioKeySelectorAttribute(string propertyName = "")
		: base(propertyName)
	{ }

	public override string[] GetItems()
	{
		return AudioDataBase.GetKeys();
	}
}
