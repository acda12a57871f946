/*
 * Base attribute naming a property; GetItems yields an empty array unless a subclass overrides it.
 */
using UnityEngine;

public class StringSelectorAttribute : PropertyAttribute
{
	public string propertyName = string.Empty;

	public StringSelectorAttribute(string propertyName)
	{
		this.propertyName = propertyName;
	}

	public virtual string[] GetItems()
	{
		return new string[]{};
	}
}
