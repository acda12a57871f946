/*
 * Button identifiers Left, Center and Right, then NoBtn with value three and Count with value
 * four.
 */
namespace InputCustom
{
	public enum MBtnID
	{
		Left,
		Center,
		Right,
		NoBtn,
		Count
	}
}
