/// <summary>
/// How a timeline track reads times outside its keyframes: held at the ends or looping.
/// </summary>
public enum TM_WrapMode
{
	Clamp,
	Repeat
}
