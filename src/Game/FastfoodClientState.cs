/*
 * Lists six client states, numbered zero (Empty) to five (WaitOut).
 */
namespace Game
{
	public enum FastfoodClientState
	{
		Empty,
		Sit,
		WaitMakeOrder,
		WaitOrder,
		Eating,
		WaitOut
	}
}
