/// <summary>
/// Messenger event names of the timeline, sent by TM_Timer.
/// </summary>
public enum TM_Event
{
	TM_ChangeTime,
	TM_ChangeSpeed,
	TM_ChangeInterval,
	TM_TimeTransition
}
