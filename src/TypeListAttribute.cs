/*
 * PropertyAttribute that keeps the given base type array by reference.
 */
using UnityEngine;
using System;

public class TypeListAttribute : PropertyAttribute
{
	public Type[] baseTypes = null;

	public TypeListAttribute(Type[] baseTypes)
	{
		this.baseTypes = baseTypes;
	}
}
