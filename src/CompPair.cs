/*
 * Serializable generic rows holding two or three values; the parameterless constructors fill each
 * value with its type default.
 */
using UnityEngine;
using System;

[Serializable]
public class RowOf<T1, T2>
{
	public RowOf()
	{
		val1 = default (T1);
		val2 = default (T2);
	}
	
	public RowOf(T1 val1, T2 val2)
	{
		this.val1 = val1;
		this.val2 = val2;
	}
	
	public T1	val1;
	public T2	val2;
}

[Serializable]
public class RowOf<T1, T2, T3>
{
	public RowOf()
	{
		val1 = default (T1);
		val2 = default (T2);
		val3 = default (T3);
	}
	
	public RowOf(T1 val1, T2 val2, T3 val3)
	{
		this.val1 = val1;
		this.val2 = val2;
		this.val3 = val3;
	}
	
	public T1	val1;
	public T2	val2;
	public T3	val3;
}

/// <summary>
/// A non-generic string pair, so fields of this row type can be serialized as a concrete type.
/// </summary>
[Serializable]
public class RowSS : RowOf<string, string>
{
	public RowSS()
		: base()
	{
	}
	
	public RowSS(string s1, string s2)
		: base(s1, s2)
	{
		
	}
}
