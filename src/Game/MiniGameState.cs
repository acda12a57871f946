/*
 * Lists seven mini-game states. Start is zero, so it is the default value.
 */
namespace Game
{
	public enum MiniGameState
	{
		Start,
		Game,
		Throw,
		Pause,
		EndGame,
		Help,
		EducationQuest
	}
}
