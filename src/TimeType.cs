/// <summary>
/// The direction of a TM_Timer time transition.
/// </summary>
public enum TimeType
{
	Past,
	Present
}
