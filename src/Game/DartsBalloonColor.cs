/*
 * Lists four balloon colors plus Null, whose underlying value is four.
 */
using UnityEngine;

namespace Game
{
	public enum DartsBalloonColor
	{
		Blue,
		Green,
		Lilac,
		Purple,
		Null
	}
}
