using UnityEngine;

/// <summary>
/// Controlling state of in-game outcomes
/// </summary>
public class Outcomes : MonoBehaviour
{
	[SerializeField] private QuestOutcome[]			outcomes;
	private SpriteDrawData[]	currentOutcomeCards	= null;

	/// <summary>
	/// Current Instance
	/// </summary>
	private static Outcomes		instance
	{
		get;
		set;
	}
	
	/// <summary>
	/// Initializes
	/// </summary>
	public static void	Init()
	{
		// Takes the first Outcomes in the scene; it needs at least one outcome, or indexing fails
		// here.
		instance = Object.FindObjectOfType<Outcomes>();
		// set current cards
		instance.currentOutcomeCards = GetQuestCards(instance.outcomes[0].questState.value);
	}
	
	/// <summary>
	/// Sets current outcome to show
	/// </summary>
	/// <param name='questValue'>
	/// The current quest of the game
	/// </param>
	public static void	SetOutcome(string questValue)
	{
		instance.currentOutcomeCards = GetQuestCards(questValue);
	}
	
	/// <summary>
	/// Gets the quest cards.
	/// </summary>
	/// <returns>
	/// The quest cards.
	/// </returns>
	/// <param name='questValue'>
	/// The Current Quest of the game
	/// </param>
	private static SpriteDrawData[] GetQuestCards(string questValue)
	{
		// First match wins when outcomes share a quest value.
		foreach ( var outcome in instance.outcomes ) {
			if( outcome.questState.value == questValue ) {
				return outcome.cards;
			}
		}
		
		// An unknown quest value keeps the current cards unchanged, which are null before Init
		// sets them.
		return instance.currentOutcomeCards;
	}
	
	/// <summary>
	/// Gets the current outcome sprites.
	/// </summary>
	/// <value>
	/// The current outcome sprites for the current quest.
	/// </value>
	public static SpriteDrawData[]	currentOutcomeSprites
	{
		get
		{
			return instance.currentOutcomeCards;
		}
	}
	
	/// <summary>
	/// Gets the applied object.
	/// </summary>
	/// <returns>
	/// The applied object.
	/// </returns>
	/// <param name='questValue'>
	/// The quest of the current outcome
	/// </param>
	public static Transform GetAppliedObject(string questValue)
	{
		foreach ( var outcome in instance.outcomes ) {
			if( outcome.questState.value == questValue ) {
				return outcome.appliedObject;
			}
		}
		
		// Null means no outcome has this quest value.
		return null;
	}
	
	/// <summary>
	/// Raises the object click event.
	/// </summary>
	/// <returns>
	/// <c>true</c>, if object click was  successful
	/// </returns>
	/// <param name='invItem'>
	/// Item from inventory which was used this time
	/// </param>
	/// <param name='next'>
	/// The next outcome
	/// </param>
	public static bool	OnObjectClick(TalviTra.Item invItem, out QuestOutcome next)
	{
		foreach(var outcome in instance.outcomes)
		{
			// Matches the item label against each outcome's trigger object; the first matching
			// outcome is returned.
			if (outcome.triggerObject == invItem.label)
			{
				next = outcome;
				return true;
			}
		}
		
		next = null;
		return false;
	}
	
}
