/*
 * Lists four paper kinds, numbered zero to three in declared order.
 */
using UnityEngine;

namespace Game
{
	public enum DartsPaperType
	{
		Bear,
		Dart,
		Lollipop,
		Rabbit
	}
}
