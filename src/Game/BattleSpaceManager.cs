/*
 * Defines a three-way direction enum and event kinds, where None is zero.
 */
namespace Game
{
	internal enum BattleSpaceDir
	{
		Left,
		Forward,
		Right
	}
	public enum BattleSpaceEvent
	{
		None,
		AsteroidRain,
		EnemyWave
	}
}
