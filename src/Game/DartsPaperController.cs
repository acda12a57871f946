using UnityEngine;

namespace Game
{
	/// <summary>
	/// Takes no arguments, unlike ExchangeButtonClickNum, which also passes an index and a name.
	/// </summary>
	public delegate void ExchangeButtonClick();
	public enum DartsPaperType
	{
		Bear,
		Dart,
		Lollipop,
		Rabbit
	}
}
