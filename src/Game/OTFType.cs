/*
 * Has four distinct values: Default aliases Ordinary (zero) and Item aliases Quest (one).
 */
namespace Game
{
	public enum OTFType
	{
		Ordinary,
		Quest,
		Group,
		Nulled,
		Default = Ordinary,
		Item = Quest
	}
}
