/*
 * Lists scene kinds numbered zero to thirteen. None is zero, so any unassigned SceneType field
 * holds None.
 */
namespace Game
{
	public enum SceneType
	{
		None,
		StartScene,
		FindObjects,
		PastChanging,
		FindLetters,
		Hill,
		Final,
		MiniGame_Darts,
		MiniGame_SeaFight,
		MiniGame_BattleSpace,
		MiniGame_Fastfood,
		CutScene,
		StoryScene,
		StorySceneFinal
	}
}
