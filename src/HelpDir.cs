/// <summary>
/// Arrow direction of a tutorial tip. None is zero and shows no arrow.
/// </summary>
public enum HelpDir
{
	None,
	Top,
	Down,
	Left,
	Right
}
