/*
 * Pairs a property name with display strings and builds matching integer values equal to each
 * string's index, e.g. three strings give 0, 1, 2.
 */
using UnityEngine;

public class StringArrayAttribute : PropertyAttribute
{
	public string propertyName = null;
	public string[] strings = null;
	public int[] values = null;

	public StringArrayAttribute(string propertyName, string[] strings)
	{
		this.propertyName = propertyName;
		this.strings = strings;

		values = new int[this.strings.Length];
		for (int i = 0; i < strings.Length; ++i)
			values[i] = i;
	}
}
