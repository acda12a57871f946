/// <summary>
/// The state of the current scene. None is zero and is the state before the first SetState.
/// </summary>
public enum GameState
{
	None,
	SceneStarted,
	Logo,
	Menu,
	Ending,
	MiniGame_Started,
	MiniGame_Finished,
	FindObjects_LookingForObjects,
	FindObjects_AllObjectsAreFound,
	FindLetters_MakingWords,
	PastChanging_TimeTransition,
	PastChanging_ChangePast,
	PastChanging_ChoiceIsMade
}
