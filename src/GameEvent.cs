/// <summary>
/// Messenger event names of the game; they are sent as ToString().
/// </summary>
public enum GameEvent
{
	OnSceneStarted,
	OnSceneFinished,
	OnRestartMiniGame,
	OnAccumItem,
	OnPause,
	OnSetState,
	OnChangeResolution,
	OnMainCameraChanged,
	OnHintIn,
	OnHintOut,
	QuestManager_OnChangeQuestState,
	ObjectToFind_OnFoundObject,
	UI_OnClickInventoryItem,
	LetterPlaced
}
