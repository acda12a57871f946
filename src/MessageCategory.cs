/// <summary>
/// The kind of a queued message, one per message window type.
/// </summary>
public enum MessageCategory
{
	Quest,
	InventoryChoice,
	RiddleList
}
