/*
 * Lists side choices. None is an alias of Any, so both have the value zero.
 */
namespace Game
{
	public enum ChosenSide
	{
		Any,
		Neutral,
		Good,
		Evil,
		None = Any
	}
}
